/*
 * Shows a borderless, topmost popup built on the native tooltip window class, with a bold title,
 * read-only multiline text and an optional image. Every content change goes through
 * UpdateToolTipSize, which fits the window to its parts and then keeps it on the primary screen
 * via UpdateToolTipLocation. ShowToolTip places it near the cursor at once or after a one-shot
 * delay that checks the cursor is still inside a rectangle. An image named by path or http(s) URL
 * loads off the UI thread and is posted back only if that location is still current. As a message
 * filter it hides itself on clicks or mouse-leave outside its child controls.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace DorteRa.Controls
{
	/// <summary>
	/// ToolTipTextBoxにて使用するフォームです
	/// </summary>
	internal class ToolTipTextBoxWindow : Form, IMessageFilter
	{
		#region ウィンドウスタイル定義
		public const string TOOLTIPS_CLASS = "tooltips_class32";
		/// <summary>
		/// Also serves as the default x and y of ShowToolTip, meaning "place next to the cursor".
		/// </summary>
		public const int WS_POPUP = unchecked((int)0x80000000);
		public const int WS_EX_TOPMOST = 0x00000008;
		public const int TTS_BALLOON = 0x40;
		public const int TTS_NOPREFIX = 0x02;
		public const int TTS_ALWAYSTIP = 0x01;
		public const int TTS_CLOSE = 0x80;
		#endregion

		#region プロパティ

		/// <summary>
		/// ツールチップのタイトルを取得・設定します。
		/// </summary>
		public string ToolTipTitle
		{
			get
			{
				return this.label1.Text;
			}
			set
			{
				// An unchanged title skips the resize; the text setter below always resizes.
				if (this.label1.Text != value)
				{
					this.label1.Text = value;
					this.UpdateToolTipSize();
				}
			}
		}

		/// <summary>
		/// ツールチップに表示するテキストを取得・設定します。
		/// </summary>
		public string ToolTipText
		{
			get
			{
				return this.textBox1.Text;
			}
			set
			{
				this.textBox1.Text = value;
				this.UpdateToolTipSize();
			}
		}

		/// <summary>
		/// ツールチップ内に表示する画像を取得・設定します。
		/// </summary>
		public Image ToolTipImage
		{
			get { return this.pictureBox1.Image; }
			set
			{
				if (this.pictureBox1.Image != value)
				{
					// Clearing the location means a directly assigned image cannot be saved, since
					// the save menu requires a location.
					this._toolTipImageLocation = null;
					this.pictureBox1.Image = value;
					this.UpdateToolTipSize();
				}
			}
		}

		string _toolTipImageLocation = null;

		/// <summary>
		/// ツールチップ内に表示する画像のURLを取得・設定します。
		/// </summary>
		public string ToolTipImageLocation
		{
			get { return _toolTipImageLocation; }
			set
			{
				// Null always passes this test, so assigning null again still clears the image.
				if (_toolTipImageLocation != value || value == null)
				{
					this.ToolTipImage = null;
					this._toolTipImageLocation = value;
					if (!string.IsNullOrEmpty(value))
					{
						MethodInvoker downloader = () =>
						{
							try
							{
								Image image = null;
								if (value.StartsWith("http://") || value.StartsWith("https://"))
								{
									// The loaded image is copied into a new Bitmap so the stream
									// can be closed; an Image from FromStream otherwise needs its
									// stream kept open.
									using (WebClient client = new WebClient())
									using (Stream stream = client.OpenRead(value))
									using (Image loaded = Image.FromStream(stream))
										image = new Bitmap(loaded);
								}
								else
								{
									using (Stream stream = File.OpenRead(value))
									using (Image loaded = Image.FromStream(stream))
										image = new Bitmap(loaded);
								}
								// Hands the result back to the UI thread; if the location changed
								// meanwhile, this stale image is dropped. A failed load leaves the
								// image empty.
								this.BeginInvoke((MethodInvoker)(() =>
								{
									if (this._toolTipImageLocation == value)
									{
										this.pictureBox1.Image = image;
										this.UpdateToolTipSize();
									}
								}));
							}
							catch
							{
								// 失敗はスルー
							}
						};
						// Runs the loader on a thread-pool thread so the setter returns at once.
						downloader.BeginInvoke(null, null);
					}
				}
			}
		}

		/// <summary>
		/// 画像表示枠の最大のサイズの高さを取得・設定します。
		/// </summary>
		public int MaxImageHeight
		{
			get { return _maxImageHeight; }
			set
			{
				if (this._maxImageHeight != value)
				{
					this._maxImageHeight = value;
					this.UpdateToolTipSize();
				}
			}
		}

		int _maxImageHeight = 300;

		#endregion

		/// <summary>
		/// ToolTipTextBoxWindow クラスの新しいインスタンスを初期化します。
		/// </summary>
		public ToolTipTextBoxWindow()
		{
			this.StartPosition = FormStartPosition.Manual;  // フォームの表示位置は動的に決める
			InitializeComponent();
			// The filter stays registered until OnDispose, called from Dispose, removes it.
			Application.AddMessageFilter(this);
		}
		#region ウィンドウスタイル定義
		protected void OnDispose(bool disposing)
		{
			this.CloseTooltip();
			Application.RemoveMessageFilter(this);
		}

		/// <summary>
		/// ツールチップ表示用のウィンドウの作成に使用する作成パラメーターを取得します。
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ClassName = TOOLTIPS_CLASS;
				// Style is replaced rather than combined, so the base form's window styles are
				// dropped.
				cp.Style = WS_POPUP | TTS_NOPREFIX | TTS_ALWAYSTIP;
				cp.ExStyle |= WS_EX_TOPMOST;
				return cp;
			}
		}
		#endregion

		private void ToolTipTextBox_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// ツールチップを表示します
		/// </summary>
		public void ShowToolTip(int x = WS_POPUP, int y = WS_POPUP)
		{
			// With no arguments and the cursor at (100, 200), the window is placed at (105, 205).
			if (x == WS_POPUP)
			{
				Point p = Cursor.Position;
				x = p.X + 5;
			}
			if (y == WS_POPUP)
				y = Cursor.Position.Y + 5;
			// Closing first also disposes any pending delayed-show timer.
			this.CloseTooltip();
			this.UpdateToolTipLocation(new Point(x, y));
			textBox1.SelectionStart = 0;
			this.Show();
		}

		/// <summary>
		/// 指定時間後、マウスが指定範囲内にあればツールチップを表示します
		/// </summary>
		/// <param name="milliSeconds"></param>
		/// <param name="rect"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void ShowToolTip(int milliSeconds, Rectangle rect, int x = WS_POPUP, int y = WS_POPUP)
		{
			if (milliSeconds < 0)
				throw new ArgumentOutOfRangeException("milliSeconds");
			this.CloseTooltip();
			if (milliSeconds == 0)
			{
				this.ShowToolTip(x, y);
				return;
			}

			// The previous timer was disposed by CloseTooltip above. rect is compared with
			// Cursor.Position, so it is in screen coordinates.
			_timer = new Timer();
			_timer.Interval = milliSeconds;
			_timer.Tick += (sender, e) =>
			{
				//ツールチップ対象範囲にマウスが存在
				if (rect.Contains(Cursor.Position))
					this.ShowToolTip(x, y);
				// One-shot: the timer disposes itself after its first tick whether or not the
				// tooltip was shown.
				this.DeleteTimer();
			};
			_timer.Start();
		}

		/// <summary>
		/// ツールチップを非表示にします
		/// </summary>
		public void CloseTooltip()
		{
			this.DeleteTimer();
			this.Visible = false;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			// Hiding by any route cancels a pending delayed show.
			if (!this.Visible)
				DeleteTimer();
			base.OnVisibleChanged(e);
		}

		Timer _timer;
		private void DeleteTimer()
		{
			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}
		}
		protected override bool ShowWithoutActivation
		{
			get
			{
				return true;
			}
		}

		private void pictureBox1_LoadProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
		}

		private void pictureBox1_LoadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			this.UpdateToolTipSize();
		}

		private void ToolTipTextBoxWindow_MaximumSizeChanged(object sender, EventArgs e)
		{
			this.UpdateToolTipSize();
		}

		private void ToolTipTextBoxWindow_MinimumSizeChanged(object sender, EventArgs e)
		{
			// Widths under 100 are raised to 100; the reassignment raises this event again, but
			// the width then passes the check, so it does not loop.
			if (this.MinimumSize.Width < 100)
				this.MinimumSize = new Size(100, this.MinimumSize.Height);
			this.UpdateToolTipSize();
		}

		private void UpdateToolTipSize()
		{
			int width = 0;
			Image image = null;
			if (pictureBox1.Image != null)
				image = pictureBox1.Image;
			int imgHeight = image != null ? image.Height : 0;
			// The image height is capped at _maxImageHeight and its width scaled by the same
			// ratio: a 600×400 image with a cap of 300 becomes 300 high and 450 wide.
			pictureBox1.Height = imgHeight > _maxImageHeight ? _maxImageHeight : imgHeight;
			if (imgHeight != 0)
			{
				width = image != null ? image.Width : 0;
				width = (int)(width * ((double)pictureBox1.Height / (double)imgHeight));
			}

			if (!string.IsNullOrEmpty(this.label1.Text))
				this.label1.Height = this.label1.Font.Height;
			else
				this.label1.Height = 0;
			using (Graphics g = Graphics.FromHwnd(this.Handle))
			{
				// A zero maximum dimension means no limit when measuring.
				int maxWidth = this.MaximumSize.Width != 0 ? this.MaximumSize.Width : int.MaxValue;
				int maxHeight = this.MaximumSize.Height != 0 ? this.MaximumSize.Height : int.MaxValue;
				Size titleSize = Size.Empty;
				if (!string.IsNullOrEmpty(this.ToolTipTitle))
					titleSize = g.MeasureString(this.ToolTipTitle, this.Font, new SizeF(maxWidth, maxHeight)).ToSize();
				SizeF textSize = g.MeasureString(this.ToolTipText, this.Font, new SizeF(maxWidth, maxHeight));
				Size size = textSize.ToSize();
				int maxPartWidth = titleSize.Width > size.Width ? titleSize.Width : size.Width;
				maxPartWidth = width > maxPartWidth ? width : maxPartWidth;
				// Width is the widest of title, text and scaled image; height sums all three;
				// panel padding is added on both sides, e.g. 5 adds 10 to each.
				Size newSize = new Size(maxPartWidth + this.panel1.Padding.All * 2, titleSize.Height + size.Height + pictureBox1.Height + this.panel1.Padding.All * 2);
				this.Size = newSize;
			}
			// Re-clamps the current position, since the new size may push the window off screen.
			this.UpdateToolTipLocation(this.Location);
		}

		private void UpdateToolTipLocation(Point location)
		{
			// On a 1920-pixel-wide screen, a 300-wide window at x 1800 is moved to 1800 - (300 +
			// 1800 - 1920) = 1620, so its right edge meets the screen edge.
			if (this.Size.Width + location.X > Screen.PrimaryScreen.Bounds.Width)
				location.X = location.X - ((this.Size.Width) + location.X - Screen.PrimaryScreen.Bounds.Width);
			if (this.Size.Height + location.Y > Screen.PrimaryScreen.Bounds.Height)
				location.Y = location.Y - ((this.Size.Height) + location.Y - Screen.PrimaryScreen.Bounds.Height);
			this.Location = location;
		}

		public bool PreFilterMessage(ref Message m)
		{
			switch (m.Msg)
			{
				case 0x201:	// WM_LBUTTONDOWN
				case 0x204:	// WM_RBUTTONDOWN
				case 0x2A3:	// WM_MOUSELEAVE
					// Closes only when the cursor is not over one of the window's child controls;
					// returning false lets every message reach its usual target.
					if (this.GetChildAtPoint(PointToClient(System.Windows.Forms.Cursor.Position)) == null)
					{
						CloseTooltip();
					}
					break;
			}
			return (false);
		}
		#region 画像保存
		private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Saving needs both a displayed image and a location, which also supplies the default
			// file name.
			this.toolStripMenuItem_ImageSave.Enabled = this.pictureBox1.Image != null && !string.IsNullOrEmpty(this.ToolTipImageLocation);
		}

		private void toolStripMenuItem_ImageSave_Click(object sender, EventArgs e)
		{
			Image image = this.pictureBox1.Image;
			string location = this.ToolTipImageLocation;
			if (image != null && !string.IsNullOrEmpty(location))
			{
				try
				{
					SaveFileDialog dialog = new SaveFileDialog();
					dialog.FileName = Path.GetFileName(location);
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						using (Bitmap bmp = new Bitmap(image))
							bmp.Save(dialog.FileName);
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show("保存に失敗しました。\r\n" + ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
		}
		#endregion

		#region Windows フォーム デザイナで生成されたコード
		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private  System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override  void Dispose(bool disposing)
		{
			// Stops the tooltip and removes the message filter before the components and base form
			// are disposed.
			this.OnDispose(disposing);
			if( disposing && (this.components != null) )
			{
				this.components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		
		#region Windows Form デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem_ImageSave = new System.Windows.Forms.ToolStripMenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.textBox1 = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.contextMenuStrip1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			//
			// label1
			//
			this.label1.BackColor = System.Drawing.SystemColors.Info;
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label1.Location = new System.Drawing.Point(5, 5);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(282, 12);
			this.label1.TabIndex = 1;
			//
			// pictureBox1
			//
			this.pictureBox1.BackColor = System.Drawing.SystemColors.Info;
			this.pictureBox1.ContextMenuStrip = this.contextMenuStrip1;
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pictureBox1.Location = new System.Drawing.Point(5, 249);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(282, 19);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 3;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.LoadCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.pictureBox1_LoadCompleted);
			this.pictureBox1.LoadProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.pictureBox1_LoadProgressChanged);
			//
			// contextMenuStrip1
			//
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_ImageSave});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(153, 48);
			this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
			//
			// toolStripMenuItem_ImageSave
			//
			this.toolStripMenuItem_ImageSave.Name = "toolStripMenuItem_ImageSave";
			this.toolStripMenuItem_ImageSave.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItem_ImageSave.Text = "画像の保存(&S)";
			this.toolStripMenuItem_ImageSave.Click += new System.EventHandler(this.toolStripMenuItem_ImageSave_Click);
			//
			// panel1
			//
			this.panel1.BackColor = System.Drawing.SystemColors.Info;
			this.panel1.Controls.Add(this.textBox1);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Padding = new System.Windows.Forms.Padding(5);
			this.panel1.Size = new System.Drawing.Size(292, 273);
			this.panel1.TabIndex = 5;
			//
			// textBox1
			//
			this.textBox1.BackColor = System.Drawing.SystemColors.Info;
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Location = new System.Drawing.Point(5, 17);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(282, 232);
			this.textBox1.TabIndex = 5;
			//
			// ToolTipTextBoxWindow
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MinimumSize = new System.Drawing.Size(10, 10);
			this.Name = "ToolTipTextBoxWindow";
			this.ShowInTaskbar = false;
			this.Text = "ToolTipTextBox";
			this.MaximumSizeChanged += new System.EventHandler(this.ToolTipTextBoxWindow_MaximumSizeChanged);
			this.MinimumSizeChanged += new System.EventHandler(this.ToolTipTextBoxWindow_MinimumSizeChanged);
			this.Load += new System.EventHandler(this.ToolTipTextBox_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.contextMenuStrip1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ImageSave;
		#endregion
	}
}
