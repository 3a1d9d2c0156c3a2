/*
 * Lists every teacher in the shared roster as a TeacherItem and lets the user add new ones. The
 * window builds its first items from a copy of the roster, then follows RosterChanged to add or
 * remove items, and unsubscribes when it closes. Adding checks the name and then appends to the
 * roster; the roster's TRE_Append event creates the new item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EasyClassServer.Widgets;

namespace EasyClassServer
{
    /// <summary>
    /// TeacherAccountWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TeacherAccountWindow : Window
    {
        public TeacherAccountWindow()
        {
            InitializeComponent();
            //把信息读取到窗口
            foreach (Teacher t in TeacherRoster.Inst.Roster)
            {
                var ti = new TeacherItem(t);
                AccountLayout.Children.Add(ti);
            }
            TeacherRoster.Inst.RosterChanged += TeacherRosterChanged;
            Closed += (s, e) => TeacherRoster.Inst.RosterChanged -= TeacherRosterChanged;
        }

        private void TeacherRosterChanged(Teacher t, TeacherRosterEvent ev)
        {
            // TRE_Update is not handled, so edits leave the items as they are.
            switch (ev)
            {
                case TeacherRosterEvent.TRE_Append:
                    {
                        var ti = new TeacherItem(t);
                        AccountLayout.Children.Add(ti);
                    }
                    break;
                case TeacherRosterEvent.TRE_Remove:
                    {
                        // Matches by Id; the break right after Remove ends the loop before it
                        // walks the changed collection.
                        foreach (var o in AccountLayout.Children)
                        {
                            var ti = o as TeacherItem;
                            if (ti.TeacherImpl.Id == t.Id)
                            {
                                AccountLayout.Children.Remove(ti);
                                break;
                            }
                        }
                    }
                    break;
            }
        }
        

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var name = TBName.Text.Trim();
            var psd = TBPassword.Password;
            // The name is trimmed, so an all-blank name counts as empty. Duplicates are checked by
            // name, and an empty password is accepted.
            if(name == "")
            {
                MessageBox.Show(Properties.Resources.Account_Tip1);
                return;
            }
            if (TeacherRoster.Inst.HaveThisMan(name))
            {
                MessageBox.Show(string.Format(Properties.Resources.Account_Tip2Fmt, name));
                return;
            }
            // A fresh GUID becomes the Id. Password is set before Append, while the roster has not
            // yet subscribed.
            Teacher t = new Teacher(Guid.NewGuid().ToString(), name);
            t.Password = psd;
            TeacherRoster.Inst.Append(t);
        }
    }
}
