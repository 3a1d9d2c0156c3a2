using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EasyClassServer.ValvoroControl;

namespace EasyClassServer
{
    /// <summary>
    /// 评价: 好评加一分, 差评减一分, 记到这些学生的积分上. 关闭而不选时Score为0.
    /// </summary>
    public partial class PraiseWindow : Window
    {
        public int Score;
        private List<string> _ids;

        public PraiseWindow(List<string> ids)
        {
            InitializeComponent();
            _ids = ids;
            // Text keys are Praise_Good1..8 and Praise_Bad1..8. Every good button gives +1 and
            // every bad button gives -1.
            for (int i = 1; i <= 8; i++)
            {
                AddButton(GoodLayout, "Praise_Good" + i, 1);
                AddButton(BadLayout, "Praise_Bad" + i, -1);
            }
        }

        private void AddButton(Panel layout, string textKey, int score)
        {
            FakeButton btn = new FakeButton();
            btn.Text = Properties.Resources.ResourceManager.GetString(textKey, Properties.Resources.Culture);
            btn.Margin = new Thickness(4);
            btn.Click += (s, e) => Praise(score);
            layout.Children.Add(btn);
        }

        private void Praise(int score)
        {
            // Records the choice for the caller. It stays 0 only when the window is closed without
            // a click.
            Score = score;
            foreach (string id in _ids)
            {
                // Ids that give no student are skipped. The rest all get the same change.
                Student stu = StudentRoster.Inst[id];
                if (stu != null)
                {
                    stu.Score += score;
                }
            }
            Close();
        }
    }
}
