/*
 * Plugin wrapper that hands a MufiProgramGeter and the string "Mufi_" to DBRadioProgramGeter. It
 * also supplies the name, description and fixed Guid that IRadioProgramGeterPlugin requires.
 */
using System;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// Mufi番組情報を取得するためのプラグイン
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("DD374813-A228-4be7-9D55-892729E9E601")]
	public class MufiProgramGeterPlugin : DBRadioProgramGeter, IRadioProgramGeterPlugin
	{
		#region IRadioProgramGeterPlugin メンバ

		/// <summary>
		/// プラグインの名前
		/// </summary>
		public string Title
		{
			get { return "Mufi番組"; }
		}

		/// <summary>
		/// プラグインの説明
		/// </summary>
		public string Description
		{
			get { return "Mufiサービスから番組情報を取得します。"; }
		}

		#endregion

		#region IRadioProgramGeter メンバ


		/// <summary>
		/// プラグインの識別ID。インストールしたDLLをアンインストールしてから新規のDLLをインストールしてもこのIDは残る。
		/// </summary>
		public Guid Guid
		{
			// GetType().GUID reads the GuidAttribute on this class, so the identifier stays the
			// same across builds and reinstalls.
			get { return this.GetType().GUID; }
		}



		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public MufiProgramGeterPlugin()
			: base(new MufiProgramGeter(), "Mufi_")
		{

		}








		#endregion

	}
}
