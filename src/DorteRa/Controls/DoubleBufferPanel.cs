using System;
using System.Windows.Forms;

namespace DorteRa.Controls
{
	/// <summary>
	/// ダブルバッファで描画し、クリックでフォーカスを受け取るPanel
	/// </summary>
	public class DoubleBufferPanel : Panel
	{
		/// <summary>
		/// DoubleBufferPanelクラスの新しいインスタンスを初期化する
		/// </summary>
		public DoubleBufferPanel()
			: base()
		{
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.UserPaint
				| ControlStyles.ResizeRedraw
				| ControlStyles.Selectable, true);
			this.TabStop = true;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Takes the focus so that the key events reach this panel.
			if (!this.Focused) this.Focus();
			base.OnMouseDown(e);
		}
	}
}
