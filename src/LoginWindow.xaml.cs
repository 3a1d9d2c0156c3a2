/*
 * Shows the teacher login dialog, filling the name combo box from the shared teacher roster and
 * rebuilding it whenever that roster raises RosterChanged. The subscription is made in the
 * constructor and removed when the window closes. Closing is blocked unless the close button or a
 * successful login sets _ForceClose first. RetCode tells the caller whether login succeeded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EasyClassServer
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        [DllImport("User32.dll")]
        private static extern int SetForegroundWindow(IntPtr hWnd);

        public string TeacherName = "";
        public string Password = "";
        public string TeacherId = "";
        public string TeacherToken = "";
        public DialogRetCode RetCode = DialogRetCode.RetNo;

        /// <summary>
        /// Gate checked by Window_Closing; set just before each deliberate Close call.
        /// </summary>
        private bool _ForceClose = false;

        public LoginWindow()
        {
            InitializeComponent();
            TeacherRoster.Inst.RosterChanged += OnTeacherRosterChanged;
            UpdateTeacherNameList();
        }

        void UpdateTeacherNameList()
        {
            List<Teacher> Roster = TeacherRoster.Inst.Roster;
            // Walking backward while inserting at index 0 keeps roster order and puts names ahead
            // of existing items: roster [A, B] inserts B, then A, giving A, B, then the
            // add-account entry.
            for (int k = Roster.Count - 1;k >= 0;k--)
            {
                TextBlock block = new TextBlock();
                block.Text = Roster[k].Name;
                block.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333333"));
                block.FontSize = 20;
                block.Tag = Roster[k].Id;
                block.Margin = new Thickness(0, 8, 0, 8);
                block.VerticalAlignment = VerticalAlignment.Center;
                CBName.Items.Insert(0, block);
            }
        }

        void OnTeacherRosterChanged(Teacher t,TeacherRosterEvent ev)
        {
            // Rebuilds the whole list, whatever teacher or event is reported; the add-account
            // button is re-added first so the names land in front of it.
            CBName.Items.Clear();
            CBName.Items.Add(BtnAddAccount);
            UpdateTeacherNameList();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Unsubscribing stops the roster singleton from keeping this closed window alive and
            // calling into it.
            TeacherRoster.Inst.RosterChanged -= OnTeacherRosterChanged;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancels title-bar or system close requests, so only the handlers below can dismiss
            // the dialog.
            if (!_ForceClose)
                e.Cancel = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            _ForceClose = true;
            this.Close();
        }

        private void LoginImpl()
        {
            TeacherName = CBName.Text;
            Password = TBPassword.Password;
            // An empty name shows a tip and leaves the dialog open with RetCode unchanged.
            if (TeacherName == "")
            {
                MessageBox.Show(Properties.Resources.Login_TipAccount);
                return;
            }
            if (!DatabaseTunnel.DataBaseInst.TeacherLogin(TeacherName,Password))
            {
                MessageBox.Show(Properties.Resources.Login_TipFailed);
                return;
            }

            // Must be set before Close, or Window_Closing would cancel it.
            _ForceClose = true;
            RetCode = DialogRetCode.RetYes;
            this.Close();
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginImpl();
        }

        /// <summary>
        /// Will be call after the window has been actually shown on the screen
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            {
                System.Windows.Interop.WindowInteropHelper interHelper = new System.Windows.Interop.WindowInteropHelper(this);
                // Uses the Win32 handle, which exists once the window is loaded, to bring the
                // dialog to the front.
                SetForegroundWindow(interHelper.Handle);
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.LoginImpl();
                // Marks Enter as consumed so no other handler acts on it.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Delay the action for a while
        /// </summary>
        /// <param name="act">Action will be run after the delay</param>
        void DelayedAction(Action act)
        {
            // Waits 250 ms on a pool thread, then queues the action back onto the UI dispatcher.
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                System.Threading.Thread.Sleep(250);
                this.Dispatcher.BeginInvoke(act);
            });
        }

        private void BtnAddAccount_Click(object sender, RoutedEventArgs e)
        {
            TeacherAccountWindow addTeacherdialog = new TeacherAccountWindow();
            addTeacherdialog.ShowDialog();
        }
    }
}
