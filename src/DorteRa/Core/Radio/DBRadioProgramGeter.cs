/*
 * Caches radio program lists in a per-type SQLite file and falls back to a wrapped getter when the
 * cache has nothing for a station and day. GetPrograms is the hub. Under a named mutex keyed by
 * file, station and day, it reads unexpired rows. On a miss it asks the wrapped getter and stores
 * the answer, or an "empty" marker row when that answer is empty. At most once a day it also
 * queues a background purge. GetProgram, SearchCashID and SearchCashKeyword all go through
 * GetPrograms, so any lookup can fill the cache.
 */
namespace DorteRa.Core.Radio {
	using System;
	using System.Text;
	using System.Web;
	using System.Collections.Generic;
	using System.Windows.Forms;

	using System.Data.Common;
	using System.Data.SQLite;

	using System.Threading;

	/// <summary>
	/// ラジオ番組の情報を取得する。
	/// </summary>
	public abstract class DBRadioProgramGeter : IRadioProgramGeterCashable, IRadioProgramGeter {

		/// <summary>
		/// Getter asked on a cache miss and for station editing; the constructor guarantees it is
		/// not null.
		/// </summary>
		private IRadioProgramGeter _geter;
		/// <summary>
		/// このラジオ番組取得機のデータベースが在るファイル名を取得します。
		/// </summary>
		public string CashFileName {
			get;
			private set;
		}

		/// <summary>
		/// 番組をキャシュに保存するために必要な残りの有効期間を取得または設定します。
		/// </summary>
		public TimeSpan CashingSpan {
			get {
				return _cashingSpan;
			}
			set {
				// Only negative spans are rejected, so zero is allowed. WriteDatabasePrograms
				// stores a program only if it stays valid at least this long from the moment of
				// writing.
				if (value.TotalMilliseconds < 0) throw new ArgumentOutOfRangeException("value");
				_cashingSpan = value;
			}
		}

		/// <summary>
		/// 番組が取得できなかった場合に使用する有効期間を取得または設定します。
		/// </summary>
		public TimeSpan DefaultCashingSpan {
			get {
				return _defaultCashingSpan;
			}
			set {
				// Sets how long the "empty" marker written by GetPrograms stays valid, so a day
				// with no programs is not asked of the wrapped getter again until the marker
				// expires.
				if (value.TotalMilliseconds < 0) throw new ArgumentOutOfRangeException("value");
				_defaultCashingSpan = value;
			}
		}

		/// <summary>
		/// Time of the last queued purge, shared by all calls on this instance; MinValue makes the
		/// first GetPrograms call queue one.
		/// </summary>
		private DateTime _lastDelete = DateTime.MinValue;
		/// <summary>
		/// Both spans default to ten minutes.
		/// </summary>
		private TimeSpan _cashingSpan = new TimeSpan(0, 10, 0);
		private TimeSpan _defaultCashingSpan = new TimeSpan(0, 10, 0);

		/// <summary>
		/// DBRadioProgramGeterを初期化します。
		/// </summary>
		/// <param name="geter">この番組取得機がキャシュを使用し番組情報の取得･検索に失敗した場合、代わりにこの番組取得機が使用されます。</param>
		public DBRadioProgramGeter(IRadioProgramGeter geter) {
			if (geter == null) throw new ArgumentNullException("geter");
			this._geter = geter;
			// The file sits in the application's startup folder and is named after the runtime
			// type's GUID, so each subclass with its own Guid attribute gets its own cache file.
			this.CashFileName = Application.StartupPath + @"\__" + this.GetType().GUID.ToString() + ".db";
		}
		/// <summary>
		/// DBRadioProgramGeterを初期化します。
		/// </summary>
		/// <param name="geter">この番組取得機がキャシュを使用し番組情報の取得･検索に失敗した場合、代わりにこの番組取得機が使用されます。</param>
		/// <param name="cashFileName">使用するキャシュデータベースファイル名を指定します。(要拡張子)指定したファイルは実行パスに作成されます。</param>
		public DBRadioProgramGeter(IRadioProgramGeter geter, string cashFileName) : this(geter) {
			if (string.IsNullOrEmpty(cashFileName)) throw new ArgumentNullException("cashFileName");
			// Replaces the name set by the chained constructor; a name of "Radiko_" gives
			// "Radiko___", then the GUID, then ".db".
			this.CashFileName = Application.StartupPath + @"\" + cashFileName + "__" + this.GetType().GUID.ToString() + ".db";
		}


