/*
 * Shows one ranked row of the honours board: the student's rank, name, score and photo, with the
 * first three rows drawn in orange. The row listens to the student's property changes. When the
 * score moves, it updates its text and asks the open board for the student's new rank. It raises
 * the bubbling ScoreChanged event only if that rank differs, and the board answers by rebuilding
 * its rows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace EasyClassServer
{
    /// <summary>
    /// EasyClassServer榜单条目
    /// </summary>
    public partial class HonourItem : UserControl
    {
        public static readonly RoutedEvent ScoreChangedEvent = EventManager.RegisterRoutedEvent
            (
                "ScoreChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HonourItem)
            );

        public event RoutedEventHandler ScoreChanged { add => AddHandler(ScoreChangedEvent, value); remove => RemoveHandler(ScoreChangedEvent, value); }

        private Student _stu;
        private int _index;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="stu">学生对象</param>
        /// <param name="index">学生在榜单里的排名</param>
        public HonourItem(Student stu, int index)
        {
            InitializeComponent();
            _stu = stu;
            _index = index;

            //绑定内容数据
            TBName.Text = stu.Name;
            TBScore.Text = stu.Score.ToString();
            // index is zero-based, so the first row shows 1.
            TBSort.Text = (index + 1).ToString();

            if (index < 3)
            {
                var brush = new SolidColorBrush(Colors.Orange);
                TBName.Foreground = brush;
                TBSort.Foreground = brush;
                TBScore.Foreground = brush;
            }

            ImgPhoto.Source = stu.Photo;
            _stu.PropertyChanged += Stu_PropertyChanged;
            // A rebuilt or closed board drops its rows, which then stop listening.
            Unloaded += (s, e) => _stu.PropertyChanged -= Stu_PropertyChanged;
        }

        private void Stu_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // With no board open there is nothing to rank against, so the change is ignored.
            if (HonoursBoardWindow.Inst == null)
                return;

            if (e.PropertyName == nameof(Student.Score))
            {
                TBScore.Text = _stu.Score.ToString();
                //Get new index.
                int newIndex = HonoursBoardWindow.Inst.GetIndex(_stu);
                // A score change that keeps the same rank only refreshes the text and requests no
                // rebuild.
                if (newIndex != _index)//改变了排名情况
                {
                    _index = newIndex;
                    RaiseEvent(new RoutedEventArgs(ScoreChangedEvent, this));
                }
            }
        }
    }
}
