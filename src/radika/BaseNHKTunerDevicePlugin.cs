using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;

using DorteRa.Core;
using DorteRa.Sound;

namespace radika
{
	/// <summary>
	/// NHKサイマルの接続方法
	/// </summary>
	public enum NHKTunerType
	{
		/// <summary>
		/// スマートフォン用のHTTPストリーミング(config.xml → プレイリスト → MPEG2-TS)
		/// </summary>
		SmartFon,
	}

	/// <summary>
	/// NHKサイマルのチューナープラグイン。局名からNHKの局ID(R1, R2, FM)を引き、接続方法に合ったリーダーを作る。
	/// </summary>
	public abstract class BaseNHKTunerDevicePlugin : BaseTunerDevicePlugin
	{
		/// <summary>
		/// 全てのNHKチューナープラグインが接続数を共有する。
		/// </summary>
		public static readonly AMFAudioSharedClient _share = new AMFAudioSharedClient();

		/// <summary>
		/// 局名 → 局ID
		/// </summary>
		private Dictionary<string, string> _stationList = new Dictionary<string, string>();

		public NHKTunerType TunerType { get; private set; }

		protected BaseNHKTunerDevicePlugin(NHKTunerType tunerType)
		{
			TunerType = tunerType;
		}

		public override bool IsDuplicatable
		{
			get { return false; }
		}

		public override PriorityMode PriorityMode
		{
			// The mode lives in the shared client, so setting it on one NHK plugin changes it for
			// all of them.
			get { return _share.PriorityMode; }
			set { _share.PriorityMode = value; }
		}

		/// <summary>
		/// 現在のNHKの接続数
		/// </summary>
		public static int ConnectionCount
		{
			get { return _share.ConnectionCount; }
		}

		public override ITunerDevice CreateTunerDevice(string stationName)
		{
			return new NHKTunerDevice(TunerType, GetStationID(stationName), RadikoTunerDevicePlugin.App);
		}

		public override DialogResult ShowDialog(IWin32Window window, string[] stationNames)
		{
			if (stationNames == null) throw new ArgumentNullException("stationNames");

			HukkouRadikoDialog dialog = new HukkouRadikoDialog(stationNames);
			dialog.StationValueList = _stationList;
			// Only OK replaces the list; Cancel keeps the previous stations.
			if (DialogResult.OK == dialog.ShowDialog(window))
			{
				_stationList = dialog.StationValueList;
				return DialogResult.OK;
			}
			return DialogResult.Cancel;
		}

		protected override NameValueCollection SettingParams
		{
			get
			{
				NameValueCollection ret = new NameValueCollection();
				foreach (KeyValuePair<string, string> kvp in _stationList)
				{
					// One "StationID" value per station as the CSV "name,id". NameValueCollection
					// keeps several values under one key, and they are read back with GetValues.
					ret.Add("StationID", CSVText.ArrayToCSVText(new string[] { kvp.Key, kvp.Value }, true));
				}
				return ret;
			}
			set
			{
				// A loaded setting replaces the whole list.
				_stationList.Clear();
				foreach (string key in value.AllKeys)
				{
					// Prefix match, so keys that only start with "StationID" are read too.
					if (key != null && key.StartsWith("StationID"))
					{
						foreach (string s in value.GetValues(key))
						{
							string[] items = CSVText.CSVToArray(s, StringSplitOptions.RemoveEmptyEntries);
							// RemoveEmptyEntries drops empty fields, so a row without an ID is
							// skipped. A repeated name keeps its last ID.
							if (items.Length > 1)
							{
								_stationList[items[0]] = items[1];
							}
						}
					}
				}
			}
		}

		public string GetStationID(string stationName)
		{
			// An empty name also throws ArgumentNullException.
			if (string.IsNullOrEmpty(stationName)) throw new ArgumentNullException("stationName");
			string ret;
			if (!_stationList.TryGetValue(stationName, out ret))
			{
				throw new TunerDeviceException("指定された局の設定が見つかりませんでした。");
			}
			// A name mapped to an empty ID counts as not set.
			if (string.IsNullOrEmpty(ret))
			{
				throw new TunerDeviceException("指定された局の設定がNULLです。");
			}
			return ret;
		}

		public void AddNewStation(string name, string id)
		{
			if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
			if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
			_stationList[name] = id;
		}
	}

	/// <summary>
	/// NHKサイマルの1局。再生はAACをデコードしてPCMへ、録音は設定された出力プラグイン(AAC)へ書き出す。
	/// </summary>
	public class NHKTunerDevice : BaseNetworkTunerDevice
	{
		private NHKTunerType _tunerType;
		private RadikaApp _app;

		public string StationID { get; private set; }

		public NHKTunerDevice(NHKTunerType tunerType, string stationID, RadikaApp app)
			: base(app.MaxRetry, app.RetryIntervalSeconds)
		{
			if (string.IsNullOrEmpty(stationID)) throw new ArgumentNullException("stationID");
			_tunerType = tunerType;
			StationID = stationID;
			_app = app;
		}

		public override string Title
		{
			get { return "NHKサイマル:" + StationID; }
		}

		protected override IAMFReader CreateReaderCore(int priority)
		{
			try
			{
				switch (_tunerType)
				{
					// The only method; default falls into it, so any other value also uses
					// SmartFon.
					case NHKTunerType.SmartFon:
					default:
						{
							// Copied into locals so that the factory captures these values, not
							// the fields.
							string id = StationID;
							int timeout = _app.TimeoutSeconds * 1000;
							// The key joins type and station, e.g. "nhk-SmartFon:R1", so readers
							// for the same station and method get the same key.
							return BaseNHKTunerDevicePlugin._share.Create("nhk-" + _tunerType + ":" + id,
								() => new NHKHttpStreamingReader(id, timeout), priority, _app.SharedConnection);
						}
				}
			}
			catch (AMFReaderMaxConnectionException e)
			{
				// This catch must precede the base-class catch; C# rejects a derived catch that
				// follows its base.
				throw new TunerDeviceException(e);
			}
			catch (AMFReaderException e)
			{
				throw new TunerDeviceException(e);
			}
		}

		protected override IAMFWriterPlugin CreateWriterPlugin(BasePCMStream pcmStream)
		{
			try
			{
				if (pcmStream != null)
				{
					// Playback: AAC is decoded into the PCM stream instead of going to the
					// recording plugin.
					return new InstantAMFWriterPlugin(new AACAMF_To_ADTSAACWriter(BaseAACAudioDecodeStream.DynamicCreate(pcmStream)));
				}
				IAMFWriterPlugin plugin = RadikoTunerDevicePlugin.CreateWriterPlugin(_app.RecordingPluginID, false);
				plugin.Setting = _app.RecordingPluginSetting;
				return plugin;
			}
			catch (AssemblyPluginLoaderException err)
			{
				throw new TunerDeviceException("出力プラグインが読み込めませんでした。", err);
			}
			catch (AMFWriterException err)
			{
				throw new TunerDeviceException(err);
			}
		}
	}
}
