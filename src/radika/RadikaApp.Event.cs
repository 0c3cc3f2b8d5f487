/*
 * Handles the application's events: it raises Error and Message to listeners, runs the user's
 * post-recording command, reacts to state changes from both schedulers, and performs the action
 * chosen to follow a finished schedule (standby, hibernation, reboot, shutdown or closing the
 * forms). Scheduler_Schedule keeps per-instance state in a ScheduleInstanceParam stored on the
 * instance Tag. The program fetched on resume, the tasks started on Reserve and the stop on
 * Completed therefore all work on the same object. Completion paths call OnScheduleComplete, which
 * queues DoCompleteAction on WorkerThreadQueue, and that work checks CheckCompleteActionCancel
 * again before acting. Resume-cause notifications from the two schedulers meet on
 * _resumeCauseWait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DorteRa.Sound;
using DorteRa.Core;
using System.Threading;
using DorteRa.Core.Radio;
using DorteRa.Scheduler;
using System.Diagnostics;

namespace radika
{
    partial class RadikaApp
    {
        /// <summary>
        /// Raises Error only when at least one handler is attached; with none, the exception is
        /// dropped without any other report.
        /// </summary>
        public void OnError(Exception err)
        {
            if (this.Error != null)
            {
                this.Error(this, new RadikaErrorEventArgs(err));
            }
        }

        public void OnError(string mess, Exception err)
        {
            if (this.Error != null)
            {
                this.Error(this, new RadikaErrorEventArgs(mess, err));
            }
        }

        /// <summary>
        /// Carries the user-facing status texts that the schedule handlers build, such as the start
        /// and completion notices.
        /// </summary>
        public void OnMessage(string mess)
        {
            if (this.Message != null)
            {
                this.Message(this, new RadikaEventArgs(mess));
            }
        }

        /// <summary>
        /// Runs the configured completion command after a recording. Both station and fileName are
        /// required even when no command is set. When there is a command, the argument template is
        /// expanded through RadikaCommandLineReplaceMacro and the process is started on
        /// WorkerThreadQueue. The caller returns at once, while the worker thread waits for the
        /// process to exit.
        /// </summary>
        public void OnRecordingComplete(RadikaStation station, string fileName, string scTitle, AudioTag tag, RadioProgram program, int retry)
        {
            if (station == null) throw new ArgumentNullException("station");
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException("fileName");
            string command = this.CompleteCommandFile;
            string commandArgs = this.CompleteCommandArgs;
            if (!string.IsNullOrEmpty(command))
            {
                RadikaCommandLineReplaceMacro macro
                    = new RadikaCommandLineReplaceMacro(
                        station.Name,
                        scTitle,
                        tag,
                        program,
                        fileName,
                        retry,
                        station.ImageFilePath);

                string args = "";
                // An empty argument template gives an empty argument string without going through
                // DoReplace.
                if (!string.IsNullOrEmpty(commandArgs))
                {
                    args = macro.DoReplace(commandArgs);
                }
                // Any failure while starting or waiting for the process, such as a missing
                // executable, is only written to the console; the recording itself is unaffected.
                this.WorkerThreadQueue.AddWork(new ParameterizedThreadStart((o) =>
                {
                    try
                    {
                        Process p = Process.Start(command, args);
                        p.WaitForExit();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }), null, "DoCompleteCommand", 0);
            }
        }

        /// <summary>
        /// Decides which action follows a finished schedule. The schedule's own CompleteAction wins
        /// unless it is Non; otherwise the app-wide ScheduleCompleteAction is used. A null option
        /// always takes the app-wide one.
        /// </summary>
        private void OnScheduleComplete(RadikaScheduleOption scOption)
        {
            {
                var action = this.ScheduleCompleteAction;
                if (scOption != null && scOption.CompleteAction != CompleteAction.Non)
                {
                    action = scOption.CompleteAction;
                }

                // Holding the queue's SyncObject keeps the cancel, the check and the add together,
                // so a newer completion replaces an older pending DoCompleteAction. A new item is
                // added only when ContainsWork reports that none is left under that name.
                lock (this.WorkerThreadQueue.SyncObject)
                {
                    this.WorkerThreadQueue.CancelWork("DoCompleteAction");
                    if (!this.WorkerThreadQueue.ContainsWork("DoCompleteAction"))
                    {
                        this.WorkerThreadQueue.AddWork(new ParameterizedThreadStart((o) =>
                        {
                            // The chosen action is captured now; DoCompleteAction checks the
                            // conditions again when the work actually runs.
                            this.DoCompleteAction(action);
                        }), null, "DoCompleteAction", 10);
                    }
                }
            }
        }

        private void WorkerThreadQueue_WorkComplete(object sender, WorkerThreadQueue.WorkCompleteEventArgs e)
        {
        }

        /// <summary>
        /// Returns false when either scheduler has an instance due within span from now, and true
        /// otherwise.
        /// </summary>
        public bool CheckNearSchedule(TimeSpan span)
        {
            if (!this.CheckNearSchedule(this.Scheduler, span)) return false;
            if (!this.CheckNearSchedule(this._programUpdateScheduler, span)) return false;
            return true;
        }

        /// <summary>
        /// Looks for any instance whose ScheduleTime is strictly in the future and no more than
        /// span away. Example: at 10:00:00 with a one-minute span, an instance at 10:00:40 returns
        /// false, while instances at 09:59:00 or 10:02:00 are ignored. Locks are taken on the
        /// scheduler first and then on each item, the same order SaveSchedule uses. A negative span
        /// is rejected.
        /// </summary>
        private bool CheckNearSchedule(Scheduler scheduler, TimeSpan span)
        {
            if (scheduler == null) throw new ArgumentNullException("scheduler");
            if (span.TotalMilliseconds < 0) throw new ArgumentOutOfRangeException("span");

            // Now is read once, so every instance is compared against the same moment.
            var c = DateTime.Now;
            lock (scheduler.SyncRoot)
            {
                foreach (var r in scheduler.Items)
                {
                    lock (r.SyncObject)
                    {
                        foreach (var instance in r.InstanceList)
                        {
                            var b = instance.ScheduleTime;
                            if (b > c && b - c <= span)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the completion action may go ahead. That requires no schedule in
        /// either scheduler starting within CompleteActionCancelMinute minutes, no listed blocking
        /// process running, and a suspendable or closable state for the action type. Actions not
        /// named in the switch, such as Non, pass once the first two checks do.
        /// </summary>
        private bool CheckCompleteActionCancel(CompleteAction action)
        {
            if (!this.CheckNearSchedule(this.Scheduler, new TimeSpan(0, this.CompleteActionCancelMinute, 0))) return false;
            if (!this.CheckNearSchedule(this._programUpdateScheduler, new TimeSpan(0, this.CompleteActionCancelMinute, 0))) return false;

            var cancelProcess = this.CompleteActionCancelProcess;
            // Joins the configured names with the lower-cased names of running processes. Entries
            // must therefore be lower-case and without the .exe extension to match, since
            // ProcessName omits it: "myapp" blocks while myapp.exe runs. An empty list never
            // blocks.
            if (cancelProcess.Join(
                Process.GetProcesses(),
                x => x,
                y => y.ProcessName.ToLower(),
                (x, y) => x).Any())
            {
                return false;
            }
            switch (action)
            {
                case CompleteAction.Standby:
                case CompleteAction.Hibernation:
                    if (!this.IsSuspendable) return false;
                    break;
                case CompleteAction.Reboot:
                case CompleteAction.Shutdown:
                case CompleteAction.Close:
                    if (!this.IsClosable) return false;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Enables the shutdown privilege on this process's token, which ExitWindowsEx needs for
        /// power-off and reboot. On non-NT platforms it returns true at once. It returns false when
        /// the token cannot be opened, and otherwise whatever AdjustTokenPrivileges reports.
        /// </summary>
        private static bool AdjustToken()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return true;
            IntPtr IntPtrToken = IntPtr.Zero;
            try
            {
                // Requests the token rights to adjust privileges and to query them
                // (TOKEN_ADJUST_PRIVILEGES 0x20 and TOKEN_QUERY 0x08).
                if (NativeMethod.OpenProcessToken(NativeMethod.GetCurrentProcess(), 0x00000020 | 0x00000008, out IntPtrToken))
                {

                    NativeMethod.TOKEN_PRIVILEGES tokenpriv
                        = new NativeMethod.TOKEN_PRIVILEGES();

                    // Sets up a single privilege entry marked enabled (SE_PRIVILEGE_ENABLED); its
                    // LUID is filled in by the lookup below.
                    tokenpriv.Attributes = 0x00000002;
                    tokenpriv.PrivilegeCount = 1;
                    NativeMethod.LookupPrivilegeValue(null, "SeShutdownPrivilege", out tokenpriv.Luid);


                    return NativeMethod.AdjustTokenPrivileges(IntPtrToken, false, ref tokenpriv, 0, IntPtr.Zero, IntPtr.Zero);
                }
            }
            finally
            {
                // The finally block runs both on the return inside the try and on the
                // fall-through, so CloseHandle is reached on each path.
                NativeMethod.CloseHandle(IntPtrToken);
            }
            return false;
        }

        /// <summary>
        /// Reboots or powers off Windows and returns what ExitWindowsEx reports. No force flag is
        /// passed, so running applications are asked to close in the normal way.
        /// </summary>
        private static bool ShutdownWindows(bool reboot)
        {
            AdjustToken();
            return NativeMethod.ExitWindowsEx(
                                    reboot ? NativeMethod.ExitWindows.EWX_REBOOT : NativeMethod.ExitWindows.EWX_POWEROFF,
                                    0);
        }

        /// <summary>
        /// Runs the completion action on the worker thread. The cancel check is made before
        /// ScheduleCompleteActionExecuting is raised and again after it. Handlers can run for a
        /// while, and a recording, a schedule or a blocking process may start in the meantime. A
        /// handler can also stop the action by setting Cancel.
        /// </summary>
        private void DoCompleteAction(CompleteAction action)
        {
            if (!this.CheckCompleteActionCancel(action)) return;
            if (this.ScheduleCompleteActionExecuting != null)
            {
                var e = new CompleteActionExecutingEventArgs(action);
                this.ScheduleCompleteActionExecuting(this, e);
                if (e.Cancel) return;
            }
            if (!this.CheckCompleteActionCancel(action)) return;
            switch (action)
            {
                case CompleteAction.Standby:
                    // With force false, applications are notified before the suspend. The final
                    // false leaves wake events enabled, so timers can still wake the machine.
                    Application.SetSuspendState(PowerState.Suspend, false, false);
                    break;
                case CompleteAction.Hibernation:
                    Application.SetSuspendState(PowerState.Hibernate, false, false);
                    break;
                case CompleteAction.Reboot:
                    RadikaApp.ShutdownWindows(true);
                    break;
                case CompleteAction.Shutdown:
                    RadikaApp.ShutdownWindows(false);
                    break;
                case CompleteAction.Close:
                    // OpenForms is copied to an array first, because closing a form removes it
                    // from that collection while it is being walked.
                    Form[] forms
                        = Application.OpenForms.Cast<Form>().ToArray();
                    foreach (Form form in forms)
                    {
                        // This runs on the worker thread: the close goes to the form's own thread.
                        if (!form.IsDisposed) form.Invoke(new MethodInvoker(form.Close));
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Drives scheduled recording and listening through an instance's life. The station name
        /// comes from the option's Station. When the instance carries a radio program parameter,
        /// the prefix of its program ID replaces that name ("StA,123" gives StA). With no option,
        /// both recording and playing default to on.
        /// </summary>
        private void Scheduler_Schedule(object sender, SchedulerEventArgs e)
        {
            RadikaScheduleOption o
                = e.RegisterSchedule.Tag as RadikaScheduleOption;
            ScheduleInstanceParam sp
                = e.Instance.Tag as ScheduleInstanceParam;
            BaseRadioProgramSchedule.InstanceParam rp
                = e.Instance.Param as BaseRadioProgramSchedule.InstanceParam;
            if (sp == null)
            {
                // Created once per instance and kept on its Tag, so later state changes for the
                // same instance find the program and tasks set here.
                e.Instance.Tag = sp = new ScheduleInstanceParam();
            }

            string stname = null;
            stname = o == null ? stname : o.Station;
            string programID;
            stname = rp == null ? stname
                : this._myIRadioProgramGeter.GetProgramID_To_StationName(rp.ProgramID, out programID);

            bool record = o == null ? true : o.IsRecording;
            bool play = o == null ? true : o.IsPlaying;

            switch (e.NextState)
            {
                default:
                    break;
                // On resume from suspend, the program for the scheduled time is fetched in the
                // background through the station's geter. A RadioProgramGeterException leaves
                // sp.Program null, and Reserve then falls back to the station's current program.
                case ScheduleState.ResumedSuspend:
                    if (record
                        && !string.IsNullOrEmpty(stname) && this.Stations.Contains(stname))
                    {
                        IRadioProgramGeter geter;
                        string option;
                        // Only the geter and option are read under the lock; the slower fetch runs
                        // outside it.
                        lock (this.Stations)
                        {
                            var s = this.Stations[stname];
                            geter = s.Station.Geter;
                            option = s.Station.Option;
                        }
                        if (geter != null)
                        {
                            // BeginInvoke runs the fetch on a thread-pool thread, and the handler
                            // does not wait for it, so Reserve may still find Program unset.
                            new MethodInvoker(() =>
                            {
                                try
                                {
                                    sp.Program
                                        = geter.GetProgram(option, e.Instance.ScheduleTime);
                                }
                                catch (RadioProgramGeterException)
                                {
                                }
                            }).BeginInvoke(null, null);
                        }
                    }
                    break;
                case ScheduleState.Reserve:
                    if (record)
                    {
                        try
                        {
                            // The track number is taken from the option once per instance, and the
                            // option's counter is advanced. An option Track of 5 gives this
                            // instance 5 and leaves the option at 6. A later Reserve for the same
                            // instance keeps its number, because sp.Track is no longer null.
                            if (sp.Track == null && o != null && o.Track != null)
                            {
                                sp.Track = o.Track; o.Track = ++o.Track;
                            }

                            // A missing station throws RadikaException, which the catch below
                            // reports through OnError; playback is still attempted afterwards.
                            if (string.IsNullOrEmpty(stname) || !this.Stations.Contains(stname))
                            {
                                throw new RadikaException("指定された局が見つかりませんでした。");
                            }

                            RadikaStation station;
                            lock (this.Stations)
                            {
                                station = this.Stations[stname];
                            }
                            var program = sp.Program;
                            // Without a fetched program, the station's current program is used
                            // only while it is still current; otherwise program stays null.
                            if (program == null)
                            {
                                var radioProgram = station.CurrentRadioProgram;
                                if (radioProgram != null && radioProgram.IsCurrent)
                                {
                                    program = radioProgram;
                                }
                            }

                            //作成開始決定
                            RadikaRecordingTask task = new RadikaRecordingTask(
                                this,
                                station,
                                e.RegisterSchedule.Name,
                                new AudioTag()
                                {
                                    Title = (o != null && o.EnableTitle) ? o.Title : this.DefaultTitle,
                                    Artist = (o != null && o.EnableArtist) ? o.Artist : this.DefaultArtist,
                                    Album = (o != null && o.EnableAlbum) ? o.Album : this.DefaultAlbum,
                                    Genre = (o != null && o.EnableGenre) ? o.Genre : this.DefaultGenre,
                                    Comment = (o != null && o.EnableComment) ? o.Comment : this.DefaultComment,
                                    Track = sp.Track,
                                    ImageFile = (o != null && o.EnableImage) ? o.Image : this.DefaultImage,
                                },
                                o == null ? null : o.SaveDirectory,
                                this.ScheduleFileNameMacro,
                                e.Instance.ScheduleTime,
                                e.RegisterSchedule.Priority,
                                this.GetProgramWaitTime,
                                scheduleInstance: e.Instance);
                            // Added to the instance's task list so that Completed can stop it, and
                            // to Tasks so that counts, status and RecordingAllStop include it.
                            sp.Task.Add(task);

                            lock (this.Tasks)
                            {
                                this.Tasks.Add(task);
                            }
                            this.OnMessage(string.Format(
                                "スケジュール録音を開始しました。\r\nスケジュール名 : {0}\r\n番組名 : {1}",
                                e.RegisterSchedule.Name, sp.Program == null ? null : sp.Program.Title));
                        }
                        catch (RadikaException ex)
                        {
                            this.OnError(ex);
                        }
                    }
                    if (play)
                    {
                        try
                        {
                            if (string.IsNullOrEmpty(stname) || !this.Stations.Contains(stname))
                            {
                                throw new RadikaException("指定された局が見つかりませんでした。");
                            }
                            RadikaStation station;
                            lock (this.Stations)
                            {
                                station = this.Stations[stname];
                            }
                            // Setting SelectedStation stops any playback on a different station.
                            // Playback already running on this station is left alone, and no new
                            // player is created.
                            lock (this._playingTask_Guard)
                            {
                                this.SelectedStation = station;
                                if (!this.IsPlaying)
                                {
                                    // The schedule instance is handed to the player only for
                                    // listen-only schedules; when the schedule also records, the
                                    // player gets none.
                                    RadikaPlayingTask player = new RadikaPlayingTask(
                                        this, this.SelectedStation, scheduleInstance: record ? null : e.Instance);
                                    this.InitializePlayer(player);
                                    // The player joins the instance's tasks only when
                                    // PlayScheduleAutoStop is set; otherwise it keeps playing
                                    // after the schedule completes.
                                    if (this.PlayScheduleAutoStop)
                                    {
                                        sp.Task.Add(player);
                                    }
                                }
                            }
                            if (!record)
                            {
                                this.OnMessage(string.Format(
                                    "スケジュール聴取を開始しました。\r\nスケジュール名 : {0}\r\n番組名 : {1}",
                                    e.RegisterSchedule.Name, sp.Program == null ? null : sp.Program.Title));
                            }
                        }
                        catch (RadikaException ex)
                        {
                            this.OnError(ex);
                        }
                    }
                    break;
                case ScheduleState.Completed:
                    try
                    {
                        // Each task of the instance is stopped. If a task is the current player,
                        // _playingTask is cleared first under the guard so that IsPlaying turns
                        // false.
                        foreach (RadikaTask t in sp.Task)
                        {
                            lock (this._playingTask_Guard)
                            {
                                if (this._playingTask == t)
                                {
                                    this._playingTask = null;
                                }
                            }
                            t.Stop();
                        }

                        this.OnMessage(string.Format(
                            "スケジュールを完了しました。\r\nスケジュール名 : {0}\r\n番組名 : {1}",
                            e.RegisterSchedule.Name, sp.Program == null ? null : sp.Program.Title));

                        // Queues the completion action for this schedule's option.
                        this.OnScheduleComplete(o);
                    }
                    catch (RadikaException ex)
                    {
                        this.OnError(ex);
                    }
                    break;
                case ScheduleState.Running:
                    break;
            }
        }

        /// <summary>
        /// Handles the weekly program-update schedule: when it runs, it forces the main scheduler
        /// to refresh its schedules.
        /// </summary>
        private void ProgramUpdateScheduler_Schedule(object sender, SchedulerEventArgs e)
        {
            switch (e.NextState)
            {
                default:
                    break;
                case ScheduleState.Running:
                    //実行処理
                    this.Scheduler.ForceUpdate();
                    break;
                case ScheduleState.Completed:
                    // While the main scheduler still reports updates in progress, the completion
                    // event is marked cancelled. Otherwise the end is reported and the app-wide
                    // completion action is queued with a null option.
                    if (this.Scheduler.IsUpdatingScheduleCount > 0)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        this.OnMessage("スケジュールの更新が終了しました。");

                        this.OnScheduleComplete(null);
                    }
                    break;
            }
        }

        private System.Threading.Timer _getRatingTimer;
        private object _getRatingTimer_Guard = new object();
        private int _getRatingInterval = _defaultIntervalSeconds;
        

        /// <summary>
        /// Starts from _defaultIntervalSeconds, which is 300.
        /// </summary>
        public int GetRatingInterval
        {
            get
            {
                return this._getRatingInterval;
            }
        }

        public bool EnabledRatingUpdate
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public Dictionary<string, Rating> RatingList { get; private set; }

        public string RatingURL { get; set; }

        public int GetProgramWaitTime { get; set; }

        public int OpenPort { get; set; }

        public bool LocalHostOnly { get; set; }

        public AuthenticationMode Authentication { get; set; }

        public string WebUserName { get; set; }

        public string WebPassword { get; set; }

        public bool LocalHostNonAuth { get; set; }

        public bool EnabledWebInterface
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public string WebInterfaceURL
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Holds one rating record. The constructor requires a non-empty id and is the only place
        /// the counts are set; Error stays writable afterwards.
        /// </summary>
        public class Rating
        {
            public string ID { get; private set; }
            public int AccessCount { get; private set; }
            public int Count { get; private set; }
            public int RecordingCount { get; private set; }
            public int TotalAccessCount { get; private set; }
            public string Error { get; set; }

            public Rating(string id, int accessCount, int count, int recordingCount, int totalaccesscount)
            {
                if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
                this.ID = id;
                this.AccessCount = accessCount;
                this.Count = count;
                this.RecordingCount = recordingCount;
                this.TotalAccessCount = totalaccesscount;
            }
        }

        public event CompleteActionExecutingEventHandler ScheduleCompleteActionExecuting;

        /// <summary>
        /// Raised after the main scheduler's resume cause changes, once the update scheduler has
        /// also signalled or ten seconds have passed.
        /// </summary>
        public event EventHandler ResumeCauseUpdated;

        /// <summary>
        /// Waits up to 10000 ms on _resumeCauseWait, which the update scheduler's handler sets. As
        /// an AutoResetEvent, a Set that arrives first stays signalled until this wait consumes it,
        /// and each Set releases only one wait. The event is raised after a timeout too.
        /// </summary>
        private void Scheduler_ResumeCauseUpdated(object sender, EventArgs e)
        {
            this._resumeCauseWait.WaitOne(10000);
            if(this.ResumeCauseUpdated != null) this.ResumeCauseUpdated(this, new EventArgs());
        }

        private void _programUpdateScheduler_ResumeCauseUpdated(object sender, EventArgs e)
        {
            this._resumeCauseWait.Set();
        }
    }
}
