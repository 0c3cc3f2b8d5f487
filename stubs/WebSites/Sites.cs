// The route table of the stand-in web sites and their sample-data generators. Every answer is
// generated for the date the URL asks (or, where the URL holds none, for the days around now).
// Adding a site: one line in Routes plus a generator method.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;

namespace WebSites
{
	/// <summary>One generated programme (or, for the on-air song lists, one song).</summary>
	public sealed class SampleProgram
	{
		public string Station, ID, Title, Personality, Comment;
		public DateTime Begin, End;
	}

	public static partial class WebSitesServer
	{
		/// <summary>Patterns match the lower-cased "http://host" plus the path and query as sent.</summary>
		static readonly Route[] Routes =
		{
			new Route(@"^http://radiko\.jp/v2/api/program/(today|tomorrow)\?", RadikoPrograms),
			new Route(@"^http://www\.tbs\.co\.jp/radio/todays954/(\d{4})/(\d{2})/(\d{2})\.xml$", TBSPrograms),
			new Route(@"^http://cgi4\.nhk\.or\.jp/hensei/program/ch\.cgi\?", NHKPrograms),
			new Route(@"^http://cgi4\.nhk\.or\.jp/hensei/api/sche-nr\.cgi\?", NHKXMLPrograms),
			new Route(@"^http://music\.e-onkyo\.com/0001/PROGRAM_([\w-]+)\.js$", MufiPrograms),
			new Route(@"^http://qs1\.mufi-club\.com/0000/QST_([\w-]+)_(\d{8})\.xml$", MufiSongs),
			new Route(@"^http://tv\.nikkansports\.com/tv\.php\?", NikkanSportsPrograms),
			new Route(@"^http://tv\.yahoo\.co\.jp/listings/\?", YahooListingsPage),
			new Route(@"^http://tv\.yahoo\.co\.jp/ajax/listings/\?", YahooListingsData),
			new Route(@"^http://www5\.nhk\.or\.jp/netradio/app/config\.xml$", NHKConfig),
			new Route(@"^http://radiru-hls\.nhk\.or\.jp/live/(r1|r2|fm)/index\.m3u8$", NHKPlayList),
			new Route(@"^http://radiru-hls\.nhk\.or\.jp/live/(r1|r2|fm)/(\d+)\.ts$", NHKSegment),
			new Route(@"^http://www\.simulradio\.jp/android/stations\.xml$", SimulStationList),
			new Route(@"^http://author\.example/soft/radikaver\.txt$", RadikaVersion),
			new Route(@"^http://radiko\.jp/v2/station/feed_pc/([\w-]+)\.xml$", RadikoFeed),
			new Route(@"^http://radiko\.jp/area$", RadikoAreaPage),
			new Route(@"^http://(fukkou\.)?radiko\.jp/v2/station/list/(JP\d+)\.xml$", RadikoStationList),
			new Route(@"^http://(fukkou\.)?radiko\.jp/v2/api/auth1_fms$", RadikoAuth1),
			new Route(@"^http://(fukkou\.)?radiko\.jp/v2/api/auth2_fms$", RadikoAuth2),
			new Route(@"^http://(fukkou\.)?radiko\.jp/v2/station/stream(_smh)?/([\w-]+)\.xml$", RadikoStreamURL),
		};

		#region sample data
		/// <summary>Radiko stations by area: { ID, name }.</summary>
		public static readonly Dictionary<string, string[][]> RadikoAreas = new Dictionary<string, string[][]>
		{
			{ "JP13", new[] { new[] { "TBS", "TBSラジオ" }, new[] { "QRR", "文化放送" }, new[] { "LFR", "ニッポン放送" }, new[] { "RN1", "ラジオNIKKEI第1" },
				new[] { "INT", "InterFM897" }, new[] { "FMT", "TOKYO FM" }, new[] { "FMJ", "J-WAVE" }, new[] { "JORF", "ラジオ日本" },
				new[] { "BAYFM78", "bayfm78" }, new[] { "NACK5", "NACK5" }, new[] { "YFM", "FMヨコハマ" } } },
			{ "JP27", new[] { new[] { "ABC", "ABCラジオ" }, new[] { "MBS", "MBSラジオ" }, new[] { "OBC", "ラジオ大阪" },
				new[] { "CCL", "FM COCOLO" }, new[] { "802", "FM802" }, new[] { "FMO", "FM OSAKA" } } },
		};

