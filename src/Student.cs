/*
 * Holds one student's identity, class data, photos, group, score and online state, for binding and
 * for the roster. Only Name, Online, Group, Photo, Thumbnail and Score raise PropertyChanged, and
 * only when the value actually changes; StudentRoster listens and turns these into roster events.
 * Setting PhotoUrl loads the image into Photo. CloneTo copies a student's profile onto another
 * instance when the roster merges duplicates.
 */
using System;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows;
using log4net;


namespace EasyClassServer
{
    public class Student : INotifyPropertyChanged
    {

        /// <summary>
        /// Starting with an empty handler lets the setters raise the event without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a,b)=> { };

        public Student(string uniqueId, bool online)
        {
            _online = online;
            _uniqueId = uniqueId;
        }

        private string _uniqueId;
        public string Id
        {
            get
            {
                return _uniqueId;
            }
            set
            {
                _uniqueId = value;
            }
        }

        private ulong _sessionId;
        public ulong SessionId
        {
            get
            {
                return _sessionId;
            }
            set
            {
                _sessionId = value;
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        private string _studentNumber;
        public string StudentNumber
        {
            get
            {
                return _studentNumber;
            }
            set
            {
                _studentNumber = value;
            }
        }

        private string _className;
        public string ClassName
        {
            get
            {
                return _className;
            }
            set
            {
                _className = value;
            }
        }

        private string _classId;
        public string ClassId
        {
            get
            {
                return _classId;
            }
            set
            {
                _classId = value;
            }
        }

        private bool _online;
        public bool Online
        {
            get
            {
                return _online;
            }
            set
            {
                if (_online != value)
                {
                    _online = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Online"));
                }
            }
        }

        private int _group;
        public int Group
        {
            get
            {
                return _group;
            }
            set
            {
                if (_group != value)
                {
                    _group = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("Group"));
                }
            }
        }
        
        private string _photoUrl;
        public string PhotoUrl
        {
            get
            {
                return _photoUrl;
            }
            set
            {
                _photoUrl = value;
                // Every assignment reloads the image, even for the same URL, and goes through the
                // Photo setter, so a change notification fires only when LoadImage returns a
                // different object.
                Photo = ValvoroUtil.LoadImage(_photoUrl);
            }
        }

        public string WebPhotoUrl
        {
            get
            {
                // A local file photos\<Id>.jpg under the document directory takes priority over
                // PhotoUrl. For example, Id "s01" checks ...\photos\s01.jpg and returns it as an
                // HTTP URL if it exists; otherwise a non-empty PhotoUrl is returned; otherwise
                // null.
                string imageFile = ValvoroUtil.GetDocDirectory() + @"\photos\" + this.Id + ".jpg";
                if (ValvoroUtil.IsFile(imageFile))
                {
                    return ValvoroUtil.LocalFileToHttpUrl(imageFile);
                }
                else if(this.PhotoUrl != null && this.PhotoUrl != "")
                {
                    return this.PhotoUrl;
                }
                return null;
            }
        }

        /// <summary>
        /// One default image shared by every student, loaded from the application's resources when
        /// the type is first initialized.
        /// </summary>
        private static BitmapImage _defaultPhoto = new BitmapImage(new Uri("pack://application:,,,/Images/user.png"));
        private BitmapSource _photo = _defaultPhoto;
        public BitmapSource Photo
        {
            get
            {
                // Assigning null stores null, but readers still get the default image.
                return _photo ?? _defaultPhoto;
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

        private BitmapSource _thumbnail;
        public BitmapSource Thumbnail
        {
            get
            {
                // Offline students always show the default image. The stored thumbnail is kept and
                // appears again once Online turns true.
                if (_thumbnail != null && this.Online)
                    return _thumbnail;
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

        /// <summary>
        /// Null until a position is assigned.
        /// </summary>
        private Nullable<System.Windows.Point> _pt = null;
        public Nullable<System.Windows.Point> Pt
        {
            get
            {
                return _pt;
            }
            set
            {
                _pt = value;
            }
        }

        /// <summary>
        /// Free slot for the window using the student, e.g. the race's answer time.
        /// </summary>
        public object Tag { get; set; }

        private int _score;
        public int Score
        {
            get
            {
                return _score;
            }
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
        /// Copies profile fields onto stu, but not Online, Group, Score, Pt or Tag; the ref is not
        /// needed because stu is never replaced. The target's setters raise their usual
        /// notifications, so a target already in the roster reports Name or Photo changes. PhotoUrl
        /// is set after Photo, so the image loaded from the URL replaces the copied one. Thumbnail
        /// is read through its getter, so an offline source passes on the default image.
        /// </summary>
        public void CloneTo(ref Student stu)
        {
            stu.Id = this.Id;
            stu.SessionId = this.SessionId;
            stu.Name = this.Name;
            stu.StudentNumber = this.StudentNumber;
            stu.ClassName = this.ClassName;
            stu.ClassId = this.ClassId;
            stu.Photo = this.Photo;
            stu.PhotoUrl = this.PhotoUrl;
            stu.Thumbnail = this.Thumbnail;
        }
    }
}
