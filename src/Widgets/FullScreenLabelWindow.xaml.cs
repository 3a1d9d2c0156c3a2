using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer.Widgets
{
    /// <summary>
    /// FullScreenLabelWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FullScreenLabelWindow : Window
    {
        public delegate void ClickedDelegate();

        public ClickedDelegate Clicked = () => { };

        public FullScreenLabelWindow()
        {
            InitializeComponent();
            // Cover the primary screen, starting from its top-left corner.
            this.Left = this.Top = 0;
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicked starts as an empty lambda, so raising it needs no null check while no
            // handler is attached.
            Clicked();
        }

        public string Text
        {
            get { return TextLabel.Text; }
            set { TextLabel.Text = value; }
        }

        public Color Color
        {
            set { TextLabel.Foreground = new SolidColorBrush(value); }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close request is cancelled, so Close() and Alt+F4 leave the window open.
            e.Cancel = true;
        }
    }
}
