using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DorteRa.Core;
using DorteRa.Scheduler;
using WebSites;
using Xunit;

namespace radika.Tests
{
	/// <summary>Closes every open window, so it runs alone.</summary>
	[CollectionDefinition("MainWindowJobs", DisableParallelization = true)]
	public class MainWindowJobsCollection { }

	/// <summary>
	/// The main window's jobs: the action after the last schedule, the tray bindings, the guide, the tuner
	/// dialog, the stations, the startup shortcut, the feed on the status bar, the update check.
	/// </summary>
	[Collection("MainWindowJobs")]
	public class MainWindowJobsTests
	{
		/// <summary>Where the Win32 stand-in (stubs/win32) records the power requests.</summary>
		static readonly string Win32Log = Path.Combine(Path.GetTempPath(), "radika-win32-" + Guid.NewGuid().ToString("N") + ".log");

		static MainWindowJobsTests()
		{
			Environment.SetEnvironmentVariable("RADIKA_WIN32_LOG", Win32Log);
		}

		/// <summary>
		/// A schedule's own action wins over the menu's (Non leaves it to the menu's); reboot and
		/// shutdown reach ExitWindowsEx (EWX_REBOOT 2, EWX_POWEROFF 8), close closes the open windows.
		/// </summary>
		[Theory]
		[InlineData(CompleteAction.Reboot, CompleteAction.Shutdown, "ExitWindowsEx 8")]
		[InlineData(CompleteAction.Reboot, CompleteAction.Non, "ExitWindowsEx 2")]
		[InlineData(CompleteAction.Non, CompleteAction.Close, null)]
		public void CompleteAction_AfterTheLastSchedule_ReachesItsRequest(CompleteAction menu, CompleteAction schedule, string request)
		{
			bool closed = false;
			var app = new RadikaApp { ScheduleCompleteAction = menu, CompleteActionCancelMinute = 1 };
			var executing = new List<CompleteAction>();
			app.ScheduleCompleteActionExecuting += (s, e) => executing.Add(e.Action);
			using (var window = new Form())
			{
				window.FormClosed += (s, e) => closed = true;
				window.Show();
				var option = new RadikaScheduleOption { IsRecording = false, IsPlaying = false, CompleteAction = schedule };
				lock (app.Scheduler.SyncRoot)
					app.Scheduler.Items.Add(new RegisterSchedule(app.Scheduler, new OnesSchedule(DateTime.Now.AddSeconds(2), TimeSpan.FromSeconds(1)), 0, option));
				app.Scheduler.Enabled = true;

				Assert.True(SpinWait.SpinUntil(() =>
				{
					Application.DoEvents();
					return request == null ? closed : File.Exists(Win32Log) && File.ReadAllLines(Win32Log).Contains(request);
				}, 30000));
				Assert.Equal(schedule != CompleteAction.Non ? schedule : menu, executing.Single());
				app.Dispose();
			}
		}

