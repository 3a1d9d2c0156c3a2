/*
 * Lets the user pick online students. Each one is listed as a StudentItem that toggles its
 * selection when clicked. OK copies the Ids of selected items into Selected before closing, while
 * the close button leaves Selected untouched.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EasyClassServer.ValvoroControl;

namespace EasyClassServer
{
    /// <summary>
    /// 学生选择对话框
    /// </summary>
    public partial class MiraSelectWindow : Window
    {
        public List<string> Selected = new List<string>();

        public MiraSelectWindow()
        {
            InitializeComponent();
            foreach (Student stu in StudentRoster.Inst.OnlineRoster)
            {
                StudentItem item = new StudentItem(stu);
                item.ItemClicked += OnItemClicked;
                StuLayout.Children.Add(item);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Selected.Clear();
            foreach(var o in StuLayout.Children)
            {
                var item = o as StudentItem;
                if (item.Selected)
                    Selected.Add(item.Stu.Id);
            }
            this.Close();
        }

        private void BtnRandom_Click(object sender, RoutedEventArgs e)
        {
            Random rnd = new Random((int)DateTime.Now.Millisecond);
            int nCount = StuLayout.Children.Count;
            int[] arr = new int[nCount];
            for (int k = 0; k < nCount; k++)
                arr[k] = k;
            // Swapping each of the first four slots with a random slot keeps arr a permutation. As
            // a result arr[0..3] are distinct, and exactly four students are selected, or all of
            // them when fewer are listed.
            for (int k = 0; k < nCount && k < 4; k++)
            {
                int r = (int)(rnd.Next() % nCount);
                int t = arr[k];
                arr[k] = arr[r];
                arr[r] = t;
            }
            // Earlier selections are cleared first, so the random pick replaces them.
            foreach (var o in StuLayout.Children)
                (o as StudentItem).Selected = false;
            for (int k = 0; k < nCount && k < 4; k++)
                ((StuLayout.Children[arr[k]]) as StudentItem).Selected = true;
        }

        private void OnItemClicked(StudentItem item)
        {
            item.Selected = !item.Selected;
        }
    }
}
