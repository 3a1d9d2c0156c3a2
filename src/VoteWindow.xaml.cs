/*
 * Runs the teacher-side review-and-vote screen. On load it lists the online students and asks
 * clients for a screenshot. Their submitted drawings arrive through VoteWindow_HandleRecv and are
 * attached to the matching student tiles. Selecting a tile adds a ReviewItem panel to
 * ReviewLayout, and buttons pick random students, award scores, or start a vote among the rest of
 * the class, whose tickets change each candidate's Supporter count. The handler is attached to the
 * main window's RecvDispatcher in the constructor and removed in Window_Closed, which also stops
 * screenshots and voting and clears the review task's running flag.
 */
using System;
using System.Windows;
using log4net;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ValvoroConstant;
using EasyClassServer.ValvoroControl;
using EasyClassServer.Properties;

namespace EasyClassServer
{
    /// <summary>
    /// VoteWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VoteWindow : Window
    {
        /// <summary>
        /// These values are sent as integers in the "action" field of vote messages, so member
        /// order matters: VAStop is 0, VAStart 1, VATicket 2 and VAReject 3.
        /// </summary>
        enum VoteAction
        {
            VAStop,
            VAStart,
            VATicket,
            VAReject
        }

        /// <summary>
        /// Handles messages relayed by the main window; uniqueId identifies the sending student and
        /// data carries any binary payload, such as an image.
        /// </summary>
        private void VoteWindow_HandleRecv(ulong src, String uniqueId, string strCmd, JObject jMsg, byte[] data)
        {
            if (strCmd == ValvoroConst.cmd_MsgReviewPainter)
            {
                // Only action 1 of a review-painter message is handled, and it carries a student's
                // submitted drawing.
                int action = jMsg["action"].ToObject<int>();
                if (action == 1)
                {
                    BitmapImage img = null;
                    // An absent or empty payload leaves img null, but the record is still attached
                    // and counted as submitted.
                    if (data != null && data.Length != 0)
                    {
                        img = ValvoroUtil.GetImageFromMemory(data);
                    }
                    VoteData vd = new VoteData();
                    vd.id = uniqueId;
                    vd.img = img;
                    JObject drawings = null;
                    // "drawings" holds JSON inside a string; if it is absent or fails to parse,
                    // the exception is swallowed and playable stays null, so only the image is
                    // kept.
                    if (jMsg.Properties().Any(p => p.Name == "drawings"))
                    {
                        string value = jMsg["drawings"].ToObject<string>();
                        try
                        {
                            drawings = JObject.Parse(value);
                        }
                        catch
                        {
                        }
                    }
                    vd.playable = drawings;
                    SetPlayableData(vd);
                }

            }
            else if (strCmd == ValvoroConst.cmd_MsgVote)
            {
                // VATicket adds one supporter and VAReject removes one for each id in "tickets";
                // ids with no panel on ReviewLayout are ignored.
                VoteAction action = (VoteAction)jMsg["action"].ToObject<int>();
                if (action == VoteAction.VATicket || action == VoteAction.VAReject)
                {
                    JArray tickets = jMsg["tickets"].ToObject<JArray>();
                    for (int i = 0; i < tickets.Count; i++)
                    {
                        string suniqueId = tickets[i].ToObject<string>();
                        foreach (ReviewItem item in ReviewLayout.Children)
                        {
                            if (item.Stu.Id == suniqueId)
                            {
                                // Each entry is applied separately, so tickets ["a","a"] with
                                // VATicket raise a's count by 2.
                                item.Supporter += (action == VoteAction.VATicket ? 1 : -1);
                                break;
                            }
                        }
                    }
                }
            }
        }

        // 设置回放数据
        void SetPlayableData(VoteData vd)
        {
            // Pushes the replay data into the open review panel for this student, if one is
            // showing.
            foreach (ReviewItem item in ReviewLayout.Children)
            {
                if (item.Stu.Id == vd.id)
                {
                    item.SetPlayableData(vd.playable, vd.img);
                    break;
                }
            }

            // Attaching the record to the site tile marks the student as submitted, and a later
            // selection builds its ReviewItem from it.
            foreach (ValvoroControl.StudentItem2 sitem in SiteLayout.Children)
            {
                if (sitem.Stu.Id == vd.id)
                {
                    sitem.AttachObj = vd;
                    break;
                }
            }
            UpdateCounter();
        }

        void UpdateCounter()
        {
            // Tiles with an attached VoteData count as finished, so 3 of 20 tiles gives "3 / 20".
            int finish = 0;
            int total = 0;
            foreach (var item in SiteLayout.Children)
            {
                if ((item as ValvoroControl.StudentItem2).AttachObj != null)
                {
                    ++finish;
                }
                ++total;
            }
            TBCounter.Text = string.Format("{0} / {1}", finish, total);
        }

        string _FilePath;
        public VoteWindow(string fpath)
        {
            InitializeComponent();

            if (!string.IsNullOrEmpty(fpath))
            {
                // With a file, the question image is loaded from it and later sent to clients as a
                // URL; without one, clients are asked to capture their screens instead.
                QaIMG.Source = ValvoroUtil.LoadImage(fpath);
                _FilePath = fpath;
            }
            TaskManager.Inst[ECTaskID.TaskReview].IsRunning = true;

            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;

            Left = Top = 0;
            // Scales the top area to the screen's aspect ratio at a width of 1920; a 1366 x 768
            // screen gives 1920 * 768 / 1366 ≈ 1079.5.
            TopGrid.Height = 1920 * SystemParameters.PrimaryScreenHeight / SystemParameters.PrimaryScreenWidth;

            (Application.Current.MainWindow as MainWindow).RecvDispatcher += VoteWindow_HandleRecv;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 窗口初始化
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 评改区和学生区并排放在画布上, 各占整个内容区
            Canvas.SetLeft(CanvLayout, 0);
            Canvas.SetTop(CanvLayout, 0);
            // This uses ActualWidth, so it must run in Loaded after layout. The canvas is twice
            // the content width: the review placeholder fills the left half and the student list
            // starts at the right half.
            CanvLayout.Width = ContentLayout.ActualWidth * 2;
            CanvLayout.Height = ContentLayout.ActualHeight;
            PlaceHolder.Width = SiteSVLayout.Width = ContentLayout.ActualWidth;
            PlaceHolder.Height = SiteSVLayout.Height = ContentLayout.ActualHeight;
            Canvas.SetLeft(SiteSVLayout, ContentLayout.ActualWidth);

            // One tile is made per online student at load time, which fixes the counter's total.
            foreach (var stu in StudentRoster.Inst.OnlineRoster)
            {
                ValvoroControl.StudentItem2 item = new ValvoroControl.StudentItem2(stu);
                item.SelectChanged += Item_SelectChanged;
                item.Clicked += Item_Clicked;
                SiteLayout.Children.Add(item);
            }
            UpdateCounter();

            // 截屏
            JObject jMsg = new JObject();
            // captureMode true means no question file was given; action 1 below tells clients to
            // start.
            if (string.IsNullOrEmpty(_FilePath))
            {
                jMsg["captureMode"] = true;
            }
            else
            {
                string path = ValvoroUtil.LocalFileToHttpUrl(_FilePath);
                jMsg["url"] = path;
                jMsg["captureMode"] = false;
            }
            jMsg["action"] = 1;
            NetServer.Inst.Send(ValvoroConst.cmd_MsgScreenshot, jMsg);
        }

        private void Item_Clicked(object sender, RoutedEventArgs e)
        {
            var item = sender as ValvoroControl.StudentItem2;
            var stu = item.Stu;

            // Selected tiles are counted after the click; beyond four, the first other selected
            // tile is deselected, trimming the selection by one.
            int count = 0;
            for (int i = 0; i < SiteLayout.Children.Count; i++)
            {
                if ((SiteLayout.Children[i] as ValvoroControl.StudentItem2).Selected)
                {
                    ++count;
                }
            }
            if (count > 4)
            {
                for (int i = 0; i < SiteLayout.Children.Count; i++)
                {
                    var tItem = SiteLayout.Children[i] as ValvoroControl.StudentItem2;
                    if (tItem.Selected && tItem != item)
                    {
                        tItem.Selected = false;
                        break;
                    }
                }
            }
        }

        private void Item_SelectChanged(object sender, RoutedEventArgs e)
        {
            var item = sender as ValvoroControl.StudentItem2;
            var stu = item.Stu;

            if (item.Selected)
            {
                // vd is null until the student has submitted, and the ReviewItem is built with
                // whatever is attached.
                VoteData vd = item.AttachObj as VoteData;
                ReviewItem item1 = new ReviewItem(item.Stu, vd);
                ReviewLayout.Children.Add(item1);
            }
            else
            {
                foreach (var ch in ReviewLayout.Children)
                {
                    // Matches the panel by the same Stu reference, not by Id.
                    if ((ch as ReviewItem).Stu == item.Stu)
                    {
                        ReviewLayout.Children.Remove(ch as UIElement);
                        break;
                    }
                }
            }

            // width, height
            double width = ReviewLayout.Children.Count > 1 ? (PlaceHolder.ActualWidth - 24) / 2 : PlaceHolder.ActualWidth - 12;
            // More than one panel gives a two-column grid; a 1000 x 600 placeholder yields 488 x
            // 288 per panel, or 988 x 588 for a single panel.
            double height = ReviewLayout.Children.Count > 1 ? (PlaceHolder.ActualHeight - 24) / 2 : PlaceHolder.ActualHeight - 12;
            foreach (FrameworkElement ch in ReviewLayout.Children)
            {
                ch.Width = width;
                ch.Height = height;
            }

            // The question image is shown only while no panel is on screen.
            QaIMG.Visibility = ReviewLayout.Children.Count == 0 ? Visibility.Visible : Visibility.Hidden;
        }

       private void Window_Closed(object sender, EventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).RecvDispatcher -= VoteWindow_HandleRecv;

            // 截屏消息
            JObject jMsg = new JObject();
            // action 0 stops client screenshots, matching the action 1 sent on load.
            jMsg["action"] = 0;
            NetServer.Inst.Send(ValvoroConst.cmd_MsgScreenshot, jMsg);
            // 关闭所有学生端投票窗口
            JObject obj = new JObject();
            // The stop goes to every client, even if a vote was never started.
            obj["action"] = (int)VoteAction.VAStop;
            NetServer.Inst.Send(ValvoroConst.cmd_MsgVote, obj);
            TaskManager.Inst[ECTaskID.TaskReview].IsRunning = false;
        }

