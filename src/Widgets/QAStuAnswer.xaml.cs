using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EasyClassServer.Widgets
{
    /// <summary>
    /// 一个学生的作答: 每题的答案, 设置了正确答案后对的显示绿色, 错的显示红色;
    /// 图片题显示学生交上来的图片.
    /// </summary>
    public partial class QAStuAnswer : UserControl
    {
        private List<QAAnswer> _answers = new List<QAAnswer>();
        private List<TextBlock> _texts = new List<TextBlock>();

        public QAStuAnswer()
        {
            InitializeComponent();
        }

        public BitmapImage Image
        {
            // Null when the student has no answers.
            get { return _answers.Count > 0 ? _answers[0].Image : null; }
        }

        public void SetAnswers(QAType type, int choiceCount, int questionCount, QAAnswerCollection c)
        {
            TBName.Text = c.StudentName;
            // Clearing all three together keeps _answers and _texts index-aligned with the rows,
            // which SetKey relies on.
            _answers.Clear();
            _texts.Clear();
            AnswerLayout.Children.Clear();
            // Image questions show only the first answer's picture and build no rows. _texts stays
            // empty, so SetKey ignores every index.
            if (QAKey.IsImageType(type))
            {
                MainLayout.Orientation = Orientation.Vertical;
                ImageCtrl.Visibility = Visibility.Visible;
                _answers.AddRange(c.Answers);
                ImageCtrl.Source = Image;
                return;
            }
            for (int i = 0; i < questionCount; i++)
            {
                // A student with fewer answers than questions gets a blank answer for each missing
                // one, so every question still has a row.
                QAAnswer qa = i < c.Answers.Count ? c.Answers[i] : new QAAnswer(c.StudentId, type, choiceCount);
                TextBlock tb = new TextBlock();
                tb.Text = string.Format("{0}. {1}", i + 1, qa.KeyString);
                tb.FontSize = 22;
                tb.Margin = new Thickness(8, 0, 8, 0);
                _answers.Add(qa);
                _texts.Add(tb);
                AnswerLayout.Children.Add(tb);
            }
        }

        public void SetKey(QAKey key, int index)
        {
            if (index < 0 || index >= _texts.Count)
                return;
            // An empty key means no correct answer is set, so the row stays black.
            if (key.IsEmpty)
                _texts[index].Foreground = Brushes.Black;
            else
                _texts[index].Foreground = (_answers[index] == key) ? Brushes.Green : Brushes.Red;
        }
    }
}
