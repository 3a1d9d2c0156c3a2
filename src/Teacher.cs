/*
 * Holds one teacher's id, name and password, and raises PropertyChanged when the name or password
 * changes to a different value.
 */
using System.ComponentModel;

namespace EasyClassServer
{
    public class Teacher : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty handler, so the Invoke calls below never meet null.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { return; };
        private string _uniqueId;
        private string _name;
        private string _password;

        public Teacher(string id, string name)
        {
            _uniqueId = id;
            _name = name;
        }

        public Teacher(string id, string name, string password)
        {
            _uniqueId = id;
            _name = name;
            _password = password;
        }

        public string Id
        {
            get
            {
                return _uniqueId;
            }
            // Changing the Id raises no notification.
            set
            {
                _uniqueId = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Only real changes notify, so assigning the same name raises no roster update.
                if(_name != value)
                {
                    _name = value;
                    PropertyChanged.Invoke(this, new(nameof(Name)));
                }
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    PropertyChanged.Invoke(this, new(nameof(Password)));
                }
            }
        }
    }
}
