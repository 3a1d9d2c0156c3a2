/*
 * A student card that shows a name, a photo and a clock string built from a millisecond TimeDelta,
 * with a reward button that adds one point to the student's score and shows the bonus layout for
 * one second.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EasyClassServer
{
    /// <summary>
    /// StudentItem4.xaml 的交互逻辑
    /// </summary>
    public partial class StudentItem4 : UserControl
    {
        Student _Student;
        public Student Student
        {
            get { return _Student; }
            set
            {
                // Assigning the same student again does nothing. Assigning null stores the null
                // but leaves the previous name and photo on screen.
                if (_Student != value)
                {
                    _Student = value;
                    if (_Student != null)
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
                if (_TimeDelta != value)
                {
                    _TimeDelta = value;
                    int s = (int)(_TimeDelta / 1000);
                    // The remainder is divided by 10, so the second part counts hundredths of a
                    // second: 2070 ms gives 2'7", not 2'70".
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

        public StudentItem4()
        {
            InitializeComponent();
        }

        private void BtnReward_Click(object sender, RoutedEventArgs e)
        {
            this.Student.Score += 1;
            // The button stays disabled until the delayed callback re-enables it, so repeat clicks
            // cannot add more points while the bonus is showing.
            this.BtnReward.IsEnabled = false;
            this.BonusLayout.Visibility = Visibility.Visible;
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
