using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;

namespace EasyClassServer
{
    public class StudentGroup
    {
        /// <summary>
        /// Membership is not stored; it is recomputed on each call from the students whose Group
        /// equals this GroupId.
        /// </summary>
        public List<string> Member
        {
            get
            {
                List<string> students = new List<string>();
                foreach(Student stu in StudentRoster.Inst.Roster)
                {
                    if(stu.Group == this.GroupId)
                    {
                        students.Add(stu.Id);
                    }
                }
                return students;
            }
        }

        public int GroupId { get { return _groupId; } }
        private int _groupId;
        /// <summary>
        /// Assigning the same name raises no event.
        /// </summary>
        public string GroupName { get { return _groupName; } set {
                if(_groupName != value)
                {
                    _groupName = value;
                    GroupList.Inst.GroupNotifyChanged(this, GroupEventType.Group_NameChanged, "Name", null);
                }
            } }
        private string _groupName;

        /// <summary>
        /// Assigning the same leader raises no event; the new leader id travels as the event's
        /// student id.
        /// </summary>
        public string Leader { get { return _leader; } set {
                if(_leader != value)
                {
                    _leader = value;
                    GroupList.Inst.GroupNotifyChanged(this, GroupEventType.Group_LeaderChanged, "Leader", _leader);
                }
            } }
        private string _leader;

        public delegate void MessageEventHandler(int groupId, string id, string type, string content, long timeStamp);
        public event MessageEventHandler MessageRecved = delegate { };

        public StudentGroup(int groupId)
        {
            _groupId = groupId;
            _groupName = string.Format(Properties.Resources.Group_Fmt, _groupId);
            // Each group subscribes to the roster singleton and is never unsubscribed, so groups
            // dropped from the list keep receiving roster events.
            StudentRoster.Inst.RosterChanged += OnRosterChanged;
        }

        public StudentGroup(int groupId, string name)
        {
            _groupId = groupId;
            _groupName = name;
            StudentRoster.Inst.RosterChanged += OnRosterChanged;
        }

        public void AppendMessage(string id, string type, string content, long timeStamp)
        {
            MessageRecved(_groupId, id, type, content, timeStamp);
        }

        /// <summary>
        /// Every group hears every Group change, so a student moving from group 2 to 3 makes group
        /// 3 raise Group_AppendMember and every other group, including ones the student never
        /// joined, raise Group_RemoveMember.
        /// </summary>
        private void OnRosterChanged(Object sender, RosterChangedEventArgs e)
        {
            if(e.EventType == RosterChangedEventType.Roster_Update && e.PropertyName == "Group")
            {
                if (e.EventStudent.Group == this.GroupId)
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
        public event GroupChangedEventHandler GroupChanged = delegate { };

        private Dictionary<int, StudentGroup> _groups = new Dictionary<int, StudentGroup>();
        public Dictionary<int, StudentGroup> Groups { get { return _groups; } }

        /// <summary>
        /// Group_Clear is raised even when there were no groups, with group id 0 and a null group.
        /// </summary>
        public void Clear()
        {
            _groups.Clear();
            GroupChanged(0, null, GroupEventType.Group_Clear, null, null);
        }

        /// <summary>
        /// Ids run from 1 to nGroups and replace any groups that already have those ids; zero or a
        /// negative count creates nothing.
        /// </summary>
        public void Create(int nGroups)
        {
            for(int count = 0; count < nGroups; count++)
            {
                StudentGroup sg = new StudentGroup(count + 1);

                _groups[sg.GroupId] = sg;
                GroupChanged(sg.GroupId, sg, GroupEventType.Group_Append, null, null);
            }
        }

        /// <summary>
        /// Returns the smallest positive id not yet used; with groups 1, 2 and 4 it returns 3.
        /// </summary>
        private int SelectGroupId()
        {
            int id = 1;
            while(true)
            {
                bool existing = false;
                foreach(KeyValuePair<int, StudentGroup> pair in _groups)
                {
                    if(pair.Key == id)
                    {
                        existing = true;
                        break;
                    }
                }
                if (!existing)
                    return id;
                ++id;
            }
        }

        public int Append()
        {
            StudentGroup newGroup = new StudentGroup(SelectGroupId());
            _groups[newGroup.GroupId] = newGroup;
            GroupChanged(newGroup.GroupId, newGroup, GroupEventType.Group_Append, null, null);
            return newGroup.GroupId;
        }

        /// <summary>
        /// An unknown id is ignored and raises no event.
        /// </summary>
        public void Remove(int group)
        {
            if(_groups.Keys.Contains(group))
            {
                _groups.Remove(group);
                GroupChanged(group, null, GroupEventType.Group_Removed, null, null);
            }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public StudentGroup this[int groupId]
        {
            get
            {
                if (_groups.Keys.Contains(groupId))
                    return _groups[groupId];
                else
                    return null;
            }
        }

        /// <summary>
        /// Groups are added or replaced by id without raising any GroupChanged event.
        /// </summary>
        public void SetGroups(List<StudentGroup> groups)
        {
            foreach (StudentGroup g in groups) { _groups[g.GroupId] = g; }
        }

        public void GroupNotifyChanged(StudentGroup g, GroupEventType type, string propertyName, string stuId)
        {
            GroupChanged(g.GroupId, g, type, propertyName, stuId);
        }

        public static GroupList Inst = new GroupList();
    }
}
