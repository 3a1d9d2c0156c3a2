/*
 * Provides a small floating window that can be dragged within the primary screen and raises the
 * bubbling Clicked event when pressed without being moved. Mouse down records the pointer in
 * screen terms and the window's start position. Mouse move shifts the window by the pointer's
 * travel from that point. Mouse up compares where the window ended with where it started to tell a
 * click from a drag. The single instance is published through Inst and is hidden rather than
 * closed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyClassServer
{
    /// <summary>
    /// EasyClassServer榜单悬浮按钮
    /// </summary>
    public partial class HonourPane : Window
    {
        public static readonly RoutedEvent HonourPaneClickedEvent = EventManager.RegisterRoutedEvent
            (
                "HonourPaneClickedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HonourPane)
            );

        public event RoutedEventHandler Clicked { add => AddHandler(HonourPaneClickedEvent, value); remove => RemoveHandler(HonourPaneClickedEvent, value); }

        public static HonourPane Inst = null;

        private Point _LastDownPoint = new Point();
        private Point _LastWindowPos = new Point();
        private bool _MouseDown = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        public HonourPane()
        {
            InitializeComponent();
            // Starts docked at the right edge of the primary screen, vertically centred.
            Left = SystemParameters.PrimaryScreenWidth - Width;
            Top = (SystemParameters.PrimaryScreenHeight - Height) * 0.5;

            Inst = this;
        }

        //避免悬浮窗被关闭了
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Adding Left and Top turns the window-relative position into screen coordinates,
            // which stay comparable while the window itself moves.
            _LastDownPoint = e.GetPosition(this) + new Vector(Left, Top);
            _LastWindowPos = new Point(Left, Top);
            _MouseDown = true;

            ((FrameworkElement)sender).CaptureMouse();
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _MouseDown = false;
            ((FrameworkElement)sender).ReleaseMouseCapture();

            // Window movement under 8 units still counts as a click, so a slight wobble while
            // pressing raises Clicked.
            if (Point.Subtract(new Point(Left, Top), _LastWindowPos).Length < 8)
            {
                RaiseEvent(new RoutedEventArgs(HonourPaneClickedEvent, this));
            }
        }

        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (_MouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                var vec = e.GetPosition(this) + new Vector(Left, Top);
                double dx = _LastWindowPos.X + (vec.X - _LastDownPoint.X);
                double dy = _LastWindowPos.Y + (vec.Y - _LastDownPoint.Y);

                // Clamping keeps the whole window on the primary screen; with a 1920-wide screen
                // and a 100-wide window, Left stays between 0 and 1820.
                dx = ValvoroUtil.max(0, ValvoroUtil.min(dx, SystemParameters.PrimaryScreenWidth - Width));
                dy = ValvoroUtil.max(0, ValvoroUtil.min(dy, SystemParameters.PrimaryScreenHeight - Height));

                Left =  dx;
                Top = dy;
            }
        }
    }
}
