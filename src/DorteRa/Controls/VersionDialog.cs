using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DorteRa.Controls
{
	/// <summary>
	/// アセンブリの名前、バージョン、著作権とホームページのアドレスを表示するダイアログ
	/// </summary>
	public class VersionDialog : Form
	{
		private PictureBox pictureBox_Icon;
		private Label label_Title;
		private Label label_Version;
		private Label label_Copyright;
		private Label label_Description;
		private LinkLabel linkLabel_URL;
		private Button button_OK;

		/// <summary>
		/// VersionDialogクラスの新しいインスタンスを初期化する
		/// </summary>
		/// <param name="assembly">表示するアセンブリ</param>
		/// <param name="url">ホームページのアドレス</param>
		public VersionDialog(Assembly assembly, string url)
		{
			if (assembly == null) throw new ArgumentNullException("assembly");
			InitializeComponent();

			AssemblyName name = assembly.GetName();
			// When the title attribute is missing or empty, the title falls back to the product
			// name, then to the assembly's simple name.
			string title = GetAttribute<AssemblyTitleAttribute>(assembly, x => x.Title);
			if (string.IsNullOrEmpty(title)) title = GetAttribute<AssemblyProductAttribute>(assembly, x => x.Product);
			if (string.IsNullOrEmpty(title)) title = name.Name;

			this.Text = title + " のバージョン情報";
			this.label_Title.Text = title;
			this.label_Version.Text = "バージョン " + name.Version;
			// A missing attribute leaves the label empty rather than null.
			this.label_Copyright.Text = GetAttribute<AssemblyCopyrightAttribute>(assembly, x => x.Copyright) ?? "";
			this.label_Description.Text = GetAttribute<AssemblyDescriptionAttribute>(assembly, x => x.Description) ?? "";
			this.linkLabel_URL.Text = url ?? "";
			// With no address the link is hidden, so there is nothing to click.
			this.linkLabel_URL.Visible = !string.IsNullOrEmpty(url);

			try
			{
				// ExtractAssociatedIcon throws when the assembly has no file path or the file
				// can't be read.
				Icon icon = Icon.ExtractAssociatedIcon(assembly.Location);
				if (icon != null) this.pictureBox_Icon.Image = icon.ToBitmap();
			}
			catch
			{
				// No icon for the assembly: the box stays empty.
			}
		}

		static string GetAttribute<T>(Assembly assembly, Func<T, string> value) where T : Attribute
		{
			var attributes = assembly.GetCustomAttributes(typeof(T), false);
			// Only the first attribute of the type is read. If there is none, the result is null.
			if (attributes.Length == 0) return null;
			return value((T)attributes[0]);
		}

		private void linkLabel_URL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Process.Start(this.linkLabel_URL.Text);
				// The link is marked visited only when the start succeeded. A failure is shown as
				// a message instead of escaping the event.
				this.linkLabel_URL.LinkVisited = true;
			}
			catch (Exception err)
			{
				MessageBox.Show(this, err.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void InitializeComponent()
		{
			this.pictureBox_Icon = new System.Windows.Forms.PictureBox();
			this.label_Title = new System.Windows.Forms.Label();
			this.label_Version = new System.Windows.Forms.Label();
			this.label_Copyright = new System.Windows.Forms.Label();
			this.label_Description = new System.Windows.Forms.Label();
			this.linkLabel_URL = new System.Windows.Forms.LinkLabel();
			this.button_OK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// pictureBox_Icon
			// 
			this.pictureBox_Icon.Location = new System.Drawing.Point(12, 12);
			this.pictureBox_Icon.Name = "pictureBox_Icon";
			this.pictureBox_Icon.Size = new System.Drawing.Size(32, 32);
			this.pictureBox_Icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox_Icon.TabStop = false;
			// 
			// label_Title
			// 
			this.label_Title.AutoEllipsis = true;
			this.label_Title.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
			this.label_Title.Location = new System.Drawing.Point(56, 12);
			this.label_Title.Name = "label_Title";
			this.label_Title.Size = new System.Drawing.Size(316, 18);
			this.label_Title.TabIndex = 0;
			// 
			// label_Version
			// 
			this.label_Version.Location = new System.Drawing.Point(56, 34);
			this.label_Version.Name = "label_Version";
			this.label_Version.Size = new System.Drawing.Size(316, 18);
			this.label_Version.TabIndex = 1;
			// 
			// label_Copyright
			// 
			this.label_Copyright.Location = new System.Drawing.Point(56, 56);
			this.label_Copyright.Name = "label_Copyright";
			this.label_Copyright.Size = new System.Drawing.Size(316, 18);
			this.label_Copyright.TabIndex = 2;
			// 
			// label_Description
			// 
			this.label_Description.Location = new System.Drawing.Point(56, 78);
			this.label_Description.Name = "label_Description";
			this.label_Description.Size = new System.Drawing.Size(316, 36);
			this.label_Description.TabIndex = 3;
			// 
			// linkLabel_URL
			// 
			this.linkLabel_URL.AutoEllipsis = true;
			this.linkLabel_URL.Location = new System.Drawing.Point(56, 118);
			this.linkLabel_URL.Name = "linkLabel_URL";
			this.linkLabel_URL.Size = new System.Drawing.Size(316, 18);
			this.linkLabel_URL.TabIndex = 4;
			this.linkLabel_URL.TabStop = true;
			this.linkLabel_URL.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_URL_LinkClicked);
			// 
			// button_OK
			// 
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(297, 146);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(75, 23);
			this.button_OK.TabIndex = 5;
			this.button_OK.Text = "OK";
			this.button_OK.UseVisualStyleBackColor = true;
			// 
			// VersionDialog
			// 
			this.AcceptButton = this.button_OK;
			this.CancelButton = this.button_OK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(384, 181);
			this.Controls.Add(this.pictureBox_Icon);
			this.Controls.Add(this.label_Title);
			this.Controls.Add(this.label_Version);
			this.Controls.Add(this.label_Copyright);
			this.Controls.Add(this.label_Description);
			this.Controls.Add(this.linkLabel_URL);
			this.Controls.Add(this.button_OK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VersionDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
	}
}
