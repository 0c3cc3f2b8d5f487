/*
 * Turns a sound input device into a tuner device, optionally steering a radio tuner plugin before
 * capture. The plugin keeps its settings (device ID, output and tuner plugin IDs, and a station
 * list mapping station names to comma separated info strings) and turns them into and out of a
 * NameValueCollection. CreateTunerDevice checks the chosen station's info and builds an
 * AudioCaptureTunerDevice. That device gets readers from a client shared per device string through
 * the static _share table. Each AudioCaptureReader tunes, opens the input stream that matches the
 * device ID, then pumps PCM on its own thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DorteRa.Sound;
using DorteRa.Core;
using DorteRa.Win32;
using System.IO;
using System.Collections.Specialized;
using System.Collections;
using DorteRa.Tools;
using System.Runtime.InteropServices;
namespace radika
{
	#region RMTP

	[Guid( "35CD2E42-5773-409e-B9C8-4A8251E07942" )]
	public class AudioCaptureTunerDevicePlugin : BaseTunerDevicePlugin
	{
		/// <summary>
		/// One client per device string, shared by every plugin and device instance in the process;
		/// read and write it only while holding _share_Guard.
		/// </summary>
		public static readonly Dictionary<string, AMFAudioSharedClient> _share = new Dictionary<string, AMFAudioSharedClient>();
		public static readonly object _share_Guard = new object();
		/// <summary>
		/// Looks up or creates the client under the lock, so two threads asking for the same device
		/// get the same instance; an empty or null device throws before locking.
		/// </summary>
		public static AMFAudioSharedClient GetRMTPAudioSharedClient( string device )
		{
			if ( string.IsNullOrEmpty( device ) )
			{
				throw new ArgumentNullException( "device" );
			}
			AMFAudioSharedClient client = null;
			lock ( _share_Guard )
			{
				if ( !_share.TryGetValue( device, out client ) )
				{
					// MaxConnectionCount is set only when the client is first created.
					client = _share[device] = new AMFAudioSharedClient();
					client.MaxConnectionCount = 1;
				}
			}
			return client;
		}
		public override bool IsLocal
		{
			get { return true; }
		}

		public override string Title
		{
			get { return "オーディオデバイスキャプチャ"; }
		}

		private string _description;
		public override string Description
		{
			get
			{
				// Cached until ShowDialog (on OK) or the SettingParams setter clears it, so a
				// changed device gets a fresh label.
				if ( string.IsNullOrEmpty( _description ) )
					_description = GetText( _device );
				return _description;
			}
		}

		private string _device = "";
		private Dictionary<string, string> _stationList = new Dictionary<string, string>();

		protected Guid _recordingPluginID;
		protected string _recordingPluginSetting;
		protected Guid _radioTunerPluginID;
		protected string _radioTunerPluginSetting;

		/// <summary>
		/// The default output is the LAME encode writer; _radioTunerPluginID stays Guid.Empty,
		/// which everywhere below means no tuner control.
		/// </summary>
		public AudioCaptureTunerDevicePlugin()
		{
			_recordingPluginID = typeof( PCMAMF_To_LameEncodeWriterPlugin ).GUID;
		}

		/// <summary>
		/// 設定用のダイアログを表示するメソッド
		/// </summary>
		public override DialogResult ShowDialog( IWin32Window window, string[] stationNames )
		{
			if ( stationNames == null ) throw new ArgumentNullException( "stationNames" );
			DSoundTunerDeviceDialog dialog = new DSoundTunerDeviceDialog( stationNames );
			dialog.StationValueList = _stationList;
			dialog.Device = _device;
			dialog.RecordingPluginID = _recordingPluginID;
			dialog.RecordingPluginSetting = _recordingPluginSetting;
			dialog.RadioTunerPluginID = _radioTunerPluginID;
			dialog.RadioTunerPluginSetting = _radioTunerPluginSetting;

			// On Cancel no field is reassigned.
			if ( DialogResult.OK == dialog.ShowDialog( window ) )
			{
				//OKが押されたら設定をコピー
				_description = null;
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

		protected override NameValueCollection SettingParams
		{
			get
			{
				NameValueCollection coll = new NameValueCollection();
				// Add with an existing key appends, so every station lands under the one key
				// "StationID"; the setter reads them back with GetValues as name/info CSV records.
				foreach ( KeyValuePair<string, string> item in _stationList )
				{
					coll.Add( "StationID",
						CSVText.ArrayToCSVText(
						new string[] { item.Key, item.Value }, true ) );
				}
				coll.Add( "device", _device );
				coll.Add( "PluginID", _recordingPluginID.ToString() );
				coll.Add( "PluginSetting", _recordingPluginSetting );
				coll.Add( "RadioTunerPluginID", _radioTunerPluginID.ToString() );
				coll.Add( "RadioTunerPluginSetting", _radioTunerPluginSetting );
				return coll;
			}
			set
			{
				// Only the description and station list are reset; any other key missing from the
				// input leaves its field at its old value.
				_description = null;
				_stationList.Clear();
				if ( value.Get( "device" ) != null ) _device = value["device"];
				foreach ( string key in value.AllKeys )
				{
					// StartsWith means keys such as "StationID2" are read as station entries too.
					if ( key.StartsWith( "StationID" ) )
					{
						foreach ( string item in value.GetValues( key ) )
						{
							// Records with fewer than two non-empty fields are dropped, and a
							// later record with the same station name overwrites an earlier one.
							string[] param = CSVText.CSVToArray( item, StringSplitOptions.RemoveEmptyEntries );
							if ( param.Length > 1 )
							{
								_stationList[param[0]] = param[1];
							}
						}
					}
				}
				if ( value.Get( "PluginID" ) != null )
				{
					// A malformed GUID is swallowed and the previous ID is kept.
					try///<-やだやだ
					{
						_recordingPluginID = new Guid( value["PluginID"] );
					}
					catch { }
				}
				if ( value.Get( "PluginSetting" ) != null ) _recordingPluginSetting = value["PluginSetting"];
				if ( value.Get( "RadioTunerPluginID" ) != null )
				{
					try///<-やだやだ
					{
						_radioTunerPluginID = new Guid( value["RadioTunerPluginID"] );
					}
					catch { }
				}
				if ( value.Get( "RadioTunerPluginSetting" ) != null ) _radioTunerPluginSetting = value["RadioTunerPluginSetting"];
			}
		}

		/// <summary>
		/// チューナーデバイスを作成する
		/// </summary>
		/// <param name="stationName"></param>
		public override ITunerDevice CreateTunerDevice( string stationName )
		{
			if ( string.IsNullOrEmpty( _device ) )
			{
				throw new TunerDeviceException( "デバイスが指定されていません。" );
			}
			// Info fields are [0] enabled flag, [1] TunerModeType name and [2] channel. Without a
			// tuner plugin "True" alone is enough, and the mode stays Non with channel -1.
			String[] stationIDs = GetStationID( stationName );
			if ( stationIDs.Length < 1 )
			{
				throw new TunerDeviceException( "指定された局の設定が不足しています。" );
			}
			bool stationIsEnabled = false;
			if ( !bool.TryParse( stationIDs[0], out stationIsEnabled ) )
			{
				throw new TunerDeviceException( "指定された局の設定がされていません。" );
			}
			if ( !stationIsEnabled )
			{
				throw new TunerDeviceException( "指定された局は無効に設定されています。" );
			}
			TunerModeType tunerModeType = TunerModeType.Non;
			int tunerChannel = -1;

			if ( _radioTunerPluginID != Guid.Empty )
			{
				if ( stationIDs.Length < 3 )
				{
					throw new TunerDeviceException( "指定された局の設定が不足しています。" );
				}
				try
				{
					// Enum.Parse also accepts a numeric string, and any parse failure becomes a
					// TunerDeviceException.
					tunerModeType = (TunerModeType) Enum.Parse( typeof( TunerModeType ), stationIDs[1] );
				}
				catch ( Exception )
				{
					throw new TunerDeviceException( "指定された局のチューナーモードが設定されていません。" );
				}
				if ( !int.TryParse( stationIDs[2], out tunerChannel ) )
				{
					throw new TunerDeviceException( "指定された局の周波数が設定されていません。" );
				}
			}

			// The capture format is fixed at 44100 Hz, 16 bit, stereo, whatever the device offers.
			return new AudioCaptureTunerDevice( _device, 44100, 16, 2, _recordingPluginID, _recordingPluginSetting, _radioTunerPluginID, _radioTunerPluginSetting, tunerModeType, tunerChannel );
		}

		/// <summary>
		/// チューナーデバイスを作成する
		/// </summary>
		/// <param name="stationName"></param>
		public override ITunerDevice CreateDefaultTunerDevice( string stationName )
		{
			throw new TunerDeviceException( "デフォルト局がありません。" );
		}

		public override RadioStation[] DefaultStations
		{
			get { return new RadioStation[0]; }
		}

		public string[] GetStationID( string stationName )
		{
			string infos;
			if ( !_stationList.TryGetValue( stationName, out infos ) )
			{
				throw new TunerDeviceException( "指定された局の設定が見つかりませんでした。" );
			}
			if ( string.IsNullOrEmpty( infos ) )
			{
				throw new TunerDeviceException( "指定された局の設定がNULLです。" );
			}
			// RemoveEmptyEntries shifts later fields left. For example, "True,,80" gives
			// ["True","80"], whose length of 2 fails the three-field tuner check.
			string[] values = infos.Split( new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries );
			return values;
		}

		public class SoundDeviceItemExt : SoundDeviceItem
		{
			public ISoundInputStreamPlugin Plugin { get; set; }
		}

		/// <summary>
		/// Filled on first use from the plugin directory and kept for the life of the process; the
		/// check-then-fill is not locked.
		/// </summary>
		private static List<ISoundInputStreamPlugin> _inputPlugins = null;
		public static ISoundInputStreamPlugin[] InputPlugins
		{
			get
			{
				if ( _inputPlugins == null )
				{
					_inputPlugins = new List<ISoundInputStreamPlugin>();
					foreach ( ISoundInputStreamPlugin p in AssemblyPluginLoader<ISoundInputStreamPlugin>.CreatePluginInstanceDirectory() )
						_inputPlugins.Add( p );
				}
				// Each call returns a new array, so callers cannot change the cached list.
				return _inputPlugins.ToArray();
			}
		}

		/// <summary>
		/// Lazy iterator that asks every input plugin for its devices again on each enumeration.
		/// Items are buffered in a list because C# does not allow yield inside a try block that has
		/// a catch. An IOException still yields the devices collected before it was thrown.
		/// </summary>
		public static IEnumerable<SoundDeviceItemExt> DeviceItems
		{
			get
			{
				foreach ( ISoundInputStreamPlugin p in InputPlugins )
				{
					List<SoundDeviceItemExt> sitems = new List<SoundDeviceItemExt>();
					try
					{
						foreach ( SoundDeviceItem item in p.Devices )
						{
							// ID is the plugin's own device ID, so if two plugins report the same
							// ID, CreateInputStream and GetText use the first one.
							sitems.Add( new SoundDeviceItemExt() { Name = p.Title + ":" + item.Name, ID = item.ID, Plugin = p } );
						}
					}
					catch ( IOException )
					{
					}
					foreach ( var x in sitems )
					{
						yield return x;
					}
				}
			}
		}

		public static BaseSoundInputStream CreateInputStream( string id, int samp, short bit, short ch )
		{
			foreach ( var item in DeviceItems )
			{
				if ( item.ID == id )
				{
					// Uses the plugin that reported this ID; the request goes to Create as is, so
					// the stream's real format can differ from it.
					return item.Plugin.Create( id, samp, bit, ch, 4000 );
				}
			}
			throw new IOException( "該当AudioInputプラグインが見つかりませんでした。" );
		}

		/// <summary>
		/// An unknown or missing ID, or an IOException while listing devices, yields the "不明なデバイス"
		/// label instead of throwing.
		/// </summary>
		public static string GetText( string guid )
		{
			try
			{
				SoundDeviceItemExt s = DeviceItems.FirstOrDefault( x => x.ID == guid );
				return "オーディオキャプチャ(" + ( s != null ? s.Name : "不明なデバイス" ) + ")";
			}
			catch ( System.IO.IOException )
			{
			}
			return "オーディオキャプチャ(不明なデバイス)";
		}
	}

	public class AudioCaptureTunerDevice : BaseTunerDevice
	{
		private string _title;
		private Guid _recordingPluginID;
		private string _recordingPluginSetting;
		private Guid _radioTunerPluginID;
		private string _radioTunerPluginSetting;
		private TunerState _isAlive;
		private string _device;
		private int _samp;
		private short _bit;
		private short _ch;
		private TunerModeType _tunerModeType;
		private int _tunerChannel;

		public override string Title
		{
			get
			{
				if ( _title == null )
				{
					_title = AudioCaptureTunerDevicePlugin.GetText( _device );
				}
				return _title;
			}
		}

		public override TunerState State
		{
			get { return this._isAlive; }
		}

		/// <summary>
		/// Always true; it is passed to every shared-client Create call.
		/// </summary>
		private bool _sharedConnection = true;

		/// <summary>
		/// Only device and format are checked here; tuner mode and channel are checked later, when
		/// AudioCaptureReader builds its reader.
		/// </summary>
		public AudioCaptureTunerDevice( string device, int samp, short bit, short ch,
		Guid recordingPluginID, string recordingPluginSetting,
		Guid radioTunerPluginID, string radioTunerPluginSetting,
		TunerModeType tunerModeType, int tunerChannel
		)
		{
			if ( string.IsNullOrEmpty( device ) )
			{
				throw new ArgumentNullException( "device" );
			}
			if ( samp <= 0 )
			{
				throw new ArgumentOutOfRangeException( "samp" );
			}
			if ( bit <= 0 )
			{
				throw new ArgumentOutOfRangeException( "bit" );
			}
			if ( ch <= 0 )
			{
				throw new ArgumentOutOfRangeException( "ch" );
			}
			_device = device;
			_samp = samp;
			_bit = bit;
			_ch = ch;
			_recordingPluginID = recordingPluginID;
			_recordingPluginSetting = recordingPluginSetting;
			_radioTunerPluginID = radioTunerPluginID;
			_radioTunerPluginSetting = radioTunerPluginSetting;
			_tunerModeType = tunerModeType;
			_tunerChannel = tunerChannel;
		}

		protected override IAMFReader CreateReaderCore(
			int priority, PriorityMode priorityMode )
		{
			try
			{
				// The key is the device alone without a tuner, otherwise device + tuner ID + mode
				// + channel. For example, device "d" with mode and channel "80" gives "d" + GUID +
				// mode name + "80", so different channels on one device get different keys.
				string key = _device.ToString();
				if ( _radioTunerPluginID != Guid.Empty )
				{
					key += _radioTunerPluginID.ToString() + _tunerModeType.ToString() + _tunerChannel.ToString();
				}

				IAMFReader reader = AudioCaptureTunerDevicePlugin.GetRMTPAudioSharedClient( this._device ).Create( key, () =>
				{
					return new AudioCaptureReader( _device, _samp, _bit, _ch
					, _radioTunerPluginID, _radioTunerPluginSetting, _tunerModeType, _tunerChannel );
				}, priority, this._sharedConnection, priorityMode );
				// Success counts a connection and marks Active. A max-connection error marks Wait
				// without counting. Any other reader error still counts, then marks Inactive.
				this.ConnectingCount++;
				this._isAlive = TunerState.Active;
				return reader;
			}
			catch ( AMFReaderMaxConnectionException e )
			{
				this._isAlive = TunerState.Wait;
				throw new TunerDeviceException( "現在このデバイスは使用中です。", e );
			}
			catch ( AMFReaderException e )
			{
				this.ConnectingCount++;
				this._isAlive = TunerState.Inactive;
				throw new TunerDeviceException( e );
			}
		}

		protected override IAMFWriterPlugin CreateWriterPlugin( BasePCMStream pcmStream )
		{
			IAMFWriterPlugin plugin = null;
			try
			{
				// A given PCM stream is written straight out as wave data; otherwise the
				// configured output plugin is loaded by GUID and its setting string applied.
				if ( pcmStream != null )
				{
					plugin = new InstantAMFWriterPlugin( new PCMAMF_To_WaveWriter( new WaveFormatDecoder( pcmStream ) ) );
				}
				else
				{
					plugin = AssemblyPluginLoader<IAMFPCMPacketWriterPlugin>.CreatePluginInstanceDirectory( this._recordingPluginID );
					plugin.Setting = this._recordingPluginSetting;
				}
			}
			catch ( AssemblyPluginLoaderException e )
			{
				throw new TunerDeviceException( "出力プラグインが読み込めませんでした。", e );
			}
			catch ( AMFWriterException e )
			{
				throw new TunerDeviceException( e );
			}
			return plugin;
		}

		protected override void OnMaxConnectionErrar( AMFReaderMaxConnectionException err )
		{
			// State drops to Inactive only when the error's priority mode includes the
			// SubsequentPriority flag; otherwise it is left alone.
			if ( PriorityMode.SubsequentPriority == ( err.PriorityMode
				& PriorityMode.SubsequentPriority ) )
			{
				this._isAlive = TunerState.Inactive;
			}
		}
	}

	public class AudioCaptureReader : BaseMultiThreadPCMReader
	{
		private BaseSoundInputStream _stream;
		private IRadioTuner _tuner;

		/// <summary>
		/// Order matters: tune, then open the stream, then start the thread that reads _stream. If
		/// any step fails, whatever was created is disposed and the exception is rethrown.
		/// </summary>
		public AudioCaptureReader( string guid, int samp, short bit, short ch,
		Guid radioTunerPluginID, string radioTunerPluginSetting,
		TunerModeType tunerModeType, int tunerChannel )
		{
			try
			{
				if ( radioTunerPluginID != Guid.Empty )
				{
					//RadioTunerコントロール
					try
					{
						IRadioTunerPlugin tunerPlugin = AssemblyPluginLoader<IRadioTunerPlugin>.CreatePluginInstanceDirectory( radioTunerPluginID );
						tunerPlugin.Setting = radioTunerPluginSetting;
						_tuner = tunerPlugin.Create();
						// The mode is checked as a bitmask against the supported modes, and the
						// channel must lie in MinChannel..MaxChannel inclusive.
						if ( ( _tuner.AvailableTunerMode & tunerModeType ) == 0 )
						{
							throw new AMFReaderException( "対応しないチューナーモードです。" );
						}
						_tuner.TunerMode = tunerModeType;
						if ( _tuner.MinChannel > tunerChannel )
						{
							throw new AMFReaderException( "対応しないチャンネルの値です。" );
						}
						if ( _tuner.MaxChannel < tunerChannel )
						{
							throw new AMFReaderException( "対応しないチャンネルの値です。" );
						}
						_tuner.Channel = tunerChannel;
					}
					catch ( RadioTunerException e )
					{
						throw new AMFReaderException( "チューニングできませんでした。", e );
					}
				}

				//これで開けないと投げられる かなしいなぁ
				try
				{
					_stream = AudioCaptureTunerDevicePlugin.CreateInputStream( guid, samp, bit, ch );
				}
				catch ( IOException e )
				{
					throw new AMFReaderException( e );
				}

				this.StartThread();
			}
			catch
			{
				this.Dispose();
				throw;
			}
		}

		protected override void PlayThreadCore()
		{
			try
			{
				_stream.Start();
				// One 10240-byte buffer is reused for every read.
				byte[] buf = new byte[10240];
				// Stop is polled every 1 ms. A null read ends the loop, a zero read is skipped,
				// and data is queued with the stream's actual rate, bits and channels.
				while ( !Stop.WaitOne( 1 ) )
				{
					int? rd = 0;
					rd = _stream.WaitRead( buf, 0, buf.Length, Stop );
					if ( rd == null )
					{
						break;
					}
					if ( rd != 0 )
					{
						EnqueuePCM( _stream.Samplerate, _stream.Bit, _stream.Channels, buf, 0, rd.Value );
					}
				}
			}
			catch ( IOException e )
			{
				throw new AMFReaderException( e );
			}
		}

		public override void Dispose()
		{
			// Base disposal runs first; the stream and tuner are each disposed only if the
			// constructor got far enough to create them.
			base.Dispose();
			if ( _stream != null )
			{
				_stream.Dispose();
			}
			if ( _tuner != null )
			{
				_tuner.Dispose();
			}
		}
	}

	public class HttpStreamingReader : BaseHttpStreamingReader
	{
		private string _playListURL;

		public HttpStreamingReader( string playListURL, int timeoutMilliSeconds )
		: base( timeoutMilliSeconds, false )
		{
			if ( string.IsNullOrEmpty( playListURL ) )
			{
				throw new ArgumentNullException( "playListURL" );
			}
			_playListURL = playListURL;
			// The thread starts only after the URL is stored, because CreatePlayListURL returns it
			// unchanged.
			this.StartThread();
		}

		protected override string CreatePlayListURL()
		{
			return _playListURL;
		}
	}

	public class IOTimeoutException : IOException
	{
		/// <summary>
		/// The default message is "timeout".
		/// </summary>
		public IOTimeoutException()
		: base( "timeout" )
		{

		}

		public IOTimeoutException( string mess )
		: base( mess )
		{

		}
	}
	#endregion

}
