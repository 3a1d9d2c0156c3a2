/*
 * Shows one student group: a name header, a panel of StudentItem4 entries and a reward button.
 * Append adds a student at most once, matched by Id. The reward button flashes a reward layout for
 * about one second and adds one point to each online member's Score in StudentRoster.Inst.
 */
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer {
    /// <summary>
    /// GroupItem1.xaml 的交互逻辑
    /// </summary>
    public partial class GroupItem1 : UserControl {
        public GroupItem1(StudentGroup g) {
            InitializeComponent();
            Group = g;
        }
        /// <summary>
        /// Duplicates are detected by Student.Id, not by reference. A repeat call is ignored, and
        /// its delta is not applied to the existing item.
        /// </summary>
        public void Append(Student stu, long delta) {
            foreach (var child in this.StudentPanel.Children) {
                var item1 = child as StudentItem4;
                if (item1 != null && item1.Student.Id == stu.Id) {
                    return;
                }
            }
            StudentItem4 item = new StudentItem4();
            item.Student = stu;
            item.TimeDelta = delta;
            StudentPanel.Children.Add(item);
        }
        private StudentGroup _group = null;
        public StudentGroup Group {
            get { return _group; }
            set {
                // The Group setter also refreshes the header text, so assigning a group with a
                // null reference would fail at GroupName.
                _group = value;
                TBName.Text = _group.GroupName;
            }
        }

        private void BtnReward_Click(object sender, RoutedEventArgs e) {
            this.RewardLayout.Visibility = Visibility.Visible;
            // The wait runs on a pool thread. The layout is hidden through the Dispatcher because
            // only the UI thread may touch the element.
            System.Threading.Tasks.Task.Run(() => {
                System.Threading.Thread.Sleep(1000);
                Dispatcher.BeginInvoke((System.Action)(() => {
                    this.RewardLayout.Visibility = Visibility.Hidden;

                }));
            });
            foreach (var id in Group.Member) {
                Student stu = StudentRoster.Inst[id];
                // Offline members are skipped and get no point.
                if (stu.Online) {
                    stu.Score += 1;
                }
            }
        }
    }
}
