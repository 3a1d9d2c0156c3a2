using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// 一个学生的笔记: 学生交上来的图片, 上面回放他的笔迹; 显示评分和点赞数.
    /// </summary>
    public class ReviewItem : UserControl
    {
        private Student _stu;
        private int _score;
        private int _supporter;
        private Image _image = new Image { Stretch = Stretch.Uniform };
        /// <summary>
        /// Used only for replay. Not hit-testable, so clicks reach the replay button above it.
        /// </summary>
        private InkCanvasEx _inkCanv = new InkCanvasEx { Background = Brushes.Transparent, IsHitTestVisible = false };
        private TextBlock _info = new TextBlock { FontSize = 24, Margin = new Thickness(8), Foreground = Brushes.DarkOrange };
        private JObject _drawings;

        public ReviewItem(Student stu)
        {
            _stu = stu;
            Margin = new Thickness(6);
            _inkCanv.Page = new PainterPage();
            // ClipToBounds keeps replayed strokes inside the item.
            Grid layout = new Grid { Background = Brushes.White, ClipToBounds = true };
            layout.Children.Add(_image);
            layout.Children.Add(_inkCanv);
            // Child order sets the stacking: image, ink, info, then the replay button on top.
            layout.Children.Add(_info);
            FakeButton btnReplay = new FakeButton { Text = Properties.Resources.Review_Replay, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
            btnReplay.Click += (s, e) => Replay();
            layout.Children.Add(btnReplay);
            Content = layout;
            UpdateInfo();
        }

        public ReviewItem(Student stu, VoteData vd) : this(stu)
        {
            // A null vd leaves the item showing only the name and counts.
            if (vd != null)
            {
                SetPlayableData(vd.playable, vd.img);
            }
        }

        public Student Stu
        {
            get { return _stu; }
        }

        public int Score
        {
            get { return _score; }
            set
            {
                _score = value;
                UpdateInfo();
            }
        }

        public int Supporter
        {
            get { return _supporter; }
            set
            {
                _supporter = value;
                UpdateInfo();
            }
        }

        private void UpdateInfo()
        {
            // With Score 3 and Supporter 5 this reads like "Name  3  <Review_Praise> 5".
            _info.Text = string.Format("{0}  {1}  {2} {3}", _stu.Name, _score, Properties.Resources.Review_Praise, _supporter);
        }

        /// <summary>
        /// 显示学生的图片并回放笔迹; 还没有布局时等到显示出来再回放
        /// </summary>
        public void SetPlayableData(JObject drawings, BitmapImage img)
        {
            _image.Source = img;
            _drawings = drawings;
            // Replay uses ActualWidth and ActualHeight, which are 0 until the control has been
            // laid out.
            if (IsLoaded)
                Replay();
            else
                Loaded += (s, e) => Replay();
        }

        private void Replay()
        {
            if (_drawings == null)
                return;
            // A running playback is stopped before the canvas is cleared, so two replays never
            // draw together.
            _inkCanv.StopPlay();
            // Sized to the whole item and laid out before clearing and playing, so playback uses
            // the current size.
            _inkCanv.Width = ActualWidth;
            _inkCanv.Height = ActualHeight;
            _inkCanv.UpdateLayout();
            _inkCanv.DeepClear();
            _inkCanv.Play(_drawings);
        }
    }
}
