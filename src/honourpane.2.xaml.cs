using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace EasyClassServer;

/// <summary>
/// HonourPane.xaml 的交互逻辑
/// </summary>
public partial class HonourPane : Window {
    public static readonly RoutedEvent HonourPaneClickedEvent = EventManager.RegisterRoutedEvent(
        name: "HonourPaneClickedEvent",                          // 路由事件名
        routingStrategy: RoutingStrategy.Bubble,            // 路由策略。冒泡
        handlerType: typeof( RoutedEventHandler ),          // 路由事件委托类型
        ownerType: typeof( HonourPane ) );                  // 路由事件注册者
    public event RoutedEventHandler Clicked {      // 1-声明事件
        add => this.AddHandler( HonourPaneClickedEvent, value );
        remove => this.RemoveHandler( HonourPaneClickedEvent, value );
    }

    public static HonourPane? Inst = null;
    public HonourPane()
    {
        InitializeComponent();
        // Starts flush with the right edge of the primary screen and vertically centred; with a
        // 64x64 pane on a 1920x1080 screen that is Left 1856, Top 508.
        Left = SystemParameters.PrimaryScreenWidth - this.Width;
        Top = ( SystemParameters.PrimaryScreenHeight - this.Height ) * 0.5;
        Inst = this;
    }
    private Point _LastDownPoint;       // 拖拽窗体时鼠标按下址处
    private Point _LastWindowPos;       // 开始拖拽时，窗体的原始位置
    private bool _MouseDown = false;    // 窗体被鼠标按下

    private void Image_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
        // The press point is turned into screen coordinates by adding the window offset, because a
        // point relative to the window shifts as the window moves.
        _LastDownPoint = e.GetPosition( this ) + new Vector( Left, Top );   // 绝对位置
        _LastWindowPos = new Point( Left, Top );            // 按下时的原始窗体位置
        _MouseDown = true;
        ( sender as FrameworkElement ).CaptureMouse();     // 限制鼠标在当前控件内
    }

    private void Image_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
    {
        _MouseDown = false;
        ( sender as FrameworkElement ).ReleaseMouseCapture();
        // A press and release that moved the window less than 8 units counts as a click; anything
        // further is a drag and raises nothing.
        if ( Point.Subtract( new Point( Left, Top ), _LastWindowPos ).Length < 8 ) {
            this.RaiseEvent( new RoutedEventArgs( HonourPaneClickedEvent, this ) );// 鼠标移动量小于一定阈值，认为是点击事件，而不是拖拽事件
        }
    }

    private void Image_MouseMove( object sender, MouseEventArgs e )
    {
        if ( _MouseDown && ( e.LeftButton == MouseButtonState.Pressed ) ) {     // 鼠标拖动窗体
            Point newDownPoint = e.GetPosition( this ) + new Vector( Left, Top );   // 鼠标按下处
            double nl = _LastWindowPos.X + ( newDownPoint.X - _LastDownPoint.X );
            double nt = _LastWindowPos.Y + ( newDownPoint.Y - _LastDownPoint.Y );
            // The position is clamped so the whole pane stays on the primary screen, between 0 and
            // screen size minus pane size.
            nl = ValvoroUtil.max( 0, ValvoroUtil.min( nl, SystemParameters.PrimaryScreenWidth - this.Width ) );
            nt = ValvoroUtil.max( 0, ValvoroUtil.min( nt, SystemParameters.PrimaryScreenHeight - this.Height ) );
            Left = nl;
            Top = nt;
        }
    }

    private void Window_Closing( object? sender, CancelEventArgs e )
    {
        // Closing is always cancelled so the shared Inst stays usable; the pane can be hidden but
        // never closed this way.
        e.Cancel = true;
    }
}
