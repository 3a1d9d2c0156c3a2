using EasyClassServer;
using EasyClassServer.Properties;
using Xunit;

namespace EasyClassServer.Tests
{
    public class QAKeyTests
    {
        static QAKey Key(QAType type, string code, int choices = 4)
        {
            return new QAKey { Type = type, ChoiceCount = choices, KeyCode = code };
        }

        [Fact]
        public void KeyCodesConvertBothWays()
        {
            // One digit per choice, A first: 6 is 0110 in four bits, meaning B and C are chosen
            // (see the "BC" case below).
            Assert.Equal("0110", QAKey.Int2KeyCode(6, 4));
            Assert.Equal(6, QAKey.KeyCode2Int("0110"));
            // A null code counts as 0.
            Assert.Equal(0, QAKey.KeyCode2Int(null));
        }

        [Fact]
        public void KeyStringsNameTheChosenAnswers()
        {
            Assert.Equal("BC", QAKey.GetKeyString(QAType.QA_MultipleChoice, "0110"));
            Assert.Equal(Resources.QA_Yes, QAKey.GetKeyString(QAType.QA_YesNo, "10"));
            Assert.Equal(Resources.QA_No, QAKey.GetKeyString(QAType.QA_YesNo, "01"));
            Assert.Equal(Resources.QA_AnswerNone, QAKey.GetKeyString(QAType.QA_SingleChoice, "0000"));
            // ErrorKeycode shows as the "no answer" text. Any other blank text is shown as it is.
            Assert.Equal(Resources.QA_AnswerNo, QAKey.GetKeyString(QAType.QA_Blank, QAKey.ErrorKeycode));
            Assert.Equal("42", QAKey.GetKeyString(QAType.QA_Blank, "42"));
        }

        [Fact]
        public void ChoiceJudgeAndBlankKeysCompareByCode()
        {
            // Equality compares both type and code.
            Assert.True(Key(QAType.QA_SingleChoice, "0100") == Key(QAType.QA_SingleChoice, "0100"));
            Assert.False(Key(QAType.QA_SingleChoice, "0100") == Key(QAType.QA_SingleChoice, "1000"));
            // Same code, other type.
            Assert.False(Key(QAType.QA_SingleChoice, "0100") == Key(QAType.QA_MultipleChoice, "0100"));
            Assert.True(Key(QAType.QA_YesNo, "10") == Key(QAType.QA_YesNo, "10"));
            Assert.True(Key(QAType.QA_Blank, "42") == Key(QAType.QA_Blank, "42"));
            Assert.True(Key(QAType.QA_Blank, "42") != Key(QAType.QA_Blank, "24"));
            // Two empty keys match whatever their codes.
            Assert.True(Key(QAType.QA_MultipleChoice, "0000") == Key(QAType.QA_MultipleChoice, ""));
            // Image answers are never graded equal unless both are empty.
            Assert.False(Key(QAType.QA_Photo, "a.png") == Key(QAType.QA_Photo, "a.png"));
            // A missing key equals only another missing key.
            Assert.True(Key(QAType.QA_Blank, "42") != null);
            // The cast makes == resolve to the QAKey operator.
            Assert.True((QAKey)null == null);
        }

        [Fact]
        public void JudgeQuestionsAlwaysHaveTwoChoices()
        {
            // A yes/no key is held at 2 choices whatever count is given, here 5.
            Assert.Equal(2, Key(QAType.QA_YesNo, "10", 5).ChoiceCount);
        }
    }
}
