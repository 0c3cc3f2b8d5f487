using System;
using System.Collections.Generic;
using DorteRa.Core.Radio;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// 番組ID(番組情報のキャッシュ)からインスタンスを作るスケジュールの基底クラス。
	/// InstanceParamごとに番組情報を時々取り直し、開始時間・長さの変化をインスタンスに反映する。
	/// </summary>
	public abstract class BaseRadioProgramSchedule : ISchedule
	{
		/// <summary>
		/// 番組ごとの状態
		/// </summary>
		public class InstanceParam
		{
			/// <summary>
			/// 番組ID
			/// </summary>
			public string ProgramID { get; private set; }

			/// <summary>
			/// 番組情報取得のパラメータ(放送局など)
			/// </summary>
			public string GeterParam { get; private set; }

			/// <summary>
			/// 見つけたときの番組情報。IDだけで作ったときはnull
			/// </summary>
			public RadioProgram OriginalProgram { get; private set; }

			/// <summary>
			/// 最新の番組情報(取り直したもの、無ければOriginalProgram)
			/// </summary>
			public RadioProgram Program
			{
				// A fetch that finds nothing leaves _program unchanged, so the last known program
				// stays in use.
				get { return _program ?? OriginalProgram; }
			}

			/// <summary>
			/// 最後に番組情報を取りに行った時刻
			/// </summary>
			internal DateTime _lastCheck = DateTime.MinValue;

			/// <summary>
			/// 取り直した番組情報
			/// </summary>
			internal RadioProgram _program;

			/// <summary>
			/// この番組のインスタンス
			/// </summary>
			internal ScheduleInstance _instance;

			internal bool _completed;

			/// <summary>
			/// 番組情報を取得中
			/// </summary>
			internal bool _fetching;

			/// <summary>
			/// 最後の取得が失敗した(例外、または見つからなかった)
			/// </summary>
			internal bool _failed;

			public InstanceParam(string id, string geterParam, bool completed)
			{
				if (String.IsNullOrEmpty(id))
				{
					throw new ArgumentNullException("id");
				}
				ProgramID = id;
				GeterParam = geterParam;
				_completed = completed;
			}

			public InstanceParam(RadioProgram program, string geterParam)
			{
				if (program == null)
				{
					throw new ArgumentNullException("program");
				}
				if (String.IsNullOrEmpty(program.ProgramID))
				{
					throw new ArgumentException("ProgramIDがありません。", "program");
				}
				ProgramID = program.ProgramID;
				GeterParam = geterParam;
				OriginalProgram = program;
				// A program supplied now counts as just checked, so the first refetch waits
				// CheckInterval. An ID-only param keeps MinValue and has no program, so it is
				// fetched on the first update.
				_lastCheck = DateTime.Now;
			}
		}

		/// <summary>
		/// 番組表から消えた番組の扱い
		/// </summary>
		public static MissingProgramDeleteMode DeleteMode { get; set; } = MissingProgramDeleteMode.NoCancel;

		/// <summary>
		/// 番組情報を検索する日数(今日から)
		/// </summary>
		public static int CashingDays { get; set; } = 7;

		/// <summary>
		/// 番組情報を取り直す間隔
		/// </summary>
		private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(30);

		/// <summary>
		/// 予約待ち・実行中、または取得に失敗したときに取り直す間隔
		/// </summary>
		private static readonly TimeSpan ShortCheckInterval = TimeSpan.FromMinutes(5);

		/// <summary>
		/// 非同期の処理(BeginInvokeの結果)
		/// </summary>
		protected List<IAsyncResult> _threadList = new List<IAsyncResult>();

		/// <summary>
		/// 番組情報のキャッシュ
		/// </summary>
		public IRadioProgramGeterCashable Geter { get; private set; }

		protected BaseRadioProgramSchedule(IRadioProgramGeterCashable geter)
		{
			if (geter == null)
			{
				throw new ArgumentNullException("geter");
			}
			Geter = geter;
		}

		#region ISchedule メンバ

		public abstract bool Completed { get; }

		public abstract void Update(RegisterSchedule reg);

		public abstract void ForceUpdate(RegisterSchedule reg);

		/// <summary>
		/// 非同期の処理が残っていればtrue
		/// </summary>
		public virtual bool IsUpdating
		{
			get
			{
				lock (_threadList)
				{
					foreach (IAsyncResult r in _threadList)
					{
						if (!r.IsCompleted)
						{
							return true;
						}
					}
					return false;
				}
			}
		}

		#endregion

		/// <summary>
		/// 終わった非同期の処理を_threadListから除く
		/// </summary>
		protected void RemoveCompleteResult()
		{
			lock (_threadList)
			{
				_threadList.RemoveAll(x => x.IsCompleted);
			}
		}

		/// <summary>
		/// 完了したインスタンスをregから除く
		/// </summary>
		protected ScheduleInstance[] ClearCompletedInstance(RegisterSchedule reg)
		{
			if (reg == null)
			{
				throw new ArgumentNullException("reg");
			}
			return reg.ClearCompletedInstance();
		}

		/// <summary>
		/// 番組情報を取り直す(必要なら)、インスタンスを作るか開始時間・長さを合わせる。
		/// </summary>
		/// <param name="sync">trueなら番組情報をこのスレッドで取る。falseならスレッドプールで取り、次の呼び出しで反映する</param>
		/// <returns>最後の番組情報の取得が成功していればtrue</returns>
		protected bool InstanceDataUpdate(RegisterSchedule reg, InstanceParam param, bool sync)
		{
			if (reg == null)
			{
				throw new ArgumentNullException("reg");
			}
			if (param == null)
			{
				throw new ArgumentNullException("param");
			}

			DateTime now = DateTime.Now;
			bool fetch = false;
			lock (param)
			{
				// Once set, _completed is never cleared here, and the param is no longer checked.
				if (param._completed)
				{
					return true;
				}
				ScheduleInstance ins = param._instance;
				if (ins != null)
				{
					if (ins.State == ScheduleState.Completed)
					{
						// 実行し終わった(またはキャンセルされた)
						param._completed = true;
						return true;
					}
					bool listed;
					lock (reg.SyncObject)
					{
						// An instance missing from reg is done if its time has passed. Otherwise
						// it is dropped and recreated by ApplyProgram.
						listed = reg.InstanceList.Contains(ins);
					}
					if (!listed)
					{
						if (now >= ins.CompleteTime)
						{
							param._completed = true;
							return true;
						}
						param._instance = null;
					}
				}

				if (!param._fetching)
				{
					// A normal refetch comes after 30 minutes, or after 5 minutes if the last
					// fetch failed or the instance is active. With no program and no failure yet
					// it is immediate. For example, an unknown ID is fetched at once and then
					// retried every 5 minutes.
					TimeSpan interval = CheckInterval;
					if (param._failed || (param._instance != null && param._instance.IsActive))
					{
						interval = ShortCheckInterval;
					}
					if (param.Program == null && !param._failed)
					{
						interval = TimeSpan.Zero;
					}
					if (now - param._lastCheck >= interval)
					{
						// Both fields are set under the lock, so concurrent calls cannot start a
						// second fetch for the same param.
						param._lastCheck = now;
						param._fetching = true;
						fetch = true;
					}
				}
			}

			if (fetch)
			{
				if (sync)
				{
					Fetch(param);
				}
				else
				{
					lock (_threadList)
					{
						// The result is applied on a later call. The IAsyncResult is kept so
						// IsUpdating reports the pending fetch.
						_threadList.Add(((Action<InstanceParam>)Fetch).BeginInvoke(param, null, null));
					}
				}
			}

			// The fetch runs outside the lock. In sync mode its result is applied in this same
			// call.
			lock (param)
			{
				RadioProgram p = param.Program;
				if (p != null && !param._completed)
				{
					ApplyProgram(reg, param, p);
				}
				// This stays false while the last fetch failed, even though an older program may
				// still be applied.
				return !param._failed;
			}
		}

		/// <summary>
		/// キャッシュから番組を探す
		/// </summary>
		private void Fetch(InstanceParam param)
		{
			RadioProgram p = null;
			bool failed;
			try
			{
				p = Geter.SearchCashID(param.GeterParam, param.ProgramID, CashingDays);
				// A program that is not found counts as a failure, the same as a
				// RadioProgramGeterException.
				failed = p == null;
			}
			catch (RadioProgramGeterException)
			{
				failed = true;
			}
			lock (param)
			{
				if (p != null)
				{
					// A failed fetch keeps the earlier program rather than clearing it.
					param._program = p;
				}
				param._failed = failed;
				param._fetching = false;
			}
		}

		/// <summary>
		/// 番組情報をインスタンスに反映する。paramをロックして呼ぶ
		/// </summary>
		private void ApplyProgram(RegisterSchedule reg, InstanceParam param, RadioProgram p)
		{
			// An End before Begin is clamped to length zero.
			TimeSpan length = p.End - p.Begin;
			if (length.Ticks < 0)
			{
				length = TimeSpan.Zero;
			}
			ScheduleInstance ins = param._instance;
			if (ins == null)
			{
				// A null return means the program is already over, and it is marked completed.
				ins = reg.AddNewInstance(p.Title, p.Begin, length, param.ProgramID);
				if (ins == null)
				{
					// もう終わっている番組
					param._completed = true;
					return;
				}
				ins.Param = param;
				param._instance = ins;
				return;
			}

			lock (ins.SyncObject)
			{
				if (ins.State == ScheduleState.Completed)
				{
					return;
				}
				if (!String.IsNullOrEmpty(p.Title))
				{
					ins.Name = p.Title;
				}
				// Before start, both the time and the length follow the program. After start,
				// ScheduleTime stays fixed and only the end moves. For example, a start of 10:00
				// with p.End 11:30 gives 1:30. An end before the start is ignored.
				if (!ins.IsStart)
				{
					ins.ScheduleTime = p.Begin;
					ins.Length = length;
				}
				else
				{
					// 開始済みなら終了時刻だけ合わせる(延長など)
					TimeSpan l = p.End - ins.ScheduleTime;
					if (l.Ticks >= 0)
					{
						ins.Length = l;
					}
				}
			}
		}
	}
}
