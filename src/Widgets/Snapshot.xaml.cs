using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EasyClassServer.Widgets
{
    /// <summary>
    /// 截图: 先截下整个屏幕铺满窗口, 用鼠标拖出一个区域, 区域存为文件(snapPath), retCode为RetOk.
    /// 右键或Esc取消.
    /// </summary>
    public partial class Snapshot : Window
    {
        /// <summary>
        /// Stays RetNo, and snapPath stays null, unless a selected region is saved.
        /// </summary>
        public DialogRetCode retCode = DialogRetCode.RetNo;
        public string snapPath = null;

        private BitmapImage _screen;
        private Point _downPoint;
        private bool _selecting = false;

        public Snapshot()
        {
            InitializeComponent();
            Left = Top = 0;
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;

            string screenFile = ValvoroUtil.GetTempDirectory() + "\\screen.png";
            Directory.CreateDirectory(ValvoroUtil.GetTempDirectory());
            // A zero result from CaptureScreen leaves _screen null, and so does a failed load.
            if (ValvoroUtil.CaptureScreen(screenFile, 0) != 0)
            {
                _screen = ValvoroUtil.LoadImage(screenFile);
            }
            if (_screen != null)
            {
                MainLayout.Background = new ImageBrush(_screen);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a capture there is nothing to select, so the window closes as soon as it
            // loads.
            if (_screen == null)
            {
                Close();
            }
        }

        private void MainLayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _downPoint = e.GetPosition(MainLayout);
            _selecting = true;
            // The capture keeps move and up events coming while the pointer is outside MainLayout.
            MainLayout.CaptureMouse();
            UpdateRect(_downPoint);
            SelectRect.Visibility = Visibility.Visible;
        }

        private void MainLayout_MouseMove(object sender, MouseEventArgs e)
        {
            if (_selecting)
            {
                UpdateRect(e.GetPosition(MainLayout));
            }
        }

        private void MainLayout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_selecting)
                return;
            _selecting = false;
            MainLayout.ReleaseMouseCapture();

            // Rect built from two points is normalized, so a drag up or left still gives positive
            // width and height.
            Rect rc = new Rect(_downPoint, e.GetPosition(MainLayout));
            // Drags under 4 units either way count as clicks. The rectangle is hidden and the
            // window stays open for another try.
            if (rc.Width < 4 || rc.Height < 4)
            {
                SelectRect.Visibility = Visibility.Hidden;
                return;
            }

            // 窗口坐标换算成截屏图片的像素
            double sx = _screen.PixelWidth / MainLayout.ActualWidth;
            double sy = _screen.PixelHeight / MainLayout.ActualHeight;
            Int32Rect crop = new Int32Rect((int)(rc.X * sx), (int)(rc.Y * sy), (int)(rc.Width * sx), (int)(rc.Height * sy));
            // Keeps the crop inside the image, which CroppedBitmap requires.
            crop.Width = Math.Min(crop.Width, _screen.PixelWidth - crop.X);
            crop.Height = Math.Min(crop.Height, _screen.PixelHeight - crop.Y);

            string dir = ValvoroUtil.GetDocDirectory() + "\\snapshot";
            Directory.CreateDirectory(dir);
            // Names are to the second, so two saves within one second share a file name.
            string path = dir + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
            if (ValvoroUtil.SaveImage(BitmapFrame.Create(new CroppedBitmap(_screen, crop)), path))
            {
                snapPath = path;
                retCode = DialogRetCode.RetOk;
            }
            // Closes whether or not saving worked. On failure retCode stays RetNo.
            Close();
        }

        private void MainLayout_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void UpdateRect(Point pt)
        {
            Rect rc = new Rect(_downPoint, pt);
            Canvas.SetLeft(SelectRect, rc.X);
            Canvas.SetTop(SelectRect, rc.Y);
            SelectRect.Width = rc.Width;
            SelectRect.Height = rc.Height;
        }
    }
}
