/*
 * Models student groups whose membership is not stored but derived from each Student.Group value
 * in StudentRoster. Every StudentGroup subscribes to roster changes in its constructor. It reports
 * group moves, renames and leader changes through the GroupList singleton, which keeps the groups
 * in a dictionary keyed by id and raises GroupChanged to listeners. Whenever GroupList drops or
 * replaces a group it calls Detach first, so the old object stops reacting to roster events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Windows;


namespace EasyClassServer
{
    //分组变化的类型
    public enum GroupEventType
    {
        Group_Append,
        Group_AppendMember,
        Group_RemoveMember,
        Group_NameChanged,
        Group_LeaderChanged,
        Group_Removed,
        Group_Clear,
    }

    public class StudentGroup
    {
        int _groupId;
        public List<string> Member
        {
            get
            {
                // Rebuilt on each read by scanning the whole roster, so the list is a snapshot and
                // editing it changes no student.
                List<string> list = new List<string>();
                foreach (Student stu in StudentRoster.Inst.Roster)
                {
                    if (stu.Group == GroupId)
                        list.Add(stu.Id);
                }
                return list;
            }
        }
        public int GroupId
        {
            get
            {
                return _groupId;
            }
        }

        string _groupName;
        public string GroupName
        {
            get
            {
                return _groupName;
            }
            set
            {
                if (_groupName != value)
                {
                    _groupName = value;
                    GroupList.Inst.GroupNotifyChanged(this, GroupEventType.Group_NameChanged, "Name", null);
                }
            }
        }

        string _leader;
        public string Leader
        {
            get
            {
                return _leader;
            }
            set
            {
                if (_leader != value)
                {
                    _leader = value;
                    // The new leader's id travels in the student id slot of the event.
                    GroupList.Inst.GroupNotifyChanged(this, GroupEventType.Group_LeaderChanged, "Leader", _leader);
                }
            }
        }

        public delegate void MessageEventHandler(int groupId, string id, string type, string content, long timeStamp);
        public event MessageEventHandler MessageReceived = (a,b,c,d,e)=> { };

        public StudentGroup(int groupId)
        {
            _groupId = groupId;
            // The default name fills the Group_Fmt resource with the id, in the current resource
            // culture.
            _groupName = string.Format(Properties.Resources.Group_Fmt, _groupId);
            // The subscription lasts until Detach, so a group dropped without calling it keeps
            // receiving roster events.
            StudentRoster.Inst.RosterChanged += OnRosterChanged;
        }

        public StudentGroup(int groupId, string name)
        {
            _groupId = groupId;
            _groupName = name;
            StudentRoster.Inst.RosterChanged += OnRosterChanged;
        }

        /// <summary>
        /// Stops listening to the roster; GroupList calls it when the group leaves the list.
        /// </summary>
        public void Detach()
        {
            StudentRoster.Inst.RosterChanged -= OnRosterChanged;
        }

        public void AppendMessage(string id, string type, string content, long timeStamp)
        {
            MessageReceived(_groupId, id, type, content, timeStamp);
        }

        void OnRosterChanged(object sender, RosterChangedEventArgs e)
        {
            // Every group sees each roster update. When a student's Group changes, the group with
            // the new id reports Group_AppendMember, and every other group reports
            // Group_RemoveMember for that student, whether or not it held them. For example,
            // moving a student to 2 with groups 1, 2 and 3 yields one append from group 2 and
            // removes from groups 1 and 3.
            if (e.EventType == RosterChangedEventType.Roster_Update && e.PropertyName == "Group")
            {
                if (e.EventStudent.Group == GroupId)
                {
                    GroupList.Inst.GroupNotifyChanged(this, GroupEventType.Group_AppendMember, null, e.EventStudent.Id);
                }
                else
                {
                    GroupList.Inst.GroupNotifyChanged(this, GroupEventType.Group_RemoveMember, null, e.EventStudent.Id);
                }
            }
        }
    }

    public class GroupList
    {
        public delegate void GroupChangedEventHandler(int groupId, StudentGroup group, GroupEventType type, string propertyName, string stuId);
        public event GroupChangedEventHandler GroupChanged = (a,b,c,d,e)=> { };
        static public GroupList Inst = new GroupList();

        Dictionary<int, StudentGroup> _groups = new Dictionary<int, StudentGroup>();
        public Dictionary<int, StudentGroup> Groups
        {
            get
            {
                return _groups;
            }
        }

        public int Count
        {
            get
            {
                return _groups.Count;
            }
        }

        /// <summary>
        /// The groups in id order.
        /// </summary>
        public List<StudentGroup> Sorted
        {
            get
            {
                return _groups.Values.OrderBy(g => g.GroupId).ToList();
            }
        }

        public void Clear()
        {
            foreach (StudentGroup g in _groups.Values)
                g.Detach();
            _groups.Clear();
            // Listeners get group id 0 and a null group for a clear.
            GroupChanged(0, null, GroupEventType.Group_Clear, null, null);
        }

        public void Create(int nGroups)
        {
            // Ids run from 1 to nGroups. An existing group with the same id is detached and
            // replaced, and groups with higher ids stay. For example, Create(3) over groups {1, 2,
            // 5} replaces 1 and 2, adds 3 and keeps 5, raising Group_Append three times.
            for (int id = 0; id < nGroups; ++id)
            {
                StudentGroup g = new StudentGroup(id + 1);
                this[g.GroupId]?.Detach();
                _groups[g.GroupId] = g;
                GroupChanged(g.GroupId, g, GroupEventType.Group_Append, null, null);
            }
        }

        int SelectGroupId()
        {
            // Returns the smallest positive id not in use, so gaps are reused first: with groups
            // {1, 2, 4} the result is 3.
            int groupId = 1;
            while (true)
            {
                bool hasSameId = false;
                foreach (KeyValuePair<int, StudentGroup> kv in _groups)
                {
                    if (kv.Key == groupId)
                    {
                        hasSameId = true;
                        break;
                    }
                }
                if (!hasSameId)
                {
                    return groupId;
                }
                ++groupId;
            }
        }

        public int Append()
        {
            StudentGroup g = new StudentGroup(SelectGroupId());
            // No Detach is needed because SelectGroupId returns an unused id.
            _groups[g.GroupId] = g;
            GroupChanged(g.GroupId, g, GroupEventType.Group_Append, null, null);
            return g.GroupId;
        }

        public void Remove(int group)
        {
            // An unknown id is ignored and raises no event.
            if (_groups.Keys.Contains(group))
            {
                _groups[group].Detach();
                _groups.Remove(group);
                GroupChanged(group, null, GroupEventType.Group_Removed, null, null);
            }
        }

        public StudentGroup this[int groupId]
        {
            get
            {
                if (_groups.Keys.Contains(groupId))
                    return _groups[groupId];
                return null;
            }
        }

        /// <summary>
        /// Adds or replaces groups without raising GroupChanged; the incoming groups already
        /// subscribed to the roster in their constructors.
        /// </summary>
        public void SetGroups(List<StudentGroup> groups)
        {
            foreach (StudentGroup g in groups)
            {
                this[g.GroupId]?.Detach();
                _groups[g.GroupId] = g;
            }
        }

        public void GroupNotifyChanged(StudentGroup g, GroupEventType type, string propertyName, string stuId)
        {
            GroupChanged(g.GroupId, g, type, propertyName, stuId);
        }
    }

}
