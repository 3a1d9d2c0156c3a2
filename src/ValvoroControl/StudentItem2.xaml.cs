/*
 * A compact, name-only student entry whose selection toggles on each left click. A change in
 * selection shows a check image and an orange circle, then raises the bubbling SelectChanged
 * routed event. Clicked is raised before the toggle, so its handlers still see the old Selected
 * value. Assigning a non-null AttachObj turns the name blue, and null turns it black.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// StudentItem2.xaml 的交互逻辑
    /// </summary>
    public partial class StudentItem2 : UserControl
    {
        Student _stu;
        public Student Stu
        {
            get{
                return _stu;
            }
        }
        /// <summary>
        /// A null student throws before InitializeComponent runs; only the name is shown.
        /// </summary>
        public StudentItem2(Student stu)
        {
            if (stu == null)
            {
                throw new Exception("null exception");
            }
            InitializeComponent();

            this.NameCtrl.Text = stu.Name;
            this._stu = stu;
        }
       
        bool _selected = false;
        public bool Selected
        {
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    SelIMG.Visibility = _selected ? Visibility.Visible : Visibility.Hidden;
                    Ell.Fill = _selected ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fd9727")) : new SolidColorBrush(Colors.Transparent);

                    // The event is raised only when the value actually changes, and after the
                    // visuals have been updated.
                    this.RaiseEvent(new RoutedEventArgs(SelectChangedEvent, this));
                }
            }
            get
            {
                return _selected;
            }
        }
        
        /// <summary>
        /// Both events bubble, so a parent panel can subscribe once and handle every item, using
        /// the event's source to tell which item it came from.
        /// </summary>
        public static readonly RoutedEvent SelectChangedEvent = EventManager.RegisterRoutedEvent("SelectChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StudentItem2));
        public static readonly RoutedEvent ClickedEvent = EventManager.RegisterRoutedEvent("Clicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StudentItem2));
        public event RoutedEventHandler SelectChanged
        {
            add { this.AddHandler(SelectChangedEvent, value); }
            remove { this.RemoveHandler(SelectChangedEvent, value); }
        }
        public event RoutedEventHandler Clicked
        {
            add { this.AddHandler(ClickedEvent, value); }
            remove { this.RemoveHandler(ClickedEvent, value); }
        }
        /// <summary>
        /// The value is stored without being inspected; only whether it is null affects the name
        /// colour.
        /// </summary>
        object _AttachObj = null;
        public object AttachObj
        {
            set
            {
                _AttachObj = value;
                if (_AttachObj == null)
                {
                    this.NameCtrl.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    this.NameCtrl.Foreground = new SolidColorBrush(Colors.Blue);
                }
            }
            get
            {
                return _AttachObj;
            }
        }
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicked goes first and the toggle second, so SelectChanged follows Clicked on every
            // click.
            this.RaiseEvent(new RoutedEventArgs(ClickedEvent, this));

            Selected = !Selected;
        }
    }

}
