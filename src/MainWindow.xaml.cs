using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer
{
    public partial class TeacherAccountWindow
    {
        public TeacherAccountWindow()
        {
            InitializeComponent();

            // 使用全局名册
            foreach (Teacher t in TeacherRoster.Inst.Roster)
            {
				Widgets.TeacherItem item = new Widgets.TeacherItem(t);
                AccountLayout.Children.Add(item);
            }
            TeacherRoster.Inst.RosterChanged += new TeacherRoster.TeacherRosterChangedDelegate(TeacherRosterChanged);

        }

        private void TeacherRosterChanged(Teacher t, TeacherRosterEvent ev)
        {
            switch (ev)
            {
                case TeacherRosterEvent.TRE_Append:
                    Widgets.TeacherItem item = new Widgets.TeacherItem(t);
                    AccountLayout.Children.Add(item);
                    break;
                case TeacherRosterEvent.TRE_Remove:
                    foreach (Widgets.TeacherItem ti in AccountLayout.Children)
                    {
                        if (ti.TeacherImpl.Id == t.Id)
                        {
                            AccountLayout.Children.Remove(ti);
                            break;
                        }
                    }
                    break;
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            string username = TBName.Text.Trim();
            string password = TBPassword.Password;
            if (username == "")
            {
                MessageBox.Show(Properties.Resources.Account_Tip1);
                return;
            }

            if (TeacherRoster.Inst.HaveThisMan(username))
            {
                MessageBox.Show(string.Format(Properties.Resources.Account_Tip2Fmt, username));
                return;
            }

            Teacher t = new Teacher(System.Guid.NewGuid().ToString(), username);
            t.Password = password;
            TeacherRoster.Inst.Append(t);
        }
    }
}
