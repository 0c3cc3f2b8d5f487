/*
 * Fetches a day's TBS radio schedule as XML over HTTP and turns it into RadioProgram objects.
 * GetPrograms asks GetTBSPrograms for the requested day and for the day before, keeps only
 * programs whose Begin falls on the requested date, and stamps each with an expiry time.
 * GetTBSPrograms shares a static cache of downloaded XML, held by weak references and keyed by
 * URL, and a static semaphore that allows at most two downloads at once across all instances. On
 * failure it drops the URL from the cache and rethrows as RadioProgramGeterException. Two small
 * EventArgs types carry a program or a schedule and reject null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// TBS番組情報取得クラス
	/// </summary>
	public class TBSProgramGeter : BaseRadioProgramGeter
	{
		/// <summary>
		/// 番組情報を取得する
		/// </summary>
		/// <exception cref="System.Net.WebException">通信に失敗しました</exception>
		/// <exception cref="RadioProgramGeterException">情報の取得に失敗しました</exception>
		public override RadioProgram[] GetPrograms(string arg, DateTime date)
		{
			try
			{
				List<RadioProgram> programs = new List<RadioProgram>();

				// 指定した日から始まる番組を取得
				foreach (RadioProgram program in GetTBSPrograms(date.AddDays(-1)))
				{
					// Early-morning hours in a feed are placed on the following date, so the
					// previous day's file can hold programs that begin on the requested date. For
					// example, 0200 in one day's file becomes 02:00 on the next day.
					if (program.Begin.Date == date.Date)
					{
						programs.Add(program);
					}
				}
				// The requested day's own file is read second, so its programs are appended after
				// any taken from the day before. Its after-midnight programs move to the next date
				// and are filtered out here.
				foreach (RadioProgram program in GetTBSPrograms(date))
				{
					if (program.Begin.Date == date.Date)
					{
						programs.Add(program);
					}
				}

				// 有効期限設定
				foreach (RadioProgram program in programs)
				{
					// The expiry is the next 05:00. A run at 04:30 gives 05:00 today, and a run at
					// 06:00 gives 05:00 tomorrow.
					program.ExpirationDate = DateTime.Now.Date.AddHours(5);
					if (DateTime.Now.Hour >= 5)
					{
						program.ExpirationDate = program.ExpirationDate.AddDays(1);
					}
				}

				return programs.ToArray();
			}
			catch (RadioProgramGeterException)
			{
				// Both network and parse errors reach this handler wrapped in this exception type.
				// For a date more than eight days ahead of now the caller gets an empty array; for
				// nearer or past dates the error is rethrown.
				if ((date - DateTime.Now).TotalDays > 8)
				{
					return new RadioProgram[] { };
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// ラジオ局を編集する
		/// </summary>
		/// <param name="dialogOwner">親ウィンドウ</param>
		/// <param name="arg">番組情報設定引数</param>
		/// <returns>番組情報引数</returns>
		public override string EditRadioStation(IWin32Window dialogOwner, string arg)
		{
			// The dialog's result is not read, and the argument is returned unchanged.
			TBSDialog dia = new TBSDialog();

			dia.ShowDialog(dialogOwner);

			return arg;
		}

		/// <summary>
		/// Static, so the limit of two concurrent downloads applies across every instance.
		/// </summary>
		private static Semaphore semaphore = new Semaphore(2, 2);
		/// <summary>
		/// Maps a feed URL to its downloaded text. Weak references let the garbage collector
		/// reclaim the text, after which the entry reads as missing. Every access locks the
		/// dictionary.
		/// </summary>
		private static Dictionary<string, WeakReference> _cash = new Dictionary<string, WeakReference>();

		/// <summary>
		/// 指定した日時の番組情報を取得する
		/// </summary>
		/// <param name="date">取得する日</param>
		/// <exception cref="System.Net.WebException">通信に失敗しました</exception>
		/// <exception cref="RadioProgramGeterException">情報の取得に失敗しました</exception>
		private RadioProgram[] GetTBSPrograms(DateTime date)
		{
			// One XML file per day, addressed by year, zero-padded month and zero-padded day.
			string url = "http://www.tbs.co.jp/radio/todays954/" + date.ToString("yyyy") + "/" + date.ToString("MM") + "/" + date.ToString("dd") + ".xml";
			try
			{
				string xml = null;

				// キャッシュにあるか見る
				lock (_cash)
				{
					WeakReference wr;
					if (_cash.TryGetValue(url, out wr))
					{
						// Target is null once the text has been collected; xml then stays null and
						// the feed is downloaded again.
						xml = wr.Target as string;
						// Entries whose text has been collected are swept out, but only on a cache
						// hit. The loop walks a copy because removing from a Dictionary while
						// enumerating it throws.
						foreach (var pair in new List<KeyValuePair<string, WeakReference>>(_cash))
						{
							if (string.IsNullOrEmpty(pair.Value.Target as string))
							{
								_cash.Remove(pair.Key);
							}
						}
					}
				}

				// キャッシュに無ければ
				if (string.IsNullOrEmpty(xml))
				{
					// WaitOne sits before the try, so the finally releases only a slot this thread
					// actually acquired.
					semaphore.WaitOne();
					try
					{
						// 取得
						using (WebClient wc = new WebClient())
						{
							using (Stream st = wc.OpenRead(url))
							{
								// The body is decoded as UTF-8 whatever the response headers say.
								using (StreamReader sr = new StreamReader(st, Encoding.GetEncoding("UTF-8")))
								{
									xml = sr.ReadToEnd();

									// キャッシュに保存
									lock (_cash)
									{
										_cash[url] = new WeakReference(xml);
									}
								}
							}
						}
					}
					finally
					{
						semaphore.Release();
					}
				}

				using (XmlTextReader reader = new XmlTextReader(new StringReader(xml)))
				{
					// With no resolver, external DTDs and entities are not fetched while parsing.
					reader.XmlResolver = null;
					List<RadioProgram> programs = new List<RadioProgram>();
					// Holds the previous <program> element until the next one supplies its end
					// time, so each program is added one element late.
					RadioProgram program = null;

					// 読み込みながら
					while (reader.Read())
					{
						switch (reader.NodeType)
						{
							case XmlNodeType.Element:
								switch (reader.Name)
								{
									case "program":
										RadioProgram newprogram = new RadioProgram();

										// 番組情報取得
										newprogram.Title = reader.GetAttribute("title");
										newprogram.URL = reader.GetAttribute("href");
										// A relative href is prefixed with the site host, and an
										// absolute http or https URL is kept as it is.
										if (!string.IsNullOrEmpty(newprogram.URL) && !newprogram.URL.StartsWith("http://") && !newprogram.URL.StartsWith("https://"))
										{
											newprogram.URL = "http://www.tbs.co.jp" + newprogram.URL;
										}

										// 時間取得
										string timetext = reader.GetAttribute("time");
										// time is read as HHmm. A missing value or one shorter
										// than four characters leaves Begin at its default.
										if (!string.IsNullOrEmpty(timetext) && timetext.Length >= 4)
										{
											try
											{
												// 時取得
												int hour = int.Parse(timetext.Substring(0, 2));
												// Hours 0–4 are pushed past 24. For example, 0130
												// becomes 25 hours 30 minutes after the feed date's
												// midnight, which is 01:30 on the next date.
												if (hour < 5) hour += 24;

												// 分取得
												int minute = int.Parse(timetext.Substring(2, 2));

												// 新規番組に時間設定
												newprogram.Begin = date.Date.AddHours(hour).AddMinutes(minute);
											}
											catch (FormatException e)
											{
												// Non-numeric digits in the time are reported as a
												// getter failure rather than as a FormatException.
												throw new RadioProgramGeterException(e);
											}
										}

										// 前に番組を取得していたら設定
										if (program != null)
										{
											// The previous program ends where this one begins. Its
											// ProgramID is the feed date plus its zero-based
											// position in the list, such as yyyyMMdd0, then
											// yyyyMMdd1.
											program.End = newprogram.Begin;
											program.ProgramID = date.ToString("yyyyMMdd") + programs.Count;
											programs.Add(program);
										}

										// 新規番組をプログラムとして登録する
										program = newprogram;
										break;
									case "guestinfo":
										// This continue resumes the outer read loop, so guest text
										// that appears before any <program> is ignored.
										if (program == null) continue;

										using (XmlReader subreader = reader.ReadSubtree())
										{
											while (subreader.Read())
											{
												switch (subreader.NodeType)
												{
													case XmlNodeType.Text:
														// Several text pieces are joined into Personality
														// with single spaces.
														if (!string.IsNullOrEmpty(program.Personality))
														{
															program.Personality += " ";
														}

														program.Personality += reader.ReadString().Trim();
														break;
												}
											}
										}

										break;
									case "prginfo":
										if (program == null) continue;

										using (XmlReader subreader = reader.ReadSubtree())
										{
											while (subreader.Read())
											{
												switch (subreader.NodeType)
												{
													case XmlNodeType.Text:
														if (!string.IsNullOrEmpty(program.Comment))
														{
															// Comment pieces are joined with CRLF.
															program.Comment += "\r\n";
														}

														string comment = reader.ReadString().Trim();
														program.Comment += comment;
														break;
												}
											}
										}

										break;
									case "image_url":
										if (program == null) continue;

										string imagepath = reader.ReadString().Trim();
										// Only values starting with http are kept; anything else
										// leaves Image unset.
										if (string.IsNullOrEmpty(imagepath) || !imagepath.StartsWith("http"))
											continue;

										program.Image = imagepath;

										break;
									case "childinfo":
										// The whole childinfo subtree is read through without use,
										// so its nested elements are never matched as program
										// fields.
										using (XmlReader subreader = reader.ReadSubtree())
										{
											while (subreader.Read()) ;
										}
										break;
									default:
										break;
								}
								break;
						}
					}

					// 番組情報がのこってたら最後の番組として追加する
					if (program != null)
					{
						// The last program has no successor, so its end is fixed at 05:00 on the
						// day after the feed date.
						program.End = date.Date.AddDays(1).AddHours(5);
						program.ProgramID = date.ToString("yyyyMMdd") + programs.Count;
						programs.Add(program);
					}

					return programs.ToArray();
				}
			}
			catch (WebException e)
			{
				// The URL is dropped from the cache so the next call downloads it again. Malformed
				// XML ends in the last catch below, the same way.
				lock (_cash)
				{
					_cash.Remove(url);
				}
				throw new RadioProgramGeterException(e);
			}
			catch (IOException e)
			{
				// Same cache eviction as for WebException: a failed read is never served from the
				// cache.
				lock (_cash)
				{
					_cash.Remove(url);
				}
				throw new RadioProgramGeterException(e);
			}
			catch (Exception e)
			{
				// Any other failure, malformed XML included, also evicts the URL and is wrapped.
				lock (_cash)
				{
					_cash.Remove(url);
				}
				throw new RadioProgramGeterException(e);
			}
		}
	}

	/// <summary>
	/// ラジオ番組情報取得イベントクラス
	/// </summary>
	public class RadioProgramEventArgs : EventArgs
	{
		/// <summary>
		/// 取得した番組
		/// </summary>
		public RadioProgram Program { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RadioProgramEventArgs(RadioProgram program)
		{
			// Program is never null once constructed.
			if (program == null)
			{
				throw new ArgumentNullException("program");
			}

			Program = program;
		}
	}

	/// <summary>
	/// ラジオスケジュール変更イベントクラス
	/// </summary>
	public class RadioScheduleEventArgs : EventArgs
	{
		/// <summary>
		/// 取得した番組
		/// </summary>
		public RadioSchedule Schedule { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RadioScheduleEventArgs(RadioSchedule schedule)
		{
			// Schedule is never null once constructed.
			if (schedule == null)
			{
				throw new ArgumentNullException("schedule");
			}

			Schedule = schedule;
		}
	}
}
