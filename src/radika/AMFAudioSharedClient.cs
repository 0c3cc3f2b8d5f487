/*
 * Lets several readers of one URL share a single underlying connection. Each reader reuses or
 * creates the URL's tee and installs its own blocking packet queue on it. Every reader holds one
 * priority record on the tee's client. When the last queue is removed, the reader unregisters and
 * disposes the tee.
 */
using System;

namespace radika {
	/// <summary>
	/// 同一ファイル名に対して、複数の接続が発生しないように共有化を行います。
	/// </summary>
	public partial class AMFAudioSharedClient {
		private sealed class AMFAudioSharedReader : IAMFReader {
			private AMFAudioSharedClient _data;
			private AMFAudioTee _client;
			private String _url;
			/// <summary>
			/// Made null after the first Dispose, so a repeated Dispose does not remove another
			/// reader's record.
			/// </summary>
			private Int32? _priority;

			/// <summary>
			/// 受信速度をBytes/secを取得します。
			/// </summary>
			public Int32 ByteSpeed { get { return _client.ByteSpeed; } }
			/// <summary>
			/// Disposeされているかを示す値を取得します。
			/// </summary>
			public Boolean Disposed { get { return true; } }

			private DorteRa.Core.BlockingQueue<AMFPacket> _packetQueue = new DorteRa.Core.BlockingQueue<AMFPacket>();

			/// <summary>
			/// <see cref="AMFAudioSharedReader"/>の新しいインスタンスを初期化します。
			/// </summary>
			/// <param name="data">AMFAudioTeeのコレクション。</param>
			/// <param name="url">URL。</param>
			/// <param name="create">作成用のコールバック。</param>
			/// <param name="priority">優先度。</param>
			public AMFAudioSharedReader(AMFAudioSharedClient data, String url, Func<IAMFReader_ConnectionControllable> create, Int32 priority, PriorityMode priorityMode) {
				_data = data;
				_url = url;
				_priority = priority;
				lock (_data.SyncObject) {
					if (!_data._tees.TryGetValue(url, out _client)) {
						// Create with share false checks the connection limit and adds this
						// reader's priority record itself.
						_client = new AMFAudioTee((IAMFReader_ConnectionControllable)_data.Create(url, create, priority, false, priorityMode));
					} else {
						// A reused tee gets one record for this reader, matching the record added
						// when a tee is created.
						_data.AddPriority(_client.Client, priority);
					}
					_data.ResistTee(url, _client);
					_client.Install(_packetQueue);
				}
			}

			/// <summary>
			/// リソースを解放します。
			/// </summary>
			public void Dispose() {
				lock (_data.SyncObject) {
					_client.Uninstall(_packetQueue);
					if (_priority.HasValue) {
						_data.RemovePriority(_client.Client, _priority.Value);
						_priority = null;
						// Only the last reader to leave tears down the tee and its connection.
						if (_client.InstallCount == 0) {
							_data.UnresistTee(_url, _client);
							_client.Dispose();
						}
					}
				}
			}

			/// <summary>
			/// 非同期で、次に取得できるパケットを取得します。
			/// </summary>
			/// <returns>パケットが取得できるまで待機し、返り値は次に取得するバイトです。</returns>
			public AMFPacket ReadPacket() {
				// Blocks without timeout until a packet or null arrives.
				var packet = _packetQueue.Dequeue(-1);
				if (packet != null) {
					return packet;
				} else {
					// A null packet ends the stream: the tee's error is rethrown if one was
					// recorded, otherwise null is returned.
					if (_client.Error != null) {
						throw _client.Error;
					} else {
						return null;
					}
				}
			}
		}
	}
}
