using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// 白板上选中内容的框: 拖动框内移动, 拖动右下角缩放, 拖动上方的圆点旋转.
    /// 改动通过回调交给白板; 框上方显示工具条.
    /// </summary>
    public class SelectBox : Canvas
    {
        public delegate void PosChangedDelegate(ArrayList a, double dx, double dy);
        public delegate void ScaleDelegate(ArrayList a, Point pt, double sx, double sy);
        public delegate void RotateDelegate(ArrayList a, Point pt, double ang);
        public delegate Rect BoundsDelegate(ArrayList a);
        public delegate void TransformEndDelegate();

        /// <summary>
        /// The callbacks default to empty delegates, so they can be invoked without a null check.
        /// getBounds has none and must be set before a clone or a drag.
        /// </summary>
        public PosChangedDelegate onPosChanged = delegate { };
        public ScaleDelegate onScale = delegate { };
        public RotateDelegate onRotate = delegate { };
        public BoundsDelegate getBounds = null;
        public TransformEndDelegate onTransformEnd = delegate { };

        public ArrayList selectedItems = new ArrayList();

        /// <summary>
        /// The frame sits MARGIN outside the selection bounds on each side.
        /// </summary>
        private const double MARGIN = 4;
        private const double HANDLE = 14;

        private enum DragMode { None, Move, Scale, Rotate }

        private InkCanvasEx _inkCanv;
        private SelectToolbar _toolbar;
        private Rectangle _frame = new Rectangle { Stroke = Brushes.DodgerBlue, StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 4, 2 }, Fill = new SolidColorBrush(Color.FromArgb(0x10, 0x40, 0x80, 0xFF)), Cursor = Cursors.SizeAll };
        private Rectangle _scaleHandle = new Rectangle { Width = HANDLE, Height = HANDLE, Fill = Brushes.White, Stroke = Brushes.DodgerBlue, Cursor = Cursors.SizeNWSE };
        private Ellipse _rotateHandle = new Ellipse { Width = HANDLE, Height = HANDLE, Fill = Brushes.White, Stroke = Brushes.DodgerBlue, Cursor = Cursors.Hand };
        private Rect _bounds;
        private DragMode _mode = DragMode.None;
        private Point _last;
        private Point _center;

        public SelectBox(InkCanvasEx inkCanv, SelectToolbar toolbar)
        {
            _inkCanv = inkCanv;
            _toolbar = toolbar;
            Children.Add(_frame);
            Children.Add(_scaleHandle);
            Children.Add(_rotateHandle);

            // The copies are shifted by 20 in both directions, for strokes and items alike, and
            // become the new selection.
            _toolbar.BtnClone.Click += (s, e) =>
            {
                // 复制品错开一点, 并成为新的选中内容
                ArrayList copies = _inkCanv.cloneItems(selectedItems);
                Matrix m = Matrix.Identity;
                m.Translate(20, 20);
                _inkCanv.StrokesAppendMatrix(copies, m);
                _inkCanv.ItemsAppendMatrix(copies, new Point(), 1, 1, 20, 20);
                Show(getBounds(copies), copies);
            };
            _toolbar.BtnDel.Click += (s, e) => _inkCanv.onDeleteSelectedItems();
            _toolbar.BtnTop.Click += (s, e) => _inkCanv.onSetSelectedItemsTopmost();
        }

        public void Show(bool bShow)
        {
            Visibility = bShow ? Visibility.Visible : Visibility.Hidden;
            _toolbar.Visibility = Visibility;
        }

        public void Show(Rect rc, ArrayList items)
        {
            selectedItems = items;
            _bounds = rc;
            Rect box = rc;
            // Bounds 100x50 at (10,10) become a box 108x58 at (6,6).
            box.Inflate(MARGIN, MARGIN);
            SetLeft(this, box.Left);
            SetTop(this, box.Top);
            Width = box.Width;
            Height = box.Height;
            _frame.Width = box.Width;
            _frame.Height = box.Height;
            // The scale handle is centred on the box's bottom-right corner.
            SetLeft(_scaleHandle, box.Width - HANDLE / 2);
            SetTop(_scaleHandle, box.Height - HANDLE / 2);
            SetLeft(_rotateHandle, (box.Width - HANDLE) / 2);
            // The rotate handle is centred horizontally, 28 above the top, which is two handle
            // sizes.
            SetTop(_rotateHandle, -HANDLE * 2);

            // Laid out first so ActualHeight is known before placing the toolbar above the box.
            _toolbar.UpdateLayout();
            SetLeft(_toolbar, box.Left);
            // Leaves room above the box for the rotate handle, clamped so the toolbar never goes
            // above 0. For example, top 30 with toolbar height 32 gives max(0, 30-32-42) = 0.
            SetTop(_toolbar, Math.Max(0, box.Top - _toolbar.ActualHeight - HANDLE * 3));
            Show(true);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.OriginalSource == _scaleHandle)
                _mode = DragMode.Scale;
            else if (e.OriginalSource == _rotateHandle)
                _mode = DragMode.Rotate;
            else
                _mode = DragMode.Move;
            // Positions are in _inkCanv coordinates, so the deltas match the items and do not
            // depend on this box moving.
            _last = e.GetPosition(_inkCanv);
            // The centre is fixed at press time, so the whole rotation drag turns about one point.
            _center = new Point(_bounds.Left + _bounds.Width / 2, _bounds.Top + _bounds.Height / 2);
            // Captured so the drag continues when the pointer leaves the box.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_mode == DragMode.None || e.LeftButton != MouseButtonState.Pressed)
                return;
            Point pt = e.GetPosition(_inkCanv);
            switch (_mode)
            {
                case DragMode.Move:
                    onPosChanged(selectedItems, pt.X - _last.X, pt.Y - _last.Y);
                    break;
                case DragMode.Scale:
                    {
                        // 以左上角为基点, 不缩到比8小
                        Point pivot = _bounds.TopLeft;
                        // The scale is the ratio of the pointer's distances from the pivot. Pivot
                        // (0,0), last (100,50) and now (120,50) give sx 1.2 and sy 1.
                        double w0 = _last.X - pivot.X, h0 = _last.Y - pivot.Y;
                        double w1 = Math.Max(8, pt.X - pivot.X), h1 = Math.Max(8, pt.Y - pivot.Y);
                        // Skips the step when the previous distance is under 8, avoiding division
                        // by a tiny or negative width.
                        if (w0 < 8 || h0 < 8)
                            return;
                        onScale(selectedItems, pivot, w1 / w0, h1 / h0);
                        // _last becomes the clamped point, so the next ratio starts from the size
                        // actually applied.
                        pt = new Point(pivot.X + w1, pivot.Y + h1);
                    }
                    break;
                case DragMode.Rotate:
                    {
                        Vector v0 = _last - _center, v1 = pt - _center;
                        // AngleBetween gives the signed angle in degrees from v0 to v1.
                        onRotate(selectedItems, _center, Vector.AngleBetween(v0, v1));
                    }
                    break;
            }
            _last = pt;
            // The box is recomputed from the items after every step, so it follows scale and
            // rotation.
            Show(getBounds(selectedItems), selectedItems);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_mode != DragMode.None)
            {
                _mode = DragMode.None;
                ReleaseMouseCapture();
                // onTransformEnd fires once per drag, on release, not on each move.
                onTransformEnd();
                e.Handled = true;
            }
        }
    }
}
