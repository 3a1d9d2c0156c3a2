/*
 * Runs one quiz round on the teacher side. The teacher picks a question type, the counts and an
 * optional question image, then starts the round, which sends a start message to the student
 * devices and collects their answers until time runs out, every online student has answered, or
 * the teacher stops it. Answer messages arrive through the main window's receive dispatcher, are
 * stored per student in _AllAnswers and are shown as widgets in _StuPanel. After the round the
 * teacher marks the correct key for each question, and every change to _CurrentKey redraws the
 * histogram and accuracy text for the question at CurrentIndex. A 400 ms DispatcherTimer drives
 * the countdown, the warning sound and the list of students who have not answered, and only
 * CloseQAWindow can close the window.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using EasyClassServer.ValvoroControl;

namespace EasyClassServer
{
    /// <summary>
    /// Interaction logic for QAWindow.xaml
    /// </summary>
    public partial class QAWindow : Window
    {
        /// <summary>
        /// The open window, set at the end of the constructor and cleared in Window_Closed, so
        /// other code can reach it, for example to call Rescue or UpdateQAImage.
        /// </summary>
        public static QAWindow Inst = null;

        /// <summary>
        /// Answers keyed by student id. A new message from the same student replaces that student's
        /// whole collection, and the number of entries is what Timer_Tick compares with the online
        /// roster.
        /// </summary>
        Dictionary<string, QAAnswerCollection> _AllAnswers = new Dictionary<string, QAAnswerCollection>();
        /// <summary>
        /// Only CloseQAWindow sets this; while it is false, Window_Closing cancels every close
        /// request.
        /// </summary>
        bool _ForceClose = false;

        /// <summary>
        /// Looping tick sound for the last ten seconds. It is null when not playing, which is how
        /// Timer_Tick starts it only once.
        /// </summary>
        SoundPlayer _Player = null;
        /// <summary>
        /// Static, so each new window takes the next round id. It is sent as "id" in start
        /// messages, and replies carrying a different id are dropped.
        /// </summary>
        static long _QAID = 0;
        bool _IsStarted = false;
        /// <summary>
        /// The key the teacher has marked for the current question. Its Type is what CurrentType
        /// reads and writes, and changes to its KeyCode trigger histogram redraws.
        /// </summary>
        QAKey _CurrentKey = new QAKey();
        /// <summary>
        /// Path of the question image written to the temp folder at start; Rescue reuses it to send
        /// the same file URL again.
        /// </summary>
        string _QAImagePath = null;
        /// <summary>
        /// Holds the per-student answer widgets and is created at start: a WrapPanel for image
        /// types and a StackPanel for the rest.
        /// </summary>
        Panel _StuPanel = null;
        int _ChoiceCount = 4;
        int _QuestionCount = 1;
        int _CurrentIndex = 0;
        /// <summary>
        /// Stores the type in _CurrentKey, shows its label and hides the count selectors that do
        /// not apply. Image types need neither count nor keys, blank and yes/no need only the
        /// question count, and the choice types need both.
        /// </summary>
        public QAType CurrentType
        {
            get
            {
                return _CurrentKey.Type;
            }
            private set
            {
                _CurrentKey.Type = value;
                // A value outside these cases leaves the label as it was.
                switch (value)
                {
                    case QAType.QA_SingleChoice:
                        if (tbType != null) tbType.Text = Properties.Resources.QA_TypeSingle;
                        break;
                    case QAType.QA_MultipleChoice:
                        if (tbType != null) tbType.Text = Properties.Resources.QA_TypeMulti;
                        break;
                    case QAType.QA_YesNo:
                        if (tbType != null) tbType.Text = Properties.Resources.QA_TypeJudge;
                        break;
                    case QAType.QA_Blank:
                        if (tbType != null) tbType.Text = Properties.Resources.QA_TypeBlank;
                        break;
                    case QAType.QA_LongBlank:
                        if (tbType != null) tbType.Text = Properties.Resources.QA_TypePaint;
                        break;
                    case QAType.QA_Photo:
                        if (tbType != null) tbType.Text = Properties.Resources.QA_TypePhoto;
                        break;
                    default:
                        break;
                }

                // The null checks let this setter run while the named elements are still null, for
                // instance when a type button's Checked handler fires as the XAML loads. Returning
                // here skips only the visibility part.
                if (TBChoiceCount == null) return;

                if (value == QAType.QA_LongBlank || value == QAType.QA_Photo)
                {
                    TBChoiceCount.Visibility = Visibility.Hidden;
                    TBQuestionCount.Visibility = Visibility.Hidden;
                    QAChoiceCountLayout.Visibility = Visibility.Hidden;
                    QACountLayout.Visibility = Visibility.Hidden;
                    QAKeysPane.Visibility = Visibility.Hidden;
                }
                else
                if (value == QAType.QA_Blank || value == QAType.QA_YesNo)
                {
                    TBChoiceCount.Visibility = Visibility.Hidden;
                    TBQuestionCount.Visibility = Visibility.Visible;

                    QAChoiceCountLayout.Visibility = Visibility.Hidden;
                    QACountLayout.Visibility = Visibility.Visible;
                }
                else
                {
                    TBChoiceCount.Visibility = Visibility.Visible;
                    TBQuestionCount.Visibility = Visibility.Visible;
                    QAChoiceCountLayout.Visibility = Visibility.Visible;
                    QACountLayout.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Yes/no always reports two options, whatever was picked in the selector. The other types
        /// use the stored count, which is 4 until changed.
        /// </summary>
        public int ChoiceCount
        {
            get
            {
                if(CurrentType == QAType.QA_YesNo)
                    return 2;   // 判断题只有两个选项
                return _ChoiceCount;
            }
            set
            {
                _ChoiceCount = value;
            }
        }
        /// <summary>
        /// Image types always count as one question, so the key list, the sequence text and answer
        /// indexing all use 1 for them.
        /// </summary>
        public int QuestionCount
        {
            get
            {
                if (CurrentType == QAType.QA_LongBlank || CurrentType == QAType.QA_Photo)
                    return 1;   // 图片类只有一个
                else
                    return _QuestionCount;
            }
            set
            {
                _QuestionCount = value;
            }
        }
        /// <summary>
        /// Out-of-range values are ignored. A valid index updates the sequence text (index 1 of 3
        /// shows "2 / 3"), highlights the matching QAItem and copies its KeyCode into _CurrentKey,
        /// which leads to a redraw through _CurrentKey_PropertyChanged.
        /// </summary>
        public int CurrentIndex
        {
            get
            {
                return _CurrentIndex;
            }
            private set
            {
                if (value >= 0 && value < QuestionCount)
                {
                    _CurrentIndex = value;
                    tbQASeq.Text = string.Format("{0} / {1}", _CurrentIndex + 1, QuestionCount);

                    for (int i = 0; i < QAKeysLayout.Children.Count; i++)
                    {
                        QAItem item = (QAItem)QAKeysLayout.Children[i];
                        if (i == _CurrentIndex)
                        {
                            item.Selected = true;
                            _CurrentKey.KeyCode = item.Key.KeyCode;
                        }
                        else
                        {
                            item.Selected = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Collects each student's answer at CurrentIndex. A student whose collection has no entry
        /// at that index is left out, so the count can be smaller than the number of students who
        /// submitted.
        /// </summary>
        public List<QAAnswer> CurrentAnswers
        {
            get
            {
                List<QAAnswer> lst = new List<QAAnswer>();
                foreach (QAAnswerCollection c in _AllAnswers.Values)
                {
                    if (CurrentIndex >= 0 && CurrentIndex < c.Answers.Count)
                        lst.Add(c.Answers[CurrentIndex]);
                }
                return lst;
            }
        }

        /// <summary>
        /// Selects from CurrentAnswers the answers that compare equal to the key with ==. Every
        /// histogram bucket is filled this way.
        /// </summary>
        private List<QAAnswer> GetCurrentAnswerByKey(QAKey key)
        {
            List<QAAnswer> lst = new List<QAAnswer>();
            foreach (QAAnswer qa in CurrentAnswers)
            {
                if (qa == key)
                {
                    lst.Add(qa);
                }
            }
            return lst;
        }
        /// <summary>
        /// Builds one bucket per possible answer of the current type, each paired with the answers
        /// that match it. Image types fall to the default case and get no buckets.
        /// </summary>
        private List<Tuple<QAKey, List<QAAnswer>>> GetCurrentAnswerCollection()
        {
            List<Tuple<QAKey, List<QAAnswer>>> lst = new List<Tuple<QAKey, List<QAAnswer>>>();
            switch (CurrentType)
            {
                // With ChoiceCount 4 the loop runs five times. The first four codes come from
                // 1<<3=8 down to 1<<0=1, one per option, and the fifth key keeps the KeyCode a new
                // QAKey starts with.
                case QAType.QA_SingleChoice:
                    {
                        for (int i = 0; i < ChoiceCount + 1; i++)
                        {
                            QAKey key = new QAKey();
                            key.Type = CurrentType;
                            key.ChoiceCount = ChoiceCount;
                            if (i < ChoiceCount)
                                key.KeyCode = QAKey.Int2KeyCode(1 << (ChoiceCount - i - 1), ChoiceCount);

                            key.Tag = key.KeyString;
                            lst.Add(new Tuple<QAKey, List<QAAnswer>>(key, GetCurrentAnswerByKey(key)));
                        }
                    }
                    break;
                // Every combination of options becomes a bucket. With 4 choices, 1<<4 gives 16
                // keys for the values 0 through 15.
                case QAType.QA_MultipleChoice:
                    {
                        for (int i = 0; i < 1 << ChoiceCount; i++)
                        {
                            QAKey key = new QAKey();
                            key.Type = CurrentType;
                            key.ChoiceCount = ChoiceCount;
                            key.KeyCode = QAKey.Int2KeyCode(i, ChoiceCount);

                            key.Tag = key.KeyString;
                            lst.Add(new Tuple<QAKey, List<QAAnswer>>(key, GetCurrentAnswerByKey(key)));
                        }
                    }
                    break;
                // Yes/no walks the values 2, 1 and 0 with ChoiceCount fixed at 2, giving three
                // buckets in that order.
                case QAType.QA_YesNo:
                    for (int i = 2; i >= 0; i--)
                    {
                        QAKey key = new QAKey();
                        key.Type = CurrentType;
                        key.ChoiceCount = ChoiceCount;
                        key.KeyCode = QAKey.Int2KeyCode(i, ChoiceCount);

                        key.Tag = key.KeyString;
                        lst.Add(new Tuple<QAKey, List<QAAnswer>>(key, GetCurrentAnswerByKey(key)));
                    }
                    break;
                // Free-text answers have no fixed set of keys. The buckets are the distinct
                // KeyCode strings students sent, in order of first appearance, plus an
                // empty-string bucket added when no one sent one.
                case QAType.QA_Blank:
                    {
                        List<string> keys = new List<string>();
                        foreach (QAAnswer qa in CurrentAnswers)
                        {
                            if (!keys.Contains(qa.KeyCode)) keys.Add(qa.KeyCode);
                        }
                        if (!keys.Contains("")) keys.Add("");
                        foreach (var code in keys)
                        {
                            QAKey key = new QAKey();
                            key.Type = CurrentType;
                            key.ChoiceCount = ChoiceCount;
                            key.KeyCode = code;

                            key.Tag = key.KeyString;
                            lst.Add(new Tuple<QAKey, List<QAAnswer>>(key, GetCurrentAnswerByKey(key)));
                        }
                    }
                    break;
                default:
                    break;
            }
            return lst;
        }
        /// <summary>
        /// Turns buckets into chart data labelled by KeyString, looking up each answer's student in
        /// the roster. Answers from students missing from the roster are not plotted, but they
        /// still count toward accuracy. For the bucket equal to a non-empty marked key, the
        /// accuracy is that bucket's count over total: 12 of 30 gives 40.0%.
        /// </summary>
        void SetHistogram(List<Tuple<QAKey, List<QAAnswer>>> list, int total)
        {
            TBStat.Text = "";
            // An empty bucket list leaves the previous chart in place; only the text is cleared.
            if (list.Count == 0) return;
            List<HistogramChartData> lst = new List<HistogramChartData>();
            foreach (var c in list)
            {
                HistogramChartData data = new HistogramChartData();
                data.Label = c.Item1.KeyString;
                foreach (var qa in c.Item2)
                {
                    Student s = StudentRoster.Inst[qa.StudentId];
                    if (s != null) data.Data.Add(s);
                }

                lst.Add(data);

                if (!c.Item1.IsEmpty && c.Item1 == _CurrentKey)
                {
                    TBStat.Text = string.Format("正确率：{0:F1}%", c.Item2.Count * 100.0 / total);
                }
            }
            Chart.ChartData = lst;
        }
        /// <summary>
        /// Redraws the chart for the question at CurrentIndex. Nothing happens when no student has
        /// an answer there or when no key is marked yet, and image types match no case, so they
        /// never get a chart.
        /// </summary>
        public void UpdateHistogram()
        {
            int total = CurrentAnswers.Count;
            if (total == 0) return;

            switch (CurrentType)
            {
                case QAType.QA_SingleChoice:
                case QAType.QA_YesNo:
                    {
                        var lst = GetCurrentAnswerCollection();
                        if (!_CurrentKey.IsEmpty)
                        {
                            SetHistogram(lst, total);
                        }
                    }
                    break;
                case QAType.QA_MultipleChoice:
                case QAType.QA_Blank:
                    // These two types are shown as three bars rather than one per answer. The bars
                    // are: answers equal to the marked key, answers that are neither equal nor
                    // empty (keyed with QAKey.ErrorKeycode and labelled with the "no" resource
                    // text), and empty answers.
                    if (!_CurrentKey.IsEmpty)
                    {
                        var lst = new List<Tuple<QAKey, List<QAAnswer>>>();     // 对或错或未答

                        QAKey key1 = new QAKey() { Type = CurrentType, ChoiceCount = ChoiceCount, KeyCode = _CurrentKey.KeyCode };
                        key1.Tag = key1.KeyString;
                        QAKey key2 = new QAKey() { Type = CurrentType, ChoiceCount = ChoiceCount, KeyCode = QAKey.ErrorKeycode };
                        key2.Tag = Properties.Resources.QA_AnswerNo;
                        QAKey key3 = new QAKey() { Type = CurrentType, ChoiceCount = ChoiceCount};
                        key3.Tag = key3.KeyString;

                        lst.Add(new Tuple<QAKey, List<QAAnswer>>(key1, new List<QAAnswer>()));
                        lst.Add(new Tuple<QAKey, List<QAAnswer>>(key2, new List<QAAnswer>()));
                        lst.Add(new Tuple<QAKey, List<QAAnswer>>(key3, new List<QAAnswer>()));

                        // Each answer lands in exactly one bar, tested in the order correct,
                        // empty, wrong, so the three bars always sum to total.
                        foreach (var qa in CurrentAnswers)
                        {
                            if (qa == _CurrentKey) lst[0].Item2.Add(qa);
                            else if (qa.IsEmpty) lst[2].Item2.Add(qa);
                            else lst[1].Item2.Add(qa);
                        }

                        SetHistogram(lst, total);
                    }
                    break;
            }
        }
        /// <summary>
        /// Handles messages relayed by the main window. Only answer messages from students in the
        /// roster are taken. A message whose "id" differs from this window's round id is dropped,
        /// while one with no "id" is accepted.
        /// </summary>
        void QAWindow_HandleRecv(ulong src, string uniqueId, string strCmd, JObject jMsg, byte[] data)
        {
            switch (strCmd)
            {
                case "com.ixroria.smartclass.msg.MsgHDQAAnswer":
                    {
                        if (StudentRoster.Inst[uniqueId] != null)
                        {
                            if (jMsg.Property("id") != null && jMsg["id"].ToObject<long>() != _QAID) return;

                            QAAnswerCollection c = new QAAnswerCollection(uniqueId);
                            // Image types produce one answer holding the picture. The picture
                            // comes from the binary payload when present, otherwise it is
                            // downloaded from "imageUrl"; with neither, the answer has no image.
                            if (CurrentType == QAType.QA_LongBlank || CurrentType == QAType.QA_Photo)
                            {
                                QAAnswer qa = new QAAnswer(uniqueId, CurrentType, ChoiceCount);
                                if (data != null)
                                    qa.Image = ValvoroUtil.GetImageFromMemory(data);
                                else
                                if (ValvoroUtil.IsJsonContains(jMsg, "imageUrl"))
                                    qa.Image = ValvoroUtil.LoadImageFromWeb(jMsg["imageUrl"].ToObject<string>());
                                c.Answers.Add(qa);
                            }
                            else
                            if (ValvoroUtil.IsJsonContains(jMsg, "keyCodes"))
                            {
                                foreach (var item in (JArray)jMsg["keyCodes"])
                                {
                                    QAAnswer qa = new QAAnswer(uniqueId, CurrentType, ChoiceCount);

                                    qa.KeyCode = item.ToObject<string>();

                                    if (data != null)
                                        qa.Image = ValvoroUtil.GetImageFromMemory(data);

                                    c.Answers.Add(qa);
                                }
                            }

                            // Replaces any earlier collection for this student, so the latest
                            // message wins.
                            _AllAnswers[uniqueId] = c;

                            OnAppendStudentAnswer(c);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Takes the next round id, subscribes to incoming messages and marks the test task as
        /// running; Window_Closed undoes the subscription and the flag. The optional image becomes
        /// the question image.
        /// </summary>
        public QAWindow(BitmapImage img = null)
        {
            _QAID++;
            InitializeComponent();

            ((MainWindow)Application.Current.MainWindow).RecvDispatcher += QAWindow_HandleRecv;
            TBTeacher.Text = DatabaseTunnel.DataBaseInst.TeacherName;

            if (img != null)
                QAImage.Source = img;

            TaskManager.Inst[ECTaskID.TaskTest].IsRunning = true;
            _CurrentKey.PropertyChanged += _CurrentKey_PropertyChanged;

            // Gives the top grid the height a 1920-wide design has at the screen's aspect ratio:
            // 1080 on a 1920x1080 screen, 1536 on 1280x1024.
            TopGrid.Height = 1920 * SystemParameters.PrimaryScreenHeight / SystemParameters.PrimaryScreenWidth;

            Inst = this;
        }

        /// <summary>
        /// Only KeyCode changes matter here. The histogram and the key text follow the marked key,
        /// and an empty key shows no text.
        /// </summary>
        private void _CurrentKey_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "KeyCode")
            {
                UpdateHistogram();
                if (_CurrentKey.IsEmpty) tbKey.Text = "";
                else tbKey.Text = _CurrentKey.KeyString;
            }
        }

        /// <summary>
        /// Fills the primary screen, then makes the content layout twice the canvas width. It then
        /// holds two pages side by side, which are slid by changing Canvas.Left.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Left = Top = 0;
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;
            QABk.Fill = new ImageBrush(new BitmapImage(new System.Uri("./data/QABK.png", UriKind.Relative)));

            QAContentLayout.Width = QAContentCanvas.ActualWidth * 2;
            QAContentLayout.Height = QAContentCanvas.ActualHeight;

            // Places the page-switch button 90 px from the right and 60 px from the bottom of the
            // canvas, using sizes known only after layout.
            Canvas.SetTop(btnSwitch, QAContentCanvas.ActualHeight - 60);
            Canvas.SetLeft(btnSwitch, QAContentCanvas.ActualWidth-90);

            // The timer is only configured here; BtnStartQA starts it.
            Timer.Interval = TimeSpan.FromMilliseconds(400);
            Timer.Tick += Timer_Tick;

            tbKey.Text = "";
            Chart.Clicked += Chart_Clicked;

            // After a one-second wait on a pool thread, the bring-to-front call is marshalled back
            // to the UI thread, which owns the window.
            Task.Run(() =>
            {
                Thread.Sleep(1000);
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    System.Windows.Interop.WindowInteropHelper wndHelper = new System.Windows.Interop.WindowInteropHelper(this);
                    ValvoroUtil.ECSetWindowFront(wndHelper.Handle);
                }));
            });
        }

        /// <summary>
        /// Opens a popup at the clicked bar listing the students in it, with names joined by ", ".
        /// </summary>
        private void Chart_Clicked(object sender, RoutedEventArgs e)
        {
            string names = "";
            for (int i = 0; i < Chart.SelectedData.Data.Count; i++)
            {
                names += Chart.SelectedData.Data[i].Name;
                if (i < Chart.SelectedData.Data.Count - 1) names += ", ";
            }

            TBNames.Text = names;
            PopNames.PlacementTarget = Chart.SelectedElement;
            PopNames.IsOpen = true;
        }

        /// <summary>
        /// Undoes what the constructor set up and shows the main window again.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).RecvDispatcher -= QAWindow_HandleRecv;
            Application.Current.MainWindow.Visibility = Visibility.Visible;
            TaskManager.Inst[ECTaskID.TaskTest].IsRunning = false;
            Inst = null;
        }

        /// <summary>
        /// Round length in minutes, with 0 meaning no limit. StartClock holds the
        /// ValvoroUtil.gettime value taken at start.
        /// </summary>
        int Hourglass = 0;
        double StartClock;
        DispatcherTimer Timer = new DispatcherTimer();
        /// <summary>
        /// Runs every 400 ms while a round is on. With a limit, the remaining seconds are the
        /// minutes times 60 minus the elapsed time divided by 1000. With Hourglass 2 and 115000
        /// elapsed, 120 - 115 = 5, which is under ten, so the looping tick sound starts once.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (Hourglass != 0)
            {
                double interval = ValvoroUtil.gettime() - StartClock;
                int leftSeconds = Hourglass * 60 - (int)(interval / 1000);
                if (leftSeconds <= 0)   // 时间到，强制停止
                {
                    Timer.Stop();
                    StopQAImpl();
                }
                else
                if (leftSeconds <= 10 && _Player == null)  // 10秒警告
                {
                    // The sound file is read from the data folder under the application's base
                    // directory and loops until StopQAImpl or a new start stops it.
                    _Player = new System.Media.SoundPlayer(AppDomain.CurrentDomain.BaseDirectory + "/data/tick.wav");
                    _Player.PlayLooping();
                }
            }

            // The unsubmitted count is online students minus stored answer collections. One to
            // four missing students are listed by name, zero stops the round, and five or more, or
            // a negative count, hides the list.
            IList<Student> onlines = StudentRoster.Inst.OnlineRoster;
            int count = onlines.Count - _AllAnswers.Count;
            TBUnSubmittedCounter.Text = string.Format(Properties.Resources.QA_Tip1Fmt, count);
            if (count > 0 && count < 5)
            {
                BORUnSubmittedNames.Visibility = Visibility.Visible;
                string lst = "";
                foreach (Student s in onlines)
                {
                    if (!_AllAnswers.Keys.Contains(s.Id)) lst = lst + s.Name + "\n";
                }
                TBUnSubmittedNames.Text = lst;
            }
            else
            if (count == 0)
                StopQAImpl();
            else
                BORUnSubmittedNames.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// The chosen file is loaded through DelayedAction, so it is set on the UI thread after
        /// this handler returns. A load failure is only logged.
        /// </summary>
        private void btnImage_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = "Images|*.jpg;*.png;*.bmp;*.jpeg|All File|*.*";
            dlg.RestoreDirectory = true;
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DelayedAction(new Action(() =>
                {
                    try
                    {
                        QAImage.Source = new BitmapImage(new Uri(dlg.FileName, UriKind.Absolute));
                    }
                    catch (Exception ex)
                    {
                        App.log.Debug(ex);
                    }
                }));
            }
        }
        /// <summary>
        /// Ends the round, whether it came from the stop button, the countdown or full submission.
        /// It stops the sound, clock and timer, shows the quit button and, for non-image types, the
        /// key pane and statistics page, then tells all devices to stop. Setting CurrentIndex to 0
        /// selects the first question and copies its key into _CurrentKey.
        /// </summary>
        void StopQAImpl()
        {
            if (_Player != null)
            {
                _Player.Stop();
                _Player = null;
            }
            DoingLayout.Visibility = Visibility.Hidden;
            if (!QAKey.IsImageType(CurrentType))
            {
                QAKeysPane.Visibility = Visibility.Visible;
            }
            BtnStopQA.Visibility = Visibility.Hidden;
            BtnQuitQA.Visibility = Visibility.Visible;
            ClockCtrl.Stop();
            Timer.Stop();

            CurrentIndex = 0;

            if (!QAKey.IsImageType(CurrentType))
            {
                BtnSwitchToStatistics.Visibility = Visibility.Visible;
                QAStudentLayout.Visibility = Visibility.Hidden;
                QAStatisticsLayout.Visibility = Visibility.Visible;
            }
            else
            {
                // Image types have no statistics page, so they slide straight to the student
                // answers page.
                SwitchToStatistics();
            }

            NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgHDQAStop", new JObject());
        }
        /// <summary>
        /// Slides the content layout left by one canvas width over 300 ms, bringing its right half
        /// into view, unless it is already past half way. Story_Completed then flips the switch
        /// button.
        /// </summary>
        private void SwitchToStatistics()
        {
            double left = Canvas.GetLeft(QAContentLayout);
            if (left > -QAContentCanvas.ActualWidth / 2)
            {
                DoubleAnimation daLeft = new DoubleAnimation(left, -QAContentCanvas.ActualWidth, TimeSpan.FromMilliseconds(300));
                Storyboard.SetTarget(daLeft, QAContentLayout);
                Storyboard.SetTargetProperty(daLeft, new PropertyPath(Canvas.LeftProperty));

                Storyboard story = new Storyboard();
                story.Children.Add(daLeft);
                story.Completed += Story_Completed;
                story.Begin();
            }
        }
        #region Students
        /// <summary>
        /// Encodes the question image as PNG bytes for sending inline, or returns null when there
        /// is no image. The source must be a BitmapSource for BitmapFrame.Create.
        /// </summary>
        byte[] GetQuestionImage()
        {
            if (QAImage.Source == null) return null;

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(QAImage.Source as BitmapSource));
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            encoder.Save(ms);
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] bytes = ms.ToArray();
            ms.Close();
            return bytes;
        }
        /// <summary>
        /// Writes the question image to savePath so it can be served by URL, returns whether a file
        /// was written, and records the path for Rescue. An image loaded from a file is copied and
        /// resized to 1600x900, with any non-zero copy result taken as success. Otherwise, or when
        /// the copy returns 0, the image is encoded as JPEG, and encoding errors are logged and
        /// give false.
        /// </summary>
        bool GetQuestionImage(string savePath)
        {
            var imgSource = QAImage.Source;
            if (imgSource == null) return false;

            string srcPath = null;
            if(imgSource is BitmapImage)
            {
                var uri = (imgSource as BitmapImage).UriSource;
                if (uri != null)
                {
                    srcPath = uri.LocalPath;
                }
            }

            if (srcPath != null)
            {
                int ret = ValvoroUtil.ECCopyFile(srcPath, savePath);
                if (ret != 0)
                {
                    ValvoroUtil.StretchImage(savePath, 1600, 900, 1);
                    _QAImagePath = savePath;
                    return true;
                }
            }

            try
            {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(imgSource as BitmapSource));
                var fs = new System.IO.FileStream(savePath, System.IO.FileMode.Create);
                encoder.Save(fs);
                fs.Close();
                _QAImagePath = savePath;
                return true;
            }
            catch (Exception ex)
            {
                App.log.Debug(ex);
                return false;
            }
        }
        private void OnAppendStudentAnswer(QAAnswerCollection c)
        {
            // A student who answers again replaces the earlier answer's widget.
            var old = _StuPanel.Children.OfType<Widgets.QAStuAnswer>().FirstOrDefault(w => (string)w.Tag == c.StudentId);
            if (old != null)
                _StuPanel.Children.Remove(old);
            // The widget is tagged with the student id, which is how the lookup above finds it for
            // replacement; the new widget goes at the end of the panel.
            Widgets.QAStuAnswer item = new Widgets.QAStuAnswer();
            item.Tag = c.StudentId;
            item.SetAnswers(CurrentType, ChoiceCount, QuestionCount, c);
            item.MouseDoubleClick += Item_MouseDoubleClick;
            _StuPanel.Children.Add(item);
        }
        #endregion
        #region Commands
        /// <summary>
        /// Passes the marked key and the question index to every student widget. Nothing happens
        /// before a round has created the panel.
        /// </summary>
        void NotifyAllStudentKeyChanged(QAKey key, int index)
        {
            if (_StuPanel != null)
                foreach (Widgets.QAStuAnswer w in _StuPanel.Children)
                {
                    w.SetKey(key, index);
                }
        }
        /// <summary>
        /// Double-clicking a student's widget opens that answer's image in a modal photo window
        /// through DelayedAction. The image is checked again when the action runs.
        /// </summary>
        private void Item_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Widgets.QAStuAnswer itemPanel = sender as Widgets.QAStuAnswer;
            if (itemPanel.Image != null)
            {
                DelayedAction(new Action(() =>
                {
                    if (itemPanel.Image != null)
                    {
                        CommWindows.PhotoWindow photoView = new CommWindows.PhotoWindow(itemPanel.Image);
                        photoView.ShowDialog();
                    }
                }));
            }
        }
        /// <summary>
        /// Runs the action on the UI thread about 100 ms later, queued from a pool thread, so it
        /// starts after the current event handler has returned.
        /// </summary>
        void DelayedAction(Action act)
        {
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(100);
                this.Dispatcher.BeginInvoke(act);
            });
        }
        /// <summary>
        /// A left click on the question image opens it for viewing after the short delay.
        /// </summary>
        private void QAImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DelayedAction(new Action(() =>
            {
                ShowPhotoWindow();
            }));
        }
        /// <summary>
        /// Shows the image modally with this window as owner. If the photo window reports a
        /// modified image, that becomes the new question image; errors are logged, not shown.
        /// </summary>
        void ShowPhotoWindow()
        {
            try
            {
                CommWindows.PhotoWindow w = new CommWindows.PhotoWindow(QAImage.Source);
                w.Owner = this;
                w.ShowDialog();
                if (w.modifyed != null)
                {
                    QAImage.Source = w.modifyed;
                }
            }
            catch (Exception ex)
            {
                App.log.Error("QAImageErr: " + ex);
            }
        }
        /// <summary>
        /// Picks a camera: a single device is used directly, several bring up a selector, and none
        /// shows a message and returns. An empty choice from the selector also returns; otherwise
        /// the captured bitmap, if any, becomes the question image after the delay.
        /// </summary>
        private void btnCam_Click(object sender, RoutedEventArgs e)
        {
            List<string> devs = MediaLib.CameraManager.Inst.EnumCameras();
            string vcam = "";
            if (devs.Count == 1) vcam = devs[0];
            else if (devs.Count > 1)
            {
                CommWindows.CAMSelectorWindow dlg = new CommWindows.CAMSelectorWindow(devs);
                dlg.Owner = this;
                dlg.ShowDialog();
                if (dlg.SelectedCam != null) vcam = dlg.SelectedCam;
            }
            else
            {
                MessageWindow w = new MessageWindow(Properties.Resources.Main_TipNoCamera, Properties.Resources.Set_Tip, MessageWindowType.Message)
                {
                    Owner = this
                };
                w.ShowDialog();

                return;
            }
            if (vcam == "") return;

            CommWindows.CameraWindow camWindow = new CommWindows.CameraWindow(vcam);
            camWindow.ShowDialog();

            if (camWindow.CaptureBitmap != null)
            {
                DelayedAction(new Action(() =>
                {
                    QAImage.Source = camWindow.CaptureBitmap;
                }));
            }
        }
        /// <summary>
        /// Hides this window while the snapshot window is shown modally. Afterwards it loads the
        /// snapshot path, if any, as the question image and brings this window to the front.
        /// </summary>
        private void btnDesk_Click(object sender, RoutedEventArgs e)
        {
            Visibility = System.Windows.Visibility.Hidden;

            Widgets.Snapshot w = new Widgets.Snapshot();
            w.ShowDialog();


            System.Windows.Interop.WindowInteropHelper wndHelper = new System.Windows.Interop.WindowInteropHelper(this);

            if (w.snapPath != null)
            {
                DelayedAction(new Action(() =>
                {
                    QAImage.Source = ValvoroUtil.LoadImage(w.snapPath);
                    ValvoroUtil.ECSetWindowFront(wndHelper.Handle);
                }));
            }
            else
            {
                ValvoroUtil.ECSetWindowFront(wndHelper.Handle);
            }
            Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Rotates the switch button a further 180 degrees about its centre after each slide, so
        /// its orientation alternates with the visible page.
        /// </summary>
        private void Story_Completed(object sender, EventArgs e)
        {
            Point cp = new Point(btnSwitch.ActualWidth / 2, btnSwitch.ActualHeight / 2);
            Matrix mtx = btnSwitch.RenderTransform.Value;
            mtx.RotateAt(180, cp.X, cp.Y);
            btnSwitch.RenderTransform = new MatrixTransform(mtx);

            btnSwitch.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Toggles between the two pages. If the layout is more than half way left it slides back
        /// to 0, otherwise to minus one canvas width, both over 300 ms.
        /// </summary>
        private void btnSwitch_Click(object sender, RoutedEventArgs e)
        {
            double left = Canvas.GetLeft(QAContentLayout);
            DoubleAnimation daLeft;
            Storyboard story = new Storyboard();
            if (left < -QAContentCanvas.ActualWidth / 2)
            {
                daLeft = new DoubleAnimation(left, 0, TimeSpan.FromMilliseconds(300));
            }
            else
            {
                daLeft = new DoubleAnimation(left, -QAContentCanvas.ActualWidth, TimeSpan.FromMilliseconds(300));
            }
            Storyboard.SetTarget(daLeft, QAContentLayout);
            Storyboard.SetTargetProperty(daLeft, new PropertyPath(Canvas.LeftProperty));
            story.Children.Add(daLeft);
            story.Completed += Story_Completed;
            story.Begin();
        }
        /// <summary>
        /// When the hourglass is checked, the plus and minus buttons appear and the minutes text
        /// turns black; when unchecked, they collapse and the text turns grey.
        /// </summary>
        private void CBHourglass_Click(object sender, RoutedEventArgs e)
        {
            if (CBHourglass.IsChecked == true)
            {
                BtnAdd.Visibility = Visibility.Visible;
                BtnMinus.Visibility = Visibility.Visible;
                tbHourglass.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            }
            else
            {
                BtnAdd.Visibility = Visibility.Collapsed;
                BtnMinus.Visibility = Visibility.Collapsed;
                tbHourglass.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#bababa"));
            }
        }
        /// <summary>
        /// Works as a hand-made radio group: only the clicked FakeRadioButton stays checked, and
        /// its text is parsed as the question count. The button text must be a whole number, or
        /// int.Parse throws.
        /// </summary>
        private void QACount_Click(object sender, RoutedEventArgs e)
        {
            if (QACountLayout == null) return;

            foreach (var obj in QACountLayout.Children)
            {
                if (obj.GetType() != typeof(ValvoroControl.FakeRadioButton)) continue;

                (obj as ValvoroControl.FakeRadioButton).IsChecked = obj == sender;
            }

            QuestionCount = int.Parse((sender as ValvoroControl.FakeRadioButton).Text);
        }
        /// <summary>
        /// Same pattern for the option count, which the choice types use.
        /// </summary>
        private void QAChoiceCount_Click(object sender, RoutedEventArgs e)
        {
            if (QAChoiceCountLayout == null) return;

            foreach (var obj in QAChoiceCountLayout.Children)
            {
                if (obj.GetType() != typeof(ValvoroControl.FakeRadioButton)) continue;

                (obj as ValvoroControl.FakeRadioButton).IsChecked = obj == sender;
            }

            ChoiceCount = int.Parse((sender as ValvoroControl.FakeRadioButton).Text);
        }
        /// <summary>
        /// A QAItem reports a changed key. It becomes the selected question, its key is marked in
        /// _CurrentKey, and the key and its index are passed to every student widget.
        /// </summary>
        private void Item_KeyChanged(object sender, RoutedEventArgs e)
        {
            QAItem item = sender as QAItem;
            for (int i = 0; i < QAKeysLayout.Children.Count; i++)
            {
                QAItem subItem = (QAItem)QAKeysLayout.Children[i];
                if (subItem == item)
                {
                    subItem.Selected = true;
                    CurrentIndex = i;
                    _CurrentKey.KeyCode = subItem.Key.KeyCode;
                    NotifyAllStudentKeyChanged(subItem.Key, i);
                }
                else
                {
                    subItem.Selected = false;
                }
            }
        }
        /// <summary>
        /// Starts the round. It reads the time limit, builds the answer panel and, for non-image
        /// types, one QAItem per question, resets the sound, starts the timer and sends the start
        /// message. The limit is the Tag set by the plus and minus buttons, or 2 minutes if they
        /// were never used.
        /// </summary>
        private void BtnStartQA_Click(object sender, RoutedEventArgs e)
        {
            QesLayout.Visibility = Visibility.Hidden;
            DoingLayout.Visibility = Visibility.Visible;

            if (CBHourglass.IsChecked == true)
            {
                Hourglass = (tbHourglass.Tag == null) ? 2 : (int)tbHourglass.Tag;
            }
            else
            {
                Hourglass = 0;
            }

            // The clock is given the limit in milliseconds, so 2 minutes gives 120000.
            ClockCtrl.Start(Hourglass * 60 * 1000);

            if (QAKey.IsImageType(CurrentType))
            {
                _StuPanel = new WrapPanel();

                // The panel's width follows the scroll viewer's actual width through a binding, so
                // its widgets reflow when the viewer resizes.
                _StuPanel.SetBinding(Panel.WidthProperty, new Binding()
                {
                    Path = new PropertyPath("ActualWidth"),
                    ElementName = "QAStudentStatisticsScrollLayout",
                });
                QAStudentStatisticsScrollLayout.Content = _StuPanel;
            }
            else
            {
                _StuPanel = new StackPanel();

                _StuPanel.SetBinding(Panel.WidthProperty, new Binding()
                {
                    Path = new PropertyPath("ActualWidth"),
                    ElementName = "QAStudentStatisticsScrollLayout",
                });
                QAStudentStatisticsScrollLayout.Content = _StuPanel;

                // CurrentIndex and Item_KeyChanged treat child i of QAKeysLayout as question i.
                for (int i = 0; i < QuestionCount; i++)
                {
                    QAItem item = new QAItem();
                    item.Index = i;
                    item.SetQAType(CurrentType, ChoiceCount);
                    if (i == 0) item.Selected = true;

                    item.KeyChanged += Item_KeyChanged;
                    QAKeysLayout.Children.Add(item);
                }
            }

            if (_Player != null)
            {
                _Player.Stop();
                _Player = null;
            }

            // Index 0 selects the first QAItem and copies its key into _CurrentKey.
            CurrentIndex = 0;

            StartClock = ValvoroUtil.gettime();
            Timer.Start();

            TBUnSubmittedCounter.Visibility = Visibility.Visible;
            BORUnSubmittedNames.Visibility = Visibility.Hidden;
            BtnStartQA.Visibility = Visibility.Hidden;
            BtnStopQA.Visibility = Visibility.Visible;

            if (QAKey.IsImageType(CurrentType))
            {
                QAStudentLayout.Visibility = Visibility.Visible;
                QAStatisticsLayout.Visibility = Visibility.Hidden;
            }
            else
            {
                QAStudentLayout.Visibility = Visibility.Hidden;
                QAStatisticsLayout.Visibility = Visibility.Visible;
            }

            // The start message carries the type, both counts and the round id. If the image was
            // saved and the temp file has a URL, devices get "imageUrl"; otherwise the PNG bytes
            // go along as binary data, and those are null when there is no image.
            JObject jParams = new JObject();
            jParams["type"] = (int)CurrentType;
            jParams["choiceCount"] = ChoiceCount;
            jParams["questionCount"] = QuestionCount;
            jParams["id"] = _QAID;
            string filePath = ValvoroUtil.GetTempDirectory() + "\\QA_" + DateTime.Now.ToString("yyyyMMddHHmmss")+".JPG";
            string webPath = ValvoroUtil.LocalFileToHttpUrl(filePath);
            if (GetQuestionImage(filePath) && webPath != null)
            {
                jParams["imageUrl"] = webPath;
                NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgHDQAStart", jParams);
            }
            else
            {
                NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgHDQAStart", jParams, GetQuestionImage());
            }

            // After the short delay, the layout is resized to the canvas again and the student
            // page is shown for every type, replacing the page chosen above.
            DelayedAction(new Action(() =>
            {
                QAContentLayout.Width = QAContentCanvas.ActualWidth * 2;
                QAStudentLayout.Visibility = Visibility.Visible;
                QAStatisticsLayout.Visibility = Visibility.Hidden;
            }));

            // From here on, UpdateQAImage is ignored and Rescue resends the round.
            _IsStarted = true;
        }
        private void BtnStopQA_Click(object sender, RoutedEventArgs e)
        {
            StopQAImpl();
        }
        /// <summary>
        /// Asks for confirmation only when no key has been marked; with a key marked, it closes at
        /// once.
        /// </summary>
        private void BtnQuitQA_Click(object sender, RoutedEventArgs e)
        {
            if (_CurrentKey.IsEmpty)
            {
                MessageWindow dlg = new MessageWindow("确认退出？", "提示", MessageWindowType.YesNo) { Owner = this };
                dlg.ShowDialog();
                if (dlg.Ret == DialogRetCode.RetYes)
                {
                    CloseQAWindow();
                }
            }
            else
            {
                CloseQAWindow();
            }
        }
        /// <summary>
        /// Tells all devices the round is closed, stops receiving messages and closes. Setting
        /// _ForceClose first is what lets Window_Closing allow the close.
        /// </summary>
        public void CloseQAWindow()
        {
            NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgHDQAClose", new JObject());
            ((MainWindow)Application.Current.MainWindow).RecvDispatcher -= QAWindow_HandleRecv;
            _ForceClose = true;
            Close();
        }
        /// <summary>
        /// The minutes start from 2 when the Tag is unset and rise by one with no upper bound,
        /// shown as two digits: 3 shows "03:00".
        /// </summary>
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            int min = 2;
            if (tbHourglass.Tag != null)
            {
                min = (int)tbHourglass.Tag;
            }

            min++;
            tbHourglass.Text = string.Format("{0:d2}:00", min);
            tbHourglass.Tag = min;
        }
        /// <summary>
        /// Going down stops at 1, so these buttons never set the limit to zero or below.
        /// </summary>
        private void BtnMinus_Click(object sender, RoutedEventArgs e)
        {
            int min = 2;
            if (tbHourglass.Tag != null)
            {
                min = (int)tbHourglass.Tag;
            }

            min--;
            if (min <= 0) min = 1;
            tbHourglass.Text = string.Format("{0:d2}:00", min);
            tbHourglass.Tag = min;
        }
        private void BtnSwitchToStuAnswer_Click(object sender, RoutedEventArgs e)
        {
            QAStatisticsLayout.Visibility = Visibility.Hidden;
            QAStudentLayout.Visibility = Visibility.Visible;
            // 学生作答列表在画布右半边, 滑入才能看到
            SwitchToStatistics();
        }
        /// <summary>
        /// Shows the statistics page without sliding the layout.
        /// </summary>
        private void BtnSwitchToStatistics_Click(object sender, RoutedEventArgs e)
        {
            QAStatisticsLayout.Visibility = Visibility.Visible;
            QAStudentLayout.Visibility = Visibility.Hidden;
        }
        #endregion
        /// <summary>
        /// Any close that does not come through CloseQAWindow is cancelled, including Alt+F4.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_ForceClose == false)
                e.Cancel = true;
        }

        /// <summary>
        /// Each type button sets CurrentType, which updates the label and the count selectors.
        /// </summary>
        private void BtnTypeSingle_Checked(object sender, RoutedEventArgs e)
        {
            CurrentType = QAType.QA_SingleChoice;
        }

        private void BtnTypeMulti_Checked(object sender, RoutedEventArgs e)
        {
            CurrentType = QAType.QA_MultipleChoice;
        }

        private void BtnTypeJudge_Checked(object sender, RoutedEventArgs e)
        {
            CurrentType = QAType.QA_YesNo;
        }

        private void BtnTypeBlank_Checked(object sender, RoutedEventArgs e)
        {
            CurrentType = QAType.QA_Blank;
        }

        private void BtnTypePaint_Checked(object sender, RoutedEventArgs e)
        {
            CurrentType = QAType.QA_LongBlank;
        }

        private void BtnTypePhoto_Checked(object sender, RoutedEventArgs e)
        {
            CurrentType = QAType.QA_Photo;
        }

        /// <summary>
        /// Steps outside the question range are ignored by the CurrentIndex setter.
        /// </summary>
        private void BtnPrevious_Click(object sender, RoutedEventArgs e)
        {
            CurrentIndex--;
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            CurrentIndex++;
        }

        /// <summary>
        /// Other code can replace the question image only before the round starts.
        /// </summary>
        public void UpdateQAImage(BitmapImage img)
        {
            if (!_IsStarted)
            {
                QAImage.Source = img;
            }
        }

        /// <summary>
        /// 在期间指定设备重新加入了，本命令被调用用于救场
        /// </summary>
        /// <param name="devId"></param>
        public void Rescue(string devId)
        {
            // Only a running round is resent, with the same round id so this device's replies are
            // accepted. The saved temp file is sent by URL if it still exists; otherwise the image
            // goes inline as PNG bytes.
            if (_IsStarted)
            {
                JObject jParams = new JObject();
                jParams["type"] = (int)CurrentType;
                jParams["choiceCount"] = ChoiceCount;
                jParams["questionCount"] = QuestionCount;
                jParams["id"] = _QAID;
                if (_QAImagePath != null && System.IO.File.Exists(_QAImagePath))
                {
                    string webPath = ValvoroUtil.LocalFileToHttpUrl(_QAImagePath);
                    jParams["imageUrl"] = webPath;
                    NetServer.Inst.Send(devId, "com.ixroria.smartclass.msg.MsgHDQAStart", jParams);
                }
                else
                {
                    NetServer.Inst.Send(devId, "com.ixroria.smartclass.msg.MsgHDQAStart", jParams, GetQuestionImage());
                }
            }
        }
    }
}
