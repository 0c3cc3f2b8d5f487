using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRa.Controls
{
	/// <summary>
	/// 時間が来ると自分で答えるメッセージボックス
	/// </summary>
	public class TimerMessageBox
	{
		/// <summary>
		/// No instances are made; only Show is used.
		/// </summary>
		TimerMessageBox()
		{
		}

		/// <summary>
		/// OKとキャンセルのボタンを持つメッセージボックスを表示する。
		/// millisecondsが過ぎるまでに答えが無ければtimeoutResultを返して閉じる
		/// </summary>
		/// <param name="owner">親ウィンドウ</param>
		/// <param name="milliseconds">待つ時間(ミリ秒)</param>
		/// <param name="timeoutResult">時間切れのときの答え</param>
		/// <param name="text">メッセージ</param>
		/// <param name="caption">タイトル</param>
		/// <param name="icon">アイコン</param>
		/// <returns>押されたボタン、または時間切れのときはtimeoutResult</returns>
		public static DialogResult Show(IWin32Window owner, int milliseconds, DialogResult timeoutResult, string text, string caption, MessageBoxIcon icon)
		{
			// A form shown by ShowDialog is not disposed when it closes, so the using block
			// disposes it.
			using (var form = new TimerMessageBoxForm(milliseconds, timeoutResult, text, caption, icon))
			{
				return owner != null ? form.ShowDialog(owner) : form.ShowDialog();
			}
		}

		/// <summary>
		/// 数え下げを表示するメッセージボックスのフォーム
		/// </summary>
		class TimerMessageBoxForm : Form
		{
			private PictureBox pictureBox_Icon;
			private Label label_Text;
			private Label label_Count;
			private Button button_OK;
			private Button button_Cancel;
			private Timer timer1;

			DateTime _limit;
			DialogResult _timeoutResult;
			int _milliseconds;

			public TimerMessageBoxForm(int milliseconds, DialogResult timeoutResult, string text, string caption, MessageBoxIcon icon)
			{
				InitializeComponent();
				// A negative wait counts as zero, and the box then answers at the first tick.
				this._milliseconds = Math.Max(0, milliseconds);
				this._timeoutResult = timeoutResult;
				this.Text = caption ?? "";
				this.label_Text.Text = text ?? "";

				Icon systemIcon = GetIcon(icon);
				if (systemIcon != null)
					this.pictureBox_Icon.Image = systemIcon.ToBitmap();
				else
					this.pictureBox_Icon.Visible = false;

				this.LayoutForm(systemIcon != null);
				// _limit is still MinValue before the form is shown, so this shows the full wait.
				this.UpdateCount();
			}

			static Icon GetIcon(MessageBoxIcon icon)
			{
				switch (icon)
				{
					case MessageBoxIcon.Information: return SystemIcons.Information;
					case MessageBoxIcon.Warning: return SystemIcons.Warning;
					case MessageBoxIcon.Error: return SystemIcons.Error;
					case MessageBoxIcon.Question: return SystemIcons.Question;
					default: return null;
				}
			}

			void LayoutForm(bool hasIcon)
			{
				// Places the controls. With no icon and text measuring 100×13: the label is 160×13
				// at (12,16) and the count line sits at y 41. Buttons go at y 69, width is
				// max(184, 180) = 184, OK is at x 16, Cancel at x 97, and the client height is
				// 104.
				int left = hasIcon ? 60 : 12;
				Size textSize = TextRenderer.MeasureText(this.label_Text.Text, this.label_Text.Font, new Size(400, int.MaxValue), TextFormatFlags.WordBreak);
				this.label_Text.Location = new Point(left, 16);
				this.label_Text.Size = new Size(Math.Max(textSize.Width, 160), textSize.Height);
				int top = Math.Max(this.label_Text.Bottom, hasIcon ? 48 : 0) + 12;
				this.label_Count.Location = new Point(left, top);
				this.label_Count.Size = new Size(this.label_Text.Width, 16);
				int width = Math.Max(left + this.label_Text.Width + 12, 12 + 75 + 6 + 75 + 12);
				int buttonTop = this.label_Count.Bottom + 12;
				this.button_Cancel.Location = new Point(width - 12 - 75, buttonTop);
				this.button_OK.Location = new Point(this.button_Cancel.Left - 6 - 75, buttonTop);
				this.ClientSize = new Size(width, buttonTop + 23 + 12);
			}

			protected override void OnShown(EventArgs e)
			{
				base.OnShown(e);
				// The wait is counted from showing, not from construction.
				this._limit = DateTime.Now.AddMilliseconds(this._milliseconds);
				this.UpdateCount();
				this.timer1.Start();
				this.Activate();
			}

			protected override void OnFormClosed(FormClosedEventArgs e)
			{
				// Stopping here keeps a pending tick from setting a result on a closed form.
				this.timer1.Stop();
				base.OnFormClosed(e);
			}

			void UpdateCount()
			{
				double left = this._limit == DateTime.MinValue ? this._milliseconds : (this._limit - DateTime.Now).TotalMilliseconds;
				// Rounds up, so 4.1 seconds left reads 5. It reads 0 only once the limit has
				// passed.
				int seconds = (int)Math.Ceiling(Math.Max(0, left) / 1000.0);
				this.label_Count.Text = string.Format("あと {0} 秒で「{1}」を選びます。", seconds, ResultText(this._timeoutResult));
			}

			static string ResultText(DialogResult result)
			{
				switch (result)
				{
					case DialogResult.OK: return "OK";
					case DialogResult.Cancel: return "キャンセル";
					case DialogResult.Yes: return "はい";
					case DialogResult.No: return "いいえ";
					// Other results show their enum name.
					default: return result.ToString();
				}
			}

			private void timer1_Tick(object sender, EventArgs e)
			{
				// The timer ticks every 200 ms, so the answer comes up to about 200 ms after the
				// limit.
				if (DateTime.Now >= this._limit)
				{
					this.timer1.Stop();
					this.DialogResult = this._timeoutResult;
					this.Close();
					return;
				}
				this.UpdateCount();
			}

			private void InitializeComponent()
			{
				this.pictureBox_Icon = new System.Windows.Forms.PictureBox();
				this.label_Text = new System.Windows.Forms.Label();
				this.label_Count = new System.Windows.Forms.Label();
				this.button_OK = new System.Windows.Forms.Button();
				this.button_Cancel = new System.Windows.Forms.Button();
				this.timer1 = new System.Windows.Forms.Timer();
				this.SuspendLayout();
				// 
				// pictureBox_Icon
				// 
				this.pictureBox_Icon.Location = new System.Drawing.Point(16, 16);
				this.pictureBox_Icon.Name = "pictureBox_Icon";
				this.pictureBox_Icon.Size = new System.Drawing.Size(32, 32);
				this.pictureBox_Icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
				this.pictureBox_Icon.TabStop = false;
				// 
				// label_Text
				// 
				this.label_Text.Name = "label_Text";
				this.label_Text.TabIndex = 0;
				// 
				// label_Count
				// 
				this.label_Count.Name = "label_Count";
				this.label_Count.TabIndex = 1;
				// 
				// button_OK
				// 
				this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
				this.button_OK.Name = "button_OK";
				this.button_OK.Size = new System.Drawing.Size(75, 23);
				this.button_OK.TabIndex = 2;
				this.button_OK.Text = "OK";
				this.button_OK.UseVisualStyleBackColor = true;
				// 
				// button_Cancel
				// 
				this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				this.button_Cancel.Name = "button_Cancel";
				this.button_Cancel.Size = new System.Drawing.Size(75, 23);
				this.button_Cancel.TabIndex = 3;
				this.button_Cancel.Text = "キャンセル";
				this.button_Cancel.UseVisualStyleBackColor = true;
				// 
				// timer1
				// 
				this.timer1.Interval = 200;
				this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
				// 
				// TimerMessageBoxForm
				// 
				this.AcceptButton = this.button_OK;
				this.CancelButton = this.button_Cancel;
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
				this.Controls.Add(this.pictureBox_Icon);
				this.Controls.Add(this.label_Text);
				this.Controls.Add(this.label_Count);
				this.Controls.Add(this.button_OK);
				this.Controls.Add(this.button_Cancel);
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
				this.MaximizeBox = false;
				this.MinimizeBox = false;
				this.Name = "TimerMessageBoxForm";
				this.ShowInTaskbar = false;
				this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
				this.TopMost = true;
				this.ResumeLayout(false);
			}
		}
	}
}
