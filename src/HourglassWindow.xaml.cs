using System;
using System.Windows;
using System.Windows.Threading;

namespace EasyClassServer
{
    /// <summary>
    /// 计时器: 按分钟倒计时, 可暂停和重置; 关闭时只隐藏, 以便再次显示
    /// </summary>
    public partial class HourglassWindow : Window
    {
        /// <summary>
        /// Polls every 200 ms. The remaining time is recomputed from _end on each tick, so late
        /// ticks do not add up to drift.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        private int _minutes = 5;           //设定的分钟数
        private TimeSpan _left;             //剩余时间
        private DateTime _end;              //运行时的结束时刻

        public HourglassWindow()
        {
            InitializeComponent();
            _timer.Tick += Timer_Tick;
            // Sets _left and the display from the default of 5 minutes before the first show.
            Reset();
        }

        /// <summary>
        /// 计时器显示在哪个窗口之上
        /// </summary>
        public Window OwnerWindow
        {
            get { return Owner; }
            set { Owner = value; }
        }

        private void Reset()
        {
            _timer.Stop();
            _left = TimeSpan.FromMinutes(_minutes);
            BtnStart.Text = Properties.Resources.Timer_Start;
            TBTip.Text = "";
            ShowTime();
        }

        private void ShowTime()
        {
            // 向上取整到秒, 最后一秒不显示00:00
            int seconds = (int)Math.Ceiling(_left.TotalSeconds);
            // 299.2 s left shows 05:00, and 0.4 s left shows 00:01.
            TBTime.Text = string.Format("{0:d2}:{1:d2}", seconds / 60, seconds % 60);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            _left = _end - DateTime.Now;
            if (_left <= TimeSpan.Zero)
            {
                // Clamped so the display never shows a negative time.
                _left = TimeSpan.Zero;
                _timer.Stop();
                BtnStart.Text = Properties.Resources.Timer_Start;
                TBTip.Text = Properties.Resources.Timer_Timeout;
            }
            ShowTime();
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
                BtnStart.Text = Properties.Resources.Timer_Start;
            }
            else
            {
                // A finished countdown starts again from the full set minutes, not from zero.
                if (_left <= TimeSpan.Zero)
                {
                    Reset();
                }
                // A paused run resumes from the remaining _left, because _end is set fresh on each
                // start.
                _end = DateTime.Now + _left;
                _timer.Start();
                BtnStart.Text = Properties.Resources.Timer_Pause;
            }
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        private void BtnMinus_Click(object sender, RoutedEventArgs e)
        {
            // Minutes stay within 1..99 and change only while stopped. Reset applies the new value
            // to the display at once.
            if (_minutes > 1 && !_timer.IsEnabled)
            {
                _minutes--;
                Reset();
            }
        }

        private void BtnPlus_Click(object sender, RoutedEventArgs e)
        {
            if (_minutes < 99 && !_timer.IsEnabled)
            {
                _minutes++;
                Reset();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is cancelled so this same instance, with its minutes and remaining time,
            // can be shown again.
            e.Cancel = true;
            Hide();
        }
    }
}
