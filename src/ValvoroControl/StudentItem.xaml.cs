/*
 * A card that shows a student's photo and name and reports clicks and selection changes through
 * the delegate fields. When Dragable is set, pressing on the photo captures the mouse. Moving past
 * the system drag distance then starts a move drag-and-drop that carries the control itself.
 * Selection draws a border, and IsRound clips the photo to a circle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// StudentItem.xaml 的交互逻辑
    /// </summary>
    public partial class StudentItem : UserControl
    {
        public delegate void StudentItemClickDelegate(StudentItem item);
        public delegate void SelectChangedDelegate(StudentItem item, bool selected);

        Point _dragpos;
        bool _draging;
        Student _stu;
        public Student Stu
        {
            get{
                return _stu;
            }
        }
        /// <summary>
        /// A null student throws before InitializeComponent. Photo and Name are copied once, so
        /// later changes to the student do not appear on the card.
        /// </summary>
        public StudentItem(Student stu)
        {
            if (stu == null)
            {
                throw new Exception("null exception");
            }
            InitializeComponent();
            this.ImageCtrl.Source = stu.Photo; 
            this.NameCtrl.Text = stu.Name;
            this._stu = stu;
        }
        bool _dragable = false;
        public bool Dragable
        {
            set
            {
                _dragable = value;
            }
            get
            {
                return _dragable;
            }
        }
        bool _selected = false;
        public bool Selected
        {
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    // The border is 2 when selected and 0 when not. SelectChanged fires only on a
                    // real change, so setting the same value again is silent.
                    MainLayout.BorderThickness = new Thickness(_selected?2:0);
                    SelectChanged(this, _selected);
                }
            }
            get
            {
                return _selected;
            }
        }

        bool _IsRound = false;
        public bool IsRound
        {
            set
            {
                if (_IsRound != value)
                {
                    _IsRound = value;
                    // The clip is a fixed 84 by 84 circle at the image's top-left corner.
                    ImageCtrl.Clip = _IsRound ? new EllipseGeometry(new Rect(0,0,84,84)) : null;
                }
            }
            get
            {
                return _IsRound;
            }
        }


        Color _TextColor = Colors.Black;
        public Color TextColor
        {
            set
            {
                if (_TextColor != value)
                {
                    _TextColor = value;
                    NameCtrl.Foreground = new SolidColorBrush(_TextColor);
                }
            }
            get{
                return _TextColor;
            }
        }
        public StudentItemClickDelegate ItemClicked = delegate(StudentItem a){};
        public SelectChangedDelegate SelectChanged = delegate(StudentItem a, bool b){};

        private void ImageCtrl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Dragable)
            {
                // Capturing the mouse keeps move and up events coming to the photo after the
                // pointer leaves it. _dragpos is taken relative to the root, the same frame used
                // in the move handler.
                e.MouseDevice.Capture(ImageCtrl);
                _dragpos = e.GetPosition(null);
            }
        }

        private void ImageCtrl_MouseMove(object sender, MouseEventArgs e)
        {
            // _draging blocks a second drag from starting while DoDragDrop, which runs until the
            // drop ends, is still in progress.
            if (e.LeftButton == MouseButtonState.Pressed && !_draging &&Dragable)
            {
                Point MouseNow = e.GetPosition(null);
                if (Math.Abs(MouseNow.X - _dragpos.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance 
                 || Math.Abs(MouseNow.Y - _dragpos.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance)
                {
                    _draging = true;
                    // The data object holds this control under the format "StudentItemData", so
                    // drop targets must ask for the same format name.
                    DataObject ImageData = new DataObject("StudentItemData", this);
                    DragDrop.DoDragDrop(this, ImageData, DragDropEffects.Move);
                    _draging = false;
                }
            }
        }

        private void ImageCtrl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Dragable)
                e.MouseDevice.Capture(null);
        }

        /// <summary>
        /// This also runs when the press lands on the photo, because the photo handler does not
        /// mark the event handled. A drag therefore also raises ItemClicked.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ItemClicked(this);
        }

  
    }
}
