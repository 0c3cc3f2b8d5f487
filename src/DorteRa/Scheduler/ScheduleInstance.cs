using System;
using System.Collections.Specialized;
using System.Globalization;
using DorteRa.Core;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// スケジュールから作られる1回分の実行。
	/// 時刻はスケジューラのマージンで次のように区切られ、状態はこの順に進む。
	/// <code>
	/// Standby | ResumeTime | ResumedSuspend | ReserveTime | Reserve | ScheduleTime | Running | CompleteTime | Completed
	/// ResumeTime   = ScheduleTime - MarginSecond - SuspendMarginSecond
	/// ReserveTime  = ScheduleTime - MarginSecond
	/// CompleteTime = ScheduleTime + Length + CompleteMarginSecond
	/// </code>
	/// 状態を進めるのはScheduler(Scheduleイベントを発生させてから)だけで、
	/// Complete()/Stop()は完了を要求する。
	/// </summary>
	public class ScheduleInstance
	{
		#region private

		private object _sync = new object();
		private DateTime _scheduleTime;
		private TimeSpan _length;
		private bool _enabled = true;
		/// <summary>
		/// State is volatile because the scheduler thread and the UI read it without the lock. The
		/// enum order must follow the sequence above, because Scheduler advances with state + 1 and
		/// compares states with &lt;=.
		/// </summary>
		private volatile ScheduleState _state = ScheduleState.Standby;

		/// <summary>
		/// 実行中に完了が要求された
		/// </summary>
		private volatile bool _stopRequested;

		private const string SettingSection = "ScheduleInstance";

		#endregion

		#region コンストラクタ

		public ScheduleInstance(Scheduler scheduler, string name, DateTime scheduleTime, TimeSpan length)
			: this(scheduler, name, scheduleTime, length, null)
		{
		}

		/// <param name="scheduler">登録先のスケジューラ(マージンを読む)</param>
		/// <param name="name">名前(番組名)</param>
		/// <param name="scheduleTime">開始時間</param>
		/// <param name="length">長さ</param>
		/// <param name="paramText">インスタンスを一意に特定するテキスト(番組IDなど)。重複の判定に使う</param>
		public ScheduleInstance(Scheduler scheduler, string name, DateTime scheduleTime, TimeSpan length, string paramText)
		{
			if (scheduler == null)
			{
				throw new ArgumentNullException("scheduler");
			}
			// A zero length is allowed. Scheduler completes such an instance right after it
			// starts.
			if (length.Ticks < 0)
			{
				throw new ArgumentOutOfRangeException("length");
			}
			Scheduler = scheduler;
			Name = name;
			_scheduleTime = scheduleTime;
			_length = length;
			ParamText = paramText;
		}

		/// <summary>
		/// SettingTextからインスタンスを作る
		/// </summary>
		public static ScheduleInstance CreateScheduleInstance(Scheduler scheduler, string settingText)
		{
			if (scheduler == null)
			{
				throw new ArgumentNullException("scheduler");
			}
			if (String.IsNullOrEmpty(settingText))
			{
				// An empty text is rejected the same way as null.
				throw new ArgumentNullException("settingText");
			}
			NameValueCollection param = PluginSetting.ParamTextToParam(settingText);
			DateTime time;
			TimeSpan length;
			// RoundtripKind keeps the Kind written by the "o" format in SettingText.
			if (param["time"] == null || !DateTime.TryParse(param["time"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time))
			{
				throw new ScheduleException("開始時間の値が不正です。");
			}
			// The length must parse in the invariant "c" form that SettingText writes. Negative
			// values are rejected, as in the constructor.
			if (param["length"] == null || !TimeSpan.TryParse(param["length"], CultureInfo.InvariantCulture, out length) || length.Ticks < 0)
			{
				throw new ScheduleException("長さの値が不正です。");
			}
			ScheduleInstance ins = new ScheduleInstance(scheduler, param["name"], time, length, param["param"]);
			bool enabled;
			// When "enabled" is missing or cannot be parsed, the instance keeps its default of
			// true.
			if (param["enabled"] != null && bool.TryParse(param["enabled"], out enabled))
			{
				ins.Enabled = enabled;
			}
			return ins;
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// 表示の更新などでロックするオブジェクト
		/// </summary>
		public object SyncObject { get { return _sync; } }

		public Scheduler Scheduler { get; private set; }

		/// <summary>
		/// 名前
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// インスタンスを一意に特定するテキスト
		/// </summary>
		public string ParamText { get; private set; }

		/// <summary>
		/// スケジュールの実装が付けるデータ(BaseRadioProgramSchedule.InstanceParamなど)
		/// </summary>
		public object Param { get; set; }

		/// <summary>
		/// ユーザーパラメータ
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// 開始時間。開始(Reserve)後は変更できない
		/// </summary>
		public DateTime ScheduleTime
		{
			get { return _scheduleTime; }
			set
			{
				lock (_sync)
				{
					if (_scheduleTime == value)
					{
						return;
					}
					// A Completed instance is also rejected. Standby and ResumedSuspend instances
					// may still be moved.
					if (IsStart || State == ScheduleState.Completed)
					{
						throw new InvalidOperationException("開始済みのインスタンスです。");
					}
					_scheduleTime = value;
				}
				// Wake is called outside the lock so the scheduler recomputes the times at once
				// instead of on the next second.
				Scheduler.Wake();
			}
		}

		/// <summary>
		/// 長さ。実行中も変更でき(延長・短縮)、CompleteTimeが動く
		/// </summary>
		public TimeSpan Length
		{
			get { return _length; }
			set
			{
				if (value.Ticks < 0)
				{
					throw new ArgumentOutOfRangeException("value");
				}
				lock (_sync)
				{
					// An unchanged value returns without waking the scheduler.
					if (_length == value)
					{
						return;
					}
					_length = value;
				}
				Scheduler.Wake();
			}
		}

		/// <summary>
		/// 無効なインスタンスは開始されない。実行中に無効にすると停止する
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				lock (_sync)
				{
					if (_enabled == value)
					{
						return;
					}
					_enabled = value;
				}
				Scheduler.Wake();
			}
		}

		/// <summary>
		/// 状態
		/// </summary>
		public ScheduleState State
		{
			get { return _state; }
			internal set { _state = value; }
		}

		/// <summary>
		/// サスペンドから復帰する時刻
		/// </summary>
		public DateTime ResumeTime
		{
			// Example: ScheduleTime 10:00:00, MarginSecond 60 and SuspendMarginSecond 120 give
			// 09:57:00.
			get { return ScheduleTime.AddSeconds(-(double)Scheduler.MarginSecond - Scheduler.SuspendMarginSecond); }
		}

		/// <summary>
		/// 仮実行(開始)する時刻
		/// </summary>
		public DateTime ReserveTime
		{
			// With MarginSecond 60, 10:00:00 gives 09:59:00.
			get { return ScheduleTime.AddSeconds(-(double)Scheduler.MarginSecond); }
		}

		/// <summary>
		/// 完了する時刻
		/// </summary>
		public DateTime CompleteTime
		{
			// Example: 10:00:00 + 30 minutes + CompleteMarginSecond 10 gives 10:30:10.
			get { return ScheduleTime + Length + TimeSpan.FromSeconds(Scheduler.CompleteMarginSecond); }
		}

		/// <summary>
		/// 予約待ち(ResumedSuspend)ならtrue
		/// </summary>
		public bool IsPending
		{
			get { return State == ScheduleState.ResumedSuspend; }
		}

		/// <summary>
		/// 開始済み(Reserve, Running)ならtrue
		/// </summary>
		public bool IsStart
		{
			get
			{
				ScheduleState s = State;
				return s == ScheduleState.Reserve || s == ScheduleState.Running;
			}
		}

		/// <summary>
		/// PendingかStartならtrue
		/// </summary>
		public bool IsActive
		{
			get { return IsPending || IsStart; }
		}

		/// <summary>
		/// 完了が要求されていて、スケジューラが完了させるのを待っている
		/// </summary>
		internal bool StopRequested
		{
			get { return _stopRequested; }
		}

		/// <summary>
		/// CreateScheduleInstanceで元に戻せるテキスト
		/// </summary>
		public string SettingText
		{
			get
			{
				NameValueCollection param = new NameValueCollection();
				lock (_sync)
				{
					if (Name != null) param.Add("name", Name);
					param.Add("time", _scheduleTime.ToString("o", CultureInfo.InvariantCulture));
					// "c" with the invariant culture is the form that CreateScheduleInstance
					// parses.
					param.Add("length", _length.ToString("c", CultureInfo.InvariantCulture));
					if (ParamText != null) param.Add("param", ParamText);
					// Enabled is always written, so a restored instance keeps a false value.
					param.Add("enabled", _enabled.ToString());
				}
				return PluginSetting.ParamToParamText(SettingSection, param);
			}
		}

		#endregion

		#region 機能

		/// <summary>
		/// 完了させる。開始前ならすぐに(イベントなしで)Completedになり、
		/// 予約待ち・実行中なら次の周期にスケジューラがScheduleイベント(NextState=Completed)を発生させて完了させる。
		/// </summary>
		public void Complete()
		{
			lock (_sync)
			{
				if (State == ScheduleState.Completed)
				{
					return;
				}
				// An active instance only gets the flag here. The scheduler raises the Completed
				// event and sets the state.
				if (IsActive)
				{
					_stopRequested = true;
				}
				else
				{
					// This completes the instance with no Schedule event, because nothing has
					// started yet.
					State = ScheduleState.Completed;
				}
			}
			Scheduler.Wake();
		}

		/// <summary>
		/// 停止する(キャンセル)。実行中のものはScheduleイベント(NextState=Completed)で止まる。
		/// </summary>
		public void Stop()
		{
			Complete();
		}

		public override string ToString()
		{
			// This may return null, because Name is optional.
			return Name;
		}

		#endregion
	}
}
