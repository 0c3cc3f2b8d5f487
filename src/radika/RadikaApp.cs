/*
 * Acts as the application's central object. It owns the station list, the tuner devices, the
 * recording tasks, the single playing task and two schedulers: one for user schedules and one for
 * a weekly program update registered at 05:10. Settings come lazily from two XML files in the
 * startup folder; Load builds stations, tuners and schedules from them, and Save writes them back.
 * Playback state (_playingTask and _selectedStation) is guarded by _playingTask_Guard, while
 * Stations, TunerDevices and Tasks are each locked on themselves. Playback settings are stored
 * here and pushed to the current player, and new players receive them through InitializePlayer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;
using DorteRa.Core;
using DorteRa.Core.Radio;
using DorteRa.Scheduler;
using DorteRa.Sound;

namespace radika
{
    public partial class RadikaApp : IDisposable
    {
        public Scheduler Scheduler { get; private set; }

        public RadikaStationCollection Stations { get; private set; }
        /// <summary>
        /// Changing the selection stops playback of the previous station under the guard. Setting
        /// the same station does nothing, and playback is not stopped when the old selection is
        /// null. Monitor locks are re-entrant, so PlayStop can take the guard again here.
        /// </summary>
        public RadikaStation SelectedStation
        {
            get { return _selectedStation; }
            set
            {
                lock (_playingTask_Guard)
                {
                    if (SelectedStation != value)
                    {
                        if (SelectedStation != null) PlayStop();
                        _selectedStation = value;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the selected station while something is playing, and null otherwise.
        /// </summary>
        public RadikaStation PlaydStation
        {
            get
            {
                lock (_playingTask_Guard)
                {
                    if (!IsPlaying) return null;
                    return _selectedStation;
                }
            }
        }
        /// <summary>
        /// Guards _playingTask and _selectedStation; the methods that start, stop or read the
        /// player take it.
        /// </summary>
        private object _playingTask_Guard = new object();


        public List<RadikaRecordingTask> Tasks { get { return _tasks; } }

        public event RadikaErrorEventHandler Error;
        public event RadikaEventHandler Message;
        private int _fileNameMax = 50;
        private const int _defaultIntervalSeconds = 300;

        private RadikaPlayingTask _playingTask;
        private RadikaStation _selectedStation;
        private string _fileNameMacro;
        private string _scheduleFileNameMacro;
        private string _saveDirectory;
        private bool _playMute;
        private int[] _playEqualizerValues;
        private DorteRa.Scheduler.Scheduler _programUpdateScheduler;
        private RegisterSchedule _weeklySchedule;

        private List<RadikaRecordingTask> _tasks = new List<RadikaRecordingTask>();

        public WorkerThreadQueue WorkerThreadQueue { get; private set; }

        private RadikaTunerDeviceCollection _tunerDevices = new RadikaTunerDeviceCollection();
        public RadikaTunerDeviceCollection TunerDevices { get { return _tunerDevices; } }

        private RadikaAppSettings _stations;
        private RadikaScheduleSettings _schedules;

        private MyIRadioProgramGeter _myIRadioProgramGeter;

        /// <summary>
        /// Sets the defaults: 60 * 1000 for GetProgramWaitTime, two-digit file numbers, and port
        /// 8080 limited to the local host, with no authentication required there.
        /// </summary>
        public RadikaApp()
        {
            this.GetProgramWaitTime = 60 * 1000;
            this.FileNameNumberDigits = 2;
            this.OpenPort = 8080;
            this.LocalHostOnly = true;
            this.LocalHostNonAuth = true;

            this.Stations = new RadikaStationCollection();
            this.Stations.ListChanged += new ListChangedEventHandler(Stations_ListChanged);

            this.WorkerThreadQueue = new WorkerThreadQueue();
            this.WorkerThreadQueue.WorkComplete += new WorkerThreadQueue.WorkCompleteEventHandler(WorkerThreadQueue_WorkComplete);
            this.SharedConnection = true;

            this.Scheduler = new Scheduler();
            this.Scheduler.Schedule += new SchedulerEventHandler(Scheduler_Schedule);
            this.Scheduler.ResumeCauseUpdated += new EventHandler(Scheduler_ResumeCauseUpdated);

            // Each radio schedule plugin is given this adapter, so the program IDs it sees carry a
            // "station," prefix that Scheduler_Schedule later splits off.
            this._myIRadioProgramGeter = new MyIRadioProgramGeter(this);
            foreach (IRadioSchedulePlugin plugin in this.Scheduler.Plugins.OfType<IRadioSchedulePlugin>())
            {
                plugin.Geter = this._myIRadioProgramGeter;
            }


            this._programUpdateScheduler = new DorteRa.Scheduler.Scheduler();
            this._programUpdateScheduler.Schedule += new DorteRa.Scheduler.SchedulerEventHandler(this.ProgramUpdateScheduler_Schedule);
            this._programUpdateScheduler.ResumeCauseUpdated += new EventHandler(this._programUpdateScheduler_ResumeCauseUpdated);
            // The update scheduler holds only this weekly item at 05:10:00;
            // ProgramUpdateScheduleTime replaces it with a new item.
            this._programUpdateScheduler.Items.Add(
                this._weeklySchedule = new RegisterSchedule(
                    this._programUpdateScheduler,
                    new WeeklySchedule(new TimeSpan(hours: 5, minutes: 10, seconds: 0)),
                    priority: 0));
        }

        /// <summary>
        /// Turns off the rating and web flags, disposes both schedulers, and then stops playback
        /// and every recording.
        /// </summary>
        public void Dispose()
        {
            this.EnabledRatingUpdate = false;
            this.EnabledWebInterface = false;

            this._programUpdateScheduler.Dispose();
            this.Scheduler.Dispose();

            this.PlayStop();
            this.RecordingAllStop();
        }

        /// <summary>
        /// On each change to Stations, including the adds made by Load, every radio schedule plugin
        /// receives a fresh array of all station names.
        /// </summary>
        private void Stations_ListChanged(object sender, ListChangedEventArgs e)
        {
            foreach (IRadioSchedulePlugin plugin in this.Scheduler.Plugins.OfType<IRadioSchedulePlugin>())
            {
                plugin.Station = this.Stations.Select(x => x.Name).ToArray();
            }
        }

        /// <summary>
        /// Adds the items built from the settings to the existing collections without clearing them
        /// first. Settings whose Create returns null are skipped. Two stations with the same name
        /// make the keyed station collection throw ArgumentException.
        /// </summary>
        public void Load()
        {
            lock (Stations)
            {
                this.RadikaSettings.Stations.Select(x => x.Create()).Where(x => x != null).ToList().ForEach(this.Stations.Add);
            }
            lock (this.TunerDevices)
            {
                this.RadikaSettings.Tuners.Select(x => x.Create()).Where(x => x != null).ToList().ForEach(this.TunerDevices.Add);
            }
            lock (this.Scheduler.SyncRoot)
            {
                this.RadikaScheduleSettings.Schedule.Select(x => x.Create(this.Scheduler, this.Scheduler.Plugins)).Where(x => x != null).ToList().ForEach(this.Scheduler.Items.Add);
            }
        }

        /// <summary>
        /// Copies stations and tuners into the settings object, writes RadikaSetting.xml in the
        /// startup folder, and then saves the schedules as well.
        /// </summary>
        public void Save()
        {
            lock (Stations)
            {
                this.RadikaSettings.Stations = this.Stations.Select(x => new RadikaStationSetting(x)).ToArray();
            }
            lock (this.TunerDevices)
            {
                this.RadikaSettings.Tuners = this.TunerDevices.Select(x => new RadikaTunerSetting(x)).ToArray();
            }
            SettingSerializer.Save(Application.StartupPath + @"\RadikaSetting.xml", this.RadikaSettings);
            this.SaveSchedule();
        }

        /// <summary>
        /// Rebuilds the schedule settings from the scheduler items, reading each one under its own
        /// SyncObject. RadikaScheduleSetting.xml is written while the scheduler lock is still held,
        /// so the file matches one consistent item list.
        /// </summary>
        public void SaveSchedule()
        {
            lock (this.Scheduler.SyncRoot)
            {
                this.RadikaScheduleSettings.Schedule = this.Scheduler.Items.Select(x =>
                {
                    lock (x.SyncObject)
                    {
                        return new RadikaScheduleSetting(x);
                    }
                }).ToArray();
                SettingSerializer.Save(Application.StartupPath + @"\RadikaScheduleSetting.xml", this.RadikaScheduleSettings);
            }
        }

        /// <summary>
        /// Loaded from RadikaSetting.xml on first access and cached afterwards; Save writes this
        /// same instance back.
        /// </summary>
        public RadikaAppSettings RadikaSettings
        {
            get
            {
                if (this._stations == null)
                {
                    this._stations = SettingSerializer.Load<RadikaAppSettings>(
                        Application.StartupPath + @"\RadikaSetting.xml");
                }
                return this._stations;
            }
        }

        public RadikaScheduleSettings RadikaScheduleSettings
        {
            get
            {
                if (this._schedules == null)
                {
                    this._schedules = SettingSerializer.Load<RadikaScheduleSettings>(
                        Application.StartupPath + @"\RadikaScheduleSetting.xml");
                }
                return this._schedules;
            }
        }

        /// <summary>
        /// Copies the stored playback settings to a new player and makes it the current one. Volume
        /// 0–100 becomes a fraction, so 80 gives 0.8. Passing null just clears the current player.
        /// Callers hold _playingTask_Guard.
        /// </summary>
        private void InitializePlayer(RadikaPlayingTask player)
        {
            if(player != null)
            {
                player.PlayMute = this.PlayMute;
                player.PlayVolume = this.PlayVolume / 100.0;
                player.PlayVolumeBoost = this.PlayVolumeBoost;
                player.PlayEqualizerValues = this.PlayEqualizerValues;
            }
            this._playingTask = player;
        }

        /// <summary>
        /// Returns null and starts nothing when something is already playing or no station is
        /// selected.
        /// </summary>
        public RadikaPlayingTask SelectedStationPlayStart()
        {
            lock (this._playingTask_Guard)
            {
                if (this.IsPlaying) return null;
                if (this.SelectedStation == null) return null;

                RadikaPlayingTask player = new RadikaPlayingTask(this, this.SelectedStation);
                this.InitializePlayer(player);
                return player;
            }
        }

        /// <summary>
        /// Selecting a different station stops the old playback first, so a new player starts.
        /// Asking for the station that is already playing returns null.
        /// </summary>
        public RadikaPlayingTask PlayStart(RadikaStation st)
        {
            lock (this._playingTask_Guard)
            {
                this.SelectedStation = st;
                return this.SelectedStationPlayStart();
            }
        }

        /// <summary>
        /// With a new station, the selection change stops playback, so the toggle then starts the
        /// new station. With the station already playing, the toggle stops it.
        /// </summary>
        public void TogglePlay(RadikaStation st)
        {
            lock (this._playingTask_Guard)
            {
                this.SelectedStation = st;
                if (this.IsPlaying) this.PlayStop();
                else this.SelectedStationPlayStart();
            }
        }

        public void TogglePlay()
        {
            lock (this._playingTask_Guard)
            {
                if (this.IsPlaying) this.PlayStop();
                else this.SelectedStationPlayStart();
            }
        }

        public void PlayStop()
        {
            lock (this._playingTask_Guard)
            {
                if (this.IsPlaying)
                {
                    this._playingTask.Stop();
                    this._playingTask = null;
                }
            }
        }

        /// <summary>
        /// Starts a manual recording now, using the default tags, no schedule name, FileNameMacro
        /// and RecordingPriority, and tracks it in Tasks. It is not tied to a schedule instance, so
        /// no schedule completion stops it.
        /// </summary>
        public void StartRecording(RadikaStation st)
        {
            if (st == null) throw new ArgumentNullException("st");

            //作成開始決定
            RadikaRecordingTask record = new RadikaRecordingTask(this, st, null, new AudioTag()
            {
                Title = this.DefaultTitle,
                Artist = this.DefaultArtist,
                Album = this.DefaultAlbum,
                Genre = this.DefaultGenre,
                Comment = this.DefaultComment,
                ImageFile = this.DefaultImage,
            }, null, this.FileNameMacro, DateTime.Now, this.RecordingPriority, this.GetProgramWaitTime);

            lock (this.Tasks)
            {
                this.Tasks.Add(record);
            }
        }

        /// <summary>
        /// A RadikaException from one task is ignored so the remaining tasks are still stopped.
        /// Stopped tasks stay in Tasks until ClearCompleteTask removes them.
        /// </summary>
        public void RecordingAllStop()
        {

            lock (this.Tasks)
            {
                foreach (RadikaRecordingTask task in this.Tasks)
                {
                    try
                    {
                        task.Stop();
                    }
                    catch (RadikaException)
                    {
                    }
                }
            }
        }

        public void ClearCompleteTask()
        {
            lock (this.Tasks)
            {
                // ToArray takes a snapshot first, because removing from a List while enumerating
                // it throws.
                foreach (RadikaRecordingTask task in this.Tasks.Where(x => !x.IsActive).ToArray())
                {
                    this.Tasks.Remove(task);
                }
            }
        }

        /// <summary>
        /// True whenever a player object is held, whatever its connection state.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                if (this._playingTask == null) return false;
                return true;
            }
        }

        public bool IsClosable
        {
            get
            {
                return IsSuspendable;
            }
        }

        /// <summary>
        /// The machine may suspend only when nothing is recording, the main scheduler has no
        /// pending instance and the update scheduler has no active instance. IsClosable uses the
        /// same test.
        /// </summary>
        public bool IsSuspendable
        {
            get
            {
                if (this.IsRecording) return false;
                if (this.Scheduler.PendingInstanceCount != 0) return false;
                if (this._programUpdateScheduler.ActiveInstanceCount != 0) return false;
                return true;
            }
        }

        public bool IsRecording
        {
            get
            {
                return this.ActiveTaskCount > 0;
            }
        }

        /// <summary>
        /// Counts tasks whose IsRecording is true, so finished tasks still in the list are not
        /// counted.
        /// </summary>
        public int ActiveTaskCount
        {
            get
            {
                lock (this.Tasks)
                {
                    return this.Tasks.Count(x => x.IsRecording);
                }
            }
        }

        public int ScheduleCount
        {
            get
            {
                lock (this.Scheduler.SyncRoot)
                {
                    return this.Scheduler.Items.Count();
                }
            }
        }

        public CompleteAction ScheduleCompleteAction { get; set; }

        /// <summary>
        /// The margin setters write both schedulers, while the getters read the main one, so both
        /// stay equal when set through these properties.
        /// </summary>
        public uint SuspendMarginSecond
        {
            get
            {
                return this.Scheduler.SuspendMarginSecond;
            }
            set
            {
                this.Scheduler.SuspendMarginSecond = value;
                this._programUpdateScheduler.SuspendMarginSecond = value;
            }
        }

        public uint MarginSecond
        {
            get
            {
                return this.Scheduler.MarginSecond;
            }
            set
            {
                this.Scheduler.MarginSecond = value;
                this._programUpdateScheduler.MarginSecond = value;
            }
        }

        public uint CompleteMarginSecond
        {
            get
            {
                return this.Scheduler.CompleteMarginSecond;
            }
            set
            {
                this.Scheduler.CompleteMarginSecond = value;
                this._programUpdateScheduler.CompleteMarginSecond = value;
            }
        }

        /// <summary>
        /// These player statistics return neutral values when nothing is playing: an empty array,
        /// an empty string or zero.
        /// </summary>
        public Peak[] PlayCurrentLvel
        {
            get
            {
                lock (this._playingTask_Guard)
                {
                    if (this._playingTask == null)
                    {
                        return new Peak[0];
                    }
                    return this._playingTask.CurrentLvel;
                }
            }
        }

        public string PlayTunerName
        {
            get
            {
                lock (this._playingTask_Guard)
                {
                    if (this._playingTask == null) return "";
                    return this._playingTask.TunaerName;
                }
            }
        }

        public double PlayBufferingRate
        {
            get
            {
                lock (this._playingTask_Guard)
                {
                    if (this._playingTask == null) return 0;
                    return this._playingTask.BufferingRate;
                }
            }
        }

        public double PlaySilentSeconds
        {
            get
            {
                lock (this._playingTask_Guard)
                {
                    if (this._playingTask == null) return 0;
                    return this._playingTask.SilentSeconds;
                }
            }
        }

        public int PlayRetryCount
        {
            get
            {
                lock (this._playingTask_Guard)
                {
                    if (this._playingTask == null) return 0;
                    return this._playingTask.ConnectingCount;
                }
            }
        }

        public int PlayByteSpeed
        {
            get
            {
                lock (this._playingTask_Guard)
                {
                    if (this._playingTask == null) return 0;
                    return this._playingTask.ByteSpeed;
                }
            }
        }

        private int _playVolume = 100;
        /// <summary>
        /// Accepts 0–100, and out-of-range values throw before anything is stored. The player
        /// receives the value as a fraction, so 50 becomes 0.5.
        /// </summary>
        public int PlayVolume
        {
            get
            {
                return this._playVolume;
            }
            set
            {
                if (value < 0 || value > 100) throw new ArgumentOutOfRangeException("PlayVolume");
                this._playVolume = value;
                lock (this._playingTask_Guard)
                {
                    if (this._playingTask != null)
                    {
                        this._playingTask.PlayVolume = ((double)this.PlayVolume) / 100;
                    }
                }
            }
        }

        private int _playVolumeBoost = 100;
        /// <summary>
        /// Accepts 100–200 and passes the value unchanged to the player; the default of 100 is the
        /// lower bound.
        /// </summary>
        public int PlayVolumeBoost
        {
            get
            {
                return this._playVolumeBoost;
            }
            set
            {
                if (value < 100 || value > 200) throw new ArgumentOutOfRangeException("PlayVolumeBoost");
                this._playVolumeBoost = value;
                lock (this._playingTask_Guard)
                {
                    if (this._playingTask != null)
                    {
                        this._playingTask.PlayVolumeBoost = this.PlayVolumeBoost;
                    }
                }
            }
        }

        public bool PlayMute
        {
            get
            {
                return this._playMute;
            }
            set
            {
                this._playMute = value;
                lock (this._playingTask_Guard)
                {
                    if (this._playingTask != null)
                    {
                        this._playingTask.PlayMute = this.PlayMute;
                    }
                }
            }
        }

        public bool EnableEqualizer
        {
            get
            {
                lock (this._playingTask_Guard)
                {
                    if (this._playingTask != null)
                    {
                        return this._playingTask.EnableEqualizer;
                    }
                    return false;
                }
            }
        }

        public int[] PlayEqualizerValues
        {
            get
            {
                return this._playEqualizerValues;
            }
            set
            {
                this._playEqualizerValues = value;
                lock (this._playingTask_Guard)
                {
                    if (this._playingTask != null)
                    {
                        this._playingTask.PlayEqualizerValues = this.PlayEqualizerValues;
                    }
                }
            }
        }

        public string AuthKeyPath { get; set; }

        public string SWFPath { get; set; }

        public bool ShowChildProcessWindow { get; set; }

        public string UserAgent { get; set; }

        /// <summary>
        /// Returns a default macro when unset or empty. The setter replaces each character not
        /// allowed in file names with '_', so "a:b" is stored as "a_b". The '@' tokens survive this
        /// replacement.
        /// </summary>
        public string FileNameMacro
        {
            get
            {
                if (string.IsNullOrEmpty(this._fileNameMacro)) return "@YEA年@MON月@DAY日(@WEE)@HOU時@MIN分 @NAM";
                return this._fileNameMacro;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Path.GetInvalidFileNameChars().ToList().ForEach(x => value = value.Replace(x, '_'));
                }
                this._fileNameMacro = value;
            }
        }

        public string ScheduleFileNameMacro
        {
            get
            {
                if (string.IsNullOrEmpty(this._scheduleFileNameMacro)) return "@NA2";
                return this._scheduleFileNameMacro;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Path.GetInvalidFileNameChars().ToList().ForEach(x => value = value.Replace(x, '_'));
                }
                this._scheduleFileNameMacro = value;
            }
        }

        /// <summary>
        /// Must be positive; the default is 50.
        /// </summary>
        public int FileNameMax
        {
            get
            {
                return this._fileNameMax;
            }
            set
            {
                if (value <= 0) throw new ArgumentOutOfRangeException("FileNameMax ");
                this._fileNameMax = value;
            }
        }

        /// <summary>
        /// Falls back to the startup folder when unset. On set, characters from GetInvalidPathChars
        /// are replaced with '_'; directory separators and the drive colon are not in that set, so
        /// they are kept.
        /// </summary>
        public string SaveDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(this._saveDirectory)) return Application.StartupPath;
                return this._saveDirectory;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Path.GetInvalidPathChars().ToList().ForEach(x => value = value.Replace(x, '_'));
                }
                this._saveDirectory = value;
            }
        }

        public string CompleteCommandFile { get; set; }

        public string CompleteCommandArgs { get; set; }

        public bool SharedConnection { get; set; }

        public Guid RecordingPluginID { get; set; }
        public string RecordingPluginSetting { get; set; }

        public Guid LoopbackRecordingPluginID { get; set; }
        public string LoopbackRecordingPluginSetting { get; set; }

        public int RecordingPriority { get; set; }

        public SoundAPI SoundAPI { get; set; }

        public string PlayDevice { get; set; }

        private int _playBufferSeconds = 2;
        /// <summary>
        /// Must be at least 1; the backing field starts at 2.
        /// </summary>
        public int PlayBufferMilliSeconds
        {
            get
            {
                return this._playBufferSeconds;
            }
            set
            {
                if (value < 1) throw new ArgumentOutOfRangeException("PlayBufferSeconds");
                this._playBufferSeconds = value;
            }
        }

        private int _timeout = 10;
        /// <summary>
        /// Must be at least 5; the default is 10.
        /// </summary>
        public int TimeoutSeconds
        {
            get
            {
                return this._timeout;
            }
            set
            {
                if (value < 5) throw new ArgumentOutOfRangeException("TimeoutSeconds");
                this._timeout = value;
            }
        }

        private int _maxRetry = 3;
        /// <summary>
        /// Must be zero or more; the default is 3.
        /// </summary>
        public int MaxRetry
        {
            get
            {
                return this._maxRetry;
            }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("MaxRetry");
                this._maxRetry = value;
            }
        }

        private int _retryInterval = 10;
        /// <summary>
        /// Must be zero or more; the default is 10.
        /// </summary>
        public int RetryIntervalSeconds
        {
            get
            {
                return this._retryInterval;
            }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("RetryIntervalSeconds");
                this._retryInterval = value;
            }
        }

        public string DefaultTitle { get; set; }

        public string DefaultArtist { get; set; }

        public string DefaultAlbum { get; set; }

        public string DefaultGenre { get; set; }

        public string DefaultComment { get; set; }

        public string DefaultImage { get; set; }

        public bool ProgramUpdateSchedule
        {
            get
            {
                return this._programUpdateScheduler.Enabled;
            }
            set
            {
                this._programUpdateScheduler.Enabled = value;
            }
        }

        /// <summary>
        /// Accepts only times within one day, from 00:00 up to but not including 24:00. A change
        /// removes the weekly item and registers a new one with the new start, under the scheduler
        /// lock, instead of editing the existing schedule. Setting the current value does nothing.
        /// The getter's cast holds because only WeeklySchedule items are assigned to
        /// _weeklySchedule.
        /// </summary>
        public TimeSpan ProgramUpdateScheduleTime
        {
            get
            {
                return ((WeeklySchedule)this._weeklySchedule.Schedule).Begin;
            }
            set
            {
                if (value.TotalDays >= 1) throw new ArgumentOutOfRangeException("ProgramUpdateScheduleTime");
                if (value.TotalMilliseconds < 0) throw new ArgumentOutOfRangeException("ProgramUpdateScheduleTime");
                if (this.ProgramUpdateScheduleTime != value)
                {
                    lock (this._programUpdateScheduler.SyncRoot)
                    {
                        this._programUpdateScheduler.Items.Remove(this._weeklySchedule);
                        this._programUpdateScheduler.Items.Add(
                            this._weeklySchedule = new RegisterSchedule(
                                this._programUpdateScheduler,
                                new WeeklySchedule(value),
                                priority: 0));
                    }
                }
            }
        }

        private int _programUpdateScheduleSeconds = 60;
        public int ProgramUpdateScheduleSeconds
        {
            get
            {
                return this._programUpdateScheduleSeconds;
            }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("ProgramUpdateScheduleSeconds");
                this._programUpdateScheduleSeconds = value;
            }
        }

        private int _completeActionCancelMinute = 1;
        /// <summary>
        /// Must be at least one minute. This is the look-ahead used by CheckCompleteActionCancel,
        /// so with 1, any schedule due within the next minute cancels the completion action.
        /// </summary>
        public int CompleteActionCancelMinute
        {
            get
            {
                return this._completeActionCancelMinute;
            }
            set
            {
                if (value < 1) throw new ArgumentOutOfRangeException("CompleteActionCancelMinute");
                this._completeActionCancelMinute = value;
            }
        }

        private string[] _completeActionCancelProcess = new string[0];
        /// <summary>
        /// Names of processes that block the completion action. Null is rejected, and the empty
        /// default blocks nothing.
        /// </summary>
        public string[] CompleteActionCancelProcess
        {
            get
            {
                return this._completeActionCancelProcess;
            }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                this._completeActionCancelProcess = value;
            }
        }

        /// <summary>
        /// Returns the earlier of the two schedulers' wake times.
        /// </summary>
        public DateTime ResumeTime
        {
            get
            {
                return new[] { this.Scheduler.ResumeTime, this._programUpdateScheduler.ResumeTime }.Min();
            }
        }

        public bool ResumeCause
        {
            get
            {
                return this.Scheduler.ResumeCause || this._programUpdateScheduler.ResumeCause;
            }
        }

        /// <summary>
        /// Lets the main scheduler's resume-cause handler wait for the update scheduler's signal.
        /// </summary>
        private AutoResetEvent _resumeCauseWait = new AutoResetEvent(false);

        public bool PlayScheduleAutoStop { get; set; }

        public int SplitMinute { get; set; }

        public int FileNameNumberDigits { get; set; }

        /// <summary>
        /// The setter locks TunerDevices so the collection can push the mode to every device
        /// without a concurrent add.
        /// </summary>
        public PriorityMode PriorityMode
        {
            get
            {
                return this._tunerDevices.PriorityMode;
            }
            set
            {
                lock (this.TunerDevices)
                {
                    this._tunerDevices.PriorityMode = value;
                }
            }
        }

        /// <summary>
        /// The limit is stored statically on two plugin types, so it applies to all of their
        /// instances; the getter reads only the first type.
        /// </summary>
        public int MaxConnectionCount
        {
            get
            {
                return RadikoTunerDevicePlugin.MaxConnectionCount;
            }
            set
            {
                RadikoTunerDevicePlugin.MaxConnectionCount = value;
                HukkouRadikoTunerDevicePlugin.MaxConnectionCount = value;
            }
        }

        /// <summary>
        /// Sums the live connections across the three tuner plugin types.
        /// </summary>
        public int ConnectionCount
        {
            get
            {
                return RadikoTunerDevicePlugin.ConnectionCount
                    + HukkouRadikoTunerDevicePlugin.ConnectionCount
                    + BaseNHKTunerDevicePlugin.ConnectionCount;
            }
        }

        /// <summary>
        /// Adapter handed to the schedule plugins. It searches the cached programs of every station
        /// and prefixes each program ID with the station name and a comma, so the ID alone
        /// identifies its station. Members it cannot serve throw NotSupportedException.
        /// </summary>
        public class MyIRadioProgramGeter : IRadioProgramGeterCashable, IRadioProgramGeter
        {
            private RadikaApp _app;
            public MyIRadioProgramGeter(RadikaApp app)
            {
                if (app == null) throw new ArgumentNullException("app");
                this._app = app;
            }

            public void ClearCash(string arg, DateTime date)
            {
                throw new NotSupportedException();
            }

            public RadioProgram SearchCashID(
            string arg,
            string programID,
            int day)
            {
                // The incoming arg is replaced by the station name taken from programID, and
                // programID is cut down to the part after the comma.
                arg = this.GetProgramID_To_StationName(programID, out programID);
                if (string.IsNullOrEmpty(arg)) return null;
                RadikaStation st = this.GetStation(arg);
                if (st == null) return null;
                return this.SearchCashID(st,  programID, day);
            }

            public RadioProgram SearchCashID(
                RadikaStation st,
                string programID,
                int day)
            {
                if (st == null) throw new ArgumentNullException("st");

                IRadioProgramGeterCashable cash = st.Station.Geter as IRadioProgramGeterCashable;
                if (cash == null) return null;
                RadioProgram p = cash.SearchCashID(st.Station.Option, programID, day);
                if (p != null)
                {
                    // The returned program's ID is rewritten in place; for example, "123" from
                    // station StA becomes "StA,123".
                    p.ProgramID = st.Name + "," + p.ProgramID;
                }
                return p;
            }

            public RadioProgram[] SearchCashKeyword(
                string arg,
                string keyword,
                SearchTarget target,
                DateTime day)
            {
                // Without a station argument, every station is searched. The list is copied under
                // the lock so the searches run without holding it.
                if (string.IsNullOrEmpty(arg))
                {
                    List<RadikaStation> stations = new List<RadikaStation>();
                    lock (this._app.Stations)
                    {
                        stations.AddRange(this._app.Stations);
                    }
                    List<RadioProgram> programs = new List<RadioProgram>();
                    foreach (RadikaStation st in stations)
                    {
                        programs.AddRange(this.SearchCashKeyword(st, keyword, target, day));
                    }
                    return programs.ToArray();
                }
                else
                {
                    RadikaStation st = this.GetStation(arg);
                    if (st == null) return new RadioProgram[0];
                    return this.SearchCashKeyword(st, keyword, target, day);
                }
            }

            public RadioProgram[] SearchCashKeyword(
                RadikaStation st,
                string keyword,
                SearchTarget target,
                DateTime day)
            {
                if (st == null) throw new ArgumentNullException("st");
                IRadioProgramGeterCashable cash
                    = st.Station.Geter as IRadioProgramGeterCashable;
                if (cash == null) return new RadioProgram[0];
                return cash.SearchCashKeyword(st.Station.Option, keyword, target, day)
                    .Select(x => { x.ProgramID = st.Name + "," + x.ProgramID; return x; })
                    .ToArray();
            }

            public string EditRadioStation(IWin32Window dialogOwner, string arg)
            {
                throw new NotSupportedException();
            }

            public RadioProgram GetProgram(
                string arg,
                DateTime date)
            {
                throw new NotSupportedException();
            }

            public RadioProgram[] GetPrograms(
                string arg,
                DateTime date)
            {
                throw new NotSupportedException();
            }

            public RadikaStation GetStation(string arg)
            {
                if (string.IsNullOrEmpty(arg)) throw new ArgumentNullException("arg");
                lock (this._app.Stations)
                {
                    return this._app.Stations.FirstOrDefault(x => x.Name == arg);
                }
            }

            /// <summary>
            /// Splits at the first comma: "StA,123" returns StA and sets newProgramID to "123". A
            /// null or empty ID, an ID with no comma, or one that starts with a comma gives null
            /// for both.
            /// </summary>
            public string GetProgramID_To_StationName(string programID, out string newProgramID)
            {
                if( ! string.IsNullOrEmpty(programID))
                {
                    int index = programID.IndexOf(",");
                    if(index > 0)
                    {
                        newProgramID = programID.Substring(index + 1);
                        return programID.Substring(0, index);
                    }
                }
                newProgramID = null;
                return null;
            }
        }

        /// <summary>
        /// Forces the main scheduler to update and polls once a second until no update is in
        /// progress. A value of zero or less for seconds waits without limit. Otherwise false is
        /// returned once more than seconds × 1000 ms have passed, checked after each sleep, so with
        /// 30 the return comes at about 31 s. The TickCount difference stays correct across its
        /// wrap-around, because int subtraction wraps the same way.
        /// </summary>
        public bool ScheduleUpdate(int seconds)
        {
            this.Scheduler.ForceUpdate();
            int tick = Environment.TickCount;
            while (this.Scheduler.IsUpdatingScheduleCount > 0)
            {
                Thread.Sleep(1000);
                if (seconds > 0 && Environment.TickCount - tick > seconds * 1000) return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps each device's PriorityMode equal to the collection's. Devices that are added or
        /// replaced take the current mode, and setting the mode updates every device already
        /// present.
        /// </summary>
        public class RadikaTunerDeviceCollection : Collection<ITunerDevicePlugin>
        {
            private PriorityMode _priorityMode = PriorityMode.SubsequentPriority;

            public PriorityMode PriorityMode
            {
                get
                {
                    return this._priorityMode;
                }
                set
                {
                    foreach (var item in this)
                    {
                        item.PriorityMode = value;
                    }
                    this._priorityMode = value;
                }
            }

            protected override void SetItem(int index, ITunerDevicePlugin item)
            {
                if (item != null)
                {
                    item.PriorityMode = this.PriorityMode;
                }
                base.SetItem(index, item);
            }

            protected override void InsertItem(int index, ITunerDevicePlugin item)
            {
                if (item != null)
                {
                    item.PriorityMode = this.PriorityMode;
                }
                base.InsertItem(index, item);
            }
        }

        /// <summary>
        /// As a BindingList, it raises ListChanged on adds and removals. It is backed by a
        /// collection keyed on station Name, so the string indexer and Contains look up by name.
        /// The indexer throws KeyNotFoundException for an unknown name, which is why callers test
        /// Contains first.
        /// </summary>
        public class RadikaStationCollection : BindingList<RadikaStation>
        {
            public RadikaStationCollection()
                : base(new RadikaStationKeyedCollection())
            {
            }

            public RadikaStation this[string i]
            {
                get
                {
                    return ((RadikaStationKeyedCollection)this.Items)[i];
                }
            }

            public bool Contains(string i)
            {
                return ((RadikaStationKeyedCollection)this.Items).Contains(i);
            }

            public class RadikaStationKeyedCollection : KeyedCollection<string, RadikaStation>
            {
                protected override string GetKeyForItem(RadikaStation item)
                {
                    return item.Name;
                }
            }

        }

        /// <summary>
        /// The exception type that the schedule handlers catch and report through OnError.
        /// </summary>
        public class RadikaException : CheckedException
        {
            public RadikaException(string mss)
                : base(mss)
            {
            }
            public RadikaException(Exception err)
                : base(err)
            {
            }
            public RadikaException(string mss, Exception err)
                : base(mss, err)
            {
            }
        }
    }
}
