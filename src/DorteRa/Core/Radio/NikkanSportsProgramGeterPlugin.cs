/*
 * Registers the NikkanSportsProgramGeter listing as a plugin by wrapping it in DBRadioProgramGeter
 * under the prefix "Nikkan_". It exposes a fixed title and description, and takes its Guid from
 * this class's Guid attribute.
 */
using System;
using System.Windows.Forms;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// 日刊スポーツ番組情報取得プラグイン
	/// </summary>
	[System.Runtime.InteropServices.Guid("2AC6D900-B6CF-412b-B61E-6F3E5FD6B3C0")]
	public class NikkanSportsProgramGeterPlugin : DBRadioProgramGeter, IRadioProgramGeterPlugin
	{
		#region IRadioProgramGeterPlugin メンバ

		/// <summary>
		/// 名称
		/// </summary>
		public string Title
		{
			get { return "日刊スポーツ番組"; }
		}

		/// <summary>
		/// 説明
		/// </summary>
		public string Description
		{
			get { return "日刊スポーツの番組表サービスから番組情報を取得します。"; }
		}

		/// <summary>
		/// GUID
		/// </summary>
		public Guid Guid
		{
			get { return this.GetType().GUID; }
		}


		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NikkanSportsProgramGeterPlugin() : base(new NikkanSportsProgramGeter(), "Nikkan_") { }
	}
}
