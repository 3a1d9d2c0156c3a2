/*
 * Image viewer that pages through a list of URLs, each paired with a local file path once one is
 * known. Setting Index clamps the value, requests downloads for up to two images on either side,
 * and shows the current image, or a tip while its file is missing. Downloads that finish later
 * arrive through DataManager's OnDownloaded event. They are handled on the UI thread, recorded in
 * the list, and displayed if they belong to the current image. The handler is removed when the
 * window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Threading;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EasyClassServer
{
    public partial class ImageViewWindow : Window
    {
        /// <summary>
        /// Item1 is the URL and Item2 the local file, null until known; tuples are immutable, so
        /// entries are replaced rather than edited.
        /// </summary>
        List<Tuple<string, string>> Images = new List<Tuple<string, string>>();

        /// <summary>
        /// Starting at -1 makes the constructor's first assignment differ from the clamped value,
        /// so the initial image is always loaded.
        /// </summary>
        private int _Index = -1;

        public ImageViewWindow(List<string> urls, int curIndex)
        {
            InitializeComponent();

            this.Width = SystemParameters.PrimaryScreenWidth * 0.68;
            this.Height = SystemParameters.PrimaryScreenHeight * 0.68;

            DataManager.Inst.OnDownloaded += OnDownload;

            for (int i = 0; i < urls.Count; i++)
            {
                Images.Add(new Tuple<string, string>(urls[i], null));
            }
            this.Index = curIndex;
        }

        private void OnDownload(string url, string file)
        {
            // The event may be raised on another thread, so the list and controls are only touched
            // through the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                int findIndex = -1;
                for (int i = 0; i < Images.Count; i++)
                {
                    if (url == Images[i].Item1)
                    {
                        Images[i] = new Tuple<string, string>(url, file);
                        findIndex = i;
                        break;
                    }
                }
                // A URL not in the list leaves findIndex at -1, which never equals the clamped
                // Index.
                if(findIndex == this.Index)
                {
                    IMG.Source = ValvoroUtil.LoadImage(file);
                    TBTip.Visibility = Visibility.Hidden;
                }
            }));
        }

        public int Index
        {
            get 
            {
                // Clamps into 0..Count-1; for example, _Index 7 with 5 images reads as 4.
                return System.Math.Max(0, System.Math.Min(_Index, Images.Count - 1));
            }
            set
            {
                // Stepping past either end clamps back to the current index, so the equality check
                // below skips any reload.
                var index = System.Math.Max(0, System.Math.Min(value, Images.Count - 1));
                if (_Index != index)
                {
                    _Index = index;

                    //预加载/下载 图片文件
                    for(int i=-2; i<=2; i++)
                    {
                        // Offsets -2..2 give a window of up to five images; for example, index 1
                        // checks positions 0 through 3 after the bounds filter.
                        var newIndex = index + i;
                        if (newIndex >= 0 && newIndex < Images.Count)
                        {
                            //如果还没有下载
                            if (!string.IsNullOrEmpty(Images[newIndex].Item2))
                                continue;

                            var url = Images[newIndex].Item1;
                            // A non-empty result is stored at once; otherwise the entry stays null
                            // unless OnDownload records it later.
                            var file = DataManager.Inst.DownloadFile(url);
                            if (!string.IsNullOrEmpty(file))
                            {
                                Images[newIndex] = new Tuple<string, string>(url, file);
                            }
                        }
                    }

                    //显示当前图片
                    var curfile = Images[index].Item2;
                    if (!string.IsNullOrEmpty(curfile))
                    {
                        IMG.Source = ValvoroUtil.LoadImage(curfile);
                        TBTip.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        IMG.Source = null;
                        TBTip.Visibility = Visibility.Visible;
                    }

                }
            }
        }

        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            Index--;
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            Index++;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Unsubscribing lets the DataManager instance drop its reference to this closed
            // window.
            DataManager.Inst.OnDownloaded -= OnDownload;
        }
    }
}