        private void BtnMedal_Click(object sender, RoutedEventArgs e)
        {
            // Needs at least one displayed student; otherwise it shows a tip and returns.
            if (ReviewLayout.Children.Count == 0)
            {
                // displays alert dialog
                MessageWindow mw = new MessageWindow(Properties.Resources.Vote_Tip1,
                      Properties.Resources.Vote_Tip, MessageWindowType.Message, 3);
                mw.ShowDialog();
                return;
            }
            List<string> stus = new List<string>();
            foreach (var ch in ReviewLayout.Children)
            {
                stus.Add((ch as ReviewItem).Stu.Id);
            }

            PraiseWindow win = new PraiseWindow(stus);
            win.ShowDialog();

            // Every displayed student gets the same win.Score, added after the dialog closes.
            foreach (var ch in ReviewLayout.Children)
            {
                (ch as ReviewItem).Score += win.Score;
            }
        }

        private void BtnSingle_Click(object sender, RoutedEventArgs e)
        {
            Random rand = new Random();
            var onlines = StudentRoster.Inst.OnlineRoster;
            if (!onlines.Any())
            {
                return;
            }
            // Next excludes its upper bound, so the index falls in 0..Count-1.
            Student s1 = onlines[rand.Next(0, onlines.Count)];
            SelectStudent(new List<Student>() { s1});
        }

