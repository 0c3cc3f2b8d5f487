using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using DorteRa.Core;
using DorteRa.Sound;

namespace radika
{
	/// <summary>
	/// One Radiko station. The reader signs in to the service, reads the station's stream URL
	/// list, and plays the stream over RTMP (RTMPT for rtmpt URLs). Listeners of the same station
	/// share one connection through the plug-in's AMFAudioSharedClient.
	/// </summary>
	public class RadikoTunerDevice : BaseNetworkTunerDevice
	{
		public enum StreamType
		{
			/// <summary>AAC packets, written by the AAC writers</summary>
			Normal,
			/// <summary>the stream decoded to PCM, written by the PCM writers (フック)</summary>
			Capture,
			/// <summary>AAC packets of the stream the service lists for smartphones</summary>
			SmartPhone,
		}

		public string StationID { get; private set; }
		public StreamType Type { get; private set; }
		public bool Capture { get { return Type == StreamType.Capture; } }
		protected RadikaApp App { get; private set; }

		public RadikoTunerDevice(bool cap, string stationID, RadikaApp app)
			: this(cap ? StreamType.Capture : StreamType.Normal, stationID, app)
		{
		}

		public RadikoTunerDevice(StreamType type, string stationID, RadikaApp app)
			: base(app != null ? app.MaxRetry : 0, app != null ? app.RetryIntervalSeconds : 0)
		{
			if (string.IsNullOrEmpty(stationID))
			{
				throw new ArgumentNullException("stationID");
			}
			if (app == null)
			{
				throw new ArgumentNullException("app");
			}
			StationID = stationID;
			Type = type;
			App = app;
		}

		public override string Title
		{
			get
			{
				return string.Format("ラジコ:{0}{1}", StationID, Capture ? "(フック)" : "");
			}
		}

