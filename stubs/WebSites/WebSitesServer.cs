// Stand-in for the outside web sites (radiko.jp, www.tbs.co.jp, cgi4.nhk.or.jp, music.e-onkyo.com,
// qs1.mufi-club.com, tv.nikkansports.com, tv.yahoo.co.jp), which can't be reached from here. It is
// no part of the program: it listens on 127.0.0.1 as a plain HTTP proxy (http_proxy for Mono's
// WebClient/HttpWebRequest, or WebRequest.DefaultWebProxy in-process) and answers each known URL
// with sample data generated at request time, for the dates the URL asks, in that site's format
// (Sites.cs). Unknown URLs get 404. Start: mono WebSites.exe [port] (default 8089).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace WebSites
{
	/// <summary>One request: Url is absolute (http://host/path?query) whether the client sent it so or by a Host header.</summary>
	public sealed class SiteRequest
	{
		public string Method;
		public Uri Url;
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public byte[] Body;
		/// <summary>The route's match on the URL.</summary>
		public Match Match;

		/// <summary>A query value, unescaped, or null.</summary>
		public string Query(string name)
		{
			foreach (string part in Url.Query.TrimStart('?').Split('&'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && Uri.UnescapeDataString(part.Substring(0, eq)) == name) return Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
			}
			return null;
		}

		public string Header(string name)
		{
			string v;
			return Headers.TryGetValue(name, out v) ? v : null;
		}
	}

	/// <summary>One answer. Headers are extra header lines ("Name: value").</summary>
	public sealed class SiteReply
	{
		public int Status = 200;
		public string ContentType = "text/plain; charset=utf-8";
		public byte[] Body = new byte[0];
		public List<string> Headers = new List<string>();

		public static SiteReply Text(string text, string contentType)
		{
			return new SiteReply { ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
		}

		public static SiteReply Error(int status, string text)
		{
			return new SiteReply { Status = status, Body = Encoding.UTF8.GetBytes(text + "\n") };
		}
	}

	public static partial class WebSitesServer
	{
		sealed class Route
		{
			public readonly Regex Pattern;
			public readonly Func<SiteRequest, SiteReply> Handler;
			public Route(string pattern, Func<SiteRequest, SiteReply> handler)
			{
				Pattern = new Regex(pattern, RegexOptions.IgnoreCase);
				Handler = handler;
			}
		}

		/// <summary>Starts listening on 127.0.0.1:port (0: any free port) on a background thread; returns the bound port.</summary>
		public static int Start(int port = 0)
		{
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			var thread = new Thread(() =>
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					ThreadPool.QueueUserWorkItem(_ => Serve(client));
				}
			});
			thread.IsBackground = true;
			thread.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public static int Main(string[] args)
		{
			int port = Start(args.Length > 0 ? int.Parse(args[0]) : 8089);
			Console.WriteLine("WebSites stand-in: HTTP proxy on 127.0.0.1:" + port + " (set http_proxy=http://127.0.0.1:" + port + "/)");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		/// <summary>The reply the route table gives for a request.</summary>
		public static SiteReply Answer(SiteRequest request)
		{
			string url = request.Url.GetLeftPart(UriPartial.Authority).ToLowerInvariant() + request.Url.PathAndQuery;
			foreach (Route route in Routes)
			{
				Match m = route.Pattern.Match(url);
				if (!m.Success) continue;
				request.Match = m;
				try
				{
					return route.Handler(request);
				}
				catch (Exception e)
				{
					return SiteReply.Error(500, e.ToString());
				}
			}
			return SiteReply.Error(404, "Not Found: " + url);
		}

		static void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					SiteRequest request = ReadRequest(stream);
					if (request == null) return;
					SiteReply reply = request.Method == "CONNECT" ? SiteReply.Error(501, "https is not served") : Answer(request);
					var head = new StringBuilder();
					head.Append("HTTP/1.1 ").Append(reply.Status).Append(' ').Append(Reason(reply.Status)).Append("\r\n");
					head.Append("Content-Type: ").Append(reply.ContentType).Append("\r\n");
					head.Append("Content-Length: ").Append(reply.Body.Length).Append("\r\n");
					foreach (string h in reply.Headers) head.Append(h).Append("\r\n");
					head.Append("Connection: close\r\n\r\n");
					byte[] bytes = Encoding.UTF8.GetBytes(head.ToString());
					stream.Write(bytes, 0, bytes.Length);
					if (request.Method != "HEAD") stream.Write(reply.Body, 0, reply.Body.Length);
					stream.Flush();
					client.Client.Shutdown(SocketShutdown.Send);
				}
				catch (IOException) { }
				catch (SocketException) { }
			}
		}

		static SiteRequest ReadRequest(Stream stream)
		{
			// Header bytes up to the blank line.
			var head = new MemoryStream();
			int b, state = 0;
			while (state < 4 && (b = stream.ReadByte()) >= 0)
			{
				head.WriteByte((byte)b);
				state = (b == '\r' && state % 2 == 0) || (b == '\n' && state % 2 == 1) ? state + 1 : (b == '\r' ? 1 : 0);
			}
			string[] lines = Encoding.UTF8.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
			string[] first = lines[0].Split(' ');
			if (first.Length < 2) return null;
			var request = new SiteRequest { Method = first[0].ToUpperInvariant() };
			for (int i = 1; i < lines.Length; i++)
			{
				int colon = lines[i].IndexOf(':');
				if (colon > 0) request.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
			}
			string target = first[1];
			if (request.Method == "CONNECT") target = "https://" + target;
			else if (!target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				target = "http://" + (request.Header("Host") ?? "localhost") + target;
			request.Url = new Uri(target);
			int length;
			int.TryParse(request.Header("Content-Length"), out length);
			request.Body = new byte[Math.Max(0, length)];
			for (int read = 0, n; read < request.Body.Length && (n = stream.Read(request.Body, read, request.Body.Length - read)) > 0; read += n) { }
			return request;
		}

		static string Reason(int status)
		{
			switch (status)
			{
				case 200: return "OK";
				case 302: return "Found";
				case 403: return "Forbidden";
				case 404: return "Not Found";
				case 501: return "Not Implemented";
				default: return status >= 500 ? "Internal Server Error" : "Status";
			}
		}
	}
}
