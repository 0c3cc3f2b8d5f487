using System;
using System.Collections.Specialized;
using DorteRa.Core;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// 指定した曜日の決まった時刻に実行するスケジュール。次の1回分のインスタンスを作る。
	/// </summary>
	public class WeeklySchedule : ISchedule_Serializable
	{
		/// <summary>
		/// 最後に作ったインスタンスの開始時間。これより前の回は作らない
		/// </summary>
		private DateTime _last = DateTime.MinValue;

		/// <summary>
		/// 曜日
		/// </summary>
		public DayOfWeekFlag Week { get; private set; }

		/// <summary>
		/// 開始時刻(0:00からの時間、1日未満)
		/// </summary>
		public TimeSpan Begin { get; private set; }

		/// <summary>
		/// 長さ
		/// </summary>
		public TimeSpan Length { get; private set; }

		/// <summary>
		/// 毎日beginに実行する長さ0のスケジュール
		/// </summary>
		public WeeklySchedule(TimeSpan begin)
			: this(DayOfWeekFlag.Sunday | DayOfWeekFlag.Monday | DayOfWeekFlag.Tuesday | DayOfWeekFlag.Wednesday
				| DayOfWeekFlag.Thursday | DayOfWeekFlag.Friday | DayOfWeekFlag.Saturday, begin, TimeSpan.Zero)
		{
		}

		public WeeklySchedule(DayOfWeekFlag week, TimeSpan begin, TimeSpan length)
		{
			if (week == DayOfWeekFlag.None)
			{
				throw new ArgumentNullException("week");
			}
			if (begin.Ticks < 0 || begin.TotalDays >= 1)
			{
				throw new ArgumentOutOfRangeException("begin");
			}
			if (length.Ticks < 0)
			{
				throw new ArgumentOutOfRangeException("length");
			}
			Week = week;
			Begin = begin;
			Length = length;
		}

		/// <summary>
		/// fromの日以降で最初の該当日の開始時間
		/// </summary>
		private DateTime NextTime(DateTime from)
		{
			for (int i = 0; i < 8; i++)
			{
				DateTime d = from.Date.AddDays(i);
				if ((Week & d.DayOfWeek.ToDayOfWeekFlag()) != 0)
				{
					return d + Begin;
				}
			}
			throw new InvalidOperationException();
		}

		#region ISchedule メンバ

		public bool Completed
		{
			get { return false; }
		}

		/// <summary>
		/// まだ終わっていない次の回が無ければ追加する
		/// </summary>
		public void Update(RegisterSchedule reg)
		{
			if (reg == null)
			{
				throw new ArgumentNullException("reg");
			}
			reg.ClearCompletedInstance();

			// 前日に始まって今も続いている回も対象にするため、前日から探す。
			// 終わった回と、作ったことのある回(キャンセルされて消えたもの)は飛ばす
			DateTime now = DateTime.Now;
			TimeSpan margin = TimeSpan.FromSeconds(reg.Scheduler.CompleteMarginSecond);
			for (DateTime t = NextTime(now.AddDays(-1)); ; t = NextTime(t.Date.AddDays(1)))
			{
				if (t + Length + margin <= now)
				{
					continue;
				}
				foreach (ScheduleInstance ins in reg.InstanceList)
				{
					if (ins.ScheduleTime == t)
					{
						if (t > _last)
						{
							_last = t;
						}
						return;
					}
				}
				if (t <= _last)
				{
					continue;
				}
				if (reg.AddNewInstance(reg.Name ?? "", t, Length) != null)
				{
					_last = t;
				}
				return;
			}
		}

		public void ForceUpdate(RegisterSchedule reg)
		{
			Update(reg);
		}

		public bool IsUpdating
		{
			get { return false; }
		}

		#endregion

		#region ISchedule_Serializable メンバ

		public Guid Guid
		{
			get { return typeof(WeeklySchedulePlugin).GUID; }
		}

		/// <summary>
		/// WeeklySchedulePlugin.CreateScheduleが読むキー
		/// </summary>
		public string Serialize()
		{
			NameValueCollection pd = new NameValueCollection();
			pd.Add("week", Week.ToString());
			pd.Add("begin", Begin.ToString());
			pd.Add("length", Length.ToString());
			return PluginSetting.ParamToParamText("ScheduleSetting", pd);
		}

		/// <summary>
		/// 延長や無効にしたインスタンスを残すため保存する
		/// </summary>
		public bool IsSaveInstance
		{
			get { return true; }
		}

		#endregion
	}
}
