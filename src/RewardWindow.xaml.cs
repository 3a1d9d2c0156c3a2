/*
 * Lets the teacher pick students, by group when any group exists or from the whole roster
 * otherwise, and award each picked student one point. The picking list is built once in the
 * constructor. The select-all button and the items' change events keep each other in step.
 * BtnReset toggles between awarding and resetting: awarding copies the picked students into
 * StudentPanel, adds one to each Score and shows the end layout, and resetting clears every
 * selection and returns to the begin layout. Load and close send matching actions to the master.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Newtonsoft.Json.Linq;

namespace EasyClassServer
{
    /// <summary>
    /// RewardWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RewardWindow : Window
    {
        /// <summary>
        /// Created lazily on first Inst access and set back to null in Window_Closed so the next
        /// access builds a new window.
        /// </summary>
        private static RewardWindow _inst;
        public static RewardWindow Inst
        {
            get
            {
                if (_inst == null)
                    _inst = new RewardWindow();
                return _inst;
            }
        }
        public static bool IsNull()
        {
            return _inst == null;
        }
        public static void Quit()
        {
            if (_inst != null)
                _inst.Close();
        }

        /// <summary>
        /// Group mode is used when any group exists; otherwise the window lists every student.
        /// Later handlers tell the mode apart by GroupScroll.IsVisible.
        /// </summary>
        public RewardWindow()
        {
            InitializeComponent();

            this.Icon = App.Icon;

            aReward.Fps = 25;
            aReward.Path = AppDomain.CurrentDomain.BaseDirectory + "/data/apng/奖励";

            if (GroupList.Inst.Count != 0)
            {
                GroupScroll.Visibility = Visibility.Visible;
                foreach (var group in GroupList.Inst.Sorted)
                {
                    var item = new GroupItem2(group);
                    GroupLayout.Children.Add(item);
                    // Each group tile reports changes to its all-selected state, so the select-all
                    // button can follow it.
                    item.IsAllSelectedChanged += Item_IsAllSelectedChanged;
                }
            }
            else
            {
                StudentBorder.Visibility = Visibility.Visible;
                foreach (var stu in StudentRoster.Inst.Roster)
                {
                    var item = new StudentItem6(stu);
                    StudentLayout.Children.Add(item);
                    item.IsSelectChanged += Item_IsSelectChanged;
                }
            }
        }

        /// <summary>
        /// Select-all ends up checked only when every student item is selected; the loop stops at
        /// the first unselected one.
        /// </summary>
        private void Item_IsSelectChanged(object sender, RoutedEventArgs e)
        {
            bool check = true;
            foreach (object obj in StudentLayout.Children)
            {
                if (!(obj as StudentItem6).IsSelected)
                {
                    check = false;
                    break;
                }
            }
            BtnSelectAll.IsChecked = check;
        }

        /// <summary>
        /// Same rule in group mode, using each group's IsAllSelected.
        /// </summary>
        private void Item_IsAllSelectedChanged(object sender, RoutedEventArgs e)
        {
            bool check = true;
            foreach (object obj in GroupLayout.Children)
            {
                if (!(obj as GroupItem2).IsAllSelected)
                {
                    check = false;
                    break;
                }
            }
            BtnSelectAll.IsChecked = check;
        }

        private void BtnQuit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Checked after the click means award the current selection; unchecked means start a fresh
        /// selection.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            if (BtnReset.IsChecked == true)
            {
                // StudentPanel is rebuilt on each award; a reset leaves the last awarded list in
                // place until the next award clears it.
                StudentPanel.Children.Clear();

                if (GroupScroll.IsVisible)
                {
                    foreach (object obj in GroupLayout.Children)
                    {
                        GroupItem2 group = obj as GroupItem2;
                        foreach (Student stu in group.Selected)
                        {
                            var item = new StudentItem6(stu);
                            StudentPanel.Children.Add(item);
                        }
                    }
                }
                else
                {
                    foreach (var obj in StudentLayout.Children)
                    {
                        var item  = obj as StudentItem6;
                        if (item.IsSelected)
                        {
                            // A new StudentItem6 is made rather than moving the selected one,
                            // because a WPF element can have only one parent panel.
                            var stu = new StudentItem6(item.Student);
                            StudentPanel.Children.Add(stu);
                        }
                    }
                }

                // With nobody selected, the button is unchecked again and no score changes.
                if (StudentPanel.Children.Count == 0)
                {
                    BtnReset.IsChecked = false;
                    return;
                }

                foreach (object obj in StudentPanel.Children)
                {
                    StudentItem6 item = obj as StudentItem6;
                    // Each listed entry adds exactly one point to its student's Score.
                    item.Student.Score += 1;
                }

                BeginLayout.Visibility = Visibility.Hidden;
                EndLayout.Visibility = Visibility.Visible;
            }
            else
            {
                // Both layouts are cleared, but the constructor fills only one of them, so the
                // other loop runs over no items.
                foreach (var obj in GroupLayout.Children)
                {
                    GroupItem2 item = obj as GroupItem2;
                    item.IsAllSelected = false;
                }

                foreach (var obj in StudentLayout.Children)
                {
                    var item = obj as StudentItem6;
                    item.IsSelected = false;
                }

                BeginLayout.Visibility = Visibility.Visible;
                EndLayout.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The window-closed action on close pairs with the window-opened action sent on load.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            JObject obj = new JObject();
            obj["action"] = (int)DraviriaAction.ACTION_REWARD_WINDOW_CLOSED;
            NetServer.Inst.Send(NetServer.Inst.Master, "com.ixroria.smartclass.msg.MsgDraviria", obj);
            _inst = null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Announces the open window to the master.
            JObject obj = new JObject();
            obj["action"] = (int)DraviriaAction.ACTION_REWARD_WINDOW_OPENED;
            NetServer.Inst.Send(NetServer.Inst.Master, "com.ixroria.smartclass.msg.MsgDraviria", obj);
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Pushes the button's new state to every item in whichever mode the constructor chose.
            bool select = BtnSelectAll.IsChecked == true;

            if (GroupScroll.IsVisible)
            {
                foreach (var obj in GroupLayout.Children)
                {
                    GroupItem2 item = obj as GroupItem2;
                    item.IsAllSelected = select;
                }
            }
            else
            {
                foreach (var obj in StudentLayout.Children)
                {
                    StudentItem6 item = obj as StudentItem6;
                    item.IsSelected = select;
                }
            }
        }

    }
}
