/*
 * Handles the main window's lifecycle, system messages, timers and tray and toolbar menu events,
 * passing each user or system action to helper methods defined elsewhere on the form. On closing,
 * it copies the live App and control state into Settings, writes Setting.xml, then saves App; a
 * failure in either save cancels the close. WndProc and the power-broadcast branches can refuse
 * shutdown or suspend while App reports work in progress, and they may change the scheduled
 * complete action through SetCompleteAction, which returns a message for a balloon tip. Events
 * raised from App are sent to the UI thread with Invoke or BeginInvoke before they touch controls.
 * Tray and feed menus are rebuilt each time they open from App.Stations, the scheduler plugins and
 * _feedList.
 */
using DorteRa;
using DorteRa.Net;
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using DorteRa.Core;
using DorteRa.Scheduler;
using DorteRa.Xml;
using DorteRa.Rss;
using DorteRa.Controls;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using Clipboard = System.Windows.Forms.Clipboard;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using Cursor = System.Windows.Forms.Cursor;

namespace radika
{
    public partial class RadikaForm : Form
    {
        #region - Form event -
        /// <summary>
        /// フォーム終了時のイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void RadikaForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The user is asked to confirm only when App says closing is not allowed right now;
            // otherwise the close goes straight to saving.
            if (!App.IsClosable)
            {
                string mes = "終了できません。\r\n終了しますか？";
                // The recording case replaces the generic warning with one that says a task is
                // still running.
                if (App.IsRecording)
                {
                    mes = "実行中のタスクがあります。\r\n終了しますか？";
                }
                // Any answer other than Yes cancels the close, and the early return skips every
                // save step below.
                if (DialogResult.Yes != MessageBox.Show(this, mes, ApplicationMessage.ApplicationVersionTitle, MessageBoxButtons.YesNo))
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Child windows are closed before state is gathered.
            CloseRadioWindow();
            CloseEqualizerWindow();

            Settings.GetProgramWaitTime = App.GetProgramWaitTime;

            // Each key binding becomes a plain KeyBindSetting; an action key that is not a string
            // is stored as null by the as cast.
            Settings.KeyBind = _keyBindManager.KeyBinds.Select(co => new KeyBindSetting()
            {
                Enabled = co.Enabled,
                Action = co.BindActionKey as string,
                TriggerID = co.ListenerGUID,
                TriggerParam = co.ListenerParam,
            }).ToArray();
            // The delete mode is read from a static member of BaseRadioProgramSchedule, not from
            // App.
            Settings.KeywordScheduleDeleteMode = BaseRadioProgramSchedule.DeleteMode;


            // NonIgnore makes the saved form setting include the window state as well as its
            // bounds.
            Settings.MainFormSetting = new FormSetting(this, FormSetting.WindowStateMode.NonIgnore);
            Settings.TopMost = this.TopMost;
            Settings.FileNameMacro = App.FileNameMacro;
            Settings.ShowChildProcessWindow = App.ShowChildProcessWindow;
            Settings.UserAgent = App.UserAgent;
            Settings.ScheduleFileNameMacro = App.ScheduleFileNameMacro;
            Settings.FileNameMax = App.FileNameMax;
            Settings.SaveDirectory = App.SaveDirectory;
            Settings.SplitMinute = App.SplitMinute;
            Settings.FileNameNumberDigits = App.FileNameNumberDigits;
            Settings.SWFPath = App.SWFPath;
            Settings.AuthKeyPath = App.AuthKeyPath;
            Settings.MaxConnectionCount = App.MaxConnectionCount;
            Settings.PriorityMode = App.PriorityMode;
            Settings.SuspendMargin = App.SuspendMarginSecond;
            Settings.StartMargin = App.MarginSecond;
            Settings.StopMargin = App.CompleteMarginSecond;
            Settings.CompleteAction = App.ScheduleCompleteAction;
            Settings.CompleteCommandFile = App.CompleteCommandFile;
            Settings.CompleteCommandArgs = App.CompleteCommandArgs;
            Settings.RecordingPluginID = App.RecordingPluginID;
            Settings.RecordingPluginStteng = App.RecordingPluginSetting;
            Settings.LoopbackRecordingPluginID = App.LoopbackRecordingPluginID;
            Settings.LoopbackRecordingPluginStteng = App.LoopbackRecordingPluginSetting;
            Settings.PlayBufferMilliSeconds = App.PlayBufferMilliSeconds;
            Settings.SoundAPI = App.SoundAPI;
            Settings.PlayDevice = App.PlayDevice;
            Settings.TimeoutSeconds = App.TimeoutSeconds;
            Settings.MaxRetryCount = App.MaxRetry;
            Settings.RecordingPriority = App.RecordingPriority;
            Settings.RetryIntervalSeconds = App.RetryIntervalSeconds;
            Settings.PlayVolume = App.PlayVolume;
            Settings.PlayVolumeBoost = App.PlayVolumeBoost;
            Settings.PlayEqualizerValues = App.PlayEqualizerValues;
            Settings.SharedConnection = App.SharedConnection;
            Settings.IsPlay = App.IsPlaying;
            // The selected station is saved as its position in App.Stations rather than as the
            // object, so it can be looked up again after the list is reloaded.
            Settings.SelectedStationIndex = App.Stations.IndexOf(App.SelectedStation);

            Settings.DefaultTitle = App.DefaultTitle;
            Settings.DefaultArtist = App.DefaultArtist;
            Settings.DefaultAlbum = App.DefaultAlbum;
            Settings.DefaultGenre = App.DefaultGenre;

            Settings.DefaultComment = App.DefaultComment;
            Settings.DefaultImage = App.DefaultImage;

            // Columns are ordered by DisplayIndex, so any column order the user set by dragging
            // headers is what gets saved, along with each width.
            Settings.StationColumnSettings = listView_Stations.Columns.Cast<ColumnHeader>().OrderBy(x => x.DisplayIndex).Select(x => new ColumnSetting(x.Name, x.Text, x.Width)).ToArray();
            Settings.TaskListColumnSettings = listView_Task.Columns.Cast<ColumnHeader>().OrderBy(x => x.DisplayIndex).Select(x => new ColumnSetting(x.Name, x.Text, x.Width)).ToArray();
            Settings.ScheduleListColumnSettings = listView_Schedule.Columns.Cast<ColumnHeader>().OrderBy(x => x.DisplayIndex).Select(x => new ColumnSetting(x.Name, x.Text, x.Width)).ToArray();
            Settings.ScheduleInstanceColumnSettings = listView_ScheduleInstance.Columns.Cast<ColumnHeader>().OrderBy(x => x.DisplayIndex).Select(x => new ColumnSetting(x.Name, x.Text, x.Width)).ToArray();
            // Sort column and order are saved for each sortable list so the same sort can be
            // restored.
            Settings.TaskSortColumnIndex = listView_Task.SortColumnIndex;
            Settings.TaskSortOrder = listView_Task.SortOrder;
            Settings.ScheduleSortColumnIndex = listView_Schedule.SortColumnIndex;
            Settings.ScheduleSortOrder = listView_Schedule.SortOrder;
            Settings.ScheduleInstanceSortColumnIndex = listView_ScheduleInstance.SortColumnIndex;
            Settings.ScheduleInstanceSortOrder = listView_ScheduleInstance.SortOrder;
            // The splitter distance and the selected tab complete the layout state.
            Settings.ScheduleListSpliterLength = splitContainer1.SplitterDistance;
            Settings.SelectedTabIndex = tabControl_Main.SelectedIndex;

            Settings.CompleteActionCancelMinute = App.CompleteActionCancelMinute;
            // The list is cleared before AddRange so the saved list replaces the old one instead
            // of appending to it.
            Settings.CompleteActionCancelProcess.Clear();
            Settings.CompleteActionCancelProcess.AddRange(App.CompleteActionCancelProcess);

            Settings.ProgramUpdateSchedule = App.ProgramUpdateSchedule;
            Settings.ProgramUpdateScheduleTime = App.ProgramUpdateScheduleTime;
            Settings.KeywordScheduleUpdateSeconds = App.ProgramUpdateScheduleSeconds;
            Settings.PlayScheduleAutoStop = App.PlayScheduleAutoStop;
            Settings.OverlapScheduleCancel = App.Scheduler.OverlapScheduleCancel;
            Settings.OverlapScheduleCancelMode = App.Scheduler.OverlapScheduleCancelMode;

            Settings.OpenPort = App.OpenPort;
            Settings.LocalHostOnly = App.LocalHostOnly;
            Settings.LocalHostNonAuth = App.LocalHostNonAuth;
            Settings.Authentication = App.Authentication;
            Settings.WebUserName = App.WebUserName;
            Settings.WebPassword = App.WebPassword;
            Settings.EnabledWebInterface = App.EnabledWebInterface;


            Settings.EnabledRatingUpdate = App.EnabledRatingUpdate;
            Settings.RatingURL = App.RatingURL;





            // A failed XML save cancels the close and shows the error, but the steps below still
            // run so App.Save gets its own chance to report a problem.
            try
            {
                // The settings file is always written next to the executable, under
                // Application.StartupPath.
                SettingSerializer.Save(Application.StartupPath + "\\Setting.xml", Settings);
            }
            catch (SettingSerializerException ee)
            {
                e.Cancel = true;
                _errMessage.Message(ee);
            }

            // The scheduler is stopped before App.Save. If either save fails, the close is
            // cancelled and the scheduler is switched back on, so the window that stays open keeps
            // running its schedules.
            App.Scheduler.Enabled = false;

            // Control reaches here even when the XML save has already failed, so e.Cancel may
            // already be true.
            try
            {
                App.Save();
                // This restores the scheduler when App.Save succeeded but the earlier XML save had
                // set e.Cancel.
                if (e.Cancel) App.Scheduler.Enabled = true;
            }
            catch (CheckedException ee)
            {
                // A failed App.Save turns the scheduler back on and cancels the close, just like a
                // failed XML save.
                App.Scheduler.Enabled = true;
                e.Cancel = true;
                _errMessage.Message(ee);
            }
        }

