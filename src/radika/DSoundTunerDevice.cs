/*
 * Exposes a DirectSound capture device as a tuner: DSoundTunerDevice gets readers through a
 * per-device shared client and creates writer plugins, and DSoundCaptureReader does the capturing.
 * A reader request builds a sharing key from the device and any tuning. It passes the shared
 * client a factory for DSoundCaptureReader and records the outcome in the tuner state. The capture
 * reader tunes an optional radio tuner plugin and opens the input stream. It then starts a thread
 * that queues PCM blocks until stopped or the stream ends.
 */
using System;
using System.Web;
using radika.Sound;
using System.IO;
using DorteRa.Core;
using DorteRa.Sound;

namespace radika
{
	public class DSoundTunerDevice : BaseTunerDevice
	{
		string _title = null;
		/// <summary>
		/// Fetched from the plugin on first read and cached for later reads.
		/// </summary>
		public override string Title { get { if (_title == null) { _title = DSoundTunerDevicePlugin.GetText(_device); } return _title; } }
		Guid _recordingPluginID;
		string _recordingPluginSetting;

		Guid _radioTunerPluginID;
		string _radioTunerPluginSetting;

		TunerState _isAlive;
		public override TunerState State { get { return _isAlive; } }


		bool _sharedConnection = true;
		string _device;
		int _samp;
		short _bit;
		short _ch;
		TunerModeType _tunerModeType;
		int _tunerChannel;


		public DSoundTunerDevice(
			string device, int samp, short bit, short ch,
			Guid recordingPluginID, string recordingPluginSetting,
			Guid radioTunerPluginID, string radioTunerPluginSetting,
			TunerModeType tunerModeType, int tunerChannel)
		{
			if (string.IsNullOrEmpty(device))
				throw new ArgumentNullException("device");
			if (samp <= 0)
				throw new ArgumentOutOfRangeException("samp");
			if (bit <= 0)
				throw new ArgumentOutOfRangeException("bit");
			if (ch <= 0)
				throw new ArgumentOutOfRangeException("ch");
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

		protected override IAMFReader CreateReaderCore(int priority)
		{
			try
			{
				// The key is the device text alone, or the device text followed by the tuner
				// plugin ID, mode and channel when a tuner plugin is set, so different tunings of
				// one device give different keys.
				var g = _device.ToString();
                if(_radioTunerPluginID != Guid.Empty)
					 g+= _radioTunerPluginID.ToString() + _tunerModeType.ToString() + _tunerChannel.ToString();
				var sc = DSoundTunerDevicePlugin.GetRMTPAudioSharedClient(_device);
				// Passes the key, a factory for a new capture reader, the priority and the sharing
				// flag.
				var r = sc.Create(
					g,
                    () => new DSoundCaptureReader(_device, _samp, _bit, _ch, _radioTunerPluginID, _radioTunerPluginSetting, _tunerModeType, _tunerChannel),
					priority, _sharedConnection);
				ConnectingCount++;
                _isAlive = TunerState.Active;
				return r;
			}
			catch (AMFReaderMaxConnectionException err)
			{
				// Max connections reached: state becomes Wait and the caller gets a device-busy
				// TunerDeviceException.
				_isAlive = TunerState.Wait;
				throw new TunerDeviceException("現在このデバイスは使用中です。", err);
			}
			catch (AMFReaderException err)
			{
				ConnectingCount++;
				// Any other reader failure marks the tuner Inactive and is rethrown as
				// TunerDeviceException.
				_isAlive = TunerState.Inactive;
				throw new TunerDeviceException(err);
			}
		}

		protected override IAMFWriterPlugin CreateWriterPlugin(DorteRa.Sound.BasePCMStream pcmStream)
		{
			IAMFWriterPlugin wp = null;
			// Plugin load failures and writer errors both become TunerDeviceException, so callers
			// see one exception type.
			try
			{
				// プレビューの場合、PCMをWAVE形式で書き出す。
				if (pcmStream != null)
				{
					wp = new InstantAMFWriterPlugin(
						new PCMAMF_To_WaveWriter(
							new WaveFormatDecoder(pcmStream)));
				}
				// 出力プラグインを生成する
				else
				{
					wp = AssemblyPluginLoader<IAMFPCMPacketWriterPlugin>.CreatePluginInstanceDirectory(_recordingPluginID);
					wp.Setting = _recordingPluginSetting;
				}
			}
			catch (AssemblyPluginLoaderException err)
			{
				throw new TunerDeviceException("出力プラグインが読み込めませんでした。", err);
			}
			catch (AMFWriterException err)
			{
				throw new TunerDeviceException(err);
			}
			return wp;
		}


		/// <summary>
		/// Any other priority mode leaves the state as it was.
		/// </summary>
		protected override void OnMaxConnectionErrar(AMFReaderMaxConnectionException err)
		{
			// 後予約優先の場合は非アクティブにする
			if (err.PriorityMode == PriorityMode.SubsequentPriority)
			{
				_isAlive = TunerState.Inactive;
			}
		}
	}





