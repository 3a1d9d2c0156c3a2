using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer
{
    /// <summary>
    /// Only Name raises PropertyChanged, and only when it differs; setting Id notifies nobody.
    /// </summary>
    public class ClassRoom : INotifyPropertyChanged
    {
        private String _uniqueId;
        private String _name;
        /// <summary>
        /// Starts as a no-op so the setter can raise it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };
        public ClassRoom(String id, String name)
        {
            _uniqueId = id;
            _name = name;
        }

        public String Id {
            set { _uniqueId = value; }
            get { return _uniqueId; }
        }

        public String Name
        {
            set {
                if(_name != value)
                {
                    _name = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
            get { return _name; }
        }
    }
}
