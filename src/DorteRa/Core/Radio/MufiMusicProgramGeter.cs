/*
 * Registers a Mufi on-air song source as a plugin by wrapping a MufiMusicProgramGeter in
 * DBRadioProgramGeter under the prefix "MufiMusic_". BaseMufiGeter holds a static table that maps
 * a station frequency to the Mufi station ID, and opens a dialog to edit that ID.
 * MufiMusicProgramGeter builds a URL from the station ID and date, streams the XML with
 * XmlTextReader, and turns each qe element into a RadioProgram. All GetPrograms calls share one
 * static semaphore, so at most two downloads run at once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Threading;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// Mufiオンエア曲情報取得プラグイン
	/// </summary>
	[System.Runtime.InteropServices.Guid("304B06C6-6310-4907-AA83-31A48A4E1BBF")]
	public class MufiMusicProgramGeterPlugin : DBRadioProgramGeter, IRadioProgramGeterPlugin
	{
		#region IRadioProgramGeterPlugin メンバ

		/// <summary>
		/// 名称
		/// </summary>
		public string Title
		{
			get { return "Mufiオンエア曲"; }
		}

		/// <summary>
		/// 説明
		/// </summary>
		public string Description
		{
			get { return "Mufiサービスからオンエア曲情報を取得します。"; }
		}

		/// <summary>
		/// GUID
		/// </summary>
		public Guid Guid
		{
			// Reads the Guid attribute of the runtime type, so the value is the attribute declared
			// on this plugin class.
			get { return this.GetType().GUID; }
		}

		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MufiMusicProgramGeterPlugin() : base(new MufiMusicProgramGeter(), "MufiMusic_") { }
	}

	/// <summary>
	/// Shared base for Mufi geters: the station table is static and read-only in use, and the ID it
	/// yields is the argument that GetPrograms expects.
	/// </summary>
	public abstract class BaseMufiGeter : BaseRadioProgramGeter
	{
		/// <summary>
		/// FreqToArg matches Freq exactly, so a tuner frequency must equal one of these values; for
		/// example, 80000000 maps to "TFM".
		/// </summary>
		private static MufiStation[] _stations = new MufiStation[]
		{
			new MufiStation(){Freq=558000,Name="ラジオ関西",ID="RADIO-KANSAI"},
			new MufiStation(){Freq=954000,Name="TBSラジオ",ID="TBS-RADIO"},
			new MufiStation(){Freq=1008000,Name="ABCラジオ",ID="ABC-RADIO"},
			new MufiStation(){Freq=1134000,Name="文化放送",ID="BUNCAHOUSOU"},
			new MufiStation(){Freq=1143000,Name="KBS京都",ID="KBSKYOTO"},
			new MufiStation(){Freq=1179000,Name="MBSラジオ",ID="MBS-RADIO"},
			new MufiStation(){Freq=1242000,Name="ニッポン放送",ID="NIPPONHOUSOU"},
			new MufiStation(){Freq=1314000,Name="ラジオ大阪",ID="RADIO-OSAKA"},
			new MufiStation(){Freq=1422000,Name="ラジオ日本",ID="RADIO-NIPPON"},
			new MufiStation(){Freq=76100000,Name="Inter-FM",ID="INTERFM"},
			new MufiStation(){Freq=76500000,Name="FM-COCOLO",ID="COCOLO"},
			new MufiStation(){Freq=78000000,Name="BayFM",ID="BAY-FM"},
			new MufiStation(){Freq=79500000,Name="NACK5",ID="NACK5"},
			new MufiStation(){Freq=80000000,Name="TOKYO FM",ID="TFM"},
			new MufiStation(){Freq=80200000,Name="FM802",ID="FM802"},
			new MufiStation(){Freq=81300000,Name="J-WAVE",ID="JWAVE"},
			new MufiStation(){Freq=84700000,Name="FMヨコハマ",ID="FMYOKOHAMA"},
			new MufiStation(){Freq=85100000,Name="FM-OOSAKA",ID="OOSAKA"},
			new MufiStation(){Freq=89400000,Name="α-STATION",ID="ALPHA"},
			new MufiStation(){Freq=89900000,Name="Kiss-FM KOBE",ID="Kiss-fm"},
		};

		public class MufiStation
		{
			public int Freq { get; set; }
			public string Name { get; set; }
			public string ID { get; set; }
		}

		public override string EditRadioStation(IWin32Window dialogOwner, string arg)
		{
			// The dialog gets this geter and starts from the current argument; cancelling returns
			// arg unchanged, so the stored setting is only replaced on OK.
			using (MufiDialog dia = new MufiDialog(this))
			{
				dia.SelectID = arg;
				if (DialogResult.OK == dia.ShowDialog(dialogOwner))
				{
					return dia.SelectID;
				}
				else
				{
					return arg;
				}
			}
		}

		public string FreqToArg(int freq)
		{
			// Array.Find returns the first matching entry or null; for example, 80000000 gives
			// "TFM", while a frequency not in the table gives null.
			MufiStation station = Array.Find<MufiStation>(_stations, x => x.Freq == freq);
			if (station == null)
			{
				return null;
			}
			else
			{
				return station.ID;
			}
		}
	}

	/// <summary>
	/// Mufiオンエア曲情報取得クラス
	/// </summary>
	public class MufiMusicProgramGeter : BaseMufiGeter
	{
		/// <summary>
		/// Static, so the limit of two concurrent downloads holds across every
		/// MufiMusicProgramGeter instance.
		/// </summary>
		private static Semaphore semaphore = new Semaphore(2, 2);

		/// <summary>
		/// Mufiオンエア曲情報取得
		/// </summary>
		/// <param name="id">取得する局のID</param>
		/// <param name="date">取得する日</param>
		/// <returns>番組情報</returns>
		/// <exception cref="System.Net.WebException">通信に失敗しました</exception>
		/// <exception cref="RadioProgramGeterException">情報の取得に失敗しました</exception>
		private RadioProgram[] GetMufiMusicPrograms(string id, DateTime date)
		{
			// An empty or null ID fails before any network access, with a message saying the Mufi
			// setting is missing.
			if (string.IsNullOrEmpty(id))
			{
				throw new RadioProgramGeterException("Mufiについての設定が未設定です。");
			}

			// Only today and earlier can be requested; any time on today's date passes because
			// both sides are compared by date only.
			if (date.Date > DateTime.Now.Date)
			{
				throw new RadioProgramGeterException("日付指定が範囲外です。");
			}

			// For ID "TFM", this gives a file named QST_TFM_ followed by the date digits in
			// yyyyMMdd form and ".xml".
			string url = string.Concat("http://qs1.mufi-club.com/0000/QST_", id, date.ToString("_yyyyMMdd"), ".xml");
			try
			{
				using (XmlReader r = new XmlTextReader(url))
				{
					List<RadioProgram> musics = new List<RadioProgram>();
					// Holds the qe record being filled, and is null between records, so title or
					// time elements outside a qe are skipped.
					RadioProgram program = null;
					while (r.Read())
					{
						if (r.NodeType == XmlNodeType.Element)
						{
							switch (r.Name)
							{
								case "qe":
									program = new RadioProgram();
									// Old days stay valid for a month after the requested date;
									// today and yesterday expire five minutes from now, cut to the
									// whole minute, so 10:12:34.567 becomes 10:17:00.000.
									program.ExpirationDate = date.Date.AddMonths(1);
									if (date.Date >= DateTime.Now.AddDays(-1).Date)
									{
										program.ExpirationDate = DateTime.Now.AddMinutes(5);
										program.ExpirationDate = program.ExpirationDate.AddSeconds(-program.ExpirationDate.Second);
										program.ExpirationDate = program.ExpirationDate.AddMilliseconds(-program.ExpirationDate.Millisecond);
									}

									break;
								case "title":
									// Inside the switch, continue moves on to the next r.Read() of
									// the while loop, skipping elements that come before any qe.
									if (program == null) continue;
									program.Title = System.Web.HttpUtility.HtmlDecode(r.ReadString());
									break;
								case "artist":
									if (program == null) continue;
									program.Personality = System.Web.HttpUtility.HtmlDecode(r.ReadString());
									break;
								case "ec_info":
									if (program == null) continue;
									// Only an ec_info whose type attribute is "location" sets the
									// URL; other ec_info types leave it as it was.
									if (r.GetAttribute("type") == "location")
									{
										program.URL = r.ReadString();
									}
									break;
								case "t_begin":
									if (program == null) continue;
									int beginoffset;
									// The t attribute is whole seconds since the 1970 epoch;
									// t=3600 gives one hour after the epoch, which is then
									// converted to local time.
									if (int.TryParse(r.GetAttribute("t"), out beginoffset))
									{
										DateTime begin = new DateTime(1970, 1, 1, 0, 0, 0);
										try
										{
											begin = begin.AddSeconds(int.Parse(r.GetAttribute("t")));
										}
										catch (Exception e)
										{
											throw new RadioProgramGeterException(e);
										}
										begin = TimeZone.CurrentTimeZone.ToLocalTime(begin);
										program.Begin = begin;
									}
									break;
								case "t_end":
									if (program == null) continue;
									// Same conversion as t_begin; if t is missing or not an int,
									// End is left unset.
									int endoffset;
									if (int.TryParse(r.GetAttribute("t"), out endoffset))
									{
										DateTime end = new DateTime(1970, 1, 1, 0, 0, 0);
										try
										{
											end = end.AddSeconds(int.Parse(r.GetAttribute("t")));
										}
										catch (Exception e)
										{
											throw new RadioProgramGeterException(e);
										}
										end = TimeZone.CurrentTimeZone.ToLocalTime(end);
										program.End = end;
									}
									break;
							}
						}
						else if (r.NodeType == XmlNodeType.EndElement && r.Name == "qe" && program != null)
						{
							// Only songs whose local begin date equals the requested date are
							// kept; ProgramID is the date digits plus the running count, so the
							// third kept song ends in "2".
							if (program.Begin.Date == date.Date)
							{
								program.ProgramID = date.ToString("yyyyMMdd") + musics.Count;
								musics.Add(program);
							}

							// Reset so that elements after this record's end are not attached to
							// it.
							program = null;
						}
					}

					return musics.ToArray();
				}
			}
			catch (XmlException e)
			{
				// XML and network failures both reach callers as RadioProgramGeterException with
				// the original exception inside.
				throw new RadioProgramGeterException(e);
			}
			catch (System.Net.WebException e)
			{
				throw new RadioProgramGeterException(e);
			}
		}

		/// <summary>
		/// オンエア曲情報を取得
		/// </summary>
		public override RadioProgram[] GetPrograms(string id, DateTime date)
		{
			// Blocks while two fetches are running; the finally block releases the slot even when
			// the fetch throws.
			semaphore.WaitOne();
			try
			{
				List<RadioProgram> retval = new List<RadioProgram>();
				retval.AddRange(GetMufiMusicPrograms(id, date));
				return retval.ToArray();
			}
			finally
			{
				semaphore.Release();
			}
		}
	}
}
