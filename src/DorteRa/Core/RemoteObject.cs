using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace DorteRa.Core
{
	/// <summary>
	/// Reaches an object another process publishes over .NET Remoting IPC, at
	/// "ipc://{portName}/{typeof(T).Name}".
	/// </summary>
	public static class RemoteObject<T> where T : MarshalByRefObject
	{
		private static readonly object _lock = new object();
		private static bool _registered;

		/// <summary>
		/// Returns a proxy after one call through it has succeeded.
		/// </summary>
		/// <exception cref="RemotingException">nothing answers at that port</exception>
		public static T GetRemoteObject(string portName)
		{
			if (string.IsNullOrEmpty(portName)) throw new ArgumentNullException("portName");
			lock (_lock)
			{
				if (!_registered)
				{
					ChannelServices.RegisterChannel(new IpcClientChannel(), false);
					_registered = true;
				}
			}
			var proxy = (T)Activator.GetObject(typeof(T), "ipc://" + portName + "/" + typeof(T).Name);
			proxy.GetLifetimeService();
			return proxy;
		}
	}
}
