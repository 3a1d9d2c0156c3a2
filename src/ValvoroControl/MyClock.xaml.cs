/*
 * Drives a clock display with a 20 ms DispatcherTimer. Start records the current time and a
 * deadline. Each tick then shows the elapsed time, or, for a positive deadline, the remaining time
 * plus an arc that grows clockwise from the top. Times from ValvoroUtil.gettime() and the deadline
 * are divided by 1000 to get whole seconds, shown as mm:ss. Stop and Reset only stop the timer and
 * leave the display as it is.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer.ValvoroControl
{
	public partial class MyClock : UserControl
	{
		public MyClock()
		{
			this.InitializeComponent();
            // The timer comes from a field initializer, so it already exists when the constructor
            // body runs.
            _timer.Interval = TimeSpan.FromMilliseconds(20);//设置计时器循环间隔
            _timer.Tick += _timer_Tick;//绑定事件
		}
        private System.Windows.Threading.DispatcherTimer _timer =
            new System.Windows.Threading.DispatcherTimer();//计时器
        private double _deadline;//截止时间，0-正计时，非0-倒计时
        private double _startClock;//指针开始转动时的时间（开始时为当前时刻）
        private void _timer_Tick(object sender, EventArgs e)
        {
            double delt = ValvoroUtil.gettime() - _startClock;//计时时间
            if (_deadline > 0)
            { //倒计时
                var pathGeometry = new System.Windows.Media.PathGeometry();
                var pathFigure = new System.Windows.Media.PathFigure();
                pathFigure.StartPoint = new Point(ActualWidth / 2, 5);//指针开始位置（顶端）
                pathFigure.IsClosed = false;
                // Clamping keeps the arc full and the text at 00:00 once the deadline has passed.
                delt = ValvoroUtil.min(delt, _deadline);//取两者最小，避免超过截止时间则不动
                double R = ActualWidth / 2 - 5;
                // For example, halfway through, theta is π and the arc ends at the bottom of the
                // circle. The large-arc flag turns on only past that point.
                double theta = delt * 2 * Math.PI / _deadline;//倒计时对应的旋转角度
                double x = Math.Sin(theta) * R + ActualWidth / 2;
                double y = ActualHeight / 2 - Math.Cos(theta) * R;
                var arcSegment = new System.Windows.Media.ArcSegment(new Point(x, y),
                    new System.Windows.Size(R, R), 0, (theta > Math.PI),
                    System.Windows.Media.SweepDirection.Clockwise, true);//生成此图形
                pathFigure.Segments.Add(arcSegment);
                pathGeometry.Figures.Add(pathFigure);
                PathCtrl.Data = pathGeometry;
                // Integer division truncates, so 1999 ms remaining shows 00:01.
                int nSec = (int)(_deadline - delt) / 1000;//倒计时剩余的秒数
                int min = (nSec / 60);
                int sec = (nSec % 60);
                string time = string.Format("{0:D2}:{1:D2}", min, sec);
                TBClock.Text = time;
            }
            else
            { //正计时
                int nSec = (int)delt / 1000;
                int min = (nSec / 60);
                int sec = (nSec % 60);
                string time = string.Format("{0:D2}:{1:D2}", min, sec);
                TBClock.Text = time;
            }
        }
        public void Start(double deadline)//开始计时
        {
            _deadline = deadline;
            if (_deadline > 0)
            {
                // For example, a deadline of 90000 gives 90 seconds and shows 01:30 before the
                // first tick.
                int nSec = (int)(deadline / 1000);
                int min = (nSec / 60);
                int sec = (nSec % 60);
                string time = string.Format("{0:D2}:{1:D2}", min, sec);
                TBClock.Text = time;
            }
            else
            {
                TBClock.Text = "00:00";
            }
            // The start time is taken after the text is set, and each tick measures from it again,
            // so calling Start restarts the count.
            _startClock = ValvoroUtil.gettime();
            _timer.Start();
        }
        public void Stop()//结束计时
        {
            _timer.Stop();
        }
        public void Reset()
        {
            Stop();
        }
    }
}
