/*
 * A result row showing a student's photo, name and answer time, where the time is given in
 * milliseconds and shown as seconds and hundredths.
 */
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer
{
    /// <summary>
    /// StudentItem1.xaml 的交互逻辑
    /// </summary>
    public partial class StudentItem1 : UserControl
    {
        public StudentItem1(Student stu, int timeDelta)
        {
            InitializeComponent();
            Stu = stu;
            TimeDelta = timeDelta;
        }

        public StudentItem1()
        {
            InitializeComponent();
        }

        Student _Stu;
        public Student Stu
        {
            get
            {
                return _Stu;
            }
            set
            {
                // Photo and name are refreshed only when a different Student instance is assigned.
                if (_Stu != value)
                {
                    _Stu = value;
                    IMG.Source = _Stu.Photo;
                    TBName.Text = _Stu.Name;
                }
            }
        }

        int _TimeDelta;
        public int TimeDelta
        {
            get
            {
                return _TimeDelta;
            }
            set
            {
                _TimeDelta = value;
                // For example, 12345 ms gives s = 12 and ms = 345 / 10 = 34, displayed as 12'34".
                int s = _TimeDelta / 1000;
                int ms = (_TimeDelta % 1000) / 10;
                TBTime.Text = string.Format("{0}'{1}\"", s, ms);
            }
        }
    }
}
