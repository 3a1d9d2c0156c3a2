using System.Collections.Generic;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MCT;

namespace EasyClassServer.ValvoroControl
{
    //白板的工作方式
    public enum InkCanvasWorkMode
    {
        WorkMode_Cursor,    //选择
        WorkMode_Pencil,    //画笔
        WorkMode_Marker,    //荧光笔
        WorkMode_Eraser,    //橡皮擦
        WorkMode_Shape,     //图形
        WorkMode_Emoji,     //贴图
    }

    //图形
    public enum ShapeType
    {
        S_None,
        S_Line,
        S_Rectangle,
        S_Ellipse,
        S_Triangle,
    }

    /// <summary>
    /// 带时间戳的点(毫秒), 用于笔迹的记录和回放
    /// </summary>
    public class TPoint
    {
        public double X;
        public double Y;
        /// <summary>
        /// Milliseconds, taken from the int stamp passed to AddPoint.
        /// </summary>
        public double timeStamp;

        public TPoint(Point pt, double t)
        {
            X = pt.X;
            Y = pt.Y;
            timeStamp = t;
        }
    }

    /// <summary>
    /// 画笔写出的笔迹
    /// </summary>
    public class PenStroke : Stroke
    {
        public PenStroke(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes)
            : base(stylusPoints, drawingAttributes)
        {
        }
    }

    /// <summary>
    /// 白板的一页: 每次改动压入一个场景(笔迹和元素列表的浅拷贝), 撤消和重做在这些场景间移动.
    /// </summary>
    public class PainterPage
    {
        /// <summary>
        /// The list always holds at least one scene, so CurScene always has something to return.
        /// </summary>
        private List<PainterScene> _scenes = new List<PainterScene> { new PainterScene() };
        private int _current = 0;

        public BitmapFrame thumbnail = null;

        public PainterScene CurScene
        {
            get { return _scenes[_current]; }
        }

        /// <summary>
        /// 新的场景放在当前场景之后, 之后可重做的场景丢弃
        /// </summary>
        public void PushStack(StrokeCollection strokes, List<FrameworkElement> items)
        {
            // Drops the redo scenes after the current one. With 5 scenes and _current 2, indexes 3
            // and 4 go, and the new scene lands at index 3.
            _scenes.RemoveRange(_current + 1, _scenes.Count - _current - 1);
            PainterScene scene = new PainterScene();
            // The scene shares the same Stroke objects and elements. Only the collections are new.
            scene.Strokes.Add(strokes);
            scene.Items.AddRange(items);
            _scenes.Add(scene);
            _current = _scenes.Count - 1;
        }

        /// <summary>
        /// Undo stops at the first scene and Redo stops at the last, so _current stays a valid
        /// index.
        /// </summary>
        public void Undo()
        {
            if (_current > 0)
                _current--;
        }

        public void Redo()
        {
            if (_current < _scenes.Count - 1)
                _current++;
        }

        /// <summary>
        /// Leaves one empty scene and drops all undo and redo history.
        /// </summary>
        public void Clear()
        {
            _scenes.Clear();
            _scenes.Add(new PainterScene());
            _current = 0;
        }
    }
}

namespace MCT
{
    /// <summary>
    /// 白板某一时刻的内容
    /// </summary>
    public class PainterScene
    {
        public StrokeCollection Strokes = new StrokeCollection();
        public List<FrameworkElement> Items = new List<FrameworkElement>();
    }

    /// <summary>
    /// 一个接触(鼠标或一支笔)正在写的笔迹. stylusPoints就是屏幕上那条笔迹的点集,
    /// 加点即让笔迹变长; points记下每个点和时间.
    /// </summary>
    public class TouchStroke
    {
        public StylusPointCollection stylusPoints = new StylusPointCollection();
        public Stroke stroke = null;
        public List<EasyClassServer.ValvoroControl.TPoint> points = new List<EasyClassServer.ValvoroControl.TPoint>();
        /// <summary>
        /// The stamp of the most recently added point.
        /// </summary>
        public int LastActive = 0;

        public bool IsEmpty()
        {
            return points.Count == 0;
        }

        public void AddPoint(Point pt, int stamp)
        {
            stylusPoints.Add(new StylusPoint(pt.X, pt.Y));
            points.Add(new EasyClassServer.ValvoroControl.TPoint(pt, stamp));
            LastActive = stamp;
        }

        /// <summary>
        /// 擦除时只记下点, 不让笔迹变长
        /// </summary>
        public void AddPoint(StylusPointCollection pts, int stamp, bool erasing)
        {
            // Every point is recorded for playback whether or not the stroke grows.
            foreach (StylusPoint sp in pts)
            {
                points.Add(new EasyClassServer.ValvoroControl.TPoint(sp.ToPoint(), stamp));
            }
            if (!erasing)
            {
                stylusPoints.Add(pts);
            }
            LastActive = stamp;
        }
    }

    /// <summary>
    /// 橡皮擦的样子
    /// </summary>
    public class EraserPad : FrameworkElement
    {
        /// <summary>
        /// Half-transparent light grey, so the content under the eraser stays visible.
        /// </summary>
        private static readonly Brush Fill = new SolidColorBrush(Color.FromArgb(0x80, 0xF0, 0xF0, 0xF0));
        private static readonly Pen Border = new Pen(Brushes.Gray, 1);

        public EraserPad()
        {
            // Not hit-testable, so mouse input passes to what lies underneath.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRoundedRectangle(Fill, Border, new Rect(0, 0, ActualWidth, ActualHeight), 4, 4);
        }
    }
}
