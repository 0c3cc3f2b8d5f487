/*
 * Scrapes a station's radio timetable from Yahoo's listings pages and turns it into RadioProgram
 * objects. GetPrograms parses the stored setting and calls GetYahooPrograms for the previous day
 * and the requested day, keeping programs that start on the requested day. GetYahooPrograms builds
 * the URL with CreatePath and first looks in a static weak-reference cache. If the page is not
 * cached, it downloads it through GetPage, which runs under a shared semaphore. It then reads the
 * HTML in three passes: the column count, the station names, and the program cells. GetPage stores
 * cookies in a static field and returns the body of a second, embedded data URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DorteRa.Core;
using DorteRa.Core.HTML;
using System.Web;
using System.Windows.Forms;

namespace DorteRa.Core.Radio {
	/// <summary>
	/// YahooのHTMLから番組情報を取得します。
	/// </summary>
	[Guid("CB3B8F30-1142-40ba-A26F-A8F7F74D2A56")]
	public class YahooProgramGeterPlugin : DBRadioProgramGeter, IRadioProgramGeterPlugin {
		public String Title { get { return "Yahoo番組情報(HTML)"; } }
		public String Description { get { return "Yahoo番組表から番組情報を取得します。\r\nソースがHTMLなので安定した取得ができない可能性があります。"; } }
		/// <summary>
		/// The value comes from the Guid attribute on the class, so it stays the same across runs.
		/// </summary>
		public Guid Guid { get { return this.GetType().GUID; } }
		/// <summary>
		/// Each plugin instance gets its own getter, but the cache, cookie container and semaphore
		/// are static and shared by all of them.
		/// </summary>
		public YahooProgramGeterPlugin() : base(new YahooProgramGeter(),"Yahoo_") { }
	}

	public class YahooProgramGeter : BaseRadioProgramGeter {
		#region private
		/// <summary>
		/// Allows at most three downloads at once across all getters; cache lookups never wait on
		/// it.
		/// </summary>
		static Semaphore semaphore = new Semaphore(3,3);
		/// <summary>
		/// ページのキャッシュ
		/// </summary>
		static Dictionary<String, WeakReference> _cash = new Dictionary<String, WeakReference>();
		/// <summary>
		/// Stays null until a GetPage call receives at least one cookie; after that, every request
		/// reuses it.
		/// </summary>
		static CookieContainer _cookieJar = null;

		/// <summary>
		/// パスからページを取得します。
		/// </summary>
		public static String GetPage(String url) {
			// The first call sends one request only to collect cookies. Redirects are off, so the
			// cookies must come in that first response. If none arrive, the call throws and the
			// field stays null, so the next call tries again.
			if (_cookieJar == null) {
				CookieContainer cookieJar = new CookieContainer();
				HttpWebRequest httpData = (HttpWebRequest)WebRequest.Create(url);
				httpData.AllowAutoRedirect = false;
				httpData.Method = "GET";
				httpData.UserAgent = "Opera/9.80 (Windows NT 5.1; U; ja) Presto/2.9.168 Version/11.52";
				httpData.CookieContainer = cookieJar;
				HttpWebResponse httpRes = (HttpWebResponse)httpData.GetResponse();
				try {
					if (httpRes.Cookies.Count == 0)
						throw new RadioProgramGeterException("cookieを取得できませんでした。");
					_cookieJar = cookieJar;
				}
				finally {
					httpRes.Close();
				}
			}
			String s = null;
			{
				{
					HttpWebRequest httpData = (HttpWebRequest)WebRequest.Create(url);
					httpData.AllowAutoRedirect = false;
					httpData.Method = "GET";
					httpData.UserAgent = "Opera/9.80 (Windows NT 5.1; U; ja) Presto/2.9.168 Version/11.52";
					httpData.CookieContainer = _cookieJar;
					HttpWebResponse httpRes = (HttpWebResponse)httpData.GetResponse();
					try {
						using (var stm = httpRes.GetResponseStream()) {
							using (var sr = new StreamReader(stm, System.Text.Encoding.GetEncoding("UTF-8"))) {
								// Takes the first quoted data URL in the listings page, stopping
								// at the closing double quote.
								Regex reg = new Regex("http://tv.yahoo.co.jp/ajax/listings/[^\"]+");
								String line = sr.ReadToEnd();
								Match m = reg.Match(line);
								if (m != null) {
									s = m.ToString();
								}
							}
						}
					}
					finally {
						httpRes.Close();
					}
					// A failed match gives an empty string from ToString, so this check catches a
					// page without the data URL.
					if (String.IsNullOrEmpty(s))
						throw new RadioProgramGeterException("番組データ用URLを取得できませんでした。");
				}
				{
					HttpWebRequest httpData = (HttpWebRequest)WebRequest.Create(s);
					httpData.AllowAutoRedirect = false;
					httpData.Method = "GET";
					httpData.UserAgent = "Opera/9.80 (Windows NT 5.1; U; ja) Presto/2.9.168 Version/11.52";
					httpData.CookieContainer = _cookieJar;
					// The data request sends the listings URL as the Referer along with the same
					// cookies. Its body is what callers parse, not the listings page.
					httpData.Referer = url;
					HttpWebResponse httpRes = (HttpWebResponse)httpData.GetResponse();
					try {
						using (var stm = httpRes.GetResponseStream()) {
							using (var sr = new StreamReader(stm, System.Text.Encoding.GetEncoding("UTF-8"))) {
								String str = sr.ReadToEnd();
								return str;
							}
						}
					}
					finally {
						httpRes.Close();
					}
				}
			}
		}

		public RadioProgram[] GetYahooPrograms(DateTime date, String area, String category, String stationName, Int32 startHour, Int32 viewHour) {
			if (String.IsNullOrEmpty(category))
				throw new ArgumentNullException("category");
			if (String.IsNullOrEmpty(area))
				throw new ArgumentNullException("area");
			if (String.IsNullOrEmpty(stationName))
				throw new ArgumentNullException("stationName");
			// Dates earlier than yesterday are rejected before any request is made.
			if (date.Date < DateTime.Now.Date.AddDays(-1))
				throw new RadioProgramGeterException("Yahooが未対応の日付指定です。番組データは存在しません。");

			// The URL doubles as the cache key, so each date, area, category and hour window is
			// cached separately.
			String path = CreatePath(date, area, category, startHour, viewHour);
			try {
				//キャッシュを取得してみる。
				String page = null;
				// Entries are weak, so a cached page may already have been collected. Dead entries
				// are swept only when the key itself is found.
				lock (_cash) {
					WeakReference wref;
					if (_cash.TryGetValue(path, out wref)) {
						page = wref.Target as String;

						//取得できないWeakReferenceオブジェクトを掃除する。
						foreach (var item in new List<KeyValuePair<String, WeakReference>>(_cash))
							if (item.Value.Target == null)
								_cash.Remove(item.Key);
					}
				}
				if (String.IsNullOrEmpty(page)) {
					semaphore.WaitOne();
					try {
						page = GetPage(path);
						lock (_cash) {
							_cash[path] = new WeakReference(page);
						}
					}finally{
						semaphore.Release();
					}
				}
				// All three passes share one reader, so each pass continues where the previous one
				// stopped.
				HTMLReader html = new HTMLReader(page);

				List<Pair<String, List<RadioProgram>>> list = new List<Pair<string, List<RadioProgram>>>();
				int count = 0;
				// The number after the "channel" prefix is the column count, so "channel12" gives
				// 12. A suffix that is not a number is wrapped and thrown.
				while (html.Read()) {
					if (html.State == HTMLReaderState.BeginTag) {
						HTMLAttribute attr = html.Attributes["class"];
						if (attr != null &&
							 attr.Value.StartsWith("channel")) {
							try {
								count = int.Parse(attr.Value.Substring(7));
								break;
							}
							catch(Exception e){
								throw new RadioProgramGeterException(e);
							}
						}
					}
				}
				// The count is zero when no "channel" class was found, or when its suffix is 0.
				if (count == 0)
					throw new RadioProgramGeterException("局が存在しません。読み込めないHTMLの構造です。");
				// Collects up to count station names in page order, each paired with an empty
				// program list.
				while (html.Read()) {
					if (html.State == HTMLReaderState.BeginTag) {
						HTMLAttribute attr = html.Attributes["class"];
						if (attr != null &&
							attr.Value.ToLower().StartsWith("station")) {
							list.Add(new Pair<String, List<RadioProgram>>(html.ReadTagText(), new List<RadioProgram>()));
							if (list.Count >= count)
								break;
						}
					}
				}
				// Each begin tag with a rowspan is a program cell, and the rowspan is used as its
				// length in minutes. Cells whose class starts with "scroller" are skipped.
				while (html.Read()) {
					if (html.State == HTMLReaderState.BeginTag) {
						HTMLAttribute attr = html.Attributes.Find("rowspan");
						if (attr != null) {

							Int32 rowspan = 0;
							try {
								rowspan = int.Parse(attr.Value);
							}
							catch (Exception e) {
								throw new RadioProgramGeterException(e);
							}

							HTMLAttribute attr2 = html.Attributes.Find("class");
							if (attr2 == null || !attr2.Value.ToLower().StartsWith("scroller")) {
								StringBuilder title = new StringBuilder();
								String url = null;
								DateTime time = DateTime.MinValue;
								StringBuilder comment = new StringBuilder();
								bool useTitleTag = false;
								// Text before an element whose class starts with "title" becomes
								// the title, and text after it becomes the comment. An "a" href
								// gives the link, and a "time" element gives "H:MM".
								html.ReadChildTag(new MethodInvoker(
									delegate() {
										if (html.State == HTMLReaderState.Text) {
											if (!useTitleTag) {
												title.Append( HttpUtility.HtmlDecode(html.Text));
											}
											else {
												comment.Append(HttpUtility.HtmlDecode(html.Text));
											}
										}
										else if (html.State == HTMLReaderState.BeginTag) {
											HTMLAttribute tagAttrA = null;
											if (html.Tag.ToLower() == "a" && (tagAttrA = html.Attributes["href"]) != null) {
												url = "http://tv.yahoo.co.jp" + tagAttrA.Value;
											}
											HTMLAttribute tagAttr = null;
											if ((tagAttr = html.Attributes.Find("class")) != null) {
												if (tagAttr.Value.ToLower().StartsWith("title")) {
													useTitleTag = true;
													title.Append(HttpUtility.HtmlDecode(html.ReadTagText().Trim()));
												}
												else if (tagAttr.Value.ToLower().StartsWith("time")) {
													string ts = html.ReadTagText().Trim();
													int i = ts.IndexOf(':');
													try {
														int h = int.Parse(ts.Substring(0, i));
														int m = int.Parse(ts.Substring(i + 1));
														// For example, "13:45" gives the date plus 13 hours
														// 45 minutes. Hours of 24 or more roll over into the
														// next day.
														time = date.Date.AddHours(h).AddMinutes(m);
													}
													catch (Exception e) {
														throw new RadioProgramGeterException(e);
													}
												}
											}
										}
									}
								));
								if (String.IsNullOrEmpty(title.ToString()))
									title.Append("番組情報がありません");
								// Mimics table layout: the cell goes to the first empty column. If
								// no column is empty, it goes to the column whose last program
								// ends earliest, and ties keep the earlier column.
								List<RadioProgram> chanel = null;
								foreach (var item in list) {
									if (chanel == null)
										chanel = item.Second;
									else if (item.Second.Count == 0)
										chanel = item.Second;
									else if (chanel[chanel.Count - 1].End > item.Second[item.Second.Count - 1].End)
										chanel = item.Second;
									if (chanel.Count == 0)
										break;
								}
								// The first cell in a column that starts before startHour is
								// lengthened by the gap. With startHour 5, a time of 04:00 and a
								// rowspan of 30, the rowspan becomes 90.
								if (chanel.Count == 0 && time != DateTime.MinValue && time.Hour < startHour) {
									rowspan += (int)(time.Date.AddHours(startHour) - time).TotalMinutes;
								}
								// A cell without a time starts at startHour in an empty column, or
								// else at the end of the previous program.
								if (time == DateTime.MinValue) {
									if (chanel.Count == 0)
										time = date.Date.AddHours(startHour);
									else
										time = chanel[chanel.Count - 1].End;
								}
								// The id is the date as yyyyMMdd followed by the program's
								// position in its column, so the third program gets the suffix
								// "2".
								RadioProgram t = new RadioProgram(date.ToString("yyyyMMdd") + chanel.Count.ToString(), title.ToString().Trim(), null, null, comment.ToString().Trim(), url, time, new TimeSpan(0, rowspan, 0));
								chanel.Add(t);
							}
						}
					}
				}

				// The station name must match exactly, including case.
				Predicate<Pair<String, List<RadioProgram>>> pred = x=>x.First == stationName;
				Pair<String, List<RadioProgram>> l = list.Find(pred);
				if (l == null)
					throw new RadioProgramGeterException("指定された名前の局が見つかりませんでした。");
				return l.Second.ToArray();
			}
			catch (WebException e) {
				// On any failure the page is dropped from the cache so the next call downloads it
				// again. Every exception is wrapped, even one that is already a
				// RadioProgramGeterException.
				lock (_cash) { _cash.Remove(path); }
				throw new RadioProgramGeterException(e);
			}
			catch (IOException e) {
				lock (_cash) { _cash.Remove(path); }
				throw new RadioProgramGeterException(e);				
			}
			catch (Exception e) {
				lock (_cash) { _cash.Remove(path); }
				throw new RadioProgramGeterException(e);
			}
		}

		/// <summary>
		/// The values are joined into the query without escaping.
		/// </summary>
		public static String CreatePath(DateTime date, String area, String category, Int32 startHour, Int32 viewHour) {
			if (String.IsNullOrEmpty(category))
				throw new ArgumentNullException("category");
			if (String.IsNullOrEmpty(area))
				throw new ArgumentNullException("area");
			return "http://tv.yahoo.co.jp/listings/?&type=normal&va=" + viewHour.ToString()
				+ "&st=" + startHour.ToString()
				+ "&t=" + category
				+ "&a=" + area
				+ "&d=" + date.ToString("yyyyMMdd");
		}
		#endregion

		/// <summary>
		/// The id is "area,category,station". Empty entries are removed, so "a,,b,c" gives area a,
		/// category b and station c, and any further fields are ignored.
		/// </summary>
		public override RadioProgram[] GetPrograms(String id, DateTime date) {
			if (String.IsNullOrEmpty(id))
				throw new RadioProgramGeterException("Yahoo局情報についての設定が未設定です。");
			String[] args = id.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (args.Length < 3)
				throw new RadioProgramGeterException("Yahoo局情報についての設定が不足しています。");
			String area = args[0];
			String category = args[1];
			String stationName = args[2];
			if (String.IsNullOrEmpty(category))
				throw new RadioProgramGeterException("カテゴリ設定が不正です。");
			if (String.IsNullOrEmpty(area))
				throw new RadioProgramGeterException("エリア設定が不正です。");
			if (String.IsNullOrEmpty(stationName))
				throw new RadioProgramGeterException("局名が不正です。");

			List<RadioProgram> programs = new List<RadioProgram>();
			DateTime dayBegin = date.Date;
			DateTime dayEnd = date.AddDays(1).Date;
			try {
				// The previous day's page covers 05:00 of that day to 05:00 of the requested day,
				// so programs starting just after midnight come from it. Its failures are
				// swallowed, so an unavailable day leaves only the requested day's page.
				foreach (RadioProgram program in GetYahooPrograms(date.AddDays(-1), area, category, stationName, 5, 24)) {
					if (program.Begin >= dayBegin && program.Begin < dayEnd)
						programs.Add(program);
				}
			}
			catch (RadioProgramGeterException) {
			}
			// Failures here propagate. A program is skipped only when its start equals that of the
			// last program added.
			foreach (RadioProgram program in GetYahooPrograms(date, area, category, stationName, 5, 24)) {
				if (program.Begin >= dayBegin && program.Begin < dayEnd) {
					if (programs.Count <= 0 || program.Begin != programs[programs.Count - 1].Begin)
						programs.Add(program);
				}
			}
			// Past dates expire one month after the date; today and later dates expire at the
			// start of tomorrow.
			foreach (RadioProgram program in programs) {
				program.ExpirationDate = date.Date.AddMonths(1);
				if (date.Date >= DateTime.Now.Date)
					program.ExpirationDate = DateTime.Now.Date.AddDays(1).Date;
			}
			return programs.ToArray();
		}

		/// <summary>
		/// A cancelled dialog returns the setting string unchanged.
		/// </summary>
		public override string EditRadioStation(IWin32Window dialogOwner, string arg) {
			using (YahooDialog dialog = new YahooDialog()) {
				dialog.GeterArgText = arg;
				if (DialogResult.OK == dialog.ShowDialog(dialogOwner)) {
						return dialog.GeterArgText;
				}
				return arg;
			}
		}
	}
}
