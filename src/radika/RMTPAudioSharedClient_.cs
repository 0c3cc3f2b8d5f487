/*
 * Shares one upstream audio connection per URL among several readers and caps the total number of
 * connections, using priorities to decide which connection to cancel. Create either opens a
 * connection directly, cancelling lower-priority connections until there is room, or builds a
 * shared reader. Each shared reader installs its own packet queue on the URL's AMFAudioTee,
 * creating that tee through the non-shared path if none exists. All static state is guarded by
 * SyncObject and exists once per closed type T.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DorteRa.Core;

namespace radika
{
	public class RMTPAudioSharedClient_<T> //Audioのみ専用
		: IAMFReader, IDisposable
	{
		/// <summary>
		/// One tee per URL; a tee stays registered until its last reader is disposed.
		/// </summary>
		private static Dictionary<string, AMFAudioTee> _tees = new Dictionary<string, AMFAudioTee>();

		AMFAudioTee _client;
		string _url;

		public static readonly object SyncObject = new object();

		private static PriorityMode _priorityMode = PriorityMode.SubsequentPriority;
		/// <summary>
		/// Each client keeps one entry per registration, so several readers sharing a tee add
		/// several entries.
		/// </summary>
		private static Dictionary<IAMFReader_ConnectionControllable, List<PriorityData>> _prioritys = new Dictionary<IAMFReader_ConnectionControllable, List<PriorityData>>();//<CC, <Priority, Date>>
		private static int _maxConnectionCount = 2;

		public int ByteSpeed { get { return _client.ByteSpeed; } }
		public bool Disposed { get { return true; } }

		private class PriorityData
		{
			public int Priority { get; set; } = 0;
			public DateTime Date { get; set; } = DateTime.Now;
		}

		BlockingQueue<AMFPacket> _packetQueue = new BlockingQueue<AMFPacket>();

		/// <summary>
		/// Cleared on Dispose, so a second Dispose skips the priority removal and the tee disposal.
		/// </summary>
		int? _priority = null;

		private RMTPAudioSharedClient_(string url, Func<IAMFReader_ConnectionControllable> create, int priority)
		{
			_url = url;
			_priority = priority;

			lock (SyncObject)
			{
				//接続済みのURLならば、既存クラスから、未ならば新規オブジェクトから
				if (!_tees.TryGetValue(url, out _client))
				{
					// The non-shared Create call records this reader's priority and may cancel
					// other connections or throw when the limit is reached.
					_client = new AMFAudioTee(Create(url, create, priority, false) as IAMFReader_ConnectionControllable);
				}
				else
				{
					AddPriority(_client.Client, priority);
				}
				{
					ResistTee(url, _client);

					_client.Install(_packetQueue);
				}
			}
		}

		public void Dispose()
		{
			lock (SyncObject)
			{
				// The queue is uninstalled first so that InstallCount reflects the remaining
				// readers.
				_client.Uninstall(_packetQueue);

				if (_priority != null)
				{
					RemovePriority(_client.Client, _priority.Value);
					_priority = null;

					// The last reader to leave unregisters and disposes the shared tee.
					if (_client.InstallCount == 0)
					{
						UnresistTee(_url, _client);

						_client.Dispose();
					}
				}
			}
		}

		public static IAMFReader Create(string url, Func<IAMFReader_ConnectionControllable> create, int priority, bool share)
		{
			lock (SyncObject)
			{
				//共有するならば
				if (share)
				{
					return new RMTPAudioSharedClient_<T>(url, create, priority);
				}

				// ConnectionCount first prunes disposed clients, so each cancellation is
				// re-checked against the limit.
				while (ConnectionCount >= MaxConnectionCount)
				{
					if (!CancelMinPriorityConnection(priority))
					{
						throw new AMFReaderMaxConnectionException("設定されている接続数が限界に達しました。これ以上接続できません。", PriorityMode);
					}
				}

				var new_c = create.Invoke();

				AddPriority(new_c, priority);

				return new_c;
			}
		}

		public AMFPacket ReadPacket()
		{
			// A null packet means the tee produced nothing more; its error, if any, is rethrown,
			// otherwise null is returned.
			var p = _packetQueue.Dequeue(-1);

			if (p != null)
			{
				return p;
			}

			if (_client.Error != null)
			{
				throw _client.Error;
			}

			return null;
		}

		private void ResistTee(string url, AMFAudioTee client)
		{
			lock (SyncObject)
			{
				if (!_tees.ContainsKey(url))
				{
					_tees.Add(url, client);
				}
			}
		}

		private bool UnresistTee(string url, AMFAudioTee tee)
		{
			lock (SyncObject)
			{
				AMFAudioTee client;
				// The reference check keeps a different tee registered under the same URL from
				// being removed.
				if (_tees.TryGetValue(url, out client) && client == tee)
				{
					_tees.Remove(url);

					return true;
				}
			}

			return false;
		}

		new public static int MaxConnectionCount
		{
			get { return _maxConnectionCount; }

			set
			{
				if (value < 1)
				{
					throw new ArgumentOutOfRangeException("MaxConnectionCount");
				}

				_maxConnectionCount = value;
			}
		}

		new public static bool ContainsURL(string url)
		{
			lock (SyncObject)
			{
				return _tees.ContainsKey(url) ? true : false;
			}
		}

		new public static PriorityMode PriorityMode { get { return _priorityMode; } set { _priorityMode = value; } }
		new public static int ConnectionCount { get { lock (SyncObject) { UpdatePriority(); return _prioritys.Count; } } }
		/// <summary>
		/// A client's priority is the highest of its entries, or int.MinValue if it has none.
		/// </summary>
		new public static int GetPriority(IAMFReader_ConnectionControllable client) { lock (SyncObject) { UpdatePriority(); return _prioritys.ContainsKey(client) ? _prioritys[client].Max(x => x.Priority) : int.MinValue; } }
		/// <summary>
		/// Max gives the newest registration date.
		/// </summary>
		new public static DateTime GetDate(IAMFReader_ConnectionControllable client) { lock (SyncObject) { UpdatePriority(); return _prioritys.ContainsKey(client) ? _prioritys[client].Max(x => x.Date) : DateTime.MinValue; } }

		private static void UpdatePriority()
		{
			lock (SyncObject)
			{
				_prioritys
					.Where(x => x.Key.Disposed || x.Value.Count == 0)
					.Select(x => x.Key)
					.ToList()
					.ForEach(x => _prioritys.Remove(x))
					;
			}
		}


		private static void AddPriority(IAMFReader_ConnectionControllable client, int priority)
		{
			lock (SyncObject)
			{
				//Addする際に登録が無ければ新規登録
				if (!_prioritys.ContainsKey(client))
				{
					_prioritys.Add(client, new List<PriorityData>());
				}

				_prioritys[client].Add(new PriorityData() { Priority = priority });
			}
		}

		private static void RemovePriority(IAMFReader_ConnectionControllable client, int priority)
		{
			lock (SyncObject)
			{
				if (_prioritys.ContainsKey(client))
				{
					var prs = _prioritys[client];

					// Only one matching entry is removed: if two readers registered priority 5,
					// one entry of 5 remains.
					prs
						.Where(x => x.Priority == priority)
						.Take(1)
						.ToList()
						.ForEach(x => prs.Remove(x))
						;

					UpdatePriority();
				}
			}
		}

		private static bool CancelMinPriorityConnection(int priority)
		{
			lock (SyncObject)
			{
				UpdatePriority();

				// SubsequentPriority also cancels a connection of equal priority. For example,
				// with existing priorities 3 (older) and 3 (newer) and a request of 3, the older
				// one is cancelled. In SimultaneousPriority, nothing is cancelled and Create
				// throws.
				if (PriorityMode == PriorityMode.SubsequentPriority)
				{
					var tds =
						_prioritys
							.Select(x => new { Cli = x.Key, Pri = GetPriority(x.Key), Date = GetDate(x.Key) })
							.Where(x => priority >= x.Pri)
							.OrderBy(x => x.Pri)
								.ThenBy(x => x.Date)//日付が古い方を先に
							;

					// Only the first candidate, the lowest priority and then the oldest date, is
					// cancelled per call.
					foreach (var td in tds)
					{
						td.Cli.MaxConnectionCancel(PriorityMode);

						return true;
					}
				}
				else//PriorityMode.SimultaneousPriority
				{
					var tds =
						_prioritys
							.Select(x => new { Cli = x.Key, Pri = GetPriority(x.Key), Date = GetDate(x.Key) })
							.Where(x => priority > x.Pri)
							.OrderBy(x => x.Pri)
								.ThenBy(x => x.Date)//日付が古い方を先に
							;

					foreach (var td in tds)
					{
						td.Cli.MaxConnectionCancel(PriorityMode);

						return true;
					}
				}
			}

			return false;
		}
	}
}
