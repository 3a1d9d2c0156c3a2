/*
 * Draws one student as a movable tile with a picture and name on a canvas, keeping both in step
 * with the Student's change notifications and graying the picture while the student is offline.
 * SizeRatio scales the tile about its center, and GetRect reports that scaled box in canvas
 * coordinates for hit tests and dragging. A caller drives dragging by passing pointer positions,
 * in the canvas's coordinate space, to OnMouseDown, OnMouseMove and OnMouseUp in that order, since
 * the move step relies on the point and box stored on mouse down. Selected highlights the tile,
 * lifts it above siblings and raises a bubbling SelectChanged.
 */
using EasyClassServer.MyEffects;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// SiteItem.xaml 的交互逻辑
    /// </summary>
    public partial class SiteItem : UserControl
    {
        public const double MARGIN = 8;
        public const double ITEMWIDTH = 130;
        public const double ITEMHEIGHT = 158;

        public static readonly RoutedEvent SelectChangedEvent = EventManager.RegisterRoutedEvent("SelectChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SiteItem));

        Student stuinfo;
        public Student StuInfo { get { return stuinfo; } }
        private bool _selected;

        private SolidColorBrush _normalBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333333"));
        private SolidColorBrush _hotBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f39800"));

        private double _sizeRatio = 1;
        public double SizeRatio
        {
            get { return _sizeRatio; }
            set
            {
                _sizeRatio = value;
                // The center 65,79 is half the fixed item size, so scaling keeps the tile's center
                // in place; GetRect relies on this.
                RenderTransform = new ScaleTransform(_sizeRatio, _sizeRatio, 130 / 2, 158 / 2);
            }
        }

        public SiteItem(Student stu)
        {
            InitializeComponent();

            this.Width = ITEMWIDTH;
            this.Height = ITEMHEIGHT;
            stuinfo = stu;
            // The handler below refreshes only the parts of the tile tied to the property that
            // changed.
            stuinfo.PropertyChanged += Stuinfo_PropertyChanged;

            ThumbCtrl.Effect = stu.Online ? null : new GrayEffect();
            TextCtrl.Text = stu.Name;
            // Photo or thumbnail is chosen by the shared view's current setting; SetShowPhoto
            // switches it later.
            ThumbCtrl.Source = SiteView.Inst.ShowPhoto ? stu.Photo : stu.Thumbnail;
        }

        private void Stuinfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Student stu = sender as Student;
            // Thumbnail and Photo updates are applied only when that kind of image is the one
            // currently shown.
            if (e.PropertyName == "Thumbnail")
            {
                if (!SiteView.Inst.ShowPhoto)
                {
                    ThumbCtrl.Source = stu.Thumbnail;
                }
            }
            else if (e.PropertyName == "Online")
            {
                // A new GrayEffect is created on each offline change; going online removes the
                // effect.
                ThumbCtrl.Effect = stu.Online ? null : new GrayEffect();
                ThumbCtrl.Source = SiteView.Inst.ShowPhoto ? stu.Photo : stu.Thumbnail;
            }
            else if (e.PropertyName == "Name")
            {
                TextCtrl.Text = stu.Name;
            }
            else if (e.PropertyName == "Photo")
            {
                if (SiteView.Inst.ShowPhoto)
                {
                    ThumbCtrl.Source = stu.Photo;
                }
            }
        }

        public Rect GetRect()
        {
            double x = Canvas.GetLeft(this) + this.Width / 2;
            double y = Canvas.GetTop(this) + this.Height / 2;
            double w = this.Width * SizeRatio;
            double h = this.Height * SizeRatio;
            // Example: Left 100, Top 50 and SizeRatio 0.5 give center (165, 129), size 65×79 and
            // rect (132.5, 89.5, 65, 79).
            return new Rect(x - w * 0.5, y - h * 0.5, w, h);
        }

        bool LButtonDown = false;
        Point LastDownPoint;
        Rect LastDownRect;
        public bool OnMouseDown(Point pt, MouseEventArgs e)
        {
            Rect r = GetRect();
            // Point and rect are recorded even on a miss, so the next move always measures from
            // the latest press.
            LastDownRect = r;
            LastDownPoint = pt;
            if (r.Contains(pt))
            {
                LButtonDown = true;
                return true;
            }
            return false;
        }

        public bool OnMouseMove(Point pt, MouseEventArgs e)
        {
            // The item moves only while the left button is held and it is selected. The drag
            // offset is added to the scaled rect's top-left stored at mouse down, and the rect
            // is placed back around the unscaled layout position.
            if (e.LeftButton == MouseButtonState.Pressed && Selected)
            {
                Vector v = Point.Subtract(pt, LastDownPoint);
                Point newPoint = LastDownRect.TopLeft + v;
                // Keeps the scaled rect MARGIN inside the layout; e.g. a layout width of 800 and a
                // scaled width of 65 clamp X to 8..727.
                newPoint.X = ValvoroUtil.min(ValvoroUtil.max(MARGIN, newPoint.X), SiteView.Inst.MainLayout.ActualWidth - LastDownRect.Width - MARGIN);
                newPoint.Y = ValvoroUtil.min(ValvoroUtil.max(MARGIN, newPoint.Y), SiteView.Inst.MainLayout.ActualHeight - LastDownRect.Height - MARGIN);
                // Converts back to the unscaled Left: with a scaled width of 65, Left = X − 32.5.
                Canvas.SetLeft(this, newPoint.X - (this.Width - LastDownRect.Width) / 2);
                Canvas.SetTop(this, newPoint.Y - (this.Height - LastDownRect.Height) / 2);
                return true;
            }
            return false;
        }

        public bool OnMouseUp(Point pt, MouseEventArgs e)
        {
            // Returns true only for a release that ends a press begun inside this tile, and clears
            // that state.
            if (LButtonDown)
            {
                LButtonDown = false;
                return true;
            }
            return false;
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    MaskCtrl.Visibility = _selected?System.Windows.Visibility.Visible: System.Windows.Visibility.Hidden;
                    TextCtrl.Foreground = _selected ? _hotBrush : _normalBrush;
                    // Z index 1 draws the selected tile above the unselected ones in the same
                    // panel.
                    Panel.SetZIndex(this, value ? 1 : 0);
                    this.RaiseEvent(new RoutedEventArgs(SelectChangedEvent, this));
                }
            }
        }

        public event RoutedEventHandler SelectChanged
        {
            add { AddHandler(SelectChangedEvent, value); }
            remove { RemoveHandler(SelectChangedEvent, value); }
        }

        public void SetShowPhoto(bool bPhoto)
        {
            // Only swaps the image; the offline gray effect stays as it is.
            ThumbCtrl.Source = bPhoto ? this.StuInfo.Photo : this.StuInfo.Thumbnail;
        }
    }
}
