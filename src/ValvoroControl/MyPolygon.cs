/*
 * A Shape that draws a polygon through the geometry cached from its Points and FillRule. While a
 * shape is still being drawn (IsDone false), OnRender previews snapping. Four or more points whose
 * bounds are nearly square are drawn scaled to a square with dashed diagonals. A two-point line
 * close to horizontal or vertical is drawn straightened. Setting IsDone to true applies the same
 * snapping to the stored points. The two HitTest methods take parent coordinates, convert them to
 * local ones, and test an unfilled shape by its outline and a filled shape by its fill.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;

namespace EasyClassServer.ValvoroControl
{
    public class MyPolygon : Shape
    {
        bool _isDone = false;
        Geometry _polygonGeometry;
        public MyPolygon()
        {
        }
        /// <summary>
        /// Registered without metadata, so a change through SetValue or a binding neither
        /// re-renders nor rebuilds the cache. Only the CLR setter below calls
        /// CacheDefiningGeometry.
        /// </summary>
        public static readonly DependencyProperty PointsProperty =
            DependencyProperty.Register("Points", typeof(PointCollection), typeof(MyPolygon));
        public static readonly DependencyProperty FillRuleProperty =
            DependencyProperty.Register("FillRule", typeof(FillRule), typeof(MyPolygon),
                new FrameworkPropertyMetadata(FillRule.EvenOdd,
                    FrameworkPropertyMetadataOptions.AffectsRender |
                    FrameworkPropertyMetadataOptions.AffectsMeasure));
        public PointCollection Points
        {
            get { return (PointCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); CacheDefiningGeometry(); }
        }
        /// <summary>
        /// Copies the points, converts each one from relative's coordinate space into this shape's,
        /// and assigns the result through the setter so the geometry is rebuilt. The caller's
        /// collection is not modified.
        /// </summary>
        public void SetPoints(PointCollection points, UIElement relative)
        {
            PointCollection cp = new PointCollection(points);
            for (int i = 0; i < cp.Count; i++)
            {
                Point pt = relative.TranslatePoint(cp[i], this);
                cp[i] = pt;
            }
            Points = cp;
        }
        public FillRule FillRule
        {
            get { return (FillRule)GetValue(FillRuleProperty); }
            set { SetValue(FillRuleProperty, value); CacheDefiningGeometry(); }
        }

        protected override Geometry DefiningGeometry
        {
            get { return _polygonGeometry; }
        }
        /// <summary>
        /// True when width and height differ by less than 10% of the width. For example, Width 100
        /// and Height 108 give 8/100 = 0.08, so true; Height 115 gives false. An unset (NaN),
        /// infinite or zero width gives false.
        /// </summary>
        public bool IsSimilar()
        {
            if (Double.IsNaN(Width) || Double.IsInfinity(Width) || Width == 0)
                return false;
            return Math.Abs(Width-Height) / Width < 0.1;
        }
        public bool IsDone 
        { 
            get{ return _isDone;}
            // _isDone is assigned before any other work, so it keeps its new value even if the
            // snapping below throws.
            set{
                _isDone = value;
                try
                {
                    PointCollection pc = Points;

                    if (_isDone)
                    {
                        if (IsSimilar() && pc.Count >= 4)
                        {


                            // The scale keeps the shorter side. For example, Width 100 and Height
                            // 95 give theSize 95, x scaled by 0.95 and y by 1. The points are
                            // rewritten in place and assigned again to rebuild the cache, then the
                            // size becomes 95 by 95. The return skips the line snap.
                            double theSize = Width < Height ? Width : Height;
                            Matrix mtx = new Matrix();
                            mtx.Scale(theSize / Width, theSize / Height);

                            for (int i = 0; i < pc.Count; i++)
                            {
                                pc[i] = Point.Multiply(pc[i], mtx);
                            }
                            Points = pc;

                            Height = Width = theSize;

                            return;
                        }

                        // GetLineAngle returns 90 or 0 only for exactly two points, so pc[1]
                        // exists here. The second point is moved onto the first point's x
                        // (vertical) or y (horizontal).
                        int angle = GetLineAngle();
                        if (angle >= 0)
                        {
                            Point p0 = pc[0];
                            Point p1 = pc[1];

                            if (angle == 90)
                                p1.X = p0.X;
                            else
                                p1.Y = p0.Y;

                            pc[0] = p0;
                            pc[1] = p1;
                            Points = pc;
                        }
                    }

                }
                catch { }
            }
        }

        /// <summary>
        /// Returns 90 for a near-vertical line, 0 for a near-horizontal one, and -1 otherwise or
        /// when there are not exactly two points. Two identical points give 90. For example, dx 100
        /// and dy 4 give 4/100 = 0.04 &lt; 0.05, so 0; with dy 6 the result is -1.
        /// </summary>
        private int GetLineAngle()
        {
            if (Points.Count != 2) return -1;

            //get degree
            Vector vtDif = Point.Subtract(Points[1], Points[0]);

            double xa = Math.Abs(vtDif.X);
            double xy = Math.Abs(vtDif.Y);

            if (xa == 0)
                return 90;
            if (xy == 0)
                return 0;

            if (xa > 0 && xy/xa < 0.05)
                return 0;
            else if (xy > 0 && xa/xy < 0.05)
            {
                return 90;
            }

            return -1;
        }




        protected override void OnRender(DrawingContext drawingContext)
        {
            // CacheDefiningGeometry stores Geometry.Empty when Points is null, and nothing is
            // drawn in that case.
            if (_polygonGeometry == Geometry.Empty)
                return;

            Pen pn = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString("Yellow")), 1);
            pn.DashStyle = DashStyles.Dash;

            // The square preview leaves Points unchanged and sets a scale transform on the cached
            // geometry. That transform stays until the next CacheDefiningGeometry call replaces
            // the geometry. The dashed diagonals cross the snapped square.
            if (IsSimilar() && !_isDone && Points.Count >= 4)
            {
                double theSize = Width < Height ? Width : Height;
                Rect rc = new Rect(0, 0, theSize, theSize);


                Matrix mtx = new Matrix();
                mtx.Scale(theSize / Width, theSize / Height);
                _polygonGeometry.Transform = new MatrixTransform(mtx);

                drawingContext.DrawGeometry(Fill, GetPen(), _polygonGeometry);

                drawingContext.DrawLine(pn,rc.TopLeft,rc.BottomRight);
                drawingContext.DrawLine(pn, rc.TopRight,rc.BottomLeft);
            }
            else if( !_isDone && GetLineAngle() >= 0)
            {
                int angle = GetLineAngle();
                Point p0 = Points[0];
                Point p1 = Points[1];
                if (angle == 90)
                {
                    p1.X = p0.X;
                    drawingContext.DrawLine(GetPen(), p0, p1);
                }
                else
                {
                    p1.Y = p0.Y;
                    drawingContext.DrawLine(GetPen(), p0, p1);
                }

            }
            else
                drawingContext.DrawGeometry(Fill, GetPen(), _polygonGeometry);
        }

        /// <summary>
        /// pt is in the parent's coordinates, so Parent must be a UIElement. An unfilled shape is
        /// hit within 6 units of its outline; a filled shape is hit anywhere inside its fill.
        /// </summary>
        public bool HitTest(Point pt)
        {
            Point localPt = (this.Parent as UIElement).TranslatePoint(pt, this);

            if (Fill == null)
            {
                Rect rc = new Rect(0, 0, Width, Height);
                // A quick reject: points outside the size box grown by 6 units on each side cannot
                // be within 6 of any edge.
                rc.Inflate(6, 6);

                if (!rc.Contains(localPt))
                    return false;

                // Appending the first point adds the closing edge from the last point back to the
                // first, so n points give n edges.
                PointCollection pc = new PointCollection(Points);
                pc.Add(Points[0]);
                for (int i = 0; i < pc.Count - 1; i++)
                {
                    if (ValvoroUtil.CalculateDistance(localPt, pc[i], pc[i + 1]) < 6)
                    {
                        return true;
                    }
                }

                return false;
            }
            else
            {
                return _polygonGeometry.FillContains(localPt);
            }
        }

        /// <summary>
        /// The rectangle is in parent coordinates. Its four corners are converted to local space
        /// and joined into a closed quad, which then handles rotation or other transforms between
        /// the parent and the shape.
        /// </summary>
        public bool HitTest(Rect rc)
        {
            Point[] pt = new Point[]
            {
                (this.Parent as UIElement).TranslatePoint(rc.TopLeft, this),
                (this.Parent as UIElement).TranslatePoint(rc.TopRight, this),
                (this.Parent as UIElement).TranslatePoint(rc.BottomRight, this),
                (this.Parent as UIElement).TranslatePoint(rc.BottomLeft, this)

            };

            PathGeometry pg = new PathGeometry();
            PathFigure pf = new PathFigure();
            pf.IsClosed = true;
            pf.StartPoint = pt[0];
            LineSegment seg = new LineSegment(pt[1], true);
            pf.Segments.Add(seg);
            seg = new LineSegment(pt[2], true);
            pf.Segments.Add(seg);
            seg = new LineSegment(pt[3], true);
            pf.Segments.Add(seg);

            pg.Figures.Add(pf);

            if (Fill == null)
            {
                // For an outline-only shape, a rectangle lying wholly inside the polygon
                // (FullyContains) does not count; only crossing the shape or enclosing it counts.
                var detail = _polygonGeometry.FillContainsWithDetail(pg);

                return detail == IntersectionDetail.Intersects || detail == IntersectionDetail.FullyInside;

            }
            else
            {
                var detail = _polygonGeometry.FillContainsWithDetail(pg);

                // For a filled shape, any detail above Empty counts: intersecting, enclosing, or
                // lying within the fill.
                return detail > IntersectionDetail.Empty;
            }




        }

        private Pen GetPen()
        {
            Double dThick = 0;
            
            // The absolute value keeps a negative StrokeThickness from producing a negative pen
            // width.
            dThick = Math.Abs(this.StrokeThickness);

            return new Pen()
            {
                Thickness = dThick,
                Brush = Stroke,
                StartLineCap = StrokeStartLineCap,
                EndLineCap = StrokeEndLineCap,
                DashCap = StrokeDashCap,
                LineJoin = StrokeLineJoin,
                MiterLimit = StrokeMiterLimit
            };
        }

        /// <summary>
        /// Null Points gives Geometry.Empty. One point gives a figure with only a start point, two
        /// points give an open segment, and three or more give a closed figure. FillRule is copied
        /// at build time, which is why its setter rebuilds the cache as well.
        /// </summary>
        internal void CacheDefiningGeometry()
        {
            PointCollection points = Points;
            PathFigure figure = new PathFigure();
            if (points == null)
            {
                _polygonGeometry = Geometry.Empty;
                return;
            }

            if (points.Count > 0)
            {
                figure.StartPoint = points[0];

                if (points.Count > 1)
                {
                    Point[] remaining = new Point[points.Count - 1];
                    for (int i = 1; i < points.Count; ++i)
                    {
                        remaining[i - 1] = points[i];
                    }

                    figure.Segments.Add(
                        new PolyLineSegment(remaining, true /* isStroked */));
                }

                // PolygonGeometry has different fill behaviour from PathGeometry,
                // so figure should be closed only if points passed are > 2
                if (points.Count >= 3)
                {
                    figure.IsClosed = true;
                }
            }

            PathGeometry polygonGeometry = new PathGeometry();
            polygonGeometry.Figures.Add(figure);
            polygonGeometry.FillRule = FillRule;

            _polygonGeometry = polygonGeometry;
        }
    }
}
