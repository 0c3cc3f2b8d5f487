using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRa.Controls
{
	/// <summary>
	/// 時間の掛かる処理を別スレッドで実行し、その間経過を表示するダイアログ。
	/// 処理が終わると閉じ、成功したらOK、キャンセルか例外ならCancelを返す(例外はWorkerException)
	/// </summary>
	public class BackgroundWorkerDialog : Form
	{
		private BackgroundWorker backgroundWorker1;
		private Label label_Message;
		private ProgressBar progressBar1;
		private Button button_Cancel;

		Exception _workerException;
		bool _completed = false;

		/// <summary>
		/// 別スレッドで実行する処理
		/// </summary>
		public event DoWorkEventHandler DoWork;

		/// <summary>
		/// BackgroundWorkerDialogクラスの新しいインスタンスを初期化する
		/// </summary>
		public BackgroundWorkerDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// キャンセルが要求されているか。DoWorkの中で調べて、trueならe.Cancelをtrueにして戻る
		/// </summary>
		[Browsable(false)]
		public bool CancellationPending
		{
			get { return this.backgroundWorker1.CancellationPending; }
		}

		/// <summary>
		/// DoWorkが投げた例外。無ければnull
		/// </summary>
		[Browsable(false)]
		public Exception WorkerException
		{
			get { return this._workerException; }
		}

		/// <summary>
		/// 経過を報告する。userStateの文字列をメッセージとして表示する
		/// </summary>
		/// <param name="percentProgress">進み具合(0-100)。0なら進み具合は表示しない</param>
		/// <param name="userState">表示するメッセージ</param>
		public void ReportProgress(int percentProgress, object userState)
		{
			this.backgroundWorker1.ReportProgress(percentProgress, userState);
		}

		/// <summary>
		/// The work starts only once the window is on screen, so a modal ShowDialog is already
		/// running when DoWork begins. Both fields are reset, so the same dialog can be shown
		/// again.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			this._workerException = null;
			this._completed = false;
			this.backgroundWorker1.RunWorkerAsync();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// While the work runs the window stays; closing it asks the work to stop.
			if (!this._completed)
			{
				e.Cancel = true;
				this.RequestCancel();
			}
			base.OnFormClosing(e);
		}

		void RequestCancel()
		{
			// CancelAsync only raises a flag, and DoWork has to poll CancellationPending and stop
			// by itself. The guard keeps a second Escape or button press from repeating the
			// request.
			if (this.backgroundWorker1.IsBusy && !this.backgroundWorker1.CancellationPending)
			{
				this.backgroundWorker1.CancelAsync();
				this.button_Cancel.Enabled = false;
				this.label_Message.Text = "キャンセルしています...";
			}
		}

		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs on the worker thread, so handlers must not touch controls. The sender is this
			// dialog, so a handler can call ReportProgress and read CancellationPending through
			// it.
			if (this.DoWork != null)
				this.DoWork(this, e);
		}

		private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Once cancelling, late progress messages are dropped so the cancelling text stays
			// visible.
			if (this.backgroundWorker1.CancellationPending) return;
			if (e.UserState != null)
				this.label_Message.Text = e.UserState.ToString();
			// Zero or less keeps the marquee. Values above 100 are clamped because the bar's
			// maximum is 100.
			if (e.ProgressPercentage > 0)
			{
				this.progressBar1.Style = ProgressBarStyle.Continuous;
				this.progressBar1.Value = Math.Min(100, e.ProgressPercentage);
			}
		}

		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// This must be set before Close, or OnFormClosing would cancel the close and request
			// cancellation again.
			this._completed = true;
			if (e.Error != null)
			{
				this._workerException = e.Error;
				this.DialogResult = DialogResult.Cancel;
			}
			else if (e.Cancelled)
			{
				this.DialogResult = DialogResult.Cancel;
			}
			else
			{
				this.DialogResult = DialogResult.OK;
			}
			this.Close();
		}

		private void button_Cancel_Click(object sender, EventArgs e)
		{
			this.RequestCancel();
		}

		private void InitializeComponent()
		{
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.label_Message = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.WorkerReportsProgress = true;
			this.backgroundWorker1.WorkerSupportsCancellation = true;
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
			// 
			// label_Message
			// 
			this.label_Message.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.label_Message.AutoEllipsis = true;
			this.label_Message.Location = new System.Drawing.Point(12, 12);
			this.label_Message.Name = "label_Message";
			this.label_Message.Size = new System.Drawing.Size(360, 36);
			this.label_Message.TabIndex = 0;
			this.label_Message.Text = "処理しています...";
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar1.Location = new System.Drawing.Point(12, 52);
			this.progressBar1.MarqueeAnimationSpeed = 50;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(360, 18);
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar1.TabIndex = 1;
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Cancel.Location = new System.Drawing.Point(297, 80);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new System.Drawing.Size(75, 23);
			this.button_Cancel.TabIndex = 2;
			this.button_Cancel.Text = "キャンセル";
			this.button_Cancel.UseVisualStyleBackColor = true;
			this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
			// 
			// BackgroundWorkerDialog
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new System.Drawing.Size(384, 115);
			this.Controls.Add(this.label_Message);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.button_Cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BackgroundWorkerDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "処理中";
			this.ResumeLayout(false);
		}
	}
}
