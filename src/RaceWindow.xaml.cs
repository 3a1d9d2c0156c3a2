/*
 * Runs a quick-answer race. A countdown animation plays first, and when it ends BeginRace clears
 * the last results, stamps a new session id in milliseconds and sends a start message. Answers
 * arrive through Append, which drops those with a stale session id or from a student already
 * recorded. It keeps each accepted arrival in Roster with its elapsed time and fills the top three
 * slots, a list of up to ten more, and per-group tiles. BtnReset toggles between starting a round
 * and stopping one, and stopping sends a stop message and a result summary of Roster to the
 * master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Threading;
using Newtonsoft.Json.Linq;
using EasyClassServer.Properties;
using System.IO;

namespace EasyClassServer
{
    /// <summary>
    /// RaceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RaceWindow : Window
    {
        /// <summary>
        /// Single shared window, created lazily by Inst; Window_Closed sets it back to null so a
        /// later Inst call builds a fresh window.
        /// </summary>
        private static RaceWindow _inst;
        public static RaceWindow Inst
        {
            get
            {
                if (_inst == null)
                    _inst = new RaceWindow();
                return _inst;
            }
        }
        /// <summary>
        /// Lets callers such as Rescue test for an open window without creating one through Inst.
        /// </summary>
        public static bool IsNull()
        {
            return _inst == null;
        }
        public static void Quit()
        {
            if (_inst != null)
                _inst.Close();
        }

        /// <summary>
        /// Start time of the current round in Unix milliseconds from GetTime; it is sent as
        /// sessionId, and Append compares against it to reject answers tagged for an earlier round.
        /// </summary>
        long session;

        public RaceWindow()
        {
            InitializeComponent();
            // Only the second and third podium slots are given an index here.
            No2.Index = 2;
            No3.Index = 3;

            this.Icon = App.Icon;

            aClock.Path = AppDomain.CurrentDomain.BaseDirectory + "/data/apng/时钟";
            // The countdown does not repeat, and its PlayFinished handler starts the first round,
            // so that round begins when the animation ends rather than in Window_Loaded.
            aReadyGo.Repeat = false;
            aReadyGo.PlayFinished += AReadyGo_PlayFinished;
            aReadyGo.Path = AppDomain.CurrentDomain.BaseDirectory + "/data/apng/倒计时";
        }

        /// <summary>
        /// Hides and frees the countdown, loads the no-answer animation, then starts the first
        /// round.
        /// </summary>
        private void AReadyGo_PlayFinished(object sender, RoutedEventArgs e)
        {
            aReadyGo.Visibility = Visibility.Hidden;
            aReadyGo.Free();

            aNobody.Path = AppDomain.CurrentDomain.BaseDirectory + "/data/apng/真遗憾";
            BeginRace();
        }

        /// <summary>
        /// Resends the start message with the current session id to one device, but only when a
        /// window exists, a round is running (BtnReset checked) and that device has no recorded
        /// answer. IsNull is tested first because touching Inst would otherwise create a window.
        /// </summary>
        public static void Rescue(string devId)
        {
            if (!IsNull() && devId != null && Inst.BtnReset.IsChecked == true && !Inst.Check(devId))
            {
                JObject data = new JObject();
                data["action"] = 1;             // 开始
                data["sessionId"] = Inst.session;
                NetServer.Inst.Send(devId, "com.ixroria.smartclass.msg.MsgDraviriaRace", data);
            }
        }

        /// <summary>
        /// Returns the display to the waiting layout and empties Roster and both result panels
        /// before taking a new session id, so answers tagged with the old id are dropped by Append.
        /// </summary>
        private void BeginRace()
        {
            TypeBorder.Visibility = Visibility.Hidden;
            StudentLayout.Visibility = Visibility.Hidden;
            GroupLayout.Visibility = Visibility.Hidden;

            WaitLayout.Visibility = Visibility.Visible;

            // The result view goes back to the per-student tab for every new round.
            BtnStu.IsChecked = true;

            Roster.Clear();
            StudentPanel.Children.Clear();
            GroupPanel.Children.Clear();
            No2.Visibility = Visibility.Hidden;
            No3.Visibility = Visibility.Hidden;

            session = GetTime();

            JObject data = new JObject();
            data["action"] = 1;             // 开始
            data["sessionId"] = session;
            NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgDraviriaRace", data);
        }

        /// <summary>
        /// The button's state after the click decides the branch: checked starts a new round,
        /// unchecked either stops the running round or dismisses the no-answer panel.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            BtnReset.Text = "再来一次";         // 必须要放在最前面
            if (BtnReset.IsChecked == true)
            {
                BeginRace();
            }
            else
            {
                // NoGrid is shown only after a round with no answers; this click swaps back to the
                // content view and returns without sending any message.
                if (NoGrid.IsVisible)
                {
                    BtnReset.Text1 = "停止";
                    BtnReset.IsChecked = false;

                    NoGrid.Visibility = Visibility.Hidden;
                    ContentGrid.Visibility = Visibility.Visible;
                    return;
                }

                // Stops the round for the students, then reuses the same object, which still
                // carries sessionId, to send the race-result action with a JSON summary to the
                // master.
                JObject obj = new JObject();
                obj["action"] = 0;         // 停止
                obj["sessionId"] = session;
                NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgDraviriaRace", obj);

                obj["action"] = (int)DraviriaAction.ACTION_RACE_RESULT;
                JObject json = new JObject();
                json["event_id"] = "answer";
                json["event_name"] = "抢答数据";
                json["begin_time"] = session;
                json["end_time"] = GetTime();
                json["teacher_id"] = DatabaseTunnel.DataBaseInst.TeacherId;
                json["classroom_id"] = DatabaseTunnel.DataBaseInst.ClassId;

                JArray students = new JArray();
                foreach (var stu in Roster)
                {
                    JObject jo = new JObject();
                    jo["student_id"] = stu.Id;
                    jo["student_name"] = stu.Name;
                    // Tag holds the elapsed milliseconds boxed as a long by Append, so the
                    // unboxing cast needs exactly a long; for example 1234 becomes "1.234s".
                    jo["answer_time"] = string.Format("{0}s", (long)stu.Tag /1000.0);
                    students.Add(jo);
                }
                json["students"] = students;
                obj["jsonObject"] = json.ToString();
                NetServer.Inst.Send(NetServer.Inst.Master, "com.ixroria.smartclass.msg.MsgDraviria", obj);

                // With no answers, the no-answer panel replaces the content and the button is
                // checked again with the retry label, so the next click takes the unchecked branch
                // above and dismisses the panel.
                if (Roster.Count == 0)
                {
                    NoGrid.Visibility = Visibility.Visible;
                    ContentGrid.Visibility = Visibility.Hidden;
                    BtnReset.IsChecked = true;
                    BtnReset.Text1 = "再来一次";
                }
            }
        }

        /// <summary>
        /// Students in order of arrival for the current round; each one's Tag holds the
        /// milliseconds from the session start to the answer.
        /// </summary>
        List<Student> Roster = new List<Student>();

        /// <summary>
        /// Asks the master for data, hides StudentStackPanel when no groups exist, and marks a
        /// round as running; the countdown, not this handler, calls BeginRace.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            JObject obj = new JObject();
            obj["action"] = (int)DraviriaAction.ACTION_RACE_WINDOW_OPENED; // 取数据
            NetServer.Inst.Send(NetServer.Inst.Master, "com.ixroria.smartclass.msg.MsgDraviria", obj);

            if (GroupList.Inst.Count == 0)
            {
                StudentStackPanel.Visibility = Visibility.Hidden;
            }
            BtnReset.IsChecked = true;

            // The content grid appears after a 500 ms delay, and the background task must go back
            // through Dispatcher because WPF elements can only be changed on the thread that owns
            // them.
            Task.Run(() =>
            {
                Thread.Sleep(500);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ContentGrid.Visibility = Visibility.Visible;
                }));
            });
        }

        /// <summary>
        /// Tells the master the window closed, then reuses obj with action 0 to send a stop, and
        /// clears _inst.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            JObject obj = new JObject();
            obj["action"] = (int)DraviriaAction.ACTION_RACE_WINDOW_CLOSED; // 清空数据
            NetServer.Inst.Send(NetServer.Inst.Master, "com.ixroria.smartclass.msg.MsgDraviria", obj);

            obj["action"] = 0;         // 停止
            NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgDraviriaRace", obj);

            _inst = null;
        }

        /// <summary>
        /// Returns milliseconds since the Unix epoch in UTC: the constant is the DateTime tick
        /// count at that epoch, and 10000 ticks make one millisecond.
        /// </summary>
        long GetTime()
        {
            DateTime time = DateTime.Now;
            time = time.ToUniversalTime();
            return (time.Ticks - 621355968000000000L) / 10000L;
        }

        /// <summary>
        /// Linear search of Roster in which the device id passed in is matched directly against
        /// Student.Id.
        /// </summary>
        bool Check(string devId)
        {
            foreach (var s in Roster)
            {
                if (s.Id == devId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the tile already in GroupPanel for groupId, or null; every child is cast to
        /// GroupItem1, so the panel is expected to hold only those.
        /// </summary>
        GroupItem1 FindGroup(int groupId)
        {
            foreach (GroupItem1 item in this.GroupPanel.Children)
            {
                if (item.Group.GroupId == groupId)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Records one answer, accepted only if se equals the current session and the id is not yet
        /// in Roster.
        /// </summary>
        public void Append(string id, long se)
        {
            if (se != this.session)     // is not new
            {
                return;
            }

            if (Check(id))  // already existed
            {
                return;
            }

            // Elapsed time since the round began, e.g. an answer 2500 ms after the session stamp
            // gives 2500.
            long time = GetTime() - this.session;
            Student stu = StudentRoster.Inst[id];
            // Ids not found in StudentRoster are ignored and never reach Roster.
            if (stu != null)
            {
                stu.Tag = time;    // record milliseconds
                Roster.Add(stu);
                int count = Roster.Count;


                // Placement follows arrival count. The first answer also replaces the waiting
                // layout with the results, the 2nd and 3rd fill the podium, and the 4th to 13th go
                // to StudentPanel. Later answers stay only in Roster and the group tiles.
                if (count == 1)
                {
                    No1.Student = stu;
                    No1.TimeDelta = time;
                    StudentLayout.Visibility = Visibility.Visible;
                    TypeBorder.Visibility = Visibility.Visible;
                    WaitLayout.Visibility = Visibility.Hidden;
                }
                else if (count == 2)
                {
                    No2.Student = stu;
                    No2.TimeDelta = time;
                    No2.Visibility = Visibility.Visible;
                }
                else if (count == 3)
                {
                    No3.Student = stu;
                    No3.TimeDelta = time;
                    No3.Visibility = Visibility.Visible;
                }
                else if (count <= 13)
                {
                    var item = new StudentItem1(stu, (int)time);
                    this.StudentPanel.Children.Add(item);
                }

                // A group id of 0 means no group; otherwise the group's tile is created on the
                // first answer from that group and then receives each member's time.
                int groupId = stu.Group;
                if (groupId != 0)
                {
                    var group = GroupList.Inst[groupId];
                    if (group != null)
                    {
                        GroupItem1 item = FindGroup(group.GroupId);
                        if (item == null)
                        {
                            item = new GroupItem1(group);
                            this.GroupPanel.Children.Add(item);
                        }
                        item.Append(stu, time);
                    }
                }
            }
        }

        private void BtnQuit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// These tab handlers only switch which result layout is visible; no data changes.
        /// </summary>
        private void BtnStu_Click(object sender, RoutedEventArgs e)
        {
            StudentLayout.Visibility = Visibility.Visible;
            GroupLayout.Visibility = Visibility.Hidden;
        }

        private void BtnGroup_Click(object sender, RoutedEventArgs e)
        {
            StudentLayout.Visibility = Visibility.Hidden;
            GroupLayout.Visibility = Visibility.Visible;
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
    }
}
