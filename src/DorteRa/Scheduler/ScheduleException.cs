using System;
using DorteRa.Core;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// スケジュールの設定が不正なときなどの例外
	/// </summary>
	public class ScheduleException : CheckedException
	{
		/// <summary>
		/// Thrown for invalid settings, such as a bad time or length in CreateScheduleInstance.
		/// </summary>
		public ScheduleException(string mess) : base(mess) { }

		public ScheduleException(Exception err) : base(err) { }

		public ScheduleException(string mess, Exception err) : base(mess, err) { }
	}
}
