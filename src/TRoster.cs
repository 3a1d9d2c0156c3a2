/*
 * Keeps the shared teacher roster, keyed by teacher Id, and reports changes through the
 * RosterChanged delegate. The roster subscribes to each stored Teacher's PropertyChanged, so a
 * name or password edit comes out as TRE_Update. It unsubscribes whenever a teacher is replaced or
 * removed. Load raises no roster events, Append reports on every call, and Remove reports only
 * when the Id exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EasyClassServer
{
    //教师发生变化的枚举
    public enum TeacherRosterEvent
    {
        TRE_Append,
        TRE_Remove,
        TRE_Update,
    }

    //教师名册
    public class TeacherRoster
    {
        public static TeacherRoster Inst = new();
        private Dictionary<string, Teacher> _teachers = new(); //所有的教师

        public TeacherRoster() { }

        //从本地文件中读取到的教师信息
        public void Load(List<Teacher> list)
        {
            foreach (var t in list)
            {
                // The old object for an Id is detached first, so later edits to it no longer raise
                // events here.
                if (_teachers.Keys.Contains(t.Id))
                    _teachers[t.Id].PropertyChanged -= OnTeacherPropertyChanged;
                _teachers[t.Id] = t;
                t.PropertyChanged += OnTeacherPropertyChanged;
            }
        }

        // 添加一个教师.
        public void Append(Teacher t)
        {
            // An existing Id is replaced and reported as TRE_Update, not TRE_Append. Appending two
            // objects with Id "a" leaves one entry.
            if (_teachers.Keys.Contains(t.Id))
            {
                _teachers[t.Id].PropertyChanged -= OnTeacherPropertyChanged;
                _teachers[t.Id] = t;
                t.PropertyChanged += OnTeacherPropertyChanged;
                RosterChanged(t, TeacherRosterEvent.TRE_Update);
                return;
            }
            _teachers[t.Id] = t;
            t.PropertyChanged += OnTeacherPropertyChanged;
            RosterChanged(t, TeacherRosterEvent.TRE_Append);
        }

        //删除一个教师
        public void Remove(Teacher t)
        {
            if (_teachers.Keys.Contains(t.Id))
            {
                _teachers[t.Id].PropertyChanged -= OnTeacherPropertyChanged;
                _teachers.Remove(t.Id);
                RosterChanged(t, TeacherRosterEvent.TRE_Remove);
            }
        }

        //检查有没有这个教师
        public bool HaveThisMan(string name)
        {
            // Linear scan with an exact, case-sensitive Name comparison; Ids are not checked.
            foreach (var t in _teachers.Values)
            {
                if (t.Name == name)
                    return true;
            }
            return false;
        }

        //通过ID  返回教师
        public Teacher this[string uniqueId]
        {
            get
            {
                // An unknown id yields null instead of throwing.
                return _teachers.Keys.Contains(uniqueId) ? _teachers[uniqueId] : null;
            }
        }

        //返回教师名册
        public List<Teacher> Roster
        {
            get
            {
                // Returns a new list, so callers may change it without touching the roster, though
                // the Teacher objects are shared.
                List<Teacher> list = new();
                foreach (var t in _teachers.Values)
                    list.Add(t);
                return list;
            }
        }

        //教师属性一发生改变 就调用这个函数 其实是Teacher对象里定义了prop
        private void OnTeacherPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            RosterChanged(sender as Teacher, TeacherRosterEvent.TRE_Update);
        }

        //函数委托
        //Append、删除、修改都会调用此函数
        public delegate void TeacherRosterChangedDelegate(Teacher t, TeacherRosterEvent ev);
        /// <summary>
        /// Starts as an empty delegate, so it is invoked without a null check.
        /// </summary>
        public TeacherRosterChangedDelegate RosterChanged = delegate { return; };
    }
}
