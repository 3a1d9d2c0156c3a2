using System.Collections.Generic;
using System.Windows;
using EasyClassServer.ValvoroControl;

namespace EasyClassServer.CommWindows
{
    /// <summary>
    /// 选择摄像头: 单击一个即选中它并关闭; 直接关闭时SelectedCam为null
    /// </summary>
    public partial class CAMSelectorWindow : Window
    {
        public string SelectedCam = null;

        public CAMSelectorWindow(List<string> cams)
        {
            InitializeComponent();
            foreach (string cam in cams)
            {
                FakeButton btn = new FakeButton { Text = cam, Margin = new Thickness(4) };
                // foreach gives each lambda its own cam, so every button reports its own name.
                // Closing right away lets the caller read SelectedCam once the dialog returns.
                btn.Click += (s, e) =>
                {
                    SelectedCam = cam;
                    Close();
                };
                CamLayout.Children.Add(btn);
            }
        }
    }
}
