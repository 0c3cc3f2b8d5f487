using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRa.Controls
{
	/// <summary>
	/// ツールチップのクラスです。
	/// </summary>
	public class ToolTipTextBox : IDisposable
	{
		#region プロパティ

		/// <summary>
		/// ツールチップのタイトルを取得・設定します
		/// </summary>
		public string Title
		{
			get { return this._tooltip.ToolTipTitle; }
			set { this._tooltip.ToolTipTitle = value; }
		}

		/// <summary>
		/// ツールチップの内容を取得・設定します
		/// </summary>
		public string Text
		{
			get { return this._tooltip.ToolTipText; }
			set { this._tooltip.ToolTipText = value; }
		}

		/// <summary>
		/// ツールチップに表示する画像を取得・設定します。
		/// </summary>
		public Image Image
		{
			get { return this._tooltip.ToolTipImage; }
			set { this._tooltip.ToolTipImage = value; }
		}

		/// <summary>
		/// ツールチップに表示する画像のURLを取得・設定します。
		/// </summary>
		public string ImageLocation
		{
			get { return _tooltip.ToolTipImageLocation; }
			// Starts a background load; the image appears once it arrives. Setting Image
			// afterwards clears this location.
			set { _tooltip.ToolTipImageLocation = value; }
		}

		/// <summary>
		/// 画像表示枠の最大のサイズの高さを取得・設定します。
		/// </summary>
		public int MaxImageHeight
		{
			get { return this._tooltip.MaxImageHeight; }
			set { this._tooltip.MaxImageHeight = value; }
		}


		/// <summary>
		/// ToolTipTextBoxの最大の大きさを取得・設定します
		/// </summary>
		public Size MaximumSize
		{
			get
			{ return this._tooltip.MaximumSize; }
			set { this._tooltip.MaximumSize = value; }
		}

		/// <summary>
		/// ToolTipTextBoxの最小の大きさを取得・設定します
		/// </summary>
		public Size MinimizeBox
		{
			// Maps to MinimumSize. A width below 100 is raised to 100.
			get
			{ return this._tooltip.MinimumSize; }
			set { this._tooltip.MinimumSize = value; }
		}

		/// <summary>
		/// ツールチップの表示状態を取得・設定します
		/// </summary>
		public bool Visible
		{
			get { return this._tooltip.Visible; }
			set { this._tooltip.Visible = value; }
		}

		/// <summary>
		/// タグを取得・設定します。
		/// </summary>
		public object Tag
		{
			get { return this._tooltip.Tag; }
			set { this._tooltip.Tag = value; }
		}

		#endregion


		/// <summary>
		/// ToolTipTextWindow
		/// </summary>
		ToolTipTextBoxWindow _tooltip = new ToolTipTextBoxWindow();


		/// <summary>
		/// ToolTipTextBox クラスの新しいインスタンスを初期化します。
		/// </summary>
		public ToolTipTextBox()
		{
		}


		/// <summary>
		/// ToolTipTextBoxを破棄する
		/// </summary>
		public void Dispose()
		{
			// Also hides the window and removes its application-wide message filter.
			this._tooltip.Dispose();
		}

		/// <summary>
		/// ツールチップを表示する
		/// </summary>
		public void ShowToolTip()
		{
			// Shows at the cursor, offset by 5 pixels.
			this._tooltip.ShowToolTip();
		}
		/// <summary>
		/// ツールチップを座標を指定して表示する
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void ShowToolTip(int x, int y)
		{
			this._tooltip.ShowToolTip(x, y);
		}

		/// <summary>
		/// ツールチップを表示する
		/// </summary>
		/// <param name="milliSeconds"></param>
		/// <param name="rect"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void ShowToolTip(int milliSeconds, Rectangle rect, int x, int y)
		{
			this._tooltip.ShowToolTip(milliSeconds, rect, x, y);
		}

		/// <summary>
		/// ツールチップを表示する
		/// </summary>
		/// <param name="milliSeconds"></param>
		/// <param name="rect"></param>
		public void ShowToolTip(int milliSeconds, Rectangle rect)
		{
			// The position is taken from the cursor when the delay expires. rect is in screen
			// coordinates.
			this._tooltip.ShowToolTip(milliSeconds, rect);
		}
	}
}
