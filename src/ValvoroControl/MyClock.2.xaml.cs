using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// MyClock.xaml 的交互逻辑
    /// </summary>
    public partial class MyClock : UserControl
    {
        DispatcherTimer _timer = new DispatcherTimer();
        double _deadline = 0.0;
        double _startClock = 0.0;
        public MyClock()
        {
            InitializeComponent();
            // A 20 ms interval keeps the arc moving smoothly.
            _timer.Interval = TimeSpan.FromMilliseconds(20);
            _timer.Tick += _timer_Tick;
        }

        void _timer_Tick(object sender, EventArgs e)
        {
            double remain = ValvoroUtil.gettime() - _startClock;

            if (_deadline > 0)
            {
                PathGeometry g = new PathGeometry();
                PathFigure f = new PathFigure();
                f.StartPoint = new Point(ActualWidth / 2, 5);
                f.IsClosed = false;
                // Clamping keeps the arc from passing a full turn and the countdown from going
                // below 00:00 once the limit is reached.
                remain = ValvoroUtil.min(remain, _deadline);
                double radius = ActualWidth / 2 - 5;
                // Elapsed time as a fraction of a full turn, measured clockwise from the top. For
                // example, 15000 of 60000 gives π/2, a quarter circle.
                double a = ((remain) * 2 * Math.PI) / (_deadline);

                double x = Math.Sin(a) * radius + ActualWidth / 2;
                double y = ActualHeight / 2 - Math.Cos(a) * radius;
                ArcSegment rcSeg =
                    new ArcSegment(
                        new Point(x, y),
                        new Size(radius, radius),
                        0,
                        a > Math.PI,
                        SweepDirection.Clockwise,
                        true);
                    
                f.Segments.Add(rcSeg);
                g.Figures.Add(f);
                PathCtrl.Data = g;

                // Truncation means 59999 ms left still shows 00:59.
                int remainsecond = (int)((_deadline - remain) / 1000);
                int minute = remainsecond / 60;
                int second = remainsecond % 60;
                string s2 = string.Format("{0:D2}:{1:D2}", minute, second);
                TBClock.Text = s2;
            }
            else
            {        
                int haveUsedSecond = (int)remain / 1000;
                int minute = haveUsedSecond / 60;
                int second = haveUsedSecond % 60;
                string s2 = string.Format("{0:D2}:{1:D2}", minute, second);
                TBClock.Text = s2;
            }
        }

        public void Start(double deadline)
        {
            _deadline = deadline;
            if (deadline > 0)
            {
                // The limit is in milliseconds, so 90000 shows "01:30" before the first tick.
                int remainsecond = (int)(deadline / 1000);
                int minute = remainsecond / 60;
                int second = remainsecond % 60;
                string s2 = string.Format("{0:D2}:{1:D2}", minute, second);
                TBClock.Text = s2;
            }
            else
            {
                TBClock.Text = "00:00";
            }

            // The start time is taken only after the text is set, and each tick measures from it.
            _startClock = ValvoroUtil.gettime();
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        
        public void Reset()
        {
            Stop();
        }
    }
}
