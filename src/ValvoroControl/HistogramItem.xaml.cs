/*
 * Displays one coloured bar with a label and a count, and reports a click as a selection. The bar
 * colour comes from a fixed palette chosen by the constructor's index. Data holds a caller object
 * for handlers to read back. A left-button release waits briefly, then runs on the control's
 * dispatcher, where it marks the item selected and invokes OnSelect with it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// HistogramItem.xaml 的交互逻辑
    /// </summary>
    public partial class HistogramItem : UserControl
    {
        public const double TITLEHEIGHT = 36;

        /// <summary>
        /// The constructor indexes this palette directly, so its index must be 0 through 6; any
        /// other value throws IndexOutOfRangeException.
        /// </summary>
        private static Color[] MyColors = new Color[]
        {
            (Color)ColorConverter.ConvertFromString("#828dd4"),
            (Color)ColorConverter.ConvertFromString("#f58e1e"),
            (Color)ColorConverter.ConvertFromString("#50c0e1"),
            (Color)ColorConverter.ConvertFromString("#d482c5"),
            (Color)ColorConverter.ConvertFromString("DarkBlue"),
            (Color)ColorConverter.ConvertFromString("LightGreen"),
            (Color)ColorConverter.ConvertFromString("LightGray")
        };

        public delegate void OnSelectDelegate(HistogramItem hist,bool bSelected);
        /// <summary>
        /// Starts as an empty delegate, so the item can invoke OnSelect without a null check when
        /// nobody has subscribed.
        /// </summary>
        public OnSelectDelegate OnSelect = delegate(HistogramItem a, bool b) { };
        SolidColorBrush NormalBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("LightGreen"));
        SolidColorBrush SelectedBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Coral"));
        public bool selected = false;

        public object Data = null;

        public HistogramItem(string label, int counter,object data,int index)
        {
            InitializeComponent();

            Label = label;
            Counter = counter;
            this.Data = data;

            this.RCFill.Fill = new SolidColorBrush(MyColors[index]);

            // A zero count hides the counter. Hidden, unlike Collapsed, keeps its layout space, so
            // bars with and without counts stay aligned.
            if (counter == 0)
            {
                CounterLayout.Visibility = Visibility.Hidden;
            }
        }

        public string Label
        {
            set
            {
                this.tbLabel.Text = value;
            }
            get
            {
                return this.tbLabel.Text;
            }
        }

        public int Counter
        {
            set
            {
                this.TBCounter.Text = value.ToString();
            }
            get
            {
                // The count is stored only as text and parsed back here, so int.Parse throws if
                // TBCounter's text has been changed to something that is not an integer.
                return int.Parse(TBCounter.Text);
            }
        }

        /// <summary>
        /// Only stores the flag and changes nothing on screen; the release handler is the place
        /// that reports a selection.
        /// </summary>
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                if (selected != value)
                {
                    selected = value;
                }

            }
        }
        /// <summary>
        /// Sleeps 100 ms on a thread-pool thread and then queues act on this control's dispatcher,
        /// so act runs on the UI thread after the current mouse event has finished.
        /// </summary>
        private void DelayedAction(Action act)
        {
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(100);

                this.Dispatcher.BeginInvoke(act, null);
            });
        }
        private void RCFill_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        
        /// <summary>
        /// Selection only ever turns on here. After the delay, each release sets Selected to true
        /// and passes true to OnSelect.
        /// </summary>
        private void RCFill_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DelayedAction(()=>{

                Selected = true;
                OnSelect(this, selected);
            });

            
        }
    }
}
