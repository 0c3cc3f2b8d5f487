using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DorteRa.Core;
using DorteRa.Core.Radio;
using DorteRa.Scheduler;

namespace radika
{
    /// <summary>
    /// RadikaSetting.xml。局とチューナーの一覧(RadikaApp.Load/Saveが読み書きする)
    /// </summary>
    public class RadikaAppSettings
    {
        public RadikaAppSettings()
        {
            // Starts with no stations rather than null.
            Stations = new RadikaStationSetting[0];
            // First start: the network tuners that the station wizard hands its Hukkou and NHK stations to.
            Tuners = new ITunerDevicePlugin[] { new RadikoTunerDevicePlugin(), new HukkouRadikoTunerDevicePlugin(), new NHKTunerSmartFonDevicePlugin(), new SimulRadioTunerDevicePlugin() }
                .Select(x => new RadikaTunerSetting(x)).ToArray();
        }

        public RadikaStationSetting[] Stations { get; set; }

        /// <summary>
        /// チューナーの優先順
        /// </summary>
        public RadikaTunerSetting[] Tuners { get; set; }
    }

    /// <summary>
    /// RadikaScheduleSetting.xml。スケジュールの一覧
    /// </summary>
    public class RadikaScheduleSettings
    {
        public RadikaScheduleSettings()
        {
            Schedule = new RadikaScheduleSetting[0];
        }

        public RadikaScheduleSetting[] Schedule { get; set; }
    }

    /// <summary>
    /// 保存された局
    /// </summary>
    public class RadikaStationSetting
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public string ImageFilePath { get; set; }

        /// <summary>
        /// 番組情報取得プラグインのGuid。無ければGuid.Empty
        /// </summary>
        public Guid GeterPluginID { get; set; }

        /// <summary>
        /// 番組情報取得プラグインに渡す局の引数
        /// </summary>
        public string Option { get; set; }

        /// <summary>
        /// Stations read back from the settings file are built with this constructor.
        /// </summary>
        public RadikaStationSetting()
        {
        }

        public RadikaStationSetting(RadikaStation station)
        {
            if (station == null)
            {
                throw new ArgumentNullException("station");
            }
            Name = station.Name;
            ID = station.ID;
            ImageFilePath = station.ImageFilePath;
            GeterPluginID = station.Station.GeterPluginID;
            Option = station.Station.Option;
        }

