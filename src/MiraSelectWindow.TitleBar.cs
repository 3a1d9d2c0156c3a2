using EasyClassServer.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer
{
    /// <summary>
    /// EasyClassServer mira选择窗口: 标题栏拖动; 学生列表在MiraSelectWindow.xaml.cs
    /// </summary>
    public partial class MiraSelectWindow : Window
    {
        private void TitleLayout_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, which this handler guarantees.
            DragMove();
        }
    }
}
