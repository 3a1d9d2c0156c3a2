using System.Windows;
using System.Windows.Controls.Primitives;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// 不取焦点的按钮. 单击不改变IsChecked, 由代码来设置; IsChecked变为true时(包括在XAML中设置)触发Checked.
    /// </summary>
    public class FakeButton : ButtonBase
    {
        /// <summary>
        /// Bubbling, so a parent panel can handle Checked for all of its buttons.
        /// </summary>
        public static readonly RoutedEvent CheckedEvent =
            EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FakeButton));

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(FakeButton),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsCheckedChanged)));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(FakeButton));

        static FakeButton()
        {
            // Uses the theme style keyed by FakeButton instead of the ButtonBase style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FakeButton), new FrameworkPropertyMetadata(typeof(FakeButton)));
            // Not focusable by default, so clicking does not take keyboard focus from other
            // controls.
            FocusableProperty.OverrideMetadata(typeof(FakeButton), new FrameworkPropertyMetadata(false));
        }

        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true raises Checked. Unchecking raises nothing, and setting true
            // again when already true raises nothing either, because the property does not change.
            if ((bool)e.NewValue)
            {
                (d as FakeButton).RaiseEvent(new RoutedEventArgs(CheckedEvent));
            }
        }
    }
}