		protected override IAMFReader CreateReaderCore(int priority)
		{
			try
			{
				return CreateReader<RadikoTunerDevice>(RadikoTunerDevicePlugin._share, Type, StationID, RadikoStation.RadikoPlayerURL, priority);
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

		protected override IAMFWriterPlugin CreateWriterPlugin(BasePCMStream pcmStream)
		{
			try
			{
				if (pcmStream != null)
				{
					if (Capture)
					{
						return new InstantAMFWriterPlugin(new PCMAMF_To_WaveWriter(new WaveFormatDecoder(pcmStream)));
					}
					return new InstantAMFWriterPlugin(new AACAMF_To_ADTSAACWriter(BaseAACAudioDecodeStream.DynamicCreate(pcmStream)));
				}
				IAMFWriterPlugin plugin;
				if (Capture)
				{
					plugin = RadikoTunerDevicePlugin.CreateWriterPlugin(App.LoopbackRecordingPluginID, true);
					plugin.Setting = App.LoopbackRecordingPluginSetting;
				}
				else
				{
					plugin = RadikoTunerDevicePlugin.CreateWriterPlugin(App.RecordingPluginID, false);
					plugin.Setting = App.RecordingPluginSetting;
				}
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

		public static IAMFReader CreateReader<T>(AMFAudioSharedClient share, bool capture, string stationID, string playerURL, int priority)
			where T : RadikoTunerDevice
		{
			return CreateReader<T>(share, capture ? StreamType.Capture : StreamType.Normal, stationID, playerURL, priority);
		}

		/// <summary>
		/// A reader of the station through share: connections are keyed by device type, stream
		/// type and station, so a second listener of the same station shares the connection.
		/// </summary>
		public static IAMFReader CreateReader<T>(AMFAudioSharedClient share, StreamType type, string stationID, string playerURL, int priority)
			where T : RadikoTunerDevice
		{
			if (share == null)
			{
				throw new ArgumentNullException("share");
			}
			RadikaApp app = RadikoTunerDevicePlugin.App;
			if (app == null)
			{
				throw new AMFReaderException("_appが設定されていません。");
			}
			int timeout = app.TimeoutSeconds * 1000;
			string swfURL = string.IsNullOrEmpty(app.SWFPath) ? DefaultSWFURL : app.SWFPath;
			string authKeyPath = app.AuthKeyPath;
			string key = typeof(T).Name + ":" + type + ":" + stationID;
			return share.Create(key, () =>
			{
				return new RadikoReader(type, stationID, playerURL, swfURL, authKeyPath, timeout);
			}, priority, app.SharedConnection);
		}

		/// <summary>
		/// The player SWF named to the stream server when no SWFPath is set.
		/// </summary>
		public const string DefaultSWFURL = "http://radiko.jp/player/swf/player_3.0.0.01.swf";
	}

	/// <summary>
	/// Signs in (auth1/auth2 of the service's host), reads the stream URL list of the station and
	/// reads its RTMP stream. Capture decodes the AAC to PCM packets.
	/// </summary>
	public class RadikoReader : BaseMultiThreadPCMReader
	{
		private BaseRMTPClient _client;
		private RadikoTunerDevice.StreamType _type;

		public string StreamURL { get; private set; }

		public RadikoReader(RadikoTunerDevice.StreamType type, string stationID, string playerURL, string swfURL, string authKeyPath, int timeoutMilliSeconds)
		{
			if (string.IsNullOrEmpty(stationID)) throw new ArgumentNullException("stationID");
			if (string.IsNullOrEmpty(playerURL)) throw new ArgumentNullException("playerURL");
			_type = type;
			try
			{
				string host = new Uri(playerURL).GetLeftPart(UriPartial.Authority);
				string token = SignIn(host, authKeyPath, timeoutMilliSeconds);
				StreamURL = GetStreamURL(host, stationID, type, timeoutMilliSeconds);

				// rtmp://host/app/instance/stream : the last segment is the stream name
				int slash = StreamURL.LastIndexOf('/');
				if (slash < 0 || StreamURL.IndexOf("://") < 0)
				{
					throw new AMFReaderException("ストリームのURLが不正です。" + StreamURL);
				}
				string url = StreamURL.Substring(0, slash);
				string streamName = StreamURL.Substring(slash + 1);
				string[] args = new string[] { "", "", "", token };
				if (StreamURL.StartsWith("rtmpt", StringComparison.OrdinalIgnoreCase))
				{
					_client = new RTMPTClient(url, swfURL, playerURL, streamName, args, timeoutMilliSeconds);
				}
				else
				{
					_client = new RTMPClient(url, swfURL, playerURL, streamName, args, timeoutMilliSeconds);
				}
			}
			catch (WebException e)
			{
				throw new AMFReaderException("ラジコに接続できませんでした。", e);
			}
			catch (IOException e)
			{
				throw new AMFReaderException("ラジコに接続できませんでした。", e);
			}
			catch (XmlException e)
			{
				throw new AMFReaderException("ストリームのURLが読めませんでした。", e);
			}
			StartThread();
		}

		private static HttpWebRequest CreateRequest(string url, int timeout)
		{
			var req = (HttpWebRequest)WebRequest.Create(url);
			req.Timeout = timeout;
			req.ReadWriteTimeout = timeout;
			req.Headers.Add("pragma", "no-cache");
			req.Headers.Add("X-Radiko-App", "pc_1");
			req.Headers.Add("X-Radiko-App-Version", "2.0.1");
			req.Headers.Add("X-Radiko-User", "test-stream");
			req.Headers.Add("X-Radiko-Device", "pc");
			return req;
		}

		/// <summary>
		/// auth1 gives a token and the offset and length of the partial key, taken from the key
		/// file (AuthKeyPath) extracted from the player; auth2 checks it. Returns the token.
		/// </summary>
		private static string SignIn(string host, string authKeyPath, int timeout)
		{
			string token;
			int offset, length;
			var req1 = CreateRequest(host + "/v2/api/auth1_fms", timeout);
			req1.Method = "POST";
			req1.ContentLength = 0;
			using (var res = (HttpWebResponse)req1.GetResponse())
			{
				token = res.Headers["X-Radiko-AuthToken"] ?? res.Headers["X-RADIKO-AUTHTOKEN"];
				int.TryParse(res.Headers["X-Radiko-KeyOffset"], out offset);
				int.TryParse(res.Headers["X-Radiko-KeyLength"], out length);
			}
			if (string.IsNullOrEmpty(token))
			{
				throw new AMFReaderException("ラジコの認証に失敗しました。");
			}
			string partialKey = "";
			if (!string.IsNullOrEmpty(authKeyPath) && File.Exists(authKeyPath) && length > 0)
			{
				byte[] key = File.ReadAllBytes(authKeyPath);
				if (offset >= 0 && offset + length <= key.Length)
				{
					partialKey = Convert.ToBase64String(key, offset, length);
				}
			}
			var req2 = CreateRequest(host + "/v2/api/auth2_fms", timeout);
			req2.Method = "POST";
			req2.ContentLength = 0;
			req2.Headers.Add("X-Radiko-AuthToken", token);
			req2.Headers.Add("X-Radiko-Partialkey", partialKey);
			using (var res = (HttpWebResponse)req2.GetResponse())
			using (var r = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
			{
				string area = r.ReadToEnd().Trim();
				if (area.Length == 0)
				{
					throw new AMFReaderException("ラジコの認証に失敗しました。");
				}
			}
			return token;
		}

		/// <summary>
		/// The first item of the station's stream URL list (for SmartPhone, the smartphone list).
		/// </summary>
		private static string GetStreamURL(string host, string stationID, RadikoTunerDevice.StreamType type, int timeout)
		{
			string url = string.Format(type == RadikoTunerDevice.StreamType.SmartPhone
				? "{0}/v2/station/stream_smh/{1}.xml" : "{0}/v2/station/stream/{1}.xml", host, stationID);
			var req = CreateRequest(url, timeout);
			using (var res = req.GetResponse())
			using (var xml = new XmlTextReader(res.GetResponseStream()))
			{
				xml.XmlResolver = null;
				while (xml.Read())
				{
					if (xml.NodeType == XmlNodeType.Element && xml.Name == "item")
					{
						string item = xml.ReadString().Trim();
						if (item.Length > 0)
						{
							return item;
						}
					}
				}
			}
			throw new AMFReaderException("ストリームのURLが見つかりませんでした。");
		}

		protected override void PlayThreadCore()
		{
			BaseAACAudioDecodeStream decoder = null;
			AACAMF_To_ADTSAACWriter adts = null;
			PCMCollector pcm = null;
			try
			{
				while (!Stop.WaitOne(0))
				{
					AMFPacket p = _client.ReadPacket();
					if (p == null)
					{
						break;
					}
					if (_type != RadikoTunerDevice.StreamType.Capture)
					{
						Enqueue(p);
						continue;
					}
					// フック: the AAC is decoded here and sent on as PCM packets.
					if (decoder == null)
					{
						pcm = new PCMCollector();
						decoder = BaseAACAudioDecodeStream.DynamicCreate(pcm);
						adts = new AACAMF_To_ADTSAACWriter(decoder);
					}
					adts.Write(p);
					byte[] data = pcm.Take();
					if (data.Length > 0 && decoder.InitializedFormat)
					{
						EnqueuePCM(decoder.Samplerate, decoder.Bit, decoder.Channels, data, 0, data.Length);
					}
				}
			}
			finally
			{
				if (adts != null)
				{
					adts.Dispose();
				}
			}
		}

		/// <summary>
		/// Collects what the decoder writes.
		/// </summary>
		private class PCMCollector : MemoryStream
		{
			public byte[] Take()
			{
				byte[] ret = ToArray();
				SetLength(0);
				return ret;
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			if (_client != null)
			{
				_client.Dispose();
			}
			Dispose(1000);
		}
	}
}
