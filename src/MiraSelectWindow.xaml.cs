using EasyClassServer.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer
{
    /// <summary>
    /// EasyClassServer mira选择窗口
    /// </summary>
    public partial class MiraSelectWindow : Window
    {
        /// <summary>
        /// Filled only by OK. Closing with the close button leaves it empty.
        /// </summary>
        public List<string> Selected = new List<string>(); // 选中的学生ID.

        /// <summary>
        /// 构造函数
        /// </summary>
        public MiraSelectWindow()
        {
            InitializeComponent();
            // Each box carries the student's Id in Tag, which OK reads back.
            foreach (var stu in StudentRoster.Inst.OnlineRoster)
            {
                var cbox = new CheckBox
                {
                    Style = FindResource("CheckStyle1") as Style,
                    Content = stu.Name,
                    Tag = stu.Id
                };
                StuLayout.Children.Add(cbox);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first so pressing OK again does not add the same ids twice.
            Selected.Clear();
            // Every child is a CheckBox, since the constructor adds nothing else.
            foreach (CheckBox item in StuLayout.Children)
            {
                if (item.IsChecked == true)
                {
                    Selected.Add(item.Tag as string);
                }
            }
            Close();
        }

        private void BtnRandom_Click(object sender, RoutedEventArgs e)
        {
            var now = DateTime.Now;
            var r = new Random(now.Millisecond);

            int dwNumOfStu = StuLayout.Children.Count;
            int[] pList = new int[dwNumOfStu];
            for (int i = 0; i < dwNumOfStu; ++i)
            {
                pList[i] = i;
            }

            // Only the first four slots are shuffled, or fewer if there are fewer students,
            // because at most four are picked. With no students the loop never runs.
            for (int i = 0; i < dwNumOfStu && i < 4; ++i)
            {
                int j = r.Next() % dwNumOfStu; // 随机数
                int swap = pList[i];
                pList[i] = pList[j];
                pList[j] = swap;
            }

            // Earlier picks are cleared so only the new random ones stay checked.
            foreach (CheckBox item in StuLayout.Children)
            {
                item.IsChecked = false;
            }

            for (int i = 0; i < dwNumOfStu && i < 4; ++i)
            {
                (StuLayout.Children[pList[i]] as CheckBox).IsChecked = true;
            }
        }

        private void TitleLayout_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
