/*
 * Models student answers to questions: QAAnswer extends QAKey with the answering student's id,
 * name and an image, and QAAnswerCollection groups answers under one student. Both copy the
 * student's name from StudentRoster.Inst once, at construction, so later roster changes are not
 * picked up.
 */
using System;

using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace EasyClassServer
{
    public class QAAnswer : QAKey
    {
        private string _StudentId;

        private string _StudentName;

        public string StudentId
        {
            get
            {
                return _StudentId;
            }
        }

        public string StudentName
        {
            get
            {
                return _StudentName;
            }
        }

        /// <summary>
        /// The constructor never sets Image, so it stays null until a caller assigns it.
        /// </summary>
        public BitmapImage Image { set; get; }

        public QAAnswer(string stuId, QAType type, int choiceCount)
        {
            _StudentId = stuId;
            _StudentName = StudentRoster.Inst[stuId].Name;
            // Type and ChoiceCount are inherited from QAKey.
            this.Type = type;
            this.ChoiceCount = choiceCount;
        }
    }

    public class QAAnswerCollection
    {
        private string _StudentId;

        private string _StudentName;

        /// <summary>
        /// The list is created once and never replaced, so views bound to Answers keep seeing every
        /// later add or remove.
        /// </summary>
        private ObservableCollection<QAAnswer> _Answers = new ObservableCollection<QAAnswer>();

        public QAAnswerCollection(string stuId)
        {
            _StudentId = stuId;
            _StudentName = StudentRoster.Inst[stuId].Name;
        }

        public string StudentId
        {
            get
            {
                return _StudentId;
            }
        }

        public string StudentName
        {
            get
            {
                return _StudentName;
            }
        }

        public ObservableCollection<QAAnswer> Answers
        {
            get
            {
                return _Answers;
            }
        }
    }
}
