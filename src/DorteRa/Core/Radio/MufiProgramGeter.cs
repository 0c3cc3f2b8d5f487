/*
 * Downloads a per-ID script file by HTTP and builds RadioProgram entries for one requested day. It
 * does not parse the JSON as a tree. A regex pulls every "key": value pair out of the text in
 * order, and a switch on the key fills a program under construction. "programId" starts a program,
 * "ymd" or "dow" set the day that later times are anchored to, and "isRecorded" keeps the program
 * if it begins on the requested date. A static semaphore limits concurrent downloads, and download
 * and parse failures come back as RadioProgramGeterException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace DorteRa.Core.Radio
{

	/// <summary>
	/// Mufi番組情報を取得するクラス
	/// </summary>
	public class MufiProgramGeter : BaseMufiGeter
	{
		/// <summary>
		/// Shared by every instance and thread. With an initial and maximum count of 2, a third
		/// concurrent caller blocks in WaitOne until one of the first two releases.
		/// </summary>
		static Semaphore semaphore = new Semaphore(2, 2);

		/// <summary>
		/// 指定された日付に該当する番組情報リストを返す。
		/// </summary>
		/// <param name="id">局情報。取得できるMufiIDであればなんでもよい</param>
		/// <param name="date">取得したい番組情報の日付。</param>
		/// <returns></returns>
		public override RadioProgram[] GetPrograms(string id, DateTime date)
		{
			// Acquired before the try, so the Release in finally runs only for a wait that
			// succeeded.
			semaphore.WaitOne();

			try
			{
				// Thrown outside the inner try, so it is not wrapped again, but the finally still
				// frees the semaphore slot.
				if (string.IsNullOrEmpty(id))
					throw new RadioProgramGeterException("Mufiについての設定が未設定です。");


				// The day that begin and end times are added to. It starts as today and is not
				// reset per program, so a program with no ymd or dow of its own reuses the
				// previous one's day.
				DateTime lastDate = DateTime.Now;

				try
				{
					using (System.Net.WebClient client = new System.Net.WebClient())
					{
						string goalURL = "http://music.e-onkyo.com/0001/PROGRAM_" + id + ".js";
						using (System.IO.Stream stream = client.OpenRead(goalURL))
						{
							using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, Encoding.UTF8))
							{


								List<RadioProgram> list = new List<RadioProgram>();

								RadioProgram cach = null;

								// Group 1 is the key. Group 2 is the value: null, true, false, a
								// number, or a double-quoted string that keeps its quotes until
								// Trim('"') below. Nesting is ignored, so keys from any depth are
								// seen flat, in text order.
								string jsonregex = @"""([^""]*)""\s*:\s*(null|(?:(?:""[^""\\]*\\)*""[^""]*"")|true|false|[+-]?[\d\.]+)";

								System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(jsonregex);

								foreach (System.Text.RegularExpressions.Match match in regex.Matches(reader.ReadToEnd()))
								{
									switch (match.Groups[1].Value)
									{
										case "programId":
											// A program still open here is dropped. For today or a
											// later date the entry expires at tomorrow's midnight;
											// for a past date it expires one month after that
											// date.
											cach = new RadioProgram();
											cach.ExpirationDate = (date.Date >= DateTime.Now.Date) ? DateTime.Now.Date.AddDays(1).Date : date.Date.AddMonths(1);
											break;
										// Acts as the end of a record. ProgramID is the date plus
										// the count of programs kept so far, so the third kept
										// program gets "yyyyMMdd2". A record whose begin time has
										// not arrived yet still has a default Begin and is not
										// kept.
										case "isRecorded":
											if (cach == null)
												break;
											if (cach.Begin.Date == date.Date)
											{
												cach.ProgramID = date.ToString("yyyyMMdd") + list.Count;
												list.Add(cach);
											}
											break;
										case "title":
											if (cach == null)
												break;

											cach.Title = match.Groups[2].Value.Trim('"');
											break;
										case "url":
											if (cach == null)
												break;

											cach.URL = match.Groups[2].Value.Trim('"');
											// JSON may write "/" as "\/", and this turns it back
											// into a plain slash.
											cach.URL = cach.URL.Replace(@"\/", "/");
											break;
										case "comment":
											if (cach == null)
												break;

											cach.Comment = match.Groups[2].Value.Trim('"');
											break;
										case "dow":
											{
												if (cach == null)
													break;

												int dayOfWeek;
												try
												{
													dayOfWeek = int.Parse(match.Groups[2].Value.Trim('"'));
												}
												catch (Exception err)
												{
													throw new RadioProgramGeterException(err);
												}

												// dow is an offset from the Sunday of the requested
												// date's week. For a Wednesday, DayOfWeek is 3, so
												// sunday is three days earlier, and dow 5 gives that
												// week's Friday.
												DateTime sunday = date.Date.AddDays(-(int)date.DayOfWeek);

												lastDate = sunday.AddDays(dayOfWeek);
											}
											break;
										case "beginHHMM":
											{
												if (cach == null)
													break;

												string timeValue = match.Groups[2].Value.Trim('"');

												try
												{
													// Expects at least four characters, HHmm. "0930"
													// gives 9:30 on lastDate. TimeSpan accepts hours
													// above 23, so "2530" gives 1:30 on the following
													// day. A shorter value throws and is wrapped.
													int hour = int.Parse(timeValue.Substring(0, 2));
													int minute = int.Parse(timeValue.Substring(2, 2));

													cach.Begin = lastDate.Date;
													cach.Begin += new TimeSpan(hour, minute, 0);
												}
												catch (Exception err)
												{
													throw new RadioProgramGeterException(err);
												}
											}
											break;
										case "endHHMM":
											{
												if (cach == null)
													break;

												string timeValue = match.Groups[2].Value.Trim('"');

												try
												{
													int hour = int.Parse(timeValue.Substring(0, 2));
													int minute = int.Parse(timeValue.Substring(2, 2));

													// Anchored to the same lastDate as the begin time,
													// so an end past midnight is written with hours of
													// 24 or more.
													cach.End = lastDate.Date;
													cach.End += new TimeSpan(hour, minute, 0);
												}
												catch (Exception err)
												{
													throw new RadioProgramGeterException(err);
												}
											}
											break;
										case "ymd":
											{
												if (cach == null)
													break;

												string ymdValue = match.Groups[2].Value.Trim('"');

												try
												{
													DateTime result;
													// A value that is not exactly yyyyMMdd is skipped,
													// and the previous lastDate stays in force.
													if (DateTime.TryParseExact(ymdValue, "yyyyMMdd",
																null, System.Globalization.DateTimeStyles.None, out result))
													{
														lastDate = result;
													}
												}
												catch (Exception err)
												{
													throw new RadioProgramGeterException(err);
												}
											}
											break;
									}






								}


								return list.ToArray();
							}
						}

					}
				}
				catch (System.Net.WebException err)
				{
					throw new RadioProgramGeterException(err);
				}
				catch (Exception err)
				{
					// Every failure is wrapped, including the RadioProgramGeterException thrown by
					// the field parsing above, which then becomes the inner exception.
					throw new RadioProgramGeterException(err);
				}
			}
			finally
			{
				// Runs on success and on every exception path, so the slot is always returned.
				semaphore.Release();
			}
		}
	}
}
