/*
 * A value and label pair for data binding: each property raises PropertyChanged under its own
 * name, but only when the assigned value differs from the stored one.
 */
using System.ComponentModel;

namespace EasyClassServer
{
    public class ChartItem : INotifyPropertyChanged
    {
        private double _Value;
        public double Value {
            get { return _Value; }
            set
            {
                // NaN compares unequal to itself, so each assignment of NaN raises the event even
                // if NaN is already stored.
                if(_Value != value)
                {
                    _Value = value;
                    RaisePropertyChangeEvent("Value");
                }
            }
        }

        private string _Label;
        public string Label
        {
            get { return _Label; }
            set
            {
                if(_Label != value)
                {
                    _Label = value;
                    RaisePropertyChangeEvent("Label");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChangeEvent(string propertyName)
        {
            // The null check skips raising the event when no handler is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