		/// <summary>
		/// The default tray bindings: a left double-click shows a hidden window and toggles play on
		/// a shown one; a right double-click opens the guide.
		/// </summary>
		[Fact]
		public void DefaultTrayBindings_RunTheirActions()
		{
			using (var icon = new NotifyIcon())
			using (var form = new Form())
			{
				var manager = new KeyBindManager();
				manager.Plugins.Add(new NotifyIconListenerPlugin(icon, NotifyIconEventFlag.LeftDoubleClick | NotifyIconEventFlag.RightDoubleClick, form));
				foreach (string action in new[] { "Show", "Preview", "ShowProgram" })
					manager.BindActions.Add(new KeyBindManager.BindAction(action, action, null));
				foreach (KeyBindSetting o in new MySettings().KeyBind)
					manager.KeyBinds.Add(new KeyBindManager.KeyBind(o.Action, o.TriggerID, o.TriggerParam) { Enabled = o.Enabled });
				manager.Enabled = true;
				var ran = new List<object>();
				manager.KeyPressed += (s, e) => ran.Add(e.KeyBind.BindActionKey);
				// As Mono's tray icon raises them: the button pressed, then a double click that always says Left.
				Action<MouseButtons> doubleClick = button =>
				{
					typeof(NotifyIcon).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(icon, new object[] { new MouseEventArgs(button, 1, 0, 0, 0) });
					typeof(NotifyIcon).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(icon, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
				};

				doubleClick(MouseButtons.Left);
				form.Show();
				doubleClick(MouseButtons.Left);
				doubleClick(MouseButtons.Right);

				Assert.Equal(new object[] { "Show", "Preview", "ShowProgram" }, ran);
			}
		}

		/// <summary>
		/// A binding on a single click runs on the clicks after a double click too (the release that ends
		/// the double click is no click of its own), as the tray icon raises them.
		/// </summary>
		[Fact]
		public void ClickBinding_RunsAfterADoubleClick()
		{
			using (var icon = new NotifyIcon())
			{
				var manager = new KeyBindManager();
				manager.Plugins.Add(new NotifyIconListenerPlugin(icon, NotifyIconEventFlag.LeftClick | NotifyIconEventFlag.LeftDoubleClick, null));
				manager.BindActions.Add(new KeyBindManager.BindAction("VolumeDown", "VolumeDown", null));
				manager.KeyBinds.Add(new KeyBindManager.KeyBind("VolumeDown", NotifyIconListenerPlugin.ListenerPluginGuid, "LeftClick"));
				manager.Enabled = true;
				int ran = 0;
				manager.KeyPressed += (s, e) => ran++;
				var left = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
				Action<string, object> raise = (name, args) => typeof(NotifyIcon).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(icon, new[] { args });

				raise("OnMouseUp", left);     // a click
				raise("OnDoubleClick", EventArgs.Empty);     // a double click and its release
				raise("OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
				raise("OnMouseUp", left);
				raise("OnMouseUp", left);     // a click

				Assert.Equal(2, ran);
			}
		}

		/// <summary>
		/// While a schedule is about to start, the window refuses the end of the session and a suspend (WndProc)
		/// and sets the action after the last schedule to the one its settings give for each.
		/// </summary>
		[Fact]
		public void EndOfSessionAndSuspend_AreRefusedWhileAScheduleIsPending()
		{
			RadikaApp shared = RadikoTunerDevicePlugin.App;     // form.App makes its app the tuners' shared one; the earlier one is put back
			using (var form = new RadikaForm())
			{
				RadikaApp app = form.App;
				RadikoTunerDevicePlugin.App = shared;
				app.SuspendMarginSecond = 60;
				app.MarginSecond = 30;
				lock (app.Scheduler.SyncRoot)
					app.Scheduler.Items.Add(new RegisterSchedule(app.Scheduler, new OnesSchedule(DateTime.Now.AddSeconds(60), TimeSpan.FromMinutes(1)), 0, new RadikaScheduleOption()));
				app.Scheduler.Enabled = true;
				Assert.True(SpinWait.SpinUntil(() => !app.IsSuspendable, 10000));
				MethodInfo wndProc = typeof(RadikaForm).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
				Func<int, IntPtr> send = msg =>
				{
					Message m = Message.Create(form.Handle, msg, IntPtr.Zero, IntPtr.Zero);
					m.Result = new IntPtr(1);
					var args = new object[] { m };
					wndProc.Invoke(form, args);
					return ((Message)args[0]).Result;
				};

				app.ScheduleCompleteAction = CompleteAction.Non;
				Assert.Equal(IntPtr.Zero, send(0x0011));     // WM_QUERYENDSESSION
				Assert.Equal((int)form.Settings.ShutdownAutoSet, (int)app.ScheduleCompleteAction);
				app.ScheduleCompleteAction = CompleteAction.Non;
				Assert.Equal(new IntPtr(0x424D5144), send(0x0218));     // WM_POWERBROADCAST, PBT_APMQUERYSUSPEND: BROADCAST_QUERY_DENY
				Assert.Equal((int)form.Settings.SuspendAutoSet, (int)app.ScheduleCompleteAction);
				app.Dispose();
			}
		}

		/// <summary>
		/// The guide shows each schedule's instances as reservations in their station's column, and follows the
		/// schedule list.
		/// </summary>
		[Fact]
		public void Guide_ShowsTheSchedulesAsReservations()
		{
			RadikaApp shared = RadikoTunerDevicePlugin.App;
			using (var form = new RadikaForm())
			{
				RadikaApp app = form.App;
				RadikoTunerDevicePlugin.App = shared;
				var station = new RadikaStation("ガイド局", "GUIDE");
				lock (app.Stations)
					app.Stations.Add(station);
				Func<RegisterSchedule> add = () =>
				{
					var reg = new RegisterSchedule(app.Scheduler, new OnesSchedule(DateTime.Today.AddDays(1).AddHours(10), TimeSpan.FromHours(1)), 0, new RadikaScheduleOption { Station = "ガイド局" });
					reg.Update();
					lock (app.Scheduler.SyncRoot)
						app.Scheduler.Items.Add(reg);
					return reg;
				};
				Func<string, object> call = name => typeof(RadikaForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(form, null);

				RegisterSchedule first = add();
				call("ShowRadioWindow");
				var window = (DorteRa.Core.Radio.RadioWindow)typeof(RadikaForm).GetField("_radioWindow", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
				var shown = window.RadioView.Schedules.Single();
				Assert.Same(first, shown.Tag);
				Assert.Equal(station.Station.StationKey, shown.StationKey);
				Assert.Equal(first.InstanceList[0].ScheduleTime, shown.Begin);

				add();
				call("UpdateRadioViewSchedules");     // as the main timer does every second
				Assert.Equal(2, window.RadioView.Schedules.Count);
				window.Close();
				app.Dispose();
			}
		}

		/// <summary>
		/// The guide's view refetches for a date in another month that has the same day number, prints the
		/// same pages again when a preview's document is printed, and opens on Enter the programme that the
		/// arrow keys chose.
		/// </summary>
		[Fact]
		public void Guide_FollowsTheChosenDateAndTheKeysAndPrintsAgain()
		{
			using (var view = new DorteRa.Core.Radio.RadioView())
			{
				view.ViewDateTime = new DateTime(2026, 12, 17, 5, 0, 0);
				for (int i = 0; i < 12; i++)   // with no source, each station shows rows for the view's date
					view.Stations.Add(new DorteRa.Core.Radio.RadioView.RadioViewStation("局" + i));
				view.ViewDateTime = new DateTime(2027, 1, 17, 5, 0, 0);
				Assert.Contains(view.GetPrograms(view.Stations[0]), p => p.Begin == new DateTime(2027, 1, 17));

				// No printer is installed here, so a job runs as PrintDocument.Print runs it: begin, then pages
				// while HasMorePages, each on a letter-sized bitmap.
				var document = view.GetPrintDocument();
				var bounds = new System.Drawing.Rectangle(0, 0, 850, 1100);
				Func<int> print = () =>
				{
					Func<string, object, object> raise = (name, e) => typeof(System.Drawing.Printing.PrintDocument).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(document, new[] { e });
					raise("OnBeginPrint", new System.Drawing.Printing.PrintEventArgs());
					int pages = 0;
					System.Drawing.Printing.PrintPageEventArgs page;
					do
					{
						page = new System.Drawing.Printing.PrintPageEventArgs(System.Drawing.Graphics.FromImage(new System.Drawing.Bitmap(bounds.Width, bounds.Height)), bounds, bounds, null);
						raise("OnPrintPage", page);
						pages++;
					} while (page.HasMorePages);
					return pages;
				};
				int previewed = print();         // the preview
				Assert.True(previewed > 1);
				Assert.Equal(previewed, print());  // the print from the preview

				DorteRa.Core.Radio.RadioProgram opened = null;
				view.RadioProgramDoubleClick += (s, e) => opened = e.Program;
				MethodInfo key = typeof(Control).GetMethod("OnPreviewKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
				key.Invoke(view, new object[] { new PreviewKeyDownEventArgs(Keys.Down) });
				key.Invoke(view, new object[] { new PreviewKeyDownEventArgs(Keys.Enter) });
				Assert.NotNull(view.SelectedItem);
				Assert.Same(view.SelectedItem, opened);
			}
		}

		/// <summary>
		/// With no RadikaSetting.xml, the program starts with the network tuners: the station wizard hands
		/// an NHK station's ID to the NHK tuner, and Radiko comes first.
		/// </summary>
		[Fact]
		public void FirstStart_HasTheNetworkTuners()
		{
			File.Delete(Path.Combine(Application.StartupPath, "RadikaSetting.xml"));
			var app = new RadikaApp();
			app.Load();
			ITunerDevicePlugin[] tuners = app.TunerDevices.ToArray();
			new InitializeWizard_UpdateStation_Page.Staion { Name = "NHK-FM", ID = "FM" }.CreateStation(InitializeWizard_UpdateStation_Page.StationMode.NHK, tuners);

			Assert.IsType<RadikoTunerDevicePlugin>(tuners[0]);
			Assert.Equal("FM", tuners.OfType<BaseNHKTunerDevicePlugin>().Single().GetStationID("NHK-FM"));
			app.Dispose();
		}

		/// <summary>
		/// The tuner dialog (ツール > チューナー) edits the app's tuners: two plug-ins added from its list, the second
		/// dropped on the second row, then the first two rows on the last, the first plug-in removed; the order, the
		/// tuners' priority, is saved and loaded.
		/// </summary>
		[Fact]
		public void TunerDialog_AddsMovesAndRemovesTuners_TheOrderIsSavedAndLoaded()
		{
			File.Delete(Path.Combine(Application.StartupPath, "RadikaSetting.xml"));
			var app = new RadikaApp();
			app.Load();
			using (var dialog = new TunerDialog(new MySettings(), app))
			{
				dialog.Show();
				Func<string, object> field = name => typeof(TunerDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
				var plugins = (ComboBox)field("comboBox_Plugin");
				var list = (ListView)field("listView_Tuner");
				foreach (Type type in new[] { typeof(DShowTunerDevicePlugin), typeof(RadikoTunerCaptureDevicePlugin) })
				{
					plugins.SelectedItem = plugins.Items.Cast<object>().First(x => x.GetType() == type);
					((Button)field("button_Create")).PerformClick();
				}
				System.Drawing.Point row = list.PointToScreen(list.Items[1].Bounds.Location);
				var drop = new DragEventArgs(new DataObject(new[] { list.Items[list.Items.Count - 1] }), 0, row.X + 1, row.Y + 1, DragDropEffects.Move, DragDropEffects.Move);
				typeof(TunerDialog).GetMethod("listView_Tuner_DragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { list, drop });
				// The first two rows dropped on the last one go to the end.
				row = list.PointToScreen(list.Items[list.Items.Count - 1].Bounds.Location);
				drop = new DragEventArgs(new DataObject(new[] { list.Items[0], list.Items[1] }), 0, row.X + 1, row.Y + 1, DragDropEffects.Move, DragDropEffects.Move);
				typeof(TunerDialog).GetMethod("listView_Tuner_DragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { list, drop });
				list.Items.Cast<ListViewItem>().Single(x => x.Tag is DShowTunerDevicePlugin).Selected = true;
				((ToolStripMenuItem)field("toolStripMenuItem_Remove")).PerformClick();
				dialog.Close();
			}
			app.Save();
			app.Dispose();

			var loaded = new RadikaApp();
			loaded.Load();
			Assert.Equal(new[] { typeof(HukkouRadikoTunerDevicePlugin), typeof(NHKTunerSmartFonDevicePlugin), typeof(SimulRadioTunerDevicePlugin), typeof(RadikoTunerDevicePlugin), typeof(RadikoTunerCaptureDevicePlugin) },
				loaded.TunerDevices.Select(x => x.GetType()));
			loaded.Dispose();
		}

		/// <summary>
		/// Stations in the main window: 局の追加's dialog refuses an empty name and gives the new station, 局の削除
		/// removes the selected one, the image dialog gives one its image; the list is saved on close and loaded,
		/// the image shown in its row.
		/// </summary>
		[Fact]
		public void Stations_AddedDeletedAndGivenAnImage_AreSavedAndLoaded()
		{
			RadikaApp shared = RadikoTunerDevicePlugin.App;
			SettingSerializer.Save(Path.Combine(Application.StartupPath, "Setting.xml"), new MySettings { LastVersion = "1.0.0.0", StartUpCheck = false });
			File.Delete(Path.Combine(Application.StartupPath, "RadikaSetting.xml"));
			string image = Path.Combine(Path.GetTempPath(), "radika-station-" + Guid.NewGuid().ToString("N") + ".png");
			using (var bitmap = new System.Drawing.Bitmap(30, 10))
				bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);
			Func<RadikaForm, string, object> field = (form, name) => typeof(RadikaForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
			Action<RadikaForm> updateList = form => typeof(RadikaForm).GetMethod("UpdateList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
			using (var form = new RadikaForm())
			{
				form.Show();
				RadikoTunerDevicePlugin.App = shared;
				lock (form.App.Stations)
					form.App.Stations.Add(new RadikaStation("消す局", "DEL"));
				using (var dialog = new StationDialog())     // as CreateNewStation opens it
				{
					dialog.Show();
					((Button)dialog.AcceptButton).PerformClick();
					dialog.Close();
					Assert.True(dialog.Visible);     // no name: it stays open
					dialog.StationName = "足す局";
					dialog.StationID = "ADD";
					dialog.Close();
					Assert.False(dialog.Visible);
					lock (form.App.Stations)
						form.App.Stations.Add(new RadikaStation(dialog.StationName, dialog.StationID));
				}
				updateList(form);
				var list = (ListView)field(form, "listView_Stations");
				list.Items.Cast<ListViewItem>().Single(x => x.Text == "消す局").Selected = true;
				((ToolStripMenuItem)field(form, "toolStripMenuItem_DeleteStation")).PerformClick();
				RadikaStation added = form.App.Stations.Single();
				using (var dialog = new StationImageDialog { FilePath = added.ImageFilePath })     // as 画像の設定 opens it
				{
					dialog.Show();
					dialog.FilePath = image;
					((Button)dialog.AcceptButton).PerformClick();
					dialog.Close();
					added.ImageFilePath = dialog.FilePath;
				}
				form.Close();
			}

			using (var form = new RadikaForm())
			{
				form.Show();
				RadikoTunerDevicePlugin.App = shared;
				RadikaStation station = form.App.Stations.Single();
				Assert.Equal(new[] { "足す局", "ADD", image }, new[] { station.Name, station.ID, station.ImageFilePath });
				updateList(form);
				Assert.StartsWith(image, ((ListView)field(form, "listView_Stations")).Items[0].ImageKey);
				form.Close();
			}
			File.Delete(image);
		}

		/// <summary>
		/// The startup shortcut (スタートアップにショートカットを作成) points at the running program, with its name and
		/// its first icon. The message box that then says so is closed from its own loop.
		/// </summary>
		[Fact]
		public void StartupShortcut_WritesTheTargetDescriptionAndIcon()
		{
			string lnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Radika.lnk");
			File.Delete(lnk);
			var boxes = new List<Form>();
			using (var form = new RadikaForm())
			using (var closer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				closer.Tick += (s, e) =>
				{
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
					{
						boxes.Add(box);
						box.Close();
					}
				};
				closer.Start();
				((ToolStripMenuItem)typeof(RadikaForm).GetField("toolStripMenuItem_CreateStartupShortcut", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).PerformClick();
			}

			Assert.Single(boxes);
			Assert.Equal(new[] { "[Shortcut]", "TargetPath=" + Application.ExecutablePath, "Description=Radika", "IconLocation=" + Application.ExecutablePath + ",0" }, File.ReadAllLines(lnk));
			File.Delete(lnk);
		}

		/// <summary>
		/// The feed: while a station plays, the status bar shows the items of its served feed in turn (its songs
		/// with their time and artist, its notice), each linked to its page.
		/// </summary>
		[Fact]
		public void Feed_TheStatusBarShowsThePlayingStationsFeed()
		{
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", WebSitesServer.Start());
			RadikaApp shared = RadikoTunerDevicePlugin.App;
			SettingSerializer.Save(Path.Combine(Application.StartupPath, "Setting.xml"), new MySettings { LastVersion = "1.0.0.0", StartUpCheck = false });
			File.Delete(Path.Combine(Application.StartupPath, "RadikaSetting.xml"));
			using (var form = new RadikaForm())
			{
				form.Show();
				RadikaApp app = form.App;
				RadikoTunerDevicePlugin.App = shared;
				// The sound card's capture tuner plays the station (no stream stand-in needed).
				var setting = new NameValueCollection
				{
					{ "StationID", CSVText.ArrayToCSVText(new[] { "TBSラジオ", "True" }, true) },
					{ "device", DorteRa.Sound.DSoundInputStream.DeviceItems[0].ID },
				};
				lock (app.TunerDevices)
					app.TunerDevices.Insert(0, BaseTunerDevicePlugin.CreatePlugin(typeof(AudioCaptureTunerDevicePlugin).GUID, PluginSetting.ParamToParamText("TunerSetting", setting)));
				var station = new RadikaStation("TBSラジオ", "TBS");
				lock (app.Stations)
					app.Stations.Add(station);
				app.PlayStart(station);
				var label = (ToolStripStatusLabel)typeof(RadikaForm).GetField("toolStripStatusLabel_Feed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
				var shown = new List<string>();

				Assert.True(SpinWait.SpinUntil(() =>
				{
					Application.DoEvents();
					if (!string.IsNullOrEmpty(label.Text) && !shown.Contains(label.Text))
						shown.Add(label.Text);
					return shown.Count == 2;
				}, 20000));
				var served = new[] { DateTime.Today.AddDays(-1), DateTime.Today }.SelectMany(day => WebSitesServer.SampleSongs("TBS", day))
					.Select(x => x.Begin.ToString("HH時mm分") + " : " + x.Title + " / " + x.Personality)
					.Concat(new[] { "TBS からのお知らせ：番組へのメッセージを募集中です。" });
				Assert.Subset(new HashSet<string>(served), new HashSet<string>(shown));
				Assert.Contains("TBS", (string)label.Tag);
				form.Close();
			}
		}

		/// <summary>The daily check reads the served version (newer than the program's) and its topics (Shift_JIS).</summary>
		[Fact]
		public void UpdateCheck_ReadsTheServedVersion()
		{
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", WebSitesServer.Start());
			WebSitesServer.RadikaLatestVersion = "99.0.0.0";
			using (var form = new RadikaForm())
			{
				typeof(RadikaForm).GetMethod("UpdateCheck", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
				FieldInfo version = typeof(RadikaForm).GetField("_newVersion", BindingFlags.Instance | BindingFlags.NonPublic);
				var topics = (List<string>)typeof(RadikaForm).GetField("_newTopics", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

				Assert.True(SpinWait.SpinUntil(() => version.GetValue(form) != null && topics.Count == WebSitesServer.RadikaLatestTopics.Length, 10000));
				Assert.Equal("99.0.0.0", version.GetValue(form));
				Assert.Equal(WebSitesServer.RadikaLatestTopics, topics);
			}
		}
	}
}
