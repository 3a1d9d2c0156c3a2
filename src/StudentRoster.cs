/*
 * Keeps the single roster of Student objects and reports changes to it as RosterChanged events. A
 * student is subscribed to when it enters the roster and unsubscribed when it leaves, and its
 * PropertyChanged notifications are relayed as online, offline or update events. Append merges a
 * student whose Id already exists into the existing object instead of adding a second one. All
 * lookups scan the list in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using log4net;

namespace EasyClassServer
{
    //名册变化的类型
    public enum RosterChangedEventType
    {
        Roster_Add,
        Roster_Remove,
        Roster_Update,
        Roster_Online,
        Roster_Offline,
        Roster_Clear,
    }

    public class RosterChangedEventArgs : EventArgs
    {
        public RosterChangedEventType EventType;
        public Student EventStudent;
        public string PropertyName;
        /// <summary>
        /// True for students added through Load; only the constructor taking a bool sets it.
        /// </summary>
        public bool loadFromDatabase;

        public RosterChangedEventArgs(RosterChangedEventType type)
        {
            EventType = type;
        }

        public RosterChangedEventArgs(RosterChangedEventType type, Student stu)
        {
            EventType = type;
            EventStudent = stu;
        }

        public RosterChangedEventArgs(RosterChangedEventType type, Student stu, string property)
        {
            EventType = type;
            EventStudent = stu;
            this.PropertyName = property;
        }

        public RosterChangedEventArgs(RosterChangedEventType type, Student stu, bool isLoad)
        {
            EventType = type;
            EventStudent = stu;
            loadFromDatabase = isLoad;
        }
    }

    public class StudentRoster
    {
        static public StudentRoster Inst = new StudentRoster();
        public delegate void RosterChangedEventHandler(object sender, RosterChangedEventArgs e);

        List<Student> _StudentRoster = new List<Student>();
        /// <summary>
        /// The empty initial handler lets the roster raise the event without a null check.
        /// </summary>
        public event RosterChangedEventHandler RosterChanged = (a, b) => { };

        public List<Student> Roster
        {
            // This is the live list, so adding or removing through it skips the subscription and
            // raises no event.
            get
            {
                return _StudentRoster;
            }
        }

        public List<Student> OnlineRoster
        {
            get
            {
                List<Student> list = new List<Student>();
                foreach (Student stu in _StudentRoster)
                {
                    if (stu.Online)
                    {
                        list.Add(stu);
                    }
                }
                return list;
            }
        }

        public List<string> Students
        {
            get
            {
                List<string> list = new List<string>();
                foreach (Student stu in _StudentRoster)
                {
                    list.Add(stu.Id);
                }
                return list;
            }
        }
        public List<string> OnlineStudents
        {
            get
            {
                List<string> list = new List<string>();
                foreach (Student stu in _StudentRoster)
                {
                    if (stu.Online)
                    {
                        list.Add(stu.Id);
                    }
                }
                return list;
            }
        }

        public Student Find(string uniqueId)
        {
            foreach (Student stu in _StudentRoster)
            {
                if (stu.Id == uniqueId)
                {
                    return stu;
                }
            }
            return null;
        }

        /// <summary>
        /// SessionId defaults to 0, so Find(0) returns the first student that was never given a
        /// session.
        /// </summary>
        public Student Find(ulong sessionId)
        {
            foreach (Student stu in _StudentRoster)
            {
                if (stu.SessionId == sessionId)
                {
                    return stu;
                }
            }
            return null;
        }

        public Student Find(string uniqueId, ulong sessionId)
        {
            // A non-empty id decides alone; if that id is not in the roster, the session id is not
            // tried.
            if (uniqueId != null && uniqueId != "")
                return Find(uniqueId);
            return Find(sessionId);
        }


        void Student_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Online changes become Roster_Online or Roster_Offline. The listed names become
            // Roster_Update carrying the property name, which StudentGroup checks for "Group". Any
            // other property, such as Thumbnail, is not relayed.
            if (e.PropertyName == "Online")
            {
                RosterChanged(this, new RosterChangedEventArgs((sender as Student).Online ? RosterChangedEventType.Roster_Online : RosterChangedEventType.Roster_Offline, sender as Student));
            }
            else if (e.PropertyName == "Name" || e.PropertyName == "Group" || e.PropertyName == "Score" || e.PropertyName == "PhotoUrl" || e.PropertyName == "Photo")
            {
                RosterChanged(this, new RosterChangedEventArgs(RosterChangedEventType.Roster_Update, sender as Student, e.PropertyName));
            }
        }

        public Student Append(Student stu, bool loadFromDatabase = false)
        {
            Student dest = Find(stu.Id);
            if (dest == null)
            {
                dest = stu;
                dest.PropertyChanged += Student_PropertyChanged;
                _StudentRoster.Add(stu);
                RosterChanged(this, new RosterChangedEventArgs(RosterChangedEventType.Roster_Add, stu, loadFromDatabase));
            }
            else
            {
                // A merge can bring a student online but never takes one offline. The copy raises
                // the target's own notifications first, so Name or Photo updates and a
                // Roster_Online may fire before the final Roster_Update, which carries no property
                // name. The caller's object is not added or subscribed, so callers should keep the
                // returned instance.
                bool isOnline = stu.Online || dest.Online;
                stu.CloneTo(ref dest);
                dest.Online = isOnline;
                RosterChanged(this, new RosterChangedEventArgs(RosterChangedEventType.Roster_Update, dest, loadFromDatabase));
            }
            return dest;
        }

        public void Load(List<Student> students)
        {
            foreach (Student stu in students)
            {
                // Each student is appended with loadFromDatabase set, which lets listeners tell
                // loaded students apart from other additions.
                Append(stu, true);
            }
        }

        public Student Remove(string uniqueId)
        {
            for (int i = 0; i < _StudentRoster.Count; ++i)
            {
                Student stu = _StudentRoster[i];
                if (stu.Id == uniqueId)
                {
                    // Only the first matching entry is removed; Append keeps ids unique.
                    _StudentRoster.RemoveAt(i);
                    stu.PropertyChanged -= Student_PropertyChanged;
                    RosterChanged(this, new RosterChangedEventArgs(RosterChangedEventType.Roster_Remove, stu));
                    return stu;
                }
            }
            return null;
        }

        public void Clear()
        {
            // An empty roster raises no Roster_Clear.
            if (_StudentRoster.Any())
            {
                foreach (Student stu in _StudentRoster)
                    stu.PropertyChanged -= Student_PropertyChanged;
                _StudentRoster.Clear();
                RosterChanged(this, new RosterChangedEventArgs(RosterChangedEventType.Roster_Clear, (Student)null));
            }
        }

        public Student this[string uniqueId]
        {
            get
            {
                // Both indexers delegate to Find and return null when nothing matches.
                return Find(uniqueId);
            }
        }

        public Student this[ulong sessionId]
        {
            get
            {
                return Find(sessionId);
            }
        }
    }
}
