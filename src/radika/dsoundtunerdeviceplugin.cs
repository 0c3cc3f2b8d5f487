/*
 * Plugin that records from a DirectSound capture device. It holds the device ID, a per-station
 * setting string, and the IDs and settings of a recording plugin and a radio tuner plugin. These
 * are edited through DSoundTunerDeviceDialog and round-tripped through SettingParams. For a
 * station, CreateTunerDevice checks that station's comma-separated settings and then builds a
 * DSoundTunerDevice. A static registry hands out one AMFAudioSharedClient per device key, each
 * limited to one connection, and the priority mode is held statically so it applies to every
 * plugin instance and every registered client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DorteRa.Sound;
using System.Collections.Specialized;

namespace radika
{
	/// <summary>
	/// Plugin IDs are taken from typeof(T).GUID. This class has no Guid attribute: its GUID
	/// 35CD2E42-5773-409e-B9C8-4A8251E07942 is carried by AudioCaptureTunerDevicePlugin (InnerPlugins_Wave_RM.cs),
	/// which captures the same DirectSound devices through DSoundInputStreamPlugin, so the loader lists only that one.
	/// </summary>
	public class DSoundTunerDevicePlugin : BaseTunerDevicePlugin
	{
		#region static

		/// <summary>
		/// Static, so setting PriorityMode on any instance affects all instances and every client
		/// created later.
		/// </summary>
		private static PriorityMode _priorityMode = PriorityMode.SubsequentPriority;

		/// <summary>
		/// デバイスとURLで同時再生制御/優先度制御を行う
		/// </summary>
		public static readonly Dictionary<string, AMFAudioSharedClient> _share = new Dictionary<string, AMFAudioSharedClient>();

		/// <summary>
		/// _shareのAccess時のロックに使用するオブジェクト。
		/// </summary>
		public static readonly object _share_Guard = new object();

		/// <summary>
		/// 指定されたデバイスの共有クライアントを取得します。
		/// </summary>
		/// <exception cref="ArgumentNullException">deviceがnullです。</exception>
		public static AMFAudioSharedClient GetRMTPAudioSharedClient(string device)
		{
			// An empty device string is rejected the same way as null.
			if (string.IsNullOrEmpty(device)) {
				throw new ArgumentNullException("device");
			}
			AMFAudioSharedClient share = null;

			lock (_share_Guard) {
				if (!_share.TryGetValue(device, out share)) {
					// A new client takes the current shared priority mode and allows only one
					// connection.
					share = _share[device] = new AMFAudioSharedClient();
					share.PriorityMode = _priorityMode;
					share.MaxConnectionCount = 1;
				}
			}
			return share;
		}

		#endregion

		/// <summary>
		/// ゲッターのみ。
		/// </summary>
		public override bool IsDuplicatable { get { return true; } }

		public override string Title { get { return "DirectSoundキャプチャ"; } }

		public override string Description
		{
			get {
				// Computed from the device ID on first access and then cached.
				if (string.IsNullOrEmpty(_description)) {
					_description = GetText(_device);
				}
				return _description;
			}
		}

		private string _description;
		/// <summary>
		/// Empty means no device has been chosen, and CreateTunerDevice refuses to run until one is
		/// set.
		/// </summary>
		private string _device = "";
		private Dictionary<string, string> _stationList = new Dictionary<string, string>();

		protected Guid _recordingPluginID;
		protected string _recordingPluginSetting;
		protected Guid _radioTunerPluginID;
		protected string _radioTunerPluginSetting;

		public DSoundTunerDevicePlugin()
		{
			// By default the recording plugin ID is the GUID of the
			// PCMAMF_To_LameEncodeWriterPlugin type.
			_recordingPluginID = typeof(PCMAMF_To_LameEncodeWriterPlugin).GUID;
		}

		/// <exception cref="ArgumentNullException">stationNamesがnullです。</exception>
		public override DialogResult ShowDialog(IWin32Window window, string[] stationNames)
		{
			if (stationNames == null) {
				throw new ArgumentNullException("stationNames");
			}

			var dialog = new DSoundTunerDeviceDialog(stationNames);
			dialog.StationValueList = _stationList;
			dialog.Device = _device;
			dialog.RecordingPluginID = _recordingPluginID;
			dialog.RecordingPluginSetting = _recordingPluginSetting;
			dialog.RadioTunerPluginID = _radioTunerPluginID;
			dialog.RadioTunerPluginSetting = _radioTunerPluginSetting;
			// Fields are copied back only on OK; any other dialog result returns Cancel and leaves
			// them unchanged.
			if (DialogResult.OK == dialog.ShowDialog(window)) {
				_stationList = dialog.StationValueList;
				_device = dialog.Device;
				_recordingPluginID = dialog.RecordingPluginID;
				_recordingPluginSetting = dialog.RecordingPluginSetting;
				_radioTunerPluginID = dialog.RadioTunerPluginID;
				_radioTunerPluginSetting = dialog.RadioTunerPluginSetting;

				return DialogResult.OK;
			}
			return DialogResult.Cancel;
		}

		/// <summary>
		/// セッター/ゲッター。
		/// </summary>
		public override PriorityMode PriorityMode
		{
			get { return _priorityMode; }
			set
			{
				_priorityMode = value;
				// Taken under _share_Guard so the update cannot interleave with
				// GetRMTPAudioSharedClient adding a client.
				lock (_share_Guard) {
					foreach (var item in _share) {
						item.Value.PriorityMode = value;
					}
				}
			}
		}

		protected override NameValueCollection SettingParams
		{
			get
			{
				var o = new NameValueCollection();
				foreach (var s in _stationList) {
					// Each station is added under the same "StationID" key as a two-field CSV of
					// name and value; NameValueCollection keeps all values for a repeated key.
					o.Add("StationID", CSVText.ArrayToCSVText(new string[] { s.Key, s.Value }, true));
				}
				o.Add("device", _device);
				o.Add("PluginID", _recordingPluginID.ToString());
				o.Add("PluginSetting", _recordingPluginSetting);
				o.Add("RadioTunerPluginID", _radioTunerPluginID.ToString());
				o.Add("RadioTunerPluginSetting", _radioTunerPluginSetting);
				return o;
			}
			set
			{
				// Clearing first drops stations missing from the new settings, while the other
				// fields keep their current values when their key is absent.
				_stationList.Clear();
				if (value.Get("device") != null) {
					_device = value["device"];
				}
				foreach (var s in value.AllKeys) {
					// Any key that starts with "StationID" is read, so keys with a suffix load
					// too.
					if (s.StartsWith("StationID")) {
						foreach (var t in value.GetValues(s)) {
							var r = CSVText.CSVToArray(t, StringSplitOptions.RemoveEmptyEntries);
							// Rows with fewer than two fields are skipped, and a later row with
							// the same station name overwrites an earlier one.
							if (r.Length > 1) {
								_stationList[r[0]] = r[1];
							}
						}
					}
				}
				if (value.Get("PluginID") != null) {
					// A malformed GUID is ignored and the previous ID stays.
					try {
						_recordingPluginID = new Guid(value["PluginID"]);
					} catch { }
				}
				if (value.Get("PluginSetting") != null) {
					_recordingPluginSetting = value["PluginSetting"];
				}
				if (value.Get("RadioTunerPluginID") != null) {
					try {
						_radioTunerPluginID = new Guid(value["RadioTunerPluginID"]);
					} catch { }
				}
				if (value.Get("RadioTunerPluginSetting") != null) {
					_radioTunerPluginSetting = value["RadioTunerPluginSetting"];
				}
			}
		}

		/// <exception cref="TunerDeviceException">デバイスが指定されていません。</exception>
		/// <exception cref="TunerDeviceException">指定された局の設定が不足しています。</exception>
		/// <exception cref="TunerDeviceException">指定された局の設定がされていません。</exception>
		/// <exception cref="TunerDeviceException">指定された局は無効に設定されています。</exception>
		/// <exception cref="TunerDeviceException">指定された局の設定が不足しています。</exception>
		/// <exception cref="TunerDeviceException">指定された局のチューナーモードが設定されていません。</exception>
		/// <exception cref="TunerDeviceException">指定された局の周波数が設定されていません。</exception>
		public override ITunerDevice CreateTunerDevice(string stationName)
		{
			if (string.IsNullOrEmpty(_device)) {
				throw new TunerDeviceException("デバイスが指定されていません。");
			}

			// Field 0 must parse as a bool and be true. With a radio tuner plugin set, field 1
			// must also parse as a TunerModeType name or number and field 2 as an int. Example:
			// "True" alone is accepted without a tuner plugin, but a tuner plugin requires three
			// fields.
			var s = GetStationID(stationName);
			if (s.Length < 1) {
				throw new TunerDeviceException("指定された局の設定が不足しています。");
			}

			{
				var enable = false;
				if (!bool.TryParse(s[0], out enable)) {
					throw new TunerDeviceException("指定された局の設定がされていません。");
				}
				if (!enable) {
					throw new TunerDeviceException("指定された局は無効に設定されています。");
				}
			}

			// Without a radio tuner plugin, the mode stays Non and the frequency stays -1.
			TunerModeType RadioLink = TunerModeType.Non;
			int frequency = -1;
			if (_radioTunerPluginID != Guid.Empty) {
				if (s.Length < 3) {
					throw new TunerDeviceException("指定された局の設定が不足しています。");
				}

				try {
					RadioLink = (TunerModeType)Enum.Parse(typeof(TunerModeType), s[1]);
				} catch (Exception) {
					throw new TunerDeviceException("指定された局のチューナーモードが設定されていません。");
				}

				if (!int.TryParse(s[2], out frequency)) {
					throw new TunerDeviceException("指定された局の周波数が設定されていません。");
				}
			}

			return new DSoundTunerDevice(_device, 44100, 16, 2, _recordingPluginID, _recordingPluginSetting, 
				_radioTunerPluginID, _radioTunerPluginSetting, RadioLink, frequency);
		}

		/// <summary>
		/// 指定された局の詳細設定を取得します。
		/// </summary>
		/// <exception cref="TunerDeviceException">指定された局の設定が見つかりませんでした。</exception>
		/// <exception cref="TunerDeviceException">指定された局の設定がNULLです。</exception>
		public string[] GetStationID(string stationName)
		{
			string stationString = null;
			// A null stationName makes the dictionary lookup throw ArgumentNullException before
			// any TunerDeviceException.
			if (!_stationList.TryGetValue(stationName, out stationString)) {
				throw new TunerDeviceException("指定された局の設定が見つかりませんでした。");
			}
			if (string.IsNullOrEmpty(stationString)) {
				throw new TunerDeviceException("指定された局の設定がNULLです。");
			}
			// Empty fields are dropped, so "True,,5" gives two elements and shifts later fields
			// left.
			var result = stationString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

			return result;
		}

		public static string GetText(string guid)
		{
			try {
				var devices = DSoundInputStream.DeviceItems;
				// The stored device string is matched against each device's ID.
				BaseSoundBufferStream.DeviceItem result = devices.FirstOrDefault(x => x.ID == guid);
				if (result != null) {
					return "DirectSound(" + result.Name + ")";
				} else {
					return "DirectSound(不明なデバイス)";
				}
			} catch (System.IO.IOException) { }
			return "DirectSound(不明なデバイス)";
		}
	}
}
