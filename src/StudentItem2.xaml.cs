/*
 * A WPF control showing one student's index, name, photo and a formatted elapsed time, each pushed
 * to its on-screen element when the matching property changes. Its reward button adds a point to
 * the student's score, then disables itself and shows a bonus layout for about a second before
 * restoring both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading.Tasks;
using System.Threading;

namespace EasyClassServer
{
    public partial class StudentItem2 : UserControl
    {
        public StudentItem2()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Starts at 0, so assigning 0 first leaves TBIndex untouched.
        /// </summary>
        private int _index = 0;
        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    this.TBIndex.Text = value.ToString();
                }
            }
        }

        private Student _Student = null;
        public Student Student
        {
            get { return _Student; }
            set
            {
                if (_Student != value)
                {
                    _Student = value;
                    // A null student leaves the previous name and photo on screen.
                    if (_Student != null)
                    {
                        this.TBName.Text = _Student.Name;
                        this.IMG.Source = _Student.Photo;
                    }
                }
            }
        }

        private long _TimeDelta = 0;
        public long TimeDelta
        {
            get { return _TimeDelta; }
            set
            {
                if (_TimeDelta != value)
                {
                    _TimeDelta = value;
                    // The value is read as milliseconds and the remainder shown in hundredths,
                    // e.g. 12345 gives 12'34", 5000 gives 5', and anything under 10 gives empty
                    // text.
                    int s = (int)(_TimeDelta / 1000);
                    int ms = (int)((_TimeDelta % 1000) / 10);
                    string txt = "";
                    if (s != 0)
                    {
                        txt = txt + s.ToString()+"'";
                    }
                    if (ms != 0)
                    {
                        txt = txt + ms.ToString() + "\"";
                    }
                    TBClock.Text = txt;
                }
            }
        }


        private void BtnReward_Click(object sender, RoutedEventArgs e)
        {
            this.Student.Score += 1;
            this.BtnReward.IsEnabled = false;
            this.BonusLayout.Visibility = Visibility.Visible;
            // The sleep runs off the UI thread so the window stays responsive; the controls are
            // then reset through the Dispatcher because only the UI thread may touch them.
            Task.Run(() =>
            {
                Thread.Sleep(1000);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.BtnReward.IsEnabled = true;
                    this.BonusLayout.Visibility = Visibility.Hidden;
                }));
            });

        }
    }

}
