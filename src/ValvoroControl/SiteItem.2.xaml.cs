using EasyClassServer.MyEffects;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer.ValvoroControl
{
    public partial class SiteItem : UserControl
    {
        public Student StuInfo { get { return stuinfo; } }
        private Student stuinfo;
        public static readonly RoutedEvent SelectChangedEvent = EventManager.RegisterRoutedEvent("SelectChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SiteItem));
        public double SizeRatio
        {
            get { return _sizeRatio; }
            set
            {
                _sizeRatio = value;
                // Scales around the tile centre, taken from the fixed ITEMWIDTH and ITEMHEIGHT, so
                // the tile grows or shrinks in place. Each set replaces the whole transform.
                this.RenderTransform = new ScaleTransform(_sizeRatio, _sizeRatio, SiteItem.ITEMWIDTH / 2, SiteItem.ITEMHEIGHT / 2);
            }
        }
        public const double MARGIN = 8, ITEMWIDTH = 130, ITEMHEIGHT = 158;
        #region MouseHandle
        private bool LButtonDown = false;
        private Point LastDownPoint;
        private Rect LastDownRect;

        #region Select机制相关
        private bool _selected = false;
        private SolidColorBrush _normalBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333333"));
        private SolidColorBrush _hotBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2c84ff"));
        private double _sizeRatio = 1;

        #endregion

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Setting the same value is a no-op, so SelectChanged fires only on a real change.
                if (_selected != value)
                {
                    _selected = value;
                    MaskCtrl.Visibility = _selected ? Visibility.Visible : Visibility.Hidden;
                    TextCtrl.Foreground = _selected ? _hotBrush : _normalBrush;
                    // This raises the selected tile above its siblings in the panel.
                    Panel.SetZIndex(this, value ? 1 : 0);
                    this.RaiseEvent(new RoutedEventArgs(SelectChangedEvent, this));
                }
            }
        }
        // Provide CLR accessors for the event 
        public event RoutedEventHandler SelectChanged
        {
            add { this.AddHandler(SelectChangedEvent, value); }
            remove { this.RemoveHandler(SelectChangedEvent, value); }
        }
        public Rect GetRect()
        {
            // Canvas left and top give the unscaled position. The centre stays fixed under the
            // centred scale, so the visible rect is rebuilt around it. For example, left 100,
            // Width 130 and SizeRatio 0.5 give centre 165, w 65 and rect left 132.5.
            double l = Canvas.GetLeft(this)+Width/2, t = Canvas.GetTop(this) +Height/ 2;
            double w = this.Width * SizeRatio, h = this.Height * SizeRatio;
            return new Rect(l - w * 0.5, t - h * 0.5, w, h);
        }
        public bool OnMouseDown(Point pt, MouseEventArgs e)
        {
            Rect rc = GetRect();
            // The press point and rect are stored even on a miss, so a later move works from this
            // press.
            LastDownRect = rc;
            LastDownPoint = pt;
            if (rc.Contains(pt))
            {
                LButtonDown = true;
                return true;
            } 
            return false;
        }
        public bool OnMouseMove(Point pt, MouseEventArgs e)
        {
            // Dragging depends only on the button state and Selected, not on LButtonDown.
            if (e.LeftButton == MouseButtonState.Pressed && this.Selected)
            {
                Vector sub = Point.Subtract(pt, LastDownPoint);
                // The new top-left is the rect's top-left at press plus the pointer offset since
                // then.
                Point ptnew = LastDownRect.TopLeft + sub;
                // This keeps the rect at least MARGIN inside the layout. The max applies first, so
                // when the layout is too small the min wins.
                ptnew.X = ValvoroUtil.min(ValvoroUtil.max(MARGIN, ptnew.X), SiteView.Inst.MainLayout.ActualWidth - LastDownRect.Width - MARGIN);
                ptnew.Y = ValvoroUtil.min(ValvoroUtil.max(MARGIN, ptnew.Y), SiteView.Inst.MainLayout.ActualHeight - LastDownRect.Height - MARGIN);
                Canvas.SetLeft(this, ptnew.X);
                Canvas.SetTop(this, ptnew.Y);
                return true;
            }
            return false;
        }
        public bool OnMouseUp(Point pt, MouseEventArgs e)
        {
            if (LButtonDown == true)
            {
                LButtonDown = false;
                return true;
            }
            return false;
        }
        #endregion

        #region StuMonitor
        private void Stuinfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Student stu = sender as Student;
            if (e.PropertyName == "Thumbnail")
            {
                // In photo mode, thumbnail updates must not replace the photo.
                if (!SiteView.Inst.ShowPhoto)
                {
                    ThumbCtrl.Source = stu.Thumbnail;
                }
            }
            else if (e.PropertyName == "Online")
            {
                // Offline students are shown through the gray effect, and online ones have no
                // effect.
                ThumbCtrl.Effect = stu.Online ? null : new GrayEffect();
                ThumbCtrl.Source = stu.Photo;
            }
            else if (e.PropertyName == "Name")
            {
                TextCtrl.Text = stu.Name;
            }
            else if (e.PropertyName == "Photo" && SiteView.Inst.ShowPhoto)
            {
                ThumbCtrl.Source = stu.Photo;
            }
        }

        public void SetShowPhoto(bool bPhoto)
        {
            ThumbCtrl.Source = bPhoto ? StuInfo.Photo : StuInfo.Thumbnail;
        }
        #endregion


        public SiteItem(Student stu)
        {
            InitializeComponent();
            this.Width = ITEMWIDTH;
            this.Height = ITEMHEIGHT;
            this.stuinfo = stu;
            // The handler keeps the tile in sync with the student after construction.
            stuinfo.PropertyChanged += Stuinfo_PropertyChanged;

            ThumbCtrl.Effect = stu.Online ? null : new GrayEffect();
            TextCtrl.Text = stu.Name;
            // The initial image follows the view's current photo mode, matching SetShowPhoto.
            ThumbCtrl.Source = SiteView.Inst.ShowPhoto ? stu.Photo : stu.Thumbnail;
        }
    }
}
