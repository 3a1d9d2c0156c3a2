/*
 * A window the size of the primary screen that shows a text label in a settable colour. It reports
 * left clicks through the Clicked delegate and refuses every close request.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer {
    /// <summary>
    /// FullScreenLabelWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FullScreenLabelWindow : Window {
        public delegate void ClickedDelegate();
        /// <summary>
        /// Starts as a no-op delegate, so the click handler can invoke it without a null check.
        /// Callers replace it by assignment.
        /// </summary>
        public ClickedDelegate Clicked = new ClickedDelegate(()=> { return; });
        public FullScreenLabelWindow() {
            InitializeComponent();
            // The size is taken from the primary screen only, at construction time.
            this.Left = this.Top = 0;
            this.Width = SystemParameters.PrimaryScreenWidth;
            this.Height = SystemParameters.PrimaryScreenHeight;
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            Clicked();
        }
        public string Text {
            set { TextLabel.Text = value; }
            get { return TextLabel.Text; }
        }
        /// <summary>
        /// Write-only property: each set replaces the label's foreground with a new solid brush.
        /// </summary>
        public Color Color {
            set {
                TextLabel.Foreground = new SolidColorBrush(value);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            // Every close request is cancelled, so Close() and the system close button both leave
            // the window open.
            e.Cancel = true;
        }
    }
}
