using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// 曜日・時間(WeeklySchedule)と特定の日付・時間(OnesSchedule)のスケジュールのプラグイン。
	/// Paramに"date"があればOnesSchedule、無ければWeeklySchedule。
	/// </summary>
	[Guid("6A0F6C55-8C5B-4D4B-9D0B-3E6F0C2B7A11")]
	public class WeeklySchedulePlugin : BaseSchedulePlugin
	{
		public override string Name
		{
			get { return "通常予約"; }
		}

		public override string Description
		{
			get { return "曜日・時間、または特定の日付・時間で予約します。"; }
		}

		public override Guid Guid
		{
			get { return GetType().GUID; }
		}

		/// <summary>
		/// 現在のParamをページに表示する(不正なら既定値のまま)
		/// </summary>
		private WeeklySchedulePropertyPage CreatePage()
		{
			WeeklySchedulePropertyPage page = new WeeklySchedulePropertyPage();
			try
			{
				ISchedule_Serializable s = CreateSchedule(Param);
				WeeklySchedule w = s as WeeklySchedule;
				OnesSchedule o = s as OnesSchedule;
				if (w != null)
				{
					page.IsSetDate = false;
					page.Week = w.Week;
					page.Begin = w.Begin;
					page.Length = w.Length;
				}
				else if (o != null)
				{
					page.IsSetDate = true;
					page.Date = o.Begin.Date;
					page.Begin = o.Begin.TimeOfDay;
					page.Length = o.Length;
				}
			}
			catch (ScheduleException) { }
			return page;
		}

		/// <summary>
		/// ページの内容でParamを書き換える
		/// </summary>
		private void SaveParam(WeeklySchedulePropertyPage page)
		{
			Param.Clear();
			if (page.IsSetDate)
			{
				Param.Add("date", (page.Date.Date + page.Begin).ToString("o", CultureInfo.InvariantCulture));
			}
			else
			{
				Param.Add("week", page.Week.ToString());
				Param.Add("begin", page.Begin.ToString());
			}
			Param.Add("length", page.Length.ToString());
		}

		public override DialogResult ShowEditParamDialog(IWin32Window parent)
		{
			WeeklySchedulePropertyPage page = CreatePage();
			using (SchedulePropertyPageDialog d = new SchedulePropertyPageDialog(page, Name))
			{
				if (d.ShowDialog(parent) == DialogResult.OK)
				{
					SaveParam(page);
					return DialogResult.OK;
				}
			}
			return DialogResult.Cancel;
		}

		public override Form CreatePropertyPage(Control parent)
		{
			WeeklySchedulePropertyPage page = CreatePage();
			page.Save += new EventHandler(delegate(object sender, EventArgs e)
			{
				SaveParam(page);
			});
			page.TopLevel = false;
			page.Parent = parent;
			page.Show();
			return page;
		}

		public override ISchedule_Serializable CreateSchedule(NameValueCollection param)
		{
			if (param == null)
			{
				throw new ArgumentNullException("param");
			}
			TimeSpan length;
			if (param.Get("length") == null || !TimeSpan.TryParse(param["length"], out length) || length.Ticks < 0)
			{
				throw new ScheduleException("長さの値が不正です。");
			}

			if (param.Get("date") != null)
			{
				DateTime date;
				if (!DateTime.TryParse(param["date"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
				{
					throw new ScheduleException("日付の値が不正です。");
				}
				bool completed = false;
				if (param.Get("completed") != null)
				{
					bool.TryParse(param["completed"], out completed);
				}
				return new OnesSchedule(date, length, completed);
			}

			DayOfWeekFlag week = DayOfWeekFlag.None;
			if (param.Get("week") != null)
			{
				try
				{
					week = (DayOfWeekFlag)Enum.Parse(typeof(DayOfWeekFlag), param["week"]);
				}
				catch (ArgumentException) { }
			}
			if (week == DayOfWeekFlag.None)
			{
				throw new ScheduleException("曜日指定の値が不正です。");
			}
			TimeSpan begin;
			if (param.Get("begin") == null || !TimeSpan.TryParse(param["begin"], out begin) || begin.Ticks < 0 || begin.TotalDays >= 1)
			{
				throw new ScheduleException("開始時間の値が不正です。");
			}
			return new WeeklySchedule(week, begin, length);
		}
	}
}