        private void BtnFour_Click(object sender, RoutedEventArgs e)
        {
            var onlines = StudentRoster.Inst.OnlineRoster;
            if (!onlines.Any())
            {
                return;
            }
            List<int> ids = ValvoroUtil.GetRandomList(onlines.Count);
            List<Student> selectList = new List<Student>();
            // Takes at most the first four indices, so with fewer online students all of them are
            // used.
            for (int i = 0; i < 4 && i < ids.Count; i++)
            {
                selectList.Add(onlines[ids[i]]);
            }
            SelectStudent(selectList);
        }

        private void BtnVote_Click(object sender, RoutedEventArgs e)
        {
            // 单击开始投票, 再单击结束
            BtnVote.IsChecked = !BtnVote.IsChecked;
            // The handler inverts the checked state itself: checked starts a vote, unchecked ends
            // it.
            if (BtnVote.IsChecked)
            {
                if (ReviewLayout.Children.Count == 0)
                {
                    // displays alert dialog
                    MessageWindow mw = new MessageWindow(Properties.Resources.Vote_Tip1,
                          Properties.Resources.Vote_Tip, MessageWindowType.Message, 3);
                    mw.ShowDialog();
                    // Unchecks again so that a refused start leaves the button off.
                    BtnVote.IsChecked = false;
                    return;
                }
                List<string> others = new List<string>();
                // Voters are the online students who are not candidates, so candidates never
                // receive a ballot.
                foreach (string suniqueId in StudentRoster.Inst.OnlineStudents)
                {
                    bool b = false;
                    foreach (ReviewItem item in ReviewLayout.Children)
                    {
                        if (item.Stu.Id == suniqueId)
                        {
                            b = true;
                            break;
                        }
                    }
                    if (!b)
                    {
                        others.Add(suniqueId);
                    }
                }

                JObject obj = new JObject();
                JArray cands = new JArray();
                foreach (ReviewItem item in ReviewLayout.Children)
                {
                    JObject user = new JObject();
                    user["uniqueId"] = item.Stu.Id;
                    user["sessionId"] = item.Stu.SessionId;
                    user["name"] = item.Stu.Name;
                    string path = item.Stu.PhotoUrl;
                    // An icon is sent only when the photo is a local file, exposed to clients as
                    // an HTTP URL.
                    if (ValvoroUtil.IsFile(path))
                    {
                        user["icon"] = ValvoroUtil.LocalFileToHttpUrl(path);
                    }
                    cands.Add(user);
                }
                obj["candidates"] = cands;
                obj["action"] = (int)VoteAction.VAStart;
                // The VAStart message with candidate details goes only to the voter list.
                NetServer.Inst.Send(others, ValvoroConst.cmd_MsgVote, obj);
            }
            else
            {
                // close all windows
                JObject obj = new JObject();
                obj["action"] = (int)VoteAction.VAStop;
                NetServer.Inst.Send(ValvoroConst.cmd_MsgVote, obj);
            }
        }

        // 选择展示的学生
        void SelectStudent(List<Student> selectedList)
        {
            // Panels are cleared first so the chosen students are rebuilt from scratch.
            ReviewLayout.Children.Clear();
            foreach (var ch in SiteLayout.Children)
            {
                ValvoroControl.StudentItem2 item = ch as ValvoroControl.StudentItem2;
                item.Selected = false;
                // Setting false first means a tile that stays chosen still changes from unselected
                // to selected after the clear.
                item.Selected = selectedList.Contains(item.Stu);
            }
        }
    }
    
}
