using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using EasyClassServer.MediaLib;
using Newtonsoft.Json.Linq;

namespace EasyClassServer;

/// <summary>
/// MiraItem.xaml 的交互逻辑
/// </summary>
public partial class MiraItem : UserControl {
    private static PointConverter _PointConverter = new PointConverter();
    object _VideoLocker = new object();               // 解码线程和显示线程间的数据锁
    private WriteableBitmap? _VideoImage = null;      // 视频解码后的可写图片
    private int _width;                             // 视屏宽度
    private int _height;                            // 视频高度
    public string? DevId;
    private Int32Rect _Rect;
    private MediaPlayer? _player;                   // 媒体播放器
    private nint _VideoBuff;                          // 视频图像地址
    private int _VideoStride;                       // 视频图像宽度
    public bool AllowControl = false;               // 允许接收控制指令动作
    public long TimeStamp = 0;                      // 接收到未见过的数据包的时间

    public static readonly RoutedEvent DBClickedEvent = EventManager.RegisterRoutedEvent(
        name: "DBClicked",                                  // 路由事件名
        routingStrategy: RoutingStrategy.Bubble,            // 路由策略。冒泡
        handlerType: typeof( RoutedEventHandler ),          // 路由事件委托类型
        ownerType: typeof( MiraItem ) );                    // 路由事件注册者

    [Category( "Behavior" )]
    public event RoutedEventHandler DBClicked {
        add => this.AddHandler( DBClickedEvent, value );
        remove => this.RemoveHandler( DBClickedEvent, value );
    }

    /// <summary>
    /// The width and height given here fix the bitmap size; decoded frames of any other size are
    /// dropped.
    /// </summary>
    public MiraItem( string devId, string name, int width, int height, JObject cfg )
    {
        InitializeComponent();
        DevId = devId;
        _width = width;
        _height = height;
        _Rect = new Int32Rect( 0, 0, width, height );
        // Bgr32 uses four bytes per pixel; the back buffer pointer and stride are read once, since
        // the bitmap is never recreated.
        _VideoImage = new WriteableBitmap( width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null );
        _VideoBuff = _VideoImage.BackBuffer;
        _VideoStride = _VideoImage.BackBufferStride;
        VideoCtrl.Source = _VideoImage;
        TBName.Text = name;
        _player = new MediaPlayer();
        _player.OnDecoded += OnDecoded;
        _player.Open( cfg );
        // TimeStamp starts at creation so a tile that never gets a packet still has a time to
        // compare against.
        TimeStamp = MiraAV.GetTime();
    }

    /// <summary>
    /// 一帧已解码好的视频图像
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="data"></param>
    private void OnDecoded( int width, int height, int stride, nint data, long timeStamp )
    {
        // After a reconnect the stream may change size, and copying a frame of another size into
        // this fixed buffer would not match its layout.
        if ( width == _width && height == _height ) { // 宽度和高度都校验，重连时，会更新部分参数
            // OnDecoded runs on the decoder's thread; the lock keeps a copy from overlapping
            // Present marking the bitmap dirty.
            lock ( _VideoLocker ) {
                MiraAV.MiraMedia_Copy( width, height, data, stride, _VideoBuff, _VideoStride );
            }
        }
    }

    public void Close()
    {
        _player.Close();
    }

    /// <summary>
    /// 显示一帧视频画面
    /// </summary>
    public void Present()
    {
        // Present must run on the UI thread that owns the bitmap; marking the whole rect dirty
        // makes the last copied frame appear.
        lock ( _VideoLocker ) {
            this._VideoImage.Lock();
            this._VideoImage.AddDirtyRect( _Rect );
            this._VideoImage.Unlock();
        }
    }

    public void PushPkt( int type, byte[] data, long timeStamp )
    {
        _player.PushPkt( type, data, timeStamp );
    }
}
