/*
 * Hosts a WebView2 page in its own window, keeping at most one window per tag through a static
 * dictionary that getInst fills and Window_Closed empties. Setup runs in order. OnContentRendered
 * builds an environment with a data folder under the temp path, ensures the core, then navigates
 * to the stored URL. The core's completion handler hooks navigation and popups and exposes a
 * ValvoroJS object to scripts. Closing is cancelled for every tag but "login", and the page's
 * beforeClose hook is called instead.
 */
using System;
using System.Windows;
using log4net;
using log4net.Config;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading;
using ValvoroConstant;
using Microsoft.Web.WebView2.Core;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.IO;

namespace EasyClassServer
{
    /// <summary>
    /// WebWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WebWindow : Window
    {
        /// <summary>
        /// Keyed by tag; entries are added by getInst and removed in Window_Closed.
        /// </summary>
        private static Dictionary<string, WebWindow> instDict = new Dictionary<string, WebWindow>();
        /// <summary>
        /// Set in Window_Loaded and zero before then.
        /// </summary>
        private IntPtr windowHandle;

        /// <summary>
        /// Returns the registered window for tag, or creates and registers one without showing it.
        /// </summary>
        public static WebWindow getInst(string tag)
        {
            if (instDict.ContainsKey(tag))
            {
                return instDict[tag];
            }
            WebWindow cw = new WebWindow(tag);
            instDict[tag] = cw;
            return cw;
        }

        /// <summary>
        /// Reports whether a window for tag is registered and, unless setFront is false, restores
        /// it and brings it forward.
        /// </summary>
        public static bool checkWindow(string tag, bool setFront = true)
        {
            if (instDict.ContainsKey(tag))
            {
                if (setFront)
                {
                    instDict[tag].WindowState = WindowState.Normal;
                    ValvoroUtil.SetForegroundWindow(instDict[tag].windowHandle);
                }
                return true;
            }
            return false;
        }

        string _tag;
        public string getTag()
        {
            return _tag;
        }

        bool fullScreen = false;
        public bool AllowQuit { get; set; }
        public WebWindow(string tag)
        {
            InitializeComponent();
            _tag = tag;
            // Only the "login" window may close normally.
            if (tag == "login")
            {
                AllowQuit = true;
            }
            else
            {
                AllowQuit = false;
            }
            webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
        }

        public CoreWebView2 Core
        {
            get
            {
                return webView.CoreWebView2;
            }
        }

        /// <summary>
        /// Hooks navigation and popups, then exposes a ValvoroJS bound to this window to scripts as
        /// "valvoroJS".
        /// </summary>
        private async void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
            webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

            await webView.EnsureCoreWebView2Async();

            webView.CoreWebView2.AddHostObjectToScript("valvoroJS", new ValvoroJS(this));
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            e.Handled = true; //禁止弹出默认的页面，默认的页面无法禁用右键工具栏
            // Loads the requested URL in this same view instead.
            webView.Source = new Uri(e.Uri);
        }

        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Gives each loaded page a global valvoroJS alias for the host object.
            await webView.CoreWebView2.ExecuteScriptAsync("var valvoroJS = window.chrome.webview.hostObjects.valvoroJS;");
        }

        string _Url;
        public void ShowDialog(string url, string title, double width, double height, bool hideMin = true)
        {
            // A width or height that is not above zero means full screen, applied in Window_Loaded
            // once the window is shown.
            Title = TBTitle.Text = title;
            // width,height不全大于0时占满屏幕
            if (width > 0 && height > 0)
            {
                Width = width;
                Height = height;
            }
            else
            {
                fullScreen = true;
            }
            _Url = url;
            if (hideMin)
            {
                BtnMin.Visibility = Visibility.Hidden;
            }
            // Blocks until the window closes; RetCode is then RetYes regardless of how it closed.
            base.ShowDialog();
            _RetCode = DialogRetCode.RetYes;
        }
        DialogRetCode _RetCode;
        public DialogRetCode RetCode
        {
            get
            {
                return _RetCode;
            }
        }

        public void ShowWindow(string url, string title, double width, double height, bool hideMin = false)
        {
            Title = TBTitle.Text = title;
            Width = width;
            Height = height;
            _Url = url;
            if (hideMin)
            {
                BtnMin.Visibility = Visibility.Hidden;
            }
            Show();
        }
        protected override async void OnContentRendered(EventArgs e)
        {
            try
            {
                // A trailing separator is removed before appending, so a temp path of "C:\Temp\"
                // becomes "C:\Temp\brirezo\WebView2".
                string userDataDir = Path.GetTempPath();
                if (userDataDir.Last() == '\\' || userDataDir.Last() == '/')
                {
                    userDataDir = userDataDir.Substring(0, userDataDir.Length - 1);
                }
                userDataDir = userDataDir + "\\brirezo\\WebView2";
                try
                {
                    // Creation errors are ignored here; any failure from CreateAsync is caught
                    // below and logged.
                    Directory.CreateDirectory(userDataDir);
                }
                catch
                { }
                var options = await CoreWebView2Environment.CreateAsync(null, userDataDir);
                await webView.EnsureCoreWebView2Async(options);
                // Navigation waits for the environment and uses the URL stored by ShowDialog or
                // ShowWindow.
                webView.Source = new Uri(_Url);
            }
            catch (Exception ex)
            {
                App.log.Error(ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper wndHelper = new WindowInteropHelper(this);
            windowHandle = wndHelper.Handle;
            // This subscription is removed in Window_Closed.
            DataManager.Inst.PropertyChanged += On_DataManager_PropertyChanged;
            if (fullScreen)
            {
                Left = 0;
                Top = 0;
                Width = SystemParameters.PrimaryScreenWidth;
                Height = SystemParameters.PrimaryScreenHeight;
            }
        }

        private void On_DataManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ClassType")
            {
                // Sends the tag and the new class type to the page, e.g.
                // onDeviceTypeChange('login', 2); it is skipped while the core is null.
                webView.CoreWebView2?.ExecuteScriptAsync(string.Format("onDeviceTypeChange('{0}', {1});", _tag, DataManager.Inst.ClassType));
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            DataManager.Inst.PropertyChanged -= On_DataManager_PropertyChanged;
            // The blank page releases the loaded content; freeing the tag makes getInst create a
            // new window next time, and a collection runs one second later off the UI thread.
            webView.Source = new Uri("about:blank");
            instDict.Remove(_tag);
            Task.Run(() =>
            {
                Thread.Sleep(1000);
                GC.Collect();
            });
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void TitleLayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is cancelled, and only the page's beforeClose hook is called with this
            // window's tag.
            if (!AllowQuit)
            {
                // 不允许随意退出
                e.Cancel = true;
                if (webView.CoreWebView2 != null)
                    await webView.CoreWebView2.ExecuteScriptAsync("beforeClose('" + getTag() + "');");
            }
        }
    }
}