        /// <summary>
        /// 局を作る。名前が無ければnull
        /// </summary>
        public RadikaStation Create()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return null;
            }
            // An empty ID is passed to the station as null.
            RadikaStation station = new RadikaStation(Name, string.IsNullOrEmpty(ID) ? null : ID);
            station.ImageFilePath = ImageFilePath;
            // Guid.Empty means no getter plugin, so nothing is assigned.
            if (GeterPluginID != Guid.Empty)
            {
                // 読み込めないプラグインならGeterはnullのまま
                station.Station.GeterPluginID = GeterPluginID;
            }
            station.Station.Option = Option;
            return station;
        }
    }

    /// <summary>
    /// 保存されたチューナー(プラグインのGuidと設定テキスト)
    /// </summary>
    public class RadikaTunerSetting
    {
        public Guid PluginID { get; set; }
        public string Setting { get; set; }

        /// <summary>
        /// Tuners read back from the settings file are built with this constructor.
        /// </summary>
        public RadikaTunerSetting()
        {
        }

        public RadikaTunerSetting(ITunerDevicePlugin plugin)
        {
            if (plugin == null)
            {
                throw new ArgumentNullException("plugin");
            }
            PluginID = plugin.Guid;
            Setting = plugin.Setting;
        }

        /// <summary>
        /// プラグインを作って設定を戻す。プラグインが無い・設定が読めないときはnull
        /// </summary>
        public ITunerDevicePlugin Create()
        {
            // Entries with no plugin ID give nothing to create.
            if (PluginID == Guid.Empty)
            {
                return null;
            }
            try
            {
                // Only CheckedException is turned into null. Other exceptions propagate.
                return BaseTunerDevicePlugin.CreatePlugin(PluginID, Setting);
            }
            catch (CheckedException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// 保存されたスケジュール。スケジュールはプラグインのGuidとSerialize()のテキストで戻す。
    /// IsSaveInstanceのスケジュールは完了していないインスタンスも保存する
    /// </summary>
    public class RadikaScheduleSetting
    {
        public string Name { get; set; }
        public int Priority { get; set; }
        public bool Enabled { get; set; }
        public RadikaScheduleOption Option { get; set; }
        public Guid PluginID { get; set; }
        public string ScheduleSetting { get; set; }

        /// <summary>
        /// ScheduleInstance.SettingText
        /// </summary>
        public string[] Instances { get; set; }

        public RadikaScheduleSetting()
        {
            // These defaults apply to a schedule that is created here or read without those
            // values. Enabled starts true, and Instances starts empty rather than null.
            Enabled = true;
            Instances = new string[0];
        }

        public RadikaScheduleSetting(RegisterSchedule reg)
            : this()
        {
            if (reg == null)
            {
                throw new ArgumentNullException("reg");
            }
            Name = reg.Name;
            Priority = reg.Priority;
            Enabled = reg.Enabled;
            // A Tag of any other type saves a null Option.
            Option = reg.Tag as RadikaScheduleOption;
            // A schedule that cannot be serialized keeps PluginID empty, so Create returns null
            // for it and it is not restored.
            ISchedule_Serializable s = reg.Schedule as ISchedule_Serializable;
            if (s != null)
            {
                PluginID = s.Guid;
                ScheduleSetting = s.Serialize();
                if (s.IsSaveInstance)
                {
                    // Completed instances are dropped, so only pending or running ones come back.
                    Instances = reg.InstanceList
                        .Where(x => x.State != ScheduleState.Completed)
                        .Select(x => x.SettingText)
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// スケジュールを作る。保存できないスケジュールだった・プラグインが無い・設定が読めないときはnull
        /// </summary>
        public RegisterSchedule Create(Scheduler scheduler, Scheduler.SchedulePluginCollection plugins)
        {
            if (scheduler == null)
            {
                throw new ArgumentNullException("scheduler");
            }
            if (plugins == null)
            {
                throw new ArgumentNullException("plugins");
            }
            if (PluginID == Guid.Empty)
            {
                return null;
            }
            // A schedule whose plugin is no longer present is skipped.
            ISchedulePlugin plugin = plugins.Get(PluginID);
            if (plugin == null)
            {
                return null;
            }
            ISchedule_Serializable schedule;
            try
            {
                // ParamText is set right before CreateSchedule, since the plugin object may be
                // shared by several saved schedules.
                plugin.ParamText = ScheduleSetting;
                schedule = plugin.CreateSchedule();
            }
            catch (CheckedException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            if (schedule == null)
            {
                return null;
            }
            RegisterSchedule reg = new RegisterSchedule(scheduler, schedule, Priority, Option);
            reg.Name = Name;
            reg.Enabled = Enabled;
            // Instances comes from the file and may be null there.
            if (Instances != null)
            {
                foreach (string text in Instances)
                {
                    if (string.IsNullOrEmpty(text))
                    {
                        continue;
                    }
                    // Each instance is added on its own, so one unreadable text drops only itself.
                    try
                    {
                        // 終わっているインスタンスは追加されない
                        reg.AddNewInstance(text, null);
                    }
                    catch (CheckedException)
                    {
                    }
                }
            }
            return reg;
        }
    }

    /// <summary>
    /// スケジュールのRadika側の設定(RegisterSchedule.Tag)。Enable*がfalseの項目はアプリの既定値を使う
    /// </summary>
    public class RadikaScheduleOption
    {
        /// <summary>
        /// 局名
        /// </summary>
        public string Station { get; set; }
        public bool IsRecording { get; set; }
        public bool IsPlaying { get; set; }

        public bool EnableTitle { get; set; }
        public string Title { get; set; }
        public bool EnableArtist { get; set; }
        public string Artist { get; set; }
        public bool EnableAlbum { get; set; }
        public string Album { get; set; }
        public bool EnableGenre { get; set; }
        public string Genre { get; set; }
        public bool EnableComment { get; set; }
        public string Comment { get; set; }
        public bool EnableImage { get; set; }
        public string Image { get; set; }

        /// <summary>
        /// 次の録音のトラック番号。nullならトラック番号を付けない
        /// </summary>
        public int? Track { get; set; }

        /// <summary>
        /// 保存先のディレクトリ(マクロ可)。空ならアプリの保存先
        /// </summary>
        public string SaveDirectory { get; set; }

        /// <summary>
        /// このスケジュールの完了後の動作。Nonならアプリの設定
        /// </summary>
        public CompleteAction CompleteAction { get; set; }
    }

    /// <summary>
    /// スケジュールのインスタンスごとのデータ(ScheduleInstance.Tag)
    /// </summary>
    public class ScheduleInstanceParam
    {
        /// <summary>
        /// 録音する番組。取得できなければnull
        /// </summary>
        public RadioProgram Program { get; set; }

        /// <summary>
        /// このインスタンスのトラック番号
        /// </summary>
        public int? Track { get; set; }

        /// <summary>
        /// このインスタンスが始めたタスク(完了で止める)
        /// </summary>
        public List<RadikaTask> Task { get; private set; }

        public ScheduleInstanceParam()
        {
            // The list is created here because the setter is private, so it is never null.
            Task = new List<RadikaTask>();
        }
    }

    /// <summary>
    /// リストビューの列の設定
    /// </summary>
    public class ColumnSetting
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public int Width { get; set; }

        public ColumnSetting()
        {
        }

        public ColumnSetting(string name, string text, int width)
        {
            Name = name;
            Text = text;
            Width = width;
        }
    }

    /// <summary>
    /// キーバインドの設定。Actionは動作の名前、TriggerIDとTriggerParamはリスナープラグインとその引数
    /// </summary>
    public class KeyBindSetting
    {
        public bool Enabled { get; set; }
        public string Action { get; set; }
        public Guid TriggerID { get; set; }
        public string TriggerParam { get; set; }

        public KeyBindSetting()
        {
        }

        public KeyBindSetting(bool enabled, string action, Guid triggerID, string triggerParam)
        {
            Enabled = enabled;
            Action = action;
            TriggerID = triggerID;
            TriggerParam = triggerParam;
        }
    }
}
