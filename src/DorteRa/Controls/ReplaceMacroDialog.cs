using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DorteRa.Core;

namespace DorteRa.Controls
{
	/// <summary>
	/// 置換マクロの書式を編集するダイアログ。Macroのキーワードの一覧と、書式を置換した結果を表示する
	/// </summary>
	public class ReplaceMacroDialog : Form
	{
		private Label label_MacroText;
		private TextBox textBox_MacroText;
		private ListView listView_Keywords;
		private ColumnHeader columnHeader_Macro;
		private ColumnHeader columnHeader_Name;
		private ColumnHeader columnHeader_Value;
		private ColumnHeader columnHeader_Description;
		private Label label_Preview;
		private TextBox textBox_Preview;
		private Button button_Insert;
		private Button button_OK;
		private Button button_Cancel;

		ReplaceMacro _macro;

		/// <summary>
		/// ReplaceMacroDialogクラスの新しいインスタンスを初期化する
		/// </summary>
		public ReplaceMacroDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 編集する書式
		/// </summary>
		[Browsable(false)]
		public string MacroText
		{
			get { return this.textBox_MacroText.Text; }
			set { this.textBox_MacroText.Text = value ?? ""; }
		}

		/// <summary>
		/// キーワードの一覧と置換結果に使うマクロ
		/// </summary>
		[Browsable(false)]
		public ReplaceMacro Macro
		{
			get { return this._macro; }
			set
			{
				// Both the list and the preview follow the macro. With null, the list is empty and
				// the preview shows the text unchanged.
				this._macro = value;
				this.UpdateKeywords();
				this.UpdatePreview();
			}
		}

		void UpdateKeywords()
		{
			this.listView_Keywords.BeginUpdate();
			try
			{
				this.listView_Keywords.Items.Clear();
				// The list is cleared before the null check, so an old macro's rows never stay.
				// The return still reaches EndUpdate.
				if (this._macro == null) return;
				foreach (var keyword in this._macro.Keywords)
				{
					var item = new ListViewItem(keyword.MacroText);
					item.SubItems.Add(keyword.Name ?? "");
					item.SubItems.Add(keyword.Value ?? "");
					item.SubItems.Add(keyword.Description ?? "");
					item.ToolTipText = keyword.Description ?? "";
					// InsertSelectedKeyword casts Tag back to a keyword, so every row must be
					// built here.
					item.Tag = keyword;
					this.listView_Keywords.Items.Add(item);
				}
			}
			finally
			{
				this.listView_Keywords.EndUpdate();
			}
		}

		void UpdatePreview()
		{
			string text = this.textBox_MacroText.Text;
			this.textBox_Preview.Text = this._macro != null ? this._macro.DoReplace(text) : text;
		}

		/// <summary>
		/// 選んでいるキーワードを書式のカーソル位置に入れる
		/// </summary>
		void InsertSelectedKeyword()
		{
			if (this.listView_Keywords.SelectedItems.Count == 0) return;
			var keyword = (ReplaceMacro.ReplaceKeyword)this.listView_Keywords.SelectedItems[0].Tag;
			// This replaces any selected part of the format, or inserts at the caret. TextChanged
			// then refreshes the preview.
			this.textBox_MacroText.SelectedText = keyword.MacroText;
			this.textBox_MacroText.Focus();
		}

		private void textBox_MacroText_TextChanged(object sender, EventArgs e)
		{
			this.UpdatePreview();
		}

		private void listView_Keywords_DoubleClick(object sender, EventArgs e)
		{
			this.InsertSelectedKeyword();
		}

		private void listView_Keywords_SelectedIndexChanged(object sender, EventArgs e)
		{
			// MultiSelect is off, so at most one row is selected, and Insert works only when there
			// is one.
			this.button_Insert.Enabled = this.listView_Keywords.SelectedItems.Count > 0;
		}

		private void button_Insert_Click(object sender, EventArgs e)
		{
			this.InsertSelectedKeyword();
		}

