/*
 * Hosts the teacher-side main window and its startup. The constructor connects the local database
 * to roster and group change events and runs a modal login, shutting the application down unless
 * login returns RetYes. It then restores the saved class and its groups and starts the network
 * server. Server callbacks arrive off the UI thread and are queued through the Dispatcher into
 * OnDeviceEvent and OnDeviceMessage. These update the roster, group chats and race window, then
 * pass every message on to RecvDispatcher subscribers. The button handlers open tool windows,
 * several of them reusing one live instance through a static Inst.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using Newtonsoft.Json.Linq;

namespace EasyClassServer
{
    /// <summary>
    /// 主窗口. 启动时依次: 打开本地数据库并关联名册, 登录, 载入最近的班级和分组, 启动网络服务.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Assigned as soon as the constructor runs, before login, so it stays set even when login
        /// is cancelled and shutdown is requested.
        /// </summary>
        public static MainWindow Inst;

        /// <summary>
        /// Shared by NetServer.OnRecv and RecvDispatcher: the session id, the device unique id, the
        /// command name, the JSON body and the raw payload bytes.
        /// </summary>
        public delegate void OnRecvDelegate(ulong src, string uniqueId, string cmd, JObject msg, byte[] data);

        /// <summary>
        /// 终端发来的每一条消息, 在UI线程上触发
        /// </summary>
        public event OnRecvDelegate RecvDispatcher = delegate { };

        /// <summary>
        /// Created once in the constructor; BtnHourglass_Click only shows this instance again
        /// instead of making a new one.
        /// </summary>
        public HourglassWindow HourglassWindow;

        /// <summary>
        /// Created on the first painter click and then kept, so later clicks reuse the same
        /// whiteboard.
        /// </summary>
        private PainterWindow _painter;

        public MainWindow()
        {
            InitializeComponent();
            Inst = this;

            // 本地数据库, 名册的变化都存入数据库
            DatabaseTunnel.DataBaseInst = DatabaseTunnel.CreateLocalDatabaseTunnel(ValvoroUtil.GetDocDirectory() + "\\EasyClassServer.db");
            // Keeps only the Authority part (host, plus the port if it is not the default) of the
            // API URL; new Uri throws if ApiUrl is not an absolute URI.
            DatabaseTunnel.DataBaseInst.ApiUrl = new Uri(DataManager.Inst.ApiUrl).Authority;
            // These subscriptions come before any teacher, student or group data is loaded, so
            // updates made from here on go through the database handlers.
            TeacherRoster.Inst.RosterChanged += DatabaseTunnel.DataBaseInst.OnTeacherRosterChanged;
            StudentRoster.Inst.RosterChanged += DatabaseTunnel.DataBaseInst.OnStudentRosterChanged;
            GroupList.Inst.GroupChanged += DatabaseTunnel.DataBaseInst.OnGroupChanged;

            // 登录, 取消则退出
            TeacherRoster.Inst.Load(DatabaseTunnel.DataBaseInst.GetLastLoginTeacherNames(-1));
            LoginWindow login = new LoginWindow();
            login.ShowDialog();
            // Any result other than RetYes ends the app; the return is needed because Shutdown
            // does not stop this constructor, and without it the server would still be started.
            if (login.RetCode != DialogRetCode.RetYes)
            {
                Application.Current.Shutdown();
                return;
            }

            // 最近用的班级, 没有则用公共班级
            DatabaseTunnel.DataBaseInst.ClassId = ValvoroUtil.GetProfileString("SET", "ClassId") ?? DatabaseTunnel.publicClassId;
            // Runs after ClassId has been assigned; GetGroups itself takes no class argument.
            GroupList.Inst.SetGroups(DatabaseTunnel.DataBaseInst.GetGroups());
            // 分组卡片(和各组的聊天窗口)在启动时创建, 之前收到的聊天消息才不会丢
            GroupViewCtrl.UpdateGroups();

            // 网络服务的回调来自它自己的线程, 交给UI线程处理
            NetServer.Inst.OnEvent = (cli, uniqueId, conn) => Dispatcher.BeginInvoke(new Action(() => OnDeviceEvent(cli, uniqueId, conn)));
            // BeginInvoke queues the work without waiting, so the network thread is never blocked
            // while the UI thread handles each connection event or message.
            NetServer.Inst.OnRecv = (src, uniqueId, cmd, msg, data) => Dispatcher.BeginInvoke(new Action(() => OnDeviceMessage(src, uniqueId, cmd, msg, data)));
            NetServer.Inst.DelayedAttachDatabase();
            // Both callbacks are assigned before Start, so the first connection or message already
            // has a handler.
            NetServer.Inst.Start();
            // Publishes this window's native handle in the registry; EnsureHandle creates the HWND
            // even though the window has not been shown yet.
            ValvoroUtil.SetRegInt("IxroRia\\EasyControl3\\Interop", "ESHWND", (uint)new WindowInteropHelper(this).EnsureHandle());

            HourglassWindow = new HourglassWindow();
            // 光荣榜的悬浮按钮, 要在榜单打开之前创建
            new HonourPane().Clicked += (s, e) => ShowHonoursBoard();
            // GetValueOrDefault turns a missing setting into 0, so the pane stays hidden until
            // BtnHonor_Click stores 1.
            if (ValvoroUtil.GetProfileInt("SET", "ShowHonourBoard").GetValueOrDefault() != 0)
            {
                HonourPane.Inst.Show();
            }
            // The call right after the subscription sets the counter at once instead of waiting
            // for the first roster change.
            StudentRoster.Inst.RosterChanged += (s, e) => UpdateCounter();
            UpdateCounter();
            // Setting IsChecked does not raise Click, so BtnStudent_Click is not run and view
            // visibility is not touched here.
            BtnStudent.IsChecked = true;
        }

        /// <summary>
        /// 在线人数/总人数
        /// </summary>
        private void UpdateCounter()
        {
            // With 12 students online out of 30, the resource format is filled with 12 and then
            // 30.
            TBCounter.Text = string.Format(Properties.Resources.Home_CounterFmt, StudentRoster.Inst.OnlineRoster.Count, StudentRoster.Inst.Roster.Count);
        }

        /// <summary>
        /// 选一个文件放到发送目录, 再通知这些学生的终端来取
        /// </summary>
        public void ShowSendFileDialog(List<string> ids)
        {
            // A WinForms dialog; RestoreDirectory puts the process's current directory back after
            // the dialog closes.
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Title = Properties.Resources.SF_Tip1;
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            SendFileWindow win = new SendFileWindow(ofd.FileName) { Owner = this };
            win.ShowDialog();
            // The URL is built from the Send folder and the picked file's name whatever the dialog
            // result; it is used only when SendOk is true and the conversion returned non-null.
            string url = ValvoroUtil.LocalFileToHttpUrl(ValvoroUtil.GetDocDirectory() + "\\Send\\" + ValvoroUtil.GetFileName(ofd.FileName));
            if (win.SendOk && url != null)
            {
                JObject msg = new JObject();
                msg["urls"] = new JArray(ValvoroUtil.UrlEncode(url));
                // Goes to exactly the ids passed in; online state is not checked again here.
                NetServer.Inst.Send(ids, "com.ixroria.smartclass.msg.MsgFiles", msg);
            }
        }

        /// <summary>
        /// 终端上线成为在线的学生(新学生属于当前班级), 下线时按会话ID标为离线
        /// </summary>
        private void OnDeviceEvent(ulong cli, string uniqueId, bool conn)
        {
            if (conn)
            {
                // Connects are looked up by device unique id and disconnects by session id, so
                // SessionId must be set on both branches for a later disconnect to find the
                // student.
                Student stu = StudentRoster.Inst[uniqueId];
                if (stu == null)
                {
                    stu = new Student(uniqueId, true);
                    stu.SessionId = cli;
                    // An unknown device joins whatever class is current at the moment it connects.
                    stu.ClassId = DatabaseTunnel.DataBaseInst.ClassId;
                    StudentRoster.Inst.Append(stu);
                }
                else
                {
                    // 已在名册中: Append的合并会用空的姓名和头像覆盖, 这里只更新连接
                    stu.SessionId = cli;
                    stu.Online = true;
                }
                // 答题或抢答进行中, 重新加入的终端补发开始消息
                if (QAWindow.Inst != null)
                {
                    QAWindow.Inst.Rescue(uniqueId);
                }
                // Unlike the QAWindow call above, this static Rescue is called on every connect
                // with no null check.
                RaceWindow.Rescue(uniqueId);
            }
            else
            {
                // If a device reconnects under a new session before the old disconnect is handled,
                // the old session id no longer matches and the student stays online.
                Student stu = StudentRoster.Inst[cli];
                if (stu != null)
                {
                    stu.Online = false;
                }
            }
        }

        private void OnDeviceMessage(ulong src, string uniqueId, string cmd, JObject msg, byte[] data)
        {
            if (cmd == "com.ixroria.smartclass.msg.MsgChatMessage")
            {
                // 分组聊天: {fromRoom, fromMember, text|image|file, timestamp}
                int groupId;
                // A missing or non-numeric fromRoom, or a group id not in the list, drops the chat
                // message here, though it is still forwarded below.
                if (int.TryParse(ValvoroUtil.GetJsonString(msg, "fromRoom"), out groupId) && GroupList.Inst[groupId] != null)
                {
                    // text takes priority over image, and anything with neither is treated as a
                    // file; a message carrying only image is appended as type image.
                    string type = msg.ContainsKey("text") ? "text" : (msg.ContainsKey("image") ? "image" : "file");
                    GroupList.Inst[groupId].AppendMessage(ValvoroUtil.GetJsonString(msg, "fromMember"), type,
                        ValvoroUtil.GetJsonString(msg, type), msg.Value<long>("timestamp"));
                }
            }
            else if (cmd == "com.ixroria.smartclass.msg.MsgDraviriaRace")
            {
                // 抢答: {sessionId}
                if (!RaceWindow.IsNull() && ValvoroUtil.IsJsonContains(msg, "sessionId"))
                {
                    RaceWindow.Inst.Append(uniqueId, msg.Value<long>("sessionId"));
                }
            }
            // Every message reaches subscribers, handled above or not; the event starts with an
            // empty delegate, so this call never hits null.
            RecvDispatcher(src, uniqueId, cmd, msg, data);
        }

        private void BtnStudent_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons and both views are set by hand, so exactly one view is visible after
            // either click.
            BtnStudent.IsChecked = true;
            BtnGroup.IsChecked = false;
            SiteViewCtrl.Visibility = Visibility.Visible;
            GroupViewCtrl.Visibility = Visibility.Collapsed;
        }

        private void BtnGroup_Click(object sender, RoutedEventArgs e)
        {
            BtnStudent.IsChecked = false;
            BtnGroup.IsChecked = true;
            SiteViewCtrl.Visibility = Visibility.Collapsed;
            GroupViewCtrl.Visibility = Visibility.Visible;
        }

        private void BtnPainter_Click(object sender, RoutedEventArgs e)
        {
            // 白板只创建一次, 退出时它隐藏自己; 白板显示时主窗口隐藏
            if (_painter == null)
            {
                _painter = new PainterWindow();
                // OnShow(true) hides the main window and OnShow(false) shows it again.
                _painter.OnShow = bShow => Visibility = bShow ? Visibility.Hidden : Visibility.Visible;
            }
            _painter.Show(true);
        }

        private void BtnMagnifier_Click(object sender, RoutedEventArgs e)
        {
            // The same Magnifier as the spotlight button but with the second flag false; each
            // click creates a new instance.
            new Widgets.Magnifier().Show(true, false);
        }

        private void BtnSpotlight_Click(object sender, RoutedEventArgs e)
        {
            new Widgets.Magnifier().Show(true, true);
        }

        private void BtnTest_Click(object sender, RoutedEventArgs e)
        {
            // 答题时主窗口隐藏, 答题窗口关闭时再显示
            if (QAWindow.Inst == null)
            {
                // The next line dereferences QAWindow.Inst, so creating the window must set it.
                new QAWindow().Show();
            }
            QAWindow.Inst.Activate();
            Hide();
        }

        private void BtnReview_Click(object sender, RoutedEventArgs e)
        {
            // 互评: 终端交上来的笔记在窗口中回放, 可以投票
            if (!TaskManager.Inst[ECTaskID.TaskReview].IsRunning)
            {
                // While the review task is running, the click does nothing, so only one review
                // window is opened per run.
                new VoteWindow(null).Show();
            }
        }

        private void BtnRace_Click(object sender, RoutedEventArgs e)
        {
            RaceWindow.Inst.Show();
            RaceWindow.Inst.Activate();
        }

        private void BtnPraise_Click(object sender, RoutedEventArgs e)
        {
            RewardWindow.Inst.Show();
            RewardWindow.Inst.Activate();
        }

        private void BtnHonor_Click(object sender, RoutedEventArgs e)
        {
            // 打开榜单, 关闭后留下悬浮按钮
            ValvoroUtil.SetProfileInt("SET", "ShowHonourBoard", 1);
            ShowHonoursBoard();
        }

        private void ShowHonoursBoard()
        {
            // Creates at most one board; an existing board is only brought to the front.
            if (HonoursBoardWindow.Inst == null)
            {
                new HonoursBoardWindow().Show();
            }
            HonoursBoardWindow.Inst.Activate();
        }

        private void BtnMira_Click(object sender, RoutedEventArgs e)
        {
            // 选几个在线的学生, 把他们的屏幕投到大屏上
            if (StudentRoster.Inst.OnlineRoster.Count == 0)
            {
                MessageWindow.ShowMessage(this, Properties.Resources.Main_TipNoStudent, Properties.Resources.Home_Tip, 0);
                return;
            }
            // Only one projection window at a time: if one exists it is activated and no new
            // selection is made.
            if (MiraWindow.Inst != null)
            {
                MiraWindow.Inst.Activate();
                return;
            }
            MiraSelectWindow sel = new MiraSelectWindow { Owner = this };
            sel.ShowDialog();
            // Cancelling the selection or choosing nobody opens nothing.
            if (sel.Selected.Count > 0)
            {
                new MiraWindow(sel.Selected) { WindowState = WindowState.Maximized }.Show();
            }
        }

        private void BtnAppMgr_Click(object sender, RoutedEventArgs e)
        {
            new AppManagerWindow { Owner = this }.ShowDialog();
        }

        private void BtnSendFile_Click(object sender, RoutedEventArgs e)
        {
            List<string> ids = StudentRoster.Inst.OnlineStudents;
            if (ids.Count == 0)
            {
                MessageWindow.ShowMessage(this, Properties.Resources.Main_TipNoStudent, Properties.Resources.Home_Tip, 0);
                return;
            }
            ShowSendFileDialog(ids);
        }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            // 换了班级, 名册已重新载入, 分组卡片随之重建
            string classId = DatabaseTunnel.DataBaseInst.ClassId;
            new SettingsWindow { Owner = this }.ShowDialog();
            // The class id is read before and after the modal dialog, and only a change rebuilds
            // the group cards.
            if (classId != DatabaseTunnel.DataBaseInst.ClassId)
            {
                GroupViewCtrl.UpdateGroups();
            }
        }

        private void BtnHourglass_Click(object sender, RoutedEventArgs e)
        {
            // The owner is set again on every click before showing.
            HourglassWindow.OwnerWindow = this;
            HourglassWindow.Show();
        }

        private void BtnQuit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the main window ends the application even if other windows are still open.
            Application.Current.Shutdown();
        }
    }
}
