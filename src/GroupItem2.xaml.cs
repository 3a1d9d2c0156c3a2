/*
 * Shows a student group as a group toggle button above a panel of selectable StudentItem6 entries.
 * The constructor builds one entry for each member id that StudentRoster.Inst resolves to a
 * non-null student. Selection flows both ways: toggling the group button selects or clears every
 * entry, and each entry change updates the button so it is checked only while all entries are
 * selected. Both paths raise the bubbling IsAllSelectedChanged event, and Selected returns the
 * students whose entries are currently selected.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer {
    /// <summary>
    /// GroupItem2.xaml 的交互逻辑
    /// </summary>
    public partial class GroupItem2 : UserControl {
        private StudentGroup _group = null;
        public StudentGroup Group { get { return _group; } }
        /// <summary>
        /// Builds a new list on every read, in panel order, so callers get a snapshot.
        /// </summary>
        public List<Student> Selected {
            get {
                List<Student> lst = new List<Student>();
                // The foreach casts every child to StudentItem6, so the panel must hold only those
                // items.
                foreach (StudentItem6 item in StudentPanel.Children) {
                    if (item.IsSelected) lst.Add(item.Student);
                }
                return lst;
            }
        }
        public GroupItem2(StudentGroup g) {
            InitializeComponent();
            BtnSelected.Content = g.GroupName;
            _group = g;
            foreach (var item in g.Member) {
                var stu = StudentRoster.Inst[item];
                if (stu != null) {
                    StudentItem6 item1 = new StudentItem6(stu);
                    StudentPanel.Children.Add(item1);
                    item1.IsSelectChanged += Item_IsSelectChanged;
                }
            }
        }

        private void Item_IsSelectChanged(object sender, RoutedEventArgs e) {
            var item = sender as StudentItem6;
            // Checking one entry scans all entries and checks the group button only if none are
            // left unselected. Clearing any entry unchecks the button straight away.
            if (item.IsSelected) {
                bool allsel = true;
                foreach (StudentItem6 item1 in StudentPanel.Children) {
                    if (!item1.IsSelected) {
                        allsel = false;
                        break;
                    }
                }
                BtnSelected.IsChecked = allsel;
            }
            else {
                BtnSelected.IsChecked = false;
            }
            // Raised on every entry change, even when the all-selected state did not change.
            this.RaiseEvent(new RoutedEventArgs(IsAllSelectedChangedEvent, this));
        }
        public static readonly RoutedEvent IsAllSelectedChangedEvent = EventManager.RegisterRoutedEvent("IsAllSelectedChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GroupItem2));
        public event RoutedEventHandler IsAllSelectedChanged {
            add { this.AddHandler(IsAllSelectedChangedEvent, value); }
            remove { this.RemoveHandler(IsAllSelectedChangedEvent, value); }
        }

        public bool IsAllSelected {
            // An indeterminate (null) checkbox state counts as not all selected.
            get { return BtnSelected.IsChecked ?? false; }
            set {
                BtnSelected.IsChecked = value;
                // SetSelected is used rather than IsSelected. Whether that fires IsSelectChanged
                // back into this control depends on StudentItem6.
                foreach (StudentItem6 item in StudentPanel.Children) {
                    item.SetSelected(value);
                }
            }
        }

        private void BtnSelected_Click(object sender, RoutedEventArgs e) {
            // The toggle button has already flipped its IsChecked when Click runs, so its new
            // state is pushed to every entry.
            IsAllSelected = BtnSelected.IsChecked ?? false;
            this.RaiseEvent(new RoutedEventArgs(IsAllSelectedChangedEvent, this));
        }
    }
}