		private void InitializeComponent()
		{
			this.label_MacroText = new System.Windows.Forms.Label();
			this.textBox_MacroText = new System.Windows.Forms.TextBox();
			this.listView_Keywords = new System.Windows.Forms.ListView();
			this.columnHeader_Macro = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Name = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Value = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Description = new System.Windows.Forms.ColumnHeader();
			this.label_Preview = new System.Windows.Forms.Label();
			this.textBox_Preview = new System.Windows.Forms.TextBox();
			this.button_Insert = new System.Windows.Forms.Button();
			this.button_OK = new System.Windows.Forms.Button();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_MacroText
			// 
			this.label_MacroText.AutoSize = true;
			this.label_MacroText.Location = new System.Drawing.Point(12, 12);
			this.label_MacroText.Name = "label_MacroText";
			this.label_MacroText.TabIndex = 0;
			this.label_MacroText.Text = "書式(&F):";
			// 
			// textBox_MacroText
			// 
			this.textBox_MacroText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_MacroText.Location = new System.Drawing.Point(12, 30);
			this.textBox_MacroText.Name = "textBox_MacroText";
			this.textBox_MacroText.Size = new System.Drawing.Size(560, 19);
			this.textBox_MacroText.TabIndex = 1;
			this.textBox_MacroText.TextChanged += new System.EventHandler(this.textBox_MacroText_TextChanged);
			// 
			// listView_Keywords
			// 
			this.listView_Keywords.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.listView_Keywords.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader_Macro,
			this.columnHeader_Name,
			this.columnHeader_Value,
			this.columnHeader_Description});
			this.listView_Keywords.FullRowSelect = true;
			this.listView_Keywords.GridLines = true;
			this.listView_Keywords.HideSelection = false;
			this.listView_Keywords.Location = new System.Drawing.Point(12, 58);
			this.listView_Keywords.MultiSelect = false;
			this.listView_Keywords.Name = "listView_Keywords";
			this.listView_Keywords.ShowItemToolTips = true;
			this.listView_Keywords.Size = new System.Drawing.Size(479, 250);
			this.listView_Keywords.TabIndex = 2;
			this.listView_Keywords.UseCompatibleStateImageBehavior = false;
			this.listView_Keywords.View = System.Windows.Forms.View.Details;
			this.listView_Keywords.DoubleClick += new System.EventHandler(this.listView_Keywords_DoubleClick);
			this.listView_Keywords.SelectedIndexChanged += new System.EventHandler(this.listView_Keywords_SelectedIndexChanged);
			// 
			// columnHeader_Macro
			// 
			this.columnHeader_Macro.Text = "マクロ";
			this.columnHeader_Macro.Width = 60;
			// 
			// columnHeader_Name
			// 
			this.columnHeader_Name.Text = "名前";
			this.columnHeader_Name.Width = 160;
			// 
			// columnHeader_Value
			// 
			this.columnHeader_Value.Text = "例";
			this.columnHeader_Value.Width = 120;
			// 
			// columnHeader_Description
			// 
			this.columnHeader_Description.Text = "説明";
			this.columnHeader_Description.Width = 200;
			// 
			// button_Insert
			// 
			this.button_Insert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Insert.Enabled = false;
			this.button_Insert.Location = new System.Drawing.Point(497, 58);
			this.button_Insert.Name = "button_Insert";
			this.button_Insert.Size = new System.Drawing.Size(75, 23);
			this.button_Insert.TabIndex = 3;
			this.button_Insert.Text = "挿入(&I)";
			this.button_Insert.UseVisualStyleBackColor = true;
			this.button_Insert.Click += new System.EventHandler(this.button_Insert_Click);
			// 
			// label_Preview
			// 
			this.label_Preview.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label_Preview.AutoSize = true;
			this.label_Preview.Location = new System.Drawing.Point(12, 316);
			this.label_Preview.Name = "label_Preview";
			this.label_Preview.TabIndex = 4;
			this.label_Preview.Text = "置換結果の例:";
			// 
			// textBox_Preview
			// 
			this.textBox_Preview.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_Preview.Location = new System.Drawing.Point(12, 334);
			this.textBox_Preview.Name = "textBox_Preview";
			this.textBox_Preview.ReadOnly = true;
			this.textBox_Preview.Size = new System.Drawing.Size(560, 19);
			this.textBox_Preview.TabIndex = 5;
			// 
			// button_OK
			// 
			this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(416, 366);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(75, 23);
			this.button_OK.TabIndex = 6;
			this.button_OK.Text = "OK";
			this.button_OK.UseVisualStyleBackColor = true;
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.Location = new System.Drawing.Point(497, 366);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new System.Drawing.Size(75, 23);
			this.button_Cancel.TabIndex = 7;
			this.button_Cancel.Text = "キャンセル";
			this.button_Cancel.UseVisualStyleBackColor = true;
			// 
			// ReplaceMacroDialog
			// 
			this.AcceptButton = this.button_OK;
			this.CancelButton = this.button_Cancel;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(584, 401);
			this.Controls.Add(this.label_MacroText);
			this.Controls.Add(this.textBox_MacroText);
			this.Controls.Add(this.listView_Keywords);
			this.Controls.Add(this.button_Insert);
			this.Controls.Add(this.label_Preview);
			this.Controls.Add(this.textBox_Preview);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.button_Cancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 300);
			this.Name = "ReplaceMacroDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "マクロの編集";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
