/*
 * Registration record that ties one ISchedule to a Scheduler and holds the ScheduleInstances that
 * schedule creates. The instance list locks on the Scheduler's SyncRoot, so all registrations of
 * one scheduler share a single lock; Update, ForceUpdate, the counters and the Priority and
 * Enabled setters all take it. Schedules add instances through AddNewInstance, which refuses ones
 * that have already ended, and ClearCompletedInstance removes finished ones and returns them.
 * Priority and Enabled cannot change while any instance is active.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// スケジュールを登録して監視するクラス
	/// </summary>
	public class RegisterSchedule
	{
		#region private

		/// <summary>
		/// スケジューラに登録されているか
		/// </summary>
		private bool _enabled = true;

		/// <summary>
		/// ScheduleInstanceのコレクション
		/// </summary>
		private InstanceCollection _instanceList;

		/// <summary>
		/// Collection whose changes and ToArray lock an object supplied by the caller, which it
		/// also exposes as ICollection.SyncRoot.
		/// </summary>
		private class InstanceCollection : Collection<ScheduleInstance>, System.Collections.ICollection
		{
			/// <summary>
			/// The constructor replaces this initial object with the sync argument.
			/// </summary>
			private object _sync = new object();
			public InstanceCollection(object sync)
			{
				if (sync == null)
				{
					throw new ArgumentNullException("sync");
				}
				_sync = sync;
			}

			/// <summary>
			/// ロック用のオブジェクトを返す
			/// </summary>
			/// <returns></returns>
			internal object GetSyncRoot()
			{
				return _sync;
			}

			/// <summary>
			/// ロックしてからToArray()を呼ぶ
			/// </summary>
			/// <returns></returns>
			public ScheduleInstance[] ToArray()
			{
				lock (GetSyncRoot())
				{
					// Items is cast to List, which holds because the parameterless Collection
					// constructor wraps a List.
					return ((List<ScheduleInstance>)this.Items).ToArray();
				}
			}

			#region ICollection<ScheduleInstance> メンバ

			protected override void InsertItem(int index, ScheduleInstance item)
			{
				lock (GetSyncRoot())
				{
					base.InsertItem(index, item);
				}
			}
			protected override void SetItem(int index, ScheduleInstance item)
			{
				lock (GetSyncRoot())
				{
					base.SetItem(index, item);
				}
			}
			protected override void RemoveItem(int index)
			{
				lock (GetSyncRoot())
				{
					base.RemoveItem(index);
				}
			}
			protected override void ClearItems()
			{
				lock (GetSyncRoot())
				{
					base.ClearItems();
				}
			}

			#endregion

			#region ICollection メンバ

			/// <summary>
			/// Explicit implementation, so SyncObject reaches the shared lock through the
			/// ICollection interface.
			/// </summary>
			object System.Collections.ICollection.SyncRoot
			{
				get 
				{
					return GetSyncRoot();
				}
			}

			#endregion
		}

		#endregion

		/// <summary>
		/// syncRootに登録されたコレクションの数だけロックされるオブジェクトを返す
		/// </summary>
		public object SyncObject { get { return ((System.Collections.ICollection)_instanceList).SyncRoot; } }

		/// <summary>
		/// ScheduleInstanceのコレクション
		/// </summary>
		public ReadOnlyCollection<ScheduleInstance> InstanceList { get; private set; }

		/// <summary>
		/// 名前
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// ユーザーパラメータ
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// 優先度
		/// </summary>
		private int _priority;
		public int Priority 
		{ 
			get
			{
				return _priority;
			}
			set 
			{
				// The lock makes the active-instance check and the change atomic for every holder
				// of the scheduler lock.
				lock (SyncObject)
				{
					// Setting the current value does nothing even while instances are active; only
					// a real change can throw.
					if (Priority != value)
					{
						if (ActiveInstanceCount > 0)
						{
							//後でスケジューラ側でソートするので録音中は変更不可能
							throw new ArgumentException("Enabled");
						}
						_priority = value;
					}
				}
			}
		}

		/// <summary>
		/// スケジュール監視が有効か
		/// </summary>
		/// <remarks>
		/// スケジューラに登録したままにして変更を監視するならトユー
		/// </remarks>
		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				lock (SyncObject)
				{
					if (Enabled != value)
					{
						if (ActiveInstanceCount > 0)
						{
							//待機中だけをremove、あるいはすべてをremove 等はこちらの判断ではできないのでexceptionで
							throw new ArgumentException("Enabled");
						}
						_enabled = value;
					}
				}
			}
		}

		/// <summary>
		/// 予約待ち状態のインスタンスの数
		/// </summary>
		public int PendingInstanceCount 
		{
			get
			{
				//スレッドセーフにするために無理やりReadして数える
				lock (SyncObject)
				{
					int cnt = 0;
					foreach (ScheduleInstance ins in InstanceList)
					{
						if (ins.IsPending)
						{
							cnt++;
						}
					}
					return cnt;
				}
			}
		}

		/// <summary>
		/// 状態がPendingかActiveのインスタンスの数
		/// </summary>
		public int ActiveInstanceCount
		{
			get
			{
				//スレッドセーフにするために無理やりReadして数える
				lock (SyncObject)
				{
					int cnt = 0;
					foreach (ScheduleInstance ins in InstanceList)
					{
						if (ins.IsActive)
						{
							cnt++;
						}
					}
					return cnt;
				}
			}
		}

		/// <summary>
		/// 状態がStartのインスタンスの数
		/// </summary>
		public int StartInstanceCount
		{
			get
			{
				//スレッドセーフにするために無理やりReadして数える
				lock (SyncObject)
				{
					int cnt = 0;
					foreach (ScheduleInstance ins in InstanceList)
					{
						if (ins.IsStart)
						{
							cnt++;
						}
					}
					return cnt;
				}
			}
		}

		/// <summary>
		/// インスタンスの数
		/// </summary>
		public int InstanceCount
		{
			get
			{
				//スレッドセーフにするために無理やりReadして数える
				lock (SyncObject)
				{
					return _instanceList.Count;
				}
			}
		}

		/// <summary>
		/// Scheduleが完了ならtrue
		/// </summary>
		public bool Completed { get { return Schedule.Completed; } }

		/// <summary>
		/// このRegisterScheduleを指すスケジュールの実装
		/// </summary>
		public ISchedule Schedule { get; private set; }

		/// <summary>
		/// 登録先のスケジューラ
		/// </summary>
		public Scheduler Scheduler { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="scheduler">登録先のスケジューラ</param>
		/// <param name="sc">Schedule</param>
		public RegisterSchedule(Scheduler scheduler, ISchedule sc, int priority, object tag)
		{
			if (scheduler == null)
			{
				throw new ArgumentNullException("scheduler");
			}
			Scheduler = scheduler;
			_instanceList = new InstanceCollection(Scheduler.SyncRoot);
			InstanceList = new ReadOnlyCollection<ScheduleInstance>(_instanceList);

			// Priority is set after the list exists, because its setter locks SyncObject and
			// counts active instances.
			Priority = priority;
			Tag = tag;
			if (sc == null)
			{
				throw new ArgumentNullException("sc");
			}
			Schedule = sc;
		}
		public RegisterSchedule(Scheduler scheduler, ISchedule sc, int priority)
			: this(scheduler, sc, priority, null)
		{
		}

		/// <summary>
		/// スケジュールを更新する
		/// </summary>
		public void Update()
		{
			lock (SyncObject)
			{
				// The schedule's Update runs while the scheduler-wide lock is held.
				Schedule.Update(this);
			}
		}

		/// <summary>
		/// 強制的にスケジュールを更新する
		/// </summary>
		public void ForceUpdate()
		{
			lock (SyncObject)
			{
				Schedule.ForceUpdate(this);
			}
		}

		/// <summary>
		/// スケジュールが更新中か
		/// </summary>
		public bool IsUpdating
		{
			get
			{
				lock (SyncObject)
				{
					return Schedule.IsUpdating;
				}
			}
		}

		#region 機能

		public override string ToString()
		{
			return Name;
		}

		private ScheduleInstance AddNewInstance(ScheduleInstance ins)
		{
			if (ins == null)
			{
				throw new ArgumentNullException("ins");
			}
			//終了していたら追加しない
			if (DateTime.Now >= ins.CompleteTime)
			{
				// An instance whose CompleteTime has already passed is not added and null is
				// returned, so callers must handle null.
				return null;
			}
			// Add goes through InsertItem, so the insertion takes the collection's lock.
			_instanceList.Add(ins);
			return ins;
		}

		/// <summary>
		/// このスケジュールから派生した新しいインスタンスを登録する
		/// </summary>
		/// <param name="name">番組名</param>
		/// <param name="scheduleTime">開始時間</param>
		/// <param name="length">長さ</param>
		/// <param name="paramText">スケジュールを一意に特定するParam</param>
		/// <returns></returns>
		public ScheduleInstance AddNewInstance(string name, DateTime scheduleTime, TimeSpan length, string paramText)
		{
			return AddNewInstance(new ScheduleInstance(Scheduler, name, scheduleTime, length, paramText));
		}

		/// <summary>
		/// このスケジュールから派生した新しいインスタンスを登録する
		/// </summary>
		/// <param name="name">番組名</param>
		/// <param name="scheduleTime">開始時間</param>
		/// <param name="length">長さ</param>
		/// <returns></returns>
		public ScheduleInstance AddNewInstance(string name, DateTime scheduleTime, TimeSpan length)
		{
			return AddNewInstance(new ScheduleInstance(Scheduler, name, scheduleTime, length));
		}

		/// <summary>
		/// このスケジュールから派生した新しいインスタンスを登録する
		/// </summary>
		/// <param name="settingText"></param>
		/// <param name="tag"></param>
		/// <returns></returns>
		public ScheduleInstance AddNewInstance(string settingText, object tag)
		{
			if (String.IsNullOrEmpty(settingText))
			{
				throw new ArgumentNullException("settingText");
			}
			// The tag is set before the completion check, so it is set even when null is returned.
			ScheduleInstance ins = ScheduleInstance.CreateScheduleInstance(Scheduler, settingText);
			ins.Tag = tag;
			return AddNewInstance(ins);
		}


		/// <summary>
		/// 完了しているインスタンスをリストから消去する
		/// </summary>
		internal ScheduleInstance[] ClearCompletedInstance()
		{
			List<ScheduleInstance> ret = new List<ScheduleInstance>();
			if (_instanceList.Count > 0)
			{
				// Iterates a snapshot taken under the lock, so items can be removed during the
				// loop.
				foreach (ScheduleInstance ins in _instanceList.ToArray())
				{
					//_completedでなく削除するのは
					//ダウンロード中に消してしまうかもしれないので別の場所へ移すだけ
					if (ins.CompleteTime < DateTime.Now && !Enabled ||
						ins.State >= ScheduleState.Complete)
					{
						// An instance is removed when its CompleteTime has passed while the
						// registration is disabled, or when its state is Complete or later whether
						// enabled or not; && binds tighter than ||.
						ret.Add(ins);
						_instanceList.Remove(ins);
					}
				}
			}
			return ret.ToArray();
		}

		#endregion
	}
}
