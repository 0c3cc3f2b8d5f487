using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DorteRa.Core.Radio;
using DorteRa.Scheduler;
using DorteRa.Sound;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// Schedules as RadikaApp runs them: its scheduler, Scheduler_Schedule, its tuners and the
	/// keyword plug-in over a station's program cache.
	/// </summary>
	[Collection("MainWindowJobs")]
	public class ScheduleTests
	{
		/// <summary>A tuner that hands out one packet every 100 ms until its reader is disposed.</summary>
		class FakeTuner : ITunerDevicePlugin, ITunerDevice, IAMFWriterPlugin
		{
			public readonly List<string> Files = new List<string>();
			public readonly List<AudioTag> Tags = new List<AudioTag>();
			public int Readers, OpenReaders;
			public Guid Guid { get { return new Guid("0B8E34E1-6B2E-4C25-A0D4-1D6A3E4A9B10"); } }
			public string Setting { get; set; }
			public string Title { get { return "fake"; } }
			public string Description { get { return "fake"; } }
			public bool IsDuplicatable { get { return true; } }
			public PriorityMode PriorityMode { get; set; }
			public ITunerDevice CreateTunerDevice(string stationName) { return this; }
			public DialogResult ShowDialog(IWin32Window window, string[] stationNames) { return DialogResult.Cancel; }
			public TunerState State { get { return TunerState.Active; } }
			public int ConnectingCount { get { return Readers; } }
			public void Create(int priority, BasePCMStream pcmStream, out IAMFReader reader, out IAMFWriterPlugin writer)
			{
				reader = CreateReader(priority);
				writer = this;
			}
			public IAMFReader CreateReader(int priority)
			{
				Interlocked.Increment(ref Readers);
				Interlocked.Increment(ref OpenReaders);
				return new Reader(this);
			}
			public void Dispose() { }
			public string Extension { get { return ".fake"; } }
			public DialogResult ShowDialog(IWin32Window window) { return DialogResult.Cancel; }
			public IAMFWriter Create(ref string outputFileName, int numberDigits, AudioTag idTag)
			{
				lock (Files) { Files.Add(outputFileName); Tags.Add(idTag); }
				return new Writer();
			}
			public bool ReCreate(ref IAMFWriter writer, ref string outputFileName, int numberDigits, AudioTag idTag) { return false; }

			class Reader : IAMFReader
			{
				readonly FakeTuner _tuner;
				readonly ManualResetEvent _disposed = new ManualResetEvent(false);
				public Reader(FakeTuner tuner) { _tuner = tuner; }
				public AMFPacket ReadPacket()
				{
					if (_disposed.WaitOne(100)) throw new ObjectDisposedException("reader");
					return new AMFPacket(new AMFHeader(), new byte[] { 0xAF, 1, 0 });
				}
				public int ByteSpeed { get { return 0; } }
				public bool Disposed { get { return _disposed.WaitOne(0); } }
				public void Dispose()
				{
					if (!_disposed.WaitOne(0)) Interlocked.Decrement(ref _tuner.OpenReaders);
					_disposed.Set();
				}
			}

			class Writer : IAMFWriter
			{
				public bool Initialized { get { return true; } }
				public void Write(AMFPacket packet) { }
				public void Dispose() { }
			}
		}

		/// <summary>Programs of one day, made anew on each fetch as a guide's source does, cached by DBRadioProgramGeter in a file.</summary>
		class Cache : DBRadioProgramGeter
		{
			class Source : BaseRadioProgramGeter
			{
				public RadioProgram[] Programs;
				public override RadioProgram[] GetPrograms(string arg, DateTime date)
				{
					return Programs.Where(x => x.Begin.Date == date.Date)
						.Select(x => new RadioProgram(x.ProgramID, x.Title, null, x.Personality, x.Comment, null, x.Begin, x.End - x.Begin) { ExpirationDate = DateTime.Now.AddHours(1) })
						.ToArray();
				}
				public override string EditRadioStation(IWin32Window dialogOwner, string arg) { return arg; }
			}

			public Cache(string file, params RadioProgram[] programs) : base(new Source { Programs = programs })
			{
				typeof(DBRadioProgramGeter).GetProperty("CashFileName").SetValue(this, file);
			}
		}

		static readonly string Dir = Path.Combine(Path.GetTempPath(), "radika-schedule-" + Guid.NewGuid().ToString("N"));

		static RadikaApp CreateApp(FakeTuner tuner, params RadioProgram[] programs)
		{
			Directory.CreateDirectory(Dir);
			var app = new RadikaApp { SaveDirectory = Dir, ScheduleFileNameMacro = "@STA", GetProgramWaitTime = 0 };
			var station = new RadikaStation("テスト局", "TEST");
			station.Station.Geter = new Cache(Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".db"), programs);
			station.Station.Option = "st";
			lock (app.Stations) app.Stations.Add(station);
			if (tuner != null) lock (app.TunerDevices) app.TunerDevices.Add(tuner);
			return app;
		}

		static RegisterSchedule Add(RadikaApp app, ISchedule schedule, int priority, RadikaScheduleOption option, string name)
		{
			var reg = new RegisterSchedule(app.Scheduler, schedule, priority, option) { Name = name };
			lock (app.Scheduler.SyncRoot) app.Scheduler.Items.Add(reg);
			return reg;
		}

		/// <summary>
		/// A keyword schedule made as ShowPluginScheduleEditDialog makes it: the plug-in's page in
		/// SchedulePluginDialog writes the typed values into the plug-in's Param.
		/// </summary>
		static ISchedule_Serializable Keyword(RadikaApp app, string keyword)
		{
			var plugin = app.Scheduler.Plugins.OfType<KeywordRadioProgramSchedulePlugin>().Single();
			plugin.Param.Clear();
			using (var dialog = new SchedulePluginDialog(app))
			{
				var page = (KeywordRadioProgramSchedulePropertyPage)plugin.CreatePropertyPage(dialog.PluginEditArea);
				dialog.Show();
				page.Keyword = keyword;
				page.Target = new[] { "テスト局" };
				Application.DoEvents();
				dialog.Close();
			}
			return plugin.CreateSchedule();
		}

		/// <summary>
		/// A one-off schedule records at its time on the station's tuner, into its save folder with
		/// its tag macros, and the task stops at the instance's end.
		/// </summary>
		[Fact]
		public void OnesSchedule_StartsItsRecordingTaskAtItsTimeAndStopsItAtItsEnd()
		{
			var tuner = new FakeTuner();
			var app = CreateApp(tuner);
			try
			{
				DateTime begin = DateTime.Now.AddSeconds(2);
				var option = new RadikaScheduleOption { Station = "テスト局", IsRecording = true, SaveDirectory = "@STI", EnableArtist = true, Artist = "@STA" };
				var reg = Add(app, new OnesSchedule(begin, TimeSpan.FromSeconds(2)), 0, option, "予約1");
				app.Scheduler.Enabled = true;

				Assert.True(SpinWait.SpinUntil(() => { lock (tuner.Files) return tuner.Files.Count > 0; }, 10000));
				RadikaRecordingTask task;
				lock (app.Tasks) task = app.Tasks.Single();
				Assert.Equal("テスト局", task.Station.Name);
				Assert.True(task.BeginTime >= begin.AddSeconds(-1));
				Assert.Equal(Path.Combine(Dir, "予約1", "テスト局"), tuner.Files[0]);
				Assert.Equal("テスト局", tuner.Tags[0].Artist);
				ScheduleInstance instance = task.ScheduleInstance;
				Assert.Same(reg, app.Scheduler.Items.Single());

				Assert.True(SpinWait.SpinUntil(() => instance.State == ScheduleState.Completed && !task.IsActive, 10000));
				Assert.True(DateTime.Now >= begin.AddSeconds(2));
				Assert.Equal(0, tuner.OpenReaders);
			}
			finally
			{
				app.Dispose();
			}
		}

		/// <summary>
		/// A keyword schedule finds the matching program in the station's cache and makes its
		/// instance, named and timed as the program and bound to it by station and ID.
		/// </summary>
		[Fact]
		public void KeywordSchedule_MakesAnInstanceForTheMatchingProgram()
		{
			DateTime begin = DateTime.Now.AddHours(1);
			var app = CreateApp(null,
				new RadioProgram("p1", "朝のニュース", null, "山田", "", null, begin, TimeSpan.FromMinutes(30)),
				new RadioProgram("p2", "Night Jazz", null, "佐藤", "", null, begin.AddMinutes(30), TimeSpan.FromMinutes(30)));
			try
			{
				var reg = Add(app, Keyword(app, "ニュース"), 0, null, "kw");
				app.Scheduler.Enabled = true;

				Assert.True(SpinWait.SpinUntil(() => reg.InstanceCount > 0, 10000));
				Thread.Sleep(1500);
				ScheduleInstance instance = reg.InstanceList.Single();
				Assert.Equal("朝のニュース", instance.Name);
				Assert.Equal(begin, instance.ScheduleTime);
				Assert.Equal(TimeSpan.FromMinutes(30), instance.Length);
				Assert.Equal("テスト局,p1", instance.ParamText);
			}
			finally
			{
				app.Dispose();
			}
		}

		/// <summary>
		/// A plug-in's property page stays usable in the schedule dialog while the dialog is modal (Mono's
		/// ShowDialog disables every other open form, the embedded page too).
		/// </summary>
		[Fact]
		public void PropertyPage_StaysEnabledInTheModalScheduleDialog()
		{
			using (var dialog = new SchedulePluginDialog(new RadikaApp()))
			{
				Form page = new WeeklySchedulePlugin().CreatePropertyPage(dialog.PluginEditArea);
				bool enabled = false;
				dialog.Shown += (s, e) => dialog.BeginInvoke(new MethodInvoker(() => { enabled = page.Enabled; dialog.DialogResult = DialogResult.Cancel; }));
				dialog.ShowDialog();
				Assert.True(enabled);
			}
		}

		/// <summary>
		/// Two keyword schedules find one program. The lower one starts first; when the higher one
		/// comes, NoCancel keeps the started one and drops the newcomer, ActiveCancel stops the
		/// started lower one for the higher one.
		/// </summary>
		[Theory]
		[InlineData(OverlapScheduleCancelMode.NoCancel)]
		[InlineData(OverlapScheduleCancelMode.ActiveCancel)]
		public void OverlappingSchedules_FollowTheCancelModeAndPriority(OverlapScheduleCancelMode mode)
		{
			DateTime begin = DateTime.Now.AddSeconds(2);
			var app = CreateApp(null, new RadioProgram("p1", "ニュース", null, "", "", null, begin, TimeSpan.FromSeconds(30)));
			var started = new List<string>();
			app.Scheduler.Schedule += (s, e) => { if (e.NextState == ScheduleState.Reserve) lock (started) started.Add(e.RegisterSchedule.Name); };
			app.Scheduler.OverlapScheduleCancel = true;
			app.Scheduler.OverlapScheduleCancelMode = mode;
			var none = new RadikaScheduleOption { IsRecording = false, IsPlaying = false };
			try
			{
				var low = Add(app, Keyword(app, "ニュース"), 0, none, "low");
				app.Scheduler.Enabled = true;
				Assert.True(SpinWait.SpinUntil(() => low.InstanceCount > 0 && low.InstanceList[0].IsStart, 10000));
				ScheduleInstance lowInstance = low.InstanceList[0];

				var high = Add(app, Keyword(app, "ニュース"), 5, none, "high");
				// The newcomer's search and start take a few of the scheduler's one-second rounds.
				Thread.Sleep(4000);

				if (mode == OverlapScheduleCancelMode.NoCancel)
				{
					Assert.Equal(new[] { "low" }, started);
					Assert.True(lowInstance.IsStart);
				}
				else
				{
					Assert.Equal(new[] { "low", "high" }, started);
					Assert.Equal(ScheduleState.Completed, lowInstance.State);
					Assert.True(high.InstanceList.Single().IsStart);
				}
			}
			finally
			{
				app.Dispose();
			}
		}

		/// <summary>
		/// SaveSchedule writes RadikaScheduleSetting.xml; a new app's Load brings back each
		/// schedule with its plug-in settings, priority, state, options and saved instances.
		/// </summary>
		[Fact]
		public void SavedSchedules_ComeBackAtTheNextStart()
		{
			string file = Path.Combine(Application.StartupPath, "RadikaScheduleSetting.xml");
			DateTime begin = DateTime.Today.AddDays(2).AddHours(21);
			var app = CreateApp(null);
			try
			{
				var ones = Add(app, new OnesSchedule(begin, TimeSpan.FromMinutes(30)), 3, new RadikaScheduleOption { Station = "テスト局", IsRecording = true, SaveDirectory = "@STI", Track = 4 }, "ones");
				var weekly = Add(app, new WeeklySchedule(DayOfWeekFlag.Monday | DayOfWeekFlag.Friday, new TimeSpan(6, 0, 0), TimeSpan.FromHours(2)), -2, null, "weekly");
				weekly.Enabled = false;
				Add(app, Keyword(app, "ニュース"), 0, null, "keyword");
				lock (app.Scheduler.SyncRoot)
				{
					ones.Update();
					ones.InstanceList.Single().Enabled = false;
				}
				app.SaveSchedule();
			}
			finally
			{
				app.Dispose();
			}

			var next = CreateApp(null);
			try
			{
				next.Load();
				RegisterSchedule[] regs = next.Scheduler.Items.ToArray();
				Assert.Equal(new[] { "ones", "weekly", "keyword" }, regs.Select(x => x.Name));
				Assert.Equal(new[] { 3, -2, 0 }, regs.Select(x => x.Priority));
				Assert.Equal(new[] { true, false, true }, regs.Select(x => x.Enabled));
				var o = (OnesSchedule)regs[0].Schedule;
				Assert.Equal(begin, o.Begin);
				var option = (RadikaScheduleOption)regs[0].Tag;
				Assert.Equal("テスト局/True/@STI/4", option.Station + "/" + option.IsRecording + "/" + option.SaveDirectory + "/" + option.Track);
				ScheduleInstance instance = regs[0].InstanceList.Single();
				Assert.Equal(begin, instance.ScheduleTime);
				Assert.False(instance.Enabled);
				var w = (WeeklySchedule)regs[1].Schedule;
				Assert.Equal(DayOfWeekFlag.Monday | DayOfWeekFlag.Friday, w.Week);
				Assert.Equal(new TimeSpan(6, 0, 0), w.Begin);
				Assert.Equal("ニュース", ((KeywordRadioProgramSchedule)regs[2].Schedule).Keyword);
				Assert.Equal(new[] { "テスト局" }, ((KeywordRadioProgramSchedule)regs[2].Schedule).GeterParam);
			}
			finally
			{
				next.Dispose();
				File.Delete(file);
			}
		}
	}
}
