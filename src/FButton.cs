/*
 * Defines a templated button that can also act as a toggle, with icon, text, corner and
 * round-shape properties for its style to bind to. Checkable gates all toggling: while it is
 * false, IsChecked reads false, its wrapper setter does nothing, clicks do not toggle, and no
 * Checked or Unchecked event is raised. When Checkable and Autocheck are both true, each click
 * flips IsChecked, and the change callback raises Checked or Unchecked as bubbling routed events.
 * A round button is clipped to an ellipse once it has loaded.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace EasyClassServer                                                                                                    
{
    /// <summary>
    /// 椭圆按钮
    /// </summary>
    public class FButton : ButtonBase
    {
        #region 路由事件
        /// <summary>
        /// 来自未选中到选中的路由事件
        /// </summary>
        public static readonly RoutedEvent CheckedEvent =
            EventManager.RegisterRoutedEvent("Checked",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FButton));

        /// <summary>
        /// 来自选中到未选中的路由事件
        /// </summary>
        public static readonly RoutedEvent UncheckedEvent =
            EventManager.RegisterRoutedEvent("Unchecked",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FButton));
        #endregion 路由事件

        #region 依赖属性

        /// <summary>
        /// 是否选中
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(FButton),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    new PropertyChangedCallback(OnIsCheckedChanged)));

        /// <summary>
        /// 图标图片
        /// </summary>
        public static readonly DependencyProperty IconImageProperty =
            DependencyProperty.Register("IconImage", typeof(ImageSource), typeof(FButton));

        /// <summary>
        /// 选中状态下的图标图片
        /// </summary>
        public static readonly DependencyProperty IconImage2Property =
            DependencyProperty.Register("IconImage2", typeof(ImageSource), typeof(FButton));

        /// <summary>
        /// 显示文本
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(FButton));
        public static readonly DependencyProperty Text1Property =
            DependencyProperty.Register("Text1", typeof(string), typeof(FButton));

        /// <summary>
        /// 允许用户具有选中和取消选中状态
        /// </summary>
        public static readonly DependencyProperty CheckableProperty =
            DependencyProperty.Register("Checkable", typeof(bool), typeof(FButton),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 给出当IsChecked属性发生改变时是否自动触发
        /// </summary>
        public static readonly DependencyProperty AutocheckProperty =
            DependencyProperty.Register("Autocheck", typeof(bool), typeof(FButton),
            new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 是否为圆形按钮
        /// </summary>
        public static readonly DependencyProperty IsRoundProperty =
            DependencyProperty.Register("IsRound", typeof(bool), typeof(FButton),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 图标边缘填充宽度
        /// </summary>
        public static readonly DependencyProperty IconMarginProperty =
            DependencyProperty.Register("IconMargin", typeof(Thickness), typeof(FButton),
                new FrameworkPropertyMetadata(new Thickness(0),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 圆角半径
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(FButton),
                new FrameworkPropertyMetadata(new CornerRadius(0),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));
        #endregion

        /// <summary>
        /// Makes the control look up its default style under the FButton type key, so its template
        /// comes from a theme style rather than from ButtonBase's.
        /// </summary>
        static FButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FButton),
                new FrameworkPropertyMetadata(typeof(FButton)));
        }

        public FButton()
        {
            // The clip is set up in the Loaded handler because the ellipse needs ActualWidth and
            // ActualHeight, which stay 0 until layout has run.
            Loaded += new RoutedEventHandler(FButton_Loaded);
        }

        private void FButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsRound)
            {
                // The clip is built once from the size at load time. For example, a 40 by 30
                // button gets an ellipse 40 wide and 30 tall. A later resize or a later change to
                // IsRound does not update it here.
                Clip = new EllipseGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
            }
        }

        /// <summary>
        /// 选中状态改变时触发事件
        /// </summary>
        [Category("Behavior")]
        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        /// <summary>
        /// 取消选中状态时触发事件
        /// </summary>
        [Category("Behavior")]
        public event RoutedEventHandler Unchecked
        {
            add { AddHandler(UncheckedEvent, value); }
            remove { RemoveHandler(UncheckedEvent, value); }
        }

        /// <summary>
        /// XAML and bindings set the dependency property directly and bypass this wrapper, so the
        /// Checkable gate in the setter applies only to code that assigns the property. The getter
        /// still reports false whenever Checkable is false, even if true is stored.
        /// </summary>
        [Category("Appearance")]
        [TypeConverter(typeof(System.Windows.NullableBoolConverter))]
        [Localizability(LocalizationCategory.None, Readability = Readability.Unreadable)]
        public bool IsChecked
        {
            get
            {
                if (Checkable)
                {
                    return (bool)GetValue(IsCheckedProperty);
                }
                return false;
            }
            set
            {
                if (Checkable)
                {
                    SetValue(IsCheckedProperty, value);
                }
            }
        }

        private static object OnGetIsChecked(DependencyObject d)
        {
            return ((FButton)d).IsChecked;
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FButton button = (FButton)d;
            // A change stored while Checkable is false raises no event, and turning Checkable on
            // later does not replay it.
            if (button.Checkable)
            {
                bool oldValue = (bool)e.OldValue;
                // A change to true raises Checked and returns, and a change to false raises
                // Unchecked, so each change while Checkable raises exactly one event.
                if ((bool)e.NewValue)
                {
                    button.OnChecked(new RoutedEventArgs(CheckedEvent));
                    return;
                }
                button.OnUnchecked(new RoutedEventArgs(UncheckedEvent));
            }
        }

        /// <summary>
        /// OnChecked and OnUnchecked check Checkable again, so a direct call on a non-checkable
        /// button raises nothing.
        /// </summary>
        protected virtual void OnChecked(RoutedEventArgs e)
        {
            if (Checkable)
            {
                RaiseEvent(e);
            }
        }

        protected virtual void OnUnchecked(RoutedEventArgs e)
        {
            if (Checkable)
            {
                RaiseEvent(e);
            }
        }

        protected override void OnClick()
        {
            // Toggling before base.OnClick means Click handlers already see the new IsChecked, and
            // Checked or Unchecked has been raised before Click.
            if (Checkable && Autocheck)
            {
                OnToggle();
            }
            base.OnClick();
        }

        /// <summary>
        /// Reads the gated value through the IsChecked wrapper, so a stored true becomes false. It
        /// writes with SetValue, which triggers OnIsCheckedChanged and its event.
        /// </summary>
        protected internal virtual void OnToggle()
        {
            if (Checkable)
            {
                SetValue(IsCheckedProperty, !IsChecked);
            }
        }

        /// <summary>
        /// Unlike IsChecked, these wrappers carry no change callback, and nothing in this class
        /// reads them.
        /// </summary>
        public ImageSource IconImage
        {
            get { return (ImageSource)GetValue(IconImageProperty); }
            set { SetValue(IconImageProperty, value); }
        }

        public ImageSource IconImage2
        {
            get { return (ImageSource)GetValue(IconImage2Property); }
            set { SetValue(IconImage2Property, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Text1
        {
            get { return (string)GetValue(Text1Property); }
            set { SetValue(Text1Property, value); }
        }

        /// <summary>
        /// Defaults to false, so a plain FButton behaves as an ordinary button.
        /// </summary>
        public bool Checkable
        {
            get { return (bool)GetValue(CheckableProperty); }
            set { SetValue(CheckableProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so once Checkable is set, a click toggles. If Autocheck is turned off,
        /// IsChecked changes only when it is set directly.
        /// </summary>
        public bool Autocheck
        {
            get { return (bool)GetValue(AutocheckProperty); }
            set { SetValue(AutocheckProperty, value); }
        }

        /// <summary>
        /// Read only in the Loaded handler, so it must be set before the button loads to take
        /// effect.
        /// </summary>
        public bool IsRound
        {
            get { return (bool)GetValue(IsRoundProperty); }
            set { SetValue(IsRoundProperty, value); }
        }

        public Thickness IconMargin
        {
            get { return (Thickness)GetValue(IconMarginProperty); }
            set { SetValue(IconMarginProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
