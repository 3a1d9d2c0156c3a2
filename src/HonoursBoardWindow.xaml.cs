/*
 * Shows the honours board: students ranked by descending score, the top ten by default and all of
 * them after expanding. Building the list hides the floating pane, and closing the board shows the
 * pane again unless the ShowHonourBoard setting is 0. Each row reports rank changes through
 * ScoreChanged, and the board then rebuilds at the same length. GetIndex gives rows their new rank
 * using the same ordering as the display. Inst points at the open board and is cleared when it
 * closes.
 */
using EasyClassServer.Properties;
using System;
using System.Windows;
using System.Windows.Input;

namespace EasyClassServer
{
    /// <summary>
    /// EasyClassServer榜单窗口
    /// </summary>
    public partial class HonoursBoardWindow : Window
    {
        public static HonoursBoardWindow Inst = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public HonoursBoardWindow()
        {
            InitializeComponent();
            ShowBoard();

            Inst = this;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 显示前max个排名学生
        /// </summary>
        /// <param name="nMax">前max名</param>
        public void ShowBoard(int nMax = 10)
        {
            HonorLayout.Children.Clear();

            var RosterClone = StudentRoster.Inst.Roster;

            //排序.
            for (int i = 0; i < RosterClone.Count; i++)
            {
                for (int j = i + 1; j < RosterClone.Count; j++)
                {
                    var stu1 = RosterClone[i];
                    var stu2 = RosterClone[j];

                    // Each pair is swapped when the later student scores higher, leaving
                    // descending order; equal scores are never swapped.
                    if (stu1.Score < stu2.Score)
                    {
                        RosterClone[j] = stu1;
                        RosterClone[i] = stu2;
                    }
                }
            }

            for (int i = 0; i < RosterClone.Count && i < nMax; i++)
            {
                var item = new HonourItem(RosterClone[i], i);
                item.ScoreChanged += Item_ScoreChanged;
                HonorLayout.Children.Add(item);
            }

            //如果最后一个超过十，才显示展开按钮。
            BtnMore.Visibility = RosterClone.Count > 10 ? Visibility.Visible : Visibility.Collapsed;

            // HonourPane.Inst must already exist here because it is used without a null check; the
            // pane and the board are never shown together.
            HonourPane.Inst.Visibility = Visibility.Hidden;
            Visibility = Visibility.Visible;
            ValvoroUtil.ECSetWindowFront(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        }

        private void Item_ScoreChanged(object sender, RoutedEventArgs e)
        {
            // 已关闭的榜单的行仍在监听学生的分数, 不再重建
            if (Inst != this)
                return;
            // The current row count tells whether the board was expanded: ten rows or fewer
            // rebuild the top ten, and more rebuild everything, so 25 rows shown for 25 students
            // stay 25.
            if(HonorLayout.Children.Count <= 10)
            {
                ShowBoard(10);
            }
            else
            {
                ShowBoard(int.MaxValue);
            }
        }

        /// <summary>
        /// 获取学生榜单排名
        /// </summary>
        /// <param name="stu">学生对象</param>
        /// <returns>学生在榜单里的排名</returns>
        public int GetIndex(Student stu)
        {
            var RosterClone = StudentRoster.Inst.Roster;

            //排序.
            for (int i = 0; i < RosterClone.Count; i++)
            {
                for (int j = i + 1; j < RosterClone.Count; j++)
                {
                    var stu1 = RosterClone[i];
                    var stu2 = RosterClone[j];

                    if (stu1.Score < stu2.Score)
                    {
                        RosterClone[j] = stu1;
                        RosterClone[i] = stu2;
                    }
                }
            }

            //查找id
            for (int i = 0; i < RosterClone.Count; i++)
            {
                if (RosterClone[i].Id == stu.Id)
                {
                    return i;
                }
            }

            // Returned when no student in the roster has the same Id.
            return -1;//不存在
        }

        #region RightButtons
        private void BtnMore_Click(object sender, RoutedEventArgs e)
        {
            ShowBoard(int.MaxValue);
        }

        private void BtnVisible_Click(object sender, RoutedEventArgs e)
        {
            // Writing 0 before closing makes Window_Closed leave the floating pane hidden.
            ValvoroUtil.SetProfileInt("SET", "ShowHonourBoard", 0);
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A missing setting reads as 0, so the pane reappears only when the setting holds a
            // nonzero value.
            if (ValvoroUtil.GetProfileInt("SET", "ShowHonourBoard").GetValueOrDefault() != 0)
            {
                HonourPane.Inst.Visibility = Visibility.Visible;
            }
            // Rows check this value and ignore score changes while it is null.
            Inst = null;
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            var res = MessageBox.Show(Properties.Resources.Honor_Tip, Properties.Resources.Message_Title, MessageBoxButton.YesNo);
            if(res== MessageBoxResult.Yes)
            {
                // Each change re-sorts the live roster through the board, so a copy is walked.
                foreach (Student stu in StudentRoster.Inst.Roster.ToArray())
                {
                    stu.Score = 0;
                }
            }
        }
        #endregion

    }
}
