/*
 * Connects the 復興ラジコ service to the tuner framework. The plugin keeps a map from station name to
 * station ID, edits it through a dialog, persists it through SettingParams and builds a
 * HukkouRadikoTunerDevice for a named station. All instances share one static
 * AMFAudioSharedClient, so priority mode and connection limits apply across them, and devices
 * create their readers through that same client. The capture variant only sets Capture, which each
 * device receives and shows in its title.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;

namespace radika
{
    [Guid("D259EB00-2928-4675-99C7-5DD7417D9384")]
    public class HukkouRadikoTunerDevicePlugin : BaseTunerDevicePlugin
    {
        #region インスタンス変数
        /// <summary>
        /// 全てのHukkouRadikoTunerDevicePluginが扱うRTMPの情報を共有化する。
        /// </summary>
        public static readonly AMFAudioSharedClient _share = new AMFAudioSharedClient();

        public override bool IsDuplicatable
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Keys are station names and values are station IDs, so each name has at most one ID,
        /// while several names may share one ID.
        /// </summary>
        private Dictionary<String, String> _stationList = new Dictionary<string, string>();
        /// <summary>
        /// Stays false unless the capture subclass sets it in its constructor; each created device
        /// is given this value.
        /// </summary>
        public bool Capture
        {
            get;
            protected set;
        }
        #endregion
        #region プロパティ
        /// <summary>
        /// 優先されているプラグインの種類を取得。
        ///</summary>
        public override PriorityMode PriorityMode
        {
            // Reads and writes go to the shared client, so changing the mode on one plugin changes
            // it for every instance.
            get
            {
                return _share.PriorityMode;
            }
            set
            {
                _share.PriorityMode = value;
            }

        }
        /// <summary>
        /// 最大同時接続数を設定する。
        /// </summary>
        public static int MaxConnectionCount
        {
            get
            {
                return _share.MaxConnectionCount;
            }
            set
            {
                _share.MaxConnectionCount = value;
            }
        }
        /// <summary>
        /// 現在のHukkouRadikoTunerDeviceの接続数を取得する。
        /// RTMPでの接続数であり、TunerDeviceの接続数ではないため、
        /// 同時録音した接続数とは一致しない。
        /// </summary>
        public static int ConnectionCount
        {
            get
            {
                return _share.ConnectionCount;
            }

        }
        public override String Title
        {
            get
            {
                return "復興ラジコ";
            }
        }
        public override String Description
        {
            get
            {
                return "復興ラジコの聴取、録音をサポートします。";
            }
        }
        #endregion

        #region 設定処理
        public override DialogResult ShowDialog(IWin32Window window, String[] stationNames)
        {
            if (stationNames == null) throw new ArgumentNullException("stationNames");

            String[] names;
            // The application's station list is locked while its names are copied, so the dialog
            // works on a snapshot.
            lock (RadikoTunerDevicePlugin.App.Stations)
            {
                names = RadikoTunerDevicePlugin.App.Stations.Select(x => x.Name).ToArray();
            }
            HukkouRadikoDialog dialog = new HukkouRadikoDialog(names);
            dialog.StationValueList = _stationList;
            // On OK the dialog's dictionary replaces the current map; any other result leaves the
            // map unchanged and reports Cancel.
            if (DialogResult.OK == dialog.ShowDialog(window))
            {
                _stationList = dialog.StationValueList;
                return DialogResult.OK;
            }
            else
            {
                return DialogResult.Cancel;
            }

        }

        protected override System.Collections.Specialized.NameValueCollection SettingParams
        {
            get
            {
                // Each entry is written under the repeated key StationID as a two-field CSV of
                // name then ID, so name Foo with ID ABC becomes one value holding Foo and ABC.
                NameValueCollection ret = new NameValueCollection();
                foreach (KeyValuePair<String, String> kvp in _stationList)
                {
                    ret.Add("StationID", CSVText.ArrayToCSVText(new String[] { kvp.Key, kvp.Value }, true));
                }
                return ret;
            }
            set
            {
                // The map is cleared first, so stations missing from the stored settings are
                // dropped.
                _stationList.Clear();
                foreach (string key in value.AllKeys)
                {
                    // A key station_ABC carries ID ABC after the eight-character prefix, and its
                    // values are station names; Dictionary.Add throws if a name appears twice.
                    if (key.StartsWith("station_"))
                    {
                        String stationID = key.Substring(8);
                        foreach (String name in value.GetValues(key))
                        {
                            _stationList.Add(name, stationID);
                        }
                    }
                }
                // StationID entries are read second and assigned by indexer, so they override a
                // station_ entry for the same name. Values that split into fewer than two
                // non-empty CSV fields are skipped.
                foreach (string key in value.AllKeys)
                {
                    if (key.StartsWith("StationID"))
                    {
                        foreach (string s in value.GetValues(key))
                        {
                            String[] items = CSVText.CSVToArray(s, StringSplitOptions.RemoveEmptyEntries);
                            if (items.Length > 1)
                            {
                                _stationList[items[0]] = items[1];
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region 製造元
        public override ITunerDevice CreateTunerDevice(String stationName)
        {
            // GetStationID throws for an unknown name, so no device is built for a station that is
            // not configured.
            return new HukkouRadikoTunerDevice(Capture, GetStationID(stationName), RadikoTunerDevicePlugin.App);
        }
        #endregion
        /// <summary>
        /// Throws TunerDeviceException both when the name has no entry and when its stored ID is
        /// null or empty.
        /// </summary>
        public String GetStationID(String stationName)
        {
            String ret = null;
            if (!_stationList.TryGetValue(stationName, out ret))
            {
                throw new TunerDeviceException("指定された局の設定が見つかりませんでした。");
            }
            if (String.IsNullOrEmpty(ret))
            {
                throw new TunerDeviceException("指定された局の設定がNULLです。");
            }
            return ret;
        }
        public void AddNewStation(String name, String id)
        {
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (String.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
            // An existing name is overwritten rather than rejected.
            _stationList[name] = id;
        }
    }
    [Guid("8BFBA5D6-E8AE-4848-89C5-E83014C25AC1")]
    public class HukkouRadikoTunerCaptureDevicePlugin : HukkouRadikoTunerDevicePlugin
    {
        public override String Title
        {
            get
            {
                return "復興ラジコ(フック)";
            }
        }
        public override String Description
        {
            get
            {
                return "復興ラジコの聴取、録音をフックによりサポートします。";
            }
        }
        public HukkouRadikoTunerCaptureDevicePlugin()
        {
            Capture = true;
        }
    }

    public class HukkouRadikoTunerDevice : RadikoTunerDevice
    {
        public override String Title
        {
            get
            {
                // For station ABC with capture on, the title reads 復興ラジコ:ABC(フック).
                return String.Format("復興ラジコ:{0}{1}", StationID, Capture ? "(フック)" : "");
            }
        }

        public HukkouRadikoTunerDevice(bool cap, String stationID, RadikaApp app)
            : base(cap, stationID, app)
        {

        }
        public HukkouRadikoTunerDevice(StreamType type, String stationID, RadikaApp app)
            : base(type, stationID, app)
        {
        }
		protected override IAMFReader CreateReaderCore(int priority)
		{
			try
			{
				// Readers come from the plugin's shared client, using the 復興ラジコ player URL and the
				// given priority. Both connection-limit failures and general reader failures are
				// rethrown wrapped in TunerDeviceException.
				return CreateReader<HukkouRadikoTunerDevice>(HukkouRadikoTunerDevicePlugin._share, Type, StationID, RadikoStation.HukkouRadikoPlayerURL, priority);
			}
			catch (AMFReaderMaxConnectionException e)
			{
				throw new TunerDeviceException(e);
			}
			catch (AMFReaderException e)
			{
				throw new TunerDeviceException(e);
			}
		}
	}
}
