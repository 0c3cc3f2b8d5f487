// The Radiko service pages a tuner reads before it plays: the area, the station lists, the
// sign-in (auth1_fms/auth2_fms, answered plainly: any partial key is accepted) and the stream
// URL list, whose item points at the RTMP stand-in (stubs/RtmpServer) at RtmpUrl.
using System;
using System.Linq;
using System.Text;

namespace WebSites
{
	public static partial class WebSitesServer
	{
		/// <summary>
		/// The RTMP server the stream URL lists name: RADIKA_RTMP_URL, or the RtmpServer stand-in
		/// at its default port. Tests set it to their in-process server.
		/// </summary>
		public static string RtmpUrl = Environment.GetEnvironmentVariable("RADIKA_RTMP_URL") ?? "rtmp://127.0.0.1:1935";

		/// <summary>The area radiko.jp/area reports.</summary>
		public static string RadikoArea = "JP13";

		/// <summary>Fukkou radiko stations by area: { ID, name }.</summary>
		public static readonly System.Collections.Generic.Dictionary<string, string[][]> HukkouAreas = new System.Collections.Generic.Dictionary<string, string[][]>
		{
			{ "JP3", new[] { new[] { "IBC", "IBC岩手放送" }, new[] { "FMI", "エフエム岩手" } } },
			{ "JP4", new[] { new[] { "TBC", "東北放送" }, new[] { "DATEFM", "Date fm" } } },
			{ "JP7", new[] { new[] { "RFC", "ラジオ福島" }, new[] { "FMF", "ふくしまFM" } } },
		};

		/// <summary>radiko.jp/area: the area as a class name.</summary>
		static SiteReply RadikoAreaPage(SiteRequest r)
		{
			return SiteReply.Text("document.write('<span class=\"" + RadikoArea + "\">TOKYO JAPAN</span>');\n", "text/javascript; charset=utf-8");
		}

		/// <summary>(fukkou.)radiko.jp/v2/station/list/JPnn.xml</summary>
		static SiteReply RadikoStationList(SiteRequest r)
		{
			bool hukkou = r.Match.Groups[1].Value.Length > 0;
			string area = r.Match.Groups[2].Value.ToUpperInvariant();
			string[][] stations;
			if (!(hukkou ? HukkouAreas : RadikoAreas).TryGetValue(area, out stations)) return SiteReply.Error(404, "unknown area");
			var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<stations area_id=\"" + area + "\">\n");
			foreach (string[] st in stations)
			{
				sb.AppendFormat("<station>\n<id>{0}</id>\n<name>{1}</name>\n<ascii_name>{0}</ascii_name>\n<href>http://www.example.jp/{2}/</href>\n", st[0], X(st[1]), st[0].ToLowerInvariant());
				foreach (string size in new[] { "xsmall", "small", "medium", "large" })
				{
					sb.AppendFormat("<logo_{1}>http://radiko.jp/station/logo/{0}/logo_{1}.png</logo_{1}>\n", st[0], size);
				}
				sb.Append("</station>\n");
			}
			sb.Append("</stations>\n");
			return SiteReply.Text(sb.ToString(), XmlType);
		}

		/// <summary>auth1_fms: a token and where the partial key lies in the player's key.</summary>
		static SiteReply RadikoAuth1(SiteRequest r)
		{
			var reply = SiteReply.Text("please send a part of key", "text/plain; charset=utf-8");
			reply.Headers.Add("X-Radiko-AuthToken: " + Guid.NewGuid().ToString("N"));
			reply.Headers.Add("X-Radiko-KeyOffset: 8");
			reply.Headers.Add("X-Radiko-KeyLength: 16");
			return reply;
		}

		/// <summary>auth2_fms: the area, for a request carrying a token.</summary>
		static SiteReply RadikoAuth2(SiteRequest r)
		{
			if (string.IsNullOrEmpty(r.Header("X-Radiko-AuthToken"))) return SiteReply.Error(401, "no token");
			return SiteReply.Text("\r\n\r\n" + RadikoArea + ",東京都,tokyo Japan\r\n", "text/plain; charset=utf-8");
		}

		/// <summary>(fukkou.)radiko.jp/v2/station/stream(_smh)/ID.xml: the station's stream URLs.</summary>
		static SiteReply RadikoStreamURL(SiteRequest r)
		{
			string id = r.Match.Groups[3].Value;
			string url = RtmpUrl.TrimEnd('/') + "/" + id + "/_definst_/simul-stream.stream";
			return SiteReply.Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<url>\n<item>" + X(url) + "</item>\n</url>\n", XmlType);
		}
	}
}