        /// <summary>
        /// Runs only after FormClosing has let the close go ahead.
        /// </summary>
        private void RadikaForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The three timers stop before App.Dispose, so no tick handler can reach into an App
            // that has already been disposed.
            timer_Main.Stop();
            timer_Level.Stop();
            timer_Sub.Stop();
            App.Dispose();
            // Hidden before the process ends: Mono's tray icon otherwise redraws from its finalizer at shutdown.
            notifyIcon_Main.Visible = false;
        }

        /// <summary>
        /// Handles exceptions that reach the UI thread's message loop.
        /// </summary>
        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // A CheckedException after start-up is reported, and the program keeps running.
            if (_initialized && e.Exception is CheckedException)
            {
                _errMessage.Message(e.Exception);
            }
            else
            {
                // Any other exception, or any exception before _initialized is set, is reported
                // and then ends the process with exit code 0.
                _errMessage.Message("予期しない例外が発生しました。\r\n詳しくは｢err.log｣を参照してください。\r\n", e.Exception);
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Handles exceptions that escape any thread of the domain; the process always exits, even
        /// when the thrown object is not an Exception and nothing is shown.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
            {
                _errMessage.Message("予期しない例外が発生しました。\r\n詳しくは｢err.log｣を参照してください。\r\n", (Exception)e.ExceptionObject);
            }
            System.Environment.Exit(0);
        }

