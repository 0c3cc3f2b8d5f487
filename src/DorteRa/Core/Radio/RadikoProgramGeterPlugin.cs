/*
 * Exposes the Radiko program source as a plugin with a fixed title, description and Guid, caching
 * its results through the base class in a SQLite file prefixed "Radiko_".
 */
namespace DorteRa.Core.Radio {
	using System;
	using System.ComponentModel;
	using System.Data.Common;
	using System.Data.SQLite;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Windows.Forms;

	/// <summary>
	/// This Guid is also part of the cache file name.
	/// </summary>
	[Guid("E3646EFE-6BB4-47ee-8209-A8E0EDCFE37A")]
	public class RadikoProgramGeterPlugin : DBRadioProgramGeter, IRadioProgramGeterPlugin, IRadioProgramGeter {

		public string Title {
			get {
				return "Radiko番組";
			}
		}

		public string Description {
			get {
				return "Radikoの番組表から番組情報を取得します。";
			}
		}
		public Guid Guid {
			get {
				return this.GetType().GUID;
			}
		}

		/// <summary>
		/// Radioプログラム取得機のデフォルトのインスタンスを作成します。
		/// </summary>
		public RadikoProgramGeterPlugin() : base(new RadikoProgramGeter(), "Radiko_") { }

	}
}
