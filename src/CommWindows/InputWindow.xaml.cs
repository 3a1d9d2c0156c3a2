using System.Windows;
using System.Windows.Media.Effects;

namespace EasyClassServer.CommWindows
{
    public partial class InputWindow : Window
    {
        public InputWindow()
        {
            // Loads the XAML; named controls like TBInput are null until then.
            InitializeComponent();
        }
    }
}
