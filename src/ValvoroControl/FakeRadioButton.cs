using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// 单选按钮: 单击时选中自己, 并取消同一面板中其它FakeRadioButton的选中.
    /// 没有文字时显示为一个Foreground颜色的色块.
    /// </summary>
    public class FakeRadioButton : FakeButton
    {
        static FakeRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FakeRadioButton), new FrameworkPropertyMetadata(typeof(FakeRadioButton)));
        }

        protected override void OnClick()
        {
            // Only FakeRadioButtons with the same direct Panel parent are unchecked. Buttons
            // inside a template or another panel are not touched.
            Panel panel = Parent as Panel;
            if (panel != null)
            {
                foreach (UIElement child in panel.Children)
                {
                    if (child is FakeRadioButton && child != this)
                    {
                        (child as FakeRadioButton).IsChecked = false;
                    }
                }
            }
            // Checked is set before base.OnClick, so Click handlers already see the new state.
            IsChecked = true;
            base.OnClick();
        }
    }
}
