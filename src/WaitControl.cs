/*
 * A user control that only loads its XAML-defined content and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer
{
    /// <summary>
    /// WaitControl.xaml 的交互逻辑
    /// </summary>
    public partial class WaitControl : UserControl
    {
        public WaitControl()
        {
            InitializeComponent();
        }
    }
}
