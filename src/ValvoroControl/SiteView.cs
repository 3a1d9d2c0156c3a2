using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// 座位表: 名册中每个学生一个SiteItem, 放在Student.Pt(没有则按顺序排列);
    /// 鼠标按下选中学生, 拖动改变座位.
    /// </summary>
    public class SiteView : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed SiteView.
        /// </summary>
        public static SiteView Inst;

        public Canvas MainLayout = new Canvas { Background = Brushes.Transparent, ClipToBounds = true };

        private bool _showPhoto;
        public bool ShowPhoto
        {
            get { return _showPhoto; }
            set
            {
                _showPhoto = value;
                // The foreach casts every child to SiteItem, so MainLayout must hold only
                // SiteItems.
                foreach (SiteItem item in MainLayout.Children)
                {
                    item.SetShowPhoto(value);
                }
            }
        }

        public SiteView()
        {
            Inst = this;
            Content = MainLayout;
            MainLayout.MouseLeftButtonDown += MainLayout_MouseLeftButtonDown;
            MainLayout.MouseMove += MainLayout_MouseMove;
            MainLayout.MouseLeftButtonUp += MainLayout_MouseLeftButtonUp;

            foreach (Student stu in StudentRoster.Inst.Roster)
            {
                AddItem(stu);
            }
            StudentRoster.Inst.RosterChanged += OnRosterChanged;
        }

        private void AddItem(Student stu)
        {
            SiteItem item = new SiteItem(stu);
            Point pt;
            if (stu.Pt.HasValue)
            {
                pt = stu.Pt.Value;
            }
            else
            {
                // 按顺序排成行
                int cols = (int)((MainLayout.ActualWidth - SiteItem.MARGIN) / (SiteItem.ITEMWIDTH + SiteItem.MARGIN));
                if (cols < 1)
                    cols = 8;
                // The slot index counts every existing item, including those placed at their own
                // Pt.
                int i = MainLayout.Children.Count;
                pt = new Point(SiteItem.MARGIN + (i % cols) * (SiteItem.ITEMWIDTH + SiteItem.MARGIN),
                               SiteItem.MARGIN + (i / cols) * (SiteItem.ITEMHEIGHT + SiteItem.MARGIN));
            }
            Canvas.SetLeft(item, pt.X);
            Canvas.SetTop(item, pt.Y);
            MainLayout.Children.Add(item);
        }

        private void OnRosterChanged(object sender, RosterChangedEventArgs e)
        {
            switch (e.EventType)
            {
                case RosterChangedEventType.Roster_Add:
                    AddItem(e.EventStudent);
                    break;
                case RosterChangedEventType.Roster_Remove:
                    foreach (SiteItem item in MainLayout.Children)
                    {
                        if (item.StuInfo == e.EventStudent)
                        {
                            MainLayout.Children.Remove(item);
                            // Breaking right after Remove matters, because continuing to enumerate
                            // a changed collection throws.
                            break;
                        }
                    }
                    break;
                case RosterChangedEventType.Roster_Clear:
                    MainLayout.Children.Clear();
                    break;
            }
        }

        private void MainLayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(MainLayout);
            // 每个座位都记下按下的位置; 最上面被按中的那个被选中
            SiteItem hit = null;
            foreach (SiteItem item in MainLayout.Children)
            {
                // Every item gets OnMouseDown. Among the items hit, an already selected one keeps
                // the selection; otherwise the last one, which is drawn on top, wins.
                if (item.OnMouseDown(pt, e) && (hit == null || !hit.Selected))
                {
                    hit = item;
                }
            }
            foreach (SiteItem item in MainLayout.Children)
            {
                // At most one item ends up selected, and pressing on empty space deselects all.
                item.Selected = item == hit;
            }
            // Captured so the drag keeps reaching the items outside the layout's bounds.
            MainLayout.CaptureMouse();
        }

        private void MainLayout_MouseMove(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(MainLayout);
            foreach (SiteItem item in MainLayout.Children)
            {
                item.OnMouseMove(pt, e);
            }
        }

        private void MainLayout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(MainLayout);
            foreach (SiteItem item in MainLayout.Children)
            {
                if (item.OnMouseUp(pt, e) && item.Selected)
                {
                    // Only the selected item's new position is written back to its student.
                    item.StuInfo.Pt = new Point(Canvas.GetLeft(item), Canvas.GetTop(item));
                }
            }
            MainLayout.ReleaseMouseCapture();
        }
    }
}
