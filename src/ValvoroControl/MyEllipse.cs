using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// Draws an ellipse inside the rect computed during arrange. When the ellipse is nearly round,
    /// it is drawn and snapped as a circle.
    /// </summary>
    public sealed class MyEllipse : Shape
    {
        private Rect _rect = Rect.Empty;

        static MyEllipse()
        {
            // The default Stretch is Fill, so the ellipse fills its whole box unless set
            // otherwise.
            StretchProperty.OverrideMetadata(
                typeof(MyEllipse),
                new FrameworkPropertyMetadata(Stretch.Fill));
        }

        public MyEllipse()
        {
        }

        /// <summary>
        /// Gets a value that represents the <see cref="Geometry"/> of a
        /// <see cref="Path"/> after the <see cref="Path.Stretch"/>,
        /// <see cref="Shape.StrokeThickness"/>, and
        /// <see cref="Path.StrokeDashArray"/> have been applied.
        /// </summary>
        /// <value>The <see cref="Geometry"/> of a MyEllipse. The default
        /// value is <see cref="Geometry.Empty"/>.</value>
        public override Geometry RenderedGeometry
        {
            get
            {
                // _rect is already in local coordinates, so no stretch transform is applied on
                // top.
                return DefiningGeometry;
            }
        }

        public override Transform GeometryTransform
        {
            get
            {
                return Transform.Identity;
            }
        }

        /// <summary>
        ///     MeasureOverride - Determines desired size for MyEllipse Shape
        /// The size is path data size scaled through stretch mode. It is
        /// constrained by constraint size. The scaling is described in detail in the <see cref="Path.Stretch"/> enum.
        /// </summary>
        /// <param name="constraint">The size available to the MyEllipse</param>
        /// <returns>The desired size for MyEllipse</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // In UniformToFill mode we can only stretch uniformly, so adjust
            // our constraints to be the same along both axis.
            if (Stretch == Stretch.UniformToFill)
            {
                // Example: 200 x infinity gives 200x200 (the finite side). 200x100 gives 200x200
                // (the larger side).
                double minDim = constraint.Width;
                double maxDim = constraint.Height;
                if (Double.IsInfinity(minDim) && Double.IsInfinity(maxDim))
                {
                    // With no finite bound, this falls back to a stroke-sized square.
                    return GetNaturalSize();
                }

                if (Double.IsInfinity(minDim) || Double.IsInfinity(maxDim))
                {
                    minDim = Math.Min(minDim, maxDim);
                }
                else
                {
                    minDim = Math.Max(minDim, maxDim);
                }

                return new Size(minDim, minDim);
            }

            // Other modes ask only for the stroke size; the real size comes from the parent in
            // arrange.
            return GetNaturalSize();
        }

        /// <summary>
        /// ArrangeOverride - Determines the final size for MyEllipse Shape
        /// Arrange applies the following logic to the path data: stretch it to the finalSize
        /// of the Path.  Then, based on the path's stretch mode, applies different
        /// rules to determine the Path's size.  A complete description of these rules
        /// is available in the <see cref="Path.Stretch"/> dock.
        /// </summary>
        /// <param name="finalSize">The size determined by the parent</param>
        /// <returns>The used by the MyEllipse</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double strokeThickness = GetStrokeThickness();
            double halfThickness = strokeThickness / 2;

            // Insets by half the stroke so the stroke stays inside finalSize. Example: 100x60 with
            // stroke 4 gives (2,2,96,56).
            _rect = new Rect(
                halfThickness,
                halfThickness,
                Math.Max(0.0, (finalSize.Width - strokeThickness)),
                Math.Max(0.0, (finalSize.Height - strokeThickness)));

            switch (Stretch)
            {
                case Stretch.None:
                    // A zero-size rect is not Empty, so DefiningGeometry still returns a zero-size
                    // ellipse.
                    _rect.Width = _rect.Height = 0.0;
                    break;
                case Stretch.Uniform:
                    // Example: 96x56 becomes 56x56, anchored top-left rather than centred.
                    if (_rect.Width > _rect.Height)
                    {
                        _rect.Width = _rect.Height;
                    }
                    else
                    {
                        _rect.Height = _rect.Width;
                    }
                    break;
                case Stretch.UniformToFill:
                    // Example: 96x56 becomes 96x96, which can extend past finalSize.
                    if (_rect.Width < _rect.Height)
                    {
                        _rect.Width = _rect.Height;
                    }
                    else
                    {
                        _rect.Height = _rect.Width;
                    }
                    break;
            }

            return finalSize; // Our shape fills the entire given finalSize
        }

        /// <summary>
        /// pt is in the Parent's coordinates, and Parent must be a UIElement. Without a Fill, only
        /// points near the outline count, using a 16-wide pen whatever StrokeThickness is.
        /// </summary>
        public bool HitTest(Point pt)
        {
            Point ptNew = (Parent as UIElement).TranslatePoint(pt, this);
            if (Fill == null)
            {
                return DefiningGeometry.StrokeContains(GetPen(16), ptNew);
            }
            return DefiningGeometry.FillContains(ptNew);
        }
        /// <summary>
        /// rc is in the Parent's coordinates. Its corners are mapped into local space as a quad, so
        /// any transform between the two applies.
        /// </summary>
        public bool HitTest(Rect rc)
        {
            Point[] pts = new Point[4];
            pts[0] = (Parent as UIElement).TranslatePoint(rc.TopLeft, this);
            pts[1] = (Parent as UIElement).TranslatePoint(rc.TopRight, this);
            pts[2] = (Parent as UIElement).TranslatePoint(rc.BottomRight, this);
            pts[3] = (Parent as UIElement).TranslatePoint(rc.BottomLeft, this);
            PathGeometry geometry = new PathGeometry();
            PathFigure figure = new PathFigure();
            figure.IsClosed = true;
            figure.StartPoint = pts[0];
            LineSegment segment = new LineSegment(pts[1], true);
            figure.Segments.Add(segment);
            segment = new LineSegment(pts[2], true);
            figure.Segments.Add(segment);
            segment = new LineSegment(pts[3], true);
            figure.Segments.Add(segment);
            geometry.Figures.Add(figure);
            // Without a Fill, FullyContains does not count; with a Fill, any result above Empty
            // counts.
            if (Fill == null)
            {
                IntersectionDetail detail = DefiningGeometry.FillContainsWithDetail(geometry);
                return (detail == IntersectionDetail.Intersects 
                    || detail == IntersectionDetail.FullyInside);
            }
            return DefiningGeometry.FillContainsWithDetail(geometry) > IntersectionDetail.Empty;
        }
        /// <summary>
        /// Copies the shape's cap, join and miter settings at the given thickness; a negative
        /// thickness is made positive.
        /// </summary>
        private Pen GetPen(double strokeThickness)
        {
            double thickness = 0d;

            thickness = Math.Abs(strokeThickness);

            Pen pen = new Pen();
            pen.Thickness = thickness;
            pen.Brush = Stroke;
            pen.StartLineCap = StrokeStartLineCap;
            pen.EndLineCap = StrokeEndLineCap;
            pen.DashCap = StrokeDashCap;
            pen.LineJoin = StrokeLineJoin;
            pen.MiterLimit = StrokeMiterLimit;

            return pen;
        }

        /// <summary>
        /// Absolute value of <see cref="Shape.StrokeThickness"/>.
        /// </summary>
        private double GetStrokeThickness()
        {
            return Math.Abs(StrokeThickness);
        }

        /// <summary>
        /// Gets a value that represents the Geometry of MyEllipse.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // _rect stays Empty until the first arrange, so nothing renders or hit-tests
                // before layout.
                if (_rect.IsEmpty)
                {
                    return Geometry.Empty;
                }
                else
                {
                    return new EllipseGeometry(_rect);
                }
            }
        }
        private bool _isDone;//完成时会画成标准圆
        public bool IsSimilar()//是否接近标准圆
        {
            // Guards the division below against zero, NaN and infinite widths.
            if (Double.IsNaN(_rect.Width) || Double.IsInfinity(_rect.Width) ||
                _rect.Width == 0)
                return false;
            // Compares the relative difference to 10%. Example: 100x95 gives 0.05 (similar);
            // 100x85 gives 0.15 (not similar).
            return (Math.Abs(_rect.Width - _rect.Height) / _rect.Width < 0.1);
        }
        public bool IsDone
        {
            get
            {
                return _isDone;
            }
            set
            {
                _isDone = value;
                // Setting true on a near-circle fixes Width and Height to the smaller of the two.
                // Setting false later does not restore them.
                if (_isDone && IsSimilar())
                {
                    double val = (Width < Height ? Width : Height);
                    Height = Width = val;
                }
            }
        }
        /// <summary>
        ///     Render - Render the results to the drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element.
        /// This context is provided to the layout system.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!_rect.IsEmpty)
            {
                Pen pen = GetPen(StrokeThickness);
                // While near-round, the shape is drawn as a circle of the smaller side even before
                // IsDone is set.
                if (IsSimilar())
                {
                    double val = (_rect.Width < _rect.Height ? _rect.Width : _rect.Height);
                    Rect rcDraw = new Rect(_rect.X, _rect.Y, val, val);
                    drawingContext.DrawGeometry(Fill, pen, new EllipseGeometry(rcDraw));
                    // Until done, a yellow dashed box with diagonals, inflated by twice the
                    // stroke, marks the shape as about to snap.
                    if (!_isDone)
                    {
                        Pen penTip = new Pen(
                            new SolidColorBrush((Color)ColorConverter.ConvertFromString("Yellow")),
                            1
                            );
                        penTip.DashStyle = DashStyles.Dash;
                        Rect rcTip = rcDraw;
                        rcTip.Inflate(StrokeThickness * 2, StrokeThickness * 2);
                        drawingContext.DrawRectangle(null, penTip, rcTip);
                        drawingContext.DrawLine(penTip, rcTip.TopLeft, rcTip.BottomRight);
                        drawingContext.DrawLine(penTip, rcTip.TopRight, rcTip.BottomLeft);
                    }
                }
                else
                {
                    drawingContext.DrawGeometry(
                        Fill,
                        pen,
                        new EllipseGeometry(_rect));
                }
            }
        }

        /// <summary>
        /// Collapses _rect to zero size at the half-stroke inset.
        /// </summary>
        internal void CacheDefiningGeometry()
        {
            double halfThickness = GetStrokeThickness() / 2;

            _rect = new Rect(halfThickness, halfThickness, 0, 0);
        }

        /// <summary>
        /// The natural size is a square the width of the stroke.
        /// </summary>
        internal Size GetNaturalSize()
        {
            double strokeThickness = GetStrokeThickness();
            return new Size(strokeThickness, strokeThickness);
        }

        internal Rect GetDefiningGeometryBounds()
        {
            return _rect;
        }

        internal int EffectiveValuesInitialSize
        {
            get
            {
                return 13;
            }
        }
    }
}
