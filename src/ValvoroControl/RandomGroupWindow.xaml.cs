/*
 * A dialog for picking a group count with plus and minus buttons. OK parses the text into
 * GroupCount and closes. Cancel closes and leaves GroupCount as it was, which is 0 if it was never
 * set, so the caller reads GroupCount after the dialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// RandomGroupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RandomGroupWindow : Window
    {
        public int GroupCount;
        public RandomGroupWindow()
        {
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // int.Parse throws if the text box does not hold an integer.
            GroupCount = int.Parse(TBGroup.Text);
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            int gc = int.Parse(TBGroup.Text);
            gc++;

            TBGroup.Text = gc.ToString();
        }

        private void BtnMinus_Click(object sender, RoutedEventArgs e)
        {
            int gc = int.Parse(TBGroup.Text);
            gc--;

            // Minus stops at 2, so 2 becomes 2 rather than 1. Plus has no upper limit.
            if (gc < 2)
                gc = 2;
            TBGroup.Text = gc.ToString();
        }

        
    }
}
