using System;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// Radiko番組の局を選ぶダイアログです。
	/// </summary>
	/// <remarks>
	/// [引数]
	/// 局ID,エリア番号 (例: TBS,13)
	/// </remarks>
	public class RadikoDialog : StationIDInputDialog
	{
		/// <summary>
		/// Each preset ID is the station ID and the area number joined by a comma, as the input box
		/// expects.
		/// </summary>
		public RadikoDialog()
			: base("Radikoの局の選択", "局ID,エリア", new PresetItem[] {
				new PresetItem("TBSラジオ", "TBS,13"),
				new PresetItem("文化放送", "QRR,13"),
				new PresetItem("ニッポン放送", "LFR,13"),
				new PresetItem("Inter-FM", "INT,13"),
				new PresetItem("TOKYO FM", "FMT,13"),
				new PresetItem("J-WAVE", "FMJ,13"),
			})
		{
		}

		/// <summary>
		/// 入力された局の引数("局ID,エリア番号")を取得または設定します。
		/// </summary>
		public string SelectID
		{
			get { return this.InputText; }
			set { this.InputText = value; }
		}
	}
}
