/*
 * Writes AMF AAC packets out as M4A files through writers that this plugin creates, each over a
 * stream from the base class's CreateStream. Two user options, release date and podcast, are
 * edited in a dialog and kept as string pairs for saving and restoring. Each new writer receives a
 * copy of the options. ReCreateCore reuses a finished writer by cloning it onto a new stream and
 * then disposing the old one.
 */
namespace radika
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using DorteRa;
	using DorteRa.Extensions;
	using DorteRa.FileSystem;
	using DorteRa.Sound;
	using DorteRa.AAC;
	using radika.Properties;
	using System.Collections.Generic;

	/// <summary>
	/// AMFをM4Aにして出力する機能を提供します。
	/// </summary>
	[Guid("96D58D08-BF44-48ab-AB0D-48BB77739836")]
	public class AACAMF_To_M4AWriterPlugin : BaseAMFWriterPlugin, IAMFAACPacketWriterPlugin
	{
		/// <summary>
		/// リリース日を登録するかどうかを取得または設定します。
		/// </summary>
		public bool EnabledReleaseDate { get; set; }

		/// <summary>
		/// ポッドキャストに登録するかどうかを取得または設定します。
		/// </summary>
		public bool IsPodcast { get; set; }

		/// <summary>
		/// このプラグインが処理する出力形式のタイトルを取得します。
		/// </summary>
		public override string Title
		{
			get { return "M4A(MP4)"; }
		}

		/// <summary>
		/// プラグインの詳細な処理内容を表す説明を取得します。
		/// </summary>
		public override string Description
		{
			get { return "AMFパケットをM4A(MP4)ファイルとして出力します。"; }
		}

		/// <summary>
		/// 出力するデータの拡張子を取得します。
		/// </summary>
		public override string Extension
		{
			get { return ".m4a"; }
		}

		/// <summary>
		/// 既定値でインスタンスを初期化します。
		/// </summary>
		public AACAMF_To_M4AWriterPlugin()
		{}

		/// <summary>
		/// プラグインの機能を提供する<see cref="IAMFWriter"/>インターフェイスを継承したオブジェクトを作成します。
		/// </summary>
		/// <param name="outputFileName">出力先のファイル名を指定します。</param>
		/// <param name="numberDigits">出力するファイル名の番号部分の桁数を指定します。</param>
		/// <param name="idTag">
		/// 出力するデータに付けるID3タグを指定します。
		/// WAVEのように対応していない形式では、このパラメータは無視されます。
		/// </param>
		/// <returns>プラグインの機能を提供する<see cref="IAMFWriter"/>インターフェイスを継承したオブジェクト</returns>
		public override IAMFWriter Create(ref string outputFileName,
			int numberDigits, AudioTag idTag)
		{
			// CreateStream gets the file name by ref, so any change it makes is passed back to the
			// caller. The options are copied when the writer is made, so later dialog changes
			// reach only writers created afterwards.
			return new AACAMF_To_M4AWriter(
				CreateStream(ref outputFileName, numberDigits), idTag)
			{
				EnabledReleaseDate = EnabledReleaseDate,
				IsPodcast = IsPodcast
			};
		}

		/// <summary>
		/// プラグインの機能を提供する<see cref="IAMFWriter"/>インターフェイスを継承したオブジェクトを再利用して作成します。
		/// </summary>
		/// <param name="writer">使用済み<see cref="IAMFWriter"/>インターフェイスを取得します。</param>
		/// <param name="outputFileName">新しい出力先のファイル名を指定します。</param>
		/// <param name="numberDigits">出力するファイル名の番号部分の桁数を指定します。</param>
		/// <param name="idTag">
		/// 出力するデータに付けるID3タグを指定します。
		/// WAVEのように対応していない形式では、このパラメータは無視されます。
		/// </param>
		/// <returns>
		/// 処理に成功したか、または対応していない場合は<see langword="true"/>、場合によっては<see langword="false"/>。
		/// </returns>
		protected override bool ReCreateCore(ref IAMFWriter writer,
			ref string outputFileName, int numberDigits, AudioTag idTag)
		{
			if(writer == null) throw new ArgumentNullException("writer");
			var w = writer as AACAMF_To_M4AWriter;
			// A writer of any other type is not reused: false is returned before a stream is
			// created, and writer is left as it was.
			if(w == null) return false;
			// The clone is built before the old writer is disposed, and writer now points to the
			// clone instead of the disposed object.
			writer = w.Clone(CreateStream(ref outputFileName, numberDigits));
			w.Dispose();
			return true;
		}

		/// <summary>
		/// プラグインの設定を行うまたは情報を表示するホストウィンドウを指定して、
		/// ダイアログを表示します。
		/// </summary>
		/// <param name="window">ダイアログを所有するウィンドウ</param>
		/// <returns>
		/// <see cref="Form.ShowDialog()"/>の結果
		/// </returns>
		public override DialogResult ShowDialog(IWin32Window window)
		{
			// The dialog starts from the current values. Only OK copies them back. Any other
			// result leaves the settings as they were and is reported as Cancel.
			var dlg = new M4ADialog();
			dlg.EnabledReleaseDate = EnabledReleaseDate;
			dlg.IsPodcast = IsPodcast;

			if(dlg.ShowDialog(window) == DialogResult.OK)
			{
				EnabledReleaseDate = dlg.EnabledReleaseDate;
				IsPodcast = dlg.IsPodcast;
				return DialogResult.OK;
			}
			return DialogResult.Cancel;
		}

		/// <summary>
		/// プラグインの設定値を辞書形式で取得または設定します。
		/// </summary>
		/// <returns>プラグインの設定値</returns>
		protected override Dictionary<string, string> SettingParams
		{
			get
			{
				var dic = new Dictionary<string, string>();
				// The keys match those the setter reads. bool.ToString writes "True" or "False",
				// which bool.TryParse reads back.
				dic["EnabledReleaseDate"] = EnabledReleaseDate.ToString();
				dic["IsPodcast"] = IsPodcast.ToString();
				return dic;
			}
			set
			{
				// A null dictionary is treated as empty, so both options keep their values. A
				// missing key or a value that won't parse, such as "yes", also leaves that option
				// unchanged.
				if(value == null) value = new Dictionary<string, string>();
				string s;
				if(value.TryGetValue("EnabledReleaseDate", out s))
				{
					bool p = false;
					if(bool.TryParse(s, out p)) EnabledReleaseDate = p;
				}
				if(value.TryGetValue("IsPodcast", out s))
				{
					bool p = false;
					if(bool.TryParse(s, out p)) IsPodcast = p;
				}
			}
		}
	}
}
