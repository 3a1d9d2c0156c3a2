/*
 * Shows one student group as a 480×320 card with its editable name, a StudentItem for each member,
 * and the sum of the members' scores. The constructor reads the group from GroupList.Inst and
 * subscribes to the list's GroupChanged event and to each member's PropertyChanged. Through those
 * subscriptions, added or removed members, renames and score changes keep the card in step, and
 * the Unloaded handler drops the subscriptions again. The buttons all act on the same group id.
 * Closing sets each shown member's Group to 0 and removes both the group and the card; the other
 * buttons open set-up, praise, file-sending and chat windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EasyClassServer.ValvoroControl
{
    public partial class GroupSiteItem : UserControl
    {
        /// <summary>
        /// Key into GroupList.Inst for the group this card shows; handlers look the group up again
        /// through it instead of holding the StudentGroup.
        /// </summary>
        private int _group;
        /// <summary>
        /// Created once in the constructor, only when the group exists, and shown again on every
        /// chat click.
        /// </summary>
        private ChatWindow _chatWindow;
        public GroupSiteItem(int group)
        {
            InitializeComponent();
            Width = 480;
            Height = 320;
            _group = group;
            // Subscribed before anything else, so the cleanup runs whenever the card leaves the
            // visual tree.
            Unloaded += GroupSiteItem_Unloaded;
            StudentGroup studentGroup = GroupList.Inst[_group];
            if (studentGroup != null)
            {
                TBGroupName.Text = studentGroup.GroupName;//组名
                GroupList.Inst.GroupChanged += GroupChanged;//组的事件
                // Scores are summed while the member cards are built; for example, members with 3,
                // 5 and 0 give 8.
                int score = 0;//组成员
                foreach (string stuId in studentGroup.Member)
                {
                    Student stu = StudentRoster.Inst[stuId];
                    // Score changes on any member then reach UpdateScore through
                    // Stu_PropertyChanged.
                    stu.PropertyChanged += Stu_PropertyChanged;
                    StudentItem stuItem = new StudentItem(stu);
                    stuItem.FontSize = 12;
                    MemberLayout.Children.Add(stuItem);
                    score += stu.Score;
                }
                TBScore.Text = score.ToString();//组分数
                _chatWindow = new ChatWindow(_group);
            }
        }
        private void UpdateScore()//计算组分数
        {
            // Recomputes from the group's current Member list rather than from the shown cards. If
            // the group no longer exists, the text keeps its old value.
            int score = 0;
            StudentGroup studentGroup = GroupList.Inst[_group];
            if (studentGroup != null)
            {
                foreach (string stuId in studentGroup.Member)
                {
                    Student stu = StudentRoster.Inst[stuId];
                    score += stu.Score;
                }
                TBScore.Text = score.ToString();
            }
        }
        /// <summary>
        /// A card leaves its panel when the cards are rebuilt or it is closed; it then stops
        /// listening, so neither the group list nor the students keep it alive.
        /// </summary>
        private void GroupSiteItem_Unloaded(object sender, RoutedEventArgs e)
        {
            GroupList.Inst.GroupChanged -= GroupChanged;
            // Unsubscribes from every student in the roster, not only current members, which also
            // covers students removed from the group after they were subscribed.
            foreach (Student stu in StudentRoster.Inst.Roster)
                stu.PropertyChanged -= Stu_PropertyChanged;
        }
        private void Stu_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Score")
            {
                UpdateScore();//学生分数改动计算组分数
            }
        }
        private void GroupChanged(int groupId, StudentGroup group, GroupEventType type, string propertyName, string stuId)//分组变动事件
        {
            // Every card receives every group's events, so each card ignores events for other ids.
            if (groupId != _group)
            {
                return;
            }
            switch (type)
            {
                case GroupEventType.Group_AppendMember://添加成员
                    // The check keeps a second card from being added when the member is already
                    // shown.
                    if (!FindMember(stuId))
                    {
                        StudentItem stuItem = new StudentItem(StudentRoster.Inst[stuId]);
                        stuItem.FontSize = 12;
                        MemberLayout.Children.Add(stuItem);
                        StudentRoster.Inst[stuId].PropertyChanged += Stu_PropertyChanged;
                    }
                    break;
                case GroupEventType.Group_RemoveMember://移除成员
                    // Removes the first card whose student id matches and stops enumerating as
                    // soon as the collection has changed.
                    foreach (Object obj in MemberLayout.Children)
                    {
                        if (typeof(StudentItem).IsInstanceOfType(obj) && (obj as StudentItem).Stu.Id == stuId)
                        {
                            MemberLayout.Children.Remove(obj as UIElement);//删除组成员
                            break;
                        }
                    }
                    break;
                case GroupEventType.Group_NameChanged://组名改变
                    TBGroupName.Text = group.GroupName;
                    break;
            }
            // Runs for every event type of this group, so the total is recomputed even after a
            // rename.
            UpdateScore();//刷新组分数
        }
        private void TBGroupName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Guards against the handler running before the named TextBox field is assigned.
            if (TBGroupName != null)
            {
                // Id 0 is the value BtnClose gives students who leave a group; a card with that id
                // never writes its name back.
                if (_group != 0)
                {
                    // Typing writes the name straight to the group. Setting Text in the
                    // constructor or on Group_NameChanged also runs this handler.
                    GroupList.Inst[_group].GroupName = TBGroupName.Text;//处理组名改变
                }
            }
        }
        private bool FindMember(string uniqueId)
        {
            foreach (Object obj in MemberLayout.Children)
            {
                if (typeof(StudentItem).IsInstanceOfType(obj) && (obj as StudentItem).Stu.Id == uniqueId)
                {
                    return true;
                }
            }
            return false;
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            MessageWindow mw = new MessageWindow(Properties.Resources.Group_Tip2, Properties.Resources.Group_Tip, //你确定要关闭这个分组吗
                MessageWindowType.YesNo);
            mw.ShowDialog();
            if (mw.Ret == DialogRetCode.RetYes)
            {
                // Ids are gathered from the shown cards first and the students changed afterwards.
                // This way the pass over MemberLayout.Children is finished before any handler that
                // reacts to the Group change runs.
                List<string> unids = new List<string>();
                foreach (Object obj in MemberLayout.Children)
                {
                    if (typeof(StudentItem).IsInstanceOfType(obj))
                    {
                        unids.Add((obj as StudentItem).Stu.Id);
                    }
                }
                foreach (string unid in unids)
                {
                    StudentRoster.Inst[unid].Group = 0;
                }
                // The group leaves the list first, then the card leaves its parent panel, which
                // raises Unloaded and drops the subscriptions.
                GroupList.Inst.Remove(_group);
                (Parent as Panel).Children.Remove(this);
            }
        }
        private void BtnSet_Click(object sender, RoutedEventArgs e)
        {
            GroupWindow groupWindow = new GroupWindow(_group);
            groupWindow.ShowDialog();
        }
        private void BtnPraise_Click(object sender, RoutedEventArgs e)
        {
            // Praise targets the students shown on the card, and no window opens when the card
            // shows none.
            List<string> unids = new List<string>();
            foreach (Object obj in MemberLayout.Children)
            {
                if (typeof(StudentItem).IsInstanceOfType(obj))
                {
                    unids.Add((obj as StudentItem).Stu.Id);
                }
            }
            if (unids.Any())
            {
                PraiseWindow praiseWindow = new PraiseWindow(unids) { Owner = MainWindow.Inst };
                praiseWindow.ShowDialog();
            }
        }
        private void BtnFile_Click(object sender, RoutedEventArgs e)
        {
            StudentGroup studentGroup = GroupList.Inst[_group];
            // File sending uses the group's Member list instead of the cards, and shows a message
            // when the group is missing or empty.
            if (studentGroup == null || studentGroup.Member.Count == 0)
            {
                MessageWindow mw = new MessageWindow(Properties.Resources.Group_Tip3, //没有组成员
                    Properties.Resources.Group_Tip, MessageWindowType.Message);
                mw.ShowDialog();
            }
            else
            {
                MainWindow.Inst.ShowSendFileDialog(studentGroup.Member);
            }
        }
        private void BtnChat_Click(object sender, RoutedEventArgs e)
        {
            // The same window instance is reused each time, with the main window as its owner.
            _chatWindow.Owner = MainWindow.Inst;
            _chatWindow.Show(true);
        }
    }
}
