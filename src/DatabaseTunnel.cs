using System;
using System.Collections.Generic;
using System.Linq;

namespace EasyClassServer
{
    /// <summary>
    /// Defines an interface for database operations related to students, group and class room.
    /// It includes abstract methods to retrieve, manage and monitor changes in students, group and class room.
    /// </summary>
    public abstract class DatabaseTunnel
    {
        /// <summary>
        /// Shared instance slot. CreateLocalDatabaseTunnel does not assign it, so the caller must
        /// store the result here.
        /// </summary>
        public static DatabaseTunnel DataBaseInst;  // instance of database tunnel

        //get web url
        public abstract string WebUrl { get; }

        /// <summary>
        /// Retrieves a list of students from database.
        /// </summary>
        /// <param name="classId">class which student belong to</param>
        /// <returns>List of students</returns>
        public abstract List<Student> GetStudents(string classId);

        /// <summary>
        /// Retrieves a list of class rooms from database.
        /// </summary>
        /// <returns>List of class rooms</returns>
        public abstract List<ClassRoom> GetClassRooms();

        /// <summary>
        /// Event handler for student roster changes.
        /// </summary>
        /// <param name="sender">The sender triggered the changes</param>
        /// <param name="e">Information about the change</param>
        public abstract void OnStudentRosterChanged(object sender, RosterChangedEventArgs e);

        /// <summary>
        /// Event handler for group changes.
        /// </summary>
        /// <param name="groupId">ID of group which be changed</param>
        /// <param name="group">The group info</param>
        /// <param name="type">Type of the change event</param>
        /// <param name="propertyName">Property that was changed.</param>
        /// <param name="stuId">Student id</param>
        public abstract void OnGroupChanged(int groupId, StudentGroup group, GroupEventType type, string propertyName, string stuId);

        /// <summary>
        /// Event handler for class room changes.
        /// </summary>
        /// <param name="cr">The class room that was changed</param>
        public abstract void OnClassRoomChanged(ClassRoom cr);

        /// <summary>
        /// Event handler for teacher roster changes.
        /// </summary>
        /// <param name="t">The teacher that was changed</param>
        /// <param name="ev">Type of the change event</param>
        public abstract void OnTeacherRosterChanged(Teacher t, TeacherRosterEvent ev);
        

        /// <summary>
        /// Query class name by class id
        /// </summary>
        /// <param name="classId">class which student belong to</param>
        /// <returns>The class name</returns>
        public abstract String QueryClassName(string classId);

        /// <summary>
        /// remove a class room
        /// </summary>
        /// <param name="classId">class which student belong to</param>
        public abstract void RemoveClassRoom(string classId);

        /// <summary>
        /// Create default class room and insert into database.
        /// </summary>
        /// <returns>The class room</returns>
        public abstract ClassRoom CreateClassRoom();

        /// <summary>
        /// Teacher login
        /// </summary>
        /// <param name="name">Teacher name to login</param>
        /// <param name="password">Teacher password to login</param>
        /// <returns>true if success, false otherwise</returns>
        public abstract bool TeacherLogin(string name, string password);

        /// <summary>
        /// Retrieves a list of groups from database.
        /// </summary>
        /// <returns>List of group</returns>
        public abstract List<StudentGroup> GetGroups();

        /// <summary>
        /// Retrieves a list of name of teachers login at local before
        /// </summary>
        /// <param name="nMax">Max number of return Teachers</param>
        /// <returns>List of teacher name</returns>
        public abstract List<Teacher> GetLastLoginTeacherNames(int nMax);

        /// <summary>
        /// Close the database tunnel
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Each call builds a new LocalDatabaseTunnel for the given file and does not reuse an
        /// earlier one.
        /// </summary>
        public static DatabaseTunnel CreateLocalDatabaseTunnel(String dbfile)
        {
            return new LocalDatabaseTunnel(dbfile);
        }


        private string _teacherId;
        private string _teacherName;
        private string _teacherToken;
        private string _className;
        private string _classId;
        private string _apiUrl;

        /// <summary>
        /// Starts with an empty delegate so the setters can raise the event without a null check
        /// when nothing has subscribed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

        public string TeacherInfo = "";
        /// <summary>
        /// Keyed by class id. The ClassId setter only accepts ids found here, so this must be
        /// filled before ClassId is set or the class falls back to the public one.
        /// </summary>
        public Dictionary<string, ClassRoom> TeacherAvailableClasses = new Dictionary<string, ClassRoom>();

        /// <summary>
        /// Fallback class id used whenever the requested id is not among TeacherAvailableClasses.
        /// </summary>
        public static readonly string publicClassId = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
        public static readonly string publicClassName = Properties.Resources.Global_PublicClass;

        /// <summary>
        /// Gets or sets the teacher id
        /// </summary>
        public string TeacherId
        {
            get { return _teacherId; }
            set
            {
                // Raises PropertyChanged only on a real change, using an ordinal string
                // comparison. Assigning the same value again does nothing.
                if (_teacherId != value)
                {
                    _teacherId = value;
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(TeacherId)));
                }
            }
        }

        /// <summary>
        /// Gets or sets the teacher name
        /// </summary>
        public string TeacherName
        {
            get { return _teacherName; }
            set
            {
                if (_teacherName != value)
                {
                    _teacherName = value;
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(TeacherName)));
                }
            }
        }

        /// <summary>
        /// Gets or sets the teacher token
        /// </summary>
        public string TeacherToken
        {
            get { return _teacherToken; }
            set
            {
                if (_teacherToken != value)
                {
                    _teacherToken = value;
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(TeacherToken)));
                }
            }
        }

        /// <summary>
        /// Gets or sets the class name
        /// </summary>
        public string ClassName
        {
            get { return _className; }
            set
            {
                if (_className != value)
                {
                    _className = value;
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ClassName)));
                }
            }
        }

        /// <summary>
        /// Gets or sets the class id
        /// </summary>
        public string ClassId
        {
            get { return _classId; }
            set
            {
                var val = value;
                // Any id not in TeacherAvailableClasses is replaced by publicClassId, including
                // publicClassId itself when it has no entry. A null value throws here, because the
                // dictionary rejects null keys.
                if (!TeacherAvailableClasses.Keys.Contains(value)) val = publicClassId;
                // Setting the current id again returns early and does not reload the roster.
                if (_classId != val)
                {
                    _classId = val;

                    // Indexing is safe here, since the check above left only available ids or
                    // publicClassId. The public id always shows publicClassName, even if the
                    // dictionary holds an entry for it.
                    if (_classId != publicClassId)
                    {
                        ClassName = TeacherAvailableClasses[_classId].Name;
                    }
                    else
                    {
                        ClassName = publicClassName;
                    }

                    // 记录最近用的班级
                    ValvoroUtil.SetProfileString("SET", "ClassId", val);

                    // The roster is cleared before ClassId listeners are notified. Students are
                    // appended afterwards, so a handler that reads the roster during the
                    // notification sees it empty.
                    StudentRoster.Inst.Clear();
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ClassId)));

                    foreach (Student stu in GetStudents(val))
                    {
                        StudentRoster.Inst.Append(stu, true);
                    }
                }
            }
        }

        public string ApiUrl
        {
            get { return _apiUrl; }
            // Unlike the other properties, this setter raises no PropertyChanged.
            set
            {
                if (_apiUrl != value)
                {
                    _apiUrl = value;
                }
            }
        }
    }
}
