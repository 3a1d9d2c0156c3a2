using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer
{
    public partial class MiraWindow : Window
    {
        public static MiraWindow Inst;

        private List<MiraItem> Items = new List<MiraItem>();
        private List<string> ItemIds;
        private Thread _RenderThread;
        private bool _keepRunning = true;

        public bool Forward;

        public MiraWindow(IEnumerable<String> devs, bool _forward = false)
        {
            InitializeComponent();

            // 开渲染线程
            _RenderThread = new Thread(RenderProc);
            // Frames are queued from this thread, but Present itself runs on the UI thread through
            // BeginInvoke, so it never takes the Items lock.
            _RenderThread.Start(this);

            ItemIds = new List<string>(devs);
            Inst = this;

            Forward = _forward;
        }

        private static void RenderProc(object o)
        {
            MiraWindow mm = o as MiraWindow;
            // The loop ends only once _keepRunning is cleared by Window_Closing or Window_Closed.
            // Each pass queues one Present without waiting for it to finish.
            while (mm._keepRunning)
            {
                mm.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        mm.Present();
                    })
                );
                MediaLib.MiraAV.Sleep(30);
            }
        }

        private void Present()
        {
            foreach (var item in Items)
            {
                item.Present();
            }
        }

        /// <summary>
        /// 取得元素数量
        /// </summary>
        public int Count
        {
            get
            {
                return Items.Count;
            }
        }

        private double ItemWidth
        {
            get
            {
                // Tile size follows the number of devices asked to cast, not the tiles present
                // now. 1 fills the window, 2 sit side by side, 3–4 make a 2×2 grid, 5–6 a 3×2
                // grid, and 7 or more a 3×3 grid. For example, 5 devices in a 1200×800 window give
                // 400×400 tiles.
                switch (ItemIds.Count)
                {
                    case 2:
                    case 3:
                    case 4:
                        return ActualWidth / 2.0;
                    case 1:
                    case 0:
                        return ActualWidth;
                    default:
                        return ActualWidth / 3.0;
                }
            }
        }

        private double ItemHeight
        {
            get
            {
                switch (ItemIds.Count)
                {
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                        return ActualHeight / 2.0;
                    case 1:
                    case 0:
                    case 2:
                        return ActualHeight;
                    default:
                        return ActualHeight / 3.0;
                }
            }
        }

        public void Append(string devId, string name, int width, int height, JObject cfg)
        {
            MiraItem item = new MiraItem(devId, name, width, height, cfg);
            // The size is taken from the window's size at the moment the tile is added.
            item.Width = ItemWidth;
            item.Height = ItemHeight;
            lock (Items)
            {
                Items.Add(item);
                MainLayout.Children.Add(item);
            }
        }

        public void Remove(string devId)
        {
            lock (Items)
            {
                bool showZoom = false;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].DevId == devId)
                    {
                        MiraItem tmp = Items[i];
                        // A tile as wide as the window is the enlarged one. Removing it makes
                        // every remaining tile visible again.
                        if (tmp.Width == ActualWidth)
                        {
                            showZoom = true;
                        }
                        Items.RemoveAt(i);
                        MainLayout.Children.Remove(tmp);
                        break;
                    }
                }
                if (showZoom)
                {
                    foreach (var item in MainLayout.Children)
                    {
                        ((MiraItem)item).Visibility = Visibility.Visible;
                    }
                }
            }
        }

        public void PushPkt(string devId, int type, byte[] data, long timeStamp)
        {
            lock (Items)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    MiraItem item = Items[i];
                    // Only the first tile with this DevId gets the packet. Packets for devices
                    // with no tile are dropped.
                    if (item.DevId == devId)
                    {
                        item.PushPkt(type, data, timeStamp);
                        break;
                    }
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The flag is cleared first so the render loop stops queuing frames while the tiles
            // are being closed.
            _keepRunning = false;
            CloseAll();
        }

        public void CloseAll()
        {
            lock (Items)
            {
                // Stop goes to every device the window was opened for, including those whose tiles
                // are already gone.
                NetServer.Inst.Send(ItemIds, "com.ixroria.smartclass.msg.MsgHDMiracastStop", new JObject(), null);
                // 给客户端时间去处理这个命令，再进行窗口清理
                Thread.Sleep(500);
                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Close();
                }
                Items.Clear();
                MainLayout.Children.Clear();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Inst = null;
            _keepRunning = false;
            // The flag is already false, so this waits at most one pass of the render loop.
            _RenderThread.Join();
            // This second stop is sent without a device list, after the per-device stop sent in
            // CloseAll.
            NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgHDMiracastStop", new JObject(), null);
            TaskManager.Inst[ECTaskID.TaskStudentMiracast].IsRuning = false;
        }

        private void BtnQuit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 删除最早进入窗口的项目
        /// </summary>
        /// <returns>判断是否可以删除</returns>
        public bool CloseOne()
        {
            long ts;
            int index;
            lock (Items)
            {
                // The smallest TimeStamp marks the oldest tile. An empty list returns true,
                // meaning there is room without dropping anything.
                ts = long.MaxValue;
                index = -1;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].TimeStamp < ts)
                    {
                        index = i;
                        ts = Items[i].TimeStamp;
                    }
                }
                // 还没有找到任何可以删除的元素
                if (index < 0)
                {
                    return true;
                }
                // 至少8秒钟
                if (MediaLib.MiraAV.GetTime() - ts < 8 * 1000)
                {
                    return false;
                }
                // 找到刚开始就删除掉
                MiraItem item = Items[index];
                // The device is told to stop before its tile is closed and removed from the list.
                NetServer.Inst.Send(item.DevId, "com.ixroria.smartclass.msg.MsgHDMiracastStop", new JObject(), null);
                item.Close();
                Items.RemoveAt(index);
                return true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            JObject cfg = new JObject();
            // More than four devices ask for quality 0, and four or fewer ask for quality 1.
            cfg["quality"] = ItemIds.Count > 4 ? 0 : 1;
            NetServer.Inst.Send(ItemIds, "com.ixroria.smartclass.msg.MsgHDMiracastStart", cfg, null);
        }
    }
}
