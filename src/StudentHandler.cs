using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Windows;

namespace EasyClassServer
{
    public class RosterChangedEventArgs : EventArgs
    {
        public RosterChangedEventType EventType;
        public Student EventStudent;
        public string PropertyName;
        public bool loadFromDatabase = false;

        public RosterChangedEventArgs(RosterChangedEventType type) { EventType = type; }

        public RosterChangedEventArgs(RosterChangedEventType type, Student stu) { EventType = type; EventStudent = stu; }

        public RosterChangedEventArgs(RosterChangedEventType type, Student stu, string property)
        {
            EventType = type; EventStudent = stu; PropertyName = property;
        }

        public RosterChangedEventArgs(RosterChangedEventType type, Student stu, bool isLoad)
        {
            EventType = type; EventStudent = stu; loadFromDatabase = isLoad;
        }
    }

    public class StudentRoster
    {
        private List<Student> _StudentRoster = new List<Student>();
        public List<Student> Roster { get { return _StudentRoster; } }

        /// <summary>
        /// Each of these getters builds a new list on every call, so changing the result leaves the
        /// roster unchanged.
        /// </summary>
        public List<Student> OnlineRoster
        {
            get
            {
                List<Student> onlineRoster = new List<Student>();
                foreach (Student each in _StudentRoster)
                {
                    if (each.Online) { onlineRoster.Add(each); }
                }
                return onlineRoster;
            }
        }

        public List<string> Students
        {
            get
            {
                List<string> students = new List<string>();
                foreach (Student each in _StudentRoster)
                {
                    students.Add(each.Id);
                }
                return students;
            }
        }

        public List<string> OnlineStudents
        {
            get
            {
                List<string> students = new List<string>();
                foreach (Student each in _StudentRoster)
                {
                    if (each.Online) { students.Add(each.Id); }
                }
                return students;
            }
        }

        public Student Find(string uniqueId)
        {
            foreach (Student stu in _StudentRoster)
                if (stu.Id == uniqueId)
                    return stu;

            return null;
        }

        public Student Find(ulong sessionId)
        {
            foreach (Student stu in _StudentRoster)
                if (stu.SessionId == sessionId)
                    return stu;

            return null;
        }

        public Student Find(string uniqueId, ulong sessionId)
        {
            // A non-empty unique id takes priority; the session id is searched only when the
            // unique id is null or empty.
            if (uniqueId != null && uniqueId != "")
                return Find(uniqueId);
            else
                return Find(sessionId);
        }

        /// <summary>
        /// Students are matched by Id only; a duplicate Id updates the existing entry and raises
        /// Roster_Update instead of Roster_Add.
        /// </summary>
        public Student Append(Student stu, bool loadFromDatabase = false)
        {
            Student exsitingStudent = Find(stu.Id);
            if (exsitingStudent == null)
            {
                exsitingStudent = stu;
                // Only newly added students are subscribed, so each instance is subscribed once
                // however often it is appended.
                exsitingStudent.PropertyChanged += Student_PropertyChanged;
                this._StudentRoster.Add(stu);

                RosterChanged(this, new RosterChangedEventArgs(RosterChangedEventType.Roster_Add, stu, loadFromDatabase));
            }
            else
            {
                // A student already in the roster keeps online status if either copy is online, so
                // reloading stored data never marks a connected student offline.
                bool isOnline = stu.Online || exsitingStudent.Online;

                // CloneTo copies the incoming values onto the existing instance, which keeps its
                // PropertyChanged subscription and every reference held elsewhere.
                stu.CloneTo(ref exsitingStudent);

                exsitingStudent.Online = isOnline;
                this.RosterChanged(this, new RosterChangedEventArgs(RosterChangedEventType.Roster_Update, exsitingStudent, loadFromDatabase));
            }
            return exsitingStudent;
        }

        /// <summary>
        /// Every student is appended with loadFromDatabase set, so listeners can tell loaded
        /// entries from live joins.
        /// </summary>
        public void Load(List<Student> students)
        {
            foreach (Student s in students)
            {
                Append(s, true);
            }
        }

        public Student Remove(string uniqueId)
        {
            for (int i = 0; i < _StudentRoster.Count; ++i)
            {
                Student stu = _StudentRoster[i];
                if (stu.Id == uniqueId)
                {
                    // The student is taken out before the event fires, so handlers already see the
                    // roster without it.
                    _StudentRoster.RemoveAt(i);
                    RosterChanged(this, new RosterChangedEventArgs(RosterChangedEventType.Roster_Remove, stu));
                    return stu;
                }
            }
            return null;
        }

        public void Clear()
        {
            // An empty roster raises no Roster_Clear event.
            if (_StudentRoster.Any())
            {
                _StudentRoster.Clear();
                RosterChanged(this, new RosterChangedEventArgs(RosterChangedEventType.Roster_Clear, (Student)null));
            }
        }

        public Student this[string uniqueId]
        {
            get { return Find(uniqueId); }
        }

        public Student this[ulong sessionId]
        {
            get { return Find(sessionId); }
        }

        public delegate void RosterChangedEventHandler(Object sender, RosterChangedEventArgs e);
        /// <summary>
        /// The empty default delegate lets the event be raised without a null check when nobody
        /// listens.
        /// </summary>
        public event RosterChangedEventHandler RosterChanged = delegate { };

        /// <summary>
        /// Property changes not in these lists raise no roster event.
        /// </summary>
        private void Student_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Online changes become Roster_Online or Roster_Offline, carrying no property name.
            if (e.PropertyName == "Online")
            {
                this.RosterChanged(this, new RosterChangedEventArgs((sender as Student).Online ?
                    RosterChangedEventType.Roster_Online : RosterChangedEventType.Roster_Offline, sender as Student));
            }
            else if (e.PropertyName == "Name" || e.PropertyName == "Group" || e.PropertyName == "Score" || e.PropertyName == "PhotoUrl" || e.PropertyName == "Photo")
            {
                this.RosterChanged(this, new RosterChangedEventArgs(RosterChangedEventType.Roster_Update, sender as Student, e.PropertyName));
            }
        }

        public static StudentRoster Inst = new StudentRoster();
    }
}
