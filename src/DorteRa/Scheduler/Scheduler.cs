using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DorteRa.Core;
using Microsoft.Win32;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// 登録されたスケジュール(RegisterSchedule)を監視して、インスタンスの状態を時刻に従って進めるクラス。
	/// 専用のスレッドが1秒ごとに、有効なスケジュールを優先度の高い順にUpdateし、
	/// 各インスタンスを Standby → ResumedSuspend → Reserve → Running → Completed と1段ずつ進める。
	/// 進める前にScheduleイベントを(ロックを持たずに)発生させ、Cancelされたら次の周期でやり直す。
	/// </summary>
	public class Scheduler : IDisposable
	{
		#region private

		/// <summary>
		/// 開始前に終了時刻を過ぎていたインスタンスでも、開始時刻がこの時間以内なら
		/// 実行して完了させる(長さ0のインスタンスが周期の間に収まる場合)。これより古ければ黙って完了にする。
		/// </summary>
		private static readonly TimeSpan MissedGrace = TimeSpan.FromSeconds(5);

		/// <summary>
		/// 時計がこれより大きく飛んだらサスペンドから復帰したとみなす(Windows以外)
		/// </summary>
		private static readonly TimeSpan ResumeGap = TimeSpan.FromSeconds(30);

		/// <summary>
		/// 復帰した時刻がResumeTimeからこの範囲ならスケジューラによる復帰とする
		/// </summary>
		private static readonly TimeSpan ResumeCauseRange = TimeSpan.FromMinutes(2);

		/// <summary>
		/// Milliseconds between ticks. Wake ends a wait early.
		/// </summary>
		private const int Interval = 1000;

		private object _syncRoot = new object();
		private Thread _thread;
		private AutoResetEvent _wake = new AutoResetEvent(false);
		private volatile bool _disposed;
		private volatile bool _enabled;

		/// <summary>
		/// 実行中のインスタンスを持ったまま外されたスケジュール。完了するまで処理する
		/// </summary>
		private List<RegisterSchedule> _removed = new List<RegisterSchedule>();

		private DateTime _lastTick;
		/// <summary>
		/// MaxValue means that no resume time was scheduled.
		/// </summary>
		private DateTime _lastResumeTime = DateTime.MaxValue;
		private DateTime _suspendResumeTime = DateTime.MaxValue;
		private bool _powerEventsHooked;
		private IntPtr _waitableTimer = IntPtr.Zero;
		private DateTime _waitableTimerTime = DateTime.MaxValue;

		#endregion

		#region コレクション

		/// <summary>
		/// 登録されているスケジュール。変更はSyncRootをロックして行われる
		/// </summary>
		public class RegisterScheduleCollection : Collection<RegisterSchedule>
		{
			private Scheduler _owner;

			internal RegisterScheduleCollection(Scheduler owner)
			{
				_owner = owner;
			}

			protected override void InsertItem(int index, RegisterSchedule item)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}
				// Instances read their margins from the schedule's own scheduler, so a schedule
				// from another one is refused.
				if (item.Scheduler != _owner)
				{
					throw new ArgumentException("別のスケジューラのスケジュールです。", "item");
				}
				lock (_owner.SyncRoot)
				{
					if (Contains(item))
					{
						throw new ArgumentException("登録済みのスケジュールです。", "item");
					}
					// A schedule that is added again is taken out of _removed, so one tick does
					// not process it both as registered and as removed.
					_owner._removed.Remove(item);
					base.InsertItem(index, item);
				}
				// The scheduler is woken after the lock is released so the new schedule is picked
				// up without waiting for the next tick.
				_owner.Wake();
			}

			protected override void SetItem(int index, RegisterSchedule item)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}
				if (item.Scheduler != _owner)
				{
					throw new ArgumentException("別のスケジューラのスケジュールです。", "item");
				}
				lock (_owner.SyncRoot)
				{
					// The replaced schedule is treated like a removal, so its active instances are
					// stopped and finished.
					_owner.Removed(this[index]);
					base.SetItem(index, item);
				}
				_owner.Wake();
			}

			protected override void RemoveItem(int index)
			{
				lock (_owner.SyncRoot)
				{
					_owner.Removed(this[index]);
					base.RemoveItem(index);
				}
				_owner.Wake();
			}

			protected override void ClearItems()
			{
				lock (_owner.SyncRoot)
				{
					foreach (RegisterSchedule reg in this)
					{
						_owner.Removed(reg);
					}
					base.ClearItems();
				}
				_owner.Wake();
			}
		}

		/// <summary>
		/// このスケジューラが使うスケジュールプラグイン
		/// </summary>
		public class SchedulePluginCollection : ReadOnlyCollection<ISchedulePlugin>
		{
			internal SchedulePluginCollection(IList<ISchedulePlugin> list)
				: base(list)
			{
			}

			/// <summary>
			/// Guidのプラグイン。無ければnull
			/// </summary>
			public ISchedulePlugin Get(Guid guid)
			{
				foreach (ISchedulePlugin p in this)
				{
					if (p.Guid == guid)
					{
						return p;
					}
				}
				return null;
			}

			/// <summary>
			/// スケジュールを作ったプラグイン。保存できないスケジュールや、プラグインが無ければnull
			/// </summary>
			public ISchedulePlugin Get(ISchedule schedule)
			{
				ISchedule_Serializable s = schedule as ISchedule_Serializable;
				if (s == null)
				{
					return null;
				}
				return Get(s.Guid);
			}
		}

		#endregion

		#region コンストラクタ

		public Scheduler()
		{
			Items = new RegisterScheduleCollection(this);
			Plugins = new SchedulePluginCollection(LoadPlugins());
			// Starting from now keeps the first tick from seeing a clock jump.
			_lastTick = DateTime.Now;

			if (IsWindows)
			{
				try
				{
					SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
					// If hooking fails, this stays false and resumes are detected from clock jumps
					// in Tick.
					_powerEventsHooked = true;
				}
				catch (Exception e)
				{
					Trace.WriteLine(e);
				}
			}

			_thread = new Thread(ThreadProc);
			// A background thread does not keep the process alive.
			_thread.IsBackground = true;
			_thread.Name = "Scheduler";
			_thread.Start();
		}

		/// <summary>
		/// プラグイン(このライブラリの内蔵プラグインと、アプリケーションのフォルダのもの)。
		/// スケジューラごとに別のインスタンスを持つ
		/// </summary>
		private static List<ISchedulePlugin> LoadPlugins()
		{
			List<ISchedulePlugin> list = new List<ISchedulePlugin>();
			try
			{
				list.AddRange(AssemblyPluginLoader<ISchedulePlugin>.CreatePluginInstanceDirectory());
			}
			catch (AssemblyPluginLoaderException e)
			{
				Trace.WriteLine(e);
			}
			return list;
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// Items と各RegisterSchedule(SyncObject)が共有するロック
		/// </summary>
		public object SyncRoot { get { return _syncRoot; } }

		public RegisterScheduleCollection Items { get; private set; }

		public SchedulePluginCollection Plugins { get; private set; }

		/// <summary>
		/// falseの間はスケジュールを更新せず、インスタンスの状態も進めない
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				Wake();
			}
		}

		/// <summary>
		/// 開始(Reserve)のどれだけ前にサスペンドから復帰するか(秒)
		/// </summary>
		public uint SuspendMarginSecond { get; set; }

		/// <summary>
		/// 開始時刻のどれだけ前に開始(Reserve)するか(秒)
		/// </summary>
		public uint MarginSecond { get; set; }

		/// <summary>
		/// 終了時刻のどれだけ後に完了するか(秒)
		/// </summary>
		public uint CompleteMarginSecond { get; set; }

		/// <summary>
		/// 重複した予約(同じParamTextで時間が重なる、別のスケジュールのインスタンス)をキャンセルするか
		/// </summary>
		public bool OverlapScheduleCancel { get; set; }

		/// <summary>
		/// 重複した予約のどちらをキャンセルするか
		/// </summary>
		public OverlapScheduleCancelMode OverlapScheduleCancelMode { get; set; }

		public int PendingInstanceCount
		{
			get { return Sum(x => x.PendingInstanceCount); }
		}

		public int ActiveInstanceCount
		{
			get { return Sum(x => x.ActiveInstanceCount); }
		}

		public int StartInstanceCount
		{
			get { return Sum(x => x.StartInstanceCount); }
		}

		/// <summary>
		/// 更新中のスケジュールの数
		/// </summary>
		public int IsUpdatingScheduleCount
		{
			get { return Sum(x => x.IsUpdating ? 1 : 0); }
		}

		/// <summary>
		/// 次にサスペンドから復帰する時刻。待機中のインスタンスが無いか、無効ならDateTime.MaxValue
		/// </summary>
		public DateTime ResumeTime
		{
			get
			{
				if (!Enabled)
				{
					// Returning MaxValue while disabled makes Tick cancel the wake timer.
					return DateTime.MaxValue;
				}
				DateTime ret = DateTime.MaxValue;
				lock (SyncRoot)
				{
					foreach (RegisterSchedule reg in Items)
					{
						if (!reg.Enabled) continue;
						foreach (ScheduleInstance ins in reg.InstanceList)
						{
							// Only Standby instances count. Instances already past their
							// ResumeTime do not set a wake time.
							if (ins.Enabled && ins.State == ScheduleState.Standby && ins.ResumeTime < ret)
							{
								ret = ins.ResumeTime;
							}
						}
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// 最後のサスペンドからの復帰がこのスケジューラのResumeTimeによるものならtrue
		/// </summary>
		public bool ResumeCause { get; private set; }

		#endregion

		#region イベント

		/// <summary>
		/// インスタンスの状態が進む前に、スケジューラのスレッドで発生する
		/// </summary>
		public event SchedulerEventHandler Schedule;

		/// <summary>
		/// サスペンドから復帰してResumeCauseが決まったときに、スレッドプールで発生する
		/// </summary>
		public event EventHandler ResumeCauseUpdated;

		protected virtual void OnSchedule(SchedulerEventArgs e)
		{
			SchedulerEventHandler h = Schedule;
			if (h != null)
			{
				h(this, e);
			}
		}

		protected virtual void OnResumeCauseUpdated(EventArgs e)
		{
			EventHandler h = ResumeCauseUpdated;
			if (h != null)
			{
				h(this, e);
			}
		}

		#endregion

		#region 機能

		/// <summary>
		/// 有効なすべてのスケジュールを更新間隔を無視して更新する
		/// </summary>
		public void ForceUpdate()
		{
			lock (SyncRoot)
			{
				// Iterating over a copy lets ForceUpdate add or remove schedules from this thread
				// while holding the lock.
				foreach (RegisterSchedule reg in Items.ToArray())
				{
					if (!reg.Enabled) continue;
					try
					{
						// A failing schedule is logged and does not stop the others.
						reg.ForceUpdate();
					}
					catch (Exception e)
					{
						Trace.WriteLine(e);
					}
				}
			}
			Wake();
		}

		/// <summary>
		/// 次の周期を待たずに処理させる
		/// </summary>
		internal void Wake()
		{
			if (!_disposed)
			{
				try
				{
					_wake.Set();
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		private int Sum(Func<RegisterSchedule, int> f)
		{
			lock (SyncRoot)
			{
				int ret = 0;
				foreach (RegisterSchedule reg in Items)
				{
					ret += f(reg);
				}
				return ret;
			}
		}

		/// <summary>
		/// Itemsから外されたとき。実行中のインスタンスは止めて、完了するまで処理を続ける
		/// </summary>
		private void Removed(RegisterSchedule reg)
		{
			bool active = false;
			// Stop only requests completion. The instances stay in the list until Tick finishes
			// them.
			foreach (ScheduleInstance ins in reg.InstanceList)
			{
				if (ins.IsActive)
				{
					ins.Stop();
					active = true;
				}
			}
			if (active && !_removed.Contains(reg))
			{
				_removed.Add(reg);
			}
		}

		private void ThreadProc()
		{
			while (!_disposed)
			{
				// The wait result is ignored. A wake and a timeout both run one tick.
				_wake.WaitOne(Interval);
				// Checked again after waking so that Dispose ends the loop without running another
				// tick.
				if (_disposed) break;
				try
				{
					Tick();
				}
				catch (Exception e)
				{
					Trace.WriteLine(e);
				}
			}
		}

		/// <summary>
		/// 1周期の処理
		/// </summary>
		private void Tick()
		{
			DateTime now = DateTime.Now;
			DateTime last = _lastTick;
			// _lastTick is updated even while disabled, so the jump check always measures one
			// period.
			_lastTick = now;

			// Windows以外では電源のイベントが無いので、時計の飛びで復帰を知る
			if (!_powerEventsHooked && now - last > ResumeGap)
			{
				// _lastResumeTime is the ResumeTime computed on the tick before the gap, so it is
				// the time planned before the suspend.
				Resumed(_lastResumeTime, now);
			}

			if (Enabled)
			{
				List<RegisterSchedule> regs;
				List<RegisterSchedule> removed;
				lock (SyncRoot)
				{
					// 優先度の高い順。同じ優先度は登録順
					regs = Items.Select((x, i) => new { Reg = x, Index = i })
						.OrderByDescending(x => x.Reg.Priority).ThenBy(x => x.Index)
						.Select(x => x.Reg).ToList();
					// _removed is copied under the lock so the loop below can work through it
					// without holding SyncRoot.
					removed = new List<RegisterSchedule>(_removed);

					foreach (RegisterSchedule reg in regs)
					{
						if (reg.Enabled)
						{
							try
							{
								reg.Update();
							}
							catch (Exception e)
							{
								Trace.WriteLine(e);
							}
						}
						// Completed instances are cleared even for disabled schedules.
						reg.ClearCompletedInstance();
					}
				}

				// Instances are advanced outside SyncRoot, so Schedule handlers run without that
				// lock.
				foreach (RegisterSchedule reg in regs)
				{
					if (!reg.Enabled) continue;
					// A copy is used because handlers may add or remove instances while this loop
					// runs.
					foreach (ScheduleInstance ins in Snapshot(reg))
					{
						ProcessInstance(reg, ins, regs, now, false);
					}
				}
				foreach (RegisterSchedule reg in removed)
				{
					bool active = false;
					foreach (ScheduleInstance ins in Snapshot(reg))
					{
						// With removed set, active instances move to Completed with an event, and
						// the others are completed silently.
						ProcessInstance(reg, ins, regs, now, true);
						active |= ins.IsActive;
					}
					// Once nothing is active, the schedule is dropped and is no longer processed.
					if (!active)
					{
						lock (SyncRoot)
						{
							_removed.Remove(reg);
						}
					}
				}
			}

			// This is computed after processing, so instances that started this tick no longer set
			// the wake time.
			_lastResumeTime = ResumeTime;
			SetWakeTimer(_lastResumeTime);
		}

		private static ScheduleInstance[] Snapshot(RegisterSchedule reg)
		{
			lock (reg.SyncObject)
			{
				return reg.InstanceList.ToArray();
			}
		}

		/// <summary>
		/// 時刻からインスタンスのあるべき状態
		/// </summary>
		private static ScheduleState TargetState(ScheduleInstance ins, DateTime now)
		{
			// The checks run from the latest time to the earliest. With zero length and zero
			// CompleteMarginSecond, ScheduleTime equals CompleteTime and the result is Completed.
			if (now >= ins.CompleteTime) return ScheduleState.Completed;
			if (now >= ins.ScheduleTime) return ScheduleState.Running;
			if (now >= ins.ReserveTime) return ScheduleState.Reserve;
			if (now >= ins.ResumeTime) return ScheduleState.ResumedSuspend;
			return ScheduleState.Standby;
		}

		/// <summary>
		/// インスタンスを1段ずつ進める
		/// </summary>
		/// <param name="removed">スケジュールが外されている(実行中のものを止めるだけ)</param>
		private void ProcessInstance(RegisterSchedule reg, ScheduleInstance ins, List<RegisterSchedule> regs, DateTime now, bool removed)
		{
			// Each pass advances one state and raises its own event. For example, an instance
			// found between ReserveTime and ScheduleTime while in Standby gets ResumedSuspend and
			// then Reserve in the same tick.
			while (!_disposed)
			{
				ScheduleState next;
				lock (ins.SyncObject)
				{
					ScheduleState state = ins.State;
					if (state == ScheduleState.Completed)
					{
						return;
					}
					if (ins.StopRequested || removed || !ins.Enabled)
					{
						// An active instance still gets a Completed event so its handlers can stop
						// it.
						if (ins.IsActive)
						{
							next = ScheduleState.Completed;
						}
						else
						{
							// A disabled instance that has not started waits until its
							// CompleteTime, so enabling it again before then lets it start.
							if (ins.StopRequested || removed || now >= ins.CompleteTime)
							{
								// 開始していないので黙って完了
								ins.State = ScheduleState.Completed;
							}
							return;
						}
					}
					else
					{
						ScheduleState target = TargetState(ins, now);
						if (target <= state)
						{
							return;
						}
						// Example: with MarginSecond 0 and a zero-length instance found 3 seconds
						// late, it still runs through each state. Found 10 seconds late, it is
						// completed silently.
						if (target == ScheduleState.Completed && !ins.IsStart && now - ins.ReserveTime > MissedGrace)
						{
							// 開始しないまま終了時刻を過ぎた(サスペンド中だったなど)
							ins.State = ScheduleState.Completed;
							return;
						}
						// This relies on the ScheduleState order matching the sequence.
						next = state + 1;
					}
				}

				// Overlap is checked only when an instance is about to enter Reserve.
				if (next == ScheduleState.Reserve && IsOverlapCanceled(reg, ins, regs))
				{
					lock (ins.SyncObject)
					{
						// Checked again under the lock, because the state may have changed while
						// the lock was released.
						if (!ins.IsStart)
						{
							ins.State = ScheduleState.Completed;
						}
					}
					return;
				}

				SchedulerEventArgs e = new SchedulerEventArgs(reg, ins, next);
				try
				{
					// The event is raised without holding the instance lock, so handlers can lock
					// the instance or change it.
					OnSchedule(e);
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex);
				}
				if (e.Cancel)
				{
					// After a cancel the state is left as it is, and the step is tried again on
					// the next tick.
					return;
				}
				lock (ins.SyncObject)
				{
					// The state only moves forward. A Completed state set by Complete() in the
					// meantime is not undone.
					if (ins.State < next)
					{
						ins.State = next;
					}
				}
				if (next == ScheduleState.Completed)
				{
					return;
				}
			}
		}

		/// <summary>
		/// 開始しようとしているインスタンスが重複のためキャンセルされるならtrue。
		/// ActiveCancelでは、開始済みの優先度の低い重複を止める。
		/// </summary>
		private bool IsOverlapCanceled(RegisterSchedule reg, ScheduleInstance ins, List<RegisterSchedule> regs)
		{
			// Instances without ParamText never count as overlapping.
			if (!OverlapScheduleCancel || String.IsNullOrEmpty(ins.ParamText))
			{
				return false;
			}
			DateTime begin = ins.ScheduleTime;
			DateTime end = ins.ScheduleTime + ins.Length;
			bool cancel = false;
			foreach (RegisterSchedule other in regs)
			{
				// Only other enabled schedules are checked. Instances of the same schedule never
				// cancel each other.
				if (other == reg || !other.Enabled) continue;
				foreach (ScheduleInstance o in Snapshot(other))
				{
					// Only started, enabled instances with the same ParamText and no pending stop
					// count.
					if (!o.IsStart || o.StopRequested || !o.Enabled || o.ParamText != ins.ParamText) continue;
					// 時間が重なる(長さ0は開始時刻が同じなら重なる)
					DateTime ob = o.ScheduleTime;
					DateTime oe = o.ScheduleTime + o.Length;
					// End times are exclusive. For example, 10:00-11:00 and 11:00-12:00 do not
					// overlap. Equal start times always overlap, which covers zero lengths.
					if (!(ob < end && begin < oe) && ob != begin) continue;

					// With ActiveCancel, a higher-priority instance stops the running one and
					// still starts. Otherwise, including equal priority, the new instance is the
					// one cancelled. Stop only requests completion; the stopped instance finishes
					// on a later pass.
					if (OverlapScheduleCancelMode == OverlapScheduleCancelMode.ActiveCancel && reg.Priority > other.Priority)
					{
						o.Stop();
					}
					else
					{
						cancel = true;
					}
				}
			}
			return cancel;
		}

		#endregion

		#region サスペンドからの復帰

		private static bool IsWindows
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
		}

		private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			switch (e.Mode)
			{
				case PowerModes.Suspend:
					// Remembers the planned wake time, because it is compared with the actual
					// resume time.
					_suspendResumeTime = ResumeTime;
					break;
				case PowerModes.Resume:
					Resumed(_suspendResumeTime, DateTime.Now);
					break;
			}
		}

		/// <summary>
		/// 復帰した。予定していた復帰時刻の近くならスケジューラによる復帰
		/// </summary>
		private void Resumed(DateTime resumeTime, DateTime now)
		{
			// Example: ResumeTime 09:57, a 2-minute range and SuspendMarginSecond 120 accept
			// resumes from 09:55 through 10:01.
			ResumeCause = resumeTime != DateTime.MaxValue
				&& now >= resumeTime - ResumeCauseRange
				&& now <= resumeTime + ResumeCauseRange + TimeSpan.FromSeconds(SuspendMarginSecond);
			Wake();
			// 受け手がもう一方のスケジューラのイベントを待つことがあるので、別のスレッドで発生させる
			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					OnResumeCauseUpdated(EventArgs.Empty);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e);
				}
			});
		}

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateWaitableTimer(IntPtr lpTimerAttributes, bool bManualReset, string lpTimerName);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool SetWaitableTimer(IntPtr hTimer, [In] ref long pDueTime, int lPeriod, IntPtr pfnCompletionRoutine, IntPtr lpArgToCompletionRoutine, [MarshalAs(UnmanagedType.Bool)] bool fResume);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool CancelWaitableTimer(IntPtr hTimer);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Windowsでは復帰用のタイマーをResumeTimeに合わせる
		/// </summary>
		private void SetWakeTimer(DateTime time)
		{
			// An unchanged time is skipped so the timer is not reset every second.
			if (!IsWindows || time == _waitableTimerTime)
			{
				return;
			}
			try
			{
				if (_waitableTimer == IntPtr.Zero)
				{
					// The timer is created once and reused on later calls. A handle that could not
					// be created leaves the wake time unset for this tick.
					_waitableTimer = CreateWaitableTimer(IntPtr.Zero, true, null);
					if (_waitableTimer == IntPtr.Zero) return;
				}
				// With no time, or a time already past, the timer is cancelled instead of set.
				if (time == DateTime.MaxValue || time <= DateTime.Now)
				{
					CancelWaitableTimer(_waitableTimer);
				}
				else
				{
					// ToFileTime gives a positive UTC file time, which SetWaitableTimer reads as
					// an absolute time. fResume true lets the timer wake the system from suspend.
					long due = time.ToFileTime();
					SetWaitableTimer(_waitableTimer, ref due, 0, IntPtr.Zero, IntPtr.Zero, true);
				}
				// The time is recorded after a cancel as well, so the same value is not applied
				// again.
				_waitableTimerTime = time;
			}
			catch (Exception e)
			{
				Trace.WriteLine(e);
			}
		}

		#endregion

		#region IDisposable メンバ

		/// <summary>
		/// スレッドを止める。実行中のインスタンスはそのまま(完了イベントは発生しない)
		/// </summary>
		public void Dispose()
		{
			if (_disposed) return;
			_disposed = true;
			_wake.Set();
			// Joining from the scheduler thread itself, for example from a Schedule handler, would
			// wait on itself.
			if (_thread != null && _thread != Thread.CurrentThread)
			{
				// The wait is bounded, so Dispose returns even if a handler blocks.
				_thread.Join(5000);
			}
			if (_powerEventsHooked)
			{
				SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
				_powerEventsHooked = false;
			}
			if (_waitableTimer != IntPtr.Zero)
			{
				CancelWaitableTimer(_waitableTimer);
				CloseHandle(_waitableTimer);
				_waitableTimer = IntPtr.Zero;
			}
		}

		#endregion
	}
}
