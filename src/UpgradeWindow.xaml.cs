/*
 * Shows an upgrade prompt and, on OK, downloads the file at the given URL on a worker thread,
 * updating a progress bar through a native progress callback. A GCHandle to the window is passed
 * as the callback's user data so the static callback can find the window; the handle is freed once
 * the window has closed. The volatile flag is how Cancel or closing asks the download to stop. A
 * forced upgrade hides Cancel and refuses to close until the worker has finished.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace EasyClassServer
{
	/// <summary>
	/// UpgradeWindow.xaml 的交互逻辑
	/// </summary>
	public partial class UpgradeWindow : Window
	{
		private volatile bool _keepRunning = true;
		private string _url;
		private Thread _thread;
		private bool _force;
		private GCHandle _ud;
		private ValvoroUtil.PostProgDelegate fnProgCallback = new ValvoroUtil.PostProgDelegate(ProgCallback);

		public UpgradeWindow(bool force, string title, string msg, string url)
		{
			InitializeComponent();

			TBTitle.Text = title;
			TBMsg.Text = msg;
			_url = url;
			_ud = GCHandle.Alloc(this);

			_force = force;

			if (force)
			{
				BtnCancel.Visibility = Visibility.Collapsed;
			}
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			_keepRunning = false;
			this.Close();
		}

		private static int ProgCallback(long cur, long fsize, IntPtr userdata)
		{
			UpgradeWindow w = GCHandle.FromIntPtr(userdata).Target as UpgradeWindow;
			if (!w._keepRunning)
			{
				return 1;
			}

			// Skips the update when the size is unknown or zero, which avoids dividing by zero;
			// for example, 512 of 2048 bytes gives 25.
			if (fsize > 0)
			{
				w.Dispatcher.BeginInvoke(
					new Action(() =>
					{
						w.Prog.Value = cur * 100.0 / fsize;
					})
				);
			}
			return 0;
		}

		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			_thread = new Thread((p) =>
			{
				UpgradeWindow w = p as UpgradeWindow;
				StringBuilder dstPath = new StringBuilder(1024);
				int err = ValvoroUtil.DownloadFileFromUrl(w._url, ValvoroUtil.GetDocDirectory() + "\\.temp", dstPath, fnProgCallback, GCHandle.ToIntPtr(_ud));
				if (err != 0)
				{
					string path = dstPath.ToString();
					if(File.Exists(path))
						ValvoroUtil.ECShellExecute(String.Format("\"{0}\"", path), "", AppDomain.CurrentDomain.BaseDirectory, 1, 0);
				}
				// Clearing the force flag lets the Close call below get past Window_Closing.
				w._force = false;
				w.Dispatcher.BeginInvoke(
					new Action(() =>
					{
						w.Close();
					})
				);
			});

			ProgGrid.Visibility = Visibility.Visible;
			BtnOK.Visibility = Visibility.Collapsed;
			_thread.Start(this);
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (_force)
			{
				e.Cancel = true;
				return;
			}

			_keepRunning = false;
			if (_thread != null)
			{
				_thread.Join();
			}
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			_ud.Free();
		}
	}
}
