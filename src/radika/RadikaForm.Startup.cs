/*
 * Startup half of the main window: it lazily loads the XML settings beside the executable and
 * lazily creates the shared RadikaApp, then the Load handler copies nearly every setting onto that
 * app. It then builds the four list views and restores their saved column widths, order and sort,
 * registers the key and tray-icon bindings, and binds toolbar controls to app properties. The
 * Settings and App properties create their objects on first access, so whichever member touches
 * them first decides when loading happens. Timers and the scheduler start only after all of this,
 * and playback resume runs last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DorteRa;
using radika.Properties;
using DorteRa.Scheduler;
using DorteRa.Controls;
using DorteRa.Core;
using Microsoft.Win32;
using DorteRa.Core.Radio;
using System.Threading;
using System.Diagnostics;

namespace radika
{
    public partial class RadikaForm : Form
    {
        public MySettings Settings
        {
            get
            {
                // Loads only once; every later read returns the same instance, so edits made
                // through it are shared by all callers in this form.
                if (_settings == null) {
                    // The file path is built from the executable's folder, not the working
                    // directory, so the same Setting.xml is used however the program is launched.
                    _settings = DorteRa.Core.SettingSerializer.Load<MySettings>(Application.StartupPath + @"\Setting.xml");
                }
                return _settings;
            }
        }

        public RadikaApp App
        {
            get
            {
                // The first access creates the app and also hands it to the tuner plugin's static
                // property, so the plugin and this form work on one shared instance.
                if (_app == null) {
                    _app = new RadikaApp();
                    RadikoTunerDevicePlugin.App = _app;
                }
                return _app;
            }
        }

        public RadikaStation SelectedStation
        {
            get
            {
                // Returns the first selected station and stops, or null when nothing is selected;
                // with several rows selected, the earliest in selection order wins.
                foreach (var s in SelectedStations) {
                    return s;
                }
                return null;
            }
        }

        public IEnumerable<RadikaStation> SelectedStations
        {
            get
            {
                // Each row's Tag must hold a RadikaStation. The query runs lazily, so it reads the
                // current selection each time it is enumerated.
                return listView_Stations.SelectedItems.Cast<ListViewItem>().Select(x => (RadikaStation)x.Tag);
            }
        }

        public RadikaRecordingTask SelectedTask
        {
            get
            {
                // Same first-or-null pattern as SelectedStation, applied to the task list.
                foreach (var s in SelectedTasks) {
                    return s;
                }
                return null;
            }
        }

        public IEnumerable<RadikaRecordingTask> SelectedTasks
        {
            // Rows in the task list carry their RadikaRecordingTask in Tag; a row with any other
            // Tag would fail the cast when enumerated.
            get { return listView_Task.SelectedItems.Cast<ListViewItem>().Select(x => (RadikaRecordingTask)x.Tag); }
        }

        /// <summary>
        /// Tray and window icons for each state are read from resources once, when the form is
        /// constructed.
        /// </summary>
        Icon _normalIcon = Resources.Normal;
        Icon _stanbyIcon = Resources.Standby;
        Icon _recIcon = Resources.Rec;
        Icon _playIcon = Resources.Play;
        Image _soundImage = Resources.sound;
        Image _nosoundImage = Resources.nosound;

        /// <summary>
        /// Both message objects write to the same err.log in the executable's folder. They differ
        /// only in the two flags, and the error variant is the one used for every startup warning
        /// below.
        /// </summary>
        DorteRa.Core.ApplicationMessage _message = new DorteRa.Core.ApplicationMessage(System.Windows.Forms.Application.StartupPath + "\\err.log", false, false);
        DorteRa.Core.ApplicationMessage _errMessage = new DorteRa.Core.ApplicationMessage(System.Windows.Forms.Application.StartupPath + "\\err.log", true, true);

        /// <summary>
        /// MinValue marks the time as not yet set, so it compares as older than any real timestamp.
        /// </summary>
        DateTime _lastUpdateCheck = DateTime.MinValue;
        List<string> _newTopics = new List<string>();
        DateTime _feedListTime = DateTime.MinValue;
        /// <summary>
        /// Starts as an empty array rather than null, so code can enumerate it before any feed has
        /// been fetched.
        /// </summary>
        RadikoFeedItem[] _feedList = new RadikoFeedItem[0];
        DateTime _lastFeedUpdate = DateTime.MinValue;

        ToolTipTextBox _toolTip = new ToolTipTextBox();

        List<string> _nextRemoveImageList = new List<string>();

        public RadikaForm()
        {
            InitializeComponent();
            // Global exception handlers are attached before settings are read, so failures in the
            // rest of construction and startup are routed to them.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            this.Text = ApplicationMessage.ApplicationVersionTitle;
            this.Icon = _normalIcon;
            // When IgnoreMinimized is set, the saved window state is restored in a mode that skips
            // a saved minimized state.
            if (Settings.IgnoreMinimized) {
                Settings.MainFormSetting.Load(this, DorteRa.Core.FormSetting.WindowStateMode.IgnoreMinimized);
            } else {
                Settings.MainFormSetting.Load(this);
            }
            TopMost = Settings.TopMost;
        }

        void RadikaForm_Load(object sender, EventArgs e)
        {
            #region .NETチェック
            // Every environment check below is skipped when StartUpCheck is off; the checks only
            // report problems and never stop startup.
            if (Settings.StartUpCheck) {
                try
                {
                    int rNetVer;

                    // If the .NET 3.5 setup key is missing, OpenSubKey returns null and the
                    // GetValue call throws. The outer catch then shows the same warning, so a
                    // missing key and a wrong value end the same way.
                    rNetVer = (int)Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v3.5", false).GetValue("Install", 0);

                    if (rNetVer != 1)
                    {
                        _errMessage.Message(".NET Framework3.5SP1がインストールされているか確認が取れません。\r\n正常な動作が出来ない可能性があります。\r\n.NET Framework3.5SP1をインストールしてください。");

                        // Failure to open the download page is swallowed; the warning has already
                        // been shown.
                        try
                        {
                            System.Diagnostics.Process.Start("http://www.microsoft.com/downloads/details.aspx?familyid=ab99342f-5d1a-413d-8319-81da479ab0d7&displaylang=ja");
                        }
                        catch
                        {
                        }
                    }

                    // Reads the service-pack value from the same key. A machine with Install = 1
                    // but SP = 0 passes the first check and warns here.
                    rNetVer = (int)Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v3.5", false).GetValue("SP", 0);

                    if (rNetVer != 1)
                    {
                        _errMessage.Message(".NET Framework3.5SP1がインストールされているか確認が取れません。\r\n正常な動作が出来ない可能性があります。\r\n.NET Framework3.5SP1をインストールしてください。");

                        try
                        {
                            System.Diagnostics.Process.Start("http://www.microsoft.com/downloads/details.aspx?familyid=ab99342f-5d1a-413d-8319-81da479ab0d7&displaylang=ja");
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    _errMessage.Message(".NET Framework3.5SP1がインストールされているか確認が取れません。\r\n正常な動作が出来ない可能性があります。\r\n.NET Framework3.5SP1をインストールしてください。", ex);

                    try
                    {
                        System.Diagnostics.Process.Start("http://www.microsoft.com/downloads/details.aspx?familyid=ab99342f-5d1a-413d-8319-81da479ab0d7&displaylang=ja");
                    }
                    catch
                    {
                    }
                }

                try
                {
                    // Creating each built-in plugin by its GUID tests that plugin loading works
                    // for the executable and for the assemblies holding the built-in plugins. Only
                    // AssemblyPluginLoaderException is caught, so other exception types propagate
                    // out of Load.
                    AssemblyPluginLoader<IAMFWriterPlugin>.CreatePluginInstance(Application.ExecutablePath, typeof(AACAMF_To_M4AWriterPlugin).GUID);
                }
                catch (AssemblyPluginLoaderException ex)
                {
                    _errMessage.Message("内蔵出力プラグイン読み込みテスト失敗しました。\r\n正常に動作できない可能性があります。", ex);
                }

                try
                {
                    AssemblyPluginLoader<IRadioProgramGeterPlugin>.CreatePluginInstance(System.Reflection.Assembly.GetAssembly(typeof(TBSProgramGeterPlugin)).Location, typeof(TBSProgramGeterPlugin).GUID);
                }
                catch (AssemblyPluginLoaderException ex)
                {
                    _errMessage.Message("内蔵番組情報プラグイン読み込みテスト失敗しました。\r\n正常に動作できない可能性があります。", ex);
                }

                try
                {
                    AssemblyPluginLoader<DorteRa.Scheduler.ISchedulePlugin>.CreatePluginInstance(System.Reflection.Assembly.GetAssembly(typeof(WeeklySchedulePlugin)).Location, typeof(WeeklySchedulePlugin).GUID);
                }
                catch (AssemblyPluginLoaderException ex)
                {
                    _errMessage.Message("内蔵スケジュールプラグイン読み込みテスト失敗しました。\r\n正常に動作できない可能性があります。", ex);
                }
            }
            #endregion
            #region 初回起動時Wizard
            // An empty LastVersion means no earlier run stored a version. The wizard is queued
            // with BeginInvoke, so it runs after Load returns and the window exists.
            if (string.IsNullOrEmpty(Settings.LastVersion)) {
                BeginInvoke(new MethodInvoker(() => InitializeWizard()));
            }
            #endregion

            // Overwritten right after the check, so the wizard is queued only while the stored
            // version is empty.
            Settings.LastVersion = ApplicationMessage.ApplicationVersion;
            // A window whose restored state is minimized is hidden, which leaves only the tray
            // icon visible.
            if (System.Diagnostics.Process.GetCurrentProcess().StartInfo.WindowStyle == ProcessWindowStyle.Normal
                && WindowState == FormWindowState.Minimized) {
                Visible = false;
            }
            notifyIcon_Main.Icon = this.Icon;
            notifyIcon_Main.Visible = true;
            notifyIcon_Main.Text = ApplicationMessage.ApplicationVersionTitle;

            // Load must run before the copying below. The station index check further down reads
            // App.Stations, which needs the loaded list.
            App.Load();
            DorteRa.Scheduler.BaseRadioProgramSchedule.DeleteMode = this.Settings.KeywordScheduleDeleteMode;
            App.MaxConnectionCount = Settings.MaxConnectionCount;
            App.GetProgramWaitTime = Settings.GetProgramWaitTime;
            App.PriorityMode = Settings.PriorityMode;
            App.SWFPath = Settings.SWFPath;
            App.AuthKeyPath = Settings.AuthKeyPath;
            App.FileNameMacro = Settings.FileNameMacro;
            App.ShowChildProcessWindow = Settings.ShowChildProcessWindow;
            App.UserAgent = Settings.UserAgent;

            App.ScheduleFileNameMacro = Settings.ScheduleFileNameMacro;
            App.FileNameMax = Settings.FileNameMax;
            App.SaveDirectory = Settings.SaveDirectory;
            App.SuspendMarginSecond = Settings.SuspendMargin;
            App.MarginSecond = Settings.StartMargin;
            App.CompleteMarginSecond = Settings.StopMargin;
            App.SplitMinute = Settings.SplitMinute;
            App.FileNameNumberDigits = Settings.FileNameNumberDigits;
            // The completion action is copied only when saving it is enabled; otherwise the app
            // keeps whatever value it already holds.
            if (Settings.SaveCompleteAction) {
                App.ScheduleCompleteAction = Settings.CompleteAction;
            }
            App.CompleteCommandFile = Settings.CompleteCommandFile;
            App.CompleteCommandArgs = Settings.CompleteCommandArgs;
            App.RecordingPluginID = Settings.RecordingPluginID;
            App.RecordingPluginSetting = Settings.RecordingPluginStteng;
            App.LoopbackRecordingPluginID = Settings.LoopbackRecordingPluginID;
            App.LoopbackRecordingPluginSetting = Settings.LoopbackRecordingPluginStteng;

            App.PlayBufferMilliSeconds = Settings.PlayBufferMilliSeconds;
            App.PlayDevice = Settings.PlayDevice;
            App.SoundAPI = Settings.SoundAPI;
            App.TimeoutSeconds = Settings.TimeoutSeconds;
            App.MaxRetry = Settings.MaxRetryCount;
            App.RecordingPriority = Settings.RecordingPriority;
            App.RetryIntervalSeconds = Settings.RetryIntervalSeconds;
            App.PlayVolume = Settings.PlayVolume;
            App.PlayVolumeBoost = Settings.PlayVolumeBoost;
            App.PlayEqualizerValues = Settings.PlayEqualizerValues;

            App.SharedConnection = Settings.SharedConnection;
            // A saved index outside the current station list, for example 12 with only 10
            // stations, is ignored and leaves the app's selection unchanged.
            if (Settings.SelectedStationIndex < App.Stations.Count && Settings.SelectedStationIndex >= 0) {
                App.SelectedStation = App.Stations[Settings.SelectedStationIndex];
            }

            App.DefaultTitle = this.Settings.DefaultTitle;
            App.DefaultArtist = this.Settings.DefaultArtist;
            App.DefaultAlbum = this.Settings.DefaultAlbum;
            App.DefaultGenre = this.Settings.DefaultGenre;
            App.DefaultComment = this.Settings.DefaultComment;
            App.DefaultImage = Settings.DefaultImage;
            // Handlers are attached after the configuration values are set, so events fired while
            // those values are applied are not handled here.
            App.Error += App_Error;
            App.Message += App_Message;
            App.ScheduleCompleteActionExecuting += App_CompleteActionExecuting;
            App.ResumeCauseUpdated += App_ResumeCauseUpdated;

            App.CompleteActionCancelMinute = Settings.CompleteActionCancelMinute;
            // The saved list is copied into a new array, so later edits to the settings list do
            // not change what the app holds.
            App.CompleteActionCancelProcess = Settings.CompleteActionCancelProcess.ToArray();

            App.ProgramUpdateSchedule = Settings.ProgramUpdateSchedule;
            App.ProgramUpdateScheduleTime = Settings.ProgramUpdateScheduleTime;
            App.ProgramUpdateScheduleSeconds = Settings.KeywordScheduleUpdateSeconds;
            App.PlayScheduleAutoStop = Settings.PlayScheduleAutoStop;
            App.Scheduler.OverlapScheduleCancel = Settings.OverlapScheduleCancel;
            App.Scheduler.OverlapScheduleCancelMode = Settings.OverlapScheduleCancelMode;
            App.OpenPort = Settings.OpenPort;
            App.Authentication = Settings.Authentication;
            App.WebUserName = Settings.WebUserName;
            App.WebPassword = Settings.WebPassword;
            App.LocalHostOnly = Settings.LocalHostOnly;
            App.LocalHostNonAuth = Settings.LocalHostNonAuth;

            // The station image list is sized from the saved header size before the columns are
            // added.
            CreateStationImgeList(Settings.StationList_HederSize.Width, Settings.StationList_HederSize.Height);
            this.listView_Stations.Columns.Add("Station", "局", 150);
            this.listView_Stations.Columns.Add("Program", "番組", 400);
            this.listView_Stations.Columns.Add("DJ", "パーソナリティー", 200);
            this.listView_Stations.Columns.Add("Comment", "コメント", 500);

            // The saved column entries are applied in two passes, widths first and then display
            // order. Names with no matching column are skipped in both passes.
            foreach (var x in Settings.StationColumnSettings) {
                if (listView_Stations.Columns.ContainsKey(x.Name)) {
                    listView_Stations.Columns[x.Name].Width = x.Width;
                }
            }
            {
                // Display order follows the saved list, counting only names that exist. For
                // example, a saved list of DJ, Old, Station gives DJ index 0 and Station index 1,
                // because Old is skipped without using up an index.
                int index = 0;
                foreach (var x in Settings.StationColumnSettings) {
                    if (listView_Stations.Columns.ContainsKey(x.Name)) {
                        listView_Stations.Columns[x.Name].DisplayIndex = index++;
                    }
                }
            }
            this.listView_Task.Columns.Add("FileName", "ファイル名", 200);
            this.listView_Task.Columns.Add("TunerName", "チューナ名", 200);
            this.listView_Task.Columns.Add("Begin", "開始時刻", 200);
            this.listView_Task.Columns.Add("End", "終了時刻", 200);
            this.listView_Task.Columns.Add("Time", "録音時間", 60);
            this.listView_Task.Columns.Add("FileSize", "ファイルサイズ", 90);
            this.listView_Task.Columns.Add("State", "状態", 110);
            this.listView_Task.Columns.Add("Reconnect", "接続試行数", 70);
            this.listView_Task.Columns.Add("Speed", "速度", 70);
            this.listView_Task.Columns.Add("Message", "メッセージ", 500);
            foreach (var x in Settings.TaskListColumnSettings) {
                if (listView_Task.Columns.ContainsKey(x.Name)) {
                    listView_Task.Columns[x.Name].Width = x.Width;
                }
            }
            // The sort column and order are restored after the columns exist, so the saved index
            // refers to the columns just added.
            this.listView_Task.SortColumnIndex = Settings.TaskSortColumnIndex;
            this.listView_Task.SortOrder = Settings.TaskSortOrder;
            {
                int index = 0;
                foreach (var x in Settings.TaskListColumnSettings) {
                    if (listView_Task.Columns.ContainsKey(x.Name)) {
                        listView_Task.Columns[x.Name].DisplayIndex = index++;
                    }
                }
            }
            {
                // Each schedule list gets its own image list. Image 0 is the empty checkbox and
                // image 1 the checked one, and magenta pixels are drawn as transparent.
                listView_Schedule.SmallImageList = new ImageList();
                listView_Schedule.SmallImageList.TransparentColor = Color.Magenta;
                listView_Schedule.SmallImageList.Images.Add(Resources.NonCheckBox);
                listView_Schedule.SmallImageList.Images.Add(Resources.CheckBox);
            }

            this.listView_Schedule.Columns.Add("ScheduleName", "スケジュール名", 150);
            this.listView_Schedule.Columns.Add("Priority", "優先度", 30);
            this.listView_Schedule.Columns.Add("Recording", "録音予約", 26);
            this.listView_Schedule.Columns.Add("Preview", "聴取予約", 26);
            this.listView_Schedule.Columns.Add("Next", "次回", 100);
            this.listView_Schedule.Columns.Add("InstanceCount", "活動数", 50);
            this.listView_Schedule.Columns.Add("ScheduleType", "タイプ", 200);
            this.listView_Schedule.Columns.Add("State", "ステート", 50);

            // Widths are restored the same way as for the other lists; the second condition
            // repeats the first.
            foreach (var x in Settings.ScheduleListColumnSettings) {
                if (listView_Schedule.Columns.ContainsKey(x.Name) &&
                    listView_Schedule.Columns.ContainsKey(x.Name)) {
                    listView_Schedule.Columns[x.Name].Width = x.Width;
                }
            }
            this.listView_Schedule.SortColumnIndex = Settings.ScheduleSortColumnIndex;
            this.listView_Schedule.SortOrder = Settings.ScheduleSortOrder;
            {
                int index = 0;
                foreach (var x in Settings.ScheduleListColumnSettings) {
                    if (listView_Schedule.Columns.ContainsKey(x.Name)) {
                        listView_Schedule.Columns[x.Name].DisplayIndex = index++;
                    }
                }
            }

            {
                // Same two checkbox images as the schedule list, in the same order, so image
                // indexes mean the same thing in both lists.
                listView_ScheduleInstance.SmallImageList = new ImageList();
                listView_ScheduleInstance.SmallImageList.TransparentColor = Color.Magenta;
                listView_ScheduleInstance.SmallImageList.Images.Add(Resources.NonCheckBox);
                listView_ScheduleInstance.SmallImageList.Images.Add(Resources.CheckBox);
            }
            this.listView_ScheduleInstance.Columns.Add("Name", "名前", 150);
            this.listView_ScheduleInstance.Columns.Add("State", "状態", 50);
            this.listView_ScheduleInstance.Columns.Add("RemainingTime", "残り", 70);
            this.listView_ScheduleInstance.Columns.Add("Next", "開始", 200);
            this.listView_ScheduleInstance.Columns.Add("End", "終了", 200);
            this.listView_ScheduleInstance.Columns.Add("Time", "録音時間", 60);
            foreach (var x in Settings.ScheduleInstanceColumnSettings) {
                if (listView_ScheduleInstance.Columns.ContainsKey(x.Name)) {
                    listView_ScheduleInstance.Columns[x.Name].Width = x.Width;
                }
            }
            this.listView_ScheduleInstance.SortColumnIndex = Settings.ScheduleInstanceSortColumnIndex;
            this.listView_ScheduleInstance.SortOrder = Settings.ScheduleInstanceSortOrder;
            {
                int index = 0;
                foreach (var x in Settings.ScheduleInstanceColumnSettings) {
                    if (listView_ScheduleInstance.Columns.ContainsKey(x.Name)) {
                        listView_ScheduleInstance.Columns[x.Name].DisplayIndex = index++;
                    }
                }
            }
            // Assigning a splitter distance the current layout cannot hold throws; the error is
            // ignored, and the designer's distance stays.
            try {
                splitContainer1.SplitterDistance = Settings.ScheduleListSpliterLength;
            } catch {
            }

            _keyBindManager = new KeyBindManager();
            // Tray-icon clicks become key-bind triggers. Plain right click is not among the flags,
            // so it does not reach the key-bind manager.
            _keyBindManager.Plugins.Add(new NotifyIconListenerPlugin(notifyIcon_Main,
                NotifyIconEventFlag.LeftClick|
                NotifyIconEventFlag.LeftDoubleClick|
                NotifyIconEventFlag.RightDoubleClick|
                NotifyIconEventFlag.MiddleClick|
                NotifyIconEventFlag.MiddleDoubleClick|
                NotifyIconEventFlag.XButton1Click|
                NotifyIconEventFlag.XButton1DoubleClick|
                NotifyIconEventFlag.XButton2Click|
                NotifyIconEventFlag.XButton2DoubleClick, this));
            _keyBindManager.KeyPressed += _keyBindManager_KeyPressed;
            // Each action is registered by a string ID. Saved key binds below refer to actions by
            // these IDs, so renaming an ID breaks existing saved bindings.
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("VolumeUp", "音量を上げる", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("VolumeDown", "音量を下げる", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("MuteOn", "ミュートON", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("MuteOff", "ミュートOFF", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("Mute", "ミュート切り替え", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("Preview", "プレビュー切り替え", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("PreviewOn", "プレビューON", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("PreviewOff", "プレビューOFF", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("NextChannel", "次のチャンネルに", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("PrevChannel", "前のチャンネルに", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("RecordingStart", "録音開始", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("AllRecordingStop", "すべての録音停止", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("Show", "メインウィンドゥ表示", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("SwitchShow", "メインウィンドゥ表示切り替え", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("Minimized", "メインウィンドゥ非表示", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("ShowProgram", "番組表表示", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("SwitchProgram", "番組表表示切替", this));
            _keyBindManager.BindActions.Add(new DorteRa.Core.KeyBindManager.BindAction("Close", "終了", this));
            // Saved bindings are rebuilt one by one with their enabled flag. Binds are added only
            // after every action is registered.
            foreach (var o in Settings.KeyBind) {
                var bindItem = new DorteRa.Core.KeyBindManager.KeyBind(o.Action, o.TriggerID, o.TriggerParam);
                bindItem.Enabled = o.Enabled;
                _keyBindManager.KeyBinds.Add(bindItem);
            }
            // The manager is enabled only after actions and binds are complete, so no trigger
            // fires against a half-built table.
            _keyBindManager.Enabled = true;

            {
                // Two-way binding: moving the volume slider writes PlayVolume back to the app as
                // the value changes, and app changes move the slider.
                Binding b = new Binding("Value", App, "PlayVolume", false, DataSourceUpdateMode.OnPropertyChanged);
                this.toolStripTrackBar_Volume.DataBindings.Add(b);
            }

            {
                Binding b = new Binding("Text", App, "PlayVolume", true, DataSourceUpdateMode.Never);
                // One-way display binding with formatting enabled. A volume of 7 shows as "音量
                // 007%", because d3 pads the number to three digits.
                b.Format += (sender_, e_) => e_.Value = string.Format("音量 {0:d3}%", (int)e_.Value);
                this.toolStripButtonEx_Volume.DataBindings.Add(b);
                this.toolStripButtonEx_Volume.AutoToolTip = false;

                b = new Binding("ToolTipText", App, "PlayMute", true, DataSourceUpdateMode.Never);
                // The tooltip reads ミュート:ON or ミュート:OFF from the boolean PlayMute.
                // DataSourceUpdateMode.Never keeps the button from writing back to the app.
                b.Format += (sender_, e_) => e_.Value = (bool)e_.Value ? "ミュート:ON" : "ミュート:OFF";
                this.toolStripButtonEx_Volume.DataBindings.Add(b);
            }
            {
                // The play button's checked state only mirrors IsPlaying; clicking it does not
                // change playback through this binding.
                Binding b = new Binding("Checked", App, "IsPlaying", false, DataSourceUpdateMode.Never);
                this.toolStripButton_PlayStart.DataBindings.Add(b);
            }
            {
                Binding b = new Binding("Checked", App, "PlayMute", false, DataSourceUpdateMode.Never);
                this.toolStripButtonEx_Volume.DataBindings.Add(b);
            }
            // The saved tab index is assigned directly, with no range check.
            tabControl_Main.SelectedIndex = Settings.SelectedTabIndex;
            UpdateList();
            // Three timers start here: the main timer every second, the sub timer every 300000 ms
            // (five minutes), and the level timer every 100 ms.
            timer_Main.Interval = 1000;
            timer_Main.Start();
            timer_Sub.Interval = 300000;
            timer_Sub.Start();
            timer_Level.Interval = 100;
            timer_Level.Start();
            // The scheduler is switched on only after the lists are filled and the timers are
            // running.
            App.Scheduler.Enabled = true;

            App.RatingURL = Settings.RatingURL;
            App.EnabledRatingUpdate = Settings.EnabledRatingUpdate;

            App.EnabledWebInterface = Settings.EnabledWebInterface;
            // Marks startup as complete. The preview resume below runs after this flag is set.
            _initialized = true;

            // Resume restores the saved playing state, Preview always starts playback, and any
            // other mode leaves playback off.
            switch (Settings.ResumeMode) {
                default:
                    break;
                case PreviewResumeMode.Resume:
                    Preview(Settings.IsPlay);
                    break;
                case PreviewResumeMode.Preview:
                    Preview(true);
                    break;
            }
        }
    }
}
