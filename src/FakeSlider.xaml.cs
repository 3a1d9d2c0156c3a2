/*
 * Code-behind for a slider-like control whose Value (clamped to 0–1) positions a thumb, fills the
 * track and shows a whole-number percentage label. Clicking the thumb marks the control selected.
 * On the first switch to selected it raises the bubbling Selected event, and the thumb and fill
 * turn from Br1 to Br2. It also carries a tag text, an Index and its own copy of a student list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyClassServer {
    /// <summary>
    /// FakeSlider.xaml 的交互逻辑
    /// </summary>
    public partial class FakeSlider : UserControl {
        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FakeSlider));

        double _Value = 0;
        /// <summary>
        /// A plain integer stored for callers; nothing in this class reads it.
        /// </summary>
        public int Index { get; set; } = 0;

        public double Value {
            get { return _Value; }
            set {
                // The change check compares the raw, unclamped value, so 1.5 and then 2 both
                // redraw at 1.
                if (_Value != value) {
                    _Value = System.Math.Max(0, System.Math.Min(value, 1));
                    // The thumb's travel is the track width less its own width, so at Value 1 it
                    // sits flush with the right end. Example: track 200, thumb 20, Value 0.5 gives
                    // thumb left 90, fill width 100 and label "50%".
                    double wid = Track.ActualWidth - Thumb.ActualWidth;
                    TrackFill.Width = Track.ActualWidth * _Value;
                    Canvas.SetLeft(Thumb, wid * _Value);
                    // The cast truncates, so 0.999 shows as 99%.
                    Label.Text = string.Format($"{(int)(_Value * 100)}%");
                }
            }
        }

        public string StrTag {
            get { return TBTag.Text; }
            set {
                TBTag.Text = value;
            }
        }

        List<Student> _Students = new List<Student>();
        public List<Student> Students {
            get { return _Students; }
            // Copies the items into the existing list instead of keeping the caller's list, so
            // later changes to the source list are not reflected here.
            set {
                _Students.Clear();
                foreach (var item in value) {
                    _Students.Add(item);
                }
            }
        }

        public FakeSlider() {
            InitializeComponent();
        }

        bool _IsSelected = false;
        public bool IsSelected {
            get {
                return _IsSelected;
            }
            // Selected fires only on a change from false to true. The brushes are reapplied on
            // every set, even when the value does not change.
            set {
                if (_IsSelected != value) {
                    _IsSelected = value;
                    if (_IsSelected) {
                        this.RaiseEvent(new RoutedEventArgs(SelectedEvent, this));
                    }
                }
                SolidColorBrush br = _IsSelected ? Br2 : Br1;
                Thumb.Background = TrackFill.Background = br;
            }
        }
        /// <summary>
        /// Br1 colours the unselected state and Br2 the selected state.
        /// </summary>
        SolidColorBrush Br1 = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6DB5FF"));
        SolidColorBrush Br2 = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FD9727"));
        private void Thumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            IsSelected = true;
        }
        public event RoutedEventHandler Selected {
            add { this.AddHandler(SelectedEvent, value); }
            remove { this.RemoveHandler(SelectedEvent, value); }
        }
    }
}
