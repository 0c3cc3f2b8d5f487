/*
 * Registers the NHK HTML program listing as a plugin that wraps NHKProgramGeter in
 * DBRadioProgramGeter under the prefix "NHK_". GetPrograms parses an "area,channel" argument and
 * calls GetNHKPrograms for the previous day and for the requested day. It keeps only programs that
 * begin on the requested day and gives them an expiry at the next 05:00. GetNHKPrograms gets the
 * page URL from CreatePath and first checks a static cache of downloaded HTML held by weak
 * references. On a miss, it downloads the page while holding a three-slot semaphore. It then scans
 * the HTML with HTMLReader: titlecell cells become programs, and datatext cells add comment text
 * to the last program found.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Text;
using DorteRa.Core.HTML;
using DorteRa.Core.Radio.IRadioProgramGeterDialog;
using System.Threading;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// NHK番組情報(HTML)取得プラグイン
	/// </summary>
	[System.Runtime.InteropServices.Guid("572254B2-447E-45f0-B9C5-759A44774BF8")]
	public class NHKProgramGeterPlugin : DBRadioProgramGeter, IRadioProgramGeterPlugin
	{
		#region IRadioProgramGeterPlugin メンバ

		/// <summary>
		/// 名称
		/// </summary>
		public string Title
		{
			get { return "NHK番組情報(HTML)"; }
		}

		/// <summary>
		/// 説明
		/// </summary>
		public string Description
		{
			get { return "NHK番組表から番組情報を取得します。\r\nXML版よりも詳しい情報が取得できますが\r\nソースがHTMLなので安定した取得ができない可能性があります。"; }
		}

		/// <summary>
		/// GUID
		/// </summary>
		public Guid Guid
		{
			get { return this.GetType().GUID; }
		}

		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NHKProgramGeterPlugin() : base(new NHKProgramGeter(), "NHK_") { }
	}


	/// <summary>
	/// NHK番組情報(HTML)取得クラス
	/// </summary>
	public class NHKProgramGeter : BaseRadioProgramGeter
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NHKProgramGeter() { }

		/// <summary>
		/// 番組情報を取得する
		/// </summary>
		/// <exception cref="System.Net.WebException">通信に失敗しました</exception>
		/// <exception cref="RadioProgramGeterException">情報の取得に失敗しました</exception>
		public override RadioProgram[] GetPrograms(string id, DateTime date)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new RadioProgramGeterException("NHK番組情報についての設定が未設定です。");
			}

			// Empty pieces are dropped and only the first two are used, so "130,1" gives area 130
			// and channel 1, and any later entries are ignored.
			string[] optionlist = id.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (optionlist.Length < 2)
			{
				throw new RadioProgramGeterException("NHK番組情報についての設定が不足しています。");
			}

			int place = -1;
			int station = -1;
			try
			{
				// A non-numeric area or channel is wrapped as RadioProgramGeterException.
				place = int.Parse(optionlist[0]);
			}
			catch (Exception e)
			{
				throw new RadioProgramGeterException(e);
			}

			try
			{
				station = int.Parse(optionlist[1]);
			}
			catch (Exception e)
			{
				throw new RadioProgramGeterException(e);
			}

			if (place < 0)
			{
				throw new RadioProgramGeterException("エリア番号が不正です。");
			}

			if (station < 0)
			{
				throw new RadioProgramGeterException("チャンネル指定が不正です。");
			}

			List<RadioProgram> programs = new List<RadioProgram>();
			try
			{
				// The previous day's page is read too, because the half-day rollover can give its
				// later entries a Begin on the requested date; errors on that page are swallowed,
				// while errors on the requested day propagate.
				foreach (RadioProgram program in GetNHKPrograms(date.AddDays(-1), place, station))
				{
					if (program.Begin >= date.Date && program.Begin < date.AddDays(1).Date)
					{
						programs.Add(program);
					}
				}
			}
			catch (RadioProgramGeterException)
			{
			}

			foreach (RadioProgram program in GetNHKPrograms(date, place, station))
			{
				if (program.Begin >= date.Date && program.Begin < date.AddDays(1).Date)
				{
					programs.Add(program);
				}
			}

			// 有効日設定
			foreach (RadioProgram program in programs)
			{
				// Expires at the next 05:00: a call at 03:00 expires at 05:00 today, and a call at
				// 14:00 expires at 05:00 tomorrow.
				program.ExpirationDate = DateTime.Now.Date.AddHours(5);
				if (DateTime.Now.Hour >= 5)
				{
					program.ExpirationDate = program.ExpirationDate.AddDays(1);
				}
			}

			return programs.ToArray();
		}

		/// <summary>
		/// ラジオ局を編集する
		/// </summary>
		/// <param name="dialogOwner">親ウィンドウ</param>
		/// <param name="arg">番組情報設定引数</param>
		/// <returns>番組情報引数</returns>
		public override string EditRadioStation(IWin32Window dialogOwner, string arg)
		{
			// Cancelling the dialog returns arg unchanged.
			using (NHKDialog dia = new NHKDialog())
			{
				dia.GeterArgText = arg;
				if (DialogResult.OK == dia.ShowDialog(dialogOwner))
				{
					return dia.GeterArgText;
				}
				else
				{
					return arg;
				}
			}
		}

		/// <summary>
		/// Both fields are static, so every instance shares them; weak references let the garbage
		/// collector reclaim page text, and cache keys are full URLs.
		/// </summary>
		private static Semaphore semaphore = new Semaphore(3, 3);
		private static Dictionary<string, WeakReference> _cash = new Dictionary<string, WeakReference>();

		/// <summary>
		/// 指定した日時の番組情報を取得する
		/// </summary>
		/// <param name="date">取得する日</param>
		/// <param name="area">地域番号</param>
		/// <param name="ch">チャンネル番号</param>
		/// <exception cref="System.Net.WebException">通信に失敗しました</exception>
		/// <exception cref="RadioProgramGeterException">情報の取得に失敗しました</exception>
		public RadioProgram[] GetNHKPrograms(DateTime date, int area, int ch)
		{
			if (area < 0)
			{
				throw new ArgumentOutOfRangeException("area");
			}
			else if (ch < 0)
			{
				throw new ArgumentOutOfRangeException("ch");
			}

			string url = CreatePath(date, area, ch);
			try
			{
				string html = null;

				// キャッシュにあるか見る
				lock (_cash)
				{
					WeakReference wr;
					// Purging runs only when this URL was already a key; the loop walks a copy
					// because removing from a Dictionary while enumerating it throws.
					if (_cash.TryGetValue(url, out wr))
					{
						html = wr.Target as string;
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
				if (string.IsNullOrEmpty(html))
				{
					// Allows at most three page downloads at once across all instances; the slot
					// is released in finally.
					semaphore.WaitOne();
					try
					{
						// 取得
						using (WebClient wc = new WebClient())
						{
							using (Stream st = wc.OpenRead(url))
							{
								using (StreamReader sr = new StreamReader(st, Encoding.GetEncoding("UTF-8")))
								{
									html = sr.ReadToEnd();

									// キャッシュに保存
									lock (_cash)
									{
										// Stored only after the whole body is read, and it
										// replaces any stale entry for the URL.
										_cash[url] = new WeakReference(html);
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

				HTMLReader reader = new HTMLReader(html);
				List<RadioProgram> channel = new List<RadioProgram>();

				// Skips to the first element whose class starts with "hours smallerFont"; if there
				// is none, the reader is exhausted and an empty array is returned.
				while (reader.Read())
				{
					if (reader.State == HTMLReaderState.BeginTag)
					{
						HTMLAttribute attr = reader.Attributes["class"];
						if (attr != null && attr.Value.StartsWith("hours smallerFont"))
						{
							break;
						}
					}
				}

				reader.TextAutoTrim = true;
				// Times on the page are hour:minute only. When a time would fall before the
				// previous program, 12 hours are added: after 11:30, "1:00" becomes 13:00, and
				// after 23:00, "0:30" becomes 00:30 on the next day.
				TimeSpan halfdayspan = new TimeSpan();
				while (reader.Read())
				{
					if (reader.State == HTMLReaderState.BeginTag)
					{
						HTMLAttribute classattr = reader.Attributes.Find("class");
						if (classattr != null)
						{
							if (classattr.Value.ToLower().StartsWith("titlecell"))
							{
								// rowspan is used as the duration in minutes, so rowspan 30 gives
								// 30 minutes; a value of zero or less is skipped, and a
								// non-numeric value throws.
								HTMLAttribute rowattr = reader.Attributes.Find("rowspan");
								if (rowattr != null)
								{
									int rowspan = 0;
									try
									{
										rowspan = int.Parse(rowattr.Value);
									}
									catch (Exception e)
									{
										throw new RadioProgramGeterException(e);
									}

									if (rowspan > 0)
									{
										string prgurl = null;
										string title = null;
										DateTime begin = DateTime.MinValue;
										// The callback fills the captured title, prgurl and begin
										// locals, which are checked after ReadChildTag returns.
										reader.ReadChildTag(new MethodInvoker(() =>
											{
												if (reader.State != HTMLReaderState.BeginTag) return;
												HTMLAttribute attr = null;
												// An anchor with an href supplies the title and the
												// program link; an anchor with empty text is
												// ignored, and a later anchor overwrites an earlier
												// one.
												if (reader.Tag.ToLower() == "a" && (attr = reader.Attributes["href"]) != null)
												{
													string name = reader.ReadTagText();
													if (string.IsNullOrEmpty(name)) return;

													title = name;
													prgurl = "http://cgi4.nhk.or.jp/hensei/program/" + attr.Value;
												}
												else
												{
													HTMLAttribute classattr1 = reader.Attributes.Find("class");
													if (classattr1 != null && classattr1.Value.ToLower().StartsWith("content"))
													{
														if (!reader.Read()) return;

														string beginstr = reader.Text.Trim();
														// If there is no colon, index is -1 and Substring
														// throws, so the error is wrapped as
														// RadioProgramGeterException.
														int index = beginstr.IndexOf(':');

														try
														{
															int hour = int.Parse(beginstr.Substring(0, index));
															int minute = int.Parse(beginstr.Substring(index + 1));

															begin = date.Date.AddHours(hour).AddMinutes(minute) + halfdayspan;
															if (channel.Count > 0 && channel[channel.Count - 1].Begin > begin)
															{
																halfdayspan = halfdayspan.Add(new TimeSpan(12, 0, 0));
																begin = date.Date.AddHours(hour).AddMinutes(minute) + halfdayspan;
															}
														}
														catch (Exception e)
														{
															throw new RadioProgramGeterException(e);
														}
													}
												}
											})
										);

										// A cell without both a title and a begin time adds
										// nothing; the ID is the date digits plus the current
										// count.
										if (!string.IsNullOrEmpty(title) && begin != DateTime.MinValue)
										{
											channel.Add(new RadioProgram(date.ToString("yyyyMMdd") + channel.Count, BaseRadioProgramGeter.ToNarrow(title), "", "", "", prgurl, begin, new TimeSpan(0, rowspan, 0)));
										}
									}
								}
							}
							else if (classattr.Value.ToLower().StartsWith("datatext"))
							{
								// A datatext cell before any program is ignored. Otherwise, each
								// br adds a newline and each non-empty text node adds a narrowed
								// line, all appended to the last program's Comment.
								if (channel.Count >= 1)
								{
									StringBuilder comment = new StringBuilder();
									reader.ReadChildTag(new MethodInvoker(() =>
										{
											if (reader.State == HTMLReaderState.StandAloneTag && reader.Tag == "br")
											{
												comment.AppendLine();
											}
											else if (reader.State == HTMLReaderState.Text)
											{
												if (string.IsNullOrEmpty(reader.Text)) return;
												comment.AppendLine(BaseRadioProgramGeter.ToNarrow(reader.Text));
											}
										})
									);

									channel[channel.Count - 1].Comment += comment.ToString();
								}
							}
						}
					}
				}

				return channel.ToArray();
			}
			catch (WebException e)
			{
				lock (_cash)
				{
					_cash.Remove(url);
				}
				throw new RadioProgramGeterException(e);
			}
			catch (IOException e)
			{
				lock (_cash)
				{
					_cash.Remove(url);
				}
				throw new RadioProgramGeterException(e);
			}
			catch (Exception e)
			{
				// Any failure removes this URL from the cache so that the next call downloads it
				// again; a RadioProgramGeterException raised while parsing is wrapped once more
				// here.
				lock (_cash)
				{
					_cash.Remove(url);
				}
				throw new RadioProgramGeterException(e);
			}
		}

		/// <summary>
		/// URLの作成
		/// </summary>
		/// <param name="date">取得する日</param>
		/// <param name="area">地域番号</param>
		/// <param name="ch">チャンネル番号</param>
		public static string CreatePath(DateTime date, int area, int ch)
		{
			if (area < 0)
			{
				throw new ArgumentOutOfRangeException("area");
			}
			else if (ch < 0)
			{
				throw new ArgumentOutOfRangeException("ch");
			}

			// Channel is padded to two digits and area to three, so ch 3 and area 5 give
			// "ch=03&area=005", followed by the date in yyyy-MM-dd form.
			return "http://cgi4.nhk.or.jp/hensei/program/ch.cgi?tz=all&ch=" + ch.ToString("00") + "&area=" + area.ToString("000") + "&date=" + date.ToString("yyyy-MM-dd");
		}
	}
}
