using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRa.Controls
{
	/// <summary>
	/// 月のカレンダーから日付を選ぶ小さなウィンドウ。日付を選ぶとDateSelectedを発生して閉じる
	/// </summary>
	public class MonthCalendarDialog : Form
	{
		private MonthCalendar monthCalendar1;

		/// <summary>
		/// 日付が選ばれたときに発生する。選ばれた日付はDate
		/// </summary>
		public event EventHandler DateSelected;

		/// <summary>
		/// MonthCalendarDialogクラスの新しいインスタンスを初期化する
		/// </summary>
		public MonthCalendarDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 選んでいる日付(時刻は0時)
		/// </summary>
		[Browsable(false)]
		public DateTime Date
		{
			// The time part is dropped both when reading and when setting.
			get { return this.monthCalendar1.SelectionStart.Date; }
			set { this.monthCalendar1.SetDate(value.Date); }
		}

		protected virtual void OnDateSelected(EventArgs e)
		{
			if (this.DateSelected != null)
				this.DateSelected(this, e);
		}

		private void monthCalendar1_DateSelected(object sender, DateRangeEventArgs e)
		{
			this.OnDateSelected(EventArgs.Empty);
			this.Close();
		}

		private void monthCalendar1_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				// Enter accepts the current selection without a click.
				case Keys.Enter:
					this.OnDateSelected(EventArgs.Empty);
					this.Close();
					break;
				case Keys.Escape:
					// Escape closes without raising DateSelected.
					this.Close();
					break;
			}
		}

		bool _closing = false;

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			// This is set only when the close goes ahead, after base handlers had a chance to
			// cancel it. Losing activation while closing then does not call Close a second time.
			this._closing = !e.Cancel;
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			// Clicking elsewhere closes the calendar without choosing.
			if (this.Visible && !this._closing) this.Close();
		}

		private void InitializeComponent()
		{
			this.monthCalendar1 = new System.Windows.Forms.MonthCalendar();
			this.SuspendLayout();
			// 
			// monthCalendar1
			// 
			this.monthCalendar1.Location = new System.Drawing.Point(0, 0);
			this.monthCalendar1.MaxSelectionCount = 1;
			this.monthCalendar1.Name = "monthCalendar1";
			this.monthCalendar1.TabIndex = 0;
			this.monthCalendar1.DateSelected += new System.Windows.Forms.DateRangeEventHandler(this.monthCalendar1_DateSelected);
			this.monthCalendar1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.monthCalendar1_KeyDown);
			// 
			// MonthCalendarDialog
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = this.monthCalendar1.Size;
			this.Controls.Add(this.monthCalendar1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MonthCalendarDialog";
			this.ShowInTaskbar = false;
			this.Text = "日付の選択";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
