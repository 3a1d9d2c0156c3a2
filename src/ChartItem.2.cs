using System;
using System.ComponentModel;

namespace EasyClassServer
{
    /// <summary>
    /// Chart point that raises PropertyChanged only when Value or Label actually changes; assigning
    /// the same value raises nothing.
    /// </summary>
    public class ChartItem : INotifyPropertyChanged
    {
        private Double _Value;
        private String _Label;

        public Double Value
        {
            set {
                if (this._Value != value)
                {
                    this._Value = value;
                    this.RaisePropertyChangeEvent("Value");

                }
            }
            get {
                return _Value;
            }
        }
        public String Label
        {
            set {
                if (this._Label != value)
                {
                    this._Label = value;
                    this.RaisePropertyChangeEvent("Label");

                }
            }
            get {
                return _Label;
            }
        }

        #region 属性改变通知
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChangeEvent(string propertyName)
        {
            // With no subscribers, the event is skipped rather than invoked on null.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion 属性改变通知
    }
}
