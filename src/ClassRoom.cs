/*
 * Holds one classroom's id and display name; only a change to Name raises PropertyChanged, while
 * the Id setter stores its value without notification.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace EasyClassServer
{
    //单个教室的信息
    public class ClassRoom : INotifyPropertyChanged
    {
        private string _uniqueId;
        private string _name;

        /// <summary>
        /// Initialising the event with an empty delegate lets the Name setter invoke it without a
        /// null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate{ };

        public ClassRoom(string id, string name)
        {
            _uniqueId = id;
            _name = name;
        }

        public string Id
        {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if(_name != value)
                {
                    _name = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }
    }
}
