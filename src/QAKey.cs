/*
 * Models the answer key of one question. For choice and yes/no types, position i of KeyCode stands
 * for option i, and a '1' there marks that option as chosen; blank-type keys hold free text, and
 * X_Code and N_Code are marker codes. Static helpers turn a code into display text from Resources,
 * test it for emptiness and convert it to and from an integer bit mask, and compare backs ==, !=
 * and Equals. Setters for Type, ChoiceCount and KeyCode raise PropertyChanged, while KeyString and
 * IsEmpty are worked out on each read and raise no event of their own.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using EasyClassServer.Properties;

namespace EasyClassServer
{
    //题目类型, 以(int)发给终端
    public enum QAType
    {
        /// <summary>
        /// Values follow declaration order from 0, so reordering or inserting members changes the
        /// numbers terminals receive.
        /// </summary>
        QA_SingleChoice,
        QA_MultipleChoice,
        QA_YesNo,
        QA_Blank,
        QA_LongBlank,   //手写, 答案为图片
        QA_Photo,
    }

    public class QAKey : INotifyPropertyChanged
    {
        public static readonly String ErrorKeycode = "X_Code";
        public static readonly String NoneKeycode = "N_Code";
        private QAType _Type;
        private int _ChoiceCount;
        private String _KeyCode;

        public String Tag;

        public QAType Type {
            get {
                return _Type;
            }
            set {
                if (_Type != value)
                {
                    _Type = value;
                    RaisePropertyChangeEvent("Type");
                }
            }
        }

        public int ChoiceCount {
            get {
                // A yes/no question always reports two choices, whatever is stored.
                if (Type == QAType.QA_YesNo) {
                    return 2;
                }
                return _ChoiceCount;
            }
            set {
                // For yes/no the stored count is forced to 2, and the event fires even when
                // nothing changed.
                if (Type == QAType.QA_YesNo)
                {
                    _ChoiceCount = 2;
                    RaisePropertyChangeEvent("ChoiceCount");
                }
                else
                {
                    if (_ChoiceCount != value)
                    {
                        _ChoiceCount = value;
                        RaisePropertyChangeEvent("ChoiceCount");
                    }
                }
            }
        }
        public String KeyCode {
            get {
                return _KeyCode;
            }
            set {
                // Raises the event on every set, even when the value is unchanged.
                _KeyCode = value;
                RaisePropertyChangeEvent("KeyCode");
            }
        }

        public string KeyString {
            get {
                return GetKeyString(Type, KeyCode);
            }
        }

        public bool IsEmpty {
            get {
                return CheckEmptyKey(Type, KeyCode);
            }
        }

        /// <summary>
        /// The types must match. Two empty keys are equal whatever their codes. Choice, yes/no and
        /// short-blank keys compare their codes as exact strings, so "10" and "010" differ. Any
        /// other type is equal only when both keys are empty. A null key equals only null.
        /// </summary>
        public static bool compare(QAKey key1, QAKey key2)
        {
            // Null is tested with is null, because == here would call this overloaded operator and
            // recurse.
            if (key1 is null || key2 is null)
            {
                return key1 is null && key2 is null;
            }
            if (key1.Type != key2.Type)
            {
                return false;
            }
            if (key1.IsEmpty && key2.IsEmpty)
            {
                return true;
            }
            switch (key1.Type)
            {
                case QAType.QA_MultipleChoice:
                case QAType.QA_SingleChoice:
                case QAType.QA_YesNo:
                case QAType.QA_Blank:
                    return key1.KeyCode == key2.KeyCode;

                default:
                    break;
            }
            return false;
        }

        public static bool operator ==(QAKey key1, QAKey key2)
        {
            return compare(key1 , key2);
        }

        public static bool operator !=(QAKey key1, QAKey key2)
        {
            return !(compare(key1 ,  key2));
        }

        public override int GetHashCode()
        {
            // Equal keys always share their type, whatever their codes.
            return Type.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            if (obj == null || obj.GetType() != this.GetType())
            {
                return false;
            }
            // obj was checked to be exactly a QAKey, so the cast succeeds and == goes to compare.
            return this == obj as QAKey;
        }

        public static string GetKeyString(QAType type, string keyCode)
        {
            // Null, empty and the none marker show as no answer, while the error marker has its
            // own text.
            if (String.IsNullOrEmpty(keyCode) || keyCode == NoneKeycode)
            {
                return Resources.QA_AnswerNone;
            }
            if (keyCode == ErrorKeycode)
            {
                return Resources.QA_AnswerNo;
            }

            string str = "";
            bool bempty = true;
            if (type == QAType.QA_SingleChoice || type == QAType.QA_MultipleChoice)
            {
                // Each '1' adds the letter for its position, so "0101" gives "BD".
                for (int i = 0; i < keyCode.Length; i++)
                {
                    if (keyCode[i] == '1')
                    {
                        str += ((char)('A' + i));
                        bempty = false;
                    }
                }
            }
            else if (type == QAType.QA_YesNo)
            {
                // Only "10" and "01" count, and any other yes/no code shows as no answer.
                if (keyCode == "10")
                {
                    bempty = false;
                    str = Resources.QA_Yes;
                }
                else if (keyCode == "01")
                {
                    bempty = false;
                    str = Resources.QA_No;
                }
            }
            else
            {
                // Other types show the code as it stands.
                str = keyCode;
                if (!String.IsNullOrEmpty(keyCode))
                {
                    bempty = false;
                }
            }
            if (bempty)
            {
                str = Resources.QA_AnswerNone;
            }
            return str;
        }

        public static bool CheckEmptyKey(QAType type, string keyCode)
        {
            if (keyCode == null || keyCode == "")
            {
                return true;
            }
            // Choice and yes/no codes are empty when no character is '1', so both marker codes
            // count as empty for them; for other types any non-empty string is an answer.
            if (type == QAType.QA_SingleChoice || type == QAType.QA_MultipleChoice || type == QAType.QA_YesNo)
            {
                for (int i = 0; i < keyCode.Length; i++)
                {
                    if (keyCode[i] == '1')
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the low count bits of a, most significant first: a = 5 with count = 4 gives
        /// "0101". Higher bits are dropped, and count 0 gives "".
        /// </summary>
        public static String Int2KeyCode(int a, int count)
        {
            String o = "";
            for (int i = 0; i < count; i++)
            {
                int s = 1 & (a >> (count - i - 1));
                o += (s == 1) ? '1' : '0';
            }
            return o;
        }

        /// <summary>
        /// Inverse of Int2KeyCode, so "0101" gives 5. Characters other than '1' count as 0, and
        /// null gives 0.
        /// </summary>
        public static int KeyCode2Int(String keyCode)
        {
            if (keyCode == null)
            {
                return 0;
            }
            int o = 0;
            for (int i = 0; i < keyCode.Length; i++)
            {
                if (keyCode[i] == '1')
                {
                    o |= 1 << (keyCode.Length - i - 1);
                }
            }
            return o;
        }

        public static bool IsImageType(QAType type)
        {
            // These two types take an image as the answer.
            return type == QAType.QA_LongBlank || type == QAType.QA_Photo;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChangeEvent(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
