/*
 * Converts a bool into a WPF Visibility value and back. False becomes Collapsed or Hidden,
 * depending on CollapseWhenInvisible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EasyClassServer {
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class BoolToVisibilityConverter : IValueConverter {

        /// <summary>
        /// The parameterless constructor, which XAML uses, collapses by default, so hidden elements
        /// give up their layout space.
        /// </summary>
        public BoolToVisibilityConverter() : this(true) { }

        public BoolToVisibilityConverter(bool collapsewhenInvisible) {
            CollapseWhenInvisible = collapsewhenInvisible;
        }

        public bool CollapseWhenInvisible {
            get; set;
        }

        public Visibility FalseVisible {
            get {
                // Collapsed frees layout space; Hidden keeps the space but draws nothing.
                return CollapseWhenInvisible ? Visibility.Collapsed : Visibility.Hidden;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A null binding value leaves the element visible rather than throwing on the cast
            // below.
            if (value == null) {
                return Visibility.Visible;
            }
            return (bool)value ? Visibility.Visible : FalseVisible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value == null) {
                return true;
            }
            // Only Visible maps back to true, so Hidden and Collapsed both become false.
            return (Visibility)value == Visibility.Visible;
        }
    }
}
