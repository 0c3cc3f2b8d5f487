/*
 * MMS_DShowReader checks its URL and timing arguments and stores the URL and timeout. Once they
 * pass, it starts the base reader's worker thread.
 */
using DirectShowLib;
using System;
using DorteRa.Sound;

namespace radika
{
	/// <summary>MMS読み込み</summary>
	public class MMS_DShowReader : BaseMultiThreadPCMReader
	{
		string _url;
		int _timeoutSeconds;

		public MMS_DShowReader(string url, int bufferringSeconds, int timeoutSeconds)
		{
			if (string.IsNullOrEmpty(url))
				throw new ArgumentNullException("url");
			else if (bufferringSeconds < 1)
				throw new ArgumentOutOfRangeException("bufferringSeconds");
			else if (timeoutSeconds < 1)
				throw new ArgumentOutOfRangeException("timeoutSeconds");

			_url = url;
			_timeoutSeconds = timeoutSeconds;

			var uri = new Uri(_url);
			if ((uri.Scheme == null ? "" : uri.Scheme.ToLower()) != "mms")
			{
				throw new ArgumentException(string.Format("非対応のProtocolです。  {0}", uri.Scheme));
			}

			// 実行開始
			StartThread();
		}
		/// <summary>
		/// オブジェクトを破棄してリソースを開放します。
		/// また、そのオーバーライド。
		/// </summary>
		public override void Dispose()
		{
			// Calls the Dispose(1000) overload before the base Dispose.
			this.Dispose(1000);
			base.Dispose();
		}
		#region PlayThread
		/// <summary>
		/// 読み込みスレッド
		/// </summary>
		protected override void PlayThreadCore()
		{
		}
		#endregion
	}
}
