using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace DorteRa.Controls
{
	/// <summary>
	/// ファイル名、パス、拡張子に使えない文字を入力させないTextBox
	/// </summary>
	public class FileNameTextBox : TextBox
	{
		/// <summary>
		/// 入力する文字列の種類
		/// </summary>
		public enum InputMode
		{
			/// <summary>
			/// ファイル名。区切り文字も入力できない
			/// </summary>
			FileName,
			/// <summary>
			/// パス。区切り文字は入力できる
			/// </summary>
			Path,
			/// <summary>
			/// 拡張子。空白も入力できない
			/// </summary>
			Extension,
		}

		InputMode _textInputMode = InputMode.FileName;

		/// <summary>
		/// FileNameTextBoxクラスの新しいインスタンスを初期化する
		/// </summary>
		public FileNameTextBox()
			: base()
		{
		}

		/// <summary>
		/// 入力する文字列の種類
		/// </summary>
		[Category("FileNameTextBox"), DefaultValue(InputMode.FileName)]
		public InputMode TextInputMode
		{
			get { return this._textInputMode; }
			set { this._textInputMode = value; }
		}

		/// <summary>
		/// 文字を入力できるか
		/// </summary>
		bool IsValidChar(char c)
		{
			switch (this._textInputMode)
			{
				case InputMode.Path:
					return Array.IndexOf(System.IO.Path.GetInvalidPathChars(), c) < 0;
				case InputMode.Extension:
					return !char.IsWhiteSpace(c) && Array.IndexOf(System.IO.Path.GetInvalidFileNameChars(), c) < 0;
				default:
					return Array.IndexOf(System.IO.Path.GetInvalidFileNameChars(), c) < 0;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// Control keys (backspace, Ctrl+V ...) go through; typed characters that the mode
			// does not allow are dropped.
			if (!char.IsControl(e.KeyChar) && !this.IsValidChar(e.KeyChar))
			{
				e.Handled = true;
				return;
			}
			base.OnKeyPress(e);
		}

		const int WM_PASTE = 0x0302;

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_PASTE && Clipboard.ContainsText())
			{
				// Pasted text loses the characters the mode does not allow.
				var sb = new System.Text.StringBuilder();
				foreach (char c in Clipboard.GetText())
				{
					if (this.IsValidChar(c) && (this.Multiline || (c != '\r' && c != '\n'))) sb.Append(c);
				}
				this.SelectedText = sb.ToString();
				return;
			}
			base.WndProc(ref m);
		}
	}
}
