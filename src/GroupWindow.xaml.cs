/*
 * Shows one student group for editing: the group's members fill one panel and students in group 0
 * fill another, each shown as a clickable item. Clicking an item only toggles its selection. The
 * two move buttons then set each selected student's Group and carry its item to the other panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EasyClassServer.ValvoroControl;
namespace EasyClassServer
{
    /// <summary>
    /// Interaction logic for GroupWindow.xaml
    /// </summary>
    public partial class GroupWindow : Window
    {
        /// <summary>
        /// Group number given to students moved in; also the key used to look up the group in
        /// GroupList.
        /// </summary>
        int _groupId;


        /// <summary>
        /// constructor
        /// </summary>
        public GroupWindow(int groupId)
        {
            InitializeComponent();
            _groupId = groupId;
            StudentGroup group = GroupList.Inst[groupId];

            TBGroupName.Text = group.GroupName;

            // Member entries are used as keys into the student roster to fetch each Student.
            foreach (string stuName in group.Member)
            {
                StudentItem item = new StudentItem(StudentRoster.Inst[stuName]);
                item.ItemClicked += new StudentItem.StudentItemClickDelegate(OnItemClicked);
                GroupLayout.Children.Add(item);
            }
            foreach (Student stu in StudentRoster.Inst.Roster)
            {
                // Group 0 marks an ungrouped student, the same value BtnMoveOut_Click assigns.
                if (stu.Group == 0)
                {
                    StudentItem item = new StudentItem(stu);
                    item.ItemClicked += new StudentItem.StudentItemClickDelegate(OnItemClicked);
                    NoGroupLayout.Children.Add(item);
                }
            }
        }

        void OnItemClicked(StudentItem item)
        {
            item.Selected = !item.Selected;
        }


        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnMoveOut_Click(object sender, RoutedEventArgs e)
        {
            bool done;

            // After each move the foreach breaks and the scan restarts, so the panel's children
            // are never enumerated after being changed. The loop ends on a pass that finds no
            // selected item. Moved items stay selected.
            do
            {
                done = true;
                foreach (Control ctrl in GroupLayout.Children)
                {
                    StudentItem item = ctrl as StudentItem;
                    if (item.Selected)
                    {
                        item.Stu.Group = 0;
                        GroupLayout.Children.Remove(item);
                        NoGroupLayout.Children.Add(item);
                        done = false;
                        break;
                    }
                }
            } while (!done);
        }

        private void BtnMoveIn_Click(object sender, RoutedEventArgs e)
        {
            bool done;
            do
            {
                done = true;
                foreach (Control ctrl in NoGroupLayout.Children)
                {
                    StudentItem item = ctrl as StudentItem;
                    if (item.Selected)
                    {
                        item.Stu.Group = _groupId;

                        NoGroupLayout.Children.Remove(item);
                        GroupLayout.Children.Add(item);
                        done = false;
                        break;
                    }
                }
            } while (!done);
        }
        /// <summary>
        /// Lets the window be dragged by its border.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