		public RadioProgram[] GetPrograms(string id, DateTime date) {
			WaitCallback deleteOldWaitCallback = null;
			// Null and "" both become "", so they share one cache entry.
			if (string.IsNullOrEmpty(id)) id = "";


			// The mutex name combines the file, station key and day. Calls for other stations or
			// days do not block each other, while calls for the same station and day wait, across
			// processes too, since the mutex is named. Uri turns the combined path into the name
			// string.
			using (new SafeMutex(new Uri(this.CashFileName + id + date.Date.ToShortDateString()).ToString())) {
				// Day mode (time false) reads unexpired rows whose Begin lies in [date.Date, next
				// midnight). A read failure also returns an empty array and so counts as a miss.
				RadioProgram[] cashPrograms = ReadDatabasePrograms(id, date, false,null,null,null,SearchTarget.Non);
				if (cashPrograms.Length == 0) {
					cashPrograms = this._geter.GetPrograms(id, date);
					// Marker row with Begin equal to End at midnight and Title "empty". Its
					// expiration is now plus DefaultCashingSpan with seconds and milliseconds cut
					// off, so 10:23:45.678 plus ten minutes gives 10:33:00.000.
					if (cashPrograms.Length == 0) {
						RadioProgram empty = new RadioProgram();
						empty.Begin = empty.End = date.Date;
						empty.Title = "empty";
						empty.ExpirationDate = DateTime.Now.Add(DefaultCashingSpan);
						empty.ExpirationDate = empty.ExpirationDate.AddSeconds(-empty.ExpirationDate.Second);
						empty.ExpirationDate = empty.ExpirationDate.AddMilliseconds(-empty.ExpirationDate.Millisecond);
						cashPrograms = new RadioProgram[] { empty };
					}
					// InitDB runs before every write; when the tables already exist its CREATE
					// statements fail and roll back, leaving the data as is. Write failures are
					// ignored, so the caller still gets the fetched list.
					try {
						using (DbConnection con = this.CreateConnection()) {
							con.ConnectionString = string.Format("Data Source={0}", this.CashFileName);
							con.Open();
							this.InitDB(con);
							this.WriteDatabasePrograms(con, id, date, cashPrograms);
						}
					} catch (DbException) { }
				}
				// Turns the marker into an empty array, whether it was just built or read back
				// from the cache, so callers never see it.
				if (cashPrograms.Length == 1 && cashPrograms[0].Title == "empty" && cashPrograms[0].Begin == cashPrograms[0].End) {
					cashPrograms = new RadioProgram[0];
				}
				// The purge runs at most once a day per instance, on the thread pool, and all its
				// exceptions are dropped, so it cannot affect this call.
				if ((DateTime.Now - this._lastDelete).TotalDays > 1) {
					this._lastDelete = DateTime.Now;
					if (deleteOldWaitCallback == null) {
						deleteOldWaitCallback = (state) => {
							try { this.DeleteOldData(); } catch { }
						};
					}
					ThreadPool.QueueUserWorkItem(deleteOldWaitCallback);
				}
				return cashPrograms;
			}
		}
		/// <summary>
		/// Finds the program airing at the instant date. It first does a time-mode read, where
		/// Begin &lt;= date &lt; End, over unexpired rows. On a miss it loads that day through
		/// GetPrograms and then the day before, because a show can start before midnight and run
		/// past it: for 00:30, a 23:00–01:00 show is listed under the previous day. Returns null if
		/// neither day covers date.
		/// </summary>
		public RadioProgram GetProgram(string id, DateTime date) {
			if (string.IsNullOrEmpty(id)) id = "";

			using (new SafeMutex(new Uri(this.CashFileName + id + date.Date.ToShortDateString()).ToString())) {
				RadioProgram[] cashPrograms = ReadDatabasePrograms(id, date, true, null, null, null, SearchTarget.Non);
				if (cashPrograms.Length > 0) {
					return cashPrograms[0];
				}
				// This nested GetPrograms asks for the same-named mutex on the same thread; a
				// Windows mutex the thread already owns is granted again, so this does not block.
				cashPrograms = this.GetPrograms(id, date);
				foreach (RadioProgram prog in cashPrograms) {
					if (date >= prog.Begin && date < prog.End) {
						return prog;
					}
				}
				cashPrograms = this.GetPrograms(id, date.AddDays(-1));
				foreach (RadioProgram prog in cashPrograms) {
					if (date >= prog.Begin && date < prog.End) {
						return prog;
					}
				}
				return null;
			}
		}
		/// <summary>
		/// 番組のキャシュを番組IDから検索します。
		/// </summary>
		/// <param name="arg">希望の番組のラジオ局のキー</param>
		/// <param name="programID">希望の番組の番組ID</param>
		/// <param name="day">検索する日数</param>
		/// <returns>希望の番組。<br>見つからない場合はnullを返します。</br></returns>
		public RadioProgram SearchCashID(string arg, string programID, int day) {

			if (string.IsNullOrEmpty(arg)) arg = "";
			// A negative count throws; zero returns null without reading anything.
			if (day < 0) throw new ArgumentOutOfRangeException("day");

			// Walks day days starting today and stops at the first day with no programs, so a gap
			// ends the search early. ProgramID must match exactly.
			for (int i = 0; i < day; i++) {
				RadioProgram[] programs = this.GetPrograms(arg, DateTime.Today.AddDays(i));
				if (programs.Length == 0) {
					break;
				}
				foreach (RadioProgram prog in programs) {
					if (prog.ProgramID == programID) {
						return prog;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 番組のキャシュを検索します。
		/// </summary>
		public RadioProgram[] SearchCashKeyword(string arg, string keyword, SearchTarget target, DateTime day) {

			if (string.IsNullOrEmpty(arg)) arg = "";

			// An empty keyword or no target returns an empty array without touching the cache.
			if (string.IsNullOrEmpty(keyword) || target == SearchTarget.Non) return new RadioProgram[0];

			// Splits on half- and full-width spaces, tabs and line breaks. Each word is lowercased
			// and widened with StrConv Wide, as are the program fields below, so half- and
			// full-width letters match each other. A word "-x" becomes the exclusion "x", and a
			// lone "-" is dropped.
			string[] split = keyword.Split(new char[] { ' ', '　', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
			List<string> keyList = new List<string>();
			// '-'で始まるキーワードは除外対象
			List<string> ignoreList = new List<string>();
			foreach (string word in split) {
				if (!word.StartsWith("-")) {
					string s = Microsoft.VisualBasic.Strings.StrConv(word.ToLower(), Microsoft.VisualBasic.VbStrConv.Wide, 0);
					keyList.Add(s);
				} else {
					if (word.Length > 1) {
						string s = Microsoft.VisualBasic.Strings.StrConv(word.Substring(1).ToLower(), Microsoft.VisualBasic.VbStrConv.Wide, 0);
						ignoreList.Add(s);
					}
				}
			}

			// With only exclusion words there is nothing to match, so the result is empty.
			if (keyList.Count == 0) return new RadioProgram[0];

			List<RadioProgram> list = new List<RadioProgram>();

			// Only the list for day's date is searched. It comes through GetPrograms, so a miss is
			// fetched and cached.
			RadioProgram[] cashPrograms = this.GetPrograms(arg, day.Date);

			if (cashPrograms.Length > 0) {

				//現在と比較するために
				DateTime now = DateTime.Now;

				foreach (RadioProgram prog in cashPrograms) {

					// Programs that have already ended are skipped.
					if (prog.End < now) continue;

					string t = Microsoft.VisualBasic.Strings.StrConv((prog.Title ?? "").ToLower(), Microsoft.VisualBasic.VbStrConv.Wide, 0);
					string p = Microsoft.VisualBasic.Strings.StrConv((prog.Personality ?? "").ToLower(), Microsoft.VisualBasic.VbStrConv.Wide, 0);
					string c = Microsoft.VisualBasic.Strings.StrConv((prog.Comment ?? "").ToLower(), Microsoft.VisualBasic.VbStrConv.Wide, 0);

					// 番組除外ワードに引っかかったらスキップ
					bool ignore = false;
					// A program is dropped if any exclusion word appears in any targeted field.
					foreach (string igWord in ignoreList) {
						if (((SearchTarget.Title & target) == SearchTarget.Title && t.IndexOf(igWord) >= 0) ||
							((SearchTarget.Personality & target) == SearchTarget.Personality && p.IndexOf(igWord) >= 0) ||
							((SearchTarget.Comment & target) == SearchTarget.Comment && c.IndexOf(igWord) >= 0)) {
							ignore = true;
							break;
						}
					}
					if (ignore) continue;

					// Here ignore means "matched" and starts true; any key missing from every
					// targeted field clears it. Keys are therefore ANDed and fields ORed: with
					// Title and Personality targeted and keys "a b", "a" in the title plus "b" in
					// the personality is a match.
					ignore = true;
					foreach (string key in keyList) {
						if ((SearchTarget.Title & target) != SearchTarget.Title || t.IndexOf(key) < 0) {
							if ((SearchTarget.Personality & target) != SearchTarget.Personality || p.IndexOf(key) < 0) {
								if ((SearchTarget.Comment & target) != SearchTarget.Comment || c.IndexOf(key) < 0) {
									ignore = false;
									break;
								}
							}
						}
					}
					if (ignore) {
						list.Add(prog);
					}
				}
			}
			return list.ToArray();
		}


		/// <summary>
		/// ラジオ局プロバイダを編集（作成）するためにIWin32Windowウィンドウを表示します。
		/// </summary>
		/// <param name="dialogOwner">ウィンドウを表示する親</param>
		/// <param name="arg">引継ぎ情報（nullを許容）</param>
		/// <returns>正常の場合は ラジオ局のキー。<br>不正の場合は null。</br></returns>
		public string EditRadioStation(IWin32Window dialogOwner, string arg) {
			// Passed unchanged to the wrapped getter.
			return this._geter.EditRadioStation(dialogOwner, arg);
		}

		/// <summary>
		/// DBへ接続するConnectionオブジェクトを作成します。
		/// </summary>
		/// <returns>Connectionオブジェクト</returns>
		private DbConnection CreateConnection() {
			// The provider is chosen only here. All SQL in this class uses positional "?"
			// parameters, filled strictly in placeholder order.
			return new SQLiteConnection();
		}

		/// <summary>
		/// In one transaction it first deletes StationIDs rows no program refers to, then programs
		/// whose ExpirationDate is now or earlier. Because of this order, a station emptied by the
		/// second step is removed on the next run. Database errors are written to the console and
		/// rolled back; other errors roll back and are rethrown to the queued callback, which drops
		/// them.
		/// </summary>
		private void DeleteOldData() {

			try {

				using (DbConnection con = this.CreateConnection()) {
					con.ConnectionString = string.Format("Data Source={0}", this.CashFileName);
					con.Open();
					using (DbTransaction trans = con.BeginTransaction()) {
						try {
							using (DbCommand com = con.CreateCommand()) {
								com.Transaction = trans;
								com.CommandText = "DELETE FROM StationIDs WHERE NOT ID IN(SELECT StationID FROM Programs GROUP BY StationID)";
								com.ExecuteNonQuery();


								com.Parameters.Clear();
								com.CommandText = "DELETE FROM Programs WHERE ExpirationDate<=? ";
								com.Parameters.Add(com.CreateParameter());
								com.Parameters[0].Value = DateTime.Now;
								com.ExecuteNonQuery();
								com.Parameters.Clear();
							}
							trans.Commit();
						} catch (DbException ex) {
							System.Console.WriteLine(ex);
							trans.Rollback();
						} catch (Exception) {
							trans.Rollback();
							throw;
						}
					}
				}
			} catch (DbException) { return; }
		}


		/// <summary>
		/// Picks one of three queries: a keyword LIKE search when keyword is non-null, a ProgramID
		/// lookup when programID is given, and otherwise a day range (time false) or an instant
		/// (time true). Every mode filters by the station key through StationIDs and by
		/// ExpirationDate &gt; now, so expired rows are invisible even before the purge removes
		/// them. Any DbException, such as a missing table, yields an empty array.
		/// </summary>
		private RadioProgram[] ReadDatabasePrograms(string sid, DateTime date, bool time, string programID, string[] keyword, string[] ignoreWord, SearchTarget target) {

			try {
				using (DbConnection con = this.CreateConnection()) {
					con.ConnectionString = string.Format("Data Source={0}", this.CashFileName);
					con.Open();

					using (DbCommand com = con.CreateCommand()) {

						if (keyword != null) {
							if (keyword.Length == 0) {
								return new RadioProgram[0];
							}
							com.CommandText = @"SELECT Title,Personality,Comment,URL,Begin,End,ExpirationDate,ProgramID,Image,Mail FROM Programs 
                                                WHERE (";

							// part joins the chosen fields with "||", with Personality and Comment
							// wrapped in coalesce so a NULL does not null the whole text. Title
							// plus Comment gives (Title || ''||coalesce(Comment,'') || ''). Each
							// keyword adds "part LIKE ?" and each exclusion adds "part NOT LIKE
							// ?".
							StringBuilder part = new StringBuilder();

							if ((SearchTarget.Title & target) == SearchTarget.Title) {
								part.Append("Title || ''");
							}
							if ((SearchTarget.Personality & target) == SearchTarget.Personality) {
								if (part.Length > 0) {
									part.Append("||");
								}
								part.Append("coalesce(Personality,'') || ''");
							}
							if ((SearchTarget.Comment & target) == SearchTarget.Comment) {
								if (part.Length > 0) {
									part.Append("||");
								}
								part.Append("coalesce(Comment,'') || ''");
							}
							part.Insert(0, "(");
							part.Append(")");

							StringBuilder sb = new StringBuilder();
							foreach (string key in keyword) {
								if (sb.Length > 0) {
									sb.Append("AND");
								}
								sb.Append(part);
								sb.Append(" LIKE ?");
							}
							if (ignoreWord != null) {
								foreach (string key in ignoreWord) {
									if (sb.Length > 0) {
										sb.Append("AND ");
									}
									sb.Append(part);
									sb.Append(" NOT LIKE ?");
								}
							}
							com.CommandText += sb.ToString();
							//キーワード終わり
							com.CommandText += @" escape '$')
                                                        AND(StationID=(SELECT ID FROM StationIDs WHERE StationID=?)
                                                        AND ExpirationDate>?
                                                        AND End>?)";
						} else if (!string.IsNullOrEmpty(programID)) {
							com.CommandText = @"SELECT Title,Personality,Comment,URL,Begin,End,ExpirationDate,ProgramID,Image,Mail FROM Programs 
                                                WHERE (ProgramID=?)
                                                        AND(StationID=(SELECT ID FROM StationIDs WHERE StationID=?)
                                                        AND ExpirationDate>?)";
						} else {
							if (!time) {
								com.CommandText = @"SELECT Title,Personality,Comment,URL,Begin,End,ExpirationDate,ProgramID,Image,Mail  FROM Programs 
                                                WHERE (Begin>=? AND Begin<?)
                                                        AND(StationID=(SELECT ID FROM StationIDs WHERE StationID=?)
                                                        AND ExpirationDate>?)";

							} else {
								com.CommandText = @"SELECT Title,Personality,Comment,URL,Begin,End,ExpirationDate,ProgramID,Image,Mail FROM Programs 
                                                WHERE (Begin<=? AND End>?)
                                                        AND(StationID=(SELECT ID FROM StationIDs WHERE StationID=?)
                                                        AND ExpirationDate>?)";
							}
						}

						// Values must follow the placeholder order: keywords, then exclusions,
						// then station key, now and today's midnight. Each word is wrapped in %
						// for a substring match.
						if (keyword != null) {
							int i = 0;
							foreach (string key in keyword) {
								com.Parameters.Add(com.CreateParameter());
								com.Parameters[i++].Value = keyword.Length > 0 ? "%" + key + "%" : "";
							}
							if (ignoreWord != null) {
								foreach (string key in ignoreWord) {
									com.Parameters.Add(com.CreateParameter());
									com.Parameters[i++].Value = keyword.Length > 0 ? "%" + key + "%" : "";
								}
							}
							com.Parameters.Add(com.CreateParameter());
							com.Parameters.Add(com.CreateParameter());
							com.Parameters.Add(com.CreateParameter());

							com.Parameters[i++].Value = sid;
							com.Parameters[i++].Value = DateTime.Now;
							com.Parameters[i++].Value = DateTime.Now.Date;
						} else if (!string.IsNullOrEmpty(programID)) {
							com.Parameters.Add(com.CreateParameter());
							com.Parameters.Add(com.CreateParameter());
							com.Parameters.Add(com.CreateParameter());

							com.Parameters[0].Value = programID;
							com.Parameters[1].Value = sid;
							com.Parameters[2].Value = DateTime.Now;
						} else {
							com.Parameters.Add(com.CreateParameter());
							com.Parameters.Add(com.CreateParameter());
							com.Parameters.Add(com.CreateParameter());
							com.Parameters.Add(com.CreateParameter());

							// Day mode binds [date.Date, next midnight). Time mode binds date to
							// both Begin<=? and End>?.
							if (!time) {
								com.Parameters[0].Value = date.Date;
								com.Parameters[1].Value = date.AddDays(1).Date;
							} else {
								com.Parameters[0].Value = date;
								com.Parameters[1].Value = date;
							}

							com.Parameters[2].Value = sid;
							com.Parameters[3].Value = DateTime.Now;
						}

						// Column indexes follow the SELECT list. Text columns may be null, while
						// the three DATE columns are cast straight to DateTime.
						using (DbDataReader dr = com.ExecuteReader()) {
							List<RadioProgram> list = new List<RadioProgram>();
							while (dr.Read()) {
								RadioProgram r = new RadioProgram();
								r.Title = dr[0] as string;
								r.Personality = dr[1] as string;
								r.Comment = dr[2] as string;
								r.URL = dr[3] as string;
								r.Begin = (DateTime)dr[4];
								r.End = (DateTime)dr[5];
								r.ExpirationDate = (DateTime)dr[6];
								r.ProgramID = dr[7] as string;
								r.Image = dr[8] as string;
								r.Mail = dr[9] as string;
								list.Add(r);
							}
							return list.ToArray();
						}
					}
				}
			} catch (DbException) { }
			return new RadioProgram[0];
		}


		/// <summary>
		/// Runs on the caller's open connection inside its own transaction. It first makes sure the
		/// station key has a StationIDs row, inserting one and reading back its ID if needed. It
		/// then inserts the programs only when the day has no matching unexpired rows, so repeated
		/// writes for a day do not duplicate them. A DbException rolls back silently; any other
		/// exception rolls back and is rethrown.
		/// </summary>
		private void WriteDatabasePrograms(DbConnection con, string sid, DateTime date, RadioProgram[] programs) {
			using (DbTransaction trans = con.BeginTransaction()) {
				try {
					using (DbCommand com = con.CreateCommand()) {
						com.Transaction = trans;
						com.CommandText = "SELECT ID FROM StationIDs WHERE StationID=?";
						com.Parameters.Add(com.CreateParameter());
						com.Parameters[0].Value = sid;
						object obj = com.ExecuteScalar();
						com.Parameters.Clear();


						if (obj == null) {
							//局IDを挿入する
							com.CommandText = "INSERT INTO StationIDs(StationID) VALUES (?)";
							com.Parameters.Add(com.CreateParameter());
							com.Parameters[0].Value = sid;
							com.ExecuteNonQuery();
							com.Parameters.Clear();


							com.CommandText = "SELECT ID FROM StationIDs WHERE StationID=?";
							com.Parameters.Add(com.CreateParameter());
							com.Parameters[0].Value = sid;
							obj = com.ExecuteScalar();
							com.Parameters.Clear();
						}


						//予定に番組は在るか
						com.CommandText = @"SELECT Count(*) FROM Programs 
                                                WHERE (Begin>=? AND Begin<?)
                                                        AND(StationID=(SELECT ID FROM StationIDs WHERE StationID=?)
                                                        AND ExpirationDate>?)";
						com.Parameters.Add(com.CreateParameter());
						com.Parameters.Add(com.CreateParameter());
						com.Parameters.Add(com.CreateParameter());
						com.Parameters.Add(com.CreateParameter());
						com.Parameters[0].Value = date.Date;
						com.Parameters[1].Value = date.AddDays(1).Date;
						com.Parameters[2].Value = sid;
						com.Parameters[3].Value = DateTime.Now.Date;

						long result = long.Parse(com.ExecuteScalar().ToString());
						com.Parameters.Clear();
						if (result == 0) {
							// Eleven parameters are created once and refilled for each program,
							// matching the eleven placeholders in the INSERT.
							com.Parameters.Add(com.CreateParameter());//0
							com.Parameters.Add(com.CreateParameter());//1
							com.Parameters.Add(com.CreateParameter());//2
							com.Parameters.Add(com.CreateParameter());//3
							com.Parameters.Add(com.CreateParameter());//4
							com.Parameters.Add(com.CreateParameter());//5
							com.Parameters.Add(com.CreateParameter());//6
							com.Parameters.Add(com.CreateParameter());//7
							com.Parameters.Add(com.CreateParameter());//8
							com.Parameters.Add(com.CreateParameter());//9
							com.Parameters.Add(com.CreateParameter());//10

							DateTime now = DateTime.Now;
							DateTime storageDate = now.Add(_cashingSpan);

							foreach (RadioProgram program in programs) {

								//(_cashingSpan期限)
								if (program.ExpirationDate < storageDate) {
									continue;
								}

								com.CommandText = @"INSERT INTO Programs(Title,Personality,Comment,URL,Begin,End,ExpirationDate,StationID,ProgramID,Image,Mail)VALUES (?,?,?,?,?,?,?,?,?,?,?)";
								com.Parameters[0].Value = program.Title;
								com.Parameters[1].Value = program.Personality;
								com.Parameters[2].Value = program.Comment;
								com.Parameters[3].Value = program.URL;
								com.Parameters[4].Value = program.Begin;
								com.Parameters[5].Value = program.End;
								com.Parameters[6].Value = program.ExpirationDate;
								// obj is the StationIDs row ID, not the station key.
								com.Parameters[7].Value = obj;
								com.Parameters[8].Value = program.ProgramID;
								com.Parameters[9].Value = program.Image;
								com.Parameters[10].Value = program.Mail;
								com.ExecuteNonQuery();
							}
						}
					}

					trans.Commit();
				} catch (DbException) {
					trans.Rollback();
				} catch (Exception) {
					trans.Rollback();
					throw;
				}
			}
		}


		/// <summary>
		/// Creates both tables and the Standard view, which pairs each program with its station
		/// key, ordered by station and then start. On a database that already has them the first
		/// CREATE fails, and the DbException rolls everything back and is swallowed, so calling
		/// this before each write leaves existing data as is.
		/// </summary>
		private void InitDB(DbConnection con) {
			using (DbTransaction trans = con.BeginTransaction()) {
				try {
					using (DbCommand com = con.CreateCommand()) {
						com.Transaction = trans;

						com.CommandText = @"CREATE TABLE StationIDs(
                                                            ID INTEGER PRIMARY KEY, 
                                                            StationID TEXT INT NOT NULL UNIQUE
                                                            )";
						com.ExecuteNonQuery();

						com.CommandText = @"CREATE TABLE Programs(
                                                            ID INTEGER PRIMARY KEY, 
                                                            Title TEXT,
                                                            Personality TEXT,
                                                            Comment TEXT,
                                                            URL TEXT,

                                                            Begin DATE NOT NULL,
                                                            End DATE NOT NULL,
                                                            ExpirationDate DATE NOT NULL,

                                                            StationID INT NOT NULL,
                                                            ProgramID TEXT,

                                                           Image TEXT,
                                                            Mail TEXT,

                                                            FOREIGN KEY(StationID) REFERENCES StationIDs(ID)
                                                            )";
						com.ExecuteNonQuery();

						com.CommandText = @"CREATE VIEW Standard AS
                                            SELECT StationIDs.StationID, Programs.Title, Programs.Begin, Programs.End,Programs.Personality, Programs.Comment, Programs.URL,  Programs.ProgramID
                                            FROM  Programs,StationIDs
                                            WHERE Programs.StationID=StationIDs.ID
                                            ORDER BY StationIDs.StationID ASC,Programs.Begin ASC";
						com.ExecuteNonQuery();
					}
					trans.Commit();
				} catch (DbException) {
					trans.Rollback();
				} catch (Exception) {
					trans.Rollback();
					throw;
				}
			}
		}


		/// <summary>
		/// 指定した番組X日のデータをクリアします。
		/// </summary>
		/// <param name="arg">ラジオ局を指すキー</param>
		public void ClearCash(string arg, DateTime date) {
			// Deletes every row of that station whose Begin falls in the given day, expired or
			// not, so the next GetPrograms for that day fetches again from the wrapped getter.
			// Database errors are ignored.
			arg = arg == null ? "" : arg;
			try {
				using (DbConnection con = this.CreateConnection()) {
					con.ConnectionString = string.Format("Data Source={0}", this.CashFileName);
					con.Open();
					using (DbTransaction trans = con.BeginTransaction()) {
						try {
							using (DbCommand com = con.CreateCommand()) {
								com.Transaction = trans;
								com.CommandText = @"DELETE FROM Programs WHERE (Begin>=? AND Begin<?)
                                                        AND(StationID=(SELECT ID FROM StationIDs WHERE StationID=?))";
								com.Parameters.Add(com.CreateParameter());
								com.Parameters.Add(com.CreateParameter());
								com.Parameters.Add(com.CreateParameter());
								com.Parameters[0].Value = date.Date;
								com.Parameters[1].Value = date.AddDays(1).Date;
								com.Parameters[2].Value = arg;
								com.ExecuteNonQuery();
								com.Parameters.Clear();
							}
							trans.Commit();
						} catch (DbException) {
							trans.Rollback();
						} catch (Exception) {
							trans.Rollback();
							throw;
						}
					}
				}
			} catch (DbException) { return; }
		}

		/// <summary>
		/// Acquires a named system mutex in the constructor, waiting with no timeout, and releases
		/// it in Dispose, so a using block holds it for its whole scope. Errors on release and
		/// close are swallowed.
		/// </summary>
		private class SafeMutex : IDisposable {
			Mutex _mutex;
			public SafeMutex(string mutexName) {
				this._mutex = new Mutex(false, mutexName);
				this._mutex.WaitOne();
			}
			public void Dispose() {
				try {
					this._mutex.ReleaseMutex();
					this._mutex.Close();
				} catch { }
			}
		}
	}
}
