using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace EasyClassServer
{
    //学生信息
    public class Student : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor sets this ID and the online flag; the remaining fields are filled in
        /// later through the properties.
        /// </summary>
        private string _uniqueId;//唯一ID
        private ulong _sessionId;//连接会话ID
        private string _name;
        private string _studentNumber;
        private string _className;
        private string _classId;
        private bool _online;//是否在线
        private int _group;
        private string _photoUrl;
        /// <summary>
        /// The static default image exists before any instance is built, so a new student shows it
        /// until a photo is loaded.
        /// </summary>
        private BitmapSource _photo = _defaultPhoto;
        private BitmapSource _thumbnail;
        private Point? _pt;
        private int _score;

        /// <summary>
        /// An empty handler is always attached, so the setters raise the event without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public Student(string uniqueId, bool online)
        {
            _online = online;
            _uniqueId = uniqueId;
        }

        public string Id
        {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        public ulong SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public string StudentNumber
        {
            get { return _studentNumber; }
            set { _studentNumber = value; }
        }

        public string ClassName
        {
            get { return _className; }
            set { _className = value; }
        }

        public string ClassId
        {
            get { return _classId; }
            set { _classId = value; }
        }

        public bool Online
        {
            get { return _online; }
            set
            {
                if (_online != value)
                {
                    _online = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Online"));
                }
            }
        }

        public int Group
        {
            get { return _group; }
            set
            {
                if (_group != value)
                {
                    _group = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Group"));
                }
            }
        }

        public string PhotoUrl
        {
            get
            {
                return _photoUrl;
            }
            set
            {
                _photoUrl = value;
                // Each assignment reloads the image, and Photo raises its change event only when
                // the loaded image differs.
                Photo = ValvoroUtil.LoadImage(_photoUrl);
            }
        }

        public string WebPhotoUrl
        {
            get
            {
                // A local file at photos\<Id>.jpg under the document directory wins over PhotoUrl;
                // an empty PhotoUrl counts as none and gives null.
                string localPath = ValvoroUtil.GetDocDirectory() + "\\photos\\" + Id + ".jpg";
                if (ValvoroUtil.IsFile(localPath))
                {
                    return ValvoroUtil.LocalFileToHttpUrl(localPath);
                }

                if (PhotoUrl != null && PhotoUrl != "")
                {
                    return PhotoUrl;
                }

                return null;
            }
        }

        public BitmapSource Photo
        {
            get
            {
                // Assigning null shows the shared default image instead of nothing.
                if (_photo != null)
                {
                    return _photo;
                }

                return _defaultPhoto;
            }
            set
            {
                if (_photo != value)
                {
                    _photo = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Photo"));
                }
            }
        }

        public BitmapSource Thumbnail
        {
            get
            {
                // Offline students always show the default image, even with a stored thumbnail.
                if (_thumbnail != null && Online)
                {
                    return _thumbnail;
                }
                return _defaultPhoto;
            }
            set
            {
                if (_thumbnail != value)
                {
                    _thumbnail = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
                }
            }
        }

        public Point? Pt
        {
            get { return _pt; }
            // This setter raises no change event, so bound views are not refreshed by it.
            set
            {
                _pt = value;
            }
        }

        public int Score
        {
            get { return _score; }
            set
            {
                if (_score != value)
                {
                    _score = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Score"));
                }
            }
        }

        /// <summary>
        /// Online, Group, Score and Pt are not copied. Thumbnail copies the getter's value, so an
        /// offline source passes the default image.
        /// </summary>
        public void CloneTo(ref Student stu)
        {
            stu.Id = Id;
            stu.SessionId = SessionId;
            stu.Name = Name;
            stu.StudentNumber = StudentNumber;
            stu.ClassName = ClassName;
            stu.ClassId = ClassId;
            stu.Photo = Photo;
            stu.PhotoUrl = PhotoUrl;
            stu.Thumbnail = Thumbnail;
        }

        private static BitmapImage _defaultPhoto = new BitmapImage(new Uri("pack://application:,,,/Images/user.png"));
    }
}
