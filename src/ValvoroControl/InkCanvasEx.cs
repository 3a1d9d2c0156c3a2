/*
 * Extends the WPF InkCanvas into a drawing surface that builds its own ink strokes from mouse and
 * stylus input, erases with a rectangle or ellipse hit tester, draws line, rectangle and ellipse
 * shapes, places images and emoji, and lets strokes and elements be moved, scaled or rotated
 * through an attached SelectBox. Input handlers branch on WorkMode. Pencil and marker input goes
 * through handleDown, handleMove and handleUp, which keep one TouchStroke per device id in
 * touchStrokes. Strokes live in the base Strokes collection, while shapes and images sit both in
 * Children and in the private Items list, and the routines that add or remove them update both.
 * Most edits end in OnPainterChanged, which hands strokes and Items to the PainterPage; Undo, Redo
 * and setting Page reload the canvas from the page's current scene. InitContent must be called
 * with a SelectBox before cursor-mode clicks, because the mouse handlers use it without a null
 * check.
 */
using MCT;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace EasyClassServer.ValvoroControl
{
    public class InkCanvasEx : InkCanvas
    {
        public delegate void ModeChangedDelegate(InkCanvasWorkMode mode);

        public delegate void PlayFinishedDelegate();

        public delegate void TouchEraserProcessDelegate(bool bStart);

        /// <summary>
        /// Size of the eraser started by a large touch contact. StartEraser centres the pad on the
        /// contact by halving these values, so for 72 by 96 the pad's top-left sits 36 left and 48
        /// above the point.
        /// </summary>
        private const int BIGERASER_WIDTH = 72;

        private const int BIGERASER_HEIGHT = 96;

        /// <summary>
        /// Size of the eraser used by mouse presses in eraser mode, half the touch eraser in each
        /// dimension.
        /// </summary>
        private const int SMALLERASER_WIDTH = 36;

        private const int SMALLERASER_HEIGHT = 48;

        private const double ShapeMargin = 16.0;

        /// <summary>
        /// Starts in pencil mode. Change it through WorkMode rather than this field, so that
        /// listeners are notified and the selection overlays are hidden.
        /// </summary>
        private InkCanvasWorkMode workMode = InkCanvasWorkMode.WorkMode_Pencil;

        private SelectBox selectBox = null;

        /// <summary>
        /// Rubber-band rectangle shown while dragging in cursor mode. GetHotboxPos reads its canvas
        /// position and size back as the drag selection area.
        /// </summary>
        private Rectangle hotBox = null;

        /// <summary>
        /// Visual marker that follows the eraser tip. It is visible only between StartEraser and
        /// EndEraser.
        /// </summary>
        private EraserPad eraserPad = null;

        /// <summary>
        /// Where the left button went down. HandleSelect compares it with leftMovePoint to tell a
        /// click from a drag, and shape drawing spans the rect between the two.
        /// </summary>
        private Point leftDownPoint;

        /// <summary>
        /// Last move or release position of the left button. The button-up handler updates it
        /// before selection runs.
        /// </summary>
        private Point leftMovePoint;

        /// <summary>
        /// The three callbacks start as empty delegates, so they can be invoked without a null
        /// check unless a caller assigns null.
        /// </summary>
        public ModeChangedDelegate onModeChanged = delegate
        {
        };

        public PlayFinishedDelegate onPlayFinished = delegate
        {
        };

        public TouchEraserProcessDelegate onTouchEraserProcess = delegate
        {
        };

        /// <summary>
        /// Transparent cursor, loaded on the first stylus contact and kept for the life of the
        /// canvas.
        /// </summary>
        private Cursor curNone = null;

        /// <summary>
        /// Non-null only while an erase gesture runs. StartEraser replaces it, and EndEraser
        /// detaches its handler and clears it.
        /// </summary>
        private IncrementalStrokeHitTester eraserHitTester = null;

        /// <summary>
        /// Shapes and images placed on the canvas, in insertion order. The click test in
        /// HandleSelect walks it backwards, so a later item wins over an earlier one under the same
        /// point.
        /// </summary>
        private List<FrameworkElement> Items = new List<FrameworkElement>();

        /// <summary>
        /// Active contacts keyed by stylus device id, with key 0 used for the mouse. Entries are
        /// dropped on up, or by ClearTouchPoints once they go stale.
        /// </summary>
        private Dictionary<int, TouchStroke> touchStrokes = new Dictionary<int, TouchStroke>();

        public PainterPage page = null;

        /// <summary>
        /// Timestamp of the input that made touchStrokes go from empty to one entry. DetectEraser
        /// measures each touch's arrival against it.
        /// </summary>
        private int touchClock = 0;

        /// <summary>
        /// Set when a large touch contact is taken as an eraser. While it is set, new contacts draw
        /// nothing and touch moves drive MoveEraser instead.
        /// </summary>
        private bool eraserDetected = false;

        /// <summary>
        /// Grace period after the last contact lifts. handleUp starts it, a new touch stops it, and
        /// its first tick ends the eraser.
        /// </summary>
        private DispatcherTimer eraserDetectorTimer = null;

        /// <summary>
        /// Records whether the running erase gesture removed or split any stroke, so EndEraser
        /// pushes an undo state only when something changed.
        /// </summary>
        private bool eraseAny = false;

        /// <summary>
        /// One-shot image for the next emoji placement. InsertEmoji consumes it and sets it back to
        /// null.
        /// </summary>
        public BitmapSource emojiImageSource = null;

        /// <summary>
        /// Chooses what InsertShape creates on the next mouse down in shape mode.
        /// </summary>
        private ShapeType curShape = ShapeType.S_None;

        /// <summary>
        /// Shape currently being dragged out. It is null when no drag is in progress, or when the
        /// chosen shape type creates nothing.
        /// </summary>
        private Shape ShapeElement = null;

        private DispatcherTimer playtimer = null;

        public PainterPage Page
        {
            get
            {
                return page;
            }
            set
            {
                page = value;
                // Assigning a page replaces everything on the canvas with the page's current
                // scene.
                LoadScene(page.CurScene);
            }
        }

        public ShapeType CurShape
        {
            get
            {
                return curShape;
            }
            set
            {
                curShape = value;
            }
        }

        public InkCanvasEx()
        {
            // The hot box is added once here. LoadScene clears Children and adds it back along
            // with the eraser pad.
            hotBox = new Rectangle();
            hotBox.Visibility = Visibility.Hidden;
            Panel.SetZIndex(hotBox, 1);
            hotBox.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff4080ff"));
            hotBox.StrokeThickness = 1.0;
            hotBox.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#204080ff"));
            Children.Add(hotBox);
            eraserPad = new EraserPad();
            eraserPad.Visibility = Visibility.Hidden;
            Children.Add(eraserPad);
            // Changes the base attributes in place. handleDown clones them for each stroke, so
            // later changes affect only strokes started afterwards.
            DrawingAttributes defaultDrawingAttributes = base.DefaultDrawingAttributes;
            defaultDrawingAttributes.Width = 3.0;
            defaultDrawingAttributes.Height = 3.0;
            defaultDrawingAttributes.FitToCurve = false;
            defaultDrawingAttributes.Color = (Color)ColorConverter.ConvertFromString("Black");
            // With editing mode None, the base InkCanvas collects no ink of its own. Every stroke
            // comes from handleDown, and removals come from the eraser hit tester or the delete
            // and clear routines.
            base.EditingMode = InkCanvasEditingMode.None;
            // Created stopped with a 200 ms interval; only handleUp starts it.
            eraserDetectorTimer = new DispatcherTimer();
            eraserDetectorTimer.Tick += EraserDetectorTimer_Tick;
            eraserDetectorTimer.Interval = TimeSpan.FromMilliseconds(200.0);
            base.MouseMove += InkCanvasEx_MouseMove;
            base.MouseLeftButtonDown += InkCanvasEx_MouseLeftButtonDown;
            base.MouseLeftButtonUp += InkCanvasEx_MouseLeftButtonUp;
            base.TouchDown += InkCanvasEx_TouchDown;
            base.TouchMove += InkCanvasEx_TouchMove;
            base.TouchUp += InkCanvasEx_TouchUp;
            base.ManipulationStarting += InkCanvasEx_ManipulationStarting;
            base.ManipulationDelta += InkCanvasEx_ManipulationDelta;
            base.ManipulationCompleted += InkCanvasEx_ManipulationCompleted;
        }

        private void InkCanvasEx_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
        }

        private void InkCanvasEx_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Scales about the element's current centre in canvas space, then adds the
            // translation, and assigns a new MatrixTransform. The cast expects the element's
            // RenderTransform to be a MatrixTransform. Example: a 100 by 100 element with an
            // identity matrix has centre (50,50); a scale of 2 there maps (0,0) to (-50,-50), and
            // a translation of (10,0) then moves it to (-40,-50).
            FrameworkElement frameworkElement = e.Source as FrameworkElement;
            Matrix matrix = ((MatrixTransform)frameworkElement.RenderTransform).Matrix;
            ManipulationDelta deltaManipulation = e.DeltaManipulation;
            Point point = new Point(frameworkElement.ActualWidth / 2.0, frameworkElement.ActualHeight / 2.0);
            point = matrix.Transform(point);
            matrix.ScaleAt(deltaManipulation.Scale.X, deltaManipulation.Scale.Y, point.X, point.Y);
            matrix.Translate(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);
            frameworkElement.RenderTransform = new MatrixTransform(matrix);
        }

        private void InkCanvasEx_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Deltas are reported relative to this canvas. Only cursor mode enables translate and
            // scale; every other mode sets the mode to None.
            e.ManipulationContainer = this;
            if (WorkMode == InkCanvasWorkMode.WorkMode_Cursor)
            {
                e.Mode = (ManipulationModes.TranslateX | ManipulationModes.TranslateY | ManipulationModes.Scale);
            }
            else
            {
                e.Mode = ManipulationModes.None;
            }
        }

        public void InitContent(SelectBox sb)
        {
            selectBox = sb;
            // Hooks the select box's move, scale, rotate and bounds callbacks to this canvas, so
            // the box can transform the strokes and items it lists.
            selectBox.onPosChanged += onSelectedPosChanged;
            selectBox.onScale += onScale;
            selectBox.onRotate += onRotate;
            selectBox.getBounds += getBounds;
            selectBox.onTransformEnd += onTransformEnd;
        }

        private void EraserDetectorTimer_Tick(object sender, EventArgs e)
        {
            // Runs once per start: it ends a detected eraser that is still active, then stops the
            // timer.
            if (eraserDetected)
            {
                EndEraser();
                eraserDetected = false;
            }
            eraserDetectorTimer.Stop();
        }

        private Point GetCenterPoint()
        {
            // Takes the last point of every non-empty contact and returns the centre of their
            // bounding box, so several fingers steer one eraser. Example: last points (10,20) and
            // (30,60) give (20,40). With no non-empty contacts the extremes stay at MaxValue and
            // MinValue, which sum to zero, so the result is (0,0).
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (KeyValuePair<int, TouchStroke> touchStroke in touchStrokes)
            {
                TouchStroke value = touchStroke.Value;
                if (!value.IsEmpty())
                {
                    TPoint tPoint = value.points.Last();
                    minX = ValvoroUtil.min(minX, tPoint.X);
                    minY = ValvoroUtil.min(minY, tPoint.Y);
                    maxX = ValvoroUtil.max(maxX, tPoint.X);
                    maxY = ValvoroUtil.max(maxY, tPoint.Y);
                }
            }
            return new Point((minX + maxX) / 2.0, (minY + maxY) / 2.0);
        }

        private void InkCanvasEx_TouchUp(object sender, TouchEventArgs e)
        {
        }

        private void InkCanvasEx_TouchMove(object sender, TouchEventArgs e)
        {
            // Touch moves only steer a detected eraser, centred on all active contacts.
            if (eraserDetected)
            {
                MoveEraser(GetCenterPoint());
            }
        }

        private void InkCanvasEx_TouchDown(object sender, TouchEventArgs e)
        {
            // Outside eraser mode, each touch is checked for eraser size.
            if (WorkMode != InkCanvasWorkMode.WorkMode_Eraser)
            {
                TouchPoint touchPoint = e.GetTouchPoint(this);
                // A pending end-of-eraser timer is stopped first. A contact that lands within the
                // grace period therefore keeps the current eraser alive instead of letting it end.
                eraserDetectorTimer.Stop();
                if (DetectEraser(touchPoint, e))
                {
                    // DetectEraser has already set eraserDetected, so further contacts do not
                    // start a second eraser.
                    StartEraser(touchPoint.Position, BIGERASER_WIDTH, BIGERASER_HEIGHT);
                }
            }
        }

        public InkCanvasWorkMode WorkMode
        {
            get
            {
                return workMode;
            }
            set
            {
                // Setting the same mode again does nothing. A real change notifies onModeChanged,
                // hides the hot box and hides the selection.
                if (workMode != value)
                {
                    workMode = value;
                    if (onModeChanged != null)
                    {
                        onModeChanged(workMode);
                    }
                    hotBox.Visibility = Visibility.Hidden;
                    if (selectBox != null)
                    {
                        selectBox.Show(false);
                    }
                }
            }
        }

        private bool IsInternalObject(UIElement o)
        {
            if (o != hotBox && o != eraserPad)
            {
                return false;
            }
            return true;
        }

        private void handleDown(StylusEventArgs se, MouseEventArgs me)
        {
            // Each stroke gets its own copy of the defaults, so the marker settings below do not
            // leak into the shared attributes.
            DrawingAttributes drawingAttributes = base.DefaultDrawingAttributes.Clone();
            drawingAttributes.FitToCurve = false;
            // The new stroke is built over the TouchStroke's stylusPoints collection and added to
            // Strokes at once. Points that handleMove later appends therefore appear in that same
            // visible stroke.
            TouchStroke touchStroke = new TouchStroke();
            int key;
            int stamp;
            if (se == null)
            {
                // The mouse always uses key 0, so a new mouse press replaces its earlier entry.
                key = 0;
                stamp = me.Timestamp;
                touchStroke.AddPoint(me.GetPosition(this), stamp);
                // While an eraser is active, the contact is still tracked but no stroke is
                // created.
                if (!eraserDetected)
                {
                    if (WorkMode == InkCanvasWorkMode.WorkMode_Pencil)
                    {
                        touchStroke.stroke = new PenStroke(touchStroke.stylusPoints, drawingAttributes);
                    }
                    else if (WorkMode == InkCanvasWorkMode.WorkMode_Marker)
                    {
                        // Marker strokes use a fixed 8 by 24 highlighter tip whatever the pen
                        // width; only the colour comes from the defaults.
                        drawingAttributes.Width = 8.0;
                        drawingAttributes.Height = 24.0;
                        drawingAttributes.FitToCurve = false;
                        drawingAttributes.IsHighlighter = true;
                        touchStroke.stroke = new System.Windows.Ink.Stroke(touchStroke.stylusPoints, drawingAttributes);
                    }
                    base.Strokes.Add(touchStroke.stroke);
                    // The undo state is pushed at pen down, with the new stroke already in
                    // Strokes.
                    OnPainterChanged();
                }
            }
            else
            {
                key = se.StylusDevice.Id;
                stamp = se.Timestamp;
                // For stylus input, the eraser flag is passed to AddPoint together with the
                // points.
                touchStroke.AddPoint(se.GetStylusPoints(this, touchStroke.stylusPoints.Description), stamp, eraserDetected);
                if (!eraserDetected)
                {
                    if (WorkMode == InkCanvasWorkMode.WorkMode_Pencil)
                    {
                        touchStroke.stroke = new PenStroke(touchStroke.stylusPoints, drawingAttributes);
                    }
                    else if (WorkMode == InkCanvasWorkMode.WorkMode_Marker)
                    {
                        drawingAttributes.Width = 8.0;
                        drawingAttributes.Height = 24.0;
                        drawingAttributes.FitToCurve = false;
                        drawingAttributes.IsHighlighter = true;
                        touchStroke.stroke = new System.Windows.Ink.Stroke(touchStroke.stylusPoints, drawingAttributes);
                    }
                    base.Strokes.Add(touchStroke.stroke);
                    OnPainterChanged();
                }
            }
            // A new down on an existing key overwrites that key's entry.
            touchStrokes[key] = touchStroke;
            // touchClock marks only the first contact of a group, so DetectEraser measures every
            // following touch from that moment.
            if (touchStrokes.Count == 1)
            {
                touchClock = stamp;
            }
        }

        private void handleMove(StylusEventArgs se, MouseEventArgs me)
        {
            // Appends the current position to the contact's TouchStroke; moves for keys that have
            // no entry are ignored. Mouse points are skipped while an eraser is active, whereas
            // stylus points are passed on with the eraser flag.
            int key;
            int stamp;
            if (se == null)
            {
                key = 0;
                stamp = me.Timestamp;
                if (touchStrokes.ContainsKey(key) && !eraserDetected)
                {
                    touchStrokes[key].AddPoint(me.GetPosition(this), stamp);
                }
            }
            else
            {
                key = se.StylusDevice.Id;
                stamp = se.Timestamp;
                if (touchStrokes.ContainsKey(key))
                {
                    TouchStroke touchStroke = touchStrokes[key];
                    touchStroke.AddPoint(se.GetStylusPoints(this, touchStroke.stylusPoints.Description), stamp, eraserDetected);
                }
            }
        }

        private void handleUp(StylusEventArgs se, MouseEventArgs me)
        {
            // Adds the final point, then drops the contact and any other contact idle for more
            // than 2000 ms. If an eraser is active and no contacts remain, it starts the 200 ms
            // timer that ends the eraser.
            int key;
            int stamp;
            if (se == null)
            {
                key = 0;
                stamp = me.Timestamp;
                if (touchStrokes.ContainsKey(key))
                {
                    touchStrokes[key].AddPoint(me.GetPosition(this), stamp);
                }
            }
            else
            {
                key = se.StylusDevice.Id;
                stamp = se.Timestamp;
                if (touchStrokes.ContainsKey(key))
                {
                    TouchStroke touchStroke = touchStrokes[key];
                    touchStroke.AddPoint(se.GetStylusPoints(this, touchStroke.stylusPoints.Description), stamp, eraserDetected);
                }
            }
            if (touchStrokes.ContainsKey(key))
            {
                touchStrokes.Remove(key);
            }
            // Stale entries are swept using the up event's timestamp, so entries left without
            // their own up event are removed eventually.
            ClearTouchPoints(stamp);
            if (eraserDetected && 0 == touchStrokes.Count)
            {
                eraserDetectorTimer.Start();
            }
        }

        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            // Captures the stylus, so moves and the up keep arriving here after the pen leaves the
            // canvas bounds.
            e.StylusDevice.Capture(this);
            // The transparent cursor is loaded and forced only once, on the first stylus contact.
            // From then on the cursor stays hidden over the canvas, for the mouse as well.
            if (curNone == null)
            {
                curNone = new Cursor(Application.GetResourceStream(new Uri("/Images/transparent.cur", UriKind.Relative)).Stream);
                base.Cursor = curNone;
                base.ForceCursor = true;
            }
            // Drawing is started only in pencil and marker modes, while the base handler runs in
            // every mode.
            if (WorkMode == InkCanvasWorkMode.WorkMode_Pencil || WorkMode == InkCanvasWorkMode.WorkMode_Marker)
            {
                handleDown(e, null);
            }
            base.OnStylusDown(e);
        }

        protected override void OnStylusMove(StylusEventArgs e)
        {
            if (WorkMode == InkCanvasWorkMode.WorkMode_Pencil || WorkMode == InkCanvasWorkMode.WorkMode_Marker)
            {
                handleMove(e, null);
            }
            base.OnStylusMove(e);
        }

        protected override void OnStylusUp(StylusEventArgs e)
        {
            // Up is also handled in eraser mode so that contact entries are removed. Capture is
            // released in all modes.
            if (WorkMode == InkCanvasWorkMode.WorkMode_Pencil || WorkMode == InkCanvasWorkMode.WorkMode_Marker || WorkMode == InkCanvasWorkMode.WorkMode_Eraser)
            {
                handleUp(e, null);
            }
            e.StylusDevice.Capture(null);
            base.OnStylusUp(e);
        }

        private bool DetectEraser(TouchPoint tp, TouchEventArgs e)
        {
            // A touch counts as an eraser only when no eraser is active, it arrives within 300 ms
            // of touchClock, and its contact is wider than 64 and taller than 50. Example: a 70 by
            // 55 contact 120 ms after the first contact qualifies; a 70 by 40 contact does not. A
            // match also sets eraserDetected.
            if (!eraserDetected && e.Timestamp - touchClock < 300 && tp.Size.Width > 64.0 && tp.Size.Height > 50.0)
            {
                eraserDetected = true;
                return true;
            }
            return false;
        }

        public void StartEraser(Point pt, int ew, int eh, bool rectShape = true)
        {
            // eraseAny is reset so that EndEraser can tell whether this gesture changed anything.
            eraseAny = false;
            // The hit tester uses a rectangle or ellipse tip of the given size and is seeded with
            // the start point, so strokes under the first contact are hit immediately.
            eraserHitTester = rectShape ? base.Strokes.GetIncrementalStrokeHitTester(new RectangleStylusShape(ew, eh)) : base.Strokes.GetIncrementalStrokeHitTester(new EllipseStylusShape(ew, eh));
            eraserHitTester.StrokeHit += EraserHitTester_StrokeHit;
            eraserHitTester.AddPoints(new StylusPointCollection(new Point[1]
            {
                pt
            }));
            eraserPad.Width = ew;
            eraserPad.Height = eh;
            eraserPad.Visibility = Visibility.Visible;
            // Centres the pad on the point. Example: the big eraser at (100,100) puts the pad's
            // top-left at (64,52).
            SetLeft(eraserPad, pt.X - ew / 2);
            SetTop(eraserPad, pt.Y - eh / 2);
            Panel.SetZIndex(eraserPad, 1);
            onTouchEraserProcess(true);
        }

        public void MoveEraser(Point pt)
        {
            // Does nothing unless a gesture is running. Each added point makes the hit tester
            // raise StrokeHit for the strokes the tip crosses along the path.
            if (eraserHitTester != null && eraserHitTester.IsValid)
            {
                eraserHitTester.AddPoints(new StylusPointCollection(new Point[1]
                {
                    pt
                }));
                SetLeft(eraserPad, pt.X - eraserPad.Width / 2.0);
                SetTop(eraserPad, pt.Y - eraserPad.Height / 2.0);
            }
        }

        public void EndEraser()
        {
            // Unhooks and ends the hit tester before dropping it, so no further StrokeHit events
            // arrive.
            if (eraserHitTester != null && eraserHitTester.IsValid)
            {
                eraserHitTester.StrokeHit -= EraserHitTester_StrokeHit;
                eraserHitTester.EndHitTesting();
                eraserHitTester = null;
            }
            // One undo state covers the whole gesture, however many strokes it touched.
            if (eraseAny)
            {
                OnPainterChanged();
            }
            eraserPad.Visibility = Visibility.Hidden;
            // This runs even when no gesture is active, so onTouchEraserProcess(false) can be
            // raised without a matching true.
            onTouchEraserProcess(false);
        }

        private void ClearTouchPoints(int timestamp)
        {
            // Removes each contact whose LastActive is more than 2000 before the given timestamp.
            // Enumeration restarts after every removal because changing a Dictionary while
            // enumerating it throws; the loop ends after a full pass with no removal.
            bool done;
            do
            {
                done = true;
                foreach (KeyValuePair<int, TouchStroke> touchStroke in touchStrokes)
                {
                    if (timestamp - touchStroke.Value.LastActive > 2000.0)
                    {
                        touchStrokes.Remove(touchStroke.Key);
                        done = false;
                        break;
                    }
                }
            }
            while (!done);
        }

        private Rect GetItemBoundingRect(object o)
        {
            // Computes an item's axis-aligned bounds in canvas coordinates. The ActualWidth by
            // ActualHeight box, centred within the Width by Height layout size, is put through the
            // RenderTransform and shifted by the canvas Left and Top. Example: a 100 by 100 image
            // at Left 10, Top 20 with a scale of 2 about its origin gives (10,20,200,200). Input
            // that is not a FrameworkElement, or a Rect constructor that throws, yields the zero
            // rect.
            if (!typeof(FrameworkElement).IsInstanceOfType(o))
            {
                return default(Rect);
            }
            FrameworkElement frameworkElement = o as FrameworkElement;
            double left = GetLeft(frameworkElement);
            double top = GetTop(frameworkElement);
            Point point = new Point((frameworkElement.Width - frameworkElement.ActualWidth) / 2.0, (frameworkElement.Height - frameworkElement.ActualHeight) / 2.0);
            Point point2 = new Point((frameworkElement.Width + frameworkElement.ActualWidth) / 2.0, (frameworkElement.Height - frameworkElement.ActualHeight) / 2.0);
            Point point3 = new Point((frameworkElement.Width - frameworkElement.ActualWidth) / 2.0, (frameworkElement.Height + frameworkElement.ActualHeight) / 2.0);
            Point point4 = new Point((frameworkElement.Width + frameworkElement.ActualWidth) / 2.0, (frameworkElement.Height + frameworkElement.ActualHeight) / 2.0);
            Point[] corners = new Point[4]
            {
                point,
                point2,
                point3,
                point4
            };
            Matrix transform = frameworkElement.RenderTransform.Value;
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            for (int i = 0; i < 4; i++)
            {
                corners[i] = Point.Multiply(corners[i], transform) + new Vector(left, top);
                minX = ValvoroUtil.min(minX, corners[i].X);
                minY = ValvoroUtil.min(minY, corners[i].Y);
                maxX = ValvoroUtil.max(maxX, corners[i].X);
                maxY = ValvoroUtil.max(maxY, corners[i].Y);
            }
            try
            {
                return new Rect(minX, minY, maxX - minX, maxY - minY);
            }
            catch
            {
                return default(Rect);
            }
        }

        private Point GetItemPos(object o)
        {
            // Returns the canvas Left and Top, the origin that the item's render transform is
            // measured from.
            FrameworkElement frameworkElement = o as FrameworkElement;
            return new Point(GetLeft(frameworkElement), GetTop(frameworkElement));
        }

        private void MultiplyItemMatrix(object o, Matrix m)
        {
            FrameworkElement frameworkElement = o as FrameworkElement;
            // Appends m after the existing render transform, so m acts in the item's local space
            // after the transform it already has. A new MatrixTransform is assigned rather than
            // the current one being modified.
            Matrix product = Matrix.Multiply(frameworkElement.RenderTransform.Value, m);
            frameworkElement.RenderTransform = new MatrixTransform(product);
        }

        private void HandleSelect()
        {
            // Runs when the left button comes up in cursor mode. It picks the selection, shows or
            // hides the select box, and always hides the hot box.
            bool found = false;
            Rect rect = default(Rect);
            ArrayList arrayList = new ArrayList();
            // A movement under 6 counts as a click. The first stroke under the point wins, and
            // only when no stroke is hit are items tested, from the last added back to the first,
            // stopping at the first hit.
            if (ValvoroUtil.distance(leftDownPoint, leftMovePoint) < 6.0)
            {
                foreach (System.Windows.Ink.Stroke stroke in base.Strokes)
                {
                    if (stroke.HitTest(leftDownPoint))
                    {
                        Rect bounds = stroke.GetBounds();
                        rect = new Rect(bounds.TopLeft, bounds.Size);
                        arrayList.Add(stroke);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    for (int i = Items.Count - 1; i >= 0; i--)
                    {
                        FrameworkElement frameworkElement = Items[i];
                        Rect itemBoundingRect = GetItemBoundingRect(frameworkElement);
                        // Polygons and ellipses use their own hit test; any other item matches
                        // when its bounding rect contains the point.
                        if (typeof(MyPolygon).IsInstanceOfType(frameworkElement))
                        {
                            if (!(frameworkElement as MyPolygon).HitTest(leftDownPoint))
                            {
                                continue;
                            }
                            rect = itemBoundingRect;
                            arrayList.Add(frameworkElement);
                            found = true;
                        }
                        else if (typeof(MyEllipse).IsInstanceOfType(frameworkElement))
                        {
                            if (!(frameworkElement as MyEllipse).HitTest(leftDownPoint))
                            {
                                continue;
                            }
                            rect = itemBoundingRect;
                            arrayList.Add(frameworkElement);
                            found = true;
                        }
                        else if (itemBoundingRect.Contains(leftDownPoint))
                        {
                            rect = itemBoundingRect;
                            arrayList.Add(frameworkElement);
                            found = true;
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // A drag selects every stroke with at least 1 percent of its length inside the hot
                // box and every item touching it. The selection rect is the union of their bounds.
                Rect hotboxPos = GetHotboxPos();
                foreach (System.Windows.Ink.Stroke stroke in base.Strokes)
                {
                    if (stroke.HitTest(hotboxPos, 1))
                    {
                        Rect bounds = stroke.GetBounds();
                        rect = ValvoroUtil.UnionRect(rect, bounds);
                        arrayList.Add(stroke);
                        found = true;
                    }
                }
                foreach (FrameworkElement item in Items)
                {
                    Rect itemBoundingRect = GetItemBoundingRect(item);
                    // Items whose bounds have zero, NaN or infinite width are skipped in the drag
                    // test.
                    if (itemBoundingRect.Width != 0.0 && !double.IsNaN(itemBoundingRect.Width) && !double.IsInfinity(itemBoundingRect.Width))
                    {
                        if (typeof(MyPolygon).IsInstanceOfType(item))
                        {
                            if ((item as MyPolygon).HitTest(hotboxPos))
                            {
                                rect = ValvoroUtil.UnionRect(rect, itemBoundingRect);
                                arrayList.Add(item);
                                found = true;
                            }
                        }
                        else if (typeof(MyEllipse).IsInstanceOfType(item))
                        {
                            if ((item as MyEllipse).HitTest(hotboxPos))
                            {
                                rect = ValvoroUtil.UnionRect(rect, itemBoundingRect);
                                arrayList.Add(item);
                                found = true;
                            }
                        }
                        else if (itemBoundingRect.IntersectsWith(hotboxPos))
                        {
                            rect = ValvoroUtil.UnionRect(rect, itemBoundingRect);
                            arrayList.Add(item);
                            found = true;
                        }
                    }
                }
            }
            if (found)
            {
                selectBox.Show(rect, arrayList);
            }
            else
            {
                selectBox.Show(false);
            }
            hotBox.Visibility = Visibility.Hidden;
        }

        private void InkCanvasEx_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.MouseDevice.Capture(null);
            // The release point is stored before HandleSelect runs, so click versus drag depends
            // on where the button came up.
            leftMovePoint = e.GetPosition(this);
            switch (workMode)
            {
                case InkCanvasWorkMode.WorkMode_Cursor:
                    HandleSelect();
                    break;
                case InkCanvasWorkMode.WorkMode_Pencil:
                case InkCanvasWorkMode.WorkMode_Marker:
                    // Mouse events promoted from a stylus carry a StylusDevice. They are skipped
                    // because the stylus overrides have already handled that input.
                    if (e.StylusDevice == null)
                    {
                        handleUp(null, e);
                    }
                    break;
                case InkCanvasWorkMode.WorkMode_Eraser:
                    EndEraser();
                    break;
                case InkCanvasWorkMode.WorkMode_Shape:
                    if (ShapeElement != null)
                    {
                        bool kept = true;
                        // A shape smaller than 48 in both width and height is discarded, while 40
                        // by 100 is kept because one side reaches 48. Discarded shapes push no
                        // undo state.
                        if (ShapeElement.Width < 48.0 && ShapeElement.Height < 48.0)
                        {
                            Items.Remove(ShapeElement);
                            Children.Remove(ShapeElement);
                            kept = false;
                        }
                        if (typeof(MyEllipse).IsInstanceOfType(ShapeElement))
                        {
                            (ShapeElement as MyEllipse).IsDone = true;
                        }
                        else if (typeof(MyPolygon).IsInstanceOfType(ShapeElement))
                        {
                            (ShapeElement as MyPolygon).IsDone = true;
                        }
                        // ShapeElement is cleared, so the next shape needs a new mouse down.
                        ShapeElement = null;
                        if (kept)
                        {
                            OnPainterChanged();
                        }
                    }
                    break;
            }
        }

        private void InkCanvasEx_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.MouseDevice.Capture(this);
            Point position = e.GetPosition(this);
            leftDownPoint = position;
            leftMovePoint = position;
            switch (workMode)
            {
                case InkCanvasWorkMode.WorkMode_Cursor:
                    // The hot box starts at 1 by 1 and gets its position on the first drag move. A
                    // plain click never reads it, because the click path tests the point itself.
                    hotBox.Width = 1.0;
                    hotBox.Height = 1.0;
                    hotBox.Visibility = Visibility.Visible;
                    selectBox.Show(false);
                    break;
                case InkCanvasWorkMode.WorkMode_Pencil:
                case InkCanvasWorkMode.WorkMode_Marker:
                    if (e.StylusDevice == null)
                    {
                        handleDown(null, e);
                    }
                    break;
                case InkCanvasWorkMode.WorkMode_Eraser:
                    // Mouse erasing uses the small rectangle eraser, whereas touch erasing starts
                    // from DetectEraser with the big one.
                    StartEraser(position, SMALLERASER_WIDTH, SMALLERASER_HEIGHT);
                    break;
                case InkCanvasWorkMode.WorkMode_Shape:
                    InsertShape(position);
                    break;
                case InkCanvasWorkMode.WorkMode_Emoji:
                    InsertEmoji(position);
                    break;
            }
        }

        private void EraserHitTester_StrokeHit(object sender, StrokeHitEventArgs e)
        {
            // When the tip cuts through part of a stroke, the remaining pieces replace it in
            // place; when nothing is left, the stroke is removed.
            StrokeCollection pointEraseResults = e.GetPointEraseResults();
            StrokeCollection strokeCollection = new StrokeCollection();
            strokeCollection.Add(e.HitStroke);
            if (pointEraseResults.Count > 0)
            {
                base.Strokes.Replace(strokeCollection, pointEraseResults);
            }
            else
            {
                base.Strokes.Remove(strokeCollection);
            }
            eraseAny = true;
        }

        private void InkCanvasEx_MouseMove(object sender, MouseEventArgs e)
        {
            // Only drags with the left button held do anything; plain hovering is ignored.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point position = e.GetPosition(this);
            leftMovePoint = position;
            switch (workMode)
            {
                case InkCanvasWorkMode.WorkMode_Cursor:
                    SetHotboxPos(leftDownPoint, leftMovePoint);
                    break;
                case InkCanvasWorkMode.WorkMode_Pencil:
                case InkCanvasWorkMode.WorkMode_Marker:
                    if (e.StylusDevice == null)
                    {
                        handleMove(null, e);
                    }
                    break;
                case InkCanvasWorkMode.WorkMode_Eraser:
                    MoveEraser(position);
                    break;
                case InkCanvasWorkMode.WorkMode_Shape:
                    if (ShapeElement != null)
                    {
                        // Rect normalises the two corners, so dragging up or left also works.
                        // Polygon points are then made relative to the rect's top-left.
                        Rect rect = new Rect(leftDownPoint, leftMovePoint);
                        Vector vector = new Vector(-rect.Left, -rect.Top);
                        if (typeof(MyPolygon).IsInstanceOfType(ShapeElement))
                        {
                            PointCollection pointCollection = new PointCollection();
                            switch (curShape)
                            {
                                case ShapeType.S_Line:
                                    {
                                        // A line keeps the two drag points themselves inside a
                                        // rect grown by 8 on each side. Example: down (100,100)
                                        // and move (50,130) give rect (50,100,50,30), inflated to
                                        // (42,92,66,46). The points become (58,8) and (8,38), and
                                        // the element is placed at (42,92) with size 66 by 46.
                                        rect.Inflate(8.0, 8.0);
                                        vector = new Vector(-rect.Left, -rect.Top);
                                        pointCollection.Add(leftDownPoint + vector);
                                        pointCollection.Add(leftMovePoint + vector);
                                        break;
                                    }
                                // A rectangle is the four-corner outline of the rect in local
                                // coordinates.
                                case ShapeType.S_Rectangle:
                                    pointCollection.Add(new Point(0.0, 0.0));
                                    pointCollection.Add(new Point(0.0, rect.Height));
                                    pointCollection.Add(new Point(rect.Width, rect.Height));
                                    pointCollection.Add(new Point(rect.Width, 0.0));
                                    break;
                            }
                            (ShapeElement as MyPolygon).Points = pointCollection;
                        }
                        // Ellipses take only this position and size.
                        SetLeft(ShapeElement, rect.Left);
                        SetTop(ShapeElement, rect.Top);
                        ShapeElement.Width = rect.Width;
                        ShapeElement.Height = rect.Height;
                    }
                    break;
            }
        }

        private void SetHotboxPos(Point pt1, Point pt2)
        {
            // Lays the hot box over the normalised rect between the two points, whichever way the
            // drag went.
            Rect rect = new Rect(pt1, pt2);
            hotBox.Width = rect.Width;
            hotBox.Height = rect.Height;
            SetLeft(hotBox, rect.Left);
            SetTop(hotBox, rect.Top);
        }

        private Rect GetHotboxPos()
        {
            double left = GetLeft(hotBox);
            double top = GetTop(hotBox);
            return new Rect(left, top, hotBox.Width, hotBox.Height);
        }

        private void onSelectedPosChanged(ArrayList a, double dx, double dy)
        {
            // A pure translation is the same in canvas space and item space, so one matrix serves
            // both strokes and items. Strokes are transformed in place with their stylus tips
            // included.
            Matrix m = default(Matrix);
            m.Translate(dx, dy);
            foreach (object item in a)
            {
                if (base.Strokes.Contains(item))
                {
                    (item as System.Windows.Ink.Stroke).Transform(m, true);
                }
                else if (Items.Contains(item))
                {
                    MultiplyItemMatrix(item, m);
                }
            }
        }

        private void onScale(ArrayList a, Point pt, double sx, double sy)
        {
            // Strokes are scaled about pt in canvas space. Items hold their transform relative to
            // their Left and Top, so the pivot is shifted into that space first. Example: pivot
            // (200,200) with an item at (50,80) scales about (150,120).
            Matrix m = default(Matrix);
            m.ScaleAt(sx, sy, pt.X, pt.Y);
            foreach (object item in a)
            {
                if (base.Strokes.Contains(item))
                {
                    (item as System.Windows.Ink.Stroke).Transform(m, true);
                }
                else if (Items.Contains(item))
                {
                    Matrix scale = default(Matrix);
                    Point itemPos = GetItemPos(item);
                    scale.ScaleAt(sx, sy, pt.X - itemPos.X, pt.Y - itemPos.Y);
                    MultiplyItemMatrix(item, scale);
                }
            }
        }

        private void onRotate(ArrayList a, Point pt, double ang)
        {
            // Uses the same pivot shift as onScale, with ang in degrees as Matrix.RotateAt takes
            // it.
            Matrix m = default(Matrix);
            m.RotateAt(ang, pt.X, pt.Y);
            foreach (object item in a)
            {
                if (base.Strokes.Contains(item))
                {
                    (item as System.Windows.Ink.Stroke).Transform(m, true);
                }
                else if (Items.Contains(item))
                {
                    Matrix rotation = default(Matrix);
                    Point itemPos = GetItemPos(item);
                    rotation.RotateAt(ang, pt.X - itemPos.X, pt.Y - itemPos.Y);
                    MultiplyItemMatrix(item, rotation);
                }
            }
        }

        private void onTransformEnd()
        {
        }

        private Rect getBounds(ArrayList a)
        {
            // Union of the bounds of every listed stroke or item still on the canvas. Entries no
            // longer present, and empty rects, are skipped.
            Rect rect = default(Rect);
            foreach (object item in a)
            {
                Rect itemRect = default(Rect);
                if (base.Strokes.Contains(item))
                {
                    itemRect = (item as System.Windows.Ink.Stroke).GetBounds();
                }
                else if (Items.Contains(item))
                {
                    itemRect = GetItemBoundingRect(item);
                }
                if (!itemRect.IsEmpty)
                {
                    rect = ValvoroUtil.UnionRect(rect, itemRect);
                }
            }
            return rect;
        }

        public void onDeleteSelectedItems()
        {
            // Removes every selected stroke and item from the canvas. The outer loop repeats until
            // a pass finds none still present; then the selection is cleared and hidden, and one
            // undo state is pushed.
            ArrayList selectedItems = selectBox.selectedItems;
            bool done;
            do
            {
                done = true;
                foreach (object item in selectedItems)
                {
                    if (base.Strokes.Contains(item))
                    {
                        base.Strokes.Remove(item as System.Windows.Ink.Stroke);
                        done = false;
                    }
                    else if (Items.Contains(item))
                    {
                        Items.Remove(item as FrameworkElement);
                        Children.Remove(item as FrameworkElement);
                        done = false;
                    }
                }
            }
            while (!done);
            selectBox.selectedItems.Clear();
            selectBox.Show(false);
            OnPainterChanged();
        }

        public void onSetSelectedItemsTopmost()
        {
            // Moves the selected strokes to the end of Strokes, which draws them above the others.
            // Items are not reordered. The scan restarts after each removal because the collection
            // cannot change during foreach, and the strokes are re-added together in their
            // original relative order.
            System.Windows.Ink.StrokeCollection strokeCollection = new System.Windows.Ink.StrokeCollection();
            bool done;
            do
            {
                done = true;
                foreach (System.Windows.Ink.Stroke stroke in base.Strokes)
                {
                    if (selectBox.selectedItems.Contains(stroke))
                    {
                        strokeCollection.Add(stroke);
                        base.Strokes.Remove(stroke);
                        done = false;
                        break;
                    }
                }
            }
            while (!done);
            base.Strokes.Add(strokeCollection);
        }

        public void StrokesAppendMatrix(ArrayList a, Matrix m)
        {
            // Affects strokes only; items in the same list are left for ItemsAppendMatrix.
            foreach (object item in a)
            {
                if (base.Strokes.Contains(item))
                {
                    (item as System.Windows.Ink.Stroke).Transform(m, true);
                }
            }
        }

        /// <summary>
        /// Each item is scaled about the pivot shifted into its own space, as in onScale, and then
        /// moved by the delta. Only Items entries are changed; strokes go through
        /// StrokesAppendMatrix.
        /// </summary>
        public void ItemsAppendMatrix(ArrayList a, Point pt, double scalarX, double scalarY, double deltaX, double deltaY)
        {
            foreach (object item in a)
            {
                if (Items.Contains(item))
                {
                    Matrix m = default(Matrix);
                    Point itemPos = GetItemPos(item);
                    m.ScaleAt(scalarX, scalarY, pt.X - itemPos.X, pt.Y - itemPos.Y);
                    // The translation is applied after the scale, in the item's local space.
                    // Example: a scale of 2 about local (0,0) followed by a move of (10,5) maps
                    // local (3,4) to (16,13).
                    m.Translate(deltaX, deltaY);
                    MultiplyItemMatrix(item, m);
                }
            }
        }

        public ArrayList cloneItems(ArrayList a)
        {
            // Duplicates the listed strokes and plain Image items at the same positions, adds them
            // to the canvas and returns the copies. Other item types, such as shapes, are not
            // copied, and entries no longer on the canvas are skipped.
            ArrayList arrayList = new ArrayList();
            foreach (object item in a)
            {
                if (base.Strokes.Contains(item))
                {
                    System.Windows.Ink.Stroke stroke = (item as System.Windows.Ink.Stroke).Clone();
                    arrayList.Add(stroke);
                    base.Strokes.Add(stroke);
                }
                else
                {
                    if (!Items.Contains(item))
                    {
                        continue;
                    }
                    // Exact type match, so subclasses of Image are not copied.
                    if (item.GetType() == typeof(System.Windows.Controls.Image))
                    {
                        System.Windows.Controls.Image image = item as System.Windows.Controls.Image;
                        System.Windows.Controls.Image copy = new System.Windows.Controls.Image();
                        copy.Source = image.Source.Clone();
                        copy.Width = image.Width;
                        copy.Height = image.Height;
                        SetLeft(copy, GetLeft(image));
                        SetTop(copy, GetTop(image));
                        copy.RenderTransform = image.RenderTransform.Clone();
                        Items.Add(copy);
                        Children.Add(copy);
                        arrayList.Add(copy);
                    }
                }
            }
            // An undo state is pushed even when nothing was copied.
            OnPainterChanged();
            return arrayList;
        }

        public void InsertImage(string filePath)
        {
            // Places the loaded image at natural or fitted size, never stretched over the whole
            // canvas.
            ValvoroUtil.LoadImage(filePath);
            InsertImage(ValvoroUtil.LoadImage(filePath), false);
        }

        public void InsertImage(ImageSource source, bool full)
        {
            // Places an image in one of three ways. With full set, it covers the whole canvas.
            // When the source is at least as wide or as tall as the canvas, ValvoroUtil.putCenter
            // fits it into a band. Otherwise it is centred at natural size. Example: a 400 by 300
            // source on a 1000 by 700 canvas goes to (300,200) at 400 by 300.
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            Children.Add(image);
            image.Source = source;
            image.Stretch = Stretch.Fill;
            Rect rect;
            if (full)
            {
                rect = new Rect(0.0, 0.0, base.ActualWidth, base.ActualHeight);
            }
            else if (source.Width >= base.ActualWidth || source.Height >= base.ActualHeight)
            {
                // The band runs from 10 below the top to 80 above the bottom; for a 700-high
                // canvas that is (0,10) with a height of 610.
                double bottom = base.ActualHeight - 80.0;
                Rect rc = new Rect(0.0, 10.0, base.ActualWidth, bottom - 10.0);
                rect = ValvoroUtil.putCenter(image.Source.Width, image.Source.Height, rc);
            }
            else
            {
                rect = new Rect((base.ActualWidth - source.Width) / 2.0, (base.ActualHeight - source.Height) / 2.0, source.Width, source.Height);
            }
            System.Windows.Controls.InkCanvas.SetLeft(image, rect.Left);
            System.Windows.Controls.InkCanvas.SetTop(image, rect.Top);
            image.Width = rect.Width;
            image.Height = rect.Height;
            image.Visibility = Visibility.Visible;
            image.IsManipulationEnabled = false;
            Items.Add(image);
            OnPainterChanged();
        }

        public void RemoveAllImages()
        {
            // Removes every item whose exact type is Image, restarting the scan after each removal
            // because Items cannot change during foreach. Shapes stay where they are.
            bool done;
            do
            {
                done = true;
                foreach (FrameworkElement item in Items)
                {
                    if (typeof(System.Windows.Controls.Image) == item.GetType())
                    {
                        Children.Remove(item);
                        Items.Remove(item);
                        done = false;
                        break;
                    }
                }
            }
            while (!done);
        }

        public void SetImageFull()
        {
            // Stretches only the first Image in Items over the canvas and moves it to (0,0). Its
            // render transform is left as it is.
            foreach (FrameworkElement item in Items)
            {
                if (typeof(System.Windows.Controls.Image) == item.GetType())
                {
                    item.Width = base.ActualWidth;
                    item.Height = base.ActualHeight;
                    SetLeft(item, 0.0);
                    SetTop(item, 0.0);
                    break;
                }
            }
        }

        public void InsertEmoji(Point pt)
        {
            // Fits the pending emoji into a 128 by 128 box centred on the click; a click at
            // (200,150) gives the box (136,86,128,128). Afterwards emojiImageSource is cleared and
            // the mode returns to pencil, so each chosen emoji is placed once. With no pending
            // source, a click does nothing.
            if (emojiImageSource != null)
            {
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                Children.Add(image);
                image.Source = emojiImageSource;
                image.Stretch = Stretch.Fill;
                Rect rect = new Rect(pt.X - 64.0, pt.Y - 64.0, 128.0, 128.0);
                Rect fitted = ValvoroUtil.putCenter(image.Source.Width, image.Source.Height, rect);
                System.Windows.Controls.InkCanvas.SetLeft(image, fitted.Left);
                System.Windows.Controls.InkCanvas.SetTop(image, fitted.Top);
                image.Width = fitted.Width;
                image.Height = fitted.Height;
                image.Visibility = Visibility.Visible;
                image.IsManipulationEnabled = false;
                Items.Add(image);
                OnPainterChanged();
                emojiImageSource = null;
                WorkMode = InkCanvasWorkMode.WorkMode_Pencil;
            }
        }

        public void InsertShape(Point pt)
        {
            // Creates a zero-size shape at the press point and registers it in Items and Children.
            // Mouse moves then size it, and the button-up either finishes or discards it. The
            // current pen colour and width are used, with the width doubled for rectangles.
            // Triangle, and any type not listed, creates nothing.
            switch (curShape)
            {
                case ShapeType.S_Line:
                    {
                        ShapeElement = new MyPolygon
                        {
                            Points = new PointCollection(),
                            Stroke = new SolidColorBrush(base.DefaultDrawingAttributes.Color),
                            StrokeThickness = base.DefaultDrawingAttributes.Width,
                            Width = 0.0,
                            Height = 0.0
                        };
                        System.Windows.Controls.InkCanvas.SetLeft(ShapeElement, pt.X);
                        System.Windows.Controls.InkCanvas.SetTop(ShapeElement, pt.Y);
                        Items.Add(ShapeElement);
                        Children.Add(ShapeElement);
                        break;
                    }
                case ShapeType.S_Rectangle:
                    {
                        ShapeElement = new MyPolygon
                        {
                            Points = new PointCollection(),
                            Stroke = new SolidColorBrush(base.DefaultDrawingAttributes.Color),
                            StrokeThickness = base.DefaultDrawingAttributes.Width * 2.0,
                            Width = 0.0,
                            Height = 0.0
                        };
                        System.Windows.Controls.InkCanvas.SetLeft(ShapeElement, pt.X);
                        System.Windows.Controls.InkCanvas.SetTop(ShapeElement, pt.Y);
                        Items.Add(ShapeElement);
                        Children.Add(ShapeElement);
                        break;
                    }
                case ShapeType.S_Ellipse:
                    {
                        ShapeElement = new MyEllipse
                        {
                            Stroke = new SolidColorBrush(base.DefaultDrawingAttributes.Color),
                            StrokeThickness = base.DefaultDrawingAttributes.Width,
                            Width = 0.0,
                            Height = 0.0
                        };
                        System.Windows.Controls.InkCanvas.SetLeft(ShapeElement, pt.X);
                        System.Windows.Controls.InkCanvas.SetTop(ShapeElement, pt.Y);
                        Items.Add(ShapeElement);
                        Children.Add(ShapeElement);
                        break;
                    }
                case ShapeType.S_Triangle:
                    break;
            }
        }

        public void Clear()
        {
            // Removes all strokes and items and pushes the empty state as an undo step. The hot
            // box and eraser pad stay, because they are not in Items.
            base.Strokes.Clear();
            foreach (UIElement item in Items)
            {
                if (Children.Contains(item))
                {
                    Children.Remove(item);
                }
            }
            Items.Clear();
            OnPainterChanged();
        }

        public void ClearStrokes()
        {
            base.Strokes.Clear();
            OnPainterChanged();
        }

        public void DeepClear()
        {
            // Clears the canvas, which pushes one state, and then clears the page itself.
            Clear();
            if (Page != null)
            {
                Page.Clear();
            }
        }

        public void SetPenStyle(double penWidth, Color penColor)
        {
            // Width and height are set to the same value. Because handleDown clones the defaults,
            // only strokes started afterwards pick up the change; the shapes from InsertShape read
            // these defaults when they are created.
            base.DefaultDrawingAttributes.Color = penColor;
            base.DefaultDrawingAttributes.Width = penWidth;
            base.DefaultDrawingAttributes.Height = penWidth;
        }

        public BitmapFrame Save()
        {
            // Renders the canvas at 96 dpi into a bitmap of its actual size, truncated to whole
            // pixels, so 800.7 becomes 800. A canvas that has no size yet returns null.
            int width = (int)base.ActualWidth;
            int height = (int)base.ActualHeight;
            if (width == 0 || height == 0)
            {
                return null;
            }
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(width, height, 96.0, 96.0, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(this);
            return BitmapFrame.Create(renderTargetBitmap);
        }

        public void Save(string filePath)
        {
            BitmapFrame bitmapFrame = Save();
            if (bitmapFrame == null)
            {
                return;
            }
            ValvoroUtil.SaveImage(bitmapFrame, filePath);
        }

        public void CreateThumbnail()
        {
            // Skipped until the canvas has been laid out; otherwise the page's thumbnail is
            // replaced with a full-size render.
            if (base.ActualWidth != 0.0 && base.ActualHeight != 0.0)
            {
                Page.thumbnail = Save();
            }
        }

        private void LoadScene(PainterScene scene)
        {
            base.Strokes.Clear();
            // Children.Clear also removes the hot box and eraser pad, so both are added back
            // before the scene's content. A null scene leaves an empty canvas.
            Children.Clear();
            Items.Clear();
            Children.Add(eraserPad);
            Children.Add(hotBox);
            if (scene != null)
            {
                // The scene's own stroke and element objects are placed on the canvas, not copies
                // made here.
                foreach (System.Windows.Ink.Stroke item in scene.Strokes)
                {
                    base.Strokes.Add(item);
                }
                foreach (FrameworkElement element in scene.Items)
                {
                    Children.Add(element);
                    Items.Add(element);
                }
            }
        }

        private void OnPainterChanged()
        {
            // Passes the current strokes and items to the page's stack. Without a page, edits are
            // not recorded.
            if (page != null)
            {
                page.PushStack(base.Strokes, Items);
            }
        }

        public void Undo()
        {
            // The page steps back in its history, and the canvas is rebuilt from the resulting
            // scene.
            page.Undo();
            LoadScene(page.CurScene);
        }

        public void Redo()
        {
            // The page steps forward in its history, and the canvas is rebuilt the same way as for
            // Undo.
            page.Redo();
            LoadScene(page.CurScene);
        }

        /// <summary>
        /// Replays recorded ink on a 30 ms timer, with times measured from now; an earlier playback
        /// is stopped first. A recording that cannot be parsed is logged, no playback starts, and
        /// onPlayFinished is raised at once.
        /// </summary>
        public void Play(JObject o)
        {
            // Stopping first means a second call does not leave two timers ticking.
            StopPlay();
            try
            {
                // The current time is stored as the collection's start clock. Each tick measures
                // elapsed time from it, so a late tick catches up instead of drifting.
                InkPlayableCollection inkPlayableCollection = new InkPlayableCollection(this, o, ValvoroUtil.gettime());
                playtimer = new DispatcherTimer();
                playtimer.Interval = TimeSpan.FromMilliseconds(30.0);
                playtimer.Tick += Playtimer_Tick;
                playtimer.Tag = inkPlayableCollection;
                playtimer.Start();
            }
            catch (Exception ex)
            {
                App.log.Error(ex);
                onPlayFinished();
            }
        }

        public void StopPlay()
        {
            // Halts playback without raising onPlayFinished.
            if (playtimer != null)
            {
                playtimer.Stop();
            }
        }

        private void Playtimer_Tick(object sender, EventArgs e)
        {
            InkPlayableCollection inkPlayableCollection = (sender as DispatcherTimer).Tag as InkPlayableCollection;
            // Play gets the elapsed time and the 30 ms step and returns true once playback is
            // complete. The timer then stops, the field is cleared and onPlayFinished fires.
            if (inkPlayableCollection.Play(ValvoroUtil.gettime() - inkPlayableCollection.StartClock, 30.0))
            {
                (sender as DispatcherTimer).Stop();
                playtimer = null;
                onPlayFinished();
            }
        }
    }
}
