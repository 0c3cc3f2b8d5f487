using System;
using System.Windows.Forms;

namespace DorteRa.Controls
{
	/// <summary>
	/// 書式(マクロ)を入力するTextBox
	/// </summary>
	public class FormTextBox : TextBox
	{
		/// <summary>
		/// FormTextBoxクラスの新しいインスタンスを初期化する
		/// </summary>
		public FormTextBox()
			: base()
		{
		}
	}
}
