/*
 * Main-window code that links UI controls to the application and to a player running in a separate
 * process. Schedule-instance menu items lengthen or shorten the selected instances. Player toolbar
 * handlers call the remote `_player` proxy, and UpdatePlayer then resyncs the toolbar. A
 * status-bar ticker rotates feed items that a background delegate fetches and hands back to the UI
 * thread through the form's BeginInvoke. Periodic refresh methods rebuild the status texts, tray
 * icon, station list and task list, keeping selection and scroll position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using Microsoft.DirectX.DirectSound;
using DorteRa.Controls;
using DorteRa.Core;
using DorteRa.Drawing;
using DorteRa.Scheduler;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;

namespace radika
{
	/// <summary>
	/// メインウィンドウ
	/// </summary>
	public partial class RadikaForm : Form
	{
		/// <summary>
		/// Opens the dialog with the last used minute count. On OK, saves the new value to Settings
		/// so the next dialog starts with it, then applies it to every selected schedule instance.
		/// </summary>
		private void toolStripMenuItem_ScheduleInstance_Extension_Input_Click(object sender, EventArgs e)
		{
			var dlg = new ExtensionInputDialog();
			dlg.Minute = Settings.ExtensionMinute;
			if(dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				Settings.ExtensionMinute = dlg.Minute;
				// ToList takes a snapshot of the selection before ForEach runs. Each row's Tag is
				// cast to ScheduleInstance, so a row tagged with anything else would throw here.
				listView_ScheduleInstance.SelectedItems
					.OfType<ListViewItem>()
					.Select(x => (ScheduleInstance)x.Tag)
					.ToList()
					.ForEach(x => ExtensionScheduleInstance(x, dlg.Minute));
			}
		}

		/// <summary>
		/// Fixed-step version of the handler above: extends each selected instance by 5 minutes.
		/// </summary>
		private void toolStripMenuItem_ScheduleInstance_Extension_5_Click(object sender, EventArgs e)
		{
			listView_ScheduleInstance.SelectedItems
				.OfType<ListViewItem>()
				.Select(x => (ScheduleInstance)x.Tag)
				.ToList()
				.ForEach(x => ExtensionScheduleInstance(x, 5));
		}

		private void toolStripMenuItem_ScheduleInstance_Extension_10_Click(object sender, EventArgs e)
		{
			listView_ScheduleInstance.SelectedItems
				.OfType<ListViewItem>()
				.Select(x => (ScheduleInstance)x.Tag)
				.ToList()
				.ForEach(x => ExtensionScheduleInstance(x, 10));
		}

		/// <summary>
		/// Shortening reuses ExtensionScheduleInstance with a negative minute count: -5 here and
		/// -10 in the next handler.
		/// </summary>
		private void toolStripMenuItem_ScheduleInstance_Shortening_5_Click(object sender, EventArgs e)
		{
			listView_ScheduleInstance.SelectedItems
				.OfType<ListViewItem>()
				.Select(x => (ScheduleInstance)x.Tag)
				.ToList()
				.ForEach(x => ExtensionScheduleInstance(x, -5));
		}

		private void toolStripMenuItem_ScheduleInstance_Shortening_10_Click(object sender, EventArgs e)
		{
			listView_ScheduleInstance.SelectedItems
				.OfType<ListViewItem>()
				.Select(x => (ScheduleInstance)x.Tag)
				.ToList()
				.ForEach(x => ExtensionScheduleInstance(x, -10));
		}



		/// <summary>
		/// Starts this executable again with the -playermode argument, then polls for the remote
		/// player object. Each pass waits up to 1 ms for the child process to exit and returns if
		/// it has. A RemotingException raised before the child has published "Radika" is swallowed
		/// and the loop tries again.
		/// </summary>
		private void StartRemotePlayer()
		{
			var psi = System.Diagnostics.Process.Start(Application.ExecutablePath, " -playermode ");
			do
			{
				if(psi.WaitForExit(1))
					return;
				try
				{
					// The loop retries until a non-null proxy comes back; the only other way out
					// is the child process exiting.
					_player = RemoteObject<RemotePlayer>.GetRemoteObject("Radika");
				}
				catch(RemotingException)
				{
					Console.WriteLine();
				}
			}
			while(_player == null);
			_player.PlayStart(@"C:\Documents and Settings\user\My Documents\My Music\Dig 2011年02月04日(金) 第0220回.mp3");
		}

		
		/// <summary>
		/// Brings the player toolbar in line with the remote player and runs after every player
		/// command. The toolbar is hidden while no proxy is held. A RemotingException while reading
		/// drops the proxy, and the block at the end then resets the controls.
		/// </summary>
		private void UpdatePlayer()
		{
			toolStrip_Player.Visible = _player != null;
			try
			{
			if(_player != null &&_player.IsPlay)
			{
				
					// While the user drags or key-steps the seek bar, its value is left alone so
					// this refresh does not fight the user's input.
					if(!_suspendSeek)
					{
						var maxPosition = _player.MaxPosition;
						// Maps position onto the bar in proportion: Maximum 1000, Position 30 and
						// MaxPosition 120 give 1000*0.25 = 250. A zero MaxPosition would divide by
						// zero, so the bar is set to 0 instead.
						if(maxPosition == 0)
							toolStripTrackBar_Player_SeekBar.Value = 0;
						else
							toolStripTrackBar_Player_SeekBar.Value = (int)(toolStripTrackBar_Player_SeekBar.Maximum * ((double)_player.Position / (double)maxPosition));
					}
					toolStripButton_Player_Pause.Checked = _player.IsPaused;
					// Rate is a multiplier shown on the track bar in percent: 1.0 shows as 100 and
					// 1.25 as 125.
					toolStripTrackBar_Player_Rate.Value = (int)(100 * _player.Rate);
					var pos = _player.PositionTime;
					var maxpos = _player.MaxPositionTime;
					// Shows elapsed/total as hh:mm:ss. Only the Hours component is used, so days
					// are not shown.
					toolStripLabel_Player_SeekBar.Text = 
						string.Format("{0:d2}:{1:d2}:{2:d2}", pos.Hours, pos.Minutes, pos.Seconds)
						+ "/" + 
						string.Format("{0:d2}:{1:d2}:{2:d2}", maxpos.Hours, maxpos.Minutes, maxpos.Seconds);
			}
			}
			catch(RemotingException)
			{
				_player = null;
			}
			// Reached both when no player was connected and when the catch above cleared the
			// proxy.
			if(_player == null)
			{
				toolStripTrackBar_Player_SeekBar.Value = 0;
				toolStripButton_Player_Pause.Checked = false;
				toolStripLabel_Player_SeekBar.Text = "00:00:00/00:00:00";
			}

		}
		
	

		/// <summary>
		/// Every player button handler follows this pattern. It calls the proxy if one is held,
		/// treats a RemotingException as a lost player by clearing _player, and always refreshes
		/// the toolbar in finally.
		/// </summary>
		void toolStripButton_Player_Play_Click(object sender, EventArgs e)
		{
			try
			{
				if(_player != null)
				{
					_player.PlayStart();
				}
			}
			catch(RemotingException)
			{
				_player = null;
			}
			finally
			{
				UpdatePlayer();
			}
		}

		
		void toolStripButton_Player_Stop_Click(object sender, EventArgs e)
		{
			try
			{
				if(_player != null)
				{
					_player.Stop();
				}
			}
			catch(RemotingException)
			{
				_player = null;
			}
			finally
			{
				UpdatePlayer();
			}
		}

		void toolStripButton_Player_Pause_Click(object sender, EventArgs e)
		{
			try
			{
				if(_player != null)
				{
					_player.Pause();
				}
			}
			catch(RemotingException)
			{
				_player = null;
			}
			finally
			{
				UpdatePlayer();
			}
		}

		/// <summary>
		/// SkipSeconds is multiplied by 1000 and negated to skip backwards, so 15 becomes -15000.
		/// </summary>
		void toolStripButton_Player_BackSkip_Click(object sender, EventArgs e)
		{
			try
			{
				if(_player != null)
				{
					_player.Skip(Settings.SkipSeconds * -1000);
				}
			}
			catch(RemotingException)
			{
				_player = null;
			}
			finally
			{
				UpdatePlayer();
			}
		}

		void toolStripButton_Player_Skip_Click(object sender, EventArgs e)
		{
			try
			{
				if(_player != null)
				{
					_player.Skip(Settings.SkipSeconds * 1000);
				}
			}
			catch(RemotingException)
			{
				_player = null;
			}
			finally
			{
				UpdatePlayer();
			}
		}

		/// <summary>
		/// Resets the speed multiplier to 1, which UpdatePlayer then shows as 100 on the rate bar.
		/// </summary>
		void toolStripButton_Player_Rate_Click(object sender, EventArgs e)
		{
			try
			{
				if(_player != null)
				{
					_player.Rate = 1;
				}
			}
			catch(RemotingException)
			{
				_player = null;
			}
			finally
			{
				UpdatePlayer();
			}
		}

		/// <summary>
		/// Turns the bar's percent value back into a multiplier: 150 becomes 1.5.
		/// </summary>
		void toolStripTrackBar_Player_Rate_Click(object sender, EventArgs e)
		{
			try
			{
				if(_player != null)
				{
					_player.Rate = toolStripTrackBar_Player_Rate.Value / 100.0;
				}
			}
			catch(RemotingException)
			{
				_player = null;
			}
			finally
			{
				UpdatePlayer();
			}
		}

		/// <summary>
		/// Set on press so UpdatePlayer stops overwriting the bar until the release handler seeks.
		/// </summary>
		void toolStripTrackBar_Player_SeekBar_MouseDown(object sender, MouseEventArgs e)
		{
			_suspendSeek = true;
		}

		/// <summary>
		/// Seeks on release by applying the bar's fraction of its Maximum to MaxPosition: Value 500
		/// of 1000 with MaxPosition 8000 seeks to 4000. _suspendSeek is cleared first so the final
		/// UpdatePlayer can resync the bar.
		/// </summary>
		void toolStripTrackBar_Player_SeekBar_MouseUp(object sender, MouseEventArgs e)
		{
			_suspendSeek = false;
			
			var pos = (double)toolStripTrackBar_Player_SeekBar.Value / (double)toolStripTrackBar_Player_SeekBar.Maximum;
			try
			{
				if(_player != null)
				{
					_player.Position = (long)(_player.MaxPosition * pos);
				}
			}
			catch(RemotingException)
			{
				_player = null;
			}
			finally
			{
				UpdatePlayer();
			}
		}

		/// <summary>
		/// Keyboard counterpart of the mouse handlers: key down holds the bar, and key up seeks the
		/// same way.
		/// </summary>
		void toolStripTrackBar_Player_SeekBar_KeyDown(object sender, KeyEventArgs e)
		{
			_suspendSeek = true;
		}

		void toolStripTrackBar_Player_SeekBar_KeyUp(object sender, KeyEventArgs e)
		{
			_suspendSeek = false;
			
			var pos = (double)toolStripTrackBar_Player_SeekBar.Value / (double)toolStripTrackBar_Player_SeekBar.Maximum;
			try
			{
				if(_player != null)
				{
					_player.Position = (long)(_player.MaxPosition * pos);
				}
			}
			catch(RemotingException)
			{
				_player = null;
			}
			finally
			{
				UpdatePlayer();
			}
		}

		/// <summary>
		/// Opens the file with whatever the shell has associated with it; any failure is silently
		/// ignored.
		/// </summary>
		private void PlayFile(string file)
		{
			try
			{
				System.Diagnostics.Process.Start(file);
			}
			catch 
			{
			}
		}


		/// <summary>
		/// Drives the status-bar feed ticker and does nothing while the feed context menu is open,
		/// so the shown item stays put. It may start a background refresh for the selected station.
		/// It then shows the next item at most once every 5 seconds, or clears the label when the
		/// list is empty.
		/// </summary>
		private void UpdateFeed()
		{
			if(contextMenuStrip_Feed.Visible)
				return;
			var st = App.SelectedStation;
			if(st != null)
			{
				
				UpdateFeedThread(st);;
			}
			
			if(_feedList.Length == 0)
			{
				UpdateFeedItem(null);
				return;
			}
			else
			{
				if((DateTime.Now - _lastFeedUpdate).TotalSeconds > 5)
				{
					UpdateFeedItem(_feedList[_feedIndex]);
					// Moves through the list in a cycle: with 3 items the index runs 0, 1, 2, 0.
					// UpdateFeedItem has just restamped _lastFeedUpdate, so the next item waits
					// another 5 seconds.
					_feedIndex = ++_feedIndex % _feedList.Length;
				}
			}
		}
		
		/// <summary>
		/// Fetches the feed again when the station has changed or more than 5 seconds have passed,
		/// but only while App.IsPlaying. The fetch runs as an asynchronous delegate, and its result
		/// is applied through the form's BeginInvoke so the feed fields are written on the UI
		/// thread.
		/// </summary>
		private void UpdateFeedThread(RadikaStation st)
		{
			MethodInvoker method = null;
			if(st.Name != _feedListStation 
				|| (DateTime.Now - _feedListTime).TotalSeconds > 5)
			{
				if(!App.IsPlaying)
					return;
				// Stamped before the fetch starts, so calls within the next 5 seconds do not start
				// overlapping fetches for the same station.
				_feedListTime = DateTime.Now;
				if(method == null){
					method = new MethodInvoker(()=>
					{
						RadikoFeedItem[] feed = new RadikoFeedItem[0];
						try
						{
							feed = st.UpdateFeed(Settings.FeedMode);
							
						}
						catch (RadikaApp.RadikaException err)
						{
							// A fetch error becomes a single feed item carrying the exception
							// message, so the error shows in the ticker.
							feed = new RadikoFeedItem[] {
								new RadikoFeedItem(err.Message, DateTime.Now.ToString(), RadikoFeedType.Unknown)
							};
						}
						BeginInvoke(new MethodInvoker(() =>
						{
							// If the newest item's ItemID matches the current first item, the list
							// is kept as it is, along with its rotation position.
							if(feed.Length > 0 && _feedList.Length > 0 && feed[0].ItemID == _feedList[0].ItemID)
								return;
							
							var list = new List<RadikoFeedItem>();
							list.AddRange(feed);
							// When _newVersion is set, an announcement item with a link is added
							// after the station's items.
							if (!string.IsNullOrEmpty(_newVersion)) {
								list.Add(
									new RadikoFeedItem("Radika 最新バージョン Ver " + _newVersion + " リリース!", _newVersion, RadikoFeedType.Unknown){
										URL = "http://blog.example/article/171773343.html?1291437482",
									}
								);
							}
							_feedList = list.ToArray();
							_feedListStation = st.Name;
							_feedIndex = 0;
							// MinValue makes the 5-second check in UpdateFeed pass at once, so the
							// first new item appears on the next tick.
							_lastFeedUpdate = DateTime.MinValue;
							
						}));
					});
				}
				method.BeginInvoke(null, null);
			}
		}
		
		/// <summary>
		/// Shows one feed item in the status label; null clears the text, tooltip and link target.
		/// The item's URL goes into Tag, and the label becomes a link only when the URL is
		/// non-empty. Stamping _lastFeedUpdate here starts the 5-second display window.
		/// </summary>
		private void UpdateFeedItem(RadikoFeedItem feed)
		{
			_lastFeedUpdate = DateTime.Now;
			if (feed == null)
			{
				toolStripStatusLabel_Feed.Tag = null;
				toolStripStatusLabel_Feed.Text = null;
				toolStripStatusLabel_Feed.ToolTipText = null;

				return;
			}
			SetFeedText(toolStripStatusLabel_Feed, feed);
			toolStripStatusLabel_Feed.Tag = feed.URL;
			toolStripStatusLabel_Feed.IsLink = !string.IsNullOrEmpty(feed.URL);
			toolStripStatusLabel_Feed.LinkBehavior = LinkBehavior.SystemDefault;
			
		}

		/// <summary>
		/// Music items show the timestamp as hours and minutes, the text and Personality. The label
		/// joins them with " : " and " / ", and the tooltip puts them on separate lines. Other feed
		/// types show Text alone.
		/// </summary>
		private void SetFeedText(ToolStripItem item, RadikoFeedItem feed)
		{
			if(item == null)
				throw new ArgumentNullException("item");
			if(feed == null)
				throw new ArgumentNullException("feed");
			var t = feed.FeedType;
			if (t == RadikoFeedType.music)
			{
				item.Text = string.Format("{0} : {1} / {2}",
					 feed.Stmp.ToString("HH時mm分"),
					 feed.Text,
					 feed.Personality
				);
				item.ToolTipText = string.Format("{0}\r\n{1}\r\n{2}",
				   feed.Stmp.ToString("HH時mm分"),
				   feed.Text,
				   feed.Personality
				);
			}
			else
			{
				item.Text = feed.Text;
				item.ToolTipText = feed.Text;
				
			}
		}

		/// <summary>
		/// Makes the window visible, restores it if it was minimized, and brings it to the front.
		/// </summary>
		private void ShowMainWindow()
		{
			this.Visible = true;
			if(WindowState == FormWindowState.Minimized)
				WindowState = FormWindowState.Normal;
			Activate();
		}

		/// <summary>
		/// Shows the window when it is hidden and minimizes it otherwise; minimizing leaves Visible
		/// true.
		/// </summary>
		private void SwitchMainWindow()
		{
			if(!this.Visible)
			{
				ShowMainWindow();
			}
			else
			{
				MinimizedMainwindow();
			}
		}

		private void MinimizedMainwindow()
		{
			WindowState = FormWindowState.Minimized;
		}

		/// <summary>
		/// _menuCloseFlag is true only while this Close call runs, including the closing events it
		/// raises. finally clears it even if Close throws.
		/// </summary>
		private void MenuClose()
		{
			_menuCloseFlag = true;
			try
			{
				Close();
			}
			finally
			{
				_menuCloseFlag = false;
			}
		}

		

		/// <summary>
		/// Writes Radika.lnk into the user's Startup folder through the WSH COM objects, pointing
		/// at this executable. Both COM objects are released in finally blocks whether or not the
		/// save succeeds. Only COMException is reported to the user; other exceptions propagate.
		/// </summary>
		private void CreateStartupShortcut()
		{
			string lnkpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Radika.lnk");
			string path = Application.ExecutablePath;

			WshShellClass shell = null;
			try
			{
				shell = new WshShellClass();
				IWshShortcut lnk = null;
				try
				{
					lnk = (IWshShortcut)shell.CreateShortcut(lnkpath);
					lnk.TargetPath = path;
					lnk.Description = "Radika";
					// ",0" selects the icon at index 0 inside the executable.
					lnk.IconLocation = Application.ExecutablePath + ",0";
					lnk.Save();
					_message.Message("ショートカットを作成しました。");
				}
				finally
				{
					if (lnk != null)
						Marshal.ReleaseComObject(lnk);
				}
			}
			catch (COMException ex)
			{
				_errMessage.Message("ショートカットの作成に失敗しました。", ex);
			}
			finally
			{
				if (shell != null)
					Marshal.ReleaseComObject(shell);
			}
		}
		
		/// <summary>
		/// Chooses the tray and window icon by priority, with later checks overriding earlier ones:
		/// normal, playing, standby when instances are active, then recording when an instance has
		/// started or a task is active. For example, playing while a task records shows the
		/// recording icon. The counts are read under the scheduler lock.
		/// </summary>
		private void UpdateIcon()
		{
			var icon = _normalIcon;
			lock (App.Scheduler)
			{
				if (App.IsPlaying)
					icon = _playIcon;
				if (App.Scheduler.ActiveInstanceCount > 0)
					icon = _stanbyIcon;
				if (App.Scheduler.StartInstanceCount > 0 || App.ActiveTaskCount > 0)
					icon = _recIcon;
			}
			// The icon is only reassigned when the choice has changed.
			if (notifyIcon_Main.Icon != icon)
			{
				Icon = icon;
				notifyIcon_Main.Icon = Icon;
			}
		}

		

		/// <summary>
		/// Periodic status refresh. It updates the status texts and the counts in the task and
		/// schedule tab titles, rebuilds only the list on the selected tab, then updates the radio
		/// view schedules. Tab indices 0, 1 and 2 are the station, task and schedule pages.
		/// </summary>
		private void UpdateList()
		{
			toolStripStatusLabel_ConnectionCount.Text = string.Format("接続数 {0:d2}", App.ConnectionCount);
			// Speed is divided by 1024 and multiplied by 8, so 16384 bytes per second shows as 128
			// Kbps.
			toolStripStatusLabel_Sound.Text = string.Format(
				"バッファリング {0:d3}% サイレント {1:00.00}秒 接続試行 {2:00}回 速度 {3:0000.00}Kbps",
				(int)(App.PlayBufferingRate * 100),
				App.PlaySilentSeconds,
				App.PlayRetryCount,
				((App.PlayByteSpeed / 1024) * 8)
			);
			var t = App.ResumeTime;
			// DateTime.MaxValue means no resume time is set, and a zeroed placeholder date is
			// shown instead.
			toolStripStatusLabel_NextSchedule.Text = "Next:" + (t != DateTime.MaxValue ? t.ToString("yyyy/MM/dd(ddd)HH:mm:ss") : "0000/00/00(日)00:00:00");
			// Task counts are read under the App.Tasks lock. Tab titles are only rewritten when
			// the text has changed.
			lock (App.Tasks)
			{
				var t1 = string.Format("タスク ({0:d2}/{1:d2})", App.ActiveTaskCount, App.Tasks.Count);
				if (tabControl_Main.TabPages[1].Text != t1)
					tabControl_Main.TabPages[1].Text = t1;
			}
			var t2 = string.Format("スケジュール ({0:d2})", App.ScheduleCount);
			if (tabControl_Main.TabPages[2].Text != t2)
				tabControl_Main.TabPages[2].Text = t2;
			switch (tabControl_Main.SelectedIndex)
			{
				case 0:
					UpdateStationListView();
					break;
				case 1:
					UpdateTaskListView();
					break;
				case 2:
					UpdateScheduleListView();
					break;
			}
			UpdateRadioViewSchedules();
			return;
		}



		/// <summary>
		/// Rebuilds the station image list at the given size with the two base images "nosound" and
		/// "sound". Each is a blank bitmap with its indicator drawn as a square of side height at
		/// the right edge, so at 64×16 the indicator sits at x = 48. Negative sizes throw.
		/// </summary>
		private void CreateStationImgeList(int width, int height)
		{
			if (width < 0) throw new ArgumentOutOfRangeException("width");
			if (height < 0) throw new ArgumentOutOfRangeException("height");

			if (listView_Stations.SmallImageList == null)
			{
				listView_Stations.SmallImageList = new ImageList();
				listView_Stations.SmallImageList.TransparentColor = Color.Magenta;
			}

			var imgSize = new Size(width, height);
			listView_Stations.SmallImageList.Images.Clear();
			listView_Stations.SmallImageList.ImageSize = imgSize;
			// With its handle made, the list copies each image as it is added, so the bitmaps below
			// can be disposed at once (Mono otherwise keeps the disposed bitmaps to copy later).
			listView_Stations.SmallImageList.Handle.ToString();

			using (var img = new Bitmap(imgSize.Width, imgSize.Height))
			{
				using (var g = Graphics.FromImage(img))
				{
					// Nearest-neighbour scaling keeps the small indicator sharp.
					g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
					
					g.DrawImage(_nosoundImage, imgSize.Width - imgSize.Height, 0, imgSize.Height, imgSize.Height);
					
					listView_Stations.SmallImageList.Images.Add("nosound", img);
				}
			}
			using (var img = new Bitmap(imgSize.Width, imgSize.Height))
			{
				using (var g = Graphics.FromImage(img))
				{
					g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
					
					g.DrawImage(_soundImage, imgSize.Width - imgSize.Height, 0, imgSize.Height, imgSize.Height);
					
					listView_Stations.SmallImageList.Images.Add("sound", img);
				}
			}
		}

		/// <summary>
		/// Rebuilds the station list from App.Stations while keeping focus, selection by index and
		/// scroll position. Station icons are cached in the image list under the image file path
		/// plus a sound-state suffix. Keys not used in one pass are removed at the start of the
		/// next, so an image is dropped one refresh after it stops being used.
		/// </summary>
		private void UpdateStationListView()
		{
			
			var isFocused = listView_Stations.Focused;

			foreach (var keyname in _nextRemoveImageList)
			{
				listView_Stations.SmallImageList.Images.RemoveByKey(keyname);
			}
			// A changed header size rebuilds the whole image list and discards the cached station
			// images.
			if(Settings.StationList_HederSize != listView_Stations.SmallImageList.ImageSize)
				CreateStationImgeList(Settings.StationList_HederSize.Width, Settings.StationList_HederSize.Height);

			var vScrollPos = GetScrollPos(listView_Stations.Handle, ScrollBarKind.SB_VERT);
			var hScrollPos = GetScrollPos(listView_Stations.Handle, ScrollBarKind.SB_HORZ);

			// Selection is restored by row index, so if the station order changes, the highlight
			// stays on the same row index.
			var selectIndex = listView_Stations.SelectedIndices.OfType<int>().ToArray();
			var ratlist = App.RatingList;
			listView_Stations.BeginUpdate();
			var useImage = new Dictionary<string, string>();
			// The two base keys are always marked as used, so they are never removed.
			useImage["sound"] = "";
			useImage["nosound"] = "";
			try
			{
				listView_Stations.Items.Clear();
				App.Stations.ToList().ForEach(
					st =>
					{
						var item = new ListViewItem();
						// Pads the sub-items up to the column count so that SubItems[1] to [3]
						// below exist.
						while (listView_Stations.Columns.Count > item.SubItems.Count)
						{
							item.SubItems.Add(new ListViewItem.ListViewSubItem());
						}
						item.Text = st.Name;
						string key = "";
						// Only the selected station gets a suffix: "sound" while playing and
						// "nosound" otherwise. All other stations use an empty suffix.
						if (st == this.App.SelectedStation)
						{
							key = this.App.IsPlaying ? "sound" : "nosound";
						}

						string imagefile = st.ImageFilePath;
						if (!string.IsNullOrEmpty(imagefile))
						{
							var imglist = listView_Stations.SmallImageList;
							var size = imglist.ImageSize;
							// Cache key example: "a.png" for the playing station becomes
							// "a.pngsound".
							if (!imglist.Images.ContainsKey(imagefile + key))
							{
								using (var bmp = new Bitmap(size.Width, size.Height))
								{
									using (var g = Graphics.FromImage(bmp))
									{
										g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
										try
										{
											using(var img = Image.FromFile(imagefile))
											{
												// Scales the logo to full height, keeps its aspect
												// ratio and centres it left of the indicator. At
												// size 80×20, a 40×20 logo is drawn 40 wide at x =
												// (80-20-40)/2 = 10. A file that fails to load
												// leaves that area blank.
												var width = (int)(size.Height * ((double)img.Width/(double)img.Height));
												g.DrawImage(img, (size.Width - size.Height - width) / 2, 0, width, size.Height);
											}
										}
										catch
										{
										}
										g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
										switch (key)
										{
											case "sound":
												g.DrawImage(_soundImage, new Rectangle(size.Width - size.Height, 0, size.Height, size.Height));
												break;
											case "nosound":
												g.DrawImage(_nosoundImage, new Rectangle(size.Width - size.Height, 0, size.Height, size.Height));
												break;
										}
										listView_Stations.SmallImageList.Images.Add(imagefile + key, bmp);
									}
								}
							}
							// Stations without an image file keep the bare suffix as their key.
							key = imagefile + key;
						}
						
						useImage[key] = "";

						item.ImageKey = key;
						var prog = st.CurrentRadioProgram;

						item.SubItems[1].Text = st.CurrentRadioProgramText;
						if (prog != null)
						{
							item.SubItems[2].Text = prog.Personality;
							item.SubItems[3].Text = prog.Comment;
						}
						listView_Stations.Items.Add(item);

						// Items.Count - 1 is the index of the row just added.
						if (selectIndex.Contains(listView_Stations.Items.Count - 1))
						{
							item.Focused = isFocused;
							item.Selected = true;
						}
						item.Tag = st;
					}
				);
			}
			finally
			{
				listView_Stations.EndUpdate();
				if (listView_Stations.Items.Count > 0)
				{
					// The saved vertical position is multiplied by the first row's height before
					// being passed to Scroll.
					listView_Stations.Scroll(hScrollPos, vScrollPos * listView_Stations.Items[0].Bounds.Height);
				}
				// Image keys not used in this pass are queued for removal on the next call.
				_nextRemoveImageList = listView_Stations.SmallImageList.Images
					.Keys
					.Cast<string>()
					.Except(useImage.Keys)
					.ToList();
			}
		}



		/// <summary>
		/// Rebuilds the task list under the App.Tasks lock and restores the selection and scroll
		/// position. Each row shows the file name, TunaerName, times, duration, size, state,
		/// connections, speed and message. Rows that are recording are drawn in red.
		/// </summary>
		private void UpdateTaskListView()
		{
			var vScrollPos = GetScrollPos(listView_Task.Handle, ScrollBarKind.SB_VERT);
			var hScrollPos = GetScrollPos(listView_Task.Handle, ScrollBarKind.SB_HORZ);
			lock (App.Tasks)
			{
				// Selection is kept by task reference, so it follows a task even when the task's
				// position in the list changes.
				var selecedTask = listView_Task.SelectedItems.OfType<ListViewItem>()
					.Select(x => (RadikaRecordingTask)x.Tag)
					.ToArray();
					
				listView_Task.BeginUpdate();
				try
				{
					
					listView_Task.Items.Clear();
					foreach (var task in App.Tasks)
					{
						var item = new ListViewItem();
						while (listView_Task.Columns.Count > item.SubItems.Count)
						{
							item.SubItems.Add(new ListViewItem.ListViewSubItem());
						}
						item.Tag = task;
						if (selecedTask.Contains(task))
						{
							item.Selected = true;
						}
						var file = task.RecordingFile;

						if (!string.IsNullOrEmpty(file))
						{
							try
							{
								item.Text = Path.GetFileName(file);
							}
							catch(ArgumentException)
							{
								item.Text = "ファイル名が不明です。";
							}
						}
						else
						{
							item.Text = "録音ファイル名が確定していません。";
						}
						item.SubItems[1].Text = task.TunaerName;
						// A zero-tick time, the default DateTime, shows as empty.
						item.SubItems[2].Text = task.BeginTime.Ticks > 0 ? task.BeginTime.ToString("yyyy/MM/dd(ddd)HH:mm:ss") : "";
						item.SubItems[3].Text = task.EndTime.Ticks > 0 ? task.EndTime.ToString("yyyy/MM/dd(ddd)HH:mm:ss") : "";
						var dd = task.TaskTime;
						// Only hours, minutes and seconds are shown; any days in TaskTime are not.
						item.SubItems[4].Text = string.Format("{0:d2}:{1:d2}:{2:d2}", dd.Hours, dd.Minutes, dd.Seconds);
						if (!string.IsNullOrEmpty(file))
						{
							try
							{
								var fil2 = new FileInfo(file);
								// Shows the file size in whole kilobytes with thousands
								// separators; access and IO errors leave the cell blank.
								item.SubItems[5].Text = (fil2.Length / 1024).ToString("n0") + "kb";
							}
							catch (UnauthorizedAccessException)
							{

							}
							catch (System.Security.SecurityException)
							{

							}
							catch (IOException)
							{
							}
						}
						// State is recording, complete, or error when task.Error is set. Tasks
						// that came from a schedule instance get the reservation word in front.
						item.SubItems[6].Text = task.IsRecording ? "録音中" : (task.Error == null ? "録音完了" : "録音エラー");
						item.SubItems[6].Text = task.ScheduleInstance != null ? "予約" + item.SubItems[6].Text : item.SubItems[6].Text;
						item.SubItems[7].Text = task.ConnectingCount.ToString();
						item.SubItems[8].Text = string.Format("{0:f2}kbps", (task.ByteSpeed / 1024) * 8);
						if(task.IsRecording)
							item.ForeColor = Color.Red;
						item.SubItems[9].Text = task.Message;
						listView_Task.Items.Add(item);
					}
				}
				finally
				{
					listView_Task.EndUpdate();
					if(listView_Task.Items.Count > 0)
					{
						listView_Task.Scroll(hScrollPos, vScrollPos * listView_Task.Items[0].Bounds.Height);
					}
				}
			}
		}
	}
}