	public class DSoundCaptureReader : BaseMultiThreadPCMReader
	{
		DSoundInputStream _stream;
		IRadioTuner _tuner;

		public DSoundCaptureReader(string guid, int samp, short bit, short ch, Guid radioTunerPluginID, string radioTunerPluginSetting,
			TunerModeType tunerModeType, int tunerChannel)
		{
			try
			{
				// Tuning happens before the input stream opens; an empty plugin ID skips it.
				if(radioTunerPluginID!= Guid.Empty)
				{
					try
					{
						var plugin = AssemblyPluginLoader<IRadioTunerPlugin>.CreatePluginInstanceDirectory(radioTunerPluginID);
						plugin.Setting = radioTunerPluginSetting;
						_tuner = plugin.Create();
						// The mode is treated as flags and is rejected when it shares no bit with
						// AvailableTunerMode.
						if((_tuner.AvailableTunerMode & tunerModeType)==0)
							throw new AMFReaderException("対応しないチューナーモードです。");
						_tuner.TunerMode = tunerModeType;
						// Channel must lie within MinChannel..MaxChannel inclusive; e.g. with
						// limits 1 and 12, 12 passes and 13 throws.
						if(_tuner.MinChannel>tunerChannel)
							throw new AMFReaderException("対応しないチャンネルの値です。");
						if(_tuner.MaxChannel<tunerChannel)
							throw new AMFReaderException("対応しないチャンネルの値です。");
						_tuner.Channel = tunerChannel;
					}
					catch (RadioTunerException err)
					{
						throw new AMFReaderException("チューニングできませんでした。",err);
					}
				}
				try
				{
					_stream = new DSoundInputStream(guid,samp,bit,ch);
				}
				catch (IOException err)
				{
					throw new AMFReaderException(err);
				}
				// 実行開始
				StartThread();
			}
			catch
			{
				// Any failure, including one from StartThread, disposes what was already created
				// before rethrowing.
				this.Dispose();
				throw;
			}
		}

		protected override void PlayThreadCore()
		{
			try
			{
				_stream.Start();
				byte[] buff = new byte[1024 * 10];
				// Polls Stop for 1 ms between reads; Stop is also passed to Read.
				while (!Stop.WaitOne(1))
				{
					var len = _stream.Read(buff, 0, buff.Length, Stop);
					// A return of -1 ends capture quietly, any other negative throws, and zero or
					// more is enqueued.
					if (len == -1) //EOF
					{
						break;
					}
					else if (len < 0)
					{
						throw new AMFReaderException("エラーが発生しました。");
					}
					EnqueuePCM(_stream.Samplerate, _stream.Bit, _stream.Channels, buff, 0, len);
				}
			}
			catch (IOException err)
			{
				throw new AMFReaderException(err);
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			// Stream and tuner are released after the base reader, each only if it was created,
			// since construction can fail before either exists.
			if (_stream != null)
				_stream.Dispose();
			if (_tuner != null)
				_tuner.Dispose();
		}
	}
}
