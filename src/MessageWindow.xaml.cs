/*
 * Modal message dialog whose result is read from Ret after ShowDialog returns; the two static
 * helpers do exactly that. The Message type hides the cancel button. A positive timeout starts a
 * countdown on the OK button, and when the countdown runs out the dialog closes with RetYes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace EasyClassServer {
    /// <summary>
    /// 对话框的结果; 默认值RetNo, 所以用×关闭的窗口不会读成RetYes
    /// </summary>
    public enum DialogRetCode {
        RetNo,
        RetYes,
        RetOk,
    }

    public enum MessageWindowType {
        Message,    //只有确定按钮
        YesNo,
    }

    /// <summary>
    /// MessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWindow : Window {
        public DialogRetCode Ret;

        private double _Timeout;
        public MessageWindow(string message, string title, MessageWindowType type = MessageWindowType.Message, int timeout = 0) {
            InitializeComponent();
            TBInfo.Text = message;
            TBTitle.Text = title;
            if (type == MessageWindowType.Message) {
                BtnCancel.Visibility = Visibility.Collapsed;
            }
            if (timeout > 0) {
                BtnOk.Content = string.Format(Properties.Resources.Message_OkFmt, timeout);
                // One extra second lets the label count down from timeout to 0: with timeout 5 the
                // budget is 6000 ms, the first tick shows 5, and the last second shows 0.
                _Timeout = (timeout + 1) * 1000.0;
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
                timer.Tick += Timer_Tick;
                // The start time is kept in the timer's Tag and read back from sender in
                // Timer_Tick.
                timer.Tag = ValvoroUtil.gettime();
                timer.Start();
            }
        }

        public static DialogRetCode ShowMessage(Window owner, string message, string title, int timeout) {
            MessageWindow mw = new MessageWindow(message, title, timeout: timeout) {
                Owner = owner,
            };
            mw.ShowDialog();
            return mw.Ret;
        }

        public static DialogRetCode ShowQuestion(Window owner, string message, string title) {
            MessageWindow mw = new MessageWindow(message, title, MessageWindowType.YesNo) {
                Owner = owner,
            };
            mw.ShowDialog();
            return mw.Ret;
        }

        /// <summary>
        /// Runs every 100 ms; the arithmetic treats gettime as milliseconds to match _Timeout. On
        /// expiry the timer is stopped before Close so that it doesn't fire again on a closed
        /// window.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e) {
            DispatcherTimer timer = sender as DispatcherTimer;
            double now = ValvoroUtil.gettime();
            double tmgo = _Timeout - (now - (double)timer.Tag);
            if (tmgo <= 0) {
                timer.Stop();
                Ret = DialogRetCode.RetYes;
                Close();
                return;
            }
            // Floor of the remaining whole seconds; for example, 2500 ms left shows 2.
            int i = (int)(tmgo / 1000);
            BtnOk.Content = string.Format(Properties.Resources.Message_OkFmt, i);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e) {
            Ret = DialogRetCode.RetYes;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) {
            Ret = DialogRetCode.RetNo;
            Close();
        }

        private void TitleLayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
