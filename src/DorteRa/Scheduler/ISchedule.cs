using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using DorteRa.Core.Radio;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// スケジュールの実装。RegisterSchedule経由でスケジューラから呼ばれ、
	/// RegisterSchedule.AddNewInstanceでインスタンスを作る。
	/// </summary>
	public interface ISchedule
	{
		/// <summary>
		/// これ以上インスタンスを作らないならtrue
		/// </summary>
		bool Completed { get; }

		/// <summary>
		/// スケジュールを更新する。スケジューラのSyncRootをロックした状態で呼ばれる
		/// </summary>
		void Update(RegisterSchedule reg);

		/// <summary>
		/// 更新間隔を無視して更新する
		/// </summary>
		void ForceUpdate(RegisterSchedule reg);

		/// <summary>
		/// 非同期の更新が実行中ならtrue
		/// </summary>
		bool IsUpdating { get; }
	}

	/// <summary>
	/// 設定ファイルに保存できるスケジュール。Guidのプラグインに
	/// ParamText = Serialize() を与えてCreateSchedule()すると元に戻る。
	/// </summary>
	public interface ISchedule_Serializable : ISchedule
	{
		/// <summary>
		/// このスケジュールを作るプラグインのGuid
		/// </summary>
		Guid Guid { get; }

		/// <summary>
		/// プラグインのParamTextとして読めるテキスト
		/// </summary>
		string Serialize();

		/// <summary>
		/// インスタンスも保存する必要があるならtrue
		/// </summary>
		bool IsSaveInstance { get; }
	}

	/// <summary>
	/// スケジュールプラグイン
	/// </summary>
	public interface ISchedulePlugin
	{
		string Name { get; }
		string Description { get; }
		Guid Guid { get; }
		DialogResult ShowEditParamDialog(IWin32Window parent);
		Form CreatePropertyPage(Control parent);
		NameValueCollection Param { get; }
		string ParamText { get; set; }
		ISchedule_Serializable CreateSchedule(NameValueCollection param);
		ISchedule_Serializable CreateSchedule();
	}

	/// <summary>
	/// 放送局と番組情報を使うスケジュールプラグイン
	/// </summary>
	public interface IRadioSchedulePlugin : ISchedulePlugin
	{
		/// <summary>
		/// 選択できる放送局名
		/// </summary>
		string[] Station { get; set; }

		/// <summary>
		/// 番組情報のキャッシュ
		/// </summary>
		IRadioProgramGeterCashable Geter { get; set; }
	}
}
