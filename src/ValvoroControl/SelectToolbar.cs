using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// 选中内容上方的工具条: 克隆, 删除, 置顶. 按钮由SelectBox接到白板上.
    /// </summary>
    public class SelectToolbar : Border
    {
        /// <summary>
        /// The buttons are public and have no handlers here. Their text is read from resources when
        /// the toolbar is created.
        /// </summary>
        public FakeButton BtnClone = new FakeButton { Text = Properties.Resources.SelectBar_Clone, Margin = new Thickness(2) };
        public FakeButton BtnDel = new FakeButton { Text = Properties.Resources.SelectBar_Del, Margin = new Thickness(2) };
        public FakeButton BtnTop = new FakeButton { Text = Properties.Resources.SelectBar_Top, Margin = new Thickness(2) };

        public SelectToolbar()
        {
            Background = Brushes.White;
            CornerRadius = new CornerRadius(4);
            Padding = new Thickness(2);
            StackPanel layout = new StackPanel { Orientation = Orientation.Horizontal };
            layout.Children.Add(BtnClone);
            layout.Children.Add(BtnDel);
            layout.Children.Add(BtnTop);
            Child = layout;
        }
    }
}