		/// <summary>Yahoo listing stations by category (the same in every area).</summary>
		static readonly Dictionary<string, string[]> YahooStations = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
		{
			{ "AM", new[] { "TBSラジオ", "文化放送", "ニッポン放送", "ラジオ日本", "放送大学ラジオ" } },
			{ "FM", new[] { "Inter-FM", "TOKYO FM", "J-WAVE", "NHK-FM", "BAYFM", "NACK5", "FMヨコハマ" } },
			{ "TV", new[] { "NHK総合", "NHK教育", "日本テレビ", "TBSテレビ" } },
			{ "BS1", new[] { "NHK BS1", "BS日テレ" } },
			{ "BS2", new[] { "NHK BSプレミアム", "BS-TBS" } },
		};

		static readonly Dictionary<string, string> NHKChannels = new Dictionary<string, string>
		{
			{ "05", "ラジオ第1" }, { "06", "ラジオ第2" }, { "07", "NHK-FM" }, { "netr1", "ラジオ第1" }, { "netr2", "ラジオ第2" }, { "netfm", "NHK-FM" },
		};

		/// <summary>The broadcast day's slots: start (hours after 0:00 of the day, past 24 for the small hours), length in minutes, three titles.</summary>
		static readonly object[][] Slots =
		{
			new object[] { 5, 60, "早朝ニュース", "あさいちラジオ", "夜明けのリズム" },
			new object[] { 6, 180, "モーニングワイド", "おはようスタジオ", "朝のラジオ広場" },
			new object[] { 9, 240, "午前のミュージック", "ラジオ散歩道", "ワイド午前便" },
			new object[] { 13, 240, "午後のトーク", "ひるまえ通信", "昼下がりカフェ" },
			new object[] { 17, 240, "夕方ニュースワイド", "帰り道ラジオ", "イブニングライン" },
			new object[] { 21, 180, "ナイトステージ", "夜のリクエスト", "星空ラジオ" },
			new object[] { 24, 180, "ミッドナイト便", "深夜の放送室", "真夜中ジャーナル" },
			new object[] { 27, 120, "明け方の音楽", "静かな夜明け", "ラジオ深夜便" },
		};
		static readonly string[] Hosts = { "山田太郎", "佐藤花子", "鈴木一郎", "田中美咲", "高橋健", "伊藤由美", "渡辺誠", "中村さくら" };
		static readonly string[][] Songs =
		{
			new[] { "風の歌", "ミドリ" }, new[] { "夜明けのブルース", "青空バンド" }, new[] { "City Lights", "Blue Notes" }, new[] { "春の坂道", "さくら組" },
			new[] { "Ocean Drive", "The Waves" }, new[] { "星のメロディー", "ほしの" }, new[] { "帰り道", "夕焼け楽団" }, new[] { "Midnight Radio", "Night Owls" },
		};

		static int Hash(string station)
		{
			int h = 0;
			foreach (char c in station) h += c;
			return h;
		}

		/// <summary>A station's programmes for the broadcast day that starts at 5:00 of day and ends at 5:00 the next day.</summary>
		public static List<SampleProgram> BroadcastDay(string station, DateTime day)
		{
			var list = new List<SampleProgram>();
			int h = Hash(station);
			for (int i = 0; i < Slots.Length; i++)
			{
				DateTime begin = day.Date.AddHours((int)Slots[i][0]);
				string title = (string)Slots[i][2 + h % 3];
				list.Add(new SampleProgram
				{
					Station = station,
					ID = day.ToString("yyyyMMdd") + i,
					Title = title,
					Personality = Hosts[(i + h) % Hosts.Length],
					Comment = begin.ToString("yyyy年M月d日", CultureInfo.InvariantCulture) + "（" + "日月火水木金土"[(int)begin.DayOfWeek] + "）の「" + title + "」です。",
					Begin = begin,
					End = begin.AddMinutes((int)Slots[i][1]),
				});
			}
			return list;
		}

