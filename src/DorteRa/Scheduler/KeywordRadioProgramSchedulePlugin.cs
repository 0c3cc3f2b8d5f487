/*
 * Plugin that edits and builds keyword schedules. Its settings live in the base Param collection.
 * The modal dialog and the embedded property page both prefill from a schedule parsed out of Param
 * and write the same keys back. CreateSchedule parses those keys with defaults, validates them and
 * constructs a KeywordRadioProgramSchedule over Geter. Both UIs take a snapshot of Station as
 * their target choices when they are created.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DorteRa.Core.Radio;

namespace DorteRa.Scheduler
{
	[Guid("D1BBA4F5-34D9-410e-922A-F9166273FA1A")]
	public class KeywordRadioProgramSchedulePlugin : BaseSchedulePlugin, IRadioSchedulePlugin
	{
		public override string Name
		{
			get { return "キーワード予約"; }
		}

		public override string Description
		{
			get { return "キーワード検索の結果からの自動予約をサポートします。"; }
		}

		#region ISchedulePlugin メンバ

		public override Guid Guid
		{
			get { return GetType().GUID; }
		}

		public override DialogResult ShowEditParamDialog(IWin32Window parent)
		{
			KeywordRadioProgramScheduleDialog d = new KeywordRadioProgramScheduleDialog(_targetList.ToArray());
			try
			{
				// If Param cannot yet form a valid schedule, the ScheduleException is swallowed
				// and the dialog opens with its own defaults.
				KeywordRadioProgramSchedule p = (KeywordRadioProgramSchedule)CreateSchedule(Param);
				d.Keyword = p.Keyword;
				d.Target = p.GeterParam;
				d.UseTarget = p.UseTarget;
				d.SearchTarget = p.SearchTarget;
				d.Week = p.Week;
				d.Begin = p.Begin;
				d.Length = p.Span;
			}
			catch (ScheduleException) { }
			if (d.ShowDialog(parent) == DialogResult.OK)
			{
				// Param is rebuilt only on OK, with empty targets dropped; Cancel leaves it
				// untouched.
				Param.Clear();
				Param.Add("keyword", d.Keyword);
				foreach (string target in d.Target)
				{
					if (!String.IsNullOrEmpty(target))
					{
						Param.Add("target", target);
					}
				}
				Param.Add("usetarget", d.UseTarget.ToString());
				Param.Add("searchtarget", d.SearchTarget.ToString());
				Param.Add("week", d.Week.ToString());
				Param.Add("begin", d.Begin.ToString());
				Param.Add("span", d.Length.ToString());

				return DialogResult.OK;
			}
			return DialogResult.Cancel;
		}

		public override Form CreatePropertyPage(Control parent)
		{
			KeywordRadioProgramSchedulePropertyPage dialog = new KeywordRadioProgramSchedulePropertyPage(_targetList.ToArray());
			try
			{
				KeywordRadioProgramSchedule p = (KeywordRadioProgramSchedule)CreateSchedule(Param);
				dialog.Keyword = p.Keyword;
				dialog.Target = p.GeterParam;
				dialog.UseTarget = p.UseTarget;
				dialog.SearchTarget = p.SearchTarget;
				dialog.Week = p.Week;
				dialog.Begin = p.Begin;
				dialog.Length = p.Span;
			}
			catch (ScheduleException) { }

			// The page rewrites Param each time it raises Save, using the same keys as the dialog.
			dialog.Save += new EventHandler(delegate(object sender, EventArgs e)
			{
				Param.Clear();
				Param.Add("keyword", dialog.Keyword);
				foreach (string target in dialog.Target)
				{
					if (!String.IsNullOrEmpty(target))
					{
						Param.Add("target", target);
					}
				}
				Param.Add("usetarget", dialog.UseTarget.ToString());
				Param.Add("searchtarget", dialog.SearchTarget.ToString());
				Param.Add("week", dialog.Week.ToString());
				Param.Add("begin", dialog.Begin.ToString());
				Param.Add("span", dialog.Length.ToString());
			});

			// A Form must stop being top-level before it can be placed inside another control as
			// its child.
			dialog.TopLevel = false;
			dialog.Parent = parent;
			dialog.Show();
			return dialog;
		}

		public override ISchedule_Serializable CreateSchedule(NameValueCollection param)
		{
			if (Geter == null)
			{
				throw new ScheduleException("Geterが設定されていません。");
			}
			string keyword = null;
			List<string> target = new List<string>();
			// Defaults are a full search, all seven days, a start of 00:00, a span of 23:59:59
			// (the whole day under the less-than-one-day limit) and target use on.
			SearchTarget searchTarget = SearchTarget.Full;
			DayOfWeekFlag week = DayOfWeekFlag.Sunday | DayOfWeekFlag.Monday | DayOfWeekFlag.Tuesday
				| DayOfWeekFlag.Wednesday | DayOfWeekFlag.Thursday | DayOfWeekFlag.Friday | DayOfWeekFlag.Saturday;
			TimeSpan begin = new TimeSpan(0, 0, 0);
			TimeSpan span = new TimeSpan(23, 59, 59);
			bool use = true;

			if (param.Get("keyword") != null)
			{
				keyword = param["keyword"];
			}
			if (param.Get("target") != null)
			{
				foreach (string t in param.GetValues("target"))
				{
					if (!String.IsNullOrEmpty(t))
					{
						target.Add(t);
					}
				}
			}
			if (param.Get("searchtarget") != null)
			{
				try
				{
					searchTarget = (SearchTarget)Enum.Parse(typeof(SearchTarget), param["searchtarget"]);
				}
				catch { }
			}
			if (param.Get("usetarget") != null)
			{
				// If parsing fails, TryParse sets use to false rather than leaving the default of
				// true.
				bool.TryParse(param["usetarget"], out use);
			}
			if (param.Get("week") != null)
			{
				try
				{
					week = (DayOfWeekFlag)Enum.Parse(typeof(DayOfWeekFlag), param["week"]);
				}
				catch { }
			}
			if (param.Get("begin") != null)
			{
				// If parsing fails, TryParse leaves TimeSpan.Zero rather than the default; for
				// span below, that means a zero-length window.
				TimeSpan.TryParse(param["begin"], out begin);
			}
			if (param.Get("span") != null)
			{
				TimeSpan.TryParse(param["span"], out span);
			}

			// With target use off, the targets are discarded and the schedule searches under a
			// single empty key; with it on, at least one target is required.
			if (!use)
			{
				target.Clear();
			}
			else if (target.Count == 0)
			{
				throw new ScheduleException("ターゲットが設定されていません。");
			}

			if (String.IsNullOrEmpty(keyword))
			{
				throw new ScheduleException("キーワードが設定されていません。");
			}
			if (searchTarget == SearchTarget.None)
			{
				throw new ScheduleException("SearchTargetの値が不正です。");
			}
			if (week == DayOfWeekFlag.None)
			{
				throw new ScheduleException("曜日指定の値が不正です。");
			}
			// These are the same bounds the schedule constructor checks, tested here so a failure
			// surfaces as ScheduleException.
			if (begin.TotalMilliseconds < 0 || begin.TotalDays >= 1)
			{
				throw new ScheduleException("開始時間の値が不正です。");
			}
			if (span.TotalMilliseconds < 0 || span.TotalDays >= 1)
			{
				throw new ScheduleException("時間範囲の値が不正です。");
			}
			return new KeywordRadioProgramSchedule(keyword, use, searchTarget, Geter, target.ToArray(), week, begin, span);
		}

		#endregion

		private List<string> _targetList = new List<string>();
		public string[] Station
		{
			get
			{
				return _targetList.ToArray();
			}
			set
			{
				_targetList.Clear();
				if (value != null)
				{
					_targetList.AddRange(value);
				}
			}
		}

		public IRadioProgramGeterCashable Geter { get; set; }
	}
}
