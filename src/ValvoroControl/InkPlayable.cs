/*
 * Replays a recorded whiteboard session onto an InkCanvasEx, one frame at a time.
 * InkPlayableCollection parses a JSON object into one InkPlayable per Draw, Erase, Redo, Undo or
 * Clear step, and scales normalized coordinates and sizes to the canvas's current size. Each
 * frame, the caller passes a time and a window length. The collection shifts the time by the
 * recording's start and offers the same window to every step. Each step acts only on the part of
 * its timeline inside that window, so consecutive windows that neither overlap nor leave gaps
 * replay each point once.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// Base for one recorded step: _pts is its start on the recording timeline, and _duration, set
    /// by subclasses from their points, fixes its end. PlayCompleted latches once a window passes
    /// that end, so later frames do nothing.
    /// </summary>
    public class InkPlayable
    {
        protected InkCanvasEx _inkCanv;
        protected double _pts;
        protected double _duration;
        public bool PlayCompleted = false;

        public InkPlayable(InkCanvasEx inkCanv, double pts)
        {
            _inkCanv = inkCanv;
            _pts = pts;
        }

        public virtual bool Play(double timestamp,double delta)
        {
            if (PlayCompleted)
            {
                return false;
            }

            // Take _pts 1000 and _duration 500. The window 900+100 ends at 1000 and is rejected.
            // 1000+100 plays. 1400+100 ends exactly at 1500, so it plays without completing.
            // 1500+100 plays and sets PlayCompleted.
            double endPTS = _pts + _duration;
            double currentTimestamp = timestamp + delta;

            // A step plays in the frames whose window [timestamp, currentTimestamp) has reached its
            // start, and completes in the frame whose window passes its end, so a step of no
            // duration (undo, redo, clear) runs in one frame only.
            if (_pts >= currentTimestamp)
            {
                return false;
            }

            if(endPTS < currentTimestamp)
            {
                PlayCompleted = true;
            }
            return true;
        }
    }

    public class InkPlayableStroke : InkPlayable
    {
        PenStroke _stroke = null;
        private List<TPoint> _points;
        private DrawingAttributes _da;

        public InkPlayableStroke(InkCanvasEx inkCanv, double pts, DrawingAttributes da, List<TPoint> points)
            : base(inkCanv, pts)
        {
            _points = points;
            // The attributes are cloned, so later changes to the caller's copy do not alter this
            // stroke.
            _da = da.Clone();

            // Duration runs up to the latest point time. With no points maxtime stays 0, so endPTS
            // becomes 0 and the step completes in the first frame that starts it.
            double maxtime = 0;
            foreach (TPoint p in points)
            {
                maxtime = ValvoroUtil.max(maxtime, p.timeStamp);
            }
            _duration = maxtime - _pts;
        }

        public override bool Play(double timestamp,double delta)
        {
            if (!base.Play(timestamp,delta))
            {
                return false;
            }
            StylusPointCollection points = GetPoints(timestamp, delta);
            // A window that holds none of this stroke's points returns false, even though the base
            // class accepted it.
            if (points.Any())
            {
                // The stroke is created from the first non-empty batch. Later batches extend that
                // same stroke, so the replay grows one continuous line instead of many fragments.
                if(_stroke == null)
                {
                    _stroke = new PenStroke(points, _da);
                    _inkCanv.Strokes.Add(_stroke);
                }
                else
                {
                    _stroke.StylusPoints.Add(points);
                    // If something took the stroke off the canvas between frames, it is put back
                    // before the new points appear.
                    if (!_inkCanv.Strokes.Contains(_stroke))
                    {
                        _inkCanv.Strokes.Add(_stroke);
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects points whose time lies in [timestamp, timestamp+delta) and stops at the first
        /// point past the window, which relies on _points being in time order. A point exactly at
        /// the window end is skipped here and picked up by the next window.
        /// </summary>
        private StylusPointCollection GetPoints(double timestamp, double delta)
        {
            StylusPointCollection points = new StylusPointCollection();
            double endTimestamp = timestamp + delta;
            foreach (TPoint t in _points)
            {
                if (t.timeStamp >= timestamp && t.timeStamp < endTimestamp)
                {
                    points.Add(new StylusPoint(t.X,t.Y));
                }
                else if (t.timeStamp > endTimestamp)
                {
                    break;
                }
            }
            return points;
        }
    }

    public class InkPlayableErase : InkPlayable
    {
        private List<TPoint> _points;
        private int _size;
        private bool _started = false;

        public InkPlayableErase(InkCanvasEx inkCanv, double pts, double size, List<TPoint> points)
            : base(inkCanv, pts)
        {
            _points = points;
            // The eraser size is truncated to a whole number, so 7.8 becomes 7.
            _size = (int)size;

            double maxtime = 0;
            foreach (TPoint p in points)
            {
                maxtime = ValvoroUtil.max(maxtime, p.timeStamp);
            }
            _duration = maxtime - _pts;
        }

        public override bool Play(double timestamp, double delta)
        {
            if (!base.Play(timestamp,delta))
            {
                return false;
            }
            List<Point> points = GetPoints(timestamp, delta);
            if (points.Any())
            {
                // The eraser starts at the first point of the first window that has any points.
                // Every point in each window, including that first one, is then fed to MoveEraser.
                if (!_started)
                {
                    _inkCanv.StartEraser(points.First(), _size, _size);
                    _started = true;
                }

                foreach (Point pt in points)
                {
                    _inkCanv.MoveEraser(pt);
                }
            }
            // EndEraser runs in the completing frame even if no point was ever played. Unlike the
            // stroke, this step returns true for any window the base class accepts.
            if (PlayCompleted)
            {
                _inkCanv.EndEraser();
            }
            return true;
        }

        private List<Point> GetPoints(double timestamp, double delta)
        {
            List<Point> points = new List<Point>();
            double endTimestamp = timestamp + delta;
            foreach (TPoint t in _points)
            {
                if (t.timeStamp >= timestamp && t.timeStamp < endTimestamp)
                {
                    points.Add(new Point(t.X, t.Y));
                }
                else if (t.timeStamp > endTimestamp)
                {
                    break;
                }
            }
            return points;
        }
    }

    public class InkPlayableRedo : InkPlayable
    {
        public InkPlayableRedo(InkCanvasEx inkCanv, double pts)
            : base(inkCanv, pts)
        {
        }

        public override bool Play(double timestamp, double delta)
        {
            if (!base.Play(timestamp,delta))
            {
                return false;
            }
            _inkCanv.Redo();
            return true;
        }
    }

    public class InkPlayableUndo : InkPlayable
    {
        public InkPlayableUndo(InkCanvasEx inkCanv, double pts) : base(inkCanv, pts)
        {
        }

        public override bool Play(double timestamp, double delta)
        {
            if (!base.Play(timestamp,delta))
            {
                return false;
            }
            _inkCanv.Undo();
            return true;
        }
    }

    public class InkPlayableClear : InkPlayable
    {
        public InkPlayableClear(InkCanvasEx inkCanv, double pts)
            : base(inkCanv, pts)
        {
        }

        public override bool Play(double timestamp, double delta)
        {
            if (!base.Play(timestamp, delta))
            {
                return false;
            }
            _inkCanv.ClearStrokes();
            return true;
        }
    }

    /// <summary>
    /// Holds every step of one recording. Pts is the recording's start and Duration its length,
    /// both read from the JSON, and Play is the per-frame entry point.
    /// </summary>
    public class InkPlayableCollection
    {
        public double Pts;
        public double Duration;
        public double StartClock;
        private List<InkPlayable> _playables = new List<InkPlayable>();

        public InkPlayableCollection(InkCanvasEx inkCanv, JObject o, double clock)
        {
            StartClock = clock;
            // Times are read as long integers and then widened to double.
            Pts = o["startPTS"].ToObject<long>();
            Duration = o["duration"].ToObject<long>();
            JArray steps = o["steps"].ToObject<JArray>();

            foreach (JToken step in steps)
            {
                string action = step["action"].ToObject<string>();
                double pts = step["pts"].ToObject<long>();
                // Actions other than the five handled here are skipped without error.
                if (action == "Draw")
                {
                    DrawingAttributes da = inkCanv.DefaultDrawingAttributes.Clone();
                    double size = step["size"].ToObject<double>();
                    // Pen size is a fraction of the canvas height and is used for both width and
                    // height, so size 0.01 on a 600-high canvas gives a 6-unit pen.
                    da.Width = size * inkCanv.ActualHeight;
                    da.Height = size * inkCanv.ActualHeight;
                    da.Color = (Color)ColorConverter.ConvertFromString(step["color"].ToObject<string>());
                    List<TPoint> points = new List<TPoint>();
                    JArray pstrokes = step["points"].ToObject<JArray>();
                    foreach (JToken pstroke in pstrokes)
                    {
                        double x = pstroke["x"].ToObject<double>();
                        double y = pstroke["y"].ToObject<double>();
                        // Coordinates are fractions of the canvas, so x 0.5 on an 800-wide canvas
                        // becomes 400. ActualWidth and ActualHeight are read here, so the canvas
                        // must already be laid out; before layout they are 0 and every point lands
                        // at the origin.
                        x *= inkCanv.ActualWidth;
                        y *= inkCanv.ActualHeight;
                        double t = pstroke["pts"].ToObject<long>();

                        TPoint p = new TPoint(new Point(x, y), t);

                        points.Add(p);
                    }
                    InkPlayableStroke ipStroke = new InkPlayableStroke(inkCanv, pts, da, points);
                    _playables.Add(ipStroke);
                }
                else if (action == "Erase")
                {
                    double size = step["size"].ToObject<double>();
                    // Eraser size scales by the canvas height only, the same as pen size.
                    size *= inkCanv.ActualHeight;
                    List<TPoint> points = new List<TPoint>();
                    JArray pstrokes = step["points"].ToObject<JArray>();
                    foreach (JToken pstroke in pstrokes)
                    {
                        double x = pstroke["x"].ToObject<double>();
                        double y = pstroke["y"].ToObject<double>();
                        x *= inkCanv.ActualWidth;
                        y *= inkCanv.ActualHeight;
                        double t = pstroke["pts"].ToObject<long>();

                        TPoint p = new TPoint(new Point(x, y), t);

                        points.Add(p);
                    }

                    InkPlayableErase ipErase = new InkPlayableErase(inkCanv, pts, size, points);
                    _playables.Add(ipErase);
                }
                else if (action == "Redo")
                {
                    InkPlayableRedo ipRedo = new InkPlayableRedo(inkCanv,pts);
                    _playables.Add(ipRedo);
                }
                else if (action == "Undo")
                {
                    InkPlayableUndo ipUndo = new InkPlayableUndo(inkCanv,pts);
                    _playables.Add(ipUndo);
                }
                else if (action == "Clear")
                {
                    InkPlayableClear ipClear = new InkPlayableClear(inkCanv,pts);
                    _playables.Add(ipClear);
                }
            }
        }

        public bool Play(double timestamp, double delta)
        {
            // The caller's timestamp is relative to this recording, so adding Pts moves it onto
            // the step timeline. With Pts 5000, a timestamp of 200 checks the window from 5200 to
            // 5200+delta.
            double msPTS = timestamp + this.Pts;
            try
            {
                // Every step is offered every frame and decides for itself whether the window
                // concerns it. Steps run in the order of the JSON steps array.
                foreach (InkPlayable ipie in _playables)
                {
                    ipie.Play(msPTS, delta);
                }
            }
            catch (Exception ex)
            {
                // An exception skips the remaining steps for this frame only. It is logged, and
                // the method still reports whether playback is over.
                App.log.Error(ex);
            }
            // Playback counts as finished once the relative timestamp exceeds Duration. With
            // Duration 3000, the first call with a timestamp above 3000 returns true.
            return timestamp > Duration;
        }
    }
}
