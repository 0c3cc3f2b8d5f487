using System;
using System.Collections.Specialized;
using System.Globalization;
using DorteRa.Core;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// 特定の日時に1回だけ実行するスケジュール
	/// </summary>
	public class OnesSchedule : ISchedule_Serializable
	{
		/// <summary>
		/// インスタンスを作ったか
		/// </summary>
		private bool _created;
		/// <summary>
		/// Set when the instance could not be added, or when the created instance is gone.
		/// </summary>
		private bool _completed;

		/// <summary>
		/// 開始日時
		/// </summary>
		public DateTime Begin { get; private set; }

		/// <summary>
		/// 長さ
		/// </summary>
		public TimeSpan Length { get; private set; }

		public OnesSchedule(DateTime begin, TimeSpan length)
			: this(begin, length, false)
		{
		}

		/// <param name="completed">実行済み(もうインスタンスを作らない)</param>
		public OnesSchedule(DateTime begin, TimeSpan length, bool completed)
		{
			// A zero length is allowed.
			if (length.Ticks < 0)
			{
				throw new ArgumentOutOfRangeException("length");
			}
			Begin = begin;
			Length = length;
			_completed = completed;
		}

		#region ISchedule メンバ

		public bool Completed
		{
			get { return _completed; }
		}

		/// <summary>
		/// 最初の呼び出しでインスタンスを作り(終わっていれば作らない)、それが無くなったら完了
		/// </summary>
		public void Update(RegisterSchedule reg)
		{
			if (reg == null)
			{
				throw new ArgumentNullException("reg");
			}
			// Completed instances are cleared first so that InstanceCount below counts only the
			// remaining ones.
			reg.ClearCompletedInstance();
			if (_completed)
			{
				return;
			}
			if (!_created)
			{
				_created = true;
				// An instance with the same start time was restored from the saved instances, so a
				// second one is not added.
				foreach (ScheduleInstance ins in reg.InstanceList)
				{
					if (ins.ScheduleTime == Begin)
					{
						// 保存されていたインスタンス
						return;
					}
				}
				// A null result means the instance was refused, so the schedule completes at once.
				if (reg.AddNewInstance(reg.Name ?? "", Begin, Length) == null)
				{
					_completed = true;
				}
				return;
			}
			// The first call only creates the instance. Later calls mark the schedule complete
			// once no instance remains.
			if (reg.InstanceCount == 0)
			{
				_completed = true;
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
			// This returns the GUID of WeeklySchedulePlugin, so that plugin rebuilds this schedule
			// from the text.
			get { return typeof(WeeklySchedulePlugin).GUID; }
		}

		/// <summary>
		/// WeeklySchedulePlugin.CreateScheduleが読むキー。"date"があると1回だけのスケジュール
		/// </summary>
		public string Serialize()
		{
			NameValueCollection pd = new NameValueCollection();
			// The "o" format round-trips the value, including its Kind.
			pd.Add("date", Begin.ToString("o", CultureInfo.InvariantCulture));
			pd.Add("length", Length.ToString());
			if (_completed)
			{
				pd.Add("completed", true.ToString());
			}
			return PluginSetting.ParamToParamText("ScheduleSetting", pd);
		}

		public bool IsSaveInstance
		{
			get { return true; }
		}

		#endregion
	}
}
