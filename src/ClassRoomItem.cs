/*
 * Shows one classroom as an editable name with select and delete buttons, and writes name edits
 * back to the ClassRoom object. Typing updates ClassRoom.Name. For every room except the public
 * class, the PropertyChanged subscription then passes the changed room to
 * DatabaseTunnel.DataBaseInst.OnClassRoomChanged, and the name is mirrored into ClassName when it
 * is the current class. Select and delete clicks are only forwarded to the OnSelect and OnDelete
 * delegates, and IsSelected drives the toggle state and the name colour.
 */
using EasyClassServer.ValvoroControl;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace EasyClassServer
{
    public partial class ClassRoomItem : UserControl
    {
        /// <summary>
        /// Backing store for IsSelected; it is registered without metadata, so its default is
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(ClassRoomItem));

        /// <summary>
        /// Bubbling routed event; the SelectChanged accessors below attach and detach handlers on
        /// it.
        /// </summary>
        public static readonly RoutedEvent SelectChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ClassRoomItem));

        private ClassRoom _cr;

        public ClassRoom CR
        {
            get
            {
                return _cr;
            }
        }

        public delegate void OnSelectDelegate(ClassRoomItem item, ClassRoom cr);
        public OnSelectDelegate OnSelect = (a, b) => { };

        public delegate void OnDeleteDelegate(ClassRoomItem item, ClassRoom cr);
        public OnDeleteDelegate OnDelete = (a, b) => { };

        public ClassRoomItem(ClassRoom cr)
        {
            InitializeComponent();
            _cr = cr;
            TBName.Text = _cr.Name;
            // The public class is fixed: its name is read-only, it cannot be deleted, and no
            // PropertyChanged handler is attached, so its name changes never reach
            // OnClassRoomChanged from here.
            if (_cr.Id == DatabaseTunnel.publicClassId)
            {
                TBName.IsReadOnly = true;
                BtnDel.Visibility = Visibility.Collapsed;
            }else
            {
                _cr.PropertyChanged += CR_PropertyChanged;
            }
        }

        private void CR_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Name")
            {
                DatabaseTunnel.DataBaseInst.OnClassRoomChanged(sender as ClassRoom);
            }
        }

        private void TBName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Guards against the event firing before the named control or _cr is set, for example
            // while InitializeComponent loads the markup.
            if (TBName != null && _cr != null)
            {
                _cr.Name = TBName.Text;
                if(DatabaseTunnel.DataBaseInst.ClassId == _cr.Id)
                {
                    DatabaseTunnel.DataBaseInst.ClassName = _cr.Name;
                }
            }
        }

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            OnSelect(this, _cr);
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            OnDelete(this, _cr);
        }

        public bool IsSelected
        {
            set {
                this.SetValue(IsSelectedProperty, value);
                // Calling SetValue directly bypasses this setter, so the button and colour update
                // only when the value is assigned through IsSelected.
                BtnSelect.IsChecked = value;

                // New brushes are created on each assignment: blue when selected, gray otherwise.
                SolidColorBrush blueBrush = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#2c84ff")));
                SolidColorBrush grayBrush = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#b6b9be")));
                TBName.Foreground = value ? blueBrush : grayBrush;
            }
            get {
                return (bool)this.GetValue(IsSelectedProperty);
            }
        }
        //----------------Event--------------------
        public event RoutedEventHandler SelectChanged
        {
            add { this.AddHandler(SelectChangedEvent, value); }
            remove { this.RemoveHandler(SelectChangedEvent, value); }
        }
    }
}
