/*
 * Shows a full-screen overlay with a frozen screenshot of the primary screen as the canvas
 * background, and a movable, resizable area that displays a crop of that screenshot enlarged by
 * ZoomFactor, or at its own scale in spotlight mode. Show(true) captures the screen before the
 * window becomes visible, then starts a one-shot timer that draws the first crop. Canvas drags
 * move the area, corner, edge and ring handles resize it, and touch pinches scale it. Most of
 * these paths end by assigning MagnifierCenterPoint, whose setter clamps the area into the window
 * and calls UpdateMagnifierContent, which copies the crop and moves the toolbar beside the area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EasyClassServer.Widgets
{
    public partial class Magnifier : Window
    {
        /// <summary>
        /// While this is false, Window_Closing cancels any close and only hides the window.
        /// </summary>
        private bool _forceClose = false;

        /// <summary>
        /// Screenshot loaded by CaptureScreen and reset to null on hide; CropRect and
        /// UpdateMagnifierContent do nothing useful while it is null.
        /// </summary>
        private BitmapImage image = null;
        /// <summary>
        /// Set while a left-button drag that moves the area runs on the canvas.
        /// </summary>
        private bool Dragging = false;
        private bool CornerDragging = false;
        /// <summary>
        /// Shared by the four straight edges and the round ring, since only one of these can be
        /// pressed at a time.
        /// </summary>
        private bool BorderDragging = false;
        /// <summary>
        /// Pointer position in window coordinates at the press; each move applies the total offset
        /// from here to the state saved at the press, not the offset from the previous move.
        /// </summary>
        private Point DragPoint;
        /// <summary>
        /// Area bounds saved at the press of a resize handle; new edges are computed from these.
        /// </summary>
        private Rect _LastRect;
        /// <summary>
        /// Area center saved at the press, used by moving and by ring resizing.
        /// </summary>
        private Point _LastCenter;
        /// <summary>
        /// Minimum size kept by edge and corner resizing; pinch and ring resizing use their own
        /// literal 200.
        /// </summary>
        private const double MINWIDTH = 200;
        private const double MINHEIGHT = 200;

        /// <summary>
        /// Ratio of shown size to captured size: with 2, an area 960 units wide shows 480 units of
        /// the screenshot.
        /// </summary>
        private double _zoomFactor = 2;
        private bool _IsRound;
        /// <summary>
        /// Starts true, matching the light mask fill; the setter is not run for this initial value.
        /// </summary>
        private bool _IsBulbOn = true;

        /// <summary>
        /// Single-shot timer that defers the first render after the window is shown.
        /// </summary>
        private DispatcherTimer timer;

        public Magnifier()
        {
            // Sizes the window to the primary screen and centers the area at half size, e.g.
            // 1920x1080 gives a 960x540 area at (480, 270); Mask covers the whole window.
            this.InitializeComponent();
            this.Left = 0;
            this.Top = 0;
            this.Width = SystemParameters.PrimaryScreenWidth;
            this.Height = SystemParameters.PrimaryScreenHeight;

            this.MagnifierWindow.Width = this.Width / 2;
            this.MagnifierWindow.Height = this.Height / 2;
            Canvas.SetLeft(this.MagnifierWindow, this.Width / 4);
            Canvas.SetTop(this.MagnifierWindow, this.Height / 4);

            Canvas.SetLeft(this.Mask, 0);
            Canvas.SetTop(this.Mask, 0);
            this.Mask.Width = this.Width;
            this.Mask.Height = this.Height;
            // Created here but started only by Show.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += Timer_Tick;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping first means each Start from Show yields exactly one deferred render.
            timer.Stop();
            UpdateMagnifierContent();
        }

        /// <summary>
        /// The setter has no side effects, so callers must re-render themselves after changing the
        /// zoom.
        /// </summary>
        private double ZoomFactor
        {
            get { return _zoomFactor; }
            set
            {
                if (_zoomFactor != value)
                {
                    _zoomFactor = value;
                }
            }
        }

        /// <summary>
        /// Reads the center from the area's Canvas.Left/Top plus half its size.
        /// </summary>
        private Point MagnifierCenterPoint
        {
            get
            {
                double left = Canvas.GetLeft(this.MagnifierWindow);
                double top = Canvas.GetTop(this.MagnifierWindow);
                return new Point(left + this.MagnifierWindow.Width / 2, top + this.MagnifierWindow.Height / 2);
            }
            // Clamps the center so the area stays inside the window, places the area from it and
            // re-renders. Example: window 1920, area 960 wide limits the center X to 480..1440, so
            // a center of 100 puts Left at 0.
            set
            {
                Point p = value;
                double cX = p.X;
                double cY = p.Y;

                double halfWidth = this.MagnifierWindow.Width / 2;
                double halfHeight = this.MagnifierWindow.Height / 2;

                // When the area is wider than the window, the inner min gives less than halfWidth
                // and the outer max wins, so Left becomes 0.
                cX = ValvoroUtil.max(ValvoroUtil.min(cX, this.Width - halfWidth), halfWidth);
                cY = ValvoroUtil.max(ValvoroUtil.min(cY, this.Height - halfHeight), halfHeight);

                Canvas.SetLeft(this.MagnifierWindow, cX - halfWidth);
                Canvas.SetTop(this.MagnifierWindow, cY - halfHeight);
                UpdateMagnifierContent();
            }
        }

        /// <summary>
        /// Current area bounds in window coordinates, from the Canvas attached properties and the
        /// area's size.
        /// </summary>
        private Rect MagnifierRect
        {
            get
            {
                double left = Canvas.GetLeft(this.MagnifierWindow);
                double top = Canvas.GetTop(this.MagnifierWindow);

                return new Rect(left, top, this.MagnifierWindow.Width, this.MagnifierWindow.Height);
            }
        }

        /// <summary>
        /// Pixel rectangle of the screenshot to show in the area, or Int32Rect.Empty without a
        /// screenshot.
        /// </summary>
        private Int32Rect CropRect
        {
            get
            {
                if (image == null)
                {
                    return Int32Rect.Empty;
                }
                int imageWidth = image.PixelWidth;
                int imageHeight = image.PixelHeight;

                Rect selectedRect = MagnifierRect;

                // Maps the area's position so its full travel covers the whole capture. At Left 0
                // the crop starts at 0, and with the area against the right edge the crop ends at
                // the right edge. Example: Width 1920, area 960, zoom 2 gives Left in 0..960,
                // actualX = Left * 1440 / 960, so Left 960 crops 1440..1920.
                // An area as wide or as high as the window has no travel and crops from 0.
                double actualX = selectedRect.Width < this.Width ? selectedRect.Left * (this.Width - selectedRect.Width / ZoomFactor) / (this.Width - selectedRect.Width) : 0;
                double actualY = selectedRect.Height < this.Height ? selectedRect.Top * (this.Height - selectedRect.Height / ZoomFactor) / (this.Height - selectedRect.Height) : 0;
                // Converts window units to image pixels by the ratio of PixelWidth to window
                // width, so a screenshot with more pixels than window units is still cropped in
                // the right place.
                int x = (int)(actualX * imageWidth / this.Width);
                int y = (int)(actualY * imageHeight / this.Height);

                // The crop is the area's size divided by the zoom, in pixels: area 960, zoom 2,
                // window and image both 1920 gives 480 pixels.
                int w = (int)(selectedRect.Width * imageWidth / (this.Width * ZoomFactor));
                int h = (int)(selectedRect.Height * imageHeight / (this.Height * ZoomFactor));

                return new Int32Rect(x, y, w, h);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Copies the whole primary screen with GDI+ into a bitmap, saves it as a PNG in the cache
        /// folder, loads it back as a BitmapImage and sets it as the canvas background, so the
        /// overlay shows a frozen desktop under the area.
        /// </summary>
        private void CaptureScreen()
        {
            try
            {

                // Uses the screen bounds from Windows Forms, which may differ from the WPF window
                // size; CropRect scales between the two.
                int captureWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                int captureHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                using (System.Drawing.Bitmap screenBitmap = new System.Drawing.Bitmap(captureWidth, captureHeight))
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(screenBitmap))
                    {
                        g.CopyFromScreen(0, 0, 0, 0, new System.Drawing.Size(captureWidth, captureHeight));
                    }

                    // Each capture overwrites the same file.
                    string filename = ValvoroUtil.getCacheFolder() + @"\capture-desktop.png";
                    screenBitmap.Save(filename);

                    image = ValvoroUtil.LoadImage(filename);
                    canv.Background = new ImageBrush(image);
                }
            }
            catch (Exception ex)
            {
                // On failure the error is only logged, and image keeps its previous value, which
                // after a hide is null, so nothing is drawn.
                App.log.Error(ex);
            }
        }

        /// <summary>
        /// Renders the area: copies the CropRect pixels out of the screenshot into a new bitmap,
        /// sets it as MagnifierContent.Source and repositions the toolbar.
        /// </summary>
        private void UpdateMagnifierContent()
        {
            if (image == null)
            {
                return;
            }

            Int32Rect cropRect = CropRect;
            // Bytes per row: 32 bits per pixel and a crop 480 wide give 1920 bytes, and the buffer
            // holds Height rows of that.
            int stride = image.Format.BitsPerPixel * cropRect.Width / 8;
            byte[] pixels = new byte[cropRect.Height * stride];

            // Extract the pixels being magnified
            image.CopyPixels(cropRect, pixels, stride, 0);

            // Create new image which contains the magnified image
            BitmapSource magnifiedImage = BitmapSource.Create(cropRect.Width, cropRect.Height,
                          0, 0, PixelFormats.Bgr32, null, pixels, stride);

            // Set the new image of MagnifierBrush
            MagnifierContent.Source = magnifiedImage;

            // The toolbar follows the area after every render, so moving or resizing the area also
            // moves the toolbar.
            SetToolbarPos(Canvas.GetLeft(this.MagnifierWindow), Canvas.GetTop(this.MagnifierWindow));
        }

        /// <summary>
        /// Puts the toolbar to the right of the area if it fits inside the window, else to its
        /// left, bottom-aligned with the area. Example: window 1920, toolbar 60, area at 1400 and
        /// 500 wide ends at 1900, which is not below 1860, so the toolbar goes to 1340.
        /// </summary>
        private void SetToolbarPos(double l, double t)
        {
            if (l + this.MagnifierWindow.Width < this.Width - this.toolbar.ActualWidth)
            {
                Canvas.SetLeft(this.toolbar, l + this.MagnifierWindow.Width);
            }
            else
            {
                Canvas.SetLeft(this.toolbar, l - this.toolbar.ActualWidth);
            }

            // When the area alone is wider than the window minus the toolbar, the toolbar sits
            // inside the area's right edge instead.
            if (this.MagnifierWindow.Width > this.Width - this.toolbar.ActualWidth)
            {
                Canvas.SetLeft(this.toolbar, l + this.MagnifierWindow.Width - this.toolbar.ActualWidth);
            }
            Canvas.SetTop(this.toolbar, t + this.MagnifierWindow.Height - this.toolbar.ActualHeight);
        }

        /// <summary>
        /// Shows in spotlight mode (zoom 1, round, dark mask) or magnifier mode (zoom 2, rectangle,
        /// light mask), or hides.
        /// </summary>
        public void Show(bool bshow, bool bSpotlight = false)
        {
            if (bshow)
            {
                // Captures only when becoming visible, so calling Show(true) while shown switches
                // mode on the same screenshot.
                if (!this.IsVisible)
                {
                    // The capture runs while the overlay is still hidden, so the overlay is not in
                    // its own screenshot.
                    CaptureScreen();
                    this.Visibility = System.Windows.Visibility.Visible;
                    this.timer.Start();
                }
                if (bSpotlight)
                {
                    this.ZoomFactor = 1;
                    SetDefaultSpotlight();
                }
                else
                {
                    this.ZoomFactor = 2;
                    SetDefaultMagnifier();
                }
            }
            else
            {
                if (this.IsVisible)
                {
                    this.Visibility = System.Windows.Visibility.Hidden;
                    // Dropping the screenshot makes the next show capture afresh.
                    this.image = null;
                }
            }
        }

        private void canv_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move and up events coming to the canvas when the pointer
            // leaves it.
            this.canv.CaptureMouse();
            this.Dragging = true;
            DragPoint = e.GetPosition(this);
            _LastCenter = MagnifierCenterPoint;
        }

        private void canv_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.canv.ReleaseMouseCapture();
            this.Dragging = false;
        }

        private void canv_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.Dragging && e.LeftButton == MouseButtonState.Pressed)
            {
                Point newPoint = e.GetPosition(this);
                Vector delta = Point.Subtract(newPoint, DragPoint);
                // Moves the center by the pointer's total offset since the press; the setter
                // clamps and re-renders.
                MagnifierCenterPoint = _LastCenter + delta;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Show(false);
        }

        private void btnBulb_Click(object sender, RoutedEventArgs e)
        {
            IsBulbOn = !IsBulbOn;
        }

        /// <summary>
        /// Starts a corner resize; marking the event handled keeps the press from bubbling further.
        /// </summary>
        private void corner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).CaptureMouse();
            DragPoint = e.GetPosition(this);
            _LastRect = MagnifierRect;

            this.CornerDragging = true;
            e.Handled = true;
        }

        private void corner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).ReleaseMouseCapture();
            this.CornerDragging = false;
            e.Handled = true;
        }

        /// <summary>
        /// Each corner moves its two adjacent edges by the pointer offset while the opposite edges
        /// stay put, keeping at least MINWIDTH by MINHEIGHT inside the window. Example for
        /// ltCorner: Left 300, Right 900 and a move of +500 gives 800, capped at 900-200 = 700, so
        /// the width becomes 200.
        /// </summary>
        private void corner_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.CornerDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                Point newPoint = e.GetPosition(this);
                double sLeft, sRight, sTop, sBottom;
                if (sender == ltCorner)
                {
                    sLeft = _LastRect.Left + (newPoint.X - DragPoint.X);
                    sTop = _LastRect.Top + (newPoint.Y - DragPoint.Y);
                    sRight = _LastRect.Right;
                    sBottom = _LastRect.Bottom;

                    sLeft = ValvoroUtil.max(0, ValvoroUtil.min(sLeft, sRight - MINWIDTH));
                    sTop = ValvoroUtil.max(0, ValvoroUtil.min(sTop, sBottom - MINHEIGHT));
                }
                else if (sender == rtCorner)
                {
                    sLeft = _LastRect.Left;
                    sTop = _LastRect.Top + (newPoint.Y - DragPoint.Y);
                    sRight = _LastRect.Right + (newPoint.X - DragPoint.X);
                    sBottom = _LastRect.Bottom;

                    sTop = ValvoroUtil.max(0, ValvoroUtil.min(sTop, sBottom - MINHEIGHT));
                    sRight = ValvoroUtil.max(sLeft + MINWIDTH, ValvoroUtil.min(sRight, this.Width));
                }
                else if (sender == lbCorner)
                {
                    sLeft = _LastRect.Left + (newPoint.X - DragPoint.X);
                    sTop = _LastRect.Top;
                    sRight = _LastRect.Right;
                    sBottom = _LastRect.Bottom + (newPoint.Y - DragPoint.Y);

                    sLeft = ValvoroUtil.max(0, ValvoroUtil.min(sLeft, sRight - MINWIDTH));
                    sBottom = ValvoroUtil.max(sTop + MINHEIGHT, ValvoroUtil.min(sBottom, this.Height));
                }
                else if (sender == rbCorner)
                {
                    sLeft = _LastRect.Left;
                    sTop = _LastRect.Top;
                    sRight = _LastRect.Right + (newPoint.X - DragPoint.X);
                    sBottom = _LastRect.Bottom + (newPoint.Y - DragPoint.Y);

                    sRight = ValvoroUtil.max(sLeft + MINWIDTH, ValvoroUtil.min(sRight, this.Width));
                    sBottom = ValvoroUtil.max(sTop + MINHEIGHT, ValvoroUtil.min(sBottom, this.Height));
                }
                else
                {
                    sLeft = _LastRect.Left;
                    sRight = _LastRect.Right;
                    sTop = _LastRect.Top;
                    sBottom = _LastRect.Bottom;
                }

                Canvas.SetLeft(this.MagnifierWindow, sLeft);
                Canvas.SetTop(this.MagnifierWindow, sTop);
                this.MagnifierWindow.Width = sRight - sLeft;
                this.MagnifierWindow.Height = sBottom - sTop;
                // Assigning the center after the size re-clamps the area into the window and
                // renders it.
                MagnifierCenterPoint = new Point((sLeft + sRight) / 2, (sTop + sBottom) / 2);
                e.Handled = true;
            }
        }

        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).CaptureMouse();
            DragPoint = e.GetPosition(this);
            _LastRect = MagnifierRect;
            this.BorderDragging = true;
            e.Handled = true;
        }

        private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).ReleaseMouseCapture();
            this.BorderDragging = false;
            e.Handled = true;
        }

        /// <summary>
        /// Moves only the pressed edge by the pointer offset, with the same size and window limits
        /// as the corners; the area is then placed from the new center.
        /// </summary>
        private void border_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.BorderDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                Point newPoint = e.GetPosition(this);
                double sLeft = _LastRect.Left;
                double sTop = _LastRect.Top;
                double sRight = _LastRect.Right;
                double sBottom = _LastRect.Bottom;
                if (sender == tBorder)
                {
                    sTop = _LastRect.Top + (newPoint.Y - DragPoint.Y);
                    sTop = ValvoroUtil.max(0, ValvoroUtil.min(sTop, sBottom - MINHEIGHT));
                }
                else if (sender == bBorder)
                { 
                    sBottom = _LastRect.Bottom + (newPoint.Y - DragPoint.Y);
                    sBottom = ValvoroUtil.max(sTop + MINHEIGHT, ValvoroUtil.min(sBottom, this.Height));
                }
                else if (sender == lBorder)
                {
                    sLeft = _LastRect.Left + (newPoint.X - DragPoint.X);
                    sLeft = ValvoroUtil.max(0, ValvoroUtil.min(sLeft, sRight - MINWIDTH));
                }
                else if (sender == rBorder)
                {
                    sRight = _LastRect.Right + (newPoint.X - DragPoint.X);
                    sRight = ValvoroUtil.max(sLeft + MINWIDTH, ValvoroUtil.min(sRight, this.Width));
                }

                this.MagnifierWindow.Width = (sRight - sLeft);
                this.MagnifierWindow.Height = (sBottom - sTop);
                MagnifierCenterPoint = new Point((sRight + sLeft) / 2, (sTop + sBottom) / 2);
                
                e.Handled = true;
            }
        }

        /// <summary>
        /// Cycles the zoom 2, 4, 1, 2: doubling 4 gives 8, which resets to 1. Spotlight's 1 goes to
        /// 2.
        /// </summary>
        private void btnZoomFactor_Click(object sender, RoutedEventArgs e)
        {
            this.ZoomFactor *= 2;
            if (this.ZoomFactor > 4)
            {
                this.ZoomFactor = 1;
            }
            UpdateMagnifierContent();
        }

        private void btnShape_Click(object sender, RoutedEventArgs e)
        {
            IsRound = !IsRound;
        }

        /// <summary>
        /// Touch manipulation is limited to scaling, so pinches resize but do not pan or rotate.
        /// </summary>
        private void MagnifierWindow_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            e.Mode = ManipulationModes.Scale;
        }

        private void MagnifierWindow_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Scales each side by the pinch factor, keeping each between 200 and the window's
            // size.
            double newW = this.MagnifierWindow.Width * e.DeltaManipulation.Scale.X;
            double newH = this.MagnifierWindow.Height * e.DeltaManipulation.Scale.Y;
            newW = ValvoroUtil.min(ValvoroUtil.max(newW, 200), this.Width);
            newH = ValvoroUtil.min(ValvoroUtil.max(newH, 200), this.Height);
            
            this.MagnifierWindow.Width = newW;
            this.MagnifierWindow.Height = newH;
            // Left and Top are unchanged, so the area grows from its top-left corner; re-assigning
            // the center read back here keeps that position but re-clamps it into the window and
            // renders.
            Point p = MagnifierCenterPoint;
            MagnifierCenterPoint = p;
            // A round area is squared again and its circular clip follows the new size.
            if (IsRound)
                IsRound = true;
        }

        private void MagnifierWindow_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Turns a close into a hide unless _forceClose is set.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_forceClose)
            {
                e.Cancel = true;
                Show(false);
            }
        }

        #region (更多设置)
        /// <summary>
        /// Round mode hides the corner and edge handles, shows the ring, squares the area to its
        /// smaller side (960x540 becomes 540x540) and clips it to a circle; rectangle mode restores
        /// the handles and removes the clip but keeps the square size.
        /// </summary>
        public bool IsRound
        {
            get { return _IsRound; }
            set
            {
                this._IsRound = value;
                if (_IsRound)
                {
                    this.CircleBorder.Visibility = System.Windows.Visibility.Visible;
                    this.ltCorner.Visibility = System.Windows.Visibility.Hidden;
                    this.rtCorner.Visibility = System.Windows.Visibility.Hidden;
                    this.lbCorner.Visibility = System.Windows.Visibility.Hidden;
                    this.rbCorner.Visibility = System.Windows.Visibility.Hidden;
                    this.lBorder.Visibility = System.Windows.Visibility.Hidden;
                    this.rBorder.Visibility = System.Windows.Visibility.Hidden;
                    this.tBorder.Visibility = System.Windows.Visibility.Hidden;
                    this.bBorder.Visibility = System.Windows.Visibility.Hidden;

                    double sMin = ValvoroUtil.min(this.MagnifierWindow.Width, this.MagnifierWindow.Height);
                    this.MagnifierWindow.Width = sMin;
                    this.MagnifierWindow.Height = sMin;
                    // Re-assigning the current center re-clamps the shrunk area and renders it.
                    MagnifierCenterPoint = MagnifierCenterPoint;
                    this.MagnifierWindow.Clip = new EllipseGeometry(new Rect(0, 0, sMin, sMin));
                }
                else
                {
                    this.CircleBorder.Visibility = System.Windows.Visibility.Hidden;
                    this.ltCorner.Visibility = System.Windows.Visibility.Visible;
                    this.rtCorner.Visibility = System.Windows.Visibility.Visible;
                    this.lbCorner.Visibility = System.Windows.Visibility.Visible;
                    this.rbCorner.Visibility = System.Windows.Visibility.Visible;
                    this.lBorder.Visibility = System.Windows.Visibility.Visible;
                    this.rBorder.Visibility = System.Windows.Visibility.Visible;
                    this.tBorder.Visibility = System.Windows.Visibility.Visible;
                    this.bBorder.Visibility = System.Windows.Visibility.Visible;
                    this.MagnifierWindow.Clip = null;
                }
            }
        }

        /// <summary>
        /// Sets the fill of the mask over the screen: on is a light dark tint, off is almost opaque
        /// black, so mainly the area stays visible.
        /// </summary>
        public bool IsBulbOn
        {
            get { return _IsBulbOn; }
            set
            {
                this._IsBulbOn = value;
                if (_IsBulbOn)
                {
                    this.Mask.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#60000000"));
                }
                else
                {
                    this.Mask.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f7000000"));
                }
            }
        }
        #endregion

        /// <summary>
        /// Centers a square whose side is 0.66 of the window height, e.g. 712.8 on a 1080 screen;
        /// IsRound then clips it and renders, and the bulb goes off to darken the rest.
        /// </summary>
        private void SetDefaultSpotlight()
        {
            this.MagnifierWindow.Clip = null;
            this.MagnifierWindow.Width = this.Height * 0.66;
            this.MagnifierWindow.Height = this.Height * 0.66;
            Canvas.SetLeft(this.MagnifierWindow, (this.Width - this.MagnifierWindow.Width) / 2);
            Canvas.SetTop(this.MagnifierWindow, (this.Height - this.MagnifierWindow.Height) / 2);

            IsRound = true;
            IsBulbOn = false;
        }

        /// <summary>
        /// Centers an area 0.66 of the window in each direction, in rectangle mode with the light
        /// mask.
        /// </summary>
        private void SetDefaultMagnifier()
        {
            this.MagnifierWindow.Clip = null;
            this.MagnifierWindow.Width = this.Width * 0.66;
            this.MagnifierWindow.Height = this.Height * 0.66;
            Canvas.SetLeft(this.MagnifierWindow, (this.Width - this.MagnifierWindow.Width) / 2);
            Canvas.SetTop(this.MagnifierWindow, (this.Height - this.MagnifierWindow.Height) / 2);

            IsRound = false;
            IsBulbOn = true;
        }

        /// <summary>
        /// Saves the center, bounds and press point that the ring resize measures from.
        /// </summary>
        private void CircleBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).CaptureMouse();
            _LastCenter = MagnifierCenterPoint;
            _LastRect = MagnifierRect;
            DragPoint = e.GetPosition(this);
            // Shares BorderDragging with the straight edges, so the ring uses the same on/off flag.
            this.BorderDragging = true;
            e.Handled = true;
        }

        private void CircleBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).ReleaseMouseCapture();
            this.BorderDragging = false;
            e.Handled = true;
        }

        /// <summary>
        /// Resizes the round area about its fixed center by the change in the pointer's distance
        /// from that center.
        /// </summary>
        private void CircleBorder_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.BorderDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                Point newPoint = e.GetPosition(this);
                Vector LastVec = Point.Subtract(_LastCenter, DragPoint);
                Vector NowVec = Point.Subtract(_LastCenter, newPoint);

                double deltaLen = NowVec.Length - LastVec.Length;
                // Diameter changes by twice the radius change: a pointer 300 from the center at
                // the press and 350 now adds 100, with a floor of 200.
                double newWH = ValvoroUtil.max(_LastRect.Width + deltaLen * 2.0, 200);

                double limitL = _LastCenter.X;
                double limitT = _LastCenter.Y;
                double limitR = this.Width - _LastCenter.X;
                double limitB = this.Height - _LastCenter.Y;

                // Then caps the diameter at twice the center's distance to the nearest window edge
                // minus 24, so the circle stays inside with a margin; this cap comes last, so near
                // an edge it can go below 200, e.g. a center 150 from the left edge allows at most
                // 276.
                newWH = ValvoroUtil.min(newWH, ValvoroUtil.min(limitL, ValvoroUtil.min(limitT, ValvoroUtil.min(limitR, limitB))) * 2 - 24);

                this.MagnifierWindow.Width = this.MagnifierWindow.Height = newWH;

                MagnifierCenterPoint = _LastCenter;
                this.MagnifierWindow.Clip = new EllipseGeometry(new Rect(0, 0, newWH, newWH));
            }
            // Marked handled even when no ring drag is active.
            e.Handled = true;
        }
    }
}
