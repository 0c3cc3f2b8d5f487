/*
 * Wires the main window's menus, context menus and list views to the actions they trigger on the
 * form and on the shared App object. Most handlers only forward to form methods or set an App
 * property. Check marks and enabled states are not kept in sync as settings change; they are
 * recomputed from App and the current list selection each time a menu opens. The device menu is
 * rebuilt from scratch on every opening, with each entry's Tag holding the device ID that its
 * click handler writes back into App. The schedule update runs off the UI thread and marshals its
 * completion message back through the form's BeginInvoke.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Web;
using System.Diagnostics;
using System.Reflection;
using Microsoft.DirectX.DirectSound;

using DorteRa;
using DorteRa.Core;
using DorteRa.Core.Radio;
using DorteRa.Controls;
using DorteRa.Sound;
using DorteRa.Scheduler;
using lib;
using lib.Web;
using lib.Web.JsonApi;

namespace radika
{
	public partial class RadikaForm : Form
	{

#region イベント

#region メニュー

		#region いろいろ

		void ツールTToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
			{
			// The TopMost and rating checks are refreshed from live state on every opening,
			// because the click handlers below change the underlying values without touching the
			// menu items.
			this.toolStripMenuItem_TopMost.Checked = this.TopMost;
			this.toolStripMenuItem_Rating.Checked = this.App.EnabledRatingUpdate;
				// 評価表示
				this.toolStripMenuItem_Rating.Visible = false;
			}

		void toolStripMenuItem_SuspendModeWizard_Click(object sender, EventArgs e)
			{
			SuspendModeWizard();
			}

		void toolStripMenuItem_InitializeWizard_Click(object sender, EventArgs e)
			{
			InitializeWizard();
			}

		#endregion

		#region ツール

		void toolStripMenuItem_KeyBind_Click(object sender, EventArgs e)
			{
			ShowKeyBindDialog();
			}

		void toolStripMenuItem_Tuner_Click(object sender, EventArgs e)
			{
			ShowTunerDialog();
			}

		void toolStripMenuItem_StationUpdate_Click(object sender, EventArgs e)
			{
			StationUpdate();
			}

		void toolStripMenuItem_UpdateSchedule_Click(object sender, EventArgs e)
			{
			// Delegate BeginInvoke runs ScheduleUpdate on a thread-pool thread so the window stays
			// responsive. The balloon tips are then posted back to the UI thread with the form's
			// BeginInvoke, since controls must not be touched from the worker thread.
			new MethodInvoker(delegate
					{
					MethodInvoker OnComplete = null;
					MethodInvoker OnNotComplete = null;
					// A true result selects the completion message. A false result selects the
					// message saying the update ran but some parts could not be completed.
					bool c = App.ScheduleUpdate(0);
					if (c)
						{
						if (OnComplete == null) { OnComplete = delegate
							{
							ShowBalloonTip("スケジュールの更新が終了しました。");
							}; }
						BeginInvoke(OnComplete);
						}
					else
						{
						if (OnNotComplete == null) { OnNotComplete = delegate
							{
							ShowBalloonTip("スケジュールの更新をしましたが、一部を完了できませんでした。");
							}; }
						BeginInvoke(OnNotComplete);
						}
					}).BeginInvoke(null, null);
			}

		#endregion

		#region これはなに

		void toolStripMenuItem_Quit_Click(object sender, EventArgs e)
			{
			MenuClose();
			}

		void toolStripMenuItem_Option_Click(object sender, EventArgs e)
			{
			ShowOptionDialog();
			}

		void toolStripMenuItem_OpenSaveDirectory_Click(object sender, EventArgs e)
			{
			// Any failure to open the save directory, such as a missing folder or an empty path,
			// is swallowed and nothing is shown to the user.
			try { Process.Start(App.SaveDirectory); } catch {}
			}

		void toolStripMenuItem_Version_Click(object sender, EventArgs e)
			{
			var X = new VersionDialog(Assembly.GetExecutingAssembly(), "http://software-homepage.example/article/171773343.html?1291437482");
			X.ShowDialog(this);
			}
		#endregion

		#endregion

		#region トップメニュー

		void toolStripMenuItem_CompleteAction_DropDownOpening(object sender, EventArgs e)
			{
			// All six marks are cleared and then exactly one is set by indexing DropDownItems with
			// the numeric value of ScheduleCompleteAction. This only works while the enum order
			// matches the order of the items in the drop-down, for example with Non as item 0.
			toolStripMenuItem_CompleteAction_Non.Checked = false;
			toolStripMenuItem_CompleteAction_Standby.Checked = false;
			toolStripMenuItem_CompleteAction_Hibernation.Checked = false;
			toolStripMenuItem_CompleteAction_Reboot.Checked = false;
			toolStripMenuItem_CompleteAction_Shutdown.Checked = false;
			toolStripMenuItem_CompleteAction_Close.Checked = false;
			((ToolStripMenuItem)toolStripMenuItem_CompleteAction.DropDownItems[(int)App.ScheduleCompleteAction]).Checked = true;
			}

		void toolStripMenuItem_CompleteAction_Non_Click(object sender, EventArgs e)
			{
			App.ScheduleCompleteAction = CompleteAction.Non;
			}

		void toolStripMenuItem_CompleteAction_Standby_Click(object sender, EventArgs e)
			{
			App.ScheduleCompleteAction = CompleteAction.Standby;
			}

		void toolStripMenuItem_CompleteAction_Hibernation_Click(object sender, EventArgs e)
			{
			App.ScheduleCompleteAction = CompleteAction.Hibernation;
			}

		void toolStripMenuItem_CompleteAction_Reboot_Click(object sender, EventArgs e)
			{
			App.ScheduleCompleteAction = CompleteAction.Reboot;
			}

		void toolStripMenuItem_CompleteAction_Shutdown_Click(object sender, EventArgs e)
			{
			App.ScheduleCompleteAction = CompleteAction.Shutdown;
			}
		
		void toolStripMenuItem_CompleteAction_Close_Click(object sender, EventArgs e)
			{
			App.ScheduleCompleteAction = CompleteAction.Close;
			}

		void toolStripMenuItem_CreateStartupShortcut_Click(object sender, EventArgs e)
			{
			CreateStartupShortcut();
			}

		void toolStripMenuItem_TopMost_Click(object sender, EventArgs e)
			{
			// Flips the form's own property. The menu check reflects the new value the next time
			// the Tool menu opens.
			this.TopMost = !this.TopMost;
			}

		private void toolStripMenuItem_Rating_Click(object sender, EventArgs e)
			{
			// Turning rating updates on goes through a dialog, which may leave the setting
			// unchanged. Turning them off happens at once with no confirmation.
			if (!App.EnabledRatingUpdate) { ShowEnabledRatingUpdateDialog(); }
			else { App.EnabledRatingUpdate = false; }
			}

		#endregion


		#region デバイス

		void toolStripMenuItem_Device_DropDownOpening(object sender, EventArgs e)
			{
			// Every existing entry is removed before rebuilding, so each opening reflects the
			// devices present right now. Removal runs from the last index so the remaining indices
			// do not shift.
			while (this.toolStripMenuItem_Device.DropDownItems.Count > 0) { this.toolStripMenuItem_Device.DropDownItems.RemoveAt(this.toolStripMenuItem_Device.DropDownItems.Count - 1); }

			// DirectSound用
			try
				{
				// If enumerating DirectSound devices throws IOException, the whole DirectSound
				// group is skipped and only the WAVE entries are listed.
				AddSoundMenu(SoundAPI.DSound, "DirectSound", DSoundOutputStream.DeviceItems.ToArray());
				}
			catch (IOException) {}

			// WAVE
			AddSoundMenu(SoundAPI.WaveOut, "WAVE", WaveOutputStream.DeviceItems.ToArray());
			}


		/// <summary>
		/// Appends one group of device entries for a sound API: a default entry, one entry per
		/// device with an ID, and, if needed, a red placeholder. f records whether any entry of
		/// this group is checked, which decides whether the placeholder is required.
		/// </summary>
		private void AddSoundMenu(SoundAPI api, string name, BaseSoundBufferStream.DeviceItem[] items)
			{
			bool f = false;

			// デフォルト
			var def = new System.Windows.Forms.ToolStripMenuItem(name + ":デフォルト");
			// The default entry is checked only when this API is selected and no device ID is
			// stored.
			def.Checked = App.SoundAPI == api && string.IsNullOrEmpty(App.PlayDevice);
			f |= def.Checked;
			def.Click += delegate(object sender, EventArgs e)
				{
				App.SoundAPI = api;
				// The default entry never gets a Tag, so clicking it stores a null device, and
				// that is what makes the default entry checked next time.
				App.PlayDevice = (sender as ToolStripMenuItem).Tag as string;
				};
			this.toolStripMenuItem_Device.DropDownItems.Add(def);

			foreach (var i in items)
				{
				// Devices without an ID are left out, because the ID is the value saved in
				// PlayDevice and matched against it.
				if (!string.IsNullOrEmpty(i.ID))
					{
					var item = new System.Windows.Forms.ToolStripMenuItem(name + ":" + i.Name);
					item.Tag = i.ID;
					// Matching is an exact string comparison between the stored PlayDevice and the
					// device ID.
					item.Checked = App.SoundAPI == api && App.PlayDevice == i.ID;
					f |= item.Checked;

					item.Click += delegate(object sender, EventArgs e)
						{
						App.SoundAPI = api;
						App.PlayDevice = (sender as ToolStripMenuItem).Tag as string;
						};

					this.toolStripMenuItem_Device.DropDownItems.Add(item);
					}
				}

			// デバイスが見つからない場合のやつ
			if (App.SoundAPI == api && !f)
				{
				// Reached only when this API is selected but no entry matched. For example, with
				// WaveOut selected and a stored ID "abc" that is no longer listed, a checked red
				// entry named after "abc" is added. An empty PlayDevice cannot get here, because
				// the default entry would already have set f.
				var item = new System.Windows.Forms.ToolStripMenuItem(name + ":現在存在しないデバイス:" + App.PlayDevice.ToString());
				item.Tag = App.PlayDevice;
				item.Checked = true;
				item.ForeColor = Color.Red;
				this.toolStripMenuItem_Device.DropDownItems.Add(item);
				}
			}

		private void toolStripMenuItem_Device_DirectSound_Item_Click(object sender, EventArgs e)
			{
			App.SoundAPI = SoundAPI.DSound;
			App.PlayDevice = (sender as ToolStripMenuItem).Tag as string;
			}

		#endregion

		#region メイン

		/* 放送局リストビュー */

		void tabControl_Main_SelectedIndexChanged(object sender, EventArgs e)
			{
			UpdateList();
			}
		
		void listView_Stations_AfterLabelEdit(object sender, LabelEditEventArgs e)
			{
			}

		void listView_Stations_SelectedIndexChanged(object sender, EventArgs e)
			{
			}

		void listView_Stations_MouseDoubleClick(object sender, MouseEventArgs e)
			{
			SelectStationTogglePlay();
			}

		void listView_Stations_MouseHover(object sender, EventArgs e)
			{
			}

		void listView_Stations_MouseMove(object sender, MouseEventArgs e)
			{
			// Hit-testing uses the current cursor position converted to list coordinates, rather
			// than the event arguments.
			var P = listView_Stations.PointToClient(Cursor.Position);
			var S = listView_Stations.GetItemAt(P.X, P.Y);
			RadikaStation staion = S != null ? S.Tag as RadikaStation : null;
			RadioProgram program = (staion != null) ? (staion.CurrentRadioProgram) : null;

			// The tooltip is reset and reshown only when the program under the cursor changes, so
			// moving within the same row does not restart it. Leaving all rows sets Tag to null
			// and hides the tooltip.
			if (_toolTip.Tag != program)
				{
				_toolTip.Visible = false;
				_toolTip.Tag = program;
				_toolTip.ImageLocation = null;
				// The limit of 80% of the primary screen applies while no program is shown. When a
				// program is shown it is replaced by the configured size.
				_toolTip.MaximumSize = new System.Drawing.Size((int)(Screen.PrimaryScreen.Bounds.Width * 0.8), (int)(Screen.PrimaryScreen.Bounds.Height * 0.8));


				if (program != null)
					{
					var B = S.Bounds;
					_toolTip.Text = staion.CurrentRadioProgramInfoText;
					_toolTip.ImageLocation = program.Image;
					_toolTip.MaximumSize = Settings.ToolTipMaximumSize;
					// The tooltip is anchored to the hovered row's screen rectangle, with its
					// vertical position 5 pixels below the row's top edge.
					_toolTip.ShowToolTip(500, new Rectangle(listView_Stations.PointToScreen(B.Location), B.Size), int.MinValue, listView_Stations.PointToScreen(B.Location).Y + 5);
					}
				}
			}

		/* 放送局コンテキストメニュー */

		void contextMenuStrip_List_Opening(object sender, CancelEventArgs e)
			{
			// すべて無効
			toolStripMenuItem_List_Play.Enabled = false;
			// All items are first disabled and unchecked. They are then enabled according to how
			// many stations are selected.
			toolStripMenuItem_List_Play.Checked = false;
			toolStripMenuItem_List_Recording.Enabled = false;
			toolStripMenuItem_CrrentProgramOnesSchedule.Enabled = false;

			int c = this.SelectedStations.Count();
			var s = this.SelectedStation;

			// Play and the single-program schedule need exactly one station, while recording,
			// deletion and setting an image accept any non-empty selection.
			toolStripMenuItem_List_Play.Enabled = (c == 1);
			toolStripMenuItem_List_Play.Checked = (App.PlaydStation == s);
			toolStripMenuItem_List_Recording.Enabled = (c > 0);
			toolStripMenuItem_CrrentProgramOnesSchedule.Enabled = (c == 1);

			// The program-info actions need exactly one selected station with a current program,
			// and each one also needs its own field to be non-empty. The click handlers repeat
			// these checks.
			var C = (c == 1 && s != null) ? s.CurrentRadioProgram : null;

			toolStripMenuItem_Jump.Enabled = (C != null && !string.IsNullOrEmpty(C.URL));
			toolStripMenuItem_SendMail.Enabled = (C != null && !string.IsNullOrEmpty(C.Mail));
			toolStripMenuItem_ProgramNameCopy.Enabled = (C != null && !string.IsNullOrEmpty(C.Title));
			toolStripMenuItem_PersonalityCopy.Enabled = (C != null && !string.IsNullOrEmpty(C.Personality));
			toolStripMenuItem_CommentCopy.Enabled = (C != null && !string.IsNullOrEmpty(C.Comment));
			toolStripMenuItem_URLCopy.Enabled = (C != null && !string.IsNullOrEmpty(C.URL));

			toolStripMenuItem_DeleteStation.Enabled = (c > 0);
			
			toolStripMenuItem_StationSetImage.Enabled = (c > 0);
			}

		void toolStripMenuItem_List_Recording_Click(object sender, EventArgs e)
			{
			// ToList takes a snapshot of the selection first, so every selected station gets
			// StartRecording even if the list changes during the calls.
			this.SelectedStations.ToList().ForEach(x =>
				{
				App.StartRecording(x);
				});
			}

		void toolStripMenuItem_List_Play_Click(object sender, EventArgs e)
			{
			SelectStationTogglePlay();
			}

		void toolStripMenuItem_CrrentProgramOnesSchedule_Click(object sender, EventArgs e)
			{
			var s = this.SelectedStation;
			if (s != null)
				{
				AddRadioProgramSchedule(s);
				}
			}

		void toolStripMenuItem_NewStaion_Click(object sender, EventArgs e)
			{
			CreateNewStation();
			}

		void toolStripMenuItem_DeleteStation_Click(object sender, EventArgs e)
			{
			// Tags that are not RadikaStation are skipped. The selection is copied into a list
			// before any DeleteStation call runs.
			this.listView_Stations.SelectedItems.OfType<ListViewItem>().Select(x => x.Tag).OfType<RadikaStation>().ToList().ForEach(DeleteStation);
			}

		void toolStripMenuItem_ProgramNameCopy_Click(object sender, EventArgs e)
			{
			var S = this.SelectedStation;
			if (S != null)
				{
				var P = S.CurrentRadioProgram;
				if (P != null && !string.IsNullOrEmpty(P.Title)) { Clipboard.SetText(P.Title); }
				}
			}

		void toolStripMenuItem_PersonalityCopy_Click(object sender, EventArgs e)
			{
			var S = this.SelectedStation;
			if (S != null)
				{
				var P = S.CurrentRadioProgram;
				if (P != null && !string.IsNullOrEmpty(P.Personality)) { Clipboard.SetText(P.Personality); }
				}
			}

		void toolStripMenuItem_CommentCopy_Click(object sender, EventArgs e)
			{
			var S = this.SelectedStation;
			if (S != null)
				{
				var P = S.CurrentRadioProgram;
				if (P != null && !string.IsNullOrEmpty(P.Comment)) { Clipboard.SetText(P.Comment); }
				}
			}

		void toolStripMenuItem_URLCopy_Click(object sender, EventArgs e)
			{
			var S = this.SelectedStation;
			if (S != null)
				{
				var P = S.CurrentRadioProgram;
				if (P != null && !string.IsNullOrEmpty(P.URL)) { Clipboard.SetText(P.URL); }
				}
			}

		void toolStripMenuItem_Jump_Click(object sender, EventArgs e)
			{
			var S = this.SelectedStation;
			if (S != null)
				{
				var P = S.CurrentRadioProgram;
				if (P != null && !string.IsNullOrEmpty(P.URL))
					{
					try { Process.Start(P.URL); } catch {}
					}
				}
			}

		void toolStripMenuItem_SendMail_Click(object sender, EventArgs e)
			{
			var S = this.SelectedStation;
			if (S != null)
				{
				var P = S.CurrentRadioProgram;
				if (P != null && !string.IsNullOrEmpty(P.Mail))
					{
					try { Process.Start("mailto:" + P.Mail); }
					catch {}
					}
				}
			}

		void toolStripMenuItem_StationSetImage_Click(object sender, EventArgs e)
			{
			// Only the first selected station is edited, even though the menu is enabled for
			// multiple selections.
			var S = this.listView_Stations.SelectedItems.OfType<ListViewItem>().Select(x => x.Tag).OfType<RadikaStation>().FirstOrDefault();
			if (S != null)
				{
				var X = new StationImageDialog();
				X.FilePath = S.ImageFilePath;
				// The image path changes only when the dialog returns OK. Cancelling keeps the old
				// path.
				if (X.ShowDialog(this) == DialogResult.OK) { S.ImageFilePath = X.FilePath; }
				}
			}

		#endregion

		#region タスク

		void listView_Task_MouseDoubleClick(object sender, MouseEventArgs e)
			{
			// Of the selected tasks, only the first one with a non-empty recording file is played,
			// and the loop then stops.
			foreach (string i in this.listView_Task.SelectedItems.OfType<ListViewItem>().Select(x => x.Tag).Cast<RadikaRecordingTask>().Select(x => x.RecordingFile))
				{
				if (!string.IsNullOrEmpty(i))
					{
					PlayFile(i);
					break;
					}
				}
			}

		void contextMenuStrip_Task_Opening(object sender, CancelEventArgs e)
			{
			// Stop and Split are offered only when the selected task is still recording. With no
			// selected task both stay disabled.
			toolStripMenuItem_Task_Play.Checked = false;
			toolStripMenuItem_Task_StopRecording.Enabled = false;
			toolStripMenuItem_Task_Split.Enabled = false;
			var T = SelectedTask;
			if (T != null)
				{
				toolStripMenuItem_Task_StopRecording.Enabled = T.IsRecording;
				toolStripMenuItem_Task_Split.Enabled = T.IsRecording;
				}
			}

		void toolStripMenuItem_Task_Play_Click(object sender, EventArgs e)
			{
			}

		void toolStripMenuItem_Task_StopRecording_Click(object sender, EventArgs e)
			{
			this.SelectedTasks.ToList().ForEach(x =>
				{
				x.Stop();
				});
			}

		private void toolStripMenuItem_Task_Split_Click(object sender, EventArgs e)
			{
			this.SelectedTasks.ToList().ForEach(x =>
				{
				x.Split();
				});
			}

		private void toolStripMenuItem_Task_ClearTask_Click(object sender, EventArgs e)
			{
			this.App.ClearCompleteTask();
			}

		#endregion

		#region スケジュール

		void listView_Schedule_MouseClick(object sender, MouseEventArgs e)
			{
			var H = this.listView_Schedule.GetItemAt(e.X, e.Y);
			if (H != null)
				{
				// Only a click inside the item's icon area reaches EnabledSchedule. Clicks on the
				// text are left to normal selection.
				if (H.GetBounds(ItemBoundsPortion.Icon).Contains(e.X, e.Y))
					{
					var _Schedule = H.Tag as RegisterSchedule;
					if (_Schedule != null)
						{
						EnabledSchedule(_Schedule);
						}
					}
				}
			}

		void listView_Schedule_ItemChecked(object sender, ItemCheckedEventArgs e)
			{
			}

		void listView_Schedule_ItemCheck(object sender, ItemCheckEventArgs e)
			{
			}

		void listView_Schedule_MouseDoubleClick(object sender, MouseEventArgs e)
			{
			// This query is deferred, so Count and First each enumerate the selection again. Only
			// the first selected schedule is opened for editing.
			var s = from x in this.listView_Schedule.SelectedItems.OfType<ListViewItem>() select (RegisterSchedule)x.Tag;
			if (s.Count() > 0)
				{
				EditSchedule(s.First());
				}
			}

		void listView_Schedule_AfterLabelEdit(object sender, LabelEditEventArgs e)
			{
			}

		void listView_Schedule_SelectedIndexChanged(object sender, EventArgs e)
			{
			}

		void listView_Schedule_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
			{
			// A negative index is ignored. Only rows whose Tag is a RegisterSchedule trigger a
			// refresh.
			if (e.ItemIndex >= 0)
				{
				var _S = this.listView_Schedule.Items[e.ItemIndex];
				var _Schedule = _S.Tag as RegisterSchedule;
				if (_Schedule != null)
					{
					// The refresh is posted to the UI thread's queue rather than run inline, so it
					// happens after the selection change has finished.
					this.BeginInvoke(new MethodInvoker(delegate
						{
						UpdateScheduleInstanceListView();
						}));
					}
				}
			}

		void contextMenuStrip_Schedule_Opening(object sender, CancelEventArgs e)
			{
			// All five schedule actions share one rule: at least one schedule row must be
			// selected.
			toolStripMenuItem_Schedule_Enable.Enabled = (this.listView_Schedule.SelectedIndices.Count > 0);
			toolStripMenuItem_Schedule_Edit.Enabled = (this.listView_Schedule.SelectedIndices.Count > 0);
			toolStripMenuItem_Schedule_Delete.Enabled = (this.listView_Schedule.SelectedIndices.Count > 0);
			toolStripMenuItem_Schedule_PriorityUp.Enabled = (this.listView_Schedule.SelectedIndices.Count > 0);
			toolStripMenuItem_Schedule_PriorityDown.Enabled = (this.listView_Schedule.SelectedIndices.Count > 0);
			}

		void toolStripMenuItem_Schedule_New_DropDownOpening(object sender, EventArgs e)
			{
			// The plugin entries are regenerated into the New submenu each time it opens.
			this.CreateSchedulePluginMenu(this.toolStripMenuItem_Schedule_New.DropDownItems);
			}

		void toolStripMenuItem_STDSchedule_New_Click(object sender, EventArgs e)
			{
			CreateSchedule();
			}

		void toolStripMenuItem_Schedule_Enable_Click(object sender, EventArgs e)
			{
			this.listView_Schedule.SelectedItems.OfType<ListViewItem>().Select(x => (RegisterSchedule)x.Tag).ToList().ForEach(EnabledSchedule);
			}

		void toolStripMenuItem_Schedule_Edit_Click(object sender, EventArgs e)
			{
			var s = from x in this.listView_Schedule.SelectedItems.OfType<ListViewItem>() select (RegisterSchedule)x.Tag;
			if (s.Count() > 0)
				{
				EditSchedule(s.First());
				}
			}

		void toolStripMenuItem_Schedule_Delete_Click(object sender, EventArgs e)
			{
			this.listView_Schedule.SelectedItems.OfType<ListViewItem>().Select(x => (RegisterSchedule)x.Tag).ToList().ForEach(DeleteSchedule);
			}
		
		void toolStripMenuItem_Schedule_PriorityUp_Click(object sender, EventArgs e)
			{
			// Each selected schedule is passed in turn: true raises its priority, false lowers it.
			this.listView_Schedule.SelectedItems.OfType<ListViewItem>().Select(x => (RegisterSchedule)x.Tag).ToList().ForEach(x => SetPrioritySchedule(x, true));
			}

		void toolStripMenuItem_Schedule_PriorityDown_Click(object sender, EventArgs e)
			{
			
			this.listView_Schedule.SelectedItems.OfType<ListViewItem>().Select(x => (RegisterSchedule)x.Tag).ToList().ForEach(x => SetPrioritySchedule(x, false));
			}

		void toolStripMenuItem_Schedule_CompleteClear_Click(object sender, EventArgs e)
			{
			CompleteClearSchedule();
			}

		#endregion

		#region インスタンス

		void listView_ScheduleInstance_MouseClick(object sender, MouseEventArgs e)
			{
			var H = this.listView_ScheduleInstance.GetItemAt(e.X, e.Y);
			if (H != null)
				{
				// As with schedules, only a click inside the icon area passes the instance to
				// EnabledScheduleInstance.
				if (H.GetBounds(ItemBoundsPortion.Icon).Contains(e.X, e.Y))
					{
					var _Instance = H.Tag as ScheduleInstance;
					if (_Instance != null)
						{
						EnabledScheduleInstance(_Instance);
						}
					}
				}
			}

		void listView_ScheduleInstance_ItemChecked(object sender, ItemCheckedEventArgs e)
			{
			}

		void listView_ScheduleInstance_DoubleClick(object sender, EventArgs e)
			{
			}

		void contextMenuStrip_ScheduleInstance_Opening(object sender, CancelEventArgs e)
			{
			toolStripMenuItem_ScheduleInstance_Extension.Enabled = (this.listView_ScheduleInstance.SelectedIndices.Count > 0);
			toolStripMenuItem_ScheduleInstance_Cancel.Enabled = (this.listView_ScheduleInstance.SelectedIndices.Count > 0);
			}

		void toolStripMenuItem_ScheduleInstance_Extension_Click(object sender, EventArgs e)
			{
			}

		void toolStripMenuItem_ScheduleInstance_Cancel_Click(object sender, EventArgs e)
			{
			// Every selected instance is cancelled, using a list copied from the selection before
			// the first cancel.
			this.listView_ScheduleInstance.SelectedItems.OfType<ListViewItem>().Select(x => (ScheduleInstance)x.Tag).ToList().ForEach(CancelScheduleInstance);
			}


		#endregion
		

#endregion

		}
	}
