using System;
using System.Windows;
using System.Globalization;
using System.Threading;
using log4net;
using EasyClassServer.MediaLib;

namespace EasyClassServer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static readonly ILog log = LogManager.GetLogger("ixroria");
        private Mutex _appMutex;
        protected override void OnStartup(StartupEventArgs e)
        {
            bool bNew;
            // The mutex is held in a field for the app's lifetime; bNew is false when another
            // running instance already owns this name.
            _appMutex = new Mutex(true, "9AF6A914-15AF-4DAC-9FAD-A1D47A184728", out bNew);
            if (bNew)
            {
                base.OnStartup(e);
                // Any other value, including a missing one, leaves Resources.Culture unset, so the
                // default resources are used.
                string language = ValvoroUtil.GetProfileStringRaw(@"IxroRia\EasyControl3\SET", "language");
                if (language == "en-US" || language == "English")
                {
                    EasyClassServer.Properties.Resources.Culture = new CultureInfo("en-US");
                }
                else if (language == "zh-TW" || language == "ChineseTraditional")
                {
                    EasyClassServer.Properties.Resources.Culture = new CultureInfo("zh-TW");
                }

                ValvoroAV.AVInitialize();
                // Only exceptions on the UI dispatcher reach this handler.
                this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
                log4net.Config.XmlConfigurator.Configure();
                log.Info("=================ixroria smartclass startup===================");
            }
            else
            {
                // The second instance exits before any media, logging or language setup.
                this.Shutdown();
            }
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            log.Error("App Crashed:\r\n" + e.Exception.Message);
            // Marking the exception handled keeps the app running; only the message, not the
            // stack, is logged.
            e.Handled = true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // The database handlers are detached before the database is closed, so later roster or
            // group changes do not reach it.
            TeacherRoster.Inst.RosterChanged -= new TeacherRoster.TeacherRosterChangedDelegate(DatabaseTunnel.DataBaseInst.OnTeacherRosterChanged);
            StudentRoster.Inst.RosterChanged -= new StudentRoster.RosterChangedEventHandler(DatabaseTunnel.DataBaseInst.OnStudentRosterChanged);
            GroupList.Inst.GroupChanged -= new GroupList.GroupChangedEventHandler(DatabaseTunnel.DataBaseInst.OnGroupChanged);
            DatabaseTunnel.DataBaseInst.Close();
            // Sets ESHWND under Interop back to 0 on exit.
            ValvoroUtil.SetRegInt(@"IxroRia\EasyControl3\Interop", "ESHWND", 0);
            ValvoroAV.AVUninitialize();
            NetServer.Inst.Close();
            log.Info("===================App Quit Now========================");
        }
    }
}
