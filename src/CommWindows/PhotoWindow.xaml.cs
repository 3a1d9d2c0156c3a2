using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EasyClassServer.CommWindows
{
    /// <summary>
    /// 放大查看图片, 可以在上面批注. 确定且有批注时, modifyed是批注后的图片, 否则为null.
    /// </summary>
    public partial class PhotoWindow : Window
    {
        public BitmapSource modifyed = null;

        public PhotoWindow(ImageSource img)
        {
            InitializeComponent();
            // The window is 80% of the primary screen, e.g. 1536x864 on a 1920x1080 screen.
            Width = SystemParameters.PrimaryScreenWidth * 0.8;
            Height = SystemParameters.PrimaryScreenHeight * 0.8;
            PhotoCtrl.Source = img;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (InkCtrl.Strokes.Count > 0)
            {
                // Renders the layout at its on-screen size and 96 DPI, so the result has the
                // displayed size, not the source image's pixel size.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)PhotoLayout.ActualWidth, (int)PhotoLayout.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                rtb.Render(PhotoLayout);
                rtb.Freeze();
                modifyed = rtb;
            }
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
