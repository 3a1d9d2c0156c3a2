using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EasyClassServer.Widgets
{
    /// <summary>
    /// CameraViewer.xaml 的交互逻辑
    /// </summary>
    public partial class CameraViewer : System.Windows.Controls.UserControl
    {
        public delegate
        void OnCaptureDelegate(IntPtr pixels, int width, int height, int linesize);

        private uint _CamId = 0;
        private CameraViewer.OnCaptureDelegate OnCaptureHandler;
        private WriteableBitmap _VideoBitmap = null;

        private object locker = new object();
        private byte[] _PixelData = null;
        private int _PixelBytes = 0;
        private Int32Rect _CamRect;

        public CameraViewer()
        {
            InitializeComponent();
            OnCaptureHandler += new OnCaptureDelegate(CaptureHandler);
        }

        /// <summary>
        /// Runs on the capture thread. The frame is copied under the lock so the UI thread never
        /// reads a half-written buffer. The buffer is sized again whenever the frame size changes,
        /// linesize bytes per row: 1920×1080 with a linesize of 7680 gives 8,294,400 bytes.
        /// </summary>
        private void OnCapture(IntPtr pixelData, int width, int height, int linesize)
        {
            lock (locker)
            {
                if (_PixelData == null || _CamRect.Width != width || _CamRect.Height != height || _PixelBytes != linesize * height)
                {
                    _PixelBytes = linesize * height;
                    _PixelData = new byte[_PixelBytes];
                    _CamRect = new Int32Rect(0, 0, width, height);
                }
                System.Runtime.InteropServices.Marshal.Copy(pixelData, _PixelData, 0, _PixelBytes);
                // WriteableBitmap belongs to the dispatcher thread, so the write is queued there
                // rather than done here.
                this.Dispatcher.BeginInvoke(OnCaptureHandler, pixelData, width, height, linesize);
            }
        }

        private void CaptureHandler(IntPtr pixels, int width, int height, int linesize)
        {
            lock (locker)
            {
                // The first call, and the first after a size change, creates the bitmap and binds it
                // to the Image. Pixels are written on later calls.
                if (_VideoBitmap == null || _VideoBitmap.PixelWidth != width || _VideoBitmap.PixelHeight != height)
                {
                    // 3. Create a WriteableBitmap (32 BPP BGR).
                    _VideoBitmap = new WriteableBitmap(
                        width,
                        height,
                        96, // DpiX
                        96, // DpiY
                        PixelFormats.Bgr32,
                        null);
                    CamCtrl.Source = _VideoBitmap;
                }
                else
                {
                    // The stride is the camera's linesize, not width×4.
                    _VideoBitmap.WritePixels(_CamRect, _PixelData, linesize, 0);
                }
            }
        }

        public bool OpenCamera(string cam)
        {
            // A non-zero id means the camera opened. The event is subscribed only on success.
            _CamId = MediaLib.CameraManager.Inst.OpenCamera(cam, 1920, 1080);
            if (_CamId != 0)
            {
                MediaLib.CameraManager.Inst.OnCapture += new MediaLib.CameraManager.OnCaptureDelegate(OnCapture);
                return true;
            }
            return false;
        }

        public void CloseCamera()
        {
            if (_CamId != 0)
            {
                MediaLib.CameraManager.Inst.CloseCamera(_CamId);
                // Removing a new delegate instance works because delegate equality compares target
                // and method.
                MediaLib.CameraManager.Inst.OnCapture -= new MediaLib.CameraManager.OnCaptureDelegate(OnCapture);
                _CamId = 0;
            }
        }

        public ImageSource CameraPicture
        {
            get { return _VideoBitmap; }
        }

        /// <summary>
        /// Zero always means no camera is open.
        /// </summary>
        public Boolean IsOpened
        {
            get { return _CamId != 0; }
        }
    }
}
