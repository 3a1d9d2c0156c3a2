using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer
{
    /// <summary>
    /// 放大显示班级二维码, 单击关闭
    /// </summary>
    public partial class QRWindow : Window
    {
        public QRWindow(ImageSource qr)
        {
            InitializeComponent();
            QRCtrl.Source = qr;
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button anywhere on the window closes it, including over the image.
            Close();
        }
    }
}
