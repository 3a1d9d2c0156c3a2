using System.Windows.Controls;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// 聊天记录: 消息依次向下排列, 新消息加入后滚到底部
    /// </summary>
    public class ChatBox : ScrollViewer
    {
        private StackPanel _layout = new StackPanel();

        public ChatBox()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Content = _layout;
        }

        public void Append(ChatItem item)
        {
            _layout.Children.Add(item);
            // Scrolls to the end on every append, even when the user had scrolled up.
            ScrollToEnd();
        }
    }
}
