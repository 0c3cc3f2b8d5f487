/*
 * Extension methods that turn days of the week into one-character Japanese labels and map
 * System.DayOfWeek onto the DayOfWeekFlag bit set used as a schedule's day filter. For a flag
 * value, each day that is set adds its character, in Sunday-to-Saturday order, so a combination
 * becomes a short string; for a single DayOfWeek, ToDayOfWeekFlag returns the matching bit.
 */
using System;
using System.Text;

namespace DorteRa.Scheduler
{
	public static class DayOfWeekFlagEx
	{
		/// <summary>
		/// DayOfWeekFlagのStringExtensions.
		/// 列挙値の名称ではなく、ユーザーが見やすいように日本語の文字列に変換されます。
		/// </summary>
		/// <param name="week"></param>
		/// <returns></returns>
		public static string ToStringEx(this DayOfWeekFlag week)
		{
			// None gives an empty string, and so does a value whose set bits match none of the
			// seven days, because nothing is appended.
			if (week == DayOfWeekFlag.None) return String.Empty;
			StringBuilder sb = new StringBuilder();
			// Example: Monday | Wednesday | Friday appends 月, then 水, then 金, giving "月水金"; the
			// output order follows these checks, not the order the caller combined the flags in.
			if ((week & DayOfWeekFlag.Sunday) == DayOfWeekFlag.Sunday) sb.Append("日");
			if ((week & DayOfWeekFlag.Monday) == DayOfWeekFlag.Monday) sb.Append("月");
			if ((week & DayOfWeekFlag.Tuesday) == DayOfWeekFlag.Tuesday) sb.Append("火");
			if ((week & DayOfWeekFlag.Wednesday) == DayOfWeekFlag.Wednesday) sb.Append("水");
			if ((week & DayOfWeekFlag.Thursday) == DayOfWeekFlag.Thursday) sb.Append("木");
			if ((week & DayOfWeekFlag.Friday) == DayOfWeekFlag.Friday) sb.Append("金");
			if ((week & DayOfWeekFlag.Saturday) == DayOfWeekFlag.Saturday) sb.Append("土");
			return sb.ToString();
		}
	}

	public static class DayOfWeekEx
	{
		/// <summary>
		/// DayOfWeekのStringExtensions.
		/// 列挙値の名称ではなく、ユーザーが見やすいように日本語の文字列に変換されます。
		/// </summary>
		/// <param name="week"></param>
		/// <returns></returns>
		public static string ToStringEx(this DayOfWeek week)
		{
			switch (week)
			{
				case DayOfWeek.Sunday: return "日";
				case DayOfWeek.Monday: return "月";
				case DayOfWeek.Tuesday: return "火";
				case DayOfWeek.Wednesday: return "水";
				case DayOfWeek.Thursday: return "木";
				case DayOfWeek.Friday: return "金";
				case DayOfWeek.Saturday: return "土";
				// A value outside Sunday to Saturday yields an empty string instead of throwing,
				// unlike ToDayOfWeekFlag below.
				default: return "";
			}
		}

		/// <summary>
		/// DayOfWeekのDayOfWeekFlagExtensions.
		/// </summary>
		/// <param name="week"></param>
		/// <returns></returns>
		public static DayOfWeekFlag ToDayOfWeekFlag(this DayOfWeek week)
		{
			switch (week)
			{
				case DayOfWeek.Sunday:		return DayOfWeekFlag.Sunday;
				case DayOfWeek.Monday:		return DayOfWeekFlag.Monday;
				case DayOfWeek.Tuesday:		return DayOfWeekFlag.Tuesday;
				case DayOfWeek.Wednesday:	return DayOfWeekFlag.Wednesday;
				case DayOfWeek.Thursday:	return DayOfWeekFlag.Thursday;
				case DayOfWeek.Friday:		return DayOfWeekFlag.Friday;
				case DayOfWeek.Saturday:	return DayOfWeekFlag.Saturday;
				// An undefined DayOfWeek value throws rather than mapping to None, so a caller
				// testing a day mask never receives a silent zero.
				default: throw new ArgumentOutOfRangeException("week");
			}
		}
	}
}
