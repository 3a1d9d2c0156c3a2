using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EasyClassServer.ValvoroControl
{
    /// <summary>
    /// 滑动清屏: 把滑块拖到尽头松开时触发OnErase, 没拖到尽头则滑回起点
    /// </summary>
    public class ToggleSlider : Slider
    {
        public delegate void OnEraseDelegate();

        /// <summary>
        /// The empty default lets OnErase() be raised with no subscriber attached.
        /// </summary>
        public event OnEraseDelegate OnErase = delegate { };

        public ToggleSlider()
        {
            Minimum = 0;
            Maximum = 100;
            Width = 200;
            // 按下时不取焦点, 否则所在的面板失去焦点而隐藏, 拖动中断
            Focusable = false;
        }

        public double Pos
        {
            get { return Value; }
            set { Value = value; }
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            // Only a drag released at Maximum (100) erases. Any other release, even at 99, snaps
            // the thumb back to 0.
            if (Pos >= Maximum)
                OnErase();
            else
                Pos = Minimum;
        }
    }
}
