using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace EasyClassServer
{
    /// <summary>
    /// HonoursBoardWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HonoursBoardWindow : Window
    {
        public static HonoursBoardWindow Inst;

        public HonoursBoardWindow()
        {
            InitializeComponent();
            ShowBoard(10);
            Inst = this;
        }

        void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        public void ShowBoard(int nMax = 10)
        {
            HonorLayout.Children.Clear();
            List<Student> Roster = StudentRoster.Inst.Roster;
            // Sorts the shared roster in place by descending score, so its order changes for every
            // other user of StudentRoster. Equal scores are never swapped.
            for (int k = 0; k < Roster.Count; k++)
                for (int j = k + 1; j < Roster.Count; j++)
                {
                    Student s1 = Roster[k];
                    Student s2 = Roster[j];
                    if (s1.Score < s2.Score)
                    {
                        Roster[j] = s1;
                        Roster[k] = s2;
                    }
                }
            // Adds at most nMax rows; nIndex is passed to each row as its 0-based rank.
            for (int nIndex = 0; nIndex < Roster.Count && nIndex < nMax; nIndex++)
            {
                HonourItem item = new HonourItem(Roster[nIndex], nIndex);
                item.ScoreChanged += Item_ScoreChanged;
                HonorLayout.Children.Add(item);
            }
            // Depends only on roster size, not on nMax: with 12 students the button stays visible
            // even after all 12 are listed.
            BtnMore.Visibility = Roster.Count <= 10 ? Visibility.Collapsed : Visibility.Visible;
            // The pane is hidden while the board is open; Window_Closed decides whether it comes
            // back.
            HonourPane.Inst.Visibility = Visibility.Hidden;
            this.Visibility = Visibility.Visible;
            ValvoroUtil.ECSetWindowFront((new System.Windows.Interop.WindowInteropHelper(this)).Handle);
        }

        void Item_ScoreChanged(object sender, RoutedEventArgs e)
        {
            // Rebuilds to re-rank after a score change and keeps the current mode: 10 or fewer
            // rows stays the top 10, more rows stays the full list.
            if (HonorLayout.Children.Count <= 10)
                ShowBoard(10);
            else ShowBoard(int.MaxValue);
        }

        public int GetIndex(Student stu)
        {
            // This is the same in-place sort as ShowBoard, so the rank matches the board's order.
            // Matching is by Id, and -1 means the student is not in the roster.
            List<Student> Roster = StudentRoster.Inst.Roster;
            for (int k = 0; k < Roster.Count; k++)
                for (int j = k + 1; j < Roster.Count; j++)
                {
                    Student s1 = Roster[k];
                    Student s2 = Roster[j];
                    if (s1.Score < s2.Score)
                    {
                        Roster[j] = s1;
                        Roster[k] = s2;
                    }
                }
            for (int nIndex = 0; nIndex < Roster.Count; nIndex++)
                if (Roster[nIndex].Id == stu.Id)
                    return nIndex;
            return -1;
        }

        private void BtnMore_Click(object sender, RoutedEventArgs e)
        {
            ShowBoard(int.MaxValue);
        }

        private void BtnVisible_Click(object sender, RoutedEventArgs e)
        {
            // Writing 0 keeps HonourPane hidden when Window_Closed runs.
            ValvoroUtil.SetProfileInt("SET", "ShowHonourBoard", 0);
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            uint? nVisible = ValvoroUtil.GetProfileInt("SET", "ShowHonourBoard");
            // A missing setting counts as 0, so the pane stays hidden.
            if ((nVisible ?? 0) != 0)
                HonourPane.Inst.Visibility = Visibility.Visible;
            // Cleared so that callers of Inst never reach a closed window.
            Inst = null;
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.Honor_Tip, Properties.Resources.Message_Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                for (int nIndex = 0; nIndex < StudentRoster.Inst.Roster.Count; nIndex++)
                {
                    StudentRoster.Inst.Roster[nIndex].Score = 0;
                }
            }
        }
    }
}
