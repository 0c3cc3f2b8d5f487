using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorteRa.Scheduler;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// The Scheduler running instances of schedules made through their plug-in, as RadikaApp's
	/// saved schedules are (RadikaScheduleSetting.Create).
	/// </summary>
	public class SchedulerTests
	{
		class Event
		{
			public ScheduleState Next;
			public DateTime At;
			public ScheduleInstance Instance;
		}

		/// <summary>
		/// Registers the schedule through its plug-in and the serialized text, enables the
		/// scheduler and collects its events until the instance has completed (its state is set
		/// after the Completed event returns).
		/// </summary>
		static List<Event> Run(Scheduler scheduler, ISchedule_Serializable schedule, Func<SchedulerEventArgs, bool> cancel = null)
		{
			ISchedulePlugin plugin = scheduler.Plugins.Get(schedule);
			Assert.NotNull(plugin);
			plugin.ParamText = schedule.Serialize();
			var reg = new RegisterSchedule(scheduler, plugin.CreateSchedule(), 0, null) { Name = "test" };
			Assert.IsType(schedule.GetType(), reg.Schedule);

			var events = new List<Event>();
			var done = new ManualResetEvent(false);
			ScheduleInstance completed = null;
			scheduler.Schedule += (s, e) =>
			{
				lock (events) events.Add(new Event { Next = e.NextState, At = DateTime.Now, Instance = e.Instance });
				e.Cancel = cancel != null && cancel(e);
				if (e.NextState == ScheduleState.Completed && !e.Cancel)
				{
					completed = e.Instance;
					done.Set();
				}
			};
			lock (scheduler.SyncRoot) scheduler.Items.Add(reg);
			scheduler.Enabled = true;
			Assert.True(done.WaitOne(20000), "no Completed event");
			Assert.True(SpinWait.SpinUntil(() => completed.State == ScheduleState.Completed, 5000));
			lock (events) return events.ToList();
		}

		[Fact]
		public void WeeklySchedule_RunsTodaysInstanceAtItsTime()
		{
			DateTime begin = DateTime.Now.AddSeconds(2);
			DayOfWeekFlag day = (DayOfWeekFlag)(1 << (int)begin.DayOfWeek);
			using (var scheduler = new Scheduler())
			{
				var events = Run(scheduler, new WeeklySchedule(day, begin.TimeOfDay, TimeSpan.Zero));

				Assert.Equal(begin, events[0].Instance.ScheduleTime);
				var running = Assert.Single(events, x => x.Next == ScheduleState.Running);
				Assert.True(running.At >= begin);
				Assert.Equal(ScheduleState.Completed, events.Last().Next);
			}
		}

		/// <summary>
		/// MarginSecond starts (Reserve) the instance ahead of its time, CompleteMarginSecond
		/// keeps it running after its end.
		/// </summary>
		[Fact]
		public void Margins_ReserveEarlyAndCompleteLate()
		{
			DateTime begin = DateTime.Now.AddSeconds(3);
			using (var scheduler = new Scheduler { MarginSecond = 2, CompleteMarginSecond = 1 })
			{
				var events = Run(scheduler, new OnesSchedule(begin, TimeSpan.Zero));

				Assert.True(events.Single(x => x.Next == ScheduleState.Reserve).At < begin);
				Assert.True(events.Single(x => x.Next == ScheduleState.Running).At >= begin);
				Assert.True(events.Single(x => x.Next == ScheduleState.Completed).At >= begin.AddSeconds(1));
			}
		}

		/// <summary>
		/// Cancelling the Completed event keeps the instance active and raises it again, as
		/// RadikaApp does while program data is still updating.
		/// </summary>
		[Fact]
		public void CancelledCompleted_KeepsInstanceActiveAndIsRaisedAgain()
		{
			int cancelled = 0;
			bool activeWhileCancelled = false;
			using (var scheduler = new Scheduler())
			{
				var events = Run(scheduler, new OnesSchedule(DateTime.Now.AddSeconds(1), TimeSpan.Zero), e =>
				{
					if (e.NextState != ScheduleState.Completed || cancelled == 2) return false;
					cancelled++;
					activeWhileCancelled = e.Instance.IsActive && scheduler.ActiveInstanceCount == 1;
					return true;
				});

				Assert.Equal(3, events.Count(x => x.Next == ScheduleState.Completed));
				Assert.True(activeWhileCancelled);
			}
		}
	}
}
