/*
 * Keeps a process-wide registry of applications keyed by Id and shows it as a list of per-app
 * controls in a window that sends application commands over the network. AppManager.Inst holds the
 * registry. Append adds an entry only for an unseen Id and then fires OnAppend, which the window
 * subscribes to in its constructor. Each AppManagerItem sends a MsgApplication message through
 * NetServer.Inst with an action code and the package id. Deleting an item also drops its registry
 * entry and asks the window to remove the control. Refresh empties both the registry and the list
 * before sending action 0.
 */
using EasyClassServer.ValvoroControl;
using EasyClassServer.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EasyClassServer
{
    // 应用信息
    public class AppInfo
    {
        public String Id;           // 应用包名
        public String Name;         // 应用名称
        public String Version;      // 应用版本
        public BitmapSource Icon;   // 应用图标
        /// <summary>
        /// Defaults to true; when false, the item control hides its delete button.
        /// </summary>
        public bool deletable = true;
    }

    // 应用管理
    public class AppManager
    {
        public delegate void OnAppendDelegate(AppInfo info);

        /// <summary>
        /// Keyed by AppInfo.Id, so there is at most one entry per package id; Apps follows the
        /// dictionary's enumeration order.
        /// </summary>
        private Dictionary<String, AppInfo> _appDict = new Dictionary<string, AppInfo>();
        /// <summary>
        /// Starts as an empty lambda so Append can invoke it without a null check when nothing has
        /// subscribed; handlers are added with +=.
        /// </summary>
        public OnAppendDelegate OnAppend = (a) => { };
        public static AppManager Inst = new AppManager();

        public void Append(AppInfo info)
        {
            // A duplicate Id is ignored: the first AppInfo is kept and OnAppend does not fire,
            // e.g. appending id "a" twice gives one entry and one callback.
            if (!_appDict.Keys.Contains(info.Id))
            {
                _appDict[info.Id] = info;
                this.OnAppend(info);
            }
        }

        /// <summary>
        /// Returns a new list copied from the values, so callers can iterate it while the
        /// dictionary changes.
        /// </summary>
        public List<AppInfo> Apps
        {
            get
            {
                return _appDict.Values.ToList();
            }
        }

        /// <summary>
        /// Removing an absent id does nothing, and no event is raised, so views must remove their
        /// own controls (see OnDelete).
        /// </summary>
        public void Remove(String id)
        {
            _appDict.Remove(id);
        }

        public bool Check(String id)
        {
            return _appDict.Keys.Contains(id);
        }

        /// <summary>
        /// Clears without notifying anyone; BtnRefresh_Click empties the window's list separately.
        /// </summary>
        public void Clear()
        {
            _appDict.Clear();
        }
    }

    // 应用控件
    public partial class AppManagerItem : UserControl
    {
        private AppInfo _info;
        public delegate void OnDeleteDelegate(AppManagerItem item);
        /// <summary>
        /// The empty default lets BtnDel_Click call it unconditionally; the window attaches
        /// OnDeleteItem.
        /// </summary>
        public OnDeleteDelegate OnDelete = (a) => { };

        public AppManagerItem(AppInfo info)
        {
            InitializeComponent();
            _info = info;
            IconCtrl.Source = _info.Icon;
            NameCtrl.Text = _info.Name;

            if (info.deletable == false)
            {
                // Hidden keeps the button's layout space, unlike Collapsed.
                BtnDel.Visibility = Visibility.Hidden;
            }
        }

        private void BtnRun_Click(object sender, RoutedEventArgs e)
        {
            JObject json = new JObject();
            json["action"] = 1;
            json["packageName"] = _info.Id;
            // Sends action code 1 with only the package id, passing null as the third argument.
            NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgApplication", json, null);
        }

        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            JObject json = new JObject();
            json["action"] = 2;
            json["packageName"] = _info.Id;
            NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgApplication", json, null);
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            // The app name fills the format placeholder of the resource string; only a Yes answer
            // continues.
            String tip = String.Format(Properties.Resources.App_Tip2, _info.Name);
            if (MessageBox.Show(tip, "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                JObject json = new JObject();
                json["action"] = 3;
                json["packageName"] = _info.Id;
                NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgApplication", json, null);
                // The command is sent first, then the registry entry is dropped, and then OnDelete
                // lets the window remove this control.
                AppManager.Inst.Remove(_info.Id);
                OnDelete(this);
            }
        }

        public String AppId
        {
            get { return _info.Id; }
        }
    }

    // 应用管理窗口
    public partial class AppManagerWindow : Window
    {
        public AppManagerWindow()
        {
            InitializeComponent();

            // Subscribing here means apps appended after the window opens are added as they
            // arrive, in addition to the ones copied below.
            AppManager.Inst.OnAppend += OnAppend;
            foreach (AppInfo info in AppManager.Inst.Apps)
            {
                AppManagerItem item = new AppManagerItem(info);
                item.OnDelete += OnDeleteItem;
                this.AppLayout.Children.Add(item);
            }
        }

        private void OnDeleteItem(AppManagerItem item)
        {
            this.AppLayout.Children.Remove(item);
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Both the registry and the list are emptied first, so Append's duplicate check lets
            // the apps reported again back in.
            AppManager.Inst.Clear();
            this.AppLayout.Children.Clear();

            JObject json = new JObject();
            // Unlike the per-app commands, action 0 carries no package name.
            json["action"] = 0;
            NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgApplication", json, null);
        }

        private void OnAppend(AppInfo info)
        {
            bool found = false;
            // This is the window's own duplicate check on the displayed controls, independent of
            // the registry's check in Append.
            foreach (Object obj in this.AppLayout.Children)
            {
                AppManagerItem item = obj as AppManagerItem;
                if (item.AppId == info.Id)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                AppManagerItem item = new AppManagerItem(info);
                item.OnDelete += OnDeleteItem;
                this.AppLayout.Children.Add(item);
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog();
            openFileDlg.Filter = "APK|*.apk";
            openFileDlg.RestoreDirectory = true;
            if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TBApkPath.Text = openFileDlg.FileName;
            }
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            // An empty path, or one that ValvoroUtil.IsFile rejects, shows a message and returns
            // before any transfer starts.
            if (TBApkPath.Text == "" || !ValvoroUtil.IsFile(TBApkPath.Text))
            {
                MessageWindow dlg = new MessageWindow(Properties.Resources.App_Tip1, Properties.Resources.Set_Tip, MessageWindowType.Message);
                dlg.Owner = this;
                dlg.ShowDialog();
                return;
            }

            SendFileWindow addFile = new SendFileWindow(TBApkPath.Text);
            addFile.Owner = this;
            addFile.ShowDialog();
            // The install message is broadcast only after the transfer window reports success.
            if (addFile.SendOk == true)
            {
                //form JSON
                JObject jsonData = new JObject();
                jsonData["action"] = 4;
                JArray jsonArray = new JArray();

                System.IO.FileInfo fileInfo = new System.IO.FileInfo(TBApkPath.Text);
                // The URL points at the copy in the Send folder under the document directory and
                // uses only the file name. For example, C:\x\game.apk becomes <doc
                // dir>\Send\game.apk, which is then converted to an HTTP URL and URL-encoded.
                String url = ValvoroUtil.UrlEncode(ValvoroUtil.LocalFileToHttpUrl(ValvoroUtil.GetDocDirectory() + "\\Send\\" + fileInfo.Name));
                jsonArray.Add(url);
                // urls is sent as an array even though it holds a single entry.
                jsonData["urls"] = jsonArray;

                //broadcast
                NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgFiles", jsonData, null);
            }
        }
    }
}
