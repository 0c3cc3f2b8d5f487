using System;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// ScheduleInstanceの状態。値の順に進み、戻ることはない。
	/// </summary>
	public enum ScheduleState
	{
		/// <summary>
		/// 待機。ResumeTime(開始 - MarginSecond - SuspendMarginSecond)より前
		/// </summary>
		Standby = 0,
		/// <summary>
		/// 準備中。サスペンドから復帰して開始を待っている(ResumeTimeから)
		/// </summary>
		ResumedSuspend = 1,
		/// <summary>
		/// 仮実行中。開始 - MarginSecond から開始時刻まで
		/// </summary>
		Reserve = 2,
		/// <summary>
		/// 実行中。開始時刻からCompleteTimeまで
		/// </summary>
		Running = 3,
		/// <summary>
		/// 完了
		/// </summary>
		Completed = 4,
		/// <summary>
		/// Completedの別名(RegisterScheduleがこの名前で比べる)
		/// </summary>
		Complete = Completed,
	}

	/// <summary>
	/// 曜日のフラグ。Non と None はどちらも「指定なし」。
	/// </summary>
	[Flags]
	public enum DayOfWeekFlag
	{
		Non = 0,
		None = 0,
		Sunday = 1,
		Monday = 2,
		Tuesday = 4,
		Wednesday = 8,
		Thursday = 16,
		Friday = 32,
		Saturday = 64,
	}

	/// <summary>
	/// 番組表から消えた番組のインスタンスの扱い
	/// </summary>
	public enum MissingProgramDeleteMode
	{
		/// <summary>
		/// キャンセルしない
		/// </summary>
		NoCancel,
		/// <summary>
		/// 予約待ちは完了扱いにし、予約中・録音中のものは停止する
		/// </summary>
		ActiveCancel,
		/// <summary>
		/// 予約待ちだけを完了扱いにする
		/// </summary>
		InactiveCancel,
	}

	/// <summary>
	/// 重複した予約(同じParamTextで時間が重なるインスタンス)のどちらを残すか。
	/// Scheduler.OverlapScheduleCancelがtrueのときだけ使われる。
	/// </summary>
	public enum OverlapScheduleCancelMode
	{
		/// <summary>
		/// 開始済みのインスタンスは止めない。後から開始しようとした方をキャンセルする
		/// </summary>
		NoCancel,
		/// <summary>
		/// 優先度の高いスケジュールの重複が開始するとき、開始済みの優先度の低い方を止める
		/// </summary>
		ActiveCancel,
	}
}
