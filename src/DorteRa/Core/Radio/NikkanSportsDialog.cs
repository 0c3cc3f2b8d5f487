using System;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// 日刊スポーツ番組表の局を選ぶダイアログです。
	/// </summary>
	/// <remarks>
	/// [引数]
	/// 日刊スポーツ番組表の局番号 (4桁, 例: 0054)
	/// </remarks>
	public class NikkanSportsDialog : StationIDInputDialog
	{
		/// <summary>
		/// IDs are four-digit strings whose leading zeros must be kept. Typing one exactly selects
		/// its preset.
		/// </summary>
		public NikkanSportsDialog()
			: base("日刊スポーツ局IDの選択", "局ID", new PresetItem[] {
				new PresetItem("TBSラジオ", "0054"),
				new PresetItem("文化放送", "0055"),
				new PresetItem("ニッポン放送", "0056"),
				new PresetItem("TOKYO FM", "0058"),
				new PresetItem("ラジオ日本", "0060"),
				new PresetItem("放送大学", "0063"),
				new PresetItem("FMヨコハマ", "0068"),
				new PresetItem("J-WAVE", "0073"),
				new PresetItem("NACK5", "0075"),
				new PresetItem("BayFM", "0076"),
				new PresetItem("Inter-FM", "0078"),
			})
		{
		}

		/// <summary>
		/// 入力された局IDを取得または設定します。
		/// </summary>
		public string SelectID
		{
			get { return this.InputText; }
			set { this.InputText = value; }
		}
	}
}
