using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace EasyClassServer.CommWindows
{
    /// <summary>
    /// 摄像头拍照: 显示摄像头画面, 拍照后CaptureBitmap是那一帧, 取消时为null
    /// </summary>
    public partial class CameraWindow : Window
    {
        public BitmapSource CaptureBitmap = null;
        private string _cam;

        public CameraWindow(string cam)
        {
            InitializeComponent();
            _cam = cam;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ViewerCtrl.OpenCamera(_cam))
            {
                // If the camera fails to open, the window closes at once and CaptureBitmap stays
                // null.
                Close();
            }
        }

        private void BtnCapture_Click(object sender, RoutedEventArgs e)
        {
            BitmapSource frame = ViewerCtrl.CameraPicture as BitmapSource;
            if (frame != null)
            {
                // The frozen copy can be shared across threads. If no frame is available,
                // CaptureBitmap stays null and the window still closes.
                CaptureBitmap = frame.Clone();
                CaptureBitmap.Freeze();
            }
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs on every close path, including the one after a failed open.
            ViewerCtrl.CloseCamera();
        }
    }
}
