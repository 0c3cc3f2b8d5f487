/*
 * Supplies simulcast radio stations and creates SimulRadioTunerDevice instances for them. Two
 * station sources exist. The first is a user-edited name-to-address map, which is saved and
 * restored through SettingParams and edited in a dialog. The second is a default list read from an
 * XML cache file beside the executable, with a built-in array as the fallback. The cache is
 * downloaded from a remote station list once it is more than a day old, either in the background
 * or under a progress dialog. Static state is shared by every instance: the default list, its
 * refresh bookkeeping, and the shared client that caps concurrent stream connections.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using radika;
using DorteRa.Controls;
using System.IO;
using DorteRa.Core;
using DorteRa.Sound;

namespace radika
{
	[Guid("1dfad753-b081-3542-9ff5-08b3ffac1a7c")]
	public class SimulRadioTunerDevicePlugin : BaseTunerDevicePlugin
	{
		/// <summary>
		/// Cache of the downloaded station list, treated as fresh for one day after its last write.
		/// </summary>
		private static readonly string StationsPath = Application.StartupPath + "\\simulradiostations.xml";
		/// <summary>
		/// Each download is written here in full and only then moved over the cache. An interrupted
		/// transfer therefore leaves the previous cache untouched.
		/// </summary>
		private static readonly string BacupStationsPath = Application.StartupPath + "\\_simulradiostations.xml";
		/// <summary>
		/// Time of the last load or refresh attempt. It is stamped before the work starts, so
		/// further calls within a day start no new refresh.
		/// </summary>
		private static DateTime _lastUpdate = DateTime.MinValue;
		/// <summary>
		/// Fallback station list, used until the cache file is parsed successfully. Refreshes
		/// replace the whole array by assignment and never change it in place.
		/// </summary>
		public static RadioStation[] DefaultSimulStation = new RadioStation[] { new RadioStation("三角山放送局", "rtsp://wms013.shibapon.net/sankakuyama"){ImageURL = "http://www.simulradio.jp/data/1.jpg"},
															 new RadioStation("FM JAGA", "rtsp://simul.freebit.net/fmjaga"){ImageURL = "http://www.simulradio.jp/data/2.jpg"},
															 new RadioStation("FM WING", "rtsp://simul.freebit.net/fmwing"){ImageURL = "http://www.simulradio.jp/data/3.jpg"},															 
															 new RadioStation("RadioD FM dramacity", "rtsp://wms013.shibapon.net/DramaCity?WMBitrate=96000"){ImageURL = "http://www.simulradio.jp/data/4.jpg"},
															 new RadioStation("FMくしろ", "rtsp://wms013.shibapon.net/FmKushiro"){ImageURL = "http://www.simulradio.jp/data/57.jpg"},
															 new RadioStation("FMわっぴ～", "rtsp://wms013.shibapon.net/fmwappy"){ImageURL = "http://www.simulradio.jp/data/58.jpg"},
															 new RadioStation("FMりべーる", "rtsp://wms013.shibapon.net/fm837"){ImageURL = "http://www.simulradio.jp/data/5.jpg"},
															 new RadioStation("ラジオニセコ", "rtsp://wm2.hvc.co.jp/radioniseko"){ImageURL = "http://www.simulradio.jp/data/92.jpg"},
															 new RadioStation("ラヂオもりおか", "rtsp://wms013.shibapon.net/radiomorioka"){ImageURL = "http://www.simulradio.jp/data/6.jpg"},
															 new RadioStation("みやこさいがいFM", "rtsp://wms013.shibapon.net/FmMiyako"){ImageURL = "http://www.simulradio.jp/data/64.jpg"},
															 new RadioStation("陸前高田災害FM", "rtsp://wms013.shibapon.net/rikuzentakataFM"){ImageURL = "http://www.simulradio.jp/data/89.jpg"},
															 new RadioStation("RADIO3", "rtsp://wms013.shibapon.net/radio3"){ImageURL = "http://www.simulradio.jp/data/7.jpg"},															 
															 new RadioStation("ラジオ石巻", "rtsp://wms013.shibapon.net/RadioIshinomaki"){ImageURL = "http://www.simulradio.jp/data/68.jpg"},
															 new RadioStation("fmいずみ", "rtsp://wms013.shibapon.net/fmIzumi"){ImageURL = "http://www.simulradio.jp/data/67.jpg"},
															 new RadioStation("BAYWAVE", "rtsp://wms013.shibapon.net/BAYWAVE"){ImageURL = "http://www.simulradio.jp/data/66.jpg"},
															 new RadioStation("りんごFM", "rtsp://wms013.shibapon.net/RingoFM"){ImageURL = "http://www.simulradio.jp/data/71.jpg"},
															 new RadioStation("なとらじ", "rtsp://wms013.shibapon.net/Natoraji"){ImageURL = "http://www.simulradio.jp/data/72.jpg"},
															 new RadioStation("南三陸災害エフエム", "rtsp://wms013.shibapon.net/MinamisanrikuFM"){ImageURL = "http://www.simulradio.jp/data/79.jpg"},
															 new RadioStation("女川さいがいFM", "rtsp://wms013.shibapon.net/OnagawaFM"){ImageURL = "http://www.simulradio.jp/data/80.jpg"},
															 new RadioStation("けせんぬまさいがいエフエム", "rtsp://wms013.shibapon.net/kesennumaFM"){ImageURL = "http://www.simulradio.jp/data/88.jpg"},
															 new RadioStation("FMゆーとぴあ", "rtsp://wms013.shibapon.net/FmYutopia"){ImageURL = "http://www.simulradio.jp/data/53.jpg"},
															 new RadioStation("横手かまくらエフエム", "rtsp://wms013.shibapon.net/FmYokote"){ImageURL = "http://www.simulradio.jp/data/54.jpg"},
															 new RadioStation("エフエム モットコム", "rtsp://wms013.shibapon.net/fmmotcom"){ImageURL = "http://www.simulradio.jp/data/8.jpg"},
															 new RadioStation("FMいわき", "rtsp://wms013.shibapon.net/SeaWaveFmIwaki"){ImageURL = "http://www.simulradio.jp/data/34.jpg"},
															 new RadioStation("エフエム会津", "rtsp://wms013.shibapon.net/FmAizu"){ImageURL = "http://www.simulradio.jp/data/52.jpg"},
															 new RadioStation("郡山コミュニティ放送", "rtsp://wms013.shibapon.net/kocofm"){ImageURL = "http://www.simulradio.jp/data/75.jpg"}, 
															 new RadioStation("南相馬さいがいFM", "rtsp://wms013.shibapon.net/MinamisomaFM"){ImageURL = "http://www.simulradio.jp/data/74.jpg"}, 
															 new RadioStation("富岡臨時災害FM局（おだがいさまFM）", "rtsp://wms013.shibapon.net/OdagaimasaFM"){ImageURL = "http://www.simulradio.jp/data/91.jpg"}, 
															 new RadioStation("FMぱるるん", "rtsp://wms013.shibapon.net/palulun"){ImageURL = "http://www.simulradio.jp/data/11.jpg"},															 
															 new RadioStation("エフエムかしま", "rtsp://wms013.shibapon.net/FmKashima"){ImageURL = "http://www.simulradio.jp/data/63.jpg"},
															 new RadioStation("ラヂオつくば", "rtsp://ir298.com/IRTsukuba/radiotsukuba.asx?WMBitrate=96000"){ImageURL = "http://www.simulradio.jp/data/32.jpg"},
															 new RadioStation("FM桐生", "rtsp://wms013.shibapon.net/kiryu.fm"){ImageURL = "http://www.simulradio.jp/data/42.jpg"},
															 new RadioStation("まえばしCITYエフエム", "rtsp://radio.maebashi.fm:80/mwave"){ImageURL = "http://www.simulradio.jp/data/69.jpg"},
															 new RadioStation("フラワーラジオ", "rtsp://wms013.shibapon.net/flower"){ImageURL = "http://www.simulradio.jp/data/12.jpg"},
															 new RadioStation("すまいるFM", "rtsp://simul.freebit.net/smilefm"){ImageURL = "http://www.simulradio.jp/data/13.jpg"},															 
															 new RadioStation("REDS WAVE", "rtsp://urawa.shibapon.net/reds-wave"){ImageURL = "http://www.simulradio.jp/data/31.jpg"},
															 new RadioStation("かずさエフエム", "rtsp://wms013.shibapon.net/KazusaFM"){ImageURL = "http://www.simulradio.jp/data/60.jpg"},
															 new RadioStation("FMたちかわ", "rtsp://wms013.shibapon.net/FmTachikawa"){ImageURL = "http://www.simulradio.jp/data/38.jpg"},
															 new RadioStation("FM西東京", "rtsp://wms013.shibapon.net/FmNishiTokyo"){ImageURL = "http://www.simulradio.jp/data/40.jpg"},
															 new RadioStation("調布FM", "rtsp://wms013.shibapon.net/ChofuFM"){ImageURL = "http://www.simulradio.jp/data/62.jpg"},
															 new RadioStation("かつしかFM", "rtsp://wms013.shibapon.net/KatsushikaFM"){ImageURL = "http://www.simulradio.jp/data/76.jpg"},
															 new RadioStation("レインボータウンFM", "rtsp://wms013.shibapon.net/RainbowtownFM"){ImageURL = "http://www.simulradio.jp/data/81.jpg"},
															 new RadioStation("むさしのFM", "rtsp://wms013.shibapon.net/MusashinoFM"){ImageURL = "http://www.simulradio.jp/data/84.jpg"},															 
															 new RadioStation("湘南ビーチFM", "rtsp://simul.freebit.net/shonanbeachfma"){ImageURL = "http://www.simulradio.jp/data/14.jpg"},															 
															 new RadioStation("レディオ湘南", "rtsp://simul.freebit.net/radioshonan"){ImageURL = "http://www.simulradio.jp/data/15.jpg"},															 															 
															 new RadioStation("FMおだわら", "rtsp://simul.freebit.net/fmodawara"){ImageURL = "http://www.simulradio.jp/data/16.jpg"},															 
															 new RadioStation("かわさきFM", "rtsp://wms013.shibapon.net/FM_K-City"){ImageURL = "http://www.simulradio.jp/data/41.jpg"},
															 new RadioStation("FMやまと", "rtsp://wms013.shibapon.net/FMYamato"){ImageURL = "http://www.simulradio.jp/data/44.jpg"},
															 new RadioStation("FM戸塚", "rtsp://wms013.shibapon.net/FmTotsuka"){ImageURL = "http://www.simulradio.jp/data/47.jpg"},
															 new RadioStation("FMサルース", "rtsp://wms013.shibapon.net/FmSalus"){ImageURL = "http://www.simulradio.jp/data/56.jpg"},
															 new RadioStation("エフエムさがみ", "rtsp://122.29.249.8/fmsagami_simul"){ImageURL = "http://www.simulradio.jp/data/77.jpg"},
															 new RadioStation("FM Kento", "rtsp://wms013.shibapon.net/fmkento"){ImageURL = "http://www.simulradio.jp/data/9.jpg"},															 
															 new RadioStation("FM軽井沢", "rtsp://simul.freebit.net/fmkaruizawa"){ImageURL = "http://www.simulradio.jp/data/10.jpg"},
															 new RadioStation("えふえむ・エヌ・ワン", "rtsp://android.fmn1.jp/live"){ImageURL = "http://www.simulradio.jp/data/20.jpg"},
															 new RadioStation("Ciao!", "rtsp://simul.freebit.net/ciao"){ImageURL = "http://www.simulradio.jp/data/18.jpg"},
															 new RadioStation("MID-FM", "rtsp://wms013.shibapon.net/mid-fm761"){ImageURL = "http://www.simulradio.jp/data/19.jpg"},															 															 
															 new RadioStation("FMおかざき", "rtsp://wms013.shibapon.net/FmOkazaki"){ImageURL = "http://www.simulradio.jp/data/83.jpg"},
															 new RadioStation("RADIO SANQ FM 84.5MHz", "rtsp://wms013.shibapon.net/RadioSANQ"){ImageURL = "http://www.simulradio.jp/data/93.jpg"},															 															 
															 new RadioStation("PORT WAVE", "rtsp://wms013.shibapon.net/PortWave"){ImageURL = "http://www.simulradio.jp/data/17.jpg"},															 
															 new RadioStation("FM CASTLE", "rtsp://211.1.40.29/castle"){ImageURL = "http://www.simulradio.jp/data/21.jpg"},															 
															 new RadioStation("FMいかる", "rtsp://wms013.shibapon.net/FMIkaruAtAyabe"){ImageURL = "http://www.simulradio.jp/data/45.jpg"},
															 new RadioStation("京都リビングエフエム", "rtsp://wms013.shibapon.net/KyotoLivingFM"){ImageURL = "http://www.simulradio.jp/data/90.jpg"},
															 new RadioStation("FM千里", "rtsp://simul.freebit.net/fmsenri"){ImageURL = "http://www.simulradio.jp/data/22.jpg"},
															 new RadioStation("FMひらかた", "rtsp://wms013.shibapon.net/FmHirakata"){ImageURL = "http://www.simulradio.jp/data/33.jpg"},
															 new RadioStation("ウメダFM Be Happy! 78.9", "rtsp://wms013.shibapon.net/FmKita"){ImageURL = "http://www.simulradio.jp/data/55.jpg"},
															 new RadioStation("YES-fm", "rtsp://wms013.shibapon.net/YesFM"){ImageURL = "http://www.simulradio.jp/data/87.jpg"},
															 new RadioStation("エフエムわいわい", "rtsp://simul.freebit.net/fmyy"){ImageURL = "http://www.simulradio.jp/data/23.jpg"},															 															 
															 new RadioStation("エフエム　みっきぃ", "rtsp://wms013.shibapon.net/FmMiki"){ImageURL = "http://www.simulradio.jp/data/25.jpg"},
															 new RadioStation("FM GENKI", "rtsp://wms013.shibapon.net/FmGenki"){ImageURL = "http://www.simulradio.jp/data/37.jpg"},
															 new RadioStation("FMジャングル", "rtsp://wms013.shibapon.net/FmJungle"){ImageURL = "http://www.simulradio.jp/data/39.jpg"},
															 new RadioStation("BAN-BANラジオ", "rtsp://wms013.shibapon.net/BAN-BAN_Radio"){ImageURL = "http://www.simulradio.jp/data/46.jpg"},
															 new RadioStation("FM宝塚", "rtsp://wms013.shibapon.net/FmTakarazuka"){ImageURL = "http://www.simulradio.jp/data/59.jpg"},
															 new RadioStation("FM TANABE", "rtsp://wms013.shibapon.net/FmTanabe"){ImageURL = "http://www.simulradio.jp/data/35.jpg"},
															 new RadioStation("BananaFM", "rtsp://wms013.shibapon.net/BananaFM"){ImageURL = "http://www.simulradio.jp/data/70.jpg"},
															 new RadioStation("ビーチステーション", "rtsp://wms013.shibapon.net/BeachStation"){ImageURL = "http://www.simulradio.jp/data/82.jpg"},
															 new RadioStation("DARAZ FM", "rtsp://wms013.shibapon.net/DarazFM"){ImageURL = "http://www.simulradio.jp/data/51.jpg"},															 															 
															 new RadioStation("FMちゅーピー", "rtsp://wms013.shibapon.net/FmChuPea"){ImageURL = "http://www.simulradio.jp/data/36.jpg"},															 															 
															 new RadioStation("FM高松", "rtsp://wms013.shibapon.net/FmTakamatsu"){ImageURL = "http://www.simulradio.jp/data/29.jpg"},															 															 
															 new RadioStation("FMびざん", "rtsp://wms013.shibapon.net/B-FM791"){ImageURL = "http://www.simulradio.jp/data/43.jpg"},
															 new RadioStation("FM KITAQ", "rtsp://wms013.shibapon.net/FmKitaq"){ImageURL = "http://www.simulradio.jp/data/86.jpg"},
															 new RadioStation("FMしまばら", "rtsp://st1.shimabara.jp/fmlive"){ImageURL = "http://www.simulradio.jp/data/78.jpg"},
															 new RadioStation("NOAS FM", "rtsp://simul.freebit.net/fmnakatsu"){ImageURL = "http://www.simulradio.jp/data/26.jpg"},															 															 
															 new RadioStation("サンシャイン エフエム", "rtsp://simul.freebit.net/sunshinefm"){ImageURL = "http://www.simulradio.jp/data/27.jpg"},															 															 
															 new RadioStation("あまみFM", "rtsp://wms013.shibapon.net/AmamiFM"){ImageURL = "http://www.simulradio.jp/data/65.jpg"},															 															 
															 new RadioStation("エフエム ニライ", "rtsp://wms013.shibapon.net/FmNirai"){ImageURL = "http://www.simulradio.jp/data/28.jpg"},															 
															 new RadioStation("FMいしがき", "rtsp://wms013.shibapon.net/FmIshigaki?WMBitrate=96000"){ImageURL = "http://www.simulradio.jp/data/30.jpg"},															 
															 new RadioStation("FMうるま", "rtsp://wms013.shibapon.net/FmUruma"){ImageURL = "http://www.simulradio.jp/data/48.jpg"},															 
															 new RadioStation("FM21", "rtsp://wms013.shibapon.net/Fm21inOkinawa"){ImageURL = "http://www.simulradio.jp/data/49.jpg"},															 
															 new RadioStation("FMレキオ", "rtsp://wms013.shibapon.net/FmLequio"){ImageURL = "http://www.simulradio.jp/data/50.jpg"},
															 new RadioStation("FMとよみ", "rtsp://wms013.shibapon.net/FmToyomi"){ImageURL = "http://www.simulradio.jp/data/73.jpg"}};

		/// <summary>
		/// One client for all plugin instances and devices. ConnectionCount and MaxConnectionCount
		/// read and write through it.
		/// </summary>
		public static readonly AMFAudioSharedClient _share = new AMFAudioSharedClient();
		/// <summary>
		/// Set on the first update check. The first check only reads the local cache, and later
		/// checks may download.
		/// </summary>
		private static bool _initializedDefaultSimulStation = false;

		/// <summary>
		/// ID of the recording writer plugin. The constructor sets it to the WMA writer plugin's
		/// GUID until settings or the dialog change it.
		/// </summary>
		protected Guid _pluginID;
		protected string _pluginSetting;
	
		public override bool IsLocal
		{
			get
			{
				return false;
			}
		}

		public override string Title
		{
			get
			{
				return "サイマルラジオ";
			}
		}

		public override string Description
		{
			get
			{
				return "サイマルラジオの聴取録音をサポートします。";
			}
		}

		/// <summary>
		/// Resolves the name through the user map. GetStationID throws TunerDeviceException for
		/// names that are unknown, have an empty address, or use a non-rtsp address.
		/// </summary>
		public override ITunerDevice CreateTunerDevice(string stationName)
		{
			return new SimulRadioTunerDevice(GetStationID(stationName),_maxRetryCount,_timeoutSeconds,_retryIntervalSeconds,_pluginID,_pluginSetting);
		}

		public override ITunerDevice CreateDefaultTunerDevice(string stationName)
		{
			RadioStation station = DefaultStations.Where(x => x.Name == stationName).FirstOrDefault();

			if (station == null)
			{
				throw new TunerDeviceException("指定された局の設定が見つかりませんでした。");
			}

			return new SimulRadioTunerDevice(station.ID,_maxRetryCount,_timeoutSeconds,_retryIntervalSeconds,_pluginID,_pluginSetting);
		}

		/// <summary>
		/// Defaults of 3 retries, a 10 second retry interval and a 60 second timeout. SettingParams
		/// or the dialog replace them.
		/// </summary>
		protected int _maxRetryCount = 3;
		/// <summary>
		/// Station name to stream address. Lookups use the default case-sensitive comparer.
		/// </summary>
		private Dictionary<string, string> _stationList = new Dictionary<string, string>();
		protected int _retryIntervalSeconds = 10;
		protected int _timeoutSeconds = 60;
		
		public SimulRadioTunerDevicePlugin()
		{
			// MaxConnectionCount is static, so each new instance resets the shared limit to 3 for
			// all instances.
			MaxConnectionCount = 3;
			_pluginID = typeof(WMAAMF_To_WMAWriterPlugin).GUID;
			// The first construction in the process loads the default list from the cache file
			// synchronously.
			UpdateSimulradioStations();

		}

		/// <summary>
		/// Downloads the remote station list into the cache when the cache is older than a day. A
		/// missing file has an old write time, so it counts as stale. Every error is swallowed, and
		/// callers go on to read whatever cache file exists.
		/// </summary>
		private static void GetStationXML()
		{
			try
			{
				bool update = true;

				try
				{
					if (System.IO.File.GetLastWriteTime(StationsPath) > DateTime.Now.AddDays(-1))
					{
						update = false;
					}
				}
				catch { }

				if (update)
				{
					using (WebClient wc = new WebClient ())
					{
						using (Stream srcstream = wc.OpenRead("http://www.simulradio.jp/android/stations.xml"))
						{
							using (Stream dstStream = System.IO.File.Create(BacupStationsPath))
							{ 
				                // Copies in 1024-byte chunks until Read returns 0 at the end of
				                // the stream.
				                byte[] buffer = new byte[1024];

				                while (true){
				                	int size = srcstream.Read(buffer, 0, buffer.Length);
				                	if (size <= 0)break;
				                	dstStream.Write(buffer, 0, size);
				                }
							}

							// The old cache is deleted first because File.Move throws when the
							// destination exists. A failed delete, for example of an absent file,
							// is ignored.
							try
							{
								System.IO.File.Delete(StationsPath);
							}
							catch{}

							System.IO.File.Move(BacupStationsPath,StationsPath);
						}

					}
				}
			}
			catch 
			{
			}
		}

		/// <summary>
		/// Parses the cache with a forward-only reader. Name, Stream and Logo elements fill the
		/// current fields, and a Station start tag clears them. At each Station end tag an entry is
		/// kept when both name and stream are non-empty. Entries are keyed by stream address, so
		/// the first station with a given address wins. A missing file or bad XML becomes
		/// TunerDeviceException.
		/// </summary>
		private static RadioStation[] ReadSimulradioStations()
		{
			try
			{
				Dictionary<string, string[]> stationDic = new Dictionary<string, string[]>();
				
				using (XmlTextReader reader = new XmlTextReader(StationsPath))
				{
					// With no resolver, external DTDs and entities are not fetched while parsing.
					reader.XmlResolver = null;
					string streamUrl = null;
					string name =  null;
					string logoUrl = null;

					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							switch(reader.Name)
							{
							case "Station":
								logoUrl = null;
								name = null;
								streamUrl = null;
								break;
							case "Name":
								// ReadString returns the element's text content.
								name = reader.ReadString();
								break;
							case "Stream":
								streamUrl = reader.ReadString();
								break;
							case "Logo":
								logoUrl = reader.ReadString();
								break;
							}
						}
						else if (reader.NodeType == XmlNodeType.EndElement)
						{
							switch(reader.Name)
							{
							case "Station":
								if (!string.IsNullOrEmpty(name)&& !string.IsNullOrEmpty(streamUrl) && !stationDic.ContainsKey(streamUrl))
								{
									stationDic.Add(streamUrl, new string[]{name,logoUrl});
								}
								break;
							}
						}
					}
				}

				return stationDic.Select(x=> new RadioStation(x.Value[0], x.Key){ImageURL = x.Value[1]}).ToArray();
			}
			catch(System.IO.IOException ex){
				throw new TunerDeviceException(ex);
			}
			catch (XmlException ex)
			{
				throw new TunerDeviceException(ex);
			}
		}


		/// <summary>
		/// Keeps DefaultSimulStation current in two phases. The first call marks initialization,
		/// stamps the time and parses the existing cache on the calling thread; a failure keeps the
		/// current array. Later calls start a background download and reparse only when the stamp
		/// is over a day old. For example, a first call at 10:00 reads the file, and the first call
		/// after 10:00 the next day starts a refresh. Calls in between return the array as it is.
		/// </summary>
		private static void UpdateSimulradioStations()
		{
				if (!_initializedDefaultSimulStation)
				{
					_initializedDefaultSimulStation = true;
					
					try
					{
						_lastUpdate = DateTime.Now;
						DefaultSimulStation = ReadSimulradioStations();
					}
					catch (TunerDeviceException)
					{

					}
				}
				else if (_lastUpdate < DateTime.Now.AddDays(-1))
				{
					_lastUpdate = DateTime.Now;
					// The delegate's BeginInvoke runs the download and parse off the calling
					// thread. Meanwhile readers keep the old array until the new one is assigned.
					new MethodInvoker(delegate()
					{
						GetStationXML();

						try
						{
							DefaultSimulStation = ReadSimulradioStations();
						}
						catch (TunerDeviceException)
						{

						}
						
					}).BeginInvoke(null, null);
				}
		}

		/// <summary>
		/// Interactive counterpart of GetStationXML, using the same one-day freshness test. A stale
		/// cache is downloaded on the dialog's worker with byte-count progress, and the user may
		/// cancel. The cache is then parsed and its stations appended to the caller's list without
		/// clearing it. DefaultSimulStation is not changed here.
		/// </summary>
		public static DialogResult ShowStationUpdateDialog(IWin32Window window, List<RadioStation> stationList)
		{
			bool update = true;

			try
			{
				if (System.IO.File.GetLastWriteTime(StationsPath) > DateTime.Now.AddDays(-1))
				{
					update = false;
				}
			}
			catch { }

			if (update)
			{
				BackgroundWorkerDialog dialog = new BackgroundWorkerDialog();

				dialog.DoWork += delegate(object sender, DoWorkEventArgs e)
				{
					try
					{
						dialog.ReportProgress(0, "サイマルラジオ局の取得開始");

						using (WebClient wc = new WebClient())
						{

							using (Stream srcstream = wc.OpenRead("http://www.simulradio.jp/android/stations.xml"))
							{
								using (Stream dstStream = System.IO.File.Create(BacupStationsPath))
								{
									int bytes = 0;
									byte[] buffer = new byte[1024];

									while (true)
									{
										if (dialog.CancellationPending)
										{
											// Cancelling returns from inside the using blocks. The
											// partial temp file is closed and the cache is not
											// replaced.
											e.Cancel = true;
											return;
										}
										int size = srcstream.Read(buffer, 0, buffer.Length);
										if (size <= 0) break;
										dstStream.Write(buffer, 0, size);
										// Reports the running total, so two full 1024-byte reads
										// show "2048 byte".
										dialog.ReportProgress(0, (bytes += size) + " byte");
									}
								}

								try
								{
									System.IO.File.Delete(StationsPath);
								}
								catch { }

								System.IO.File.Move(BacupStationsPath, StationsPath);
							}

						}
					}
					catch (System.Net.WebException ex)
					{
						// Network and file errors become TunerDeviceException. Any exception left
						// on the dialog's WorkerException after it closes is rethrown to the
						// caller.
						throw new TunerDeviceException(ex);
					}
					catch (System.IO.IOException ex)
					{
						throw new TunerDeviceException(ex);
					}
				};

				// A result other than OK rethrows the worker's exception when there is one.
				// Otherwise it is treated as a cancel, and the cache is left unread.
				if (System.Windows.Forms.DialogResult.OK != dialog.ShowDialog(window))
				{
					if (dialog.WorkerException != null)
					{
						throw dialog.WorkerException;
					}

					return DialogResult.Cancel;
				}
			}

			// A fresh cache skips the dialog and is parsed directly. A parse failure throws
			// TunerDeviceException here.
			stationList.AddRange(ReadSimulradioStations());
			return DialogResult.OK;
		}

		public override RadioStation[] DefaultStations
		{
			get
			{
				// Every read runs the update check, so the array returned may be replaced shortly
				// after by a background refresh.
				UpdateSimulradioStations();

				return DefaultSimulStation;
			}
		}


		/// <summary>
		/// Copies the current settings into the dialog and takes them back only on OK, so Cancel
		/// leaves every field unchanged. MaxConnectionCount is static, so a change affects all
		/// instances.
		/// </summary>
		public override System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.IWin32Window window, string[] stationNames)
		{
			if (stationNames == null)
			{
				throw new ArgumentNullException("stationNames");
			}

			SimulRadioTunerDialog dialog = new SimulRadioTunerDialog(stationNames);
			dialog.StationValueList = _stationList;
			dialog.MaxRetryCount = _maxRetryCount;
			dialog.MaxConnectionCount = MaxConnectionCount;
			dialog.RetryIntervalSeconds = _retryIntervalSeconds;
			dialog.PluginID = _pluginID;
			dialog.PluginSetting = _pluginSetting;
			dialog.TimeoutSeconds = _timeoutSeconds;
			
			if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog(window))
			{
				// The map becomes whatever dictionary the dialog returns, in place of the one
				// passed in.
				_stationList = dialog.StationValueList;
				_maxRetryCount = dialog.MaxRetryCount;
				MaxConnectionCount = dialog.MaxConnectionCount;
				_retryIntervalSeconds = dialog.RetryIntervalSeconds;
				_timeoutSeconds = dialog.TimeoutSeconds;
				_pluginID = dialog.PluginID;
				_pluginSetting = dialog.PluginSetting;

				return System.Windows.Forms.DialogResult.OK;
			}

			return System.Windows.Forms.DialogResult.Cancel;
		}

		public static int ConnectionCount
		{
			get
			{
				return _share.ConnectionCount;
			}
		}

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
		/// Serializes the settings. NameValueCollection.Add keeps repeated keys, so each station
		/// becomes one more "StationID" value holding a CSV pair of name and address. PluginSetting
		/// may be null.
		/// </summary>
		protected override System.Collections.Specialized.NameValueCollection SettingParams
		{
			get
			{
				NameValueCollection nvc = new NameValueCollection();
				
				foreach(var pair in _stationList)
				{
					nvc.Add("StationID", CSVText.ArrayToCSVText( new string[]{pair.Key, pair.Value},true));
				}
				
				nvc.Add("MaxRetryCount", _maxRetryCount.ToString());
				nvc.Add("RetryIntervalSeconds", _retryIntervalSeconds.ToString());
				nvc.Add("TimeoutSeconds", _timeoutSeconds.ToString());
				nvc.Add("PluginID", _pluginID.ToString());
				nvc.Add("PluginSetting", _pluginSetting);

				return nvc;
			}
			set
			{
				// The map is cleared first, so stations not present in the new collection are
				// dropped.
				_stationList.Clear();
				
				foreach (string key in value.AllKeys)
				{
					// Every key that starts with "StationID" is read, along with all of its
					// values.
					if (key.StartsWith("StationID"))
					{
						foreach (string channelStr in value.GetValues(key))
						{
							string[] array = CSVText.CSVToArray(channelStr, StringSplitOptions.RemoveEmptyEntries);

							// Only values that split into at least two non-empty fields become
							// entries, as name then address. Later duplicates of a name overwrite
							// earlier ones.
							if (array.Length > 1)
							{
								_stationList[array[0]] = array[1];
							}
						}
					}
				}

				// Each number is replaced only when its key exists and parses as an int; otherwise
				// the current value stays. No range check is applied here.
				if(value.Get("MaxRetryCount") != null){
					int retryCount = 0;
					if (int.TryParse(value["MaxRetryCount"], out retryCount))
					{
						_maxRetryCount = retryCount;
					}
				}
				
				if(value.Get("RetryIntervalSeconds") != null){
					int retryInterval = 0;
					if (int.TryParse(value["RetryIntervalSeconds"], out retryInterval))
					{
						_retryIntervalSeconds = retryInterval;
					}
				}

				if(value.Get("TimeoutSeconds") != null){
					int timeoutSeconds = 0;
					if (int.TryParse(value["TimeoutSeconds"], out timeoutSeconds))
					{
						_timeoutSeconds = timeoutSeconds;
					}
				}

				// Text that is not a valid GUID makes the constructor throw, and the error is
				// swallowed so the previous plugin ID stays.
				if(value.Get("PluginID") != null){
					try
					{
						_pluginID = new Guid(value["PluginID"]);
					}
					catch { }
				}
				
				// Applied whenever the key exists, including an empty value.
				if(value.Get("PluginSetting") != null){			
					 _pluginSetting = value["PluginSetting"];	
				}
			}
		}

		public string GetStationID(string stationName)
		{
			if (string.IsNullOrEmpty(stationName))
			{
				throw new ArgumentNullException("stationName");
			}


			string stationID = null;

			if (!_stationList.TryGetValue(stationName, out stationID))
			{
				throw new TunerDeviceException("指定された局の設定が見つかりませんでした。");
			}

			if (string.IsNullOrEmpty(stationID))
			{
				throw new TunerDeviceException("指定された局の設定がNULLです。");
			}

			if (!stationID.ToLower().StartsWith("rtsp://"))
			{
				throw new TunerDeviceException("指定された局のプロトコルは未対応です。");
			}

			return stationID;
		}

		/// <summary>
		/// Adds a station or overwrites one by name. The address scheme is not checked here, so a
		/// non-rtsp address is only rejected when GetStationID looks it up.
		/// </summary>
		public void AddNewStation(string name, string id)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException("id");
			}

			_stationList[name] = id;
		}
	}
}
