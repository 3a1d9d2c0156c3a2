using System;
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
        public static MainWindow Inst;

        public delegate void OnRecvDelegate(ulong src, string uniqueId, string cmd, JObject msg, byte[] data);

        /// <summary>
        /// 终端发来的每一条消息, 在UI线程上触发
        /// </summary>
        public event OnRecvDelegate RecvDispatcher = delegate { };

        public HourglassWindow HourglassWindow;

        public MainWindow()
        {
            InitializeComponent();
            Inst = this;

            // 本地数据库, 名册的变化都存入数据库
            DatabaseTunnel.DataBaseInst = DatabaseTunnel.CreateLocalDatabaseTunnel(ValvoroUtil.GetDocDirectory() + "\\EasyClassServer.db");
            DatabaseTunnel.DataBaseInst.ApiUrl = new Uri(DataManager.Inst.ApiUrl).Authority;
            TeacherRoster.Inst.RosterChanged += DatabaseTunnel.DataBaseInst.OnTeacherRosterChanged;
            StudentRoster.Inst.RosterChanged += DatabaseTunnel.DataBaseInst.OnStudentRosterChanged;
            GroupList.Inst.GroupChanged += DatabaseTunnel.DataBaseInst.OnGroupChanged;

            // 登录, 取消则退出
            TeacherRoster.Inst.Load(DatabaseTunnel.DataBaseInst.GetLastLoginTeacherNames(-1));
            LoginWindow login = new LoginWindow();
            login.ShowDialog();
            if (login.RetCode != DialogRetCode.RetYes)
            {
                Application.Current.Shutdown();
                return;
            }

            // 最近用的班级, 没有则用公共班级
            DatabaseTunnel.DataBaseInst.ClassId = ValvoroUtil.GetProfileString("SET", "ClassId") ?? DatabaseTunnel.publicClassId;
            GroupList.Inst.SetGroups(DatabaseTunnel.DataBaseInst.GetGroups());

            // 网络服务的回调来自它自己的线程, 交给UI线程处理
            NetServer.Inst.OnEvent = (cli, uniqueId, conn) => Dispatcher.BeginInvoke(new Action(() => OnDeviceEvent(cli, uniqueId, conn)));
            NetServer.Inst.OnRecv = (src, uniqueId, cmd, msg, data) => Dispatcher.BeginInvoke(new Action(() => OnDeviceMessage(src, uniqueId, cmd, msg, data)));
            NetServer.Inst.DelayedAttachDatabase();
            NetServer.Inst.Start();
            ValvoroUtil.SetRegInt("IxroRia\\EasyControl3\\Interop", "ESHWND", (uint)new WindowInteropHelper(this).EnsureHandle());

            HourglassWindow = new HourglassWindow();
        }

        /// <summary>
        /// 终端上线成为在线的学生(新学生属于当前班级), 下线时按会话ID标为离线
        /// </summary>
        private void OnDeviceEvent(ulong cli, string uniqueId, bool conn)
        {
            if (conn)
            {
                Student stu = StudentRoster.Inst[uniqueId];
                if (stu == null)
                {
                    stu = new Student(uniqueId, true);
                    stu.SessionId = cli;
                    stu.ClassId = DatabaseTunnel.DataBaseInst.ClassId;
                    StudentRoster.Inst.Append(stu);
                }
                else
                {
                    // 已在名册中: Append的合并会用空的姓名和头像覆盖, 这里只更新连接
                    stu.SessionId = cli;
                    stu.Online = true;
                }
            }
            else
            {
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
                if (int.TryParse(ValvoroUtil.GetJsonString(msg, "fromRoom"), out groupId) && GroupList.Inst[groupId] != null)
                {
                    string type = msg.ContainsKey("text") ? "text" : (msg.ContainsKey("image") ? "image" : "file");
                    GroupList.Inst[groupId].AppendMessage(ValvoroUtil.GetJsonString(msg, "fromMember"), type,
                        ValvoroUtil.GetJsonString(msg, type), msg.Value<long>("timestamp"));
                }
            }
            RecvDispatcher(src, uniqueId, cmd, msg, data);
        }

        private void BtnHourglass_Click(object sender, RoutedEventArgs e)
        {
            HourglassWindow.OwnerWindow = this;
            HourglassWindow.Show();
        }

        private void BtnQuit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
