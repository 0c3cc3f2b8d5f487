using System;
using System.Text;
using System.Windows.Forms;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// ラジオ番組取得機の基本クラスです。
	/// </summary>
	public abstract class BaseRadioProgramGeter : IRadioProgramGeter
	{
		/// <summary>
		/// 指定したラジオ局の、指定した日に始まる番組の一覧を取得します。
		/// </summary>
		/// <exception cref="RadioProgramGeterException">情報の取得に失敗しました</exception>
		public abstract RadioProgram[] GetPrograms(string arg, DateTime date);

		/// <summary>
		/// ラジオ局の引数を編集するダイアログを表示します。
		/// </summary>
		public abstract string EditRadioStation(IWin32Window dialogOwner, string arg);

		/// <summary>
		/// 指定した日時に放送している番組を取得します。
		/// </summary>
		/// <returns>番組。見つからない場合はnull。</returns>
		/// <exception cref="RadioProgramGeterException">情報の取得に失敗しました</exception>
		public virtual RadioProgram GetProgram(string arg, DateTime date)
		{
			// A program that starts before midnight can run past it, so the previous day's list
			// is checked after the day's own.
			foreach (RadioProgram prog in this.GetPrograms(arg, date))
			{
				if (date >= prog.Begin && date < prog.End)
				{
					return prog;
				}
			}
			foreach (RadioProgram prog in this.GetPrograms(arg, date.AddDays(-1)))
			{
				if (date >= prog.Begin && date < prog.End)
				{
					return prog;
				}
			}
			return null;
		}

		/// <summary>
		/// 全角の英数字を半角の英数字に変換します。
		/// </summary>
		/// <param name="text">変換する文字列（nullを許容）</param>
		/// <returns>変換した文字列。textがnullの場合はnull。</returns>
		public static string ToNarrow(string text)
		{
			if (string.IsNullOrEmpty(text)) return text;

			StringBuilder sb = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				// Ａ-Ｚ, ａ-ｚ and ０-９ sit 0xFEE0 above their ASCII forms.
				if ((c >= 'Ａ' && c <= 'Ｚ') || (c >= 'ａ' && c <= 'ｚ') || (c >= '０' && c <= '９'))
				{
					sb.Append((char)(c - 0xFEE0));
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}