		/// <summary>A station's programmes that begin in [from, to).</summary>
		public static List<SampleProgram> SamplePrograms(string station, DateTime from, DateTime to)
		{
			var list = new List<SampleProgram>();
			for (DateTime day = from.Date.AddDays(-1); day < to; day = day.AddDays(1))
				list.AddRange(BroadcastDay(station, day).Where(p => p.Begin >= from && p.Begin < to));
			return list;
		}

		/// <summary>The songs a station played on a calendar day (Title: song, Personality: artist).</summary>
		public static List<SampleProgram> SampleSongs(string station, DateTime day)
		{
			int h = Hash(station);
			return Enumerable.Range(0, Songs.Length).Select(i =>
			{
				DateTime begin = day.Date.AddHours(1 + 3 * i).AddMinutes(10 + h % 20);
				string[] song = Songs[(i + h) % Songs.Length];
				return new SampleProgram { Station = station, ID = day.ToString("yyyyMMdd") + i, Title = song[0], Personality = song[1], Begin = begin, End = begin.AddSeconds(200 + 7 * i) };
			}).ToList();
		}

		/// <summary>The broadcast day a site's "today" means now: it changes at 5:00.</summary>
		static DateTime BroadcastToday()
		{
			DateTime now = DateTime.Now;
			return now.Hour < 5 ? now.Date.AddDays(-1) : now.Date;
		}

		static string X(string s)
		{
			return SecurityElement.Escape(s ?? "");
		}

		static DateTime ParseDate(string s, string format)
		{
			return DateTime.ParseExact(s, format, CultureInfo.InvariantCulture);
		}

		const string XmlType = "application/xml; charset=utf-8", HtmlType = "text/html; charset=utf-8";
		#endregion

