/*
 * Defines the base for tuner plug-ins and the two plug-ins built on it. A plug-in's settings
 * round-trip through the Setting text and the SettingParams collection. Creating a device through
 * the interface copies the plug-in's PriorityMode onto it. The static helpers load plug-in
 * instances by GUID or enumerate them. RadikoTunerDevicePlugin keeps its priority mode and
 * connection limits in one static shared client, resolves a station name to an ID through the
 * static App, and creates either capture-mode or normal devices depending on Capture.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

using DorteRa.Core;

namespace radika
{
    public abstract class BaseTunerDevicePlugin:ITunerDevicePlugin
    {
        public virtual bool IsDuplicatable { get { return false; } }
        public abstract string Title { get; }
        public abstract string Description { get; }


        public abstract ITunerDevice CreateTunerDevice(string stationName);

        /// <summary>
        /// Hands the plug-in's PriorityMode to devices of the newer form (CreateReaderCore(int, PriorityMode)).
        /// </summary>
        ITunerDevice ITunerDevicePlugin.CreateTunerDevice(string stationName)
        {
            // The interface call goes through here, so callers of ITunerDevicePlugin always get
            // the mode copied onto devices derived from BaseTunerDevice; other device types are
            // returned untouched.
            ITunerDevice device = CreateTunerDevice(stationName);
            BaseTunerDevice b = device as BaseTunerDevice;
            if (b != null)
            {
                b.PriorityMode = PriorityMode;
            }
            return device;
        }

        public abstract DialogResult ShowDialog(IWin32Window window, string[] stationNames);
        private PriorityMode _priorityMode = PriorityMode.SubsequentPriority;
        public virtual PriorityMode PriorityMode { set { _priorityMode = value; } get { return _priorityMode; } }

        /// <summary>
        /// True for a device of this machine (sound card, tuner), false for a network service.
        /// </summary>
        public virtual bool IsLocal { get { return false; } }
        /// <summary>
        /// Stations the plug-in offers without setting.
        /// </summary>
        public virtual RadioStation[] DefaultStations { get { return new RadioStation[0]; } }
        /// <summary>
        /// By default, there is no default station, so this always throws.
        /// </summary>
        public virtual ITunerDevice CreateDefaultTunerDevice(string stationName)
        {
            throw new TunerDeviceException("デフォルト局がありません。");
        }

        /// <summary>
        /// An empty GUID is rejected, and a loader failure is rethrown as TunerDeviceException with
        /// the original as its inner exception. The setting text is applied right after loading.
        /// </summary>
        public static ITunerDevicePlugin CreatePlugin(Guid guid, string setting)
        {
            if (guid == Guid.Empty)
            {
                throw new ArgumentNullException("guid");
            }
            try
            {
                ITunerDevicePlugin o = AssemblyPluginLoader<ITunerDevicePlugin>.CreatePluginInstanceDirectory(guid);
                o.Setting = setting;
                return o;
            }
            catch (AssemblyPluginLoaderException err)
            {
                throw new TunerDeviceException("Tunerプラグインが生成できませんでした。", err);
            }
        }

        public static ITunerDevicePlugin[] EnumPlugin()
        {
            return AssemblyPluginLoader<ITunerDevicePlugin>.CreatePluginInstanceDirectory();
        }


        /// <summary>
        /// The base discards what is set and returns null; a plug-in that keeps settings overrides
        /// both accessors.
        /// </summary>
        protected virtual NameValueCollection SettingParams
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public BaseTunerDevicePlugin()
        {
            SettingParams = new System.Collections.Specialized.NameValueCollection();
        }

        /// <summary>
        /// With a [Guid] attribute on the class, this returns that attribute's value, as on the two
        /// plug-ins below.
        /// </summary>
        public Guid Guid
        {
            get
            {
                return GetType().GUID;
            }
        }

        /// <summary>
        /// The parameters are serialised under the section name "TunerSetting", and assigning text
        /// replaces the whole collection.
        /// </summary>
        public string Setting
        {
            get
            {
                return PluginSetting.ParamToParamText("TunerSetting", SettingParams);
            }
            set
            {
                SettingParams = PluginSetting.ParamTextToParam(value);
            }
        }


    }

    [Guid("19EC3CDC-0EE1-4acf-9E00-1880DC22C8F1")]
    public class RadikoTunerDevicePlugin:BaseTunerDevicePlugin
    {
        /// <summary>
        /// Static, so the priority mode and the connection counts are shared by every instance of
        /// this plug-in and its capture subclass.
        /// </summary>
        public static readonly AMFAudioSharedClient _share = new AMFAudioSharedClient();

        public override bool IsDuplicatable{get{return false;}}
        public bool Capture { get; protected set; }
        /// <summary>
        /// Reads and writes go to the shared client, so setting the mode on one instance changes it
        /// for all of them.
        /// </summary>
        public override PriorityMode PriorityMode
        {
            get
            {
                return _share.PriorityMode;
            }
            set
            {
                _share.PriorityMode = value;
            }
        }
        public static int MaxConnectionCount {
            get { return _share.MaxConnectionCount; }
            set { _share.MaxConnectionCount = value; }
        }
        public static int ConnectionCount
        {
            get { return _share.ConnectionCount; }
        }

        /// <summary>
        /// When radikocap is true, the PCM packet writer plug-in type is loaded; otherwise, the AAC
        /// packet writer type is loaded.
        /// </summary>
        public static IAMFWriterPlugin CreateWriterPlugin(Guid guid,bool radikocap)
        {
            if (radikocap)
            {
                return
                    DorteRa.Core.AssemblyPluginLoader<IAMFPCMPacketWriterPlugin>
                    .CreatePluginInstanceDirectory(guid);
            }
            else
            {
                return
                    DorteRa.Core.AssemblyPluginLoader<IAMFAACPacketWriterPlugin>
                    .CreatePluginInstanceDirectory(guid);
            }
        }
        public static IAMFWriterPlugin[] CreateWriterPlugin(bool radikocap)
        {
            if (radikocap)
            {
                return
                    DorteRa.Core.AssemblyPluginLoader<IAMFPCMPacketWriterPlugin>
                    .CreatePluginInstanceDirectory();
            }
            else
            {
                return
                    DorteRa.Core.AssemblyPluginLoader<IAMFAACPacketWriterPlugin>
                    .CreatePluginInstanceDirectory();
            }
        }

        public static RadikaApp App { get; set; }

        public override string Title
        {
            get { return "ラジコ"; }
        }
        public override string Description
        {
            get { return "ラジコの聴取、録音をサポートします。"; }
        }
        public override DialogResult ShowDialog(IWin32Window window, string[] stationNames)
        {
            return DialogResult.OK;
        }

        /// <summary>
        /// App must be assigned before any device is created. The device takes this plug-in's
        /// Capture flag and the station's ID.
        /// </summary>
        public override ITunerDevice CreateTunerDevice(string stationName)
        {
            if (App == null)
            {
                throw new TunerDeviceException("_appが設定されていません。");
            }

            return new RadikoTunerDevice(Capture, 
                GetStationID(App, stationName),App);
        }
        /// <summary>
        /// Looks the name up in the static App's station list under its lock. It throws for a null
        /// name, an unknown name, or a station whose ID is empty.
        /// </summary>
        public static string GetStationID(RadikaApp app, string stationName)
        {
            if (stationName == null)
            {
                throw new ArgumentNullException("stationName");
            }
            RadikaStation s = null;
            lock (App.Stations)
            {
                s = App.Stations.FirstOrDefault(x => x.Name == stationName);
            }
            if (s == null)
            {
                throw new TunerDeviceException("指定された局が見つかりませんでした。");
            }
            if (string.IsNullOrEmpty(s.ID))
            {
                throw new TunerDeviceException("ラジコIDが設定されていません。");
            }

            return s.ID;
        }
    }

    [Guid("9524E39C-5046-487c-8220-9C8D9C690D52")]
    public class RadikoTunerCaptureDevicePlugin : RadikoTunerDevicePlugin
    {
        public override string Title
        {
            get { return "ラジコ(フック)"; }
        }
        public override string Description
        {
            get { return "ラジコの聴取、録音をフックによりサポートします。"; }
        }
        /// <summary>
        /// Setting Capture makes every device created by this plug-in run in capture mode.
        /// </summary>
        public RadikoTunerCaptureDevicePlugin()
        {
            Capture = true;
        }
    }
}
