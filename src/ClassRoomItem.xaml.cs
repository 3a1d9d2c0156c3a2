using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EasyClassServer
{
    public partial class ClassRoomItem : UserControl
    {
        private ClassRoom _cr;
        public ClassRoom CR
        {
            get { return _cr; }
        }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ClassRoomItem));

        /// <summary>
        /// Button state and text colour follow only when assigned through this property. Bindings
        /// or direct SetValue calls bypass this setter.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set
            {
                SetValue(IsSelectedProperty, value);

                BtnSelect.IsChecked = value;

                var colorSelected = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fd9727"));
                var colorUnselect = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333333"));
                TBName.Foreground = value ? colorSelected : colorUnselect;

            }
        }



        public static readonly RoutedEvent SelectChangedEvent = EventManager.RegisterRoutedEvent("SelectChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ClassRoomItem));

        public event RoutedEventHandler SelectChanged
        {
            add
            {
                AddHandler(SelectChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectChangedEvent, value);
            }
        }

        public delegate void OnSelectDelegate(ClassRoomItem item, ClassRoom cr);
        /// <summary>
        /// Empty default delegates let the click handlers call these without a null check.
        /// </summary>
        public OnSelectDelegate OnSelect = delegate{};

        public delegate void OnDeleteDelegate(ClassRoomItem item, ClassRoom cr);
        public OnDeleteDelegate OnDelete = delegate {};



        public ClassRoomItem(ClassRoom cr)
        {
            InitializeComponent();
            _cr = cr;
            TBName.Text = _cr.Name;
            // The shared class cannot be renamed or deleted.
            if(_cr.Id == DataManager.publicClassId)
            {
                TBName.IsReadOnly = true;
                BtnDel.Visibility = Visibility.Collapsed;
            }
            else
                _cr.PropertyChanged += CR_PropertyChanged;
        }

        private void CR_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "Name":
                    break;
            }
        }

        private void TBName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Guards against TextChanged firing before the fields are set. Setting the text in the
            // constructor also lands here, but writes back the same name, so nothing changes.
            if(TBName != null && _cr != null)
            {
                _cr.Name = TBName.Text;
                // Keeps the current class name in DataManager in step while the teacher types a
                // new one.
                if (DataManager.Inst.ClassId == _cr.Id)
                    DataManager.Inst.ClassName = _cr.Name;
            }
        }

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            OnSelect(this, this._cr);
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            OnDelete(this,this._cr);
        }
    }
}
