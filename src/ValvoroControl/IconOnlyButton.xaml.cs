/*
 * A Button whose look comes from a style keyed to its own type, with a Text property and an icon.
 * A caller sets IconImageUri as a string. Its change callback builds a BitmapImage from that
 * string and writes it to IconImage, which is the property a template can bind to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EasyClassServer.ValvoroControl
{
    public partial class IconOnlyButton : Button
    {
        /// <summary>
        /// WPF does not run the change callback for the empty-string default, so no image is loaded
        /// until a value is actually assigned. The string is parsed as a relative or absolute URI.
        /// Any error from Uri or BitmapImage is thrown again to the code that set the property.
        /// </summary>
        public static readonly DependencyProperty IconImageUriProperty =
            DependencyProperty.Register("IconImageUri", typeof(string), typeof(IconOnlyButton), new UIPropertyMetadata(string.Empty,
                new PropertyChangedCallback((o, e) =>
                {
                    try
                    {
                        Uri uri = new Uri((string)e.NewValue, UriKind.RelativeOrAbsolute);
                        if (uri != null)
                        {
                            IconOnlyButton owner = o as IconOnlyButton;
                            BitmapImage image = new BitmapImage(uri);

                            owner.SetValue(IconOnlyButton.IconImageProperty, image);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        throw ex;                       
                    }
                })));

        /// <summary>
        /// This property is set by the IconImageUri callback, but it can also be assigned directly,
        /// which skips the URI step.
        /// </summary>
        public static readonly DependencyProperty IconImageProperty =
            DependencyProperty.Register("IconImage", typeof(BitmapImage), typeof(IconOnlyButton));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(IconOnlyButton));

        static IconOnlyButton()
        {
            // Overriding the default style key makes WPF look up a theme style for IconOnlyButton
            // rather than using Button's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconOnlyButton), new FrameworkPropertyMetadata(typeof(IconOnlyButton)));
        }

        public string IconImageUri
        {
            get
            {
                return (string)GetValue(IconImageUriProperty);
            }
            set
            {
                SetValue(IconImageUriProperty, value);
                
            }
        }

        public BitmapImage IconImage
        {
            get
            {
                return (BitmapImage)GetValue(IconImageProperty);
            }
            set
            {
                SetValue(IconImageProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
    }
}
