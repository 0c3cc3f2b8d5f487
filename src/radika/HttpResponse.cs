using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace radika
{
	/// <summary>
	/// One HTTP-style message read from a stream: the start line, the header fields (Heder) and,
	/// when asked, a body of Content-Length bytes. A start line that IsResponseHeader accepts is a
	/// response (Response holds its status code); any other is a request (IsRequest).
	/// </summary>
	public class HttpResponse
	{
		public string StartLine { get; private set; }
		public string SecondWord { get; private set; }
		public int Response { get; private set; }
		public bool IsRequest { get; private set; }
		public Dictionary<string, string> Heder { get; private set; }
		public int ContentsLength { get; private set; }
		public byte[] Body { get; private set; }

		/// <summary>
		/// Reads the header and the body.
		/// </summary>
		public HttpResponse(Stream stream)
		{
			Read(stream, true);
		}

		/// <summary>
		/// Reads the header; the body too only when readBody (otherwise it stays on the socket).
		/// </summary>
		public HttpResponse(Socket socket, bool readBody)
		{
			using (var stream = new NetworkStream(socket, false))
			{
				Read(stream, readBody);
			}
		}

		protected virtual bool IsResponseHeader(string heder)
		{
			return heder.ToLower().StartsWith("http");
		}

		private void Read(Stream stream, bool readBody)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			Heder = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			StartLine = ReadLine(stream);
			while (StartLine.Length == 0)
			{
				StartLine = ReadLine(stream);
			}
			string[] words = StartLine.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			SecondWord = words.Length > 1 ? words[1] : "";
			IsRequest = !IsResponseHeader(StartLine);
			int code;
			if (!IsRequest && int.TryParse(SecondWord, out code))
			{
				Response = code;
			}
			while (true)
			{
				string line = ReadLine(stream);
				if (line.Length == 0)
				{
					break;
				}
				int colon = line.IndexOf(':');
				if (colon < 0)
				{
					continue;
				}
				Heder[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}
			string length;
			int len;
			if (Heder.TryGetValue("Content-Length", out length) && int.TryParse(length, out len))
			{
				ContentsLength = len;
			}
			Body = new byte[0];
			if (readBody && ContentsLength > 0)
			{
				Body = new byte[ContentsLength];
				int pos = 0;
				while (pos < ContentsLength)
				{
					int r = stream.Read(Body, pos, ContentsLength - pos);
					if (r <= 0)
					{
						throw new IOException("接続が切断されました。");
					}
					pos += r;
				}
			}
		}

		/// <summary>
		/// One line up to CRLF (or LF), read a byte at a time so nothing past the header is taken.
		/// </summary>
		private static string ReadLine(Stream stream)
		{
			var bytes = new List<byte>();
			while (true)
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					if (bytes.Count == 0)
					{
						throw new IOException("接続が切断されました。");
					}
					break;
				}
				if (b == '\n')
				{
					break;
				}
				if (b != '\r')
				{
					bytes.Add((byte)b);
				}
			}
			return Encoding.UTF8.GetString(bytes.ToArray());
		}

		public string ToBodyString()
		{
			return Encoding.UTF8.GetString(Body);
		}

		public override string ToString()
		{
			var b = new StringBuilder();
			b.AppendLine(StartLine);
			foreach (var kv in Heder)
			{
				b.AppendLine(kv.Key + ": " + kv.Value);
			}
			return b.ToString();
		}
	}
}
