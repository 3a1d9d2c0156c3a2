/*
 * Chat window for one group. The constructor looks the group up in GroupList, shows its name and
 * subscribes to its MessageReceived event, so incoming messages for this group are appended to
 * chatBox. Outgoing text and files are shown locally first, then built into a JObject and sent to
 * the group's members through NetServer. Chosen files are first copied into a Send folder under
 * the documents directory, and the message carries an HTTP URL for that copy. The window's own
 * close request is cancelled while _forceClose is false, and the close button only hides it, so
 * the same instance can be shown again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using System.IO;

using Newtonsoft.Json.Linq;

namespace EasyClassServer
{
    public partial class ChatWindow : Window
    {
        /// <summary>
        /// While this is false, Window_Closing cancels every close request, so the window is hidden
        /// rather than destroyed; Show(true) resets it to false.
        /// </summary>
        private bool _forceClose = false;

        public int GroupId { get { return _groupId; } }
        private int _groupId = 0;

        public ChatWindow(int gId)
        {
            InitializeComponent();
            _groupId = gId;

            // The id must exist in GroupList; each send looks the group up again by this id to get
            // its current member list.
            var curGroup = GroupList.Inst[_groupId];
            TBTitle.Text = curGroup.GroupName;

            // The subscription lasts as long as the window, and OnAppendMessage still checks the
            // group id before appending.
            curGroup.MessageReceived += OnAppendMessage;
        }

        private void BtnFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Image|*.jpg;*.png|All Files|*.*";
            ofd.RestoreDirectory = true;
            if(ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var srcFilePath = ofd.FileName;
                var name = ValvoroUtil.GetFileName(srcFilePath);
                var suffix = ValvoroUtil.getSuffix(srcFilePath);

                // CreateDirectory does nothing when the Send folder already exists.
                var storeDir = ValvoroUtil.GetDocDirectory() + "\\Send";
                Directory.CreateDirectory(storeDir);

                var fi = new FileInfo(srcFilePath);
                var dstFilePath = storeDir + "\\" + name;
                // Picking a file that is already in the Send folder skips copying it onto itself;
                // an existing file with the same name is overwritten.
                if(dstFilePath != srcFilePath)
                {
                    try
                    {
                        File.Copy(srcFilePath, dstFilePath, true);
                    }
                    catch (Exception t)
                    {
                        App.log.Error("CopyFile Failed, and throw: " + t);
                        // The failure is logged and replaced by a generic exception, so no chat
                        // item is appended and no message is sent.
                        throw new Exception("copy file failed");
                    }
                }

                // The local time string becomes the message id, while timestamp is UTC file time,
                // counted in 100-nanosecond ticks since 1601.
                var curTime = System.DateTime.Now;
                JObject msg = new JObject();
                msg["id"] = curTime.ToString();
                msg["fromRoom"] = this._groupId.ToString();
                msg["fromMember"] = "teacherId";
                msg["timestamp"] = curTime.ToFileTimeUtc();
                msg["fileSize"] = fi.Length;

                // The comparison is case-sensitive against whatever getSuffix returns, so only
                // exactly jpg or png is sent as an image; everything else is sent as a file.
                if (suffix == "jpg" || suffix == "png")
                {
                    msg["image"] = ValvoroUtil.LocalFileToHttpUrl(dstFilePath);

                    // The local preview uses the source path, while peers get the URL of the copy.
                    ValvoroControl.ChatItem item = new ValvoroControl.ChatItem("image", srcFilePath, "teacherId", false);
                    chatBox.Append(item);

                }
                else
                {
                    msg["file"] = ValvoroUtil.LocalFileToHttpUrl(dstFilePath);

                    ValvoroControl.ChatItem item = new ValvoroControl.ChatItem("file", srcFilePath, "teacherId", false);
                    chatBox.Append(item);
                }

                NetServer.Inst.Send(GroupList.Inst[_groupId].Member, "com.ixroria.smartclass.msg.MsgChatMessage", msg, null);
            }
        }

        private void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            var text = TBInput.Text;
            // Empty input sends nothing, but whitespace-only text is still sent.
            if (text != "")
            {
                ValvoroControl.ChatItem item = new ValvoroControl.ChatItem("text", text, "teacherId", false);
                chatBox.Append(item);

                TBInput.Text = "";

                var curTime = System.DateTime.Now;
                JObject msg = new JObject();
                msg["id"] = curTime.ToString();
                msg["fromRoom"] = this._groupId.ToString();
                msg["fromMember"] = "teacherId";
                msg["timestamp"] = curTime.ToFileTimeUtc();
                msg["text"] = text;

                NetServer.Inst.Send(GroupList.Inst[_groupId].Member, "com.ixroria.smartclass.msg.MsgChatMessage", msg, null);
            }
        }

        /// <summary>
        /// Incoming items pass the sender id and true, whereas locally sent items pass teacherId
        /// and false.
        /// </summary>
        public void OnAppendMessage(int groupId, string id, string type, string content, long timeStamp)
        {
            if (this._groupId == groupId)
            {
                ValvoroControl.ChatItem item = new ValvoroControl.ChatItem(type, content, id, true);
                chatBox.Append(item);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_forceClose)
                e.Cancel = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Show(false);
        }

        private void TitleLayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Show(false) only hides the window, so the chat history and the group subscription are
        /// kept for the next ShowDialog.
        /// </summary>
        public void Show(bool bShow)
        {
            if (bShow)
            {
                _forceClose = false;
                ShowDialog();
            }
            else
                Hide();
        }
    }
}
