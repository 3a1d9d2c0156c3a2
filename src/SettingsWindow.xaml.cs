/*
 * Lets the user manage classrooms and shows the current class as a QR code.
 * DatabaseTunnel.DataBaseInst is both the data source and the change channel. Picking an item
 * writes its ClassId, and the PropertyChanged handler then rebuilds the QR image and marks the
 * selected item again. The QR payload is JSON built from the class id, the class name and the
 * bound host address, so it is rebuilt whenever the id or the name changes. Adds and deletes go
 * through the database first and then update the list box.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using EasyClassServer.ValvoroControl;
using Newtonsoft.Json.Linq;

namespace EasyClassServer
{
    /// <summary>
    /// SettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
            var app = App.Current as App;

            TBClassName.Text = DatabaseTunnel.DataBaseInst.ClassName;
            QRCtrl.Source = ValvoroUtil.GenerateQR(GetClassRoomString(DatabaseTunnel.DataBaseInst.ClassId, DatabaseTunnel.DataBaseInst.ClassName), 400);
            DatabaseTunnel.DataBaseInst.PropertyChanged += App_PropertyChanged;
            // Unsubscribing on Closed stops the database object from keeping a reference to this
            // window and updating its controls after it has closed.
            Closed += (s, e) => DatabaseTunnel.DataBaseInst.PropertyChanged -= App_PropertyChanged;
   
        }

        /// <summary>
        /// Produces {"action": ..., "data": {classId, className, host}} as JSON text. The host
        /// comes from ValvoroUtil.YK_GetBindIp() at call time, so every rebuild picks up the
        /// current address.
        /// </summary>
        private string GetClassRoomString(string classId, string className)
        {
            var data = new JObject();
            data["classId"] = classId;
            data["className"] = className;
            data["host"] = ValvoroUtil.YK_GetBindIp();

            var req = new JObject();
            req["action"] = "ixroria_smartclass_classroom_infomation";
            req["data"] = data;

            return req.ToString();
        }

        private void App_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // ClassId can change from outside this window too, so the selection is worked out
            // again from the stored id rather than from whichever item was clicked.
            if (e.PropertyName is "ClassId")
            {
                //更新二维码
                QRCtrl.Source = ValvoroUtil.GenerateQR(GetClassRoomString(DatabaseTunnel.DataBaseInst.ClassId, DatabaseTunnel.DataBaseInst.ClassName), 400);

                //遍历所有班级
                foreach (ClassRoomItem item in ClassRoomListBox.Items)
                {
                    item.IsSelected = item.CR.Id == DatabaseTunnel.DataBaseInst.ClassId;
                }
            }
            else if (e.PropertyName is "ClassName")
            {
                TBClassName.Text = DatabaseTunnel.DataBaseInst.ClassName;
                //更新二维码
                QRCtrl.Source = ValvoroUtil.GenerateQR(GetClassRoomString(DatabaseTunnel.DataBaseInst.ClassId, DatabaseTunnel.DataBaseInst.ClassName), 400);
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // Fills the list once from the stored classrooms; later additions call
            // InsertClassRoomItem directly.
            foreach (ClassRoom cr in DatabaseTunnel.DataBaseInst.GetClassRooms())
            {
                InsertClassRoomItem(cr);
            }
        }

        void InsertClassRoomItem(ClassRoom cr)
        {
            var newItem = new ClassRoomItem(cr);
            newItem.Width = 250;
            newItem.OnSelect += OnItemSelected;
            newItem.OnDelete += OnItemDeleted;
            // An item starts selected only when its Id equals the current ClassId, so a freshly
            // created classroom shows unselected unless it already is the current class.
            if (newItem.CR.Id == DatabaseTunnel.DataBaseInst.ClassId)
            {
                newItem.IsSelected = true;
            }
            ClassRoomListBox.Items.Add(newItem);
        }


        /// <summary>
        /// Picking another classroom switches the class, which reloads the roster. Picking the
        /// current one again changes nothing, but the clicked item still becomes the only selected
        /// one.
        /// </summary>
        private void OnItemSelected(ClassRoomItem item, ClassRoom cr)
        {
            if (cr.Id != DatabaseTunnel.DataBaseInst.ClassId)
            {
                DatabaseTunnel.DataBaseInst.ClassId = cr.Id;
            }
            foreach (ClassRoomItem it in ClassRoomListBox.Items)
            {
                it.IsSelected = it == item;
            }
        }

        private void OnItemDeleted(ClassRoomItem item, ClassRoom cr)
        {
            // Nothing changes unless the user answers Yes. The record is then removed from the
            // database and its item from the list.
            if (MessageBox.Show(string.Format(Properties.Resources.Set_Tip1Fmt, cr.Name), Properties.Resources.Set_Tip, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                DatabaseTunnel.DataBaseInst.RemoveClassRoom(cr.Id);
                ClassRoomListBox.Items.Remove(item);
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            InsertClassRoomItem(DatabaseTunnel.DataBaseInst.CreateClassRoom());
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The target is the text of the hyperlink's first inline, not its NavigateUri.
            // UseShellExecute lets the system open that text with its default handler, for example
            // a browser for a URL.
            var run = ((System.Windows.Documents.Hyperlink)e.OriginalSource).Inlines.FirstInline as Run;
            System.Diagnostics.Process pro = new System.Diagnostics.Process();
            pro.StartInfo.FileName = run.Text;
            pro.StartInfo.UseShellExecute = true;
            pro.Start();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Holding the left button on the grid drags the whole borderless window.
            DragMove();
        }

        private void QRCtrl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Shows the current QR image enlarged in a modal window owned by this one.
            new QRWindow(QRCtrl.Source) { Owner = this }.ShowDialog();
        }
    }
}
