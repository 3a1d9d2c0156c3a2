/*
 * Shows one student's name, photo and a time readout, with a reward button that adds one point to
 * the student's score and briefly shows a bonus layout. Setting Student fills in the name and
 * photo, and setting TimeDelta, a count of milliseconds, rewrites the clock text. The constructor
 * also sets aStar's Fps to 25 and its Path to a folder under the application's base directory.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace EasyClassServer
{
    /// <summary>
    /// StudentItem3.xaml 的交互逻辑
    /// </summary>
    public partial class StudentItem3 : UserControl
    {
        Student _Student;
        public Student Student
        {
            get { return _Student; }
            set
            {
                if(_Student != value)
                {
                    _Student = value;
                    if(_Student != null)
                    {
                        TBName.Text = _Student.Name;
                        IMG.Source = _Student.Photo;
                    }
                }
            }
        }

        long _TimeDelta;
        public long TimeDelta
        {
            get { return _TimeDelta; }
            set
            {
                if(_TimeDelta != value)
                {
                    _TimeDelta = value;
                    // Splits the milliseconds into whole seconds and hundredths, leaving out any
                    // part that is zero: 12345 gives 12'34", 500 gives 50", 1005 gives 1', and 0
                    // leaves the clock empty.
                    int s = (int)(_TimeDelta / 1000);
                    int ms = (int)((_TimeDelta % 1000) / 10);
                    string tt = "";
                    if (s != 0)
                    {
                        tt += s.ToString() + "'";
                    }
                    if (ms != 0)
                    {
                        tt += ms.ToString() + "\"";
                    }
                    TBClock.Text = tt;
                }
            }
        }

        public StudentItem3()
        {
            InitializeComponent();

            aStar.Fps = 25;
            aStar.Path = AppDomain.CurrentDomain.BaseDirectory + "/data/apng/抢答第一";
        }

        private void BtnReward_Click(object sender, RoutedEventArgs e)
        {
            this.Student.Score += 1;
            this.BtnReward.IsEnabled = false;
            this.BonusLayout.Visibility = Visibility.Visible;
            // The one-second pause runs on a pool thread so the UI stays responsive. BeginInvoke
            // then returns to the UI thread, the only thread allowed to touch these controls, to
            // re-enable the button and hide the bonus.
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(1000);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.BtnReward.IsEnabled = true;
                    this.BonusLayout.Visibility = Visibility.Collapsed;
                }));
            });
        }
    }
}
