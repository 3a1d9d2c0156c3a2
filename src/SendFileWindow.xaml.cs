using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace EasyClassServer
{
    /// <summary>
    /// 发送文件: 把文件放到文档目录的Send文件夹中, 终端从本机的HTTP服务取得它(LocalFileToHttpUrl).
    /// 放好后SendOk为true.
    /// </summary>
    public partial class SendFileWindow : Window
    {
        public bool SendOk;
        private string _filePath;

        public SendFileWindow(string filePath)
        {
            InitializeComponent();
            _filePath = filePath;
            FileInfo fi = new FileInfo(filePath);
            TBFileName.Text = fi.Name;
            // Size in KB with at most one decimal, e.g. 1536 bytes shows "1.5 KB".
            TBFileSize.Text = string.Format("{0:0.#} KB", fi.Length / 1024.0);
            TBFileDate.Text = fi.LastWriteTime.ToString();
            TBStatus.Text = Properties.Resources.SF_StatusReady;
        }

        private async void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            // Disabled for the whole copy so a second click cannot start another send. It is
            // re-enabled only after a failure.
            BtnSend.IsEnabled = false;
            TBStatus.Text = Properties.Resources.SF_StatusSending;
            string storeDir = ValvoroUtil.GetDocDirectory() + "\\Send";
            string dstFilePath = storeDir + "\\" + ValvoroUtil.GetFileName(_filePath);
            try
            {
                // The copy runs off the UI thread. After the await, execution is back on the UI
                // thread, so the status text and Close are safe to touch.
                await Task.Run(() =>
                {
                    Directory.CreateDirectory(storeDir);
                    // A file already in the Send folder is not copied onto itself.
                    if (dstFilePath != _filePath)
                    {
                        // overwrite is true, so an existing file with the same name is replaced.
                        File.Copy(_filePath, dstFilePath, true);
                    }
                });
                SendOk = true;
                TBStatus.Text = Properties.Resources.SF_StatusComplete;
                Close();
            }
            catch (Exception ex)
            {
                // On failure SendOk stays false and the window stays open so the user can retry.
                App.log.Error("SendFile Failed: " + ex);
                TBStatus.Text = Properties.Resources.SF_StatusFailed;
                BtnSend.IsEnabled = true;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
