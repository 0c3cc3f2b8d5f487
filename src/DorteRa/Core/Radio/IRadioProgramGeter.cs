using System;
using System.Windows.Forms;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// ラジオ番組の情報を取得するオブジェクトを表します。
	/// </summary>
	public interface IRadioProgramGeter
	{
		/// <summary>
		/// 指定したラジオ局の、指定した日に始まる番組の一覧を取得します。
		/// </summary>
		/// <param name="arg">ラジオ局を指す引数（取得機ごとの書式）</param>
		/// <param name="date">取得する日（時刻は無視されます）</param>
		/// <exception cref="RadioProgramGeterException">情報の取得に失敗しました</exception>
		RadioProgram[] GetPrograms(string arg, DateTime date);

		/// <summary>
		/// 指定したラジオ局で指定した日時に放送している番組を取得します。
		/// </summary>
		/// <returns>番組。見つからない場合はnull。</returns>
		/// <exception cref="RadioProgramGeterException">情報の取得に失敗しました</exception>
		RadioProgram GetProgram(string arg, DateTime date);

		/// <summary>
		/// ラジオ局の引数を編集するダイアログを表示します。
		/// </summary>
		/// <param name="dialogOwner">ダイアログの親</param>
		/// <param name="arg">現在の引数（nullを許容）</param>
		/// <returns>編集後の引数。キャンセルされた場合は元の引数。</returns>
		string EditRadioStation(IWin32Window dialogOwner, string arg);
	}

	/// <summary>
	/// プラグインとして読み込まれるラジオ番組取得機を表します。
	/// </summary>
	public interface IRadioProgramGeterPlugin : IRadioProgramGeter
	{
		/// <summary>
		/// プラグインの名前を取得します。
		/// </summary>
		string Title { get; }

		/// <summary>
		/// プラグインの説明を取得します。
		/// </summary>
		string Description { get; }

		/// <summary>
		/// プラグインを識別するGUIDを取得します。
		/// </summary>
		Guid Guid { get; }
	}

	/// <summary>
	/// 取得した番組をキャッシュし、キャッシュを検索できるラジオ番組取得機を表します。
	/// </summary>
	public interface IRadioProgramGeterCashable
	{
		/// <summary>
		/// 指定したラジオ局の指定した日のキャッシュを消去します。
		/// </summary>
		void ClearCash(string arg, DateTime date);

		/// <summary>
		/// 今日から指定した日数の番組から番組IDの一致する番組を検索します。
		/// </summary>
		/// <returns>番組。見つからない場合はnull。</returns>
		RadioProgram SearchCashID(string arg, string programID, int day);

		/// <summary>
		/// 指定した日の番組からキーワードを含む番組を検索します。
		/// </summary>
		RadioProgram[] SearchCashKeyword(string arg, string keyword, SearchTarget target, DateTime day);
	}

	/// <summary>
	/// キーワード検索の対象です。
	/// </summary>
	[Flags]
	public enum SearchTarget
	{
		/// <summary>対象なし</summary>
		Non = 0,
		/// <summary>対象なし（Nonの別名）</summary>
		None = 0,
		/// <summary>番組名</summary>
		Title = 1,
		/// <summary>パーソナリティー</summary>
		Personality = 2,
		/// <summary>番組の説明</summary>
		Comment = 4,
		/// <summary>すべて</summary>
		Full = Title | Personality | Comment,
	}

	/// <summary>
	/// 番組についてのイベントを処理するメソッドを表します。
	/// </summary>
	public delegate void RadioProgramEventHandler(object sender, RadioProgramEventArgs e);

	/// <summary>
	/// スケジュールについてのイベントを処理するメソッドを表します。
	/// </summary>
	public delegate void RadioScheduleEventHandler(object sender, RadioScheduleEventArgs e);
}
