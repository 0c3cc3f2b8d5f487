// The stand-in's answers for the program's own outside pages: the daily version check and the
// radiko station feed on the status bar (routes in Sites.cs).
using System;
using System.Linq;
using System.Text;

namespace WebSites
{
	public static partial class WebSitesServer
	{
		/// <summary>The version author.example/soft/RadikaVer.txt announces (a test may change it).</summary>
		public static string RadikaLatestVersion = "1.1.0.0";

		/// <summary>Topics of that version, one a line after it.</summary>
		public static string[] RadikaLatestTopics = { "ラジコのフィード表示を改善", "スケジュール後動作の不具合を修正" };

		/// <summary>author.example/soft/RadikaVer.txt: the version on the first line, then its topics up to an empty line (Shift_JIS).</summary>
		static SiteReply RadikaVersion(SiteRequest r)
		{
			string text = RadikaLatestVersion + "\r\n" + string.Join("\r\n", RadikaLatestTopics) + "\r\n\r\n過去の更新履歴\r\n";
			return new SiteReply { ContentType = "text/plain; charset=Shift_JIS", Body = Encoding.GetEncoding("Shift_JIS").GetBytes(text) };
		}

		/// <summary>radiko.jp/v2/station/feed_PC/{ID}.xml: the songs the station played up to now (newest first) and a notice.</summary>
		static SiteReply RadikoFeed(SiteRequest r)
		{
			string id = r.Match.Groups[1].Value;
			DateTime now = DateTime.Now;
			var songs = SampleSongs(id, now.Date.AddDays(-1)).Concat(SampleSongs(id, now.Date))
				.Where(s => s.Begin <= now).OrderByDescending(s => s.Begin).Take(5);
			var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<feed station=\"" + X(id) + "\">\n");
			sb.AppendFormat("<item stamp=\"{0:yyyy-MM-dd HH:mm:ss}\" type=\"text\" id=\"{1}-notice-{0:yyyyMMdd}\" link=\"http://radiko.jp/#{1}\">{2}</item>\n",
				now.Date, X(id), X(id + " からのお知らせ：番組へのメッセージを募集中です。"));
			foreach (SampleProgram s in songs)
			{
				sb.AppendFormat("<item stamp=\"{0:yyyy-MM-dd HH:mm:ss}\" type=\"music\" id=\"{1}-{2}\" title=\"{3}\" artist=\"{4}\" link=\"http://music.example.jp/song/{1}/{2}\" />\n",
					s.Begin, X(id), s.ID, X(s.Title), X(s.Personality));
			}
			sb.Append("</feed>\n");
			return SiteReply.Text(sb.ToString(), XmlType);
		}
	}
}
