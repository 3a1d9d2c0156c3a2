/*
 * Shows a selectable student tile whose name turns yellow and whose selection mask appears while
 * it is selected. A left click toggles IsSelected, which updates the look through SetSelected and
 * then raises the bubbling IsSelectChanged routed event so an enclosing element can react. Calling
 * SetSelected directly changes the look without raising the event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer
{
    /// <summary>
    /// StudentItem6.xaml 的交互逻辑
    /// </summary>
    public partial class StudentItem6 : UserControl
    {
        /// <summary>
        /// Because the event bubbles, a parent container can subscribe once and receive it from
        /// every tile inside it.
        /// </summary>
        public static readonly RoutedEvent IsSelectChangedEvent = EventManager.RegisterRoutedEvent("IsSelectChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StudentItem6));

        public Student Student
        {
            get { return _Student; }
            set
            {
                _Student = value;
                IMG.Source = _Student.Photo;
                TBName.Text = _Student.Name;
            }
        }
        Student _Student;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                // The event is raised only when the value actually changes, so setting the current
                // value again raises nothing.
                if(_IsSelected != value)
                {
                    SetSelected(value);
                    this.RaiseEvent(new RoutedEventArgs(IsSelectChangedEvent, this));
                }
            }
        }
        bool _IsSelected;

        public void SetSelected(bool b)
        {
            this._IsSelected = b;
            TBName.Foreground = _IsSelected ? Br2 : Br1;
            SelectMask.Visibility = _IsSelected ? Visibility.Visible : Visibility.Hidden;
        }

        public StudentItem6(Student stu)
        {
            InitializeComponent();
            this.Student = stu;
        }
        public StudentItem6()
        {
            InitializeComponent();
        }
        public event RoutedEventHandler IsSelectChanged
        {
            add { AddHandler(IsSelectChangedEvent, value); }
            remove { RemoveHandler(IsSelectChangedEvent, value); }
        }

        /// <summary>
        /// These brushes are static, so every tile shares the same two instances instead of
        /// creating its own.
        /// </summary>
        private static SolidColorBrush Br2 = new SolidColorBrush(Colors.Yellow);
        private static SolidColorBrush Br1 = new SolidColorBrush(Colors.White);

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsSelected = !IsSelected;
        }
    }
}
