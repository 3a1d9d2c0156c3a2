/*
 * Displays one device's video stream in a tile. Packets handed to PushPkt go to a MediaPlayer,
 * whose OnDecoded callback copies each BGR32 frame into the back buffer of a WriteableBitmap shown
 * by VideoCtrl. Present then marks the whole frame dirty so WPF redraws it. _VideoLocker guards
 * the bitmap, its buffer pointer, stride and rect, which CreateRenderContext replaces together
 * when the frame size changes. Close stops the player.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;
using EasyClassServer.MediaLib;

namespace EasyClassServer
{
    /// <summary>
    /// EasyClassServer mira视频单项
    /// </summary>
    public partial class MiraItem : UserControl
    {
        private WriteableBitmap _VideoImage;
        private object _VideoLocker = new object();
        private int _width;
        private int _height;
        public string DevId;
        private Int32Rect _Rect;
        MediaPlayer _player;
        private IntPtr _VideoBuff;
        private int _VideoStride;
        public bool AllowControl;
        public long TimeStamp;

        public static readonly RoutedEvent DBClickedEvent = EventManager.RegisterRoutedEvent
            (
                "DBClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MiraItem)
            );

        private static PointConverter _PointConverter = new PointConverter();

        [Category("Behavior")]
        public event RoutedEventHandler DBClicked { add => AddHandler(DBClickedEvent, value); remove => RemoveHandler(DBClickedEvent, value); }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="devId">设备ID</param>
        /// <param name="name">显示名称</param>
        /// <param name="width">视频宽度</param>
        /// <param name="height">视频高度</param>
        /// <param name="cfg">播放配置</param>
        public MiraItem(string devId,string name,int width,int height,JObject cfg)
        {
            InitializeComponent();

            DevId = devId;
            _width = width;
            _height = height;
            _Rect = new Int32Rect(0, 0, width, height);
            // Bgr32 matches the frame format named for OnDecoded, so a decoded frame maps onto the
            // bitmap pixel for pixel.
            _VideoImage = new WriteableBitmap(width, height, 96.0, 96.0, System.Windows.Media.PixelFormats.Bgr32, null);
            // The back buffer address and stride are cached so frames can be copied in without
            // touching the bitmap object.
            _VideoBuff = _VideoImage.BackBuffer;
            _VideoStride = _VideoImage.BackBufferStride;

            VideoCtrl.Source = _VideoImage;

            TBName.Text = name;

            _player = new MediaPlayer();
            _player.OnDecoded += OnDecoded;
            _player.Open(cfg);
            TimeStamp = MiraAV.GetTime();
        }

        private void CreateRenderContext(int width,int height)
        {
            lock(_VideoLocker)
            {
                _Rect = new Int32Rect(0, 0, width, height);
                _VideoImage = new WriteableBitmap(width, height, 96.0, 96.0, System.Windows.Media.PixelFormats.Bgr32, null);
                _VideoBuff = _VideoImage.BackBuffer;
                _VideoStride = _VideoImage.BackBufferStride;

                VideoCtrl.Source = _VideoImage;
                _width = width;
                _height = height;
            }
        }

        /// <summary>
        /// BGR32 图像数据
        /// </summary>
        /// <param name="data">图像数据地址</param>
        /// <param name="timeStamp">时间戳 (单位:ms)</param>
        private void OnDecoded(int width, int height,int stride, IntPtr data,long timeStamp)
        {
            // A size change needs a new bitmap, created on the dispatcher thread that owns
            // VideoCtrl; Dispatcher.Invoke waits until the new bitmap is built and the frame
            // copied before OnDecoded returns.
            if (_VideoImage == null || _width != width || _height != height)
            {
                Dispatcher.Invoke(new Action(() =>{
                    CreateRenderContext(width, height);
                    MiraAV.MiraMedia_Copy(width, height, data, stride, _VideoBuff, _VideoStride);
                }));
                return;
            }

            lock (_VideoLocker)
            {
                // Holding the lock keeps Present and a resize from running while the buffer is
                // being written.
                MiraAV.MiraMedia_Copy(width, height, data, stride, _VideoBuff, _VideoStride);
            }
        }

        public void Close()
        {
            _player.Close();
        }

        public void Present()
        {
            lock (_VideoLocker)
            {
                // AddDirtyRect must be called between Lock and Unlock; marking the full _Rect
                // makes the whole frame be redrawn.
                _VideoImage.Lock();
                _VideoImage.AddDirtyRect(_Rect);
                _VideoImage.Unlock();
            }
        }

        public void PushPkt(int type, byte[] data,long timeStamp)
        {
            // Packets are passed straight to the player, and decoded frames come back through
            // OnDecoded.
            _player.PushPkt(type,data, timeStamp);
        }
    }
}
