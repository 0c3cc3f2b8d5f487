/*
 * Keeps a priority list for each connection and caps how many distinct live connections may exist
 * at once. When the cap is reached, Create asks the lowest-priority, oldest connection to cancel
 * through MaxConnectionCancel, and throws if none qualifies. A shared request opens one real
 * connection per URL, wraps it in an AMFAudioTee and gives each reader its own packet queue plus
 * its own priority entry on that connection. Disposing a reader removes its entry and tears the
 * tee down once no queue is left. All state is guarded by SyncObject; the helpers take it again
 * while the caller already holds it, which a C# lock allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorteRa.Core;

namespace radika
{
	/// <summary>
	/// RMTPクライアントを排他制御する為のクラスを提供します。
	/// </summary>
	public class RMTPAudioSharedClient2
	{
		/// <summary>
		/// True only while a shared tee is registered for the URL; non-shared connections are never
		/// recorded in _tees.
		/// </summary>
		public bool ContainsURL(string url)
		{
			lock (SyncObject) {
				return _tees.ContainsKey(url);
			}
		}

		/// <summary>
		/// One tee per URL, added by the first shared reader and removed when the last reader's
		/// queue is uninstalled.
		/// </summary>
		private Dictionary<string, AMFAudioTee> _tees = new Dictionary<string, AMFAudioTee>();

		public readonly object SyncObject = new object();

		private PriorityMode _priorityMode = PriorityMode.SubsequentPriority;

		public PriorityMode PriorityMode {
			get { return _priorityMode; }
			set { _priorityMode = value; }
		}

		/// <summary>
		/// Each connection maps to one entry per Create call or shared reader; its effective
		/// priority is the largest entry and its date the latest one.
		/// </summary>
		private Dictionary<IAMFReader_ConnectionControllable, List<PriorityData>> _prioritys = new Dictionary<IAMFReader_ConnectionControllable, List<PriorityData>>();

		/// <summary>
		/// 登録されている所有者数を取得します。
		/// </summary>
		public int ConnectionCount
		{
			get
			{
				lock (SyncObject) {
					// Pruning first keeps disposed connections and empty lists out of the count
					// checked against MaxConnectionCount.
					UpdatePriority();
					return _prioritys.Count;
				}
			}
		}

		/// <summary>
		/// 指定された所有者の優先度を取得します。
		/// </summary>
		public int GetPriority(IAMFReader_ConnectionControllable client)
		{
			lock (SyncObject) {
				UpdatePriority();
				if (_prioritys.ContainsKey(client)) {
					// Example: entries with priorities 1 and 5 give 5.
					return _prioritys[client].Max(x => x.Priority);
				} else {
					// Unknown connections report int.MinValue.
					return int.MinValue;
				}
			}
		}

		/// <summary>
		/// 指定された所有者の更新日時を取得します。
		/// </summary>
		public DateTime GetDate(IAMFReader_ConnectionControllable client)
		{
			lock (SyncObject) {
				UpdatePriority();
				if (_prioritys.ContainsKey(client)) {
					return _prioritys[client].Max(x => x.Date);
				} else {
					return DateTime.MinValue;
				}
			}
		}

		private void UpdatePriority()
		{
			lock (SyncObject) {
				// The keys are materialized with ToList before removal, because removing from the
				// dictionary while it is being enumerated would throw.
				_prioritys.Where(x => x.Key.Disposed || x.Value.Count == 0).Select(x => x.Key).ToList().ForEach(x => _prioritys.Remove(x));
			}
		}

		private void AddPriority(IAMFReader_ConnectionControllable client, int priority)
		{
			lock (SyncObject) {
				if (!_prioritys.ContainsKey(client)) {
					_prioritys.Add(client, new List<PriorityData>());
				}
				_prioritys[client].Add(new PriorityData() { Priority = priority });
			}
		}

		private void RemovePriority(IAMFReader_ConnectionControllable client, int priority)
		{
			lock (SyncObject) {
				if (_prioritys.ContainsKey(client)) {
					var l = _prioritys[client];
					// Only one matching entry is removed, so two readers with the same priority on
					// one connection each remove their own: [3,3,1] minus 3 gives [3,1].
					l.Where(x => x.Priority == priority).Take(1).ToList().ForEach(x => l.Remove(x));
					// If the list is now empty, the connection is dropped from the table here.
					UpdatePriority();
				}
			}
		}

		/// <summary>
		/// Cancels at most one connection and returns true after the first. Candidates are ordered
		/// by effective priority, then oldest date. In SubsequentPriority mode a newcomer with
		/// equal priority may displace an existing one; otherwise it must be strictly higher.
		/// Example: existing 2, new 2 cancels in SubsequentPriority mode and returns false in the
		/// other mode.
		/// </summary>
		private bool CancelMinPriorityConnection(int priority)
		{
			lock (SyncObject) {
				UpdatePriority();

				if (PriorityMode == PriorityMode.SubsequentPriority) {

					foreach(var item in _prioritys.Select(x => new { Cli = x.Key, Pri = GetPriority(x.Key), Date = GetDate(x.Key) })
						                  .Where(x => priority >= x.Pri).OrderBy(x => x.Pri).ThenBy(x => x.Date)) {
						item.Cli.MaxConnectionCancel(PriorityMode);
						return true;

					}

				} else {

					foreach (var item in _prioritys.Select(x => new { Cli = x.Key, Pri = GetPriority(x.Key), Date = GetDate(x.Key) })
											  .Where(x => priority > x.Pri).OrderBy(x => x.Pri).ThenBy(x => x.Date)) {
						item.Cli.MaxConnectionCancel(PriorityMode);
						return true;

					}

				}
			}

			return false;
		}

		/// <summary>
		/// The first tee registered for a URL is kept; later calls for the same URL are ignored.
		/// </summary>
		private void ResistTee(string url, AMFAudioTee client)
		{
			lock (SyncObject) {
				if (!_tees.ContainsKey(url)) {
					_tees.Add(url, client);
				}
			}
		}

		private bool UnresistTee(string url, AMFAudioTee tee)
		{
			lock (SyncObject) {
				AMFAudioTee t;
				if (_tees.TryGetValue(url, out t)) {
					// Removal happens only when the registered instance is this exact tee.
					if (t == tee) {
						_tees.Remove(url);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 所有者を許可し、登録します。
		/// </summary>
		/// <exception cref="AMFReaderMaxConnectionException">新規所有者の優先度</exception>
		/// <exception cref="ArgumentNullException">urlがnullです。</exception>
		public IAMFReader Create(string url, Func<IAMFReader_ConnectionControllable> create, int priority, bool share)
		{
			if (string.IsNullOrEmpty(url)) {
				throw new ArgumentNullException("url");
			}
			if (create == null) {
				throw new ArgumentNullException("create");
			}

			lock (SyncObject) {
				if (share) {
					// The reader's constructor calls back into the non-shared Create, still under
					// this lock, when it needs a new connection.
					return new RMTPAudioSharedReader(this, url, create, priority);
				} else {
					// Cancels repeatedly until the pruned count drops below the limit, and throws
					// once no connection qualifies for cancellation.
					for (; ConnectionCount >= MaxConnectionCount; ) {
						if (!CancelMinPriorityConnection(priority)) {
							throw new AMFReaderMaxConnectionException("設定されている接続数が限界に達しました。これ以上接続できません。", PriorityMode);
						}
					}
					var p = create();
					// The new entry is stamped with the current time, which later serves as the
					// tie-breaker for cancellation.
					AddPriority(p, priority);
					return p;
				}
			}
		}

		private class RMTPAudioSharedReader : IAMFReader, IDisposable
		{
			public RMTPAudioSharedReader(RMTPAudioSharedClient2 data, string url, Func<IAMFReader_ConnectionControllable> create, int priority)
			{
				_data = data;
				_url = url;
				_priority = priority;

				lock (_data.SyncObject) {
					// The first reader for a URL opens a real connection, subject to the cap and
					// to cancellation. Later readers only add their priority to the existing
					// connection, so they do not count as extra connections.
					if (!_data._tees.TryGetValue(url, out _client)) {
						_client = new AMFAudioTee((IAMFReader_ConnectionControllable)_data.Create(url, create, priority, false));
					} else {
						_data.AddPriority(_client.Client, priority);
					}
					_data.ResistTee(url, _client);
					// Installing the queue makes the tee deliver packets to this reader.
					_client.Install(_packetQueue);
				}
			}

			private RMTPAudioSharedClient2 _data;
			private AMFAudioTee _client;
			private string _url;
			/// <summary>
			/// Set to null on Dispose, so removing the priority entry and tearing down the tee run
			/// at most once.
			/// </summary>
			private int? _priority;

			public int ByteSpeed
			{
				get { return _client.ByteSpeed; }
			}

			/// <summary>
			/// ゲッターのみ。
			/// </summary>
			public bool Disposed
			{
				get { return true; }
			}

			public void Dispose()
			{
				lock (_data.SyncObject) {
					_client.Uninstall(_packetQueue);
					if (_priority != null) {
						_data.RemovePriority(_client.Client, _priority.Value);
						_priority = null;
						// Zero installed queues means no reader is left, so the tee is
						// unregistered and disposed.
						if (_client.InstallCount == 0) {
							_data.UnresistTee(_url, _client);
							_client.Dispose();
						}
					}
				}
			}

			public AMFPacket ReadPacket()
			{
				{
					var s = _packetQueue.Dequeue(-1);
					// A packet is returned as soon as one is available, even if the tee has
					// recorded an error; the error is thrown only when the queue yields null.
					if (s != null) {
						return s;
					}
				}
				if (_client.Error != null) {
					throw _client.Error;
				}
				return null;
			}

			private BlockingQueue<AMFPacket> _packetQueue = new BlockingQueue<AMFPacket>();
		}

		private class PriorityData
		{
			public int Priority { get; set; }
			public DateTime Date { get; set; }

			public PriorityData()
			{
				Priority = 0;
				// The creation time orders cancellation, so older entries go first among equal
				// priorities.
				Date = DateTime.Now;
			}
		}

		private int _maxConnectionCount = 2;
		public int MaxConnectionCount
		{
			get { return _maxConnectionCount; }
			set
			{
				// Values below 1 are rejected.
				if (value < 1) {
					throw new ArgumentOutOfRangeException("MaxConnectionCount");
				}
				_maxConnectionCount = value;
			}
		}
	}
}
