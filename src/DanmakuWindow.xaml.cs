/*
 * Shows scrolling and pinned text overlays on a canvas. AppendDanmaku builds a Danmaku, which adds
 * its TextBlock to the canvas, lets SetPoint choose a row, then stores it in a shared list. While
 * the window is visible, a background thread posts StepFrame to the UI dispatcher about every 16
 * ms. Each frame moves scrolling items left and drops items whose StepFrame returns false,
 * together with their TextBlock. Rows are 32 pixels tall, and their count comes from the canvas
 * height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EasyClassServer {
    //弹幕的走法
    public enum DanmakuType {
        Scrolling,  //从右向左滚动
        Top,        //停在上方
        Bottom,     //停在下方
    }

    public class Danmaku {
        /// <summary>
        /// Row number chosen by SetPoint; it is -1 until then.
        /// </summary>
        public int lineIndex;
        public DanmakuType dtype;
        private Point _pos;
        private double speed = 1.0;
        long _clock;
        public TextBlock ui;

        public Danmaku(Canvas parent, DanmakuType type, string text, Color cr, double fontSize, int index = -1) {
            lineIndex = index;
            dtype = type;
            ui = new TextBlock();
            ui.Text = text;
            ui.Foreground = new SolidColorBrush(cr);
            ui.FontSize = fontSize;
            parent.Children.Add(ui);
            _clock = DateTime.Now.ToFileTime();
        }

        /// <summary>
        /// Advances one frame and reports whether the item should stay. A scrolling item moves left
        /// by speed pixels and stays until its right edge passes x = 0; for example, a 200 px item
        /// stays until X ≤ -200. Top and Bottom items don't move and stay for 4 seconds after
        /// construction, since ToFileTime and TicksPerMillisecond both count 100 ns units.
        /// </summary>
        public bool StepFrame() {
            if (dtype == DanmakuType.Scrolling) {
                Pos = new Point(Pos.X - speed, Pos.Y);
                return Pos.X > -ui.ActualWidth;
            } else if (dtype == DanmakuType.Top || dtype == DanmakuType.Bottom) {
                return (DateTime.Now.ToFileTime() - _clock) < 4000 * TimeSpan.TicksPerMillisecond;
            }
            return false;
        }

        public static Size GetFontWidthHeight(double fontSize, string fontFamily) {
            FormattedText formattedText = new FormattedText("E", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(fontFamily), fontSize, System.Windows.Media.Brushes.Black);
            return new Size(formattedText.Width, formattedText.Height);
        }


        /// <summary>
        /// Setting Pos also moves the TextBlock on the canvas. SetPoint skips it for Top and Bottom
        /// items, so their Pos stays at the default.
        /// </summary>
        public Point Pos {
            get { return _pos; }
            set {
                _pos = value;
                Canvas.SetLeft(ui, _pos.X);
                Canvas.SetTop(ui, _pos.Y);
            }
        }

        /// <summary>
        /// Used by SetPoint to tell whether a scrolling item's tail is still beyond the canvas's
        /// right edge.
        /// </summary>
        public double Right {
            get { return Pos.X + ui.ActualWidth; }
        }
    }

    /// <summary>
    /// DanmakuWinodw.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuWindow : Window {
        private static DanmakuWindow _Inst;
        public static DanmakuWindow Inst {
            get {
                if (_Inst == null) {
                    _Inst = new DanmakuWindow();
                }
                return _Inst;
            }
        }
        List<Danmaku> danmaku = new List<Danmaku>();
        Thread renderThread;
        bool keepRunning;

        public DanmakuWindow() {
            InitializeComponent();
            this.IsVisibleChanged += DanmakuWindow_IsVisibleChanged;
        }

        private void DanmakuWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (this.IsVisible) {
                Start();
            } else {
                Stop();
            }
        }

        string GetRandomText() {
            Random rd = new Random();
            int charCount = rd.Next(20) + 5;
            string range = "0123456789ABCDEFGHIJKLMNOPRSTUVWXYZ";
            string ret = "";
            for (int i = 0; i < charCount; i++) {
                ret += range[rd.Next(range.Length)];
            }
            return ret;
        }

        private void Timer_Tick(object sender, EventArgs e) {
            AppendDanmaku(DanmakuType.Bottom, GetRandomText(), Colors.White, 28);
        }

        /// <summary>
        /// Runs on its own thread, so it touches no UI directly. BeginInvoke queues StepFrame on
        /// the UI thread without waiting, and the loop ends after the Sleep that follows
        /// keepRunning turning false.
        /// </summary>
        private static void RenderProc(object o) {
            DanmakuWindow w = o as DanmakuWindow;
            while (w.keepRunning) {
                w.Dispatcher.BeginInvoke(new Action(() => {
                    w.StepFrame();
                }));
                Thread.Sleep(16);
            }
        }

        private void StepFrame() {
            lock (danmaku) {
                if (danmaku.Any()) {
                    List<Danmaku> complete = new List<Danmaku>();
                    // Finished items are gathered first because removing from the list inside this
                    // foreach would throw.
                    foreach (var item in danmaku) {
                        if (!item.StepFrame()) {
                            complete.Add(item);
                        }
                    }
                    foreach (var c in complete) {
                        danmaku.Remove(c);
                        Canv.Children.Remove(c.ui);
                    }
                }
            }
        }

        /// <summary>
        /// Must run on the UI thread, since it creates a TextBlock and reads the canvas size.
        /// SetPoint runs before the Add so that the new item isn't counted against the rows it is
        /// choosing from.
        /// </summary>
        public void AppendDanmaku(DanmakuType type, string text, Color cr, double fontSize) {
            Danmaku dm = new Danmaku(Canv, type, text, cr, fontSize);
            SetPoint(dm);
            lock (danmaku) {
                danmaku.Add(dm);
            }
        }

        private void Window_Closed(object sender, EventArgs e) {
            Stop();
        }

        private void Start() {
            if (!keepRunning) {
                keepRunning = true;
                renderThread = new Thread(RenderProc);
                renderThread.Start(this);
            }
        }

        /// <summary>
        /// Join waits until the render thread has left its loop, so a following Start never leaves
        /// two render threads running.
        /// </summary>
        private void Stop() {
            if (keepRunning) {
                keepRunning = false;
                renderThread.Join();
                renderThread = null;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Picks a row and places the item. The row count is the canvas height divided by 32; for
        /// example, 100 px gives 3 rows.
        /// </summary>
        private void SetPoint(Danmaku dan) {
            int maxLines = (int)(Canv.ActualHeight / 32);
            Random rd = new Random(DateTime.Now.Millisecond);
            if (dan.dtype == DanmakuType.Scrolling) {
                // Scrolling rows are weighted toward the top: with 3 rows the weights start at 30,
                // 20 and 10. Each scrolling item on a row subtracts 3, and a row whose item is
                // still entering from the right drops to 0.
                int[] weights = new int[maxLines];
                for (int i = 0; i < maxLines; i++) {
                    weights[i] = (maxLines - i) * 10;
                }
                lock (danmaku) {
                    foreach (var d in danmaku) {
                        if (d.dtype == DanmakuType.Scrolling) {
                            int lineIndex = d.lineIndex;
                            weights[lineIndex] -= 3;
                            if (d.Right > Canv.ActualWidth) {
                                weights[lineIndex] = 0;
                            }
                            weights[lineIndex] = Math.Max(0, weights[lineIndex]);
                        }
                    }
                }
                int[] sums = new int[maxLines];
                int sum = 0;
                for (int i = 0; i < maxLines; i++) {
                    sum += weights[i];
                    sums[i] = sum;
                }
                // Weighted pick over prefix sums: weights 0, 17 and 10 give sums 0, 17 and 27, so
                // rndv 0–16 picks row 1 and rndv 17–26 picks row 2. If every weight is 0, Next(0)
                // returns 0, no sum exceeds it, and row 0 is used.
                int rndv = rd.Next(sum);
                int target = 0;
                for (int i = 0; i < maxLines; i++) {
                    if (sums[i] > rndv) {
                        target = i;
                        break;
                    }
                }
                dan.lineIndex = target;
                dan.Pos = new Point(Canv.ActualWidth, target * 32);
            } else if (dan.dtype == DanmakuType.Top) {
                lock (danmaku) {
                    // Fallback row for when every row already holds a Top item; otherwise the scan
                    // below takes the lowest free row.
                    int target = rd.Next(maxLines);
                    // 找一个还没弹幕的行
                    for (int i = 0; i < maxLines; i++) {
                        bool exist = false;
                        foreach (var d in danmaku) {
                            if (d.dtype == DanmakuType.Top && d.lineIndex == i) {
                                exist = true;
                                break;
                            }
                        }
                        if (!exist) {
                            target = i;
                            break;
                        }
                    }

                    dan.lineIndex = target;
                    // The item is stretched to the canvas width and centred, so only the row
                    // matters. Its position is set on the canvas directly instead of through Pos.
                    dan.ui.Width = Canv.ActualWidth;
                    dan.ui.TextAlignment = TextAlignment.Center;
                    // 放在最上层
                    Panel.SetZIndex(dan.ui, 1);
                    Canvas.SetLeft(dan.ui, 0);
                    Canvas.SetTop(dan.ui, 32 * target);
                }
            } else if (dan.dtype == DanmakuType.Bottom) {
                lock (danmaku) {
                    // Fallback for when all scanned rows hold a Bottom item; Next(maxLines - 1)
                    // yields 0 through maxLines - 2.
                    int target = rd.Next(maxLines - 1);
                    // 找一个还没弹幕的行
                    for (int i = maxLines - 1; i > 0; i--) {
                        bool exist = false;
                        foreach (var d in danmaku) {
                            if (d.dtype == DanmakuType.Bottom && d.lineIndex == i) {
                                exist = true;
                                break;
                            }
                        }
                        if (!exist) {
                            target = i;
                            break;
                        }
                    }

                    dan.lineIndex = target;
                    dan.ui.Width = Canv.ActualWidth;
                    dan.ui.TextAlignment = TextAlignment.Center;
                    // 放在最上层
                    Panel.SetZIndex(dan.ui, 1);
                    Canvas.SetLeft(dan.ui, 0);
                    Canvas.SetTop(dan.ui, 32 * target);
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = true;
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (this.IsVisible) {
                // Waits 1.2 s off the UI thread, then posts the red opening notice back to the
                // dispatcher, because AppendDanmaku needs the UI thread.
                System.Threading.Tasks.Task.Run(() => {
                    Thread.Sleep(1200);
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        AppendDanmaku(DanmakuType.Scrolling, "弹幕已开启，大家可自由发言", Colors.Red, 28);
                    }));
                });
            }
        }
    }
}
