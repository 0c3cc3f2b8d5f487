/*
 * Recurring schedule driven by a keyword: it periodically searches the cached program guide for
 * each getter parameter, keeps programs whose day and start time fall inside the configured
 * window, and turns each into an InstanceParam that InstanceDataUpdate registers. Searches run
 * either inline or asynchronously through delegate BeginInvoke; their results are stored in
 * _searchResult under a lock and merged into _instanceDataList on the next Update. Programs that
 * stop appearing have their instances cancelled according to DeleteMode. The schedule never
 * reports completion and does not save its instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using DorteRa.Core;
using DorteRa.Core.Radio;

namespace DorteRa.Scheduler
{
	public class KeywordRadioProgramSchedule : BaseRadioProgramSchedule, ISchedule_Serializable
	{
		#region private

		/// <summary>
		/// InstanceParamListのロック用オブジェクト
		/// </summary>
		private static object _searchGuard = new object();

		/// <summary>
		/// _searchResultのロック用オブジェクト
		/// </summary>
		private object _searchResultGuard = new object();

		/// <summary>
		/// GeterParamごとのInstanceParam
		/// </summary>
		private Dictionary<string, InstanceParamList> _instanceDataList = new Dictionary<string, InstanceParamList>();

		/// <summary>
		/// 番組検索の結果
		/// </summary>
		private Dictionary<string, RadioProgram[]> _searchResult = new Dictionary<string, RadioProgram[]>();

		/// <summary>
		/// GeterParamごとのインスタンスリスト
		/// </summary>
		private class InstanceParamList : Dictionary<string, InstanceParam>
		{
			/// <summary>
			/// 最終更新日時
			/// </summary>
			public DateTime LastUpdate { get; set; }
			public InstanceParamList(DateTime lastUpdate)
			{
				LastUpdate = lastUpdate;
			}
		}

		#endregion



		public int UpdateIntervalHours { get; set; } = 12;
		public string Keyword { get; private set; }
		public bool UseTarget { get; private set; }
		public SearchTarget SearchTarget { get; private set; }
		public string[] GeterParam { get; private set; }
		public DayOfWeekFlag Week { get; private set; }
		public TimeSpan Begin { get; private set; }
		public TimeSpan Span { get; private set; }

		/// <summary>
		/// begin and span must each lie in [0, 1 day), so 23:59:59 is the widest span accepted.
		/// </summary>
		public KeywordRadioProgramSchedule(string keyword, bool useTarget, SearchTarget target, IRadioProgramGeterCashable geter, string[] geterParam, DayOfWeekFlag week, TimeSpan begin, TimeSpan span)
			: base(geter)
		{
			if (String.IsNullOrEmpty(keyword))
			{
				throw new ArgumentNullException("keyword");
			}
			if (target == SearchTarget.None)
			{
				throw new ArgumentNullException("target");
			}
			if (geterParam == null)
			{
				throw new ArgumentNullException("geterParam");
			}
			if (week == DayOfWeekFlag.None)
			{
				throw new ArgumentNullException("week");
			}
			if (begin.TotalMilliseconds < 0 || begin.TotalDays >= 1)
			{
				throw new ArgumentOutOfRangeException("begin");
			}
			if (span.TotalMilliseconds < 0 || span.TotalDays >= 1)
			{
				throw new ArgumentOutOfRangeException("span");
			}

			Keyword = keyword;
			UseTarget = useTarget;
			SearchTarget = target;
			GeterParam = geterParam;
			Week = week;
			Begin = begin;
			Span = span;

			// Each distinct parameter gets a list stamped DateTime.MinValue, so the first Update
			// finds its interval elapsed and searches at once; duplicate parameters are skipped.
			foreach (string param in GeterParam)
			{
				if (!((IDictionary<string, InstanceParamList>)_instanceDataList).ContainsKey(param))
				{
					((IDictionary<string, InstanceParamList>)_instanceDataList).Add(param, new InstanceParamList(DateTime.MinValue));
				}
			}
			// GeterParamが空なら""で1つ
			if (_instanceDataList.Count == 0)
			{
				((IDictionary<string, InstanceParamList>)_instanceDataList).Add("", new InstanceParamList(DateTime.MinValue));
			}
		}

		public override bool Completed
		{
			get
			{
				return false;
			}
		}

		public override void Update(RegisterSchedule reg)
		{
			Update(reg, false);
		}

		/// <summary>
		/// Resetting LastUpdate and each instance's last check and cached program forces a new
		/// search and a fresh lookup; since the search runs asynchronously here, its results are
		/// merged only by a later Update.
		/// </summary>
		public override void ForceUpdate(RegisterSchedule reg)
		{
			foreach (KeyValuePair<string, InstanceParamList> kvp in _instanceDataList)
			{
				//検索間隔を無視してすべてのパラメータで番組検索を行う
				kvp.Value.LastUpdate = DateTime.MinValue;
				foreach (KeyValuePair<string, InstanceParam> insp in kvp.Value)
				{
					//更新間隔を無視して強制更新
					insp.Value._lastCheck = DateTime.MinValue;
					insp.Value._program = null;
				}
			}
			Update(reg, false);
		}

		/// <summary>
		/// Returns true only when every InstanceDataUpdate call succeeded and no result ended at a
		/// failure marker; with sync true the search runs on the calling thread, so its results are
		/// merged in this same call.
		/// </summary>
		public bool Update(RegisterSchedule reg, bool sync)
		{
			RemoveCompleteResult();
			bool ret = false;
			ClearCompletedInstance(reg);

			foreach (KeyValuePair<string, InstanceParamList> kvp in _instanceDataList)
			{
				// Example: with the default 12 hours, a list searched 13 hours ago is searched
				// again, while one searched 11 hours ago is not.
				if (UpdateIntervalHours < (DateTime.Now - kvp.Value.LastUpdate).TotalHours)
				{
					// Stamping before the search starts keeps a second Update from launching the
					// same search while the first is still running.
					kvp.Value.LastUpdate = DateTime.Now;
					if (sync)
					{
						Search(kvp.Key);
					}
					else
					{
						lock (_threadList)
						{
							_threadList.Add(((ParameterizedThreadStart)Search).BeginInvoke(kvp.Key, null, null));
						}
					}
				}
			}

			//番組情報の探索はスレッドで行われるのでここでダウンロードが完了しているとは限らない
			{
				Dictionary<string, RadioProgram[]> searchResult;
				lock (_searchResultGuard)
				{
					// Swapping in an empty dictionary under the lock lets search threads keep
					// publishing while this thread merges the taken results without holding the
					// lock.
					searchResult = _searchResult;
					_searchResult = new Dictionary<string, RadioProgram[]>();
				}
				foreach (KeyValuePair<string, RadioProgram[]> kvp in searchResult)
				{
					if (kvp.Value != null)
					{
						// prev holds the entries from the last merge; entries found again move to
						// next, and whatever remains in prev counts as gone.
						InstanceParamList prev = _instanceDataList[kvp.Key];
						InstanceParamList next = new InstanceParamList(DateTime.Now);

						foreach (RadioProgram rp in kvp.Value)
						{
							if (rp.ProgramID == null)
							{
								// Search keeps only programs with an ID, so this branch handles
								// the dummy entry it adds when the getter throws. If the failure
								// date is no later than tomorrow, LastUpdate is set back by
								// UpdateIntervalHours minus 5 minutes (now minus 11:55 with 12
								// hours), so the interval check passes again about 5 minutes
								// later.
								ret = true;
								//IDが不明
								if (rp.Begin <= DateTime.Now.Date.AddDays(1))
								{
									//UpdateIntervalに従う
									next.LastUpdate = DateTime.Now.AddHours(-UpdateIntervalHours).AddMinutes(5); //5分後に再取得するように
								}
								// Entries whose original program starts on or after the failure
								// date are carried over rather than cancelled, because that part
								// of the guide was not searched; iterating a copy allows removal
								// from prev.
								Dictionary<string, InstanceParam> del = new Dictionary<string, InstanceParam>(prev);
								foreach (KeyValuePair<string, InstanceParam> p in del)
								{
									if (p.Value.OriginalProgram.Begin.Date >= rp.Begin)
									{
										//時間以降のデータを移動
										next.Add(p.Key, p.Value);
										prev.Remove(p.Key);
									}
								}
								break;
							}

							//検索された番組
							string id = kvp.Key + rp.ProgramID;
							// Keys are the getter parameter joined with ProgramID, the same keys
							// Search builds, so one program found under two parameters stays as
							// two entries.
							if (prev.ContainsKey(id))
							{
								//前と同じ番組
								next.Add(id, prev[id]);
								prev.Remove(id);
							}
							else
							{
								//初めて見る番組
								next.Add(id, new InstanceParam(rp, kvp.Key));
							}
						}
						//残った番組は何かが変ってしまったのでdelに従って処理
						foreach (KeyValuePair<string, InstanceParam> p in prev)
						{
							ScheduleInstance ins = p.Value._instance;
							if (ins != null)
							{
								switch (DeleteMode)
								{
									case MissingProgramDeleteMode.NoCancel:
										break;
									case MissingProgramDeleteMode.InactiveCancel:
										if (ins.IsActive) break;
										ins.Complete();
										break;
									case MissingProgramDeleteMode.ActiveCancel:
										if (ins.IsActive)
										{
											//予約中、録音中
											ins.Stop();
										}
										else
										{
											//予約待ち
											ins.Complete();
										}
										break;
								}
							}
						}
						// Remove followed by Add replaces this key's list; entries left in prev
						// are dropped along with it.
						_instanceDataList.Remove(kvp.Key);
						_instanceDataList.Add(kvp.Key, next);
					}
				}

				//すべての番組を予約に追加する
				foreach (KeyValuePair<string, InstanceParamList> kvp in _instanceDataList)
				{
					foreach (KeyValuePair<string, InstanceParam> insp in kvp.Value)
					{
						// Every known program, whether new or kept, goes through
						// InstanceDataUpdate on each call, and any false result makes Update
						// return false.
						ret |= !InstanceDataUpdate(reg, insp.Value, sync);
					}
				}
				return !ret;
			}
		}

		/// <summary>
		/// 番組を探索する
		/// </summary>
		/// <param name="paramObject"></param>
		private void Search(object paramObject)
		{
			//検索はシリアルに
			lock (_searchGuard)
			{
				string getterParam = paramObject as string; //key

				Dictionary<string, RadioProgram> searchResult = new Dictionary<string, RadioProgram>();
				DateTime begin = DateTime.Now.Date;
				try
				{
					//今日から作った分だけ検索
					for (int i = 0; i != CashingDays; i++)
					{
						// Searches one date at a time, starting today and running for CashingDays
						// days.
						foreach (RadioProgram program in Geter.SearchCashKeyword(getterParam, Keyword, SearchTarget, begin))
						{
							if (!String.IsNullOrEmpty(program.ProgramID)) //IDが無い番組は無視
							{
								DayOfWeekFlag th = program.DayOfWeek.ToDayOfWeekFlag();

								//曜日チェック
								if ((Week & th) != 0)
								{
									//Begin <= X <= Begin + Span
									//|---...---X------|
									//Begin           Begin + Span
									bool flag = false;
									// Example: with Begin 22:00 and Span 4:00, a program at 23:30
									// passes this check. The second check anchors the window on
									// the previous day, so a program at 01:30 (inside 22:00 to
									// 02:00) is also accepted.
									if (program.Begin.Date + Begin <= program.Begin && program.Begin.Date + Begin + Span >= program.Begin)
									{
										flag = true;
									}
									//深夜は次の日も見る
									//例)3-9 25:25
									if (program.Begin.Date.AddDays(-1) + Begin <= program.Begin &&
										program.Begin.Date.AddDays(-1) + Begin + Span >= program.Begin)
									{
										flag = true;
									}

									//時間チェックした結果
									if (flag)
									{
										//getterParam + IDをKeyにしてあったもの場合は追加しない
										string id = getterParam + program.ProgramID;
										// A program found again on a later day keeps its first
										// entry.
										if (!((IDictionary<string, RadioProgram>)searchResult).ContainsKey(id))
										{
											((IDictionary<string, RadioProgram>)searchResult).Add(id, program);
										}
									}
								}
							}
						}
						begin = begin.AddDays(1);
					}
					lock (_searchResultGuard)
					{
						_searchResult[getterParam] = new List<RadioProgram>(((IDictionary<string, RadioProgram>)searchResult).Values).ToArray();
					}
				}
				catch (RadioProgramGeterException)
				{
					((IDictionary<string, RadioProgram>)searchResult).Add("", new RadioProgram { Begin = begin }); //ダミーの番組での検索にかかわらず
					// On failure, the programs found so far are published together with a dummy
					// dated at the failing day, so Update keeps entries from that day on instead
					// of cancelling them.
					lock (_searchResultGuard)
					{
						_searchResult[getterParam] = new List<RadioProgram>(((IDictionary<string, RadioProgram>)searchResult).Values).ToArray();
					}
				}
			}
		}

		public Guid Guid
		{
			get { return typeof(KeywordRadioProgramSchedulePlugin).GUID; }
		}

		/// <summary>
		/// Writes the same keys that KeywordRadioProgramSchedulePlugin.CreateSchedule reads;
		/// "target" repeats once per non-empty parameter.
		/// </summary>
		public string Serialize()
		{
			//SaveInstanceがfalseなのでProgramIDを保存する必要はない
			NameValueCollection pd = new NameValueCollection();
			pd.Add("keyword", Keyword);
			foreach (string param in GeterParam)
			{
				if (!String.IsNullOrEmpty(param))
				{
					pd.Add("target", param);
				}
			}
			pd.Add("usetarget", UseTarget.ToString());
			pd.Add("searchtarget", SearchTarget.ToString());
			pd.Add("week", Week.ToString());
			pd.Add("begin", Begin.ToString());
			pd.Add("span", Span.ToString());

			return PluginSetting.ParamToParamText("ScheduleSetting", pd);
		}

		public bool IsSaveInstance
		{
			get { return false; }
		}
	}
}
