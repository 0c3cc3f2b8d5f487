using System;

namespace DorteRa.Core.Radio.IRadioProgramGeterDialog
{
	/// <summary>
	/// NHK番組情報の取得先（地域とチャンネル）を指定するダイアログです。
	/// </summary>
	/// <remarks>
	/// [引数]
	/// 既定のコンストラクタ: 地域番号,チャンネル番号 (NHK番組情報(HTML), 例: 130,5)
	/// NHK番組情報(XML): netr1, netr2, netfm
	/// </remarks>
	public class NHKDialog : StationIDInputDialog
	{
		/// <summary>
		/// NHK番組情報(HTML)の引数("地域番号,チャンネル番号")を入力するダイアログを初期化します。
		/// </summary>
		public NHKDialog()
			: base("NHK番組情報の設定", "地域,チャンネル", new PresetItem[] {
				// The same values the setup wizard writes for the three NHK stations.
				new PresetItem("ラジオ第1", "1,5"),
				new PresetItem("ラジオ第2", "1,6"),
				new PresetItem("NHK-FM", "1,7"),
			})
		{
		}

		/// <summary>
		/// 定義済みの項目を指定してダイアログを初期化します。
		/// </summary>
		/// <param name="label">入力欄の名前</param>
		/// <param name="presets">定義済みの項目。要素ごとに { 名前, 引数 } です。</param>
		public NHKDialog(string label, string[][] presets)
			: base("NHK番組情報の設定", label, Array.ConvertAll(presets ?? new string[0][], x => new PresetItem(x[0], x[1])))
		{
		}

		/// <summary>
		/// 入力された引数を取得または設定します。
		/// </summary>
		public string GeterArgText
		{
			get { return this.InputText; }
			set { this.InputText = value; }
		}
	}
}
