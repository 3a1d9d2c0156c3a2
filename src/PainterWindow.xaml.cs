using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Collections.Generic;
using EasyClassServer.ValvoroControl;

namespace EasyClassServer
{
    public partial class PainterWindow
    {
        /// <summary>
        /// While false, Window_Closing cancels every close request and hides the window through
        /// Show(false) instead, so the window object and its pages survive a close.
        /// </summary>
        private bool ForceClose = false;

        public delegate void ShowEventDelegate(bool bShow);

        /// <summary>
        /// Show invokes this directly with the new visibility each time it actually changes the
        /// window's visibility, so a handler must be attached before Show is first called with a
        /// value that changes it.
        /// </summary>
        public ShowEventDelegate OnShow;

        /// <summary>
        /// Created in the constructor, added hidden to mainLayout and handed to inkCanv.InitContent
        /// once the window has loaded.
        /// </summary>
        private ValvoroControl.SelectBox selectBox;
        /// <summary>
        /// Built before selectBox because the SelectBox constructor receives it together with
        /// inkCanv.
        /// </summary>
        private ValvoroControl.SelectToolbar selectToolbar;
        /// <summary>
        /// Each clock records when its pane last hid by losing focus. A click on the opening button
        /// first takes focus from the pane and hides it, so the button handler then skips reopening
        /// for 200 units of ValvoroUtil.gettime(), and the click closes the pane instead of
        /// flashing it back.
        /// </summary>
        private double MenuHideClock, EraserBarHideClock, BrushPaneHideClock, MorePaneHideClock, PagesHideClock;

        public PainterWindow()
        {
            // InitializeComponent must run first, because every line after it uses named elements
            // such as inkCanv, mainLayout and ThumbnailPane.
            InitializeComponent();

            inkCanv.onModeChanged += onInkCanvModeChanged;
            inkCanv.onTouchEraserProcess += OnTouchEraser;
            // The same cache folder receives the temporary page image that btnExport_Click writes
            // for each PDF page.
            ValvoroUtil.ClearFolder(ValvoroUtil.getCacheFolder(), false);
            selectToolbar = new ValvoroControl.SelectToolbar();
            selectToolbar.Visibility = Visibility.Hidden;
            this.mainLayout.Children.Add(selectToolbar);
            selectBox = new ValvoroControl.SelectBox(this.inkCanv, selectToolbar);
            selectBox.Visibility = Visibility.Hidden;
            this.mainLayout.Children.Add(selectBox);

            // Creating the first page here means Pages holds at least one entry and inkCanv.Page
            // is set before the window is shown.
            InsertPage();
        }

