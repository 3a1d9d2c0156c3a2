using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// 白板页面的缩略图: 单击选中这一页, ×删除这一页
    /// </summary>
    public class ThumbnailItem : UserControl
    {
        public delegate void ItemDelegate(FrameworkElement fe);

        /// <summary>
        /// Both callbacks start as empty delegates, so an item with no subscriber can raise them
        /// without a null check. Each passes the item itself.
        /// </summary>
        public ItemDelegate OnSelect = delegate { };
        public ItemDelegate OnDelete = delegate { };

        private Image _image = new Image { Height = 100, Stretch = Stretch.Uniform };
        private TextBlock _index = new TextBlock { Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Top };

        public ThumbnailItem()
        {
            Margin = new Thickness(4);
            FakeButton btnDel = new FakeButton { Text = "×", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
            btnDel.Click += (s, e) => OnDelete(this);
            Grid layout = new Grid { Background = Brushes.WhiteSmoke };
            layout.Children.Add(_image);
            layout.Children.Add(_index);
            // Children added later draw on top. The × button goes in last so it sits over the
            // image and takes its own clicks.
            layout.Children.Add(btnDel);
            Content = layout;
        }

        /// <summary>
        /// 按下即选中, 并且不再交给外面的ScrollViewer: 它取得焦点会让页面面板隐藏.
        /// ×按钮自己处理按下, 不会到这里
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
            OnSelect(this);
        }

        public void SetThumbnail(ImageSource img)
        {
            _image.Source = img;
        }

        public void SetIndex(int index)
        {
            _index.Text = index.ToString();
        }
    }
}
