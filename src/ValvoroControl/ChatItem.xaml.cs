/*
 * Builds one chat message bubble from a type, a content string, a sender id and a side flag. The
 * constructor looks up the sender in the roster and moves the photo and name to the right when
 * left is false. It then shows only the panel that matches the type. Clicking an image or file
 * turns the content into a local path and passes it to ValvoroUtil.AsyncRunApp.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// Interaction logic for ChatItem.xaml
    /// </summary>
    public partial class ChatItem : UserControl
    {
        private string _type;
        private string _content;
        private string _id;
        private bool _left;
        private Student _stu;

        public ChatItem(string type, string content, string id, bool left)
        {
            InitializeComponent();
            _type = type;
            _content = content;
            _id = id;
            _left = left;
            // The roster lookup may return null; in that case the photo and name keep whatever the
            // markup gives them.
            _stu = StudentRoster.Inst[id];

            if (!_left)
            {
                //使用自己的照片，并添加到右侧
                RPhotoCtrl.Visibility = Visibility.Visible;
                LPhotoCtrl.Visibility = Visibility.Collapsed;
                //名字也靠右
                TextName.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else
            {
                HorizontalAlignment = HorizontalAlignment.Left;
            }

            // Only "text", "image" and "file" reveal a content panel; any other type leaves the
            // bubble with no content shown.
            if (type == "text")
            {
                TextContent.Visibility = Visibility.Visible;
                TextContent.Text = content;
            }
            else if (type == "image")
            {
                ImageContent.Visibility = Visibility.Visible;
                BitmapImage img = ValvoroUtil.LoadImage(content);
                if (img != null)
                {
                    // Images wider than 720 are shown at 720 wide, while a 400-wide image keeps
                    // 400. If loading returns null, the image area stays visible but empty.
                    ImageContent.Width = ValvoroUtil.min(720, img.Width);
                    ImageContent.Source = img;
                }
            }
            else if (type == "file")
            {
                FileContent.Visibility = Visibility.Visible;

                TbFileName.Text = ValvoroUtil.GetFileName(content);

                // File bubbles get a fixed width of 256, whatever the file name length.
                Width = 256;
            }

            if (_stu != null)
            {
                LPhotoCtrl.Source = _stu.Photo;
                RPhotoCtrl.Source = _stu.Photo;
                TextName.Text = _stu.Name;
            }
        }

        private void FileContent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // _content still holds the string the message was built with, so the click handler
            // converts it to a local file path before passing it on.
            ValvoroUtil.AsyncRunApp(ValvoroUtil.HttpUrlToLocalFile(_content), "", "", true);
        }

        private void ImageContent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ValvoroUtil.AsyncRunApp(ValvoroUtil.HttpUrlToLocalFile(_content), "", "", true);
        }
    }
}