        /// <summary>
        /// Sleeps 100 ms on a pool thread so the UI thread stays free, then queues act on the
        /// window's dispatcher with BeginInvoke. The action therefore runs on the UI thread after
        /// the input that triggered it has been handled. The pane handlers use it to focus a newly
        /// shown pane, and btnMagnifier_Click uses it to open the magnifier.
        /// </summary>
        private void DelayedAction(Action act)
        {
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(100);
                this.Dispatcher.BeginInvoke(act);
            });
        }

        /// <summary>
        /// Kept in the same order as ThumbnailPane.Children, so position i here is thumbnail i
        /// there. OnSelect, OnDelete and ShowPages all map between the two lists by index, so every
        /// insert or remove must touch both.
        /// </summary>
        private List<PainterPage> Pages = new List<PainterPage>();

        private void InsertPage()
        {
            PainterPage p = new PainterPage();
            Pages.Add(p);
            // CreateThumbnail runs while inkCanv.Page is still the page being left, the same order
            // btnPrev_Click and btnNext_Click follow before switching pages.
            inkCanv.CreateThumbnail();
            inkCanv.Page = p;

            ThumbnailItem item = new ThumbnailItem();
            item.SetThumbnail(p.thumbnail);
            // Labels are 1-based and the new page is always appended, so its label equals the new
            // count; with two existing pages the new thumbnail is labelled 3.
            item.SetIndex(Pages.Count);
            item.OnSelect += OnSelect;
            item.OnDelete += OnDelete;
            this.ThumbnailPane.Children.Add(item);
            this.UpdatePageCounter();
        }

        /// <summary>
        /// Finds the clicked item's position in ThumbnailPane and shows the page at the same
        /// position in Pages; if the item is not found, the current page stays as it was.
        /// </summary>
        private void OnSelect(FrameworkElement fe)
        {
            for (int i = 0; i < this.ThumbnailPane.Children.Count; i++)
            {
                if (fe == this.ThumbnailPane.Children[i])
                {
                    this.inkCanv.Page = Pages[i];
                    break;
                }
            }
            UpdatePageCounter();
        }

        /// <summary>
        /// Removes the page whose thumbnail raised the event. If that page is the current one, it
        /// first switches to the previous page, or to the next page when deleting the first. The
        /// only remaining page is never removed. Example: three pages with page 1 current; deleting
        /// page 1 shows Pages[1], removes index 0 from both lists and relabels the rest as 1 and 2.
        /// </summary>
        private void OnDelete(FrameworkElement fe)
        {
            int idx = -1;
            for (int i = 0; i < this.ThumbnailPane.Children.Count; i++)
            {
                if (fe == this.ThumbnailPane.Children[i])
                {
                    idx = i;
                    break;
                }
            }

            // An item that is no longer in the pane leaves everything unchanged.
            if (idx < 0) return;

            int cur = -1;
            for (int i = 0; i < this.Pages.Count; i++)
            {
                if (Pages[i] == inkCanv.Page)
                {
                    cur = i;
                    break;
                }
            }

            // If the canvas shows a page that is not in Pages, nothing is deleted.
            if (cur < 0)
                return;

            // Stays true unless the deleted page is the only one, in which case neither list is
            // touched.
            bool reged = true;
            if (cur == idx)
            {
                if (idx > 0)
                {
                    // The switch happens before RemoveAt, so idx - 1 and idx + 1 still point at
                    // valid entries.
                    inkCanv.Page = Pages[idx - 1];
                }
                else
                {
                    if (Pages.Count > 1)
                        inkCanv.Page = Pages[idx + 1];
                    else
                    {
                        reged = false;
                    }
                }
            }
            if (reged)
            {
                // Removing from both lists at the same index keeps the thumbnail order parallel to
                // Pages.
                this.ThumbnailPane.Children.RemoveAt(idx);
                this.Pages.RemoveAt(idx);
                // Relabels every remaining thumbnail with its new 1-based position, because every
                // item after the removed one shifts down by one.
                for (int i = 0; i < this.ThumbnailPane.Children.Count; i++)
                {
                    (this.ThumbnailPane.Children[i] as ThumbnailItem).SetIndex(i + 1);
                }
            }
            // Runs even when nothing was removed, so the counter always matches the current page.
            UpdatePageCounter();
        }

        /// <summary>
        /// Hides the three bottom panes when a touch erase starts (bStart true) and shows them
        /// again when it ends.
        /// </summary>
        private void OnTouchEraser(bool bStart)
        {
            if (bStart == true)
            {
                this.leftPane.Visibility = Visibility.Hidden;
                this.centerPane.Visibility = Visibility.Hidden;
                this.rightPane.Visibility = Visibility.Hidden;
            }
            else
            {
                this.leftPane.Visibility = Visibility.Visible;
                this.centerPane.Visibility = Visibility.Visible;
                this.rightPane.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Sizes the window and canvas to the primary screen, then places the panes by their
        /// ActualWidth and ActualHeight, which only hold measured sizes once the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Left = 0;
            Top = 0;
            Width = System.Windows.SystemParameters.PrimaryScreenWidth;
            Height = System.Windows.SystemParameters.PrimaryScreenHeight;
            inkCanv.Width = Width;
            inkCanv.Height = Height;
            Canvas.SetLeft(leftPane, 8);
            // Each bottom pane's top is Height - ActualHeight + 8, so the pane runs 8 units past
            // the screen bottom. Example: a height of 1080 and a pane height of 80 give a top of
            // 1008.
            Canvas.SetTop(leftPane, Height - leftPane.ActualHeight + 8);
            Canvas.SetLeft(centerPane, (Width - centerPane.ActualWidth) / 2);
            Canvas.SetTop(centerPane, Height - centerPane.ActualHeight + 8);
            Canvas.SetLeft(rightPane, Width - rightPane.ActualWidth - 8);
            Canvas.SetTop(rightPane, Height - rightPane.ActualHeight + 8);
            Canvas.SetLeft(this.pagesPane, Width - this.pagesPane.ActualWidth - 8);
            Canvas.SetTop(this.pagesPane, 8);

            // Fills the height from the top margin down to the right pane. Example: 1080 - 80 - 8
            // = 992.
            this.pagesPane.Height = this.Height - this.rightPane.ActualHeight - 8;
            this.pagesPane.Visibility = Visibility.Hidden;

            MenuPane.Visibility = Visibility.Hidden;

            BrushPane.Visibility = Visibility.Hidden;
            EraserPane.Visibility = Visibility.Hidden;
            MorePane.Visibility = Visibility.Hidden;
            ImagesPane.Visibility = Visibility.Hidden;
            ShapesPane.Visibility = Visibility.Hidden;
            this.BackgroundPane.Visibility = Visibility.Hidden;
            EraserBar.OnErase += new ToggleSlider.OnEraseDelegate(this.OnErase);

            // selectBox was created in the constructor, so it exists by the time the canvas
            // receives it here.
            inkCanv.InitContent(selectBox);
            this.LoadImages();
        }

        /// <summary>
        /// Adds a 64 by 64 thumbnail, with a 4-unit margin, for each .png or .jpg file found in
        /// data\Images under the application base directory. Extensions are lower-cased before the
        /// comparison, so .PNG is also accepted. A missing folder returns at once, and any
        /// exception ends the loop quietly, keeping the images already added.
        /// </summary>
        private void LoadImages()
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "data\\Images");
            if (folder.Exists == false)
                return;
            try
            {
                foreach (System.IO.FileInfo file in folder.GetFiles())
                {
                    string ext = file.Extension.ToLower();
                    if (ext == ".png" || ext == ".jpg")
                    {
                        Image img = new Image();
                        img.Source = ValvoroUtil.LoadImage(file.FullName);
                        img.Margin = new Thickness(4);
                        img.Width = 64;
                        img.Height = 64;
                        img.MouseLeftButtonDown += new MouseButtonEventHandler(Img_MouseLeftButtonDown);

                        ImagesWrapPanel.Children.Add(img);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Hands the clicked thumbnail's bitmap to the canvas and switches the canvas to emoji
        /// mode, so later input there uses that image.
        /// </summary>
        private void Img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            inkCanv.emojiImageSource = (sender as Image).Source as BitmapSource;
            inkCanv.WorkMode = InkCanvasWorkMode.WorkMode_Emoji;
        }

        /// <summary>
        /// Acts only when the requested state differs from the current one, so repeated calls with
        /// the same value do not raise OnShow again. The else branch covers both Hidden and
        /// Collapsed.
        /// </summary>
        public void Show(bool bShow)
        {
            if (this.Visibility == Visibility.Visible)
            {
                if (bShow == false)
                {
                    this.Visibility = Visibility.Hidden;
                    OnShow(false);
                }
            }
            else
            {
                if (bShow == true)
                {
                    this.Visibility = Visibility.Visible;
                    OnShow(true);
                }
            }
        }

        /// <summary>
        /// Sets width and height to the same BrushSize, so the pen tip is as wide as it is tall;
        /// the sender is expected to be an SZRadioButton.
        /// </summary>
        private void brushSize_Click(object sender, RoutedEventArgs e)
        {
            SZRadioButton radioBtn = sender as ValvoroControl.SZRadioButton;
            inkCanv.DefaultDrawingAttributes.Width = radioBtn.BrushSize;
            inkCanv.DefaultDrawingAttributes.Height = radioBtn.BrushSize;
        }

        /// <summary>
        /// The color comes from the button's Foreground, which is expected to be a SolidColorBrush.
        /// </summary>
        private void brushColor_Click(object sender, RoutedEventArgs e)
        {
            FakeRadioButton radioBtn = sender as ValvoroControl.FakeRadioButton;
            inkCanv.DefaultDrawingAttributes.Color = (radioBtn.Foreground as SolidColorBrush).Color;
        }



        /// <summary>
        /// Toggles MenuPane and places it above leftPane, aligned to its left edge with an 8-unit
        /// gap. Unlike the other panes, it takes focus at once rather than through DelayedAction.
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            if (MenuPane.IsVisible)
            {
                MenuPane.Visibility = Visibility.Hidden;
            }
            else
            {
                // Example: the press on this button takes focus from MenuPane at time T, and
                // MenuPane_LostFocus stores T. The click arrives at T + 50, and 50 is not above
                // 200, so the pane stays closed.
                if (ValvoroUtil.gettime() - MenuHideClock > 200)
                {
                    double left = Canvas.GetLeft(leftPane);
                    double top = Canvas.GetTop(leftPane);
                    Canvas.SetLeft(MenuPane, left);
                    Canvas.SetTop(MenuPane, top - MenuPane.ActualHeight - 8);
                    MenuPane.Visibility = Visibility.Visible;
                    MenuPane.Focus();
                }
            }
        }

        /// <summary>
        /// The three Checked handlers keep cursor, pen and eraser mutually exclusive, and each sets
        /// the matching canvas work mode.
        /// </summary>
        private void btnCursor_Checked(object sender, RoutedEventArgs e)
        {
            inkCanv.WorkMode = InkCanvasWorkMode.WorkMode_Cursor;
            btnPen.IsChecked = false;
            btnEraser.IsChecked = false;
        }

        private void btnPen_Checked(object sender, RoutedEventArgs e)
        {
            inkCanv.WorkMode = InkCanvasWorkMode.WorkMode_Pencil;
            // The null checks let this handler run even while btnCursor or btnEraser is not yet
            // assigned.
            if (btnCursor != null)
            {
                btnCursor.IsChecked = false;
            }
            if (btnEraser != null)
            {
                btnEraser.IsChecked = false;
            }
        }

        private void btnEraser_Checked(object sender, RoutedEventArgs e)
        {
            inkCanv.WorkMode = InkCanvasWorkMode.WorkMode_Eraser;
            btnCursor.IsChecked = false;
            btnPen.IsChecked = false;
        }

        /// <summary>
        /// Toggles MorePane, centered above btnMore with a 16-unit gap. Focus is given 100 ms later
        /// through DelayedAction, so the pane can hide itself on LostFocus.
        /// </summary>
        private void btnMore_Click(object sender, RoutedEventArgs e)
        {
            if (MorePane.IsVisible)
            {
                MorePane.Visibility = Visibility.Hidden;
            }
            else
            {
                if (ValvoroUtil.gettime() - MorePaneHideClock > 200)
                {
                    // Transforms the top center of btnMore into window coordinates. Example: a
                    // center at x = 900 and a pane width of 200 put the pane's left edge at 800.
                    Point p = btnMore.TransformToAncestor(this).Transform(new Point(btnMore.ActualWidth / 2, 0));
                    Canvas.SetLeft(MorePane, p.X - MorePane.ActualWidth / 2);
                    Canvas.SetTop(MorePane, p.Y - MorePane.ActualHeight - 16);
                    MorePane.Visibility = Visibility.Visible;
                    DelayedAction(() =>
                    {
                        MorePane.Focus();
                    });
                }
            }
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            // The loop starts at 1, so on the first page nothing changes apart from the counter
            // refresh.
            for (int i = 1; i < Pages.Count; i++)
            {
                if (inkCanv.Page == Pages[i])
                {
                    inkCanv.CreateThumbnail();
                    inkCanv.Page = Pages[i - 1];
                    break;
                }
            }
            UpdatePageCounter();
        }

        private void btnPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.pagesPane.IsVisible)
            {
                this.pagesPane.Visibility = Visibility.Hidden;
            }
            else
            {
                // ShowPages applies its own hide-clock check, so a click that has just hidden the
                // pages pane does not reopen it.
                ShowPages();
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // The loop stops before the last index, so on the last page nothing changes and no
            // page is created.
            for (int i = 0; i < Pages.Count - 1; i++)
            {
                if (inkCanv.Page == Pages[i])
                {
                    inkCanv.CreateThumbnail();
                    inkCanv.Page = Pages[i + 1];
                    break;
                }
            }
            UpdatePageCounter();
        }

        /// <summary>
        /// Each LostFocus handler hides its pane and stores the time that the matching button
        /// handler compares against.
        /// </summary>
        private void MenuPane_LostFocus(object sender, RoutedEventArgs e)
        {
            MenuPane.Visibility = Visibility.Hidden;
            MenuHideClock = ValvoroUtil.gettime();
        }

        /// <summary>
        /// Runs in the preview pass, before the button's Click handler, so IsChecked still shows
        /// the state from before this click. A click that selects the pen opens nothing, and a
        /// click on the pen while it is already selected toggles BrushPane.
        /// </summary>
        private void btnPen_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (btnPen.IsChecked == true)
            {
                if (BrushPane.IsVisible)
                {
                    BrushPane.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (ValvoroUtil.gettime() - BrushPaneHideClock > 200)
                    {
                        Point p = btnPen.TransformToAncestor(this).Transform(new Point(btnPen.ActualWidth / 2, 0));
                        Canvas.SetLeft(BrushPane, p.X - BrushPane.ActualWidth / 2);
                        Canvas.SetTop(BrushPane, p.Y - BrushPane.ActualHeight - 16);
                        BrushPane.Visibility = Visibility.Visible;
                        DelayedAction(() =>
                        {
                            BrushPane.Focus();
                        });
                    }
                }
            }
        }

        private void BrushPane_LostFocus(object sender, RoutedEventArgs e)
        {
            BrushPane.Visibility = Visibility.Hidden;
            this.BrushPaneHideClock = ValvoroUtil.gettime();
        }

        /// <summary>
        /// Same scheme as the pen: a click on an already selected eraser toggles EraserPane,
        /// positioned and focused like BrushPane.
        /// </summary>
        private void btnEraser_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (btnEraser.IsChecked == true)
            {
                if (EraserPane.IsVisible)
                {
                    EraserPane.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (ValvoroUtil.gettime() - EraserBarHideClock > 200)
                    {
                        Point p = btnEraser.TransformToAncestor(this).Transform(new Point(btnEraser.ActualWidth / 2, 0));
                        Canvas.SetLeft(EraserPane, p.X - EraserPane.ActualWidth / 2);
                        Canvas.SetTop(EraserPane, p.Y - EraserPane.ActualHeight - 16);
                        EraserPane.Visibility = Visibility.Visible;
                        DelayedAction(() =>
                        {
                            EraserPane.Focus();
                        });
                    }
                }
            }
        }

        private void EraserPane_LostFocus(object sender, RoutedEventArgs e)
        {
            EraserPane.Visibility = Visibility.Hidden;
            EraserBarHideClock = ValvoroUtil.gettime();
        }

        /// <summary>
        /// Raised by EraserBar. It clears the canvas, resets the slider to 0 and hides the eraser
        /// pane. It then returns to pencil mode; checking btnPen also unchecks the other tool
        /// buttons through btnPen_Checked.
        /// </summary>
        private void OnErase()
        {
            inkCanv.Clear();
            EraserBar.Pos = 0;
            EraserPane.Visibility = Visibility.Hidden;
            inkCanv.WorkMode = InkCanvasWorkMode.WorkMode_Pencil;
            btnPen.IsChecked = true;
        }

        /// <summary>
        /// Only hides the window through Show(false), which raises OnShow; the window is not
        /// closed.
        /// </summary>
        private void btnQuit_Click(object sender, RoutedEventArgs e)
        {
            MenuPane.Visibility = Visibility.Hidden;
            Show(false);
        }

        private void btnFile_Click(object sender, RoutedEventArgs e)
        {
            MenuPane.Visibility = Visibility.Hidden;
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "Images|*.jpg;*.png;*.bmp;*.jpeg|All File|*.*";
            fileDialog.RestoreDirectory = true;
            fileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            // OpenFile rejects anything outside the image extensions, so a file chosen through the
            // All File filter ends in the failure message.
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (OpenFile(fileDialog.FileName) == false)
                {
                    MessageBox.Show(Properties.Resources.Painter_TipOpenFailed);
                }
            }
        }

        /// <summary>
        /// Compares the suffix from getSuffix against jpg, png, bmp and jpeg, written without a
        /// leading dot, and inserts the image into the current page on a match.
        /// </summary>
        private bool OpenFile(string filePath)
        {
            string ext = ValvoroUtil.getSuffix(filePath);
            if (ext == "jpg" || ext == "png" || ext == "bmp" || ext == "jpeg")
            {
                inkCanv.InsertImage(filePath);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the other panes, it uses &gt;= 200 against the hide clock. It captures the
        /// current page's thumbnail, then relabels every item and refreshes each picture that is
        /// not null. It relies on ThumbnailPane holding at least as many items as Pages.
        /// </summary>
        private void ShowPages()
        {
            if (ValvoroUtil.gettime() - PagesHideClock >= 200)
            {
                this.pagesPane.Visibility = Visibility.Visible;
                this.pagesPane.Focus();
                inkCanv.CreateThumbnail();
                for (int i = 0; i < Pages.Count; i++)
                {
                    ThumbnailItem item = this.ThumbnailPane.Children[i] as ThumbnailItem;
                    item.SetIndex(i + 1);
                    if (Pages[i].thumbnail != null)
                    {
                        item.SetThumbnail(Pages[i].thumbnail);
                    }
                }
            }
        }

        private void pagesPane_LostFocus(object sender, RoutedEventArgs e)
        {
            this.pagesPane.Visibility = Visibility.Hidden;
            this.PagesHideClock = ValvoroUtil.gettime();
        }

        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            inkCanv.Undo();
        }

        /// <summary>
        /// Native PDF writer entry points with the cdecl convention and UTF-16 strings. They are
        /// called in order: CreatePdf returns a handle, AddPage adds one page per image path, and
        /// ClosePdf finishes with the handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PdfLib", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern IntPtr CreatePdf(string filePath);
        [System.Runtime.InteropServices.DllImport("PdfLib", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern void AddPage(IntPtr pdf, string filePath);
        [System.Runtime.InteropServices.DllImport("PdfLib", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern void ClosePdf(IntPtr pdf);

        /// <summary>
        /// Exports every page that has a thumbnail as one page of a PDF. Hyphens stand in for
        /// colons in the default name because Windows file names cannot contain colons.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            MenuPane.Visibility = Visibility.Hidden;
            System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog();
            fileDialog.Filter = "Pdf|*.pdf";
            fileDialog.RestoreDirectory = true;
            fileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            fileDialog.FileName = System.DateTime.Now.ToString("yyyyMMdd HH-mm-ss");
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Refreshes the current page's thumbnail first, so the export includes its latest
                // strokes.
                inkCanv.CreateThumbnail();

                IntPtr pdf = CreatePdf(fileDialog.FileName);
                foreach (PainterPage P in Pages)
                {
                    if (P.thumbnail != null)
                    {
                        // Every page reuses the same temporary file. Each AddPage call finishes
                        // before the next page overwrites it, so each page is read in turn. Pages
                        // without a thumbnail, or whose image fails to save, are skipped.
                        string bmpPath = ValvoroUtil.getCacheFolder() + "\\pdf.png";
                        if (ValvoroUtil.SaveImage(P.thumbnail as BitmapFrame, bmpPath))
                        {
                            AddPage(pdf, bmpPath);
                        }
                    }
                }
                ClosePdf(pdf);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            MenuPane.Visibility = Visibility.Hidden;
            System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog();
            fileDialog.Filter = "Image|*.png";
            fileDialog.RestoreDirectory = true;
            fileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            fileDialog.FileName = System.DateTime.Now.ToString("yyyyMMdd HH-mm-ss");
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Writes only the canvas as it stands now to the chosen PNG file; the other pages
                // are not included.
                inkCanv.Save(fileDialog.FileName);
            }
        }

        private void btnAddPage_Click(object sender, RoutedEventArgs e)
        {
            InsertPage();
        }

        private void MorePane_LostFocus(object sender, RoutedEventArgs e)
        {
            MorePane.Visibility = Visibility.Hidden;
            MorePaneHideClock = ValvoroUtil.gettime();
        }

        private void btnRedo_Click(object sender, RoutedEventArgs e)
        {
            inkCanv.Redo();
        }

        /// <summary>
        /// Positioned above btnMore, like the emoji and background panes, with an 8-unit gap. This
        /// pane has no hide clock; its LostFocus handler only hides it.
        /// </summary>
        private void btnShape_Click(object sender, RoutedEventArgs e)
        {
            ShapesPane.Visibility = Visibility.Visible;

            Point p = btnMore.TransformToAncestor(this).Transform(new Point(btnMore.ActualWidth / 2, 0));
            Canvas.SetLeft(ShapesPane, p.X - ShapesPane.ActualWidth / 2);
            Canvas.SetTop(ShapesPane, p.Y - ShapesPane.ActualHeight - 8);
            ShapesPane.Visibility = Visibility.Visible;
            ShapesPane.Focus();
        }

        private void btnMagnifier_Click(object sender, RoutedEventArgs e)
        {
            MorePane.Visibility = Visibility.Hidden;
            // Storing the hide time makes the 200 check in btnMore_Click skip a reopen right after
            // this click.
            MorePaneHideClock = ValvoroUtil.gettime();
            DelayedAction(() =>
            {
                // The magnifier is created 100 ms later on the dispatcher, after MorePane has been
                // hidden.
                Widgets.Magnifier magnifier = new Widgets.Magnifier();
                magnifier.Show(true, false);
            });
        }

        private void btnClock_Click(object sender, RoutedEventArgs e)
        {
            MorePane.Visibility = Visibility.Hidden;
            MorePaneHideClock = ValvoroUtil.gettime();
            (System.Windows.Application.Current.MainWindow as MainWindow).HourglassWindow.OwnerWindow = this;
            (System.Windows.Application.Current.MainWindow as MainWindow).HourglassWindow.Show();
        }

        private void btnSnapshot_Click(object sender, RoutedEventArgs e)
        {
            MorePane.Visibility = Visibility.Hidden;
            // Visibility is set directly rather than through Show, so OnShow is not raised.
            // ShowDialog blocks until the snapshot widget closes, and the window becomes visible
            // again whatever the result.
            this.Visibility = Visibility.Hidden;
            Widgets.Snapshot widget = new Widgets.Snapshot();
            widget.ShowDialog();
            if (widget.retCode == DialogRetCode.RetOk)
            {
                // Only a RetOk result inserts the captured image, read from widget.snapPath.
                inkCanv.InsertImage(widget.snapPath);
            }
            this.Visibility = Visibility.Visible;
        }

        private void btnEmoji_Click(object sender, RoutedEventArgs e)
        {
            Point p = btnMore.TransformToAncestor(this).Transform(new Point(btnMore.ActualWidth / 2, 0));
            Canvas.SetLeft(ImagesPane, p.X - ImagesPane.ActualWidth / 2);
            Canvas.SetTop(ImagesPane, p.Y - ImagesPane.ActualHeight - 8);
            ImagesPane.Visibility = Visibility.Visible;
            ImagesPane.Focus();
        }

        private void btnBackground_Click(object sender, RoutedEventArgs e)
        {
            this.BackgroundPane.Visibility = Visibility.Visible;

            Point p = btnMore.TransformToAncestor(this).Transform(new Point(btnMore.ActualWidth / 2, 0));
            Canvas.SetLeft(BackgroundPane, p.X - BackgroundPane.ActualWidth / 2);
            Canvas.SetTop(BackgroundPane, p.Y - BackgroundPane.ActualHeight - 8);
            this.BackgroundPane.Visibility = Visibility.Visible;
            this.BackgroundPane.Focus();
        }

        private void ImagesPane_LostFocus(object sender, RoutedEventArgs e)
        {
            ImagesPane.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows "current / total" with a 1-based current page, or 0 if the canvas page is not in
        /// Pages. Below 10 pages the spaced form is used: page 2 of 3 reads "2 / 3", while page 5
        /// of 12 reads "5/12".
        /// </summary>
        private void UpdatePageCounter()
        {
            int cur_page = 0;
            for (int i = 0; i < Pages.Count; i++)
            {
                if (inkCanv.Page == Pages[i])
                {
                    cur_page = i + 1;
                    break;
                }
            }
            string summary;

            if (Pages.Count < 10)
                summary = string.Format("{0} / {1}", cur_page, Pages.Count);
            else
                summary = string.Format("{0}/{1}", cur_page, Pages.Count);
            this.btnPage.Text = summary;
        }

        private void BK_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Takes the canvas background from the clicked swatch's Fill brush.
            inkCanv.Background = (sender as System.Windows.Shapes.Rectangle).Fill;
        }

        private void ShapesPane_LostFocus(object sender, RoutedEventArgs e)
        {
            ShapesPane.Visibility = Visibility.Hidden;
        }

        private void BackgroundPane_LostFocus(object sender, RoutedEventArgs e)
        {
            BackgroundPane.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Maps the clicked element to a shape type. An unmatched sender keeps the previous
        /// CurShape but still switches the canvas to shape mode.
        /// </summary>
        private void Shape_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender == shapeLine)
            {
                inkCanv.CurShape = ShapeType.S_Line;
            }
            else if (sender == shapeRectangle)
            {
                inkCanv.CurShape = ShapeType.S_Rectangle;
            }
            else if (sender == shapeEllipse)
            {
                inkCanv.CurShape = ShapeType.S_Ellipse;
            }
            inkCanv.WorkMode = InkCanvasWorkMode.WorkMode_Shape;
        }

        /// <summary>
        /// Keeps the tool buttons in step with mode changes reported by the canvas. Checking a
        /// button also runs its Checked handler, which sets the same mode again and unchecks the
        /// other two. Every other mode, such as emoji or shape, unchecks all three.
        /// </summary>
        private void onInkCanvModeChanged(InkCanvasWorkMode mode)
        {
            switch (mode)
            {
                case InkCanvasWorkMode.WorkMode_Cursor:
                    btnCursor.IsChecked = true;
                    break;
                case InkCanvasWorkMode.WorkMode_Pencil:
                    btnPen.IsChecked = true;
                    break;
                case InkCanvasWorkMode.WorkMode_Eraser:
                    btnEraser.IsChecked = true;
                    break;
                default:
                    btnCursor.IsChecked = false;
                    btnPen.IsChecked = false;
                    btnEraser.IsChecked = false;
                    break;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ForceClose == false)
            {
                e.Cancel = true;
                Show(false);
            }
        }

        /// <summary>
        /// The three Click handlers set IsChecked back to true after every click, so a click on the
        /// tool that is already active leaves it checked.
        /// </summary>
        private void btnCursor_Click(object sender, RoutedEventArgs e)
        {
            btnCursor.IsChecked = true;
        }

        private void btnEraser_Click(object sender, RoutedEventArgs e)
        {
            btnEraser.IsChecked = true;
        }

        private void btnPen_Click(object sender, RoutedEventArgs e)
        {
            btnPen.IsChecked = true;
        }
    }
}
