/*
 * Starts and stops the application as a single instance. OnStartup takes a named mutex. Only the
 * process that creates the mutex loads the language, initializes ValvoroUtil and ValvoroAV,
 * installs the crash handler and configures logging; any later instance shuts down at once. OnExit
 * undoes that work for the owning instance only, detaching the database tunnel from roster and
 * group events before closing it and the other services.
 */
using EasyClassServer.MediaLib;
using log4net;
using log4net.Config;
using System.Windows;


namespace EasyClassServer
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        System.Threading.Mutex _appMutex = null;

        /// <summary>
        /// Shared static logger used across the program; its log4net configuration is loaded in
        /// OnStartup.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger("ixroria");

        /// <summary>
        /// The program's icon, the one its main window shows.
        /// </summary>
        public static System.Windows.Media.ImageSource Icon
        {
            // Null until a main window exists, through the null-conditional access.
            get { return Current.MainWindow?.Icon; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            //获取MUTEX_HANDLE
            // createdNew is true only when this process created and now owns the mutex. Otherwise
            // another instance holds it, and this one shuts down.
            _appMutex = new System.Threading.Mutex(true, "9AF6A914-15AF-4DAC-9FAD-A1D47A184728", out bool createdNew);

            if (createdNew)
            {
                base.OnStartup(e);

                //装载语言资源文件
                string val = ValvoroUtil.GetProfileStringRaw("IxroRia\\EasyControl3\\SET", "language");
                // Either the culture code or the spelled-out name selects a culture. Any other
                // value, including a missing one, leaves Resources.Culture unset, so resource
                // lookups follow the thread's UI culture.
                if (val == "en-US" || val == "English")
                {
                    EasyClassServer.Properties.Resources.Culture = new System.Globalization.CultureInfo("en-US");
                }
                else if (val == "zh-TW" || val == "ChineseTraditional")
                {
                    EasyClassServer.Properties.Resources.Culture = new System.Globalization.CultureInfo("zh-TW");
                }

                ValvoroUtil.InitECUtil();
                ValvoroAV.AVInitialize();

                //设置异常捕获拦截
                DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

                XmlConfigurator.Configure(); //配置log4net
                log.Info("=================ixroria smartclass startup===================");
            }
            else
            {
                // A second instance started nothing, so OnExit leaves the first one's state alone.
                _appMutex = null;
                Shutdown();
            }
        }


        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            log.Error("App Crashed:\r\n" + e.Exception.Message);
            // Marking the exception handled keeps the dispatcher running, so the exception is
            // logged and the app goes on instead of terminating.
            e.Handled = true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Null here means this process never owned the mutex, so none of the services below
            // were started.
            if (_appMutex == null)
                return;
            // A new delegate with the same target and method removes the handler that was added
            // elsewhere, because delegates compare by target and method. This stops roster and
            // group events from reaching the database before it closes.
            TeacherRoster.Inst.RosterChanged -= new TeacherRoster.TeacherRosterChangedDelegate(DatabaseTunnel.DataBaseInst.OnTeacherRosterChanged);
            StudentRoster.Inst.RosterChanged -= new StudentRoster.RosterChangedEventHandler(DatabaseTunnel.DataBaseInst.OnStudentRosterChanged);
            GroupList.Inst.GroupChanged -= new GroupList.GroupChangedEventHandler(DatabaseTunnel.DataBaseInst.OnGroupChanged);
            DatabaseTunnel.DataBaseInst.Close();
            ValvoroUtil.SetRegInt("IxroRia\\EasyControl3\\Interop", "ESHWND", 0u);
            ValvoroAV.AVUninitialize();
            NetServer.Inst.Close();

            log.Info("===================App Quit Now========================");
        }

    }
}
