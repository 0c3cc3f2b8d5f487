using System;
using System.ComponentModel;

namespace DorteRa.Scheduler
{
	public delegate void SchedulerEventHandler(object sender, SchedulerEventArgs e);

	/// <summary>
	/// Scheduler.Scheduleイベントの引数。Cancelをtrueにすると、インスタンスは
	/// NextStateへ進まず、次の周期でもう一度同じイベントが発生する。
	/// </summary>
	public class SchedulerEventArgs : CancelEventArgs
	{
		public RegisterSchedule RegisterSchedule { get; private set; }
		public ScheduleInstance Instance { get; private set; }
		public ScheduleState NextState { get; private set; }

		public SchedulerEventArgs(RegisterSchedule registerSchedule, ScheduleInstance instance, ScheduleState nextState)
		{
			if (registerSchedule == null) throw new ArgumentNullException("registerSchedule");
			if (instance == null) throw new ArgumentNullException("instance");
			RegisterSchedule = registerSchedule;
			Instance = instance;
			NextState = nextState;
		}
	}
}
