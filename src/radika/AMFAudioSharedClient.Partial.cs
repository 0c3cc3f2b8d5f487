/*
 * Tracks live audio connections so their number stays within a limit, letting a new request
 * displace a lower-priority one. Each controllable client keeps a list of priority records, one
 * per reader using it, and all shared state is guarded by SyncObject. Create either returns a
 * shared reader or, for a direct connection, cancels weaker connections until there is room,
 * creates the client and records its priority. Shared readers reuse one tee per URL through the
 * tee registry and add or remove priority records as they come and go. Entries whose client is
 * disposed or whose record list is empty are pruned before counts or priorities are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace radika {
	partial class AMFAudioSharedClient {
		/// <summary>
		/// Shared tees keyed by URL; a URL maps to at most one tee at a time.
		/// </summary>
		private Dictionary<String, AMFAudioTee> _tees = new Dictionary<String, AMFAudioTee>();
		public readonly Object SyncObject = new Object();
		/// <summary>
		/// One record per user of a client, so a client shared by three readers holds three
		/// records.
		/// </summary>
		private Dictionary<IAMFReader_ConnectionControllable, List<PriorityData>> _prioritys = new Dictionary<IAMFReader_ConnectionControllable, List<PriorityData>>();
		private Int32 _maxConnectionCount = 2;

		/// <summary>
		/// 接続の最大数を取得または設定します。
		/// </summary>
		public Int32 MaxConnectionCount {
			// Values below 1 are rejected, so at least one connection is always allowed.
			set {
				if (value < 1) {
					throw new ArgumentOutOfRangeException("MaxConnectionCount");
				}
				_maxConnectionCount = value;
			}
			get {
				return _maxConnectionCount;
			}
		}

		/// <summary>
		/// 有効になっている接続のURLかを確認します。
		/// </summary>
		/// <param name="url">URL。</param>
		/// <returns>返り値。</returns>
		public Boolean ContainsURL(String url) {
			lock (SyncObject) {
				return _tees.ContainsKey(url);
			}
		}

		/// <summary>
		/// 現在の接続数を取得します。
		/// </summary>
		public Int32 ConnectionCount {
			get {
				lock (SyncObject) {
					// Prunes dead entries first so disposed clients are not counted toward the
					// limit.
					UpdatePriority();
					return _prioritys.Count;
				}
			}
		}

		/// <summary>
		/// 指定されたクライアントの優先度を取得します。
		/// </summary>
		/// <param name="client">クライアント。</param>
		/// <returns>優先度。</returns>
		public Int32 GetPriority(IAMFReader_ConnectionControllable client) {
			lock (SyncObject) {
				UpdatePriority();
				if (_prioritys.ContainsKey(client)) {
					// A shared client takes the highest priority among its users, e.g. records 2
					// and 7 give 7.
					return _prioritys[client].Max(x => x.Priority);
				} else {
					// Absent clients rank below every real priority.
					return Int32.MinValue;
				}
			}
		}

		/// <summary>
		/// 指定されたクライアントの接続日時を取得します。
		/// </summary>
		/// <param name="client">クライアント。</param>
		/// <returns>接続日時。</returns>
		public DateTime GetDate(IAMFReader_ConnectionControllable client) {
			lock (SyncObject) {
				UpdatePriority();
				if (_prioritys.ContainsKey(client)) {
					return _prioritys[client].Max(x => x.Date);
				} else {
					return DateTime.MinValue;
				}
			}
		}

		private void UpdatePriority() {
			lock (SyncObject) {
				// Keys are copied into a list before removal because the dictionary cannot change
				// while it is being enumerated.
				_prioritys.Where(x => x.Key.Disposed || x.Value.Count == 0).Select(x => x.Key).ToList().ForEach(x => _prioritys.Remove(x));
			}
		}

		private void AddPriority(IAMFReader_ConnectionControllable client, Int32 priority) {
			lock (SyncObject) {
				if (!_prioritys.ContainsKey(client)) {
					_prioritys.Add(client, new List<PriorityData>());
				}
				_prioritys[client].Add(new PriorityData() {
					Priority = priority
				});
			}
		}

		private void RemovePriority(IAMFReader_ConnectionControllable client, Int32 priority) {
			lock (SyncObject) {
				if (_prioritys.ContainsKey(client)) {
					var data = _prioritys[client];
					// Removes only one matching record, so two readers that both used priority 3
					// each remove their own.
					data.Where(x => x.Priority == priority).Take(1).ToList().ForEach(x => data.Remove(x));
					UpdatePriority();
				}
			}
		}

		/// <summary>
		/// Returns true after asking one victim to cancel. The first pass looks only at strictly
		/// lower priorities, ordered by lowest priority and then oldest date: a request of 5
		/// against clients at 3 and 5 cancels the 3. The second pass runs only when the mode has
		/// the SubsequentPriority flag and also accepts equal priority, so the client at 5 could
		/// then be cancelled.
		/// </summary>
		private Boolean CancelMinPriorityConnection(Int32 priority, PriorityMode priorityMode) {
			lock (SyncObject) {
				UpdatePriority();

				var li1 = _prioritys.Select(x => new { Cli = x.Key, Pri = GetPriority(x.Key), Date = GetDate(x.Key) })
					.Where(x => priority > x.Pri)
					.OrderBy(x => x.Pri).ThenBy(x => x.Date);
				foreach (var d in li1) {
					d.Cli.MaxConnectionCancel(PriorityMode.LeadingPriority);
					return true;
				}

				if ((priorityMode & PriorityMode.SubsequentPriority) == PriorityMode.SubsequentPriority) {
					var li2 = _prioritys.Select(x => new { Cli = x.Key, Pri = GetPriority(x.Key), Date = GetDate(x.Key) })
						.Where(x => priority >= x.Pri)
						.OrderBy(x => x.Pri).ThenBy(x => x.Date);
					foreach (var d in li2) {
						d.Cli.MaxConnectionCancel(PriorityMode.SubsequentPriority);
						return true;
					}
				}
			}
			return false;
		}

		private void ResistTee(String url, AMFAudioTee client) {
			lock (SyncObject) {
				// When the URL is already registered, the existing tee is kept and the new one is
				// not stored.
				if (!_tees.ContainsKey(url)) {
					_tees.Add(url, client);
				}
			}
		}

		private Boolean UnresistTee(String url, AMFAudioTee tee) {
			lock (SyncObject) {
				AMFAudioTee client;
				// Removes the entry only if it still belongs to this tee, so a newer tee
				// registered under the same URL is left alone.
				if (_tees.TryGetValue(url, out client) && client == tee) {
					_tees.Remove(url);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 作成します。
		/// </summary>
		/// <param name="url">URL。</param>
		/// <param name="create">作成時のコールバック。</param>
		/// <param name="priority">優先。</param>
		/// <param name="share"><c>true</c>の場合は共有化を行う。</param>
		/// <param name="priorityMode">優先のモード。</param>
		/// <returns>リーダー。</returns>
		public IAMFReader Create(String url, Func<IAMFReader_ConnectionControllable> create, Int32 priority, Boolean share, PriorityMode priorityMode) {
			if (String.IsNullOrEmpty(url)) {
				throw new ArgumentNullException("url");
			}
			if (create == null) {
				throw new ArgumentNullException("create");
			}

			lock (SyncObject) {
				if (share) {
					return new AMFAudioSharedReader(this, url, create, priority, priorityMode);
				} else {
					// Repeats while the pruned count is at or over the limit, throwing when no
					// client can be cancelled.
					while (ConnectionCount >= MaxConnectionCount) {
						if (!CancelMinPriorityConnection(priority, priorityMode)) {
							throw new AMFReaderMaxConnectionException("設定されている接続数が限界に達しました。これ以上接続できません。", priorityMode);
						}
					}
					var ret = create();
					AddPriority(ret, priority);
					return ret;
				}
			}
		}

		/// <summary>
		/// Date is set at construction, so it records when this user was added.
		/// </summary>
		private class PriorityData {
			public Int32 Priority { set; get; }
			public DateTime Date { set; get; }
			public PriorityData() {
				this.Priority = 0;
				this.Date = DateTime.Now;
			}
		}
	}
}
