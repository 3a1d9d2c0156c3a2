using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using EasyClassServer.ValvoroControl;

namespace EasyClassServer
{
    public partial class ChatWindow : Window
    {
        /// <summary>
        /// Stays false unless set, so Window_Closing cancels every close and the window is only
        /// hidden and can be shown again.
        /// </summary>
        private Boolean _forceClose;   //强制关闭窗口
        private int _groupId;   //小组编号
        public int GroupId { get { return _groupId; } }

        public ChatWindow(int gId)
        {
            InitializeComponent();

            _groupId = gId;
            StudentGroup stuGroup = GroupList.Inst[_groupId];
            TBTitle.Text = stuGroup.GroupName;
            // The handler also checks the group id, so a message for another group adds nothing
            // here.
            stuGroup.MessageRecved += OnAppendMessage;
        }

        private void BtnFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Image|*.jpg;*.png|All Files|*.*";//筛检文件类型
            openFileDialog.RestoreDirectory = true;//是否回到原来的老路径中

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //保存文件
                String filePath = openFileDialog.FileName;
                String fileName = ValvoroUtil.GetFileName(filePath);
                String suffix = ValvoroUtil.getSuffix(filePath);
                String destinationDir = ValvoroUtil.GetDocDirectory() + "\\Send";
                // CreateDirectory does nothing when the folder already exists.
                System.IO.Directory.CreateDirectory(destinationDir);
                //获取大小
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
                String destinationPath = String.Format("{0}\\{1}", destinationDir, fileName);
                // A file picked from the Send folder itself is not copied, since copying a file
                // onto itself throws.
                if (destinationPath != filePath)
                {
                    //复制文件到发送目录下
                    try
                    {
                        System.IO.File.Copy(filePath, destinationPath, true);
                    }
                    catch (Exception exp)
                    {
                        App.log.Error("CopyFile Failed, and throw: " + exp);
                        // On a failed copy the error is logged and rethrown, and no chat message
                        // is sent.
                        throw new Exception("copy file failed");
                    }
                }                

                //发送消息
                DateTime currTime = DateTime.Now;
                JObject jsonData = new JObject();
                jsonData["id"] = currTime.ToString();
                jsonData["fromRoom"] = _groupId.ToString();
                jsonData["fromMember"] = "teacherId";
                // File time in UTC, counted in 100-nanosecond ticks since 1601.
                jsonData["timestamp"] = currTime.ToFileTimeUtc();
                jsonData["fileSize"] = fileInfo.Length;
                
                // Only jpg and png go out in the image field; every other file goes out in the
                // file field.
                if(suffix == "jpg" || suffix == "png")
                {
                    jsonData["image"] = ValvoroUtil.LocalFileToHttpUrl(destinationPath);
                    // The local chat shows the original path, while students receive a URL to the
                    // copy in the Send folder.
                    ChatItem item = new ChatItem("image", filePath, "teacherId", false);
                    this.chatBox.Append(item);
                }
                else
                {
                    jsonData["file"] = ValvoroUtil.LocalFileToHttpUrl(destinationPath);
                    ChatItem item = new ChatItem("file", filePath, "teacherId", false);
                    this.chatBox.Append(item);
                }
                
                NetServer.Inst.Send(GroupList.Inst[_groupId].Member, "com.ixroria.smartclass.msg.MsgChatMessage", jsonData, null);
            }
        }

        private void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            String content = TBInput.Text;
            // Empty input sends nothing; text of only spaces or line breaks is still sent.
            if (content != "")
            {
                //Write message
                ChatItem item = new ChatItem("text", content, "teacherId", false);
                this.chatBox.Append(item);
                this.TBInput.Text = "";

                DateTime currTime = DateTime.Now;
                JObject jsonData = new JObject();
                jsonData["id"] = currTime.ToString();
                jsonData["fromRoom"] = _groupId.ToString();
                jsonData["fromMember"] = "teacherId";
                jsonData["timestamp"] = currTime.ToFileTimeUtc();
                jsonData["text"] = content;

                NetServer.Inst.Send(GroupList.Inst[_groupId].Member,"com.ixroria.smartclass.msg.MsgChatMessage", jsonData, null);
            }         

        }

        public void OnAppendMessage(int groupId, String id, String type, String content, long timeStamp)
        {
            if (_groupId == groupId)
            {
                ChatItem item = new ChatItem(type, content, id, true);
                this.chatBox.Append(item);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_forceClose)
            {
                e.Cancel = true;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Show(false);
        }

        private void TitleLayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        public void Show(Boolean bShow)
        {
            if (bShow)
            {
                _forceClose = false;
                // Clears the flag again and shows the window modally.
                this.ShowDialog();
            }
            else
            {
                this.Hide();
            }
        }


    }
}
