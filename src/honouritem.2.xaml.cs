using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EasyClassServer;

/// <summary>
/// HonourItem.xaml 的交互逻辑
/// </summary>
public partial class HonourItem : UserControl {
    private Student _stu;
    private int _index;

    public event RoutedEventHandler ScoreChanged {      // 1-声明事件
        add { this.AddHandler( ScoreChangedEvent, value ); }
        remove { this.RemoveHandler( ScoreChangedEvent, value ); }
    }

    public static readonly RoutedEvent ScoreChangedEvent = EventManager.RegisterRoutedEvent( //2-注册一个事件
        name: "ScoreChangedEvent",                          // 路由事件名
        routingStrategy: RoutingStrategy.Bubble,            // 路由策略。冒泡
        handlerType: typeof( RoutedEventHandler ),          // 路由事件委托类型
        ownerType: typeof( HonourItem ) );                  // 路由事件注册者
    /// <summary>
    /// Each item caches its rank and subscribes to the student's PropertyChanged, so the board only
    /// learns of a rank change through ScoreChanged bubbling up from here.
    /// </summary>
    public HonourItem( Student stu, int index )
    {
        InitializeComponent();
        _stu = stu;
        _index = index;
        TBName.Text = stu.Name;
        TBScore.Text = stu.Score.ToString();
        TBSort.Text = ( index + 1 ).ToString();
        // Indexes 0 to 2 are the top three, drawn in orange; lower ranks keep the default brush.
        if ( index < 3 ) {
            SolidColorBrush color = new SolidColorBrush( Colors.Orange );
            TBName.Foreground = color;
            TBSort.Foreground = color;
            TBScore.Foreground = color;
        }
        ImgPhoto.Source = stu.Photo;
        _stu.PropertyChanged += Stu_PropertyChanged;
    }

    private void Stu_PropertyChanged( object? sender, System.ComponentModel.PropertyChangedEventArgs e )
    {
        // Score changes that arrive while no board instance exists are ignored, leaving the shown
        // score and cached rank as they were.
        if ( HonoursBoardWindow.Inst == null ) return;
        if ( e.PropertyName == "Score" ) {
            TBScore.Text = _stu.Score.ToString();
            int idx = HonoursBoardWindow.Inst.GetIndex( _stu );
            // ScoreChanged is raised only when the rank moves, not on every score change, so the
            // board relayouts only when the order differs.
            if ( _index != idx ) {
                _index = idx;
                this.RaiseEvent( new RoutedEventArgs( ScoreChangedEvent, this ) );
            }
        }
    }
}
