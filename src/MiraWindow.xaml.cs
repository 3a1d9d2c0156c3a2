/*
 * Shows several incoming screen casts together in one window. Devices listed at construction are
 * asked to start casting when the window loads, and AirPlay senders arrive through a native
 * callback that adds, removes and feeds tiles. Each stream is a MiraItem tile kept both in Items
 * and in MainLayout, and every method that changes tiles or routes packets to them does so under a
 * lock on Items. A background thread keeps posting Present to the dispatcher so the tiles redraw.
 * Closing runs CloseAll, then Window_Closed shuts AirPlay, frees the callback handle, stops and
 * joins the render thread and clears the task's running flag.
 */
using EasyClassServer.MediaLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace EasyClassServer
{
    /// <summary>
    /// MiraWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MiraWindow : Window
    {
        public static MiraWindow Inst;
        private List<MiraItem> Items = new List<MiraItem>();
        private List<String> ItemIds;
        private Thread _RenderThread;
        /// <summary>
        /// The render thread reads this on each loop pass, and Window_Closing and Window_Closed
        /// clear it to end that loop.
        /// </summary>
        private bool _keepRunning = true;

        public bool Forward = false;

        public MiraWindow(IEnumerable<String> devs, bool _forward = false)
        {
            InitializeComponent();
            _RenderThread = new Thread(RenderProc);
            _RenderThread.Start(this);
            // Tile sizing reads the count of these requested devices, not the count of live tiles,
            // so the grid stays fixed as streams come and go.
            ItemIds = new List<string>(devs);
            Inst = this;
            Forward = _forward;
            TaskManager.Inst[ECTaskID.TaskMira].IsRunning = true;
        }

        GCHandle ud;

        /// <summary>
        /// Held in a field so the delegate stays reachable for as long as native code may call it
        /// through the pointer passed in Window_Loaded.
        /// </summary>
        AirPlay4.AirPlayEventDelegate AirPlayCallback = new AirPlay4.AirPlayEventDelegate(AirPlayEventCallback);

        private static void AirPlayEventCallback(int playerId, int ev, IntPtr ptrData, int len, IntPtr ptrUser)
        {
            // ptrUser is the GCHandle pointer given to AirPlay4 in Window_Loaded, and it resolves
            // back to this window.
            MiraWindow w = GCHandle.FromIntPtr(ptrUser).Target as MiraWindow;
            String strId = "airplay-" + playerId;
            // Event 0 adds a tile with a fixed 1280x720, 60 frame config, and Invoke waits until
            // the UI thread has added it before the callback returns.
            if (ev == 0)
            {
                w.Dispatcher.Invoke(() =>
                {
                    JObject cfg = new JObject();
                    JObject video = new JObject();
                    video["width"] = 1280;
                    video["height"] = 720;
                    video["frameRate"] = 60;
                    cfg["video"] = video;
                    w.Append(strId, strId, 1280, 720, cfg);
                });
                return;
            }

            // Event 1 removes the tile without waiting, and event numbers other than 0, 1 and 2
            // are ignored.
            if (ev == 1)
            {
                w.Dispatcher.BeginInvoke((Action)(() =>
                 {
                     w.Remove(strId);
                 }));
                return;
            }

            if (ev == 2)
            {
                byte[] data = null;
                // The native buffer is copied into a managed array, and when len is zero, data
                // stays null.
                if (len > 0)
                {
                    data = new byte[len];
                    Marshal.Copy(ptrData, data, 0, len);
                }
                w.PushPkt(strId, 0, data, 0);
                return;
            }
        }

        private static void RenderProc(object o)
        {
            MiraWindow mm = (o as MiraWindow);
            // Posts Present without waiting, then pauses with MiraAV.Sleep(30) before the next
            // pass.
            while (mm._keepRunning)
            {
                mm.Dispatcher.BeginInvoke((Action)(() =>
                 {
                     mm.Present();
                 }));
                EasyClassServer.MediaLib.MiraAV.Sleep(30);
            }
        }

        private void Present()
        {
            foreach (MiraItem it in Items)
            {
                it.Present();
            }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Column width comes from the requested device count: one device fills the width, two to
        /// four give halves, and five or more give thirds.
        /// </summary>
        private double ItemWidth
        {
            get
            {
                int i = ItemIds.Count;
                if (i <= 1)
                {
                    return this.ActualWidth;
                }
                else if (i <= 4)
                {
                    return this.ActualWidth / 2;
                }
                else
                {
                    return this.ActualWidth / 3;
                }
            }
        }

        /// <summary>
        /// Up to two devices fill the height, three to six give halves, and seven or more give
        /// thirds, so 2 devices sit side by side, 3 or 4 form a 2x2 grid, 5 or 6 a 3x2 grid, and 7
        /// or more a 3x3 grid.
        /// </summary>
        private double ItemHeight
        {
            get
            {
                int i = ItemIds.Count;
                if (i <= 2)
                {
                    return this.ActualHeight;
                }
                else if (i <= 6)
                {
                    return this.ActualHeight / 2;
                }
                else
                {
                    return this.ActualHeight / 3;
                }
            }
        }

        public void Append(String devId, String name, int width, int height, JObject cfg)
        {
            MiraItem item = new MiraItem(devId, name, width, height, cfg);
            item.Width = ItemWidth;
            item.Height = ItemHeight;
            lock (Items)
            {
                Items.Add(item);
                MainLayout.Children.Add(item);
            }
        }

        public void Remove(String devId)
        {
            lock (Items)
            {
                bool noLine = false;
                for (int i = 0; i < Items.Count; i++)
                {
                    MiraItem it = Items[i];
                    if (it.DevId == devId)
                    {
                        // A tile as wide as the window marks a single-column layout, so after
                        // removing it, every remaining child is made visible.
                        if (it.Width == this.ActualWidth)
                        {
                            noLine = true;
                        }
                        Items.RemoveAt(i);
                        MainLayout.Children.Remove(it);
                        it.Close();
                        break;
                    }
                }
                if (noLine)
                {
                    foreach (MiraItem it in MainLayout.Children)
                    {
                        it.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
        }

        public void PushPkt(String devId, int type, byte[] data, long timeStamp)
        {
            lock (Items)
            {
                // Packets for an id with no tile are dropped.
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].DevId == devId)
                    {
                        Items[i].PushPkt(type, data, timeStamp);
                        break;
                    }
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this._keepRunning = false;
            CloseAll();
        }

        public void CloseAll()
        {
            lock (Items)
            {
                // Asks every requested device to stop, then waits Thread.Sleep(500) while holding
                // the lock before closing the tiles.
                NetServer.Inst.Send(ItemIds, "com.ixroria.smartclass.msg.MsgHDMiracastStop", new JObject(), null);
                Thread.Sleep(500);
                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Close();
                }
                Items.Clear();
                MainLayout.Children.Clear();
            };
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // AirPlay is closed before ud is freed, because callbacks find the window through that
            // handle.
            AirPlay4.Inst.Close();
            ud.Free();
            Inst = null;
            _keepRunning = false;
            _RenderThread.Join();
            NetServer.Inst.Send("com.ixroria.smartclass.msg.MsgHDMiracastStop", new JObject(), null);
            TaskManager.Inst[ECTaskID.TaskMira].IsRunning = false;
        }

        private void BtnQuit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Stops the stream with the smallest TimeStamp, where ties go to the earliest in Items. It
        /// returns true when there is nothing to close or one was closed, and false when that
        /// oldest stamp is under 8000 GetTime units old. For example, at time 20000 with stamps
        /// 15000 and 11000, a gap of 9000 closes the second stream, while stamps 15000 and 13000
        /// leave a gap of 7000 and nothing closes.
        /// </summary>
        public bool CloseOne()
        {
            lock (Items)
            {
                long ts = long.MaxValue;
                int lastIndex = -1;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].TimeStamp < ts)
                    {
                        lastIndex = i;
                        ts = Items[i].TimeStamp;
                    }
                }

                if (lastIndex < 0)
                {
                    return true;
                }

                if (MiraAV.GetTime() - ts < 8000)
                {
                    return false;
                }

                MiraItem item = Items[lastIndex];
                // Only this device is told to stop, and the other tiles keep their size and
                // visibility.
                NetServer.Inst.Send(item.DevId, "com.ixroria.smartclass.msg.MsgHDMiracastStop", new JObject(), null);
                item.Close();
                Items.RemoveAt(lastIndex);
                MainLayout.Children.Remove(item);
                return true;
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            JObject jConfig = new JObject();
            // Quality is 1 for four or fewer devices and 0 for more.
            jConfig["quality"] = (ItemIds.Count <= 4) ? 1 : 0;
            NetServer.Inst.Send(ItemIds, "com.ixroria.smartclass.msg.MsgHDMiracastStart", jConfig, null);

            // AirPlay投屏也显示在这个窗口里, 回调通过ud找回窗口
            ud = GCHandle.Alloc(this);
            AirPlay4.Inst.Open(ItemIds.Count, DatabaseTunnel.DataBaseInst.ClassName, DatabaseTunnel.DataBaseInst.ClassId, AirPlayCallback, GCHandle.ToIntPtr(ud));
        }
    }
}
