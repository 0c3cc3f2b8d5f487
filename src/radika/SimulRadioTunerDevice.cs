/*
 * Builds a tuner device for one simulcast station, identified by its stream address. Stream
 * readers come from the plugin's static shared client. The client receives a factory for an RTSP
 * reader and the priority arguments. Output goes either to a decoder feeding a supplied PCM stream
 * or to a recording plugin loaded by ID. Library exceptions from both paths are rethrown as
 * TunerDeviceException.
 */
using System;
using System.IO;
using DorteRa.Core;
using DorteRa.Sound;

namespace radika
{
	public class SimulRadioTunerDevice : BaseNetworkTunerDevice
	{
		private int _timeoutSeconds;
		private string _stationID;
		private bool _sharedConnection = true;
		private Guid _recordingPluginID;
		private string _recordingPluginSetting;

		public override string Title
		{
			get
			{
				return "サイマルラジオ";
			}
		}

		/// <summary>
		/// Retry count and interval go to the base class. The timeout stays in seconds here and is
		/// converted when a reader is built. A null or empty station ID is rejected.
		/// </summary>
		public SimulRadioTunerDevice(string stationID, int maxRetry, int timeoutSeconds, int retryIntervalSeconds, Guid recordingPluginID, string recordingPluginSetting)
			:base(maxRetry,retryIntervalSeconds)
		{
			if (string.IsNullOrEmpty(stationID))
			{
				throw new ArgumentNullException("stationID");
			}
			
			_stationID = stationID;
			_timeoutSeconds = timeoutSeconds;
			_recordingPluginID = recordingPluginID;
			_recordingPluginSetting = recordingPluginSetting;
		}
		
		protected override IAMFReader CreateReaderCore(int priority,PriorityMode priorityMode)
		{
			try
			{
				string rtmpurl = _stationID;
				
				// The reader is passed as a factory with the timeout in milliseconds, so 60
				// seconds becomes 60000. The shared-connection flag is always true in this class.
				return SimulRadioTunerDevicePlugin._share.Create(rtmpurl, () => new WM_RTSPReader(rtmpurl, _timeoutSeconds*1000),priority,_sharedConnection,priorityMode);
			}
			catch (AMFReaderMaxConnectionException ex)
			{
				throw new TunerDeviceException(ex);
			}
			catch (AMFReaderException ex)
			{
				throw new TunerDeviceException(ex);
			}
		}

		protected override IAMFWriterPlugin CreateWriterPlugin(BasePCMStream pcmStream)
		{
			
			IAMFWriterPlugin plugin = null;

			try
			{
				// A PCM stream means playback, so WMA packets are decoded into it. Without one,
				// the configured recording plugin is loaded and given its saved setting.
				if(pcmStream != null)
				{
					plugin = new InstantAMFWriterPlugin(new WMAAMF_To_WMAWriter(new WMAACMDecodeStream(pcmStream), null, true));
				}
				else
				{
					plugin = AssemblyPluginLoader<IAMFWMAPacketWriterPlugin>.CreatePluginInstanceDirectory(_recordingPluginID);
					plugin.Setting = _recordingPluginSetting;
				}
			}
			catch (AssemblyPluginLoaderException ex)
			{
				throw new TunerDeviceException("出力プラグインが読み込めませんでした。",ex);
			}
			catch (AMFWriterException ex)
			{
				throw new TunerDeviceException(ex);
			}

			return plugin;

		}
	}
}
