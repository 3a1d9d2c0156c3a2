/*
 * Shows one teacher's name as a list entry and, when its delete button is clicked, removes the
 * teacher it was built from from the shared roster.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer.Widgets
{
    /// <summary>
    /// TeacherItem.xaml 的交互逻辑
    /// </summary>
    public partial class TeacherItem : UserControl
    {
        public Teacher TeacherImpl;
        public TeacherItem(Teacher t)
        {
            InitializeComponent();
            TeacherImpl = t;
            TBName.Text = t.Name;
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            // Only the roster is changed here, and this handler does not remove the control itself
            // from its parent.
            TeacherRoster.Inst.Remove(TeacherImpl);
        }
    }
}
