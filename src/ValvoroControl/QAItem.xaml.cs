/*
 * Shows one numbered answer-key row and lets the user set its correct answer by clicking option
 * buttons or typing in a text box. SetQAType decides which of the buttons A–F, Yes/No and the
 * blank box are visible. The Key property reads the current marks back as a QAKey, and when
 * assigned it reapplies the type and checks the buttons from a code string. Clicks and text edits
 * raise the bubbling KeyChanged event, while changing Selected shows the marker icon and raises
 * SelectChanged, so a parent can handle every row with one handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// QAItem.xaml 的交互逻辑
    /// </summary>
    public partial class QAItem : UserControl
    {
        /// <summary>
        /// Bubbling, so a container of many rows can listen once; raised after each click that
        /// changes a mark and on each edit of the blank box.
        /// </summary>
        public static readonly RoutedEvent QASetKeyRoutedEvent = EventManager.RegisterRoutedEvent("QASetKeyRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(QAItem));
        public event RoutedEventHandler KeyChanged
        {
            add { AddHandler(QASetKeyRoutedEvent, value); }
            remove { RemoveHandler(QASetKeyRoutedEvent, value); }
        }

        public static readonly RoutedEvent QASelectChangedRoutedEvent = EventManager.RegisterRoutedEvent("QASelectChangedRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(QAItem));
        public event RoutedEventHandler SelectChanged
        {
            add { AddHandler(QASelectChangedRoutedEvent, value); }
            remove { RemoveHandler(QASelectChangedRoutedEvent, value); }
        }

        public QAItem()
        {
            InitializeComponent();
            // Button order is fixed: indices 0–5 are A–F and 6–7 are Yes and No; SetQAType, Key
            // and Btn_Clicked all index by these positions.
            _Btns = new FakeButton[] { BtnA, BtnB, BtnC, BtnD, BtnE, BtnF, BtnYes, BtnNo };
            // Same order as _Btns with the blank box appended at index 8, so a choice count maps
            // directly onto visibility.
            _Elements = new FrameworkElement[] { BtnA, BtnB, BtnC, BtnD, BtnE, BtnF, BtnYes, BtnNo, TBBlank };
        }

        QAType _Type;
        FakeButton[] _Btns;
        FrameworkElement[] _Elements;
        /// <summary>
        /// Number of option buttons used by the choice types; Key reads and writes exactly this
        /// many characters.
        /// </summary>
        int _ChoiceCount = 4;
        bool _Selected;
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                // Assigning the current value again does nothing, so SelectChanged fires only on a
                // real change.
                if (_Selected != value)
                {
                    _Selected = value;

                    triIcon.Visibility = _Selected ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                    this.RaiseEvent(new RoutedEventArgs(QASelectChangedRoutedEvent, this));
                }
            }
        }

        public int Index
        {
            // The box shows a one-based number while the property is zero-based, e.g. Index = 0
            // displays "1"; the getter throws if the box does not hold an integer.
            get { return int.Parse(tbIndex.Text) - 1; }
            set { tbIndex.Text = (value + 1).ToString(); }
        }

        public void SetQAType(QAType type, int choiceCount)
        {
            switch (type)
            {
                case QAType.QA_SingleChoice:
                case QAType.QA_MultipleChoice:
                    for (int i = 0; i < _Elements.Length; i++)
                    {
                        // Shows the first choiceCount elements, e.g. 4 shows A–D and collapses E,
                        // F, Yes, No and the blank box.
                        _Elements[i].Visibility = i < choiceCount ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                    break;
                case QAType.QA_YesNo:
                    for (int i = 0; i < _Elements.Length; i++)
                    {
                        _Elements[i].Visibility = i == 6 || i == 7 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                    break;
                case QAType.QA_Blank:
                    for (int i = 0; i < _Btns.Length; i++)
                    {
                        _Btns[i].Visibility = Visibility.Collapsed;
                    }
                    TBBlank.Visibility = Visibility.Visible;
                    break;
                default:
                    for (int i = 0; i < _Elements.Length; i++)
                    {
                        _Elements[i].Visibility = Visibility.Collapsed;
                    }
                    break;
            }
            // Stored after the visibility pass so that Key and Btn_Clicked interpret marks under
            // the new type.
            _Type = type;
            _ChoiceCount = choiceCount;
        }

        public QAKey Key
        {
            get
            {
                string code = "";
                QAKey key = new QAKey();
                key.Type = _Type;
                key.ChoiceCount = _ChoiceCount;
                switch (_Type)
                {
                    case QAType.QA_SingleChoice:
                    case QAType.QA_MultipleChoice:
                        // One '1' or '0' per option in order, e.g. four options with only B
                        // checked gives "0100".
                        for (int i = 0; i < _ChoiceCount; i++)
                        {
                            code += _Btns[i].IsChecked ? "1" : "0";
                        }
                        break;
                    case QAType.QA_YesNo:
                        // Two characters, Yes then No, so a Yes answer reads "10"; for any type
                        // not listed here the code stays empty.
                        for (int i = 6; i <= 7; i++)
                        {
                            code += _Btns[i].IsChecked ? "1" : "0";
                        }
                        break;
                    case QAType.QA_Blank:
                        code = TBBlank.Text;                        
                        break;
                }
                key.KeyCode = code;
                return key;
            }
            set
            {
                // Runs first so _Type and _ChoiceCount below hold the assigned key's values;
                // KeyCode must then have at least ChoiceCount characters (two for yes/no) or
                // indexing throws.
                SetQAType(value.Type, value.ChoiceCount);
                switch (_Type)
                {
                    case QAType.QA_SingleChoice:
                    case QAType.QA_MultipleChoice:
                        for (int i = 0; i < _ChoiceCount; i++)
                        {
                            _Btns[i].IsChecked = value.KeyCode[i] == '1';
                        }
                        break;
                    case QAType.QA_YesNo:
                        for (int i = 0; i <= 1; i++)
                        {
                            _Btns[i + 6].IsChecked = value.KeyCode[i] == '1';
                        }
                        break;
                    case QAType.QA_Blank:
                        TBBlank.Text = value.KeyCode;
                        break;
                }
            }
        }

        private void TBBlank_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(QASetKeyRoutedEvent, this));
        }

        private void Btn_Clicked(object sender, RoutedEventArgs e)
        {
            FakeButton btn = (sender as FakeButton);
            if (_Type == QAType.QA_SingleChoice)
            {
                foreach (FakeButton button in _Btns)
                {
                    // Checks the clicked button and unchecks every other one in _Btns, giving
                    // radio-button behaviour.
                    button.IsChecked = (button == btn);
                }
                this.RaiseEvent(new RoutedEventArgs(QASetKeyRoutedEvent, this));
            }
            else if (_Type == QAType.QA_MultipleChoice)
            {
                // Each click toggles just this option, so any combination can be marked.
                btn.IsChecked = !btn.IsChecked;
                this.RaiseEvent(new RoutedEventArgs(QASetKeyRoutedEvent, this));
            }
            else if (_Type == QAType.QA_YesNo)
            {
                // Yes and No exclude each other; for the blank type, a click changes nothing and
                // raises no event.
                if (btn == BtnYes)
                {
                    BtnYes.IsChecked = true;
                    BtnNo.IsChecked = false;

                    this.RaiseEvent(new RoutedEventArgs(QASetKeyRoutedEvent, this));
                }
                else if (btn == BtnNo)
                {
                    BtnYes.IsChecked = false;
                    BtnNo.IsChecked = true;

                    this.RaiseEvent(new RoutedEventArgs(QASetKeyRoutedEvent, this));
                }
            }
        }
    }
}
