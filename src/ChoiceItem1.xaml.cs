/*
 * Shows one lettered answer option. Its Index sets the label letter, and AllowDelete shows or
 * hides the delete button. A click on that button raises a bubbling Removed event, which a parent
 * must handle, because the control never removes itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EasyClassServer
{
    /// <summary>
    /// ChoiceItem1.xaml 的交互逻辑
    /// </summary>
    public partial class ChoiceItem1 : UserControl
    {
        int _Index;

        /// <summary>
        /// Maps a zero-based index to a capital letter: 0 gives "A" and 2 gives "C". Any index
        /// outside 0 to 25 throws IndexOutOfRangeException.
        /// </summary>
        public static string GetChar(int index)
        {
            return "ABCDEFGHIJKLMNOPQRSTUVWXYZ"[index].ToString();
        }

        /// <summary>
        /// 选项索引
        /// </summary>
        public int Index
        {
            get { return _Index; }
            set
            {
                // Only a changed value rewrites the label. Setting 0 on a new control, where
                // _Index already starts at 0, leaves the label untouched.
                if (_Index != value)
                {
                    _Index = value;
                    TBLabel.Text = GetChar(_Index);
                }
            }
        }

        bool _AllowDelete;

        /// <summary>
        /// 是否允许删除
        /// </summary>
        public bool AllowDelete
        {
            get { return _AllowDelete; }
            set
            {
                _AllowDelete = value;
                // Hidden rather than Collapsed keeps the button's space in the layout.
                BtnDel.Visibility = _AllowDelete ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public static readonly RoutedEvent RemovedEvent =
            EventManager.RegisterRoutedEvent("Removed",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChoiceItem1));

        /// <summary>
        /// 在【可接受的选项】中删除此选项时触发
        /// </summary>
        public event RoutedEventHandler Removed
        {
            add { this.AddHandler(RemovedEvent, value); }
            remove { this.RemoveHandler(RemovedEvent, value); }
        }

        public ChoiceItem1()
        {
            InitializeComponent();
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RemovedEvent, this));
        }
    }
}
