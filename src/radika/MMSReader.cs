/*
 * Connects a TCP socket to the host of an mms URL and starts the reader thread inherited from
 * BaseMultiThreadPCMReader. The thread loop runs until the Stop handle is signaled. IO and socket
 * errors, from the loop or from connecting, are rethrown as AMFReaderException. Dispose stops
 * through the base class before closing the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace radika
{
	public class MMSReader : BaseMultiThreadPCMReader
	{
		string _url;
		TcpClient _socket;
		int _port;

		/// <summary>
		/// Defaults are port 1755 when the URL has none and a 10000 ms send and receive timeout.
		/// </summary>
		public MMSReader(string url)
			: this(url, 1755, 10000)
		{
		}

		public MMSReader(string url, int port, int timeuotMilliSeconds)
		{
			if (string.IsNullOrEmpty(url))
			{
				throw new ArgumentNullException("url");
			}

			_url = url;
			_port = port;

			var uri = new Uri(_url);
			// The scheme comparison ignores case, and any scheme other than mms is rejected.
			if ((uri.Scheme != null ? uri.Scheme.ToLower() : "") != "mms")
			{
				throw new ArgumentException(string.Format("非対応のProtocolです。  {0}", uri.Scheme));
			}

			// The URL's own port wins. Uri.Port is -1 when the URL has none, and then _port is
			// used.
			_socket = OpenConnectSocket(uri.Host, uri.Port < 0 ? _port : uri.Port, timeuotMilliSeconds);
			StartThread();
		}

		public override void Dispose()
		{
			Dispose(1000);
			_socket.Close();
			base.Dispose();
		}

		protected override void PlayThreadCore()
		{
			try
			{
				// Checks Stop on each pass without blocking.
				do
				{
				} while (!Stop.WaitOne(0));
			}
			catch (System.IO.IOException ex)
			{
				throw new AMFReaderException(ex);
			}
			catch (SocketException ex)
			{
				throw new AMFReaderException(ex);
			}
		}

		private TcpClient OpenConnectSocket(string host, int port, int timeuotMilliSeconds)
		{
			TcpClient client = null;
			try
			{
				IPAddress address = null;
				// A literal address skips DNS. Otherwise the first resolved IPv4 address is used, and
				// the client connects over IPv4 only.
				if (!IPAddress.TryParse(host, out address))
				{
					var addresses = Dns.GetHostAddresses(host);
					address = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
				}

				var endPoint = new IPEndPoint(address, port);
				client = new TcpClient(AddressFamily.InterNetwork);
				client.NoDelay = true;
				client.Connect(endPoint);
				// The timeouts are set after Connect, so they govern sends and receives but not
				// the connect itself.
				client.SendTimeout = timeuotMilliSeconds;
				client.ReceiveTimeout = timeuotMilliSeconds;
				return client;
			}
			catch (SocketException ex)
			{
				// A partly created client is closed before the error is rewrapped. DNS lookup
				// failures also arrive here as SocketException.
				if (client != null)
				{
					client.Close();
				}
				throw new AMFReaderException(ex);
			}
		}
	}
}
