/*
 * Draws a bar chart in which each HistogramChartData entry becomes a column showing its item
 * count, a bar and its label, and reports clicks on the bars. Assigning ChartData rebuilds every
 * column in StackLayout from the control's current size. Each bar carries its data item in Tag,
 * which the mouse handlers use. A left-button press captures the mouse on a bar and sets a flag.
 * The matching release records the bar and its data in SelectedElement and SelectedData, then
 * raises the bubbling Clicked routed event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EasyClassServer
{
    public partial class HistogramChart : UserControl
    {
        public HistogramChart()
        {
            InitializeComponent();
        }

        private List<HistogramChartData> _ChartData;
        public List<HistogramChartData> ChartData
        {
            get
            {
                return _ChartData;
            }
            // The setter both stores the list and redraws it, so widths and heights come from
            // ActualWidth and ActualHeight at the moment of assignment.
            set
            {
                this._ChartData = value;
                // Finds the largest item count, which becomes the full bar height.
                int max = int.MinValue;
                foreach (var item in _ChartData)
                {
                    max = Math.Max(max, item.Data.Count);
                }

                int count = _ChartData.Count;
                // Each column gets an equal share of the width, and its bar is drawn at half that
                // width.
                double width = this.ActualWidth / count;
                double wwidth = width * 0.5;
                double height = this.ActualHeight - 48;

                // Clears old columns so that each assignment replaces the chart rather than adding
                // to it.
                StackLayout.Children.Clear();

                for (int i = 0; i < _ChartData.Count; i++)
                {
                    var item = _ChartData[i];
                    StackPanel sp = new StackPanel();
                    sp.Width = width;
                    sp.VerticalAlignment = VerticalAlignment.Bottom;
                    // An entry with no items gets only its label, with no count text and no bar.
                    if (item.Data.Count > 0)
                    {
                        TextBlock number = new TextBlock();
                        number.Text = item.Data.Count.ToString();
                        number.FontSize = 16;
                        number.TextAlignment = TextAlignment.Center;
                        sp.Children.Add(number);

                        Rectangle r = new Rectangle();
                        r.Width = wwidth;
                        r.HorizontalAlignment = HorizontalAlignment.Center;
                        // The height scales linearly against max: with ActualHeight 248, max 10
                        // and a count of 5, the bar is 5 * 200 / 10 = 100 high.
                        r.Height = item.Data.Count * height / max;
                        // Colors repeat in order: the eighth column (i = 7) uses the first color
                        // again.
                        r.Fill = new SolidColorBrush(MyColors[i % MyColors.Length]);
                        sp.Children.Add(r);

                        // The Tag lets the mouse-up handler recover the data item for this bar.
                        r.Tag = item;
                        r.MouseLeftButtonDown += R_MouseLeftButtonDown;
                        r.MouseLeftButtonUp += R_MouseLeftButtonUp;
                    }
                    TextBlock label = new TextBlock();
                    label.Text = item.Label;
                    label.FontSize = 16;
                    label.TextAlignment = TextAlignment.Center;
                    sp.Children.Add(label);
                    StackLayout.Children.Add(sp);
                }
            }
        }


        private static Color[] MyColors =
        {
            (Color)ColorConverter.ConvertFromString("#828dd4"),//紫藤
            (Color)ColorConverter.ConvertFromString("#f58e1e"),//橙
            (Color)ColorConverter.ConvertFromString("#50c0e1"),//天蓝
            (Color)ColorConverter.ConvertFromString("#d482c5"),//粉紫
            (Color)ColorConverter.ConvertFromString("DarkBlue"),//深蓝
            (Color)ColorConverter.ConvertFromString("LightGreen"),//浅绿
            (Color)ColorConverter.ConvertFromString("LightGray")//浅灰
        };


        public static readonly RoutedEvent ClickedEvent = EventManager.RegisterRoutedEvent("Clicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HistogramChart));
        public event RoutedEventHandler Clicked
        {
            add { this.AddHandler(ClickedEvent, value); }
            remove { this.RemoveHandler(ClickedEvent, value); }
        }

        HistogramChartData _SelectedData;
        public HistogramChartData SelectedData { get { return _SelectedData; } }
        FrameworkElement _SelectedElement;
        public FrameworkElement SelectedElement { get { return _SelectedElement; } }
        /// <summary>
        /// Set on a press over a bar and cleared once a click is reported.
        /// </summary>
        bool _MouseDown = false;

        private void R_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releases the capture taken on press in every case, even when no click is reported.
            e.MouseDevice.Capture(null);
            if (_MouseDown)
            {
                _SelectedElement = sender as FrameworkElement;
                _SelectedData = _SelectedElement.Tag as HistogramChartData;
                RaiseEvent(new RoutedEventArgs(ClickedEvent, this));
                _MouseDown = false;
            }
        }

        private void R_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement obj = sender as FrameworkElement;
            // Capturing the bar routes the matching button release to this same rectangle, even if
            // the pointer has moved off it.
            e.MouseDevice.Capture(obj);
            _MouseDown = true;
        }
    }
}
