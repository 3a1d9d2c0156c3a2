using System.Windows;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// 画笔粗细的单选按钮, 画一个BrushSize大小的圆点
    /// </summary>
    public class SZRadioButton : FakeRadioButton
    {
        /// <summary>
        /// The dot size defaults to 2.0 when not set in XAML.
        /// </summary>
        public static readonly DependencyProperty BrushSizeProperty =
            DependencyProperty.Register("BrushSize", typeof(double), typeof(SZRadioButton), new FrameworkPropertyMetadata(2.0));

        static SZRadioButton()
        {
            // Its own style key, so the template that draws the dot is used.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SZRadioButton), new FrameworkPropertyMetadata(typeof(SZRadioButton)));
        }

        public double BrushSize
        {
            get { return (double)GetValue(BrushSizeProperty); }
            set { SetValue(BrushSizeProperty, value); }
        }
    }
}