		/// <summary>radiko.jp/v2/api/program/{today|tomorrow}?area_id=JPnn: all the area's stations for the broadcast day.</summary>
		static SiteReply RadikoPrograms(SiteRequest r)
		{
			string[][] stations;
			if (!RadikoAreas.TryGetValue(r.Query("area_id") ?? "", out stations)) return SiteReply.Error(404, "unknown area");
			DateTime day = BroadcastToday().AddDays(r.Match.Groups[1].Value.ToLowerInvariant() == "today" ? 0 : 1);
			var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<radiko>\n<ttl>1800</ttl>\n<srvtime>");
			sb.Append((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).Append("</srvtime>\n<stations>\n");
			foreach (string[] st in stations)
			{
				sb.AppendFormat("<station id=\"{0}\">\n<name>{1}</name>\n<scd>\n<progs>\n<date>{2:yyyyMMdd}</date>\n", st[0], X(st[1]), day);
				foreach (SampleProgram p in BroadcastDay(st[0], day))
				{
					sb.AppendFormat("<prog ft=\"{0:yyyyMMddHHmmss}\" to=\"{1:yyyyMMddHHmmss}\" ftl=\"{0:HHmm}\" tol=\"{1:HHmm}\" dur=\"{2}\">\n", p.Begin, p.End, (int)(p.End - p.Begin).TotalSeconds);
					sb.AppendFormat("<title>{0}</title>\n<sub_title />\n<pfm>{1}</pfm>\n", X(p.Title), X(p.Personality));
					sb.AppendFormat("<desc>{0}</desc>\n", X(p.Comment + "<br />メール：<a href=\"mailto:" + st[0].ToLowerInvariant() + "@example.jp\">こちら</a>"));
					sb.AppendFormat("<info>{0}</info>\n", X("<img src=\"http://radiko.jp/res/program/DEFAULT_IMAGE/" + st[0] + "/" + p.ID + ".jpg\" />"));
					sb.AppendFormat("<metas>\n<meta name=\"twitter-hash\" value=\"#{0}\" />\n</metas>\n", st[0].ToLowerInvariant());
					sb.AppendFormat("<url>http://www.example.jp/{0}/{1}/</url>\n</prog>\n", st[0].ToLowerInvariant(), p.ID);
				}
				sb.Append("</progs>\n</scd>\n</station>\n");
			}
			sb.Append("</stations>\n</radiko>\n");
			return SiteReply.Text(sb.ToString(), XmlType);
		}

		/// <summary>www.tbs.co.jp/radio/todays954/yyyy/MM/dd.xml: TBS's broadcast day, times as HHmm (the small hours as 00-04).</summary>
		static SiteReply TBSPrograms(SiteRequest r)
		{
			DateTime day = new DateTime(int.Parse(r.Match.Groups[1].Value), int.Parse(r.Match.Groups[2].Value), int.Parse(r.Match.Groups[3].Value));
			var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
			sb.AppendFormat("<todays954 date=\"{0:yyyyMMdd}\">\n", day);
			foreach (SampleProgram p in BroadcastDay("TBS", day))
			{
				sb.AppendFormat("<program time=\"{0:HHmm}\" title=\"{1}\" href=\"/radio/program/{2}/\">\n", p.Begin, X(p.Title), p.ID);
				sb.AppendFormat("<guestinfo>{0}</guestinfo>\n<prginfo>{1}</prginfo>\n", X(p.Personality), X(p.Comment));
				sb.AppendFormat("<image_url>http://www.tbs.co.jp/radio/img/{0}.jpg</image_url>\n", p.ID);
				sb.AppendFormat("<childinfo><program time=\"{0:HHmm}\" title=\"コーナー\" /></childinfo>\n</program>\n", p.Begin.AddMinutes(30));
			}
			sb.Append("</todays954>\n");
			return SiteReply.Text(sb.ToString(), XmlType);
		}

		/// <summary>cgi4.nhk.or.jp/hensei/program/ch.cgi?tz=all&amp;ch=05&amp;area=130&amp;date=yyyy-MM-dd: HTML grid of the broadcast day, 12-hour times.</summary>
		static SiteReply NHKPrograms(SiteRequest r)
		{
			string ch = r.Query("ch") ?? "", name;
			if (!NHKChannels.TryGetValue(ch, out name)) return SiteReply.Error(404, "unknown channel");
			DateTime day = ParseDate(r.Query("date"), "yyyy-MM-dd");
			var sb = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>NHK番組表 " + name + "</title></head><body>\n");
			sb.Append("<table class=\"programTable\">\n<tr><th class=\"hours smallerFont\">時</th><th>").Append(name).Append("</th><th>内容</th></tr>\n");
			foreach (SampleProgram p in BroadcastDay("NHK" + ch, day))
			{
				sb.AppendFormat("<tr><td class=\"titleCell\" rowspan=\"{0}\"><span class=\"content\">{1}:{2:mm}</span> <a href=\"prg.cgi?area={3}&amp;ch={4}&amp;id={5}\">{6}</a></td>",
					(int)(p.End - p.Begin).TotalMinutes, p.Begin.Hour % 12, p.Begin, X(r.Query("area")), ch, p.ID, X(p.Title));
				sb.AppendFormat("<td class=\"dataText\">出演：{0}<br>{1}</td></tr>\n", X(p.Personality), X(p.Comment));
			}
			sb.Append("</table>\n</body></html>\n");
			return SiteReply.Text(sb.ToString(), HtmlType);
		}

		/// <summary>cgi4.nhk.or.jp/hensei/api/sche-nr.cgi?tz=all&amp;ch=netr1&amp;date=yyyy-MM-dd: XML items of the broadcast day.</summary>
		static SiteReply NHKXMLPrograms(SiteRequest r)
		{
			string ch = r.Query("ch") ?? "", name;
			if (!NHKChannels.TryGetValue(ch, out name)) return SiteReply.Error(404, "unknown channel");
			DateTime day = ParseDate(r.Query("date"), "yyyy-MM-dd");
			var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<root>\n");
			foreach (SampleProgram p in BroadcastDay("NHK" + ch, day))
			{
				sb.AppendFormat("<item>\n<ch>{0}</ch>\n<title>{1}</title>\n<subtitle>{2}</subtitle>\n<act>{3}</act>\n", ch, X(p.Title), X(p.Comment), X(p.Personality));
				sb.AppendFormat("<link>http://cgi4.nhk.or.jp/hensei/program/p.cgi?ch={0}&amp;id={1}</link>\n", ch, p.ID);
				sb.AppendFormat("<starttime>{0:yyyy-MM-dd HH:mm:ss}</starttime>\n<endtime>{1:yyyy-MM-dd HH:mm:ss}</endtime>\n</item>\n", p.Begin, p.End);
			}
			sb.Append("</root>\n");
			return SiteReply.Text(sb.ToString(), XmlType);
		}

		/// <summary>music.e-onkyo.com/0001/PROGRAM_{ID}.js: a JSON-like script of the station's programmes from yesterday to a week ahead.</summary>
		static SiteReply MufiPrograms(SiteRequest r)
		{
			string id = r.Match.Groups[1].Value;
			var items = new List<string>();
			for (DateTime day = BroadcastToday().AddDays(-1); day <= BroadcastToday().AddDays(6); day = day.AddDays(1))
			{
				foreach (SampleProgram p in BroadcastDay(id, day))
				{
					TimeSpan b = p.Begin - day, e = p.End - day;
					items.Add(string.Format("{{\"programId\":\"{0}{1}\",\"title\":\"{2}\",\"url\":\"http:\\/\\/music.e-onkyo.com\\/program\\/{0}\\/{1}\",\"comment\":\"{3}\",\"ymd\":\"{4:yyyyMMdd}\",\"beginHHMM\":\"{5:00}{6:00}\",\"endHHMM\":\"{7:00}{8:00}\",\"isRecorded\":false}}",
						id, p.ID, p.Title, p.Comment, day, (int)b.TotalHours, b.Minutes, (int)e.TotalHours, e.Minutes));
				}
			}
			return SiteReply.Text("var mufiProgram = {\"stationId\":\"" + id + "\",\"programs\":[\n" + string.Join(",\n", items) + "\n]};\n", "application/javascript; charset=utf-8");
		}

		/// <summary>qs1.mufi-club.com/0000/QST_{ID}_yyyyMMdd.xml: the songs played on that day, times in Unix seconds.</summary>
		static SiteReply MufiSongs(SiteRequest r)
		{
			string id = r.Match.Groups[1].Value;
			DateTime day = ParseDate(r.Match.Groups[2].Value, "yyyyMMdd");
			if (day > DateTime.Today) return SiteReply.Error(404, "no list yet");
			var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
			sb.AppendFormat("<qst station=\"{0}\" date=\"{1:yyyyMMdd}\">\n", id, day);
			foreach (SampleProgram s in SampleSongs(id, day))
			{
				sb.AppendFormat("<qe>\n<title>{0}</title>\n<artist>{1}</artist>\n", X(s.Title), X(s.Personality));
				sb.AppendFormat("<ec_info type=\"location\">http://music.e-onkyo.com/song/{0}/{1}</ec_info>\n", id, s.ID);
				sb.AppendFormat("<t_begin t=\"{0}\" />\n<t_end t=\"{1}\" />\n</qe>\n", Unix(s.Begin), Unix(s.End));
			}
			sb.Append("</qst>\n");
			return SiteReply.Text(sb.ToString(), XmlType);
		}

		static long Unix(DateTime local)
		{
			return (long)(local.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
		}

		/// <summary>tv.nikkansports.com/tv.php?...&amp;template=ical&amp;station=0054&amp;sdate=yyyyMMdd: iCalendar of the programmes beginning that day, in JST.</summary>
		static SiteReply NikkanSportsPrograms(SiteRequest r)
		{
			string station = r.Query("station");
			if (string.IsNullOrEmpty(station) || r.Query("template") != "ical") return SiteReply.Error(404, "unknown listing");
			DateTime day = ParseDate(r.Query("sdate"), "yyyyMMdd");
			var sb = new StringBuilder("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//tv.nikkansports.com//TV Guide//JA\r\n");
			sb.Append("BEGIN:VTIMEZONE\r\nTZID:Asia/Tokyo\r\nBEGIN:STANDARD\r\nDTSTART:19700101T000000\r\nTZOFFSETFROM:+0900\r\nTZOFFSETTO:+0900\r\nTZNAME:JST\r\nEND:STANDARD\r\nEND:VTIMEZONE\r\n");
			foreach (SampleProgram p in SamplePrograms(station, day, day.AddDays(1)))
			{
				sb.AppendFormat("BEGIN:VEVENT\r\nDTSTART;TZID=Asia/Tokyo:{0:yyyyMMdd'T'HHmmss}\r\nDTEND;TZID=Asia/Tokyo:{1:yyyyMMdd'T'HHmmss}\r\n", Jst(p.Begin), Jst(p.End));
				sb.AppendFormat("SUMMARY:{0}\r\nDESCRIPTION:http://tv.nikkansports.com/tv.php?mode=06&site=007&station={1}&sdate={2:yyyyMMdd}&stime={2:HHmm}\r\nEND:VEVENT\r\n", p.Title, station, p.Begin);
			}
			sb.Append("END:VCALENDAR\r\n");
			return SiteReply.Text(sb.ToString(), "text/calendar; charset=utf-8");
		}

		static DateTime Jst(DateTime local)
		{
			return local.ToUniversalTime().AddHours(9);
		}

		/// <summary>tv.yahoo.co.jp/listings/?...: the page sets the session cookie and names the data URL in its script.</summary>
		static SiteReply YahooListingsPage(SiteRequest r)
		{
			if (!YahooStations.ContainsKey(r.Query("t") ?? "") || string.IsNullOrEmpty(r.Query("a"))) return SiteReply.Error(404, "unknown listing");
			string data = "http://tv.yahoo.co.jp/ajax/listings/" + r.Url.Query.Replace("?&", "?");
			var reply = SiteReply.Text("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>ラジオ番組表 - Yahoo!テレビ</title></head><body>\n<div id=\"listings\">読み込み中…</div>\n"
				+ "<script type=\"text/javascript\">var listingsUrl = \"" + data + "\";</script>\n</body></html>\n", HtmlType);
			if (r.Header("Cookie") == null) reply.Headers.Add("Set-Cookie: B=" + Guid.NewGuid().ToString("N") + "; path=/");
			return reply;
		}

		/// <summary>tv.yahoo.co.jp/ajax/listings/?...: the listing table (needs the cookie); st/va give the hours shown from 0:00 of d.</summary>
		static SiteReply YahooListingsData(SiteRequest r)
		{
			string[] stations;
			if ((r.Header("Cookie") ?? "").IndexOf("B=", StringComparison.Ordinal) < 0) return SiteReply.Error(403, "no session cookie");
			if (!YahooStations.TryGetValue(r.Query("t") ?? "", out stations)) return SiteReply.Error(404, "unknown category");
			DateTime day = ParseDate(r.Query("d"), "yyyyMMdd");
			DateTime from = day.AddHours(int.Parse(r.Query("st") ?? "5")), to = from.AddHours(int.Parse(r.Query("va") ?? "24"));
			var sb = new StringBuilder("<div class=\"listings\">\n<table class=\"channel" + stations.Length + "\">\n<tr>");
			foreach (string st in stations) sb.Append("<th class=\"station\">").Append(X(st)).Append("</th>");
			sb.Append("</tr>\n");
			// Every station shares the slot times, so each row holds one cell per station in column order.
			List<SampleProgram>[] columns = stations.Select(st => SamplePrograms(st, from, to)).ToArray();
			for (int row = 0; row < columns[0].Count; row++)
			{
				sb.Append("<tr>");
				foreach (List<SampleProgram> column in columns)
				{
					SampleProgram p = column[row];
					sb.AppendFormat("<td rowspan=\"{0}\"><span class=\"time\">{1}:{2:mm}</span><a class=\"title\" href=\"/program/{3}/?d={4:yyyyMMdd}\">{5}</a><p class=\"desc\">{6}</p></td>",
						(int)(p.End - p.Begin).TotalMinutes, (int)(p.Begin - day).TotalHours, p.Begin, Hash(p.Station) + p.ID, day, X(p.Title), X(p.Comment));
				}
				sb.Append("</tr>\n");
			}
			sb.Append("</table>\n</div>\n");
			return SiteReply.Text(sb.ToString(), HtmlType);
		}
	}
}
