/*
 * Holds the panel of group cards. UpdateGroups rebuilds one GroupSiteItem per entry in
 * GroupList.Inst.Groups, the add button appends a new group with its card, and the random button
 * replaces all groups with a random split of the roster. Random grouping asks for confirmation
 * only when cards already exist, then takes the group count from RandomGroupWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyClassServer.ValvoroControl
{
	public partial class GroupSiteView : UserControl
	{
		public GroupSiteView()
		{
			this.InitializeComponent();
		}
        public void UpdateGroups()
        {
            // Clearing the panel unloads the old cards, which unsubscribe themselves, before the
            // new ones are created.
            GroupLayout.Children.Clear();
            foreach (var g in GroupList.Inst.Groups)
            {
                GroupSiteItem item = new GroupSiteItem(g.Key);
                GroupLayout.Children.Add(item);
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        { //添加分组
            GroupSiteItem item = new GroupSiteItem(GroupList.Inst.Append());
            GroupLayout.Children.Add(item);
        }
        /// <summary>
        /// Returns 0..n-1 in shuffled order; n = 0 gives an empty list.
        /// </summary>
        private List<int> CreateRandomList(int n)
        {
            List<int> nums = new List<int>();
            for (int i = 0; i < n; ++i)
            {
                nums.Add(i);
            }
            Random random = new Random();
            // Each position i is swapped with a random index anywhere in the list, not only with
            // later positions.
            for (int i = 0; i < n; ++i)
            {
                int index = random.Next(n);
                int tmp = nums[i];
                nums[i] = nums[index];
                nums[index] = tmp;
            }
            return nums;
        }
        private void RandomGroup(int nGroups)
        {
            GroupList.Inst.Clear();
            GroupList.Inst.Create(nGroups);
            int[] arrGroupId = GroupList.Inst.Groups.Keys.ToArray();
            List<int> rands = CreateRandomList(StudentRoster.Inst.Roster.Count);
            for (int k = 0; k < StudentRoster.Inst.Roster.Count; ++k)
            {
                // Students are dealt round-robin in shuffled order. For example, 5 students into 2
                // groups take array positions 0,1,0,1,0, giving 3 and 2 members.
                StudentRoster.Inst.Roster[rands[k]].Group = arrGroupId[k % nGroups];
            }
            // Cards are rebuilt from the group list only after every student has been assigned.
            UpdateGroups();
        }
        private void BtnRandom_Click(object sender, RoutedEventArgs e)
        { //随机分组
            if (GroupLayout.Children.Count > 0)
            { //目前已经存在分组，弹出警告
                if (MessageBox.Show(Properties.Resources.Group_Tip1, 
                    Properties.Resources.Group_Tip, MessageBoxButton.YesNo)
                    == MessageBoxResult.Yes)
                {
                    RandomGroupWindow wnd = new RandomGroupWindow();
                    wnd.ShowDialog();
                    // A count of 0 or less leaves the existing groups untouched.
                    if (wnd.GroupCount > 0)
                    {
                        GroupLayout.Children.Clear();
                        RandomGroup(wnd.GroupCount);
                    }
                }
            }
            else
            {
                RandomGroupWindow wnd = new RandomGroupWindow();
                wnd.ShowDialog();
                if (wnd.GroupCount > 0)
                {
                    RandomGroup(wnd.GroupCount);
                }
            }
        }
    }
}
