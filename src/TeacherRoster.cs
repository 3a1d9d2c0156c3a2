using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EasyClassServer
{
    /// <summary>
    /// Holds teachers by Id, one entry per Id; every stored teacher has this roster subscribed to
    /// its PropertyChanged, so property edits raise TRE_Update.
    /// </summary>
    public class TeacherRoster
    {
        public delegate void TeacherRosterChangedDelegate(Teacher t, TeacherRosterEvent ev);
        private Dictionary<string, Teacher> _teachers = new Dictionary<string, Teacher>();
        /// <summary>
        /// Starts with an empty handler so RosterChanged can be invoked without a null check.
        /// </summary>
        public TeacherRosterChangedDelegate RosterChanged = (a, b) => {};

        /// <summary>
        /// Raises no RosterChanged events; an Id already present is overwritten by the later entry.
        /// </summary>
        public void Load(List<Teacher> list)
        {
            foreach (var t in list)
            {
                _teachers[t.Id] = t;
                t.PropertyChanged += OnTeacherPropertyChanged;
            }
        }

        public void Append(Teacher t)
        {
            // An existing Id is replaced and reported as TRE_Update; a new Id is reported as
            // TRE_Append.
            if (_teachers.Keys.Contains(t.Id))
            {
                _teachers[t.Id] = t;
                t.PropertyChanged += OnTeacherPropertyChanged;
                RosterChanged(t, TeacherRosterEvent.TRE_Update);
            }
            else
            {
                _teachers[t.Id] = t;
                t.PropertyChanged += OnTeacherPropertyChanged;
                RosterChanged(t, TeacherRosterEvent.TRE_Append);
            }
        }

        public void Remove(Teacher t)
        {
            if (_teachers.Keys.Contains(t.Id))
            {
                _teachers.Remove(t.Id);
                RosterChanged(t, TeacherRosterEvent.TRE_Remove);
                // Unsubscribes so a removed teacher's later property changes no longer raise
                // TRE_Update.
                t.PropertyChanged -= OnTeacherPropertyChanged;
            }
        }

        /// <summary>
        /// Compares Name with ordinal, case-sensitive equality; returns true on the first match
        /// among possibly several.
        /// </summary>
        public bool HaveThisMan(string name)
        {
            foreach (var t in _teachers.Values)
            {
                if (t.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        public Teacher this[string uniqueId]
        {
            get
            {
                if (_teachers.Keys.Contains(uniqueId))
                {
                    return _teachers[uniqueId];
                }
                // An unknown Id yields null rather than throwing.
                return null;
            }
        }

        static public TeacherRoster Inst = new TeacherRoster();

        /// <summary>
        /// Returns a new list each call, so adding to or removing from it leaves the roster
        /// unchanged.
        /// </summary>
        public List<Teacher> Roster
        {
            get
            {
                List<Teacher> _r = new List<Teacher>();
                foreach (var t in _teachers.Values)
                {
                    _r.Add(t);
                }
                return _r;
            }
        }


        void OnTeacherPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RosterChanged(sender as Teacher, TeacherRosterEvent.TRE_Update);
        }

    }
}
