/*
 * Fetches one day's iCalendar listing for a station ID by HTTP and turns each event that starts
 * within that day into a RadioProgram. A multiline regex splits each line into property name, one
 * optional parameter and value. A switch on the property name then works in text order. VTIMEZONE
 * offsets are collected into a dictionary first, so event start and end times with a TZID
 * parameter can be shifted to local time. EditRadioStation lets the user change the station ID
 * through NikkanSportsDialog. Download and parse failures come back as RadioProgramGeterException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// 日刊スポーツ局の番組情報を取得するサービス
	/// </summary>
	public class NikkanSportsProgramGeter : BaseRadioProgramGeter
	{
		/// <summary>
		/// 指定日の番組情報を返します
		/// </summary>
		/// <param name="arg">局情報</param>
		/// <param name="date">日付。時分秒は無視されます。</param>
		/// <returns></returns>
		public override RadioProgram[] GetPrograms(string arg, DateTime date)
		{
			// Passes through to GetNikkanSportsPrograms and returns its programs as a new array.
			List<RadioProgram> list = new List<RadioProgram>();
			list.AddRange(GetNikkanSportsPrograms(arg, date));
			return list.ToArray();
		}

		/// <summary>
		/// Returns the dialog's ID only when it closes with OK. Any other result returns arg
		/// unchanged, so cancelling keeps the current setting.
		/// </summary>
		public override string EditRadioStation(IWin32Window dialogOwner, string arg)
		{
			using ( NikkanSportsDialog dialog = new NikkanSportsDialog() )
			{
				dialog.SelectID = arg;
				if ( DialogResult.OK == dialog.ShowDialog(dialogOwner) )
				{
					return dialog.SelectID;
				}
				else
				{
					return arg;
				}
			}
		}



		/// <summary>
		/// Group 1 is the property name up to the first ';' or ':'. Groups 2 and 3 are an optional
		/// single NAME=VALUE parameter ended by ':'. Group 4 is the value, which ends at the first
		/// whitespace other than a full-width space. For "DTSTART;TZID=A:v" the groups are
		/// "DTSTART", "TZID", "A" and "v".
		/// </summary>
		static Regex _nikkanRegex = new Regex(@"(^[^\;\:]+)[\;\:](?:([^=\s]+)=([^\:\s]+):)?([\S　]+)", RegexOptions.Multiline | RegexOptions.Compiled);


		/// <summary>
		/// 日刊スポーツ局の番組情報トをサーバから取り寄せて番組情報リストを返します
		/// </summary>
		/// <param name="id">局ID</param>
		/// <param name="date">日付。時間は無視されます。</param>
		/// <returns>局の番組リスト</returns>
		private RadioProgram[] GetNikkanSportsPrograms(string id, DateTime date)
		{
			// Thrown before the try, so it reaches the caller unwrapped.
			if ( string.IsNullOrEmpty(id) )
				throw new RadioProgramGeterException("日刊スポーツ局情報についての設定が未設定です。");

			try
			{
				using ( WebClient client = new WebClient() )
				{
					// Requests hours 0 to 24 of the given date for this station, in the ical
					// template, encoded as UTF-8.
					string goalURL = "http://tv.nikkansports.com/tv.php?" + "mode=04" + "&site=007" + "&pageCharSet=UTF8" + "&template=ical" + "&shour=0" + "&lhour=24" + "&station=" + id +
					"&sdate=" + date.ToString("yyyyMMdd");

					using ( Stream stream = client.OpenRead(goalURL) )
					{
						using ( StreamReader reader = new StreamReader(stream, Encoding.UTF8) )
						{


							List<RadioProgram> programs = new List<RadioProgram>();

							RadioProgram cach = null;
							//TZIDからTimeSpanので、TZOffsetToを入れるハッシュ
							Dictionary<string, TimeSpan> timeZoneDifferense = new Dictionary<string, TimeSpan>();

							// Holds the most recent TZID property value, so the following
							// TZOFFSETTO is filed under that name. It is cleared after use, so an
							// offset with no preceding TZID is ignored.
							string lastTimeZone = null;

							foreach ( Match match in _nikkanRegex.Matches(reader.ReadToEnd()) )
							{
								switch ( match.Groups[1].Value )
								{
									case "TZID":
										{
											lastTimeZone = match.Groups[4].Value;
										}
										break;
									case "TZOFFSETTO":
										{
											if ( string.IsNullOrEmpty(lastTimeZone) )
												break;

											// The offset is read as a signed HHmm integer. "+0900"
											// becomes 900, which gives 9 hours. "-0530" becomes
											// -530, which gives -5 hours and -30 minutes.
											int minitus = int.Parse(match.Groups[4].Value);
											try
											{
												timeZoneDifferense[lastTimeZone] = new TimeSpan(minitus / 100, minitus % 100, 0);
											}
											catch ( Exception err )
											{
												throw new RadioProgramGeterException(err);
											}
											lastTimeZone = null;
										}
										break;
									case "BEGIN":
										switch ( match.Groups[4].ToString() )
										{
											// A new program is created only when none is pending.
											// An event that was not kept is never cleared, so its
											// object is reused, and the next event's fields
											// overwrite it. Expiry follows the same rule as the
											// other getters: tomorrow's midnight for today or
											// later, one month after a past date.
											case "VEVENT":
												if ( cach == null )
												{
													cach = new RadioProgram();
													cach.ExpirationDate = ( date.Date >= DateTime.Now.Date ) ?
														DateTime.Now.Date.AddDays(1).Date :
														date.Date.AddMonths(1);
												}
												break;
										}
										break;
									case "END":
										switch ( match.Groups[4].ToString() )
										{
											case "VEVENT":
												// Keeps only events whose start falls in the
												// half-open range from the date's midnight to the
												// next midnight.
												if ( cach != null && cach.Begin >= date.Date && cach.Begin < date.AddDays(1).Date )
												{
													programs.Add(cach);
													cach = null;
												}
												break;
										}
										break;
									case "SUMMARY":
										if ( cach != null )
										{
											cach.Title = match.Groups[4].Value;
										}
										break;
									case "DESCRIPTION":
										if ( cach != null )
										{
											// The event's DESCRIPTION value is stored as the
											// program URL.
											cach.URL = match.Groups[4].Value;
										}
										break;

									case "DTSTART":
										if ( cach != null )
										{
											string value = match.Groups[4].Value;
											DateTime result;

											// Tries the formats from most to least precise after
											// removing a trailing Z. For example, a value with
											// only hours and minutes after the T matches the
											// second format. A value matching none throws, and the
											// outer catch wraps it.
											if ( !DateTime.TryParseExact(value.TrimEnd('Z'), "yyyyMMddTHHmmss",
												null, System.Globalization.DateTimeStyles.None, out result) &&
												!DateTime.TryParseExact(value.TrimEnd('Z'), "yyyyMMddTHHmm",
												null, System.Globalization.DateTimeStyles.None, out result) &&
												!DateTime.TryParseExact(value.TrimEnd('Z'), "yyyyMMddTHH",
												null, System.Globalization.DateTimeStyles.None, out result) &&
												!DateTime.TryParseExact(value.TrimEnd('Z'), "yyyyMMdd",
												null, System.Globalization.DateTimeStyles.None, out result) )
											{
												throw new InvalidOperationException("日付文字列を解析できませんでした。");
											}

											//なんか"Z"がつく場合は無条件でUTC / 0
											if ( value.EndsWith("Z") )
											{
												// A trailing Z marks UTC. Adding the machine's
												// current UTC offset turns it into local time: 00:00
												// with a +9h offset becomes 09:00. The offset is
												// taken for now, not for the event's date.
												result = result + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
											}

											//属性が"TZID"だったら
											else if ( match.Groups[2].Value == "TZID" && timeZoneDifferense.ContainsKey(match.Groups[3].Value) )
											{
												TimeSpan span;

												try
												{
													span = timeZoneDifferense[match.Groups[3].Value]; //非TZ時間の場合はマイナス
												}
												catch ( Exception err )
												{
													throw new RadioProgramGeterException(err);
												}

												span = span - TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);

												result = result - span;
											}

											cach.Begin = result;
										}
										break;
									case "DTEND":
										if ( cach != null )
										{
											string value = match.Groups[4].Value;
											DateTime result;

											// Parsed and converted exactly as DTSTART above.
											if ( !DateTime.TryParseExact(value.TrimEnd('Z'), "yyyyMMddTHHmmss",
												null, System.Globalization.DateTimeStyles.None, out result) &&
												!DateTime.TryParseExact(value.TrimEnd('Z'), "yyyyMMddTHHmm",
												null, System.Globalization.DateTimeStyles.None, out result) &&
												!DateTime.TryParseExact(value.TrimEnd('Z'), "yyyyMMddTHH",
												null, System.Globalization.DateTimeStyles.None, out result) &&
												!DateTime.TryParseExact(value.TrimEnd('Z'), "yyyyMMdd",
												null, System.Globalization.DateTimeStyles.None, out result) )
											{
												throw new InvalidOperationException("日付文字列を解析できませんでした。");
											}



											if ( value.EndsWith("Z") )
											{
												result = result + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
											}
											else if ( match.Groups[2].Value == "TZID" && timeZoneDifferense.ContainsKey(match.Groups[3].Value) )
											{
												TimeSpan span;

												try
												{
													span = timeZoneDifferense[match.Groups[3].Value]; //非TZ時間の場合はマイナス
												}
												catch ( Exception err )
												{
													throw new RadioProgramGeterException(err);
												}

												span = span - TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);

												result = result - span;
											}



											cach.End = result;
										}
										break;
								}
							}


							// Programs are returned in the order their events appear in the feed.
							return programs.ToArray();
						}
					}
				}
			}
			catch ( WebException err )
			{
				throw new RadioProgramGeterException(err);
			}
			catch ( Exception err )
			{
				// Every failure is wrapped, including the RadioProgramGeterException and
				// InvalidOperationException thrown above.
				throw new RadioProgramGeterException(err);
			}
		}






	}
}