        /// <summary>
        /// App can raise this from a non-UI thread, so the balloon tip is shown through BeginInvoke
        /// on the form's thread.
        /// </summary>
        private void App_Message(object sender, RadikaEventArgs e)
        {
            MethodInvoker mi = delegate ()
            {
                ShowBalloonTip(e.Message);
            };
            // BeginInvoke throws when the form has no window handle, for example while it is being
            // torn down; that exception is dropped so the notification never fails the code that
            // raised it.
            try
            {
                BeginInvoke(mi);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same pattern as App_Message, with the error object passed along to the balloon tip.
        /// </summary>
        private void App_Error(object sender, RadikaErrorEventArgs e)
        {
            MethodInvoker mi = delegate ()
            {
                ShowBalloonTip(e.Message, e.Err);
            };
            try
            {
                BeginInvoke(mi);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Invoke, not BeginInvoke, is used because the delegate must set e.Cancel before the code
        /// that raised the event reads it.
        /// </summary>
        private void App_CompleteActionExecuting(object sender, CompleteActionExecutingEventArgs e)
        {
            Invoke(new MethodInvoker(delegate
             {
                 // First check: a reboot, shutdown or close is cancelled at once when the main
                 // window is disabled, which is the case while a modal dialog owned by it is open.
                 switch (e.Action)
                 {
                     // With no action to perform, the delegate exits before any countdown is
                     // shown.
                     case CompleteAction.Non: return;
                     case CompleteAction.Reboot:
                     case CompleteAction.Shutdown:
                     case CompleteAction.Close:
                         if (!IsWindowEnabled(this.Handle))
                         {
                             e.Cancel = true;
                             this.ShowBalloonTip("録音を完了しましたが、ダイアログを表示して作業中である事が予想されるので終了をキャンセルします。");
                             return;
                         }
                         break;
                 }

                 // A wait of zero or less skips the confirmation and goes straight to the final
                 // check.
                 int waitSeconds = Settings.CompleteActionWaitSeconds;
                 if (waitSeconds > 0)
                 {
                     string message = "録音が完了しました。\r\n";
                     // The question added to the message depends on the action; the default and
                     // Non cases leave only the first line.
                     switch (e.Action)
                     {
                         default:
                         case CompleteAction.Non: break;
                         case CompleteAction.Standby: message += "このままスタンバイしますか？"; break;
                         case CompleteAction.Hibernation:
                             message += "このまま休止状態に移行しますか？"; break;
                         case CompleteAction.Reboot:
                             message += "このままWindowsを再起動しますか？"; break;
                         case CompleteAction.Shutdown:
                             message += "このままWindowsをシャットダウンしますか？"; break;
                         case CompleteAction.Close:
                             message += "このままソフトを終了しますか？"; break;
                     }

                     // The countdown box closes itself after waitSeconds * 1000 ms with OK as the
                     // default; for example, 30 seconds gives 30000 ms. Only an explicit Cancel
                     // stops the action.
                     if (DialogResult.Cancel == TimerMessageBox.Show(this, waitSeconds * 1000, DialogResult.OK, message, ApplicationMessage.ApplicationVersionTitle, MessageBoxIcon.Information))
                     {
                         e.Cancel = true;
                         return;
                     }
                 }

                 // The disabled-window check is repeated because a dialog may have been opened
                 // during the countdown.
                 switch (e.Action)
                 {
                     case CompleteAction.Non: break;
                     case CompleteAction.Reboot:
                     case CompleteAction.Shutdown:
                     case CompleteAction.Close:
                         if (!IsWindowEnabled(this.Handle))
                         {
                             e.Cancel = true;
                             this.ShowBalloonTip("録音を完了しましたが、ダイアログを表示して作業中である事が予想されるので終了をキャンセルします。");
                         }
                         break;
                 }

             }));
        }

        /// <summary>
        /// Runs on the UI thread; App.ResumeCause picks which setting decides the complete action
        /// after waking from suspend.
        /// </summary>
        private void App_ResumeCauseUpdated(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(delegate
            {
                string message;
                if (App.ResumeCause)
                {
                    // true means the wake-up was caused by this application itself.
                    message = SetCompleteAction(Settings.SelfResumeSuspendAutoSet);
                    // An empty message means SetCompleteAction changed nothing, so no balloon is
                    // shown.
                    if (string.IsNullOrEmpty(message)) return;
                    ShowBalloonTip("Radikaによってサスペンドから復帰しました。\r\n" + message);
                }
                else
                {
                    // A wake-up from any other cause uses its own setting.
                    message = SetCompleteAction(Settings.AnotherResumeSuspendAutoSet);
                    if (string.IsNullOrEmpty(message)) return;
                    ShowBalloonTip("Radika以外の要因によってサスペンドから復帰しました。\r\n" + message);
                }
            }));
        }

        #endregion

        #region - Main form event -
        /// <summary>
        /// フォームが表示されたときのイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void RadikaForm_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Minimizing hides the form, so it is left reachable only through the tray icon.
        /// </summary>
        private void RadikaForm_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.Visible = false;
            }
        }

        /// <summary>
        /// システムスレッドスタイルのイベントハンドラを管理するタイマーイベントです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void timer_Main_Tick(object sender, EventArgs e)
        {
            // The system is asked to stay awake on each tick when App says suspend is not allowed,
            // when preview protection is on and playback is running, or when CheckNearSchedule
            // returns false for the window of SuspendMarginSecond + MarginSecond seconds; for
            // example, 60 + 30 gives a 90-second window.
            if (App.IsSuspendable == false ||
                (Settings.PreviewAutoSuspendProtect && App.IsPlaying) ||
                !App.CheckNearSchedule(new TimeSpan(0, 0,
                    (int)(App.SuspendMarginSecond + App.MarginSecond))))
            {
                // ES_SYSTEM_REQUIRED without ES_CONTINUOUS only resets the system idle timer once,
                // so it has to be called again on every tick.
                SetThreadExecutionState(EXECUTION_STATE.ES_SYSTEM_REQUIRED);
            }
            // The periodic UI refreshes follow, in this order, on every main tick.
            UpdateIcon();
            UpdateList();
            UpdateFeed();
            UpdateBinding();             // リンクの更新
            UpdatePlayer();              // プレイヤーステータス更新
        }

        /// <summary>
        /// システム追従スタイルのイベントハンドラを管理するタイマーイベントです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void timer_Sub_Tick(object sender, EventArgs e)
        {
            // Update checks run on their own, separate timer.
            UpdateCheck();           // アップデートチェック
        }

        /// <summary>
        /// Levelインジケータの更新を行うイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void timer_Level_Tick(object sender, EventArgs e)
        {
            // Invalidating the label causes its Paint handler below to redraw the level bars.
            toolStripStatusLabel_Level.Invalidate();
        }

        /// <summary>
        /// Levelインジケータの描写イベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripStatusLabel_Level_Paint(object sender, PaintEventArgs e)
        {
            // One horizontal bar is drawn for each entry in App.PlayCurrentLvel; nothing is drawn
            // when it is null.
            Graphics g = e.Graphics;
            RectangleF rs = toolStripStatusLabel_Level.ContentRectangle;
            // One pixel is removed from width and height so lines drawn at the far edge stay
            // inside the label.
            rs.Width -= 1;
            rs.Height -= 1;

            var multi = App.PlayCurrentLvel;
            if (multi != null)
            {
                for (int i = 0; i < multi.Length; i++)
                {
                    RectangleF r = rs;
                    // The height is shared equally among the entries. For example, a 21-pixel
                    // content height becomes 20, two entries get 10 each, and entry 1 starts at Y
                    // = 11 with a bar height of 8 after the 1-pixel gaps above and below.
                    r.Height = rs.Height / multi.Length;
                    r.Y = r.Height * i;
                    r.Y = r.Y + 1;
                    r.Height -= 2;
                    // Level, LevelRate and MaxLevel are used as fractions of the width; a Level of
                    // 0.5 on a 100-pixel width fills 50 pixels.
                    r.Width = (float)(rs.Width * multi[i].Level);
                    g.FillRectangle(Brushes.GreenYellow, r);
                    // A white tick is drawn at LevelRate and a red tick at MaxLevel over each
                    // green bar.
                    var x = (float)(rs.Width * multi[i].LevelRate);
                    g.DrawLine(Pens.White, x, r.Top, x, r.Bottom);
                    x = (float)(rs.Width * multi[i].MaxLevel);
                    g.DrawLine(Pens.Red, x, r.Top, x, r.Bottom);
                }
            }
        }
        #endregion

        /// <summary>
        /// WMMessageのフック処理を行います
        /// </summary>
        /// <param name="m">Windowsメッセージ</param>
        protected override void WndProc(ref Message m)
        {
            // Handles the close, end-session and power messages before the default processing
            // runs.
            switch ((WMMessage)m.Msg)
            {
                case WMMessage.WM_CLOSE:
                    // The close button minimizes the window instead of closing it when the setting
                    // is on, unless the close came from the menu and _menuCloseFlag is set;
                    // returning here means the default handler never sees the message.
                    if (_menuCloseFlag == false && Settings.CloseButtonMinimum == true)
                    {
                        WindowState = FormWindowState.Minimized;
                        return;
                    }
                    break;

                // シャットダウン直前
                case WMMessage.WM_QUERYENDSESSION:
                    // Returning zero from WM_QUERYENDSESSION tells Windows this application
                    // refuses to end the session.
                    if (App.IsClosable == false)
                    {
                        m.Result = System.IntPtr.Zero;
                        string message = "現在シャットダウン出来ません。\r\n";
                        // While recording, the generic refusal is replaced with a message asking
                        // the user to stop recording first.
                        if (App.IsRecording == true) message = "録音中です。現在シャットダウン出来ません。\r\nシャットダウンする場合、録音を終了してください。\r\n";
                        // The shutdown setting may also change the scheduled complete action, and
                        // the text of that change is appended to the balloon message.
                        message += SetCompleteAction(Settings.ShutdownAutoSet);
                        this.ShowBalloonTip(message);
                        return;
                    }
                    break;

                // WParam 0 is PBT_APMQUERYSUSPEND, 4 is PBT_APMSUSPEND and 7 is
                // PBT_APMRESUMESUSPEND.
                case WMMessage.WM_POWERBROADCAST:
                    {
                        // サスペンド直前
                        if ((int)m.WParam == 0)
                        {
                            string message = "";
                            if (App.IsSuspendable == false)
                            {
                                // BROADCAST_QUERY_DENY refuses the suspend request; the message is
                                // filled only when the refusal is due to recording.
                                m.Result = new IntPtr(BROADCAST_QUERY_DENY);
                                if (App.IsRecording == true) message = "録音中です。現在サスペンド出来ません。\r\nサスペンドする場合、録音を終了してください。\r\n";
                            }
                            // The suspend setting is applied on every query, whether or not the
                            // suspend is refused.
                            message += SetCompleteAction(Settings.SuspendAutoSet);
                            if (!string.IsNullOrEmpty(message)) this.ShowBalloonTip(message);
                        }
                        else if ((int)m.WParam == 4)
                        {
                            string message = SetCompleteAction(Settings.SuspendAutoSet);
                            if (!string.IsNullOrEmpty(message)) this.ShowBalloonTip(message);

                            // Whether playback was running is saved before the connection closes,
                            // so that PreviewResumeMode.Resume can restore it after waking.
                            Settings.IsPlay = App.IsPlaying;
                            try
                            {
                                ConnectionClose();
                            }
                            catch (CheckedException ex)
                            {
                                ShowBalloonTip(ex);
                            }
                        }
                        // サスペンド復帰時
                        else if (m.WParam.ToInt32() == 7)
                        {
                            // Resume reapplies the saved playing state, Preview always starts
                            // playback, and other modes do nothing.
                            switch (Settings.SuspendResumeMode)
                            {
                                case PreviewResumeMode.Resume: Preview(Settings.IsPlay); break;
                                case PreviewResumeMode.Preview: Preview(true); break;
                            }
                        }
                    };
                    // Every power-broadcast message returns here, so none of them reaches
                    // base.WndProc.
                    return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Returns an empty string when action is Non or already equal to the current complete
        /// action; otherwise it returns a description of the change.
        /// </summary>
        private string SetCompleteAction(CompleteActionSetMode action)
        {
            string result = "";
            // The two enums are compared by their numeric values, so this relies on each
            // CompleteActionSetMode member having the same number as its CompleteAction
            // counterpart; for example, Standby set while already on Standby returns "" and the
            // caller shows nothing.
            if (action != CompleteActionSetMode.Non && (int)App.ScheduleCompleteAction != (int)(action))
            {
                switch (action)
                {
                    case CompleteActionSetMode.Reset: result = "スケジュール後動作を｢何もしない｣に設定しました。"; break;
                    case CompleteActionSetMode.Standby: result = "スケジュール後動作を｢スタンバイ移行｣に設定しました。"; break;
                    case CompleteActionSetMode.Hibernation: result = "スケジュール後動作を｢休止状態移行｣に設定しました。"; break;
                    case CompleteActionSetMode.Reboot: result = "スケジュール後動作を｢再起動移行｣に設定しました。"; break;
                    case CompleteActionSetMode.Shutdown: result = "スケジュール後動作を｢シャットダウン移行｣に設定しました。"; break;
                    case CompleteActionSetMode.Close: result = "スケジュール後動作を｢ソフト終了移行｣に設定しました。"; break;
                }
                // The same numeric match is used for the cast that stores the new action.
                App.ScheduleCompleteAction = (CompleteAction)action;
            }

            return result;
        }

        /// <summary>
        /// KeyBindManager.KeyPressedイベントメソッドです。機能判別後、各ボタンの代行メソッドへ処理をディスパッチします
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        void _keyBindManager_KeyPressed(object sender, KeyBindManager.KeyBindEventArgs e)
        {
            // Key bindings are ignored while the main window is disabled, for example while a
            // modal dialog is open.
            try
            {
                if (IsWindowEnabled(this.Handle))
                {
                    // The action key is matched by its string name; a key that is not a string
                    // becomes null and matches no case, as does any unknown name.
                    string action = e.KeyBind.BindActionKey as string;
                    switch (action)
                    {
                        // Volume steps by 5 in either direction, the same step the tray menu uses.
                        case "VolumeUp": AddVolume(5); break;
                        case "VolumeDown": AddVolume(-5); break;
                        case "MuteOn": Mute(true); break;
                        case "MuteOff": Mute(false); break;
                        case "Mute": ToggleMute(); break;
                        case "Preview": TogglePlay(); break;
                        case "PreviewOn": Preview(true); break;
                        case "PreviewOff": Preview(false); break;
                        case "NextChannel": SelectStationMove(true); break;
                        case "PrevChannel": SelectStationMove(false); break;
                        case "RecordingStart": SelectedStationRecording(); break;
                        case "AllRecordingStop": RecordingAllStop(false); break;
                        case "Show": ShowMainWindow(); break;
                        case "SwitchShow": SwitchMainWindow(); break;
                        case "Minimized": MinimizedMainwindow(); break;
                        case "ShowProgram": ShowRadioWindow(); break;
                        case "SwitchProgram": SwitchRadioWindow(); break;
                        case "Close": MenuClose(); break;
                    }
                }
            }
            catch (Exception err)
            {
                // The exception is rethrown inside a BeginInvoke delegate so it is raised later
                // from the UI message loop, where WinForms sends it to its thread-exception
                // handling instead of back into the key-bind manager.
                this.BeginInvoke(new MethodInvoker(delegate()
                {
                    throw err;
                }));
            }
        }

        /// <summary>
        /// タスクトレイアイコンをダブルクリックしたときのイベントメソッド
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void notifyIcon_Main_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// 通知バルーンがクリックされのイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void notifyIcon_Main_BalloonTipClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Station entries at the top of the tray menu are rebuilt on each opening, so the list
        /// always matches App.Stations and the current selection.
        /// </summary>
        private void contextMenuStrip_NotifyIcon_Opening(object sender, CancelEventArgs e)
        {
            // Leading ToolStripMenuItems, which are the station entries added last time, are
            // removed until the first item of another type, such as a separator, is reached.
            while (contextMenuStrip_NotifyIcon.Items[0] as ToolStripMenuItem != null)
            {
                contextMenuStrip_NotifyIcon.Items.RemoveAt(0);
            }

            toolStripMenuItem_NotifyIcon_Play.Checked = this.App.IsPlaying;
            toolStripMenuItem_NotifyIcon_Mute.Checked = this.App.PlayMute;

            RadikaStation select = this.App.SelectedStation;

            // The stations are walked in reverse and each is inserted at index 0, which keeps
            // their original order; for example, A, B, C are inserted as C, then B, then A, and
            // end up in the order A, B, C.
            foreach (RadikaStation item in App.Stations.Reverse<RadikaStation>())
            {
                ToolStripMenuItem tsmi = new ToolStripMenuItem();
                tsmi.Text = item.Name;
                tsmi.Tag = item;
                tsmi.Checked = (select == item);
                // Each entry holds its station in Tag for contextMenuStrip_NotifyIcon_Play_Click
                // to read.
                tsmi.Click += contextMenuStrip_NotifyIcon_Play_Click;
                contextMenuStrip_NotifyIcon.Items.Insert(0, tsmi);
            }

            toolStripMenuItem_WebProgramView.Visible = App.EnabledWebInterface;
            // Recording from the tray needs a selected station.
            toolStripMenuItem_NotifyIcon_Rec.Enabled = !(App.SelectedStation == null);
        }
        private void contextMenuStrip_NotifyIcon_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
        }


        /// <summary>
        /// ノティファイアイコンのコンテキストメニューでチャンネル選択イベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void contextMenuStrip_NotifyIcon_Play_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
            if (tsmi != null)
            {
                // Tag always holds the RadikaStation set when the menu was built.
                RadikaStation station = (RadikaStation)tsmi.Tag;
                TogglePlay(station);
            }
        }

        /// <summary>
        /// ノティファイアイコンのコンテキストメニューで番組表示イベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripMenuItem_ProgramWindow_Click(object sender, EventArgs e)
        {
            ShowRadioWindow();
        }

        /// <summary>
        /// ノティファイアイコンのコンテキストメニューでボリュームアップイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripMenuItem_NotifyIcon_VolumeUp_Click(object sender, EventArgs e)
        {
            AddVolume(5);
        }

        /// <summary>
        /// ノティファイアイコンのコンテキストメニューでボリュームダウンイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripMenuItem_NotifyIcon_VolumeDown_Click(object sender, EventArgs e)
        {
            AddVolume(-5);
        }

        /// <summary>
        /// ノティファイアイコンのコンテキストメニューで終了イベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripMenuItem_NotifyIcon_Quit_Click(object sender, EventArgs e)
        {
            MenuClose();
        }

        /// <summary>
        /// ノティファイアイコンのコンテキストメニューでオプションイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripMenuItem_NotifyIcon_Option_Click(object sender, EventArgs e)
        {
            ShowOptionDialog();
        }

        /// <summary>
        /// ノティファイアアイコンのコンテキストメニューで再生イベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripMenuItem_NotifyIcon_Play_Click(object sender, EventArgs e)
        {
            TogglePlay();
        }

        /// <summary>
        /// ノティファイアアイコンのコンテキストメニューでミュートイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripMenuItem_NotifyIcon_Mute_Click(object sender, EventArgs e)
        {
            ToggleMute();
        }

        /// <summary>
        /// ノティファイアアイコンのコンテキストメニューでメインウィンドウ表示イベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripMenuItem_MainWindow_Click(object sender, EventArgs e)
        {
            // The form is shown first, and taken out of the minimized state, because minimizing
            // hid it in RadikaForm_Resize.
            if (!this.Visible)
            {
                this.Visible = true;
                if (this.WindowState == FormWindowState.Minimized)
                    this.WindowState = FormWindowState.Normal;
            }
            Activate();
        }

        private void toolStripMenuItem_WebProgramView_Click(object sender, EventArgs e)
        {
            try
            {
                // The shell opens the URL App returns; any failure to launch is ignored.
                System.Diagnostics.Process.Start(App.WebInterfaceURL);
            }
            catch { }
        }

        /// <summary>
        /// ノティファイアアイコンのコンテキストメニューで録音イベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripMenuItem_NotifyIcon_Rec_Click(object sender, EventArgs e)
        {
            SelectedStationRecording();
        }

        /// <summary>
        /// ノティファイアアイコンのコンテキストメニューで録音ファイル保存ディレクトリの表示イベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripMenuItem_Notify_OpenSaveDirectory_Click(object sender, EventArgs e)
        {
            try
            {
                // The save directory is opened through the shell; any failure to open it is
                // ignored.
                System.Diagnostics.Process.Start(App.SaveDirectory);
            }
            catch { }
        }

        /// <summary>
        /// 再生ボタンを押したときのイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripButton_PlayStart_Click(object sender, EventArgs e)
        {
            TogglePlay();
        }

        /// <summary>
        /// ミュートスイッチを押したときのイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripButtonEx_Volume_Click(object sender, EventArgs e)
        {
            ToggleMute();
        }

        /// <summary>
        /// ヘルプを押したときのイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripButton_Help_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }

        /// <summary>
        /// radiko open を押したときのイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripButton_radikoOpen_Click(object sender, EventArgs e)
        {
            try
            {
                // A fixed site is opened in the default browser; any failure to launch is ignored.
                System.Diagnostics.Process.Start("http://radiko.jp/");
            }
            catch { }
        }

        /// <summary>
        /// スケジュール追加ボタンがドロップダウンが開いたときのイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripDropDownButton_AddSchedule_DropDownOpening(object sender, EventArgs e)
        {
            // The plugin entries are rebuilt on each opening so the menu matches the plugins
            // currently loaded into the scheduler.
            CreateSchedulePluginMenu(toolStripDropDownButton_AddSchedule.DropDownItems);
        }

        private void toolStripMenuItem_AddSchedule_Click(object sender, EventArgs e)
        {
            CreateSchedule();
        }


        /// <summary>
        /// 全録音を停止するボタンを押したときのイベントメソッドです
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントオブジェクト</param>
        private void toolStripButton_RecordingAllStop_Click(object sender, EventArgs e)
        {
            // The toolbar passes true to RecordingAllStop, while the key binding passes false.
            RecordingAllStop(true);
        }

        private void CreateSchedulePluginMenu(ToolStripItemCollection collection)
        {
            // The first two items are fixed entries and are kept; everything after them is a
            // plugin entry from the last opening.
            while (collection.Count > 2)
            {
                collection.RemoveAt(collection.Count - 1);
            }

            foreach (ISchedulePlugin item in App.Scheduler.Plugins.OfType<ISchedulePlugin>())
            {
                ToolStripMenuItem tsmi = new ToolStripMenuItem();
                tsmi.Text = item.Name;
                tsmi.ToolTipText = item.Description;
                tsmi.Click += toolStripMenuItem_Schedule_New_DropDown_Click;
                // Tag holds the plugin so the click handler can create a schedule of that kind.
                tsmi.Tag = item;
                collection.Add(tsmi);
            }
        }

        private void toolStripMenuItem_Schedule_New_DropDown_Click(object sender, EventArgs e)
        {
            // A direct cast is used because this handler is attached only to menu items; a Tag
            // that is not a plugin is ignored.
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            ISchedulePlugin schedule = tsmi.Tag as ISchedulePlugin;
            if (schedule != null)
            {
                CreatePluginSchedule(schedule);
            }
        }

        private void toolStripStatusLabel_Feed_Click(object sender, EventArgs e)
        {
            // The feed label's Tag holds the URL of the feed currently shown; nothing happens when
            // it is empty.
            string url = this.toolStripStatusLabel_Feed.Tag as string;
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    System.Diagnostics.Process.Start(url);
                }
                catch { }
            }
        }

        private void toolStripStatusLabel_Feed_MouseUp(object sender, MouseEventArgs e)
        {
            // The feed menu opens only on a right click and only when _feedList has entries.
            if ((e.Button & MouseButtons.Right) == MouseButtons.Right && _feedList.Length > 0)
            {
                // Trailing items with a non-null Tag are the feed entries added last time; fixed
                // items have no Tag, which is what stops the removal loop.
                while (contextMenuStrip_Feed.Items[contextMenuStrip_Feed.Items.Count - 1].Tag != null)
                {
                    contextMenuStrip_Feed.Items.RemoveAt(contextMenuStrip_Feed.Items.Count - 1);
                }

                foreach (RadikoFeedItem item in _feedList)
                {
                    ToolStripMenuItem tsmi = new ToolStripMenuItem();
                    SetFeedText(tsmi, item);
                    tsmi.Tag = item;
                    tsmi.Click += toolStripStatusLabel_Feed_Item_Click;
                    contextMenuStrip_Feed.Items.Add(tsmi);
                }

                // The menu is shown at the cursor's screen position.
                contextMenuStrip_Feed.Show(Cursor.Position);
            }
        }

        private void toolStripStatusLabel_Feed_Item_Click(object sender, EventArgs e)
        {
            // Each feed entry carries its RadikoFeedItem in Tag; an entry with no URL does
            // nothing.
            RadikoFeedItem feed = ((ToolStripMenuItem)sender).Tag as RadikoFeedItem;
            if (feed != null && !string.IsNullOrEmpty(feed.URL))
            {
                try
                {
                    System.Diagnostics.Process.Start(feed.URL);
                }
                catch { }
            }
        }


        private void toolStripMenuItem_Feed_Copy_Click(object sender, EventArgs e)
        {
            // Clipboard.SetText throws on a null or empty string, so empty label text is not
            // copied.
            var text = this.toolStripStatusLabel_Feed.Text;
            if (!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }

        private void toolStripMenuItem_Feed_URLCopy_Click(object sender, EventArgs e)
        {
            // Copies the URL stored in the label's Tag, with the same empty check
            // Clipboard.SetText needs.
            var url = this.toolStripStatusLabel_Feed.Tag as string;
            if (!string.IsNullOrEmpty(url))
                Clipboard.SetText(url);
        }
    }
}
