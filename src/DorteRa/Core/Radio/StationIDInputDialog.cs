using System;
using System.Windows.Forms;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// 番組取得機の引数（局ID）を入力するダイアログの共通部分です。
	/// 入力欄に直接書くか、定義済みの一覧から選ぶと入力欄に入ります。
	/// </summary>
	public class StationIDInputDialog : Form
	{
		/// <summary>
		/// 定義済みの項目です。Textはコンボボックスに表示する文字列です。
		/// </summary>
		protected class PresetItem
		{
			public string Name { get; private set; }
			public string ID { get; private set; }

			public PresetItem(string name, string id)
			{
				this.Name = name;
				this.ID = id;
			}

			public override string ToString()
			{
				// This is the text the combo box shows, as "name : ID".
				return this.Name + " : " + this.ID;
			}
		}

		private System.ComponentModel.IContainer components = null;
		private Label label1;
		private TextBox textBox_Input;
		private Label label2;
		private ComboBox comboBox_IDs;
		private Button button_OK;
		private Button button_Cancel;

		// Set while one control updates the other, so the two change handlers do not feed back.
		private bool _updating;

		/// <summary>
		/// ダイアログを初期化します。
		/// </summary>
		/// <param name="title">ウィンドウのタイトル</param>
		/// <param name="label">入力欄の名前</param>
		/// <param name="presets">定義済みの項目（順に一覧に並びます）</param>
		protected StationIDInputDialog(string title, string label, PresetItem[] presets)
		{
			this.InitializeComponent();
			this.Text = title;
			this.label1.Text = label;
			// Null presets leave the list empty, so only typed input is possible.
			if (presets != null)
			{
				foreach (PresetItem item in presets)
				{
					this.comboBox_IDs.Items.Add(item);
				}
			}
		}

		/// <summary>
		/// 入力欄の文字列を取得または設定します。nullは空文字列になります。
		/// </summary>
		protected string InputText
		{
			get { return this.textBox_Input.Text; }
			// Null becomes "" so the TextChanged matching never sees null.
			set { this.textBox_Input.Text = value ?? ""; }
		}

		private void textBox_Input_TextChanged(object sender, EventArgs e)
		{
			if (this._updating) return;
			this._updating = true;
			try
			{
				// A typed ID that is in the list selects that entry; any other text clears the
				// selection.
				int index = -1;
				for (int i = 0; i < this.comboBox_IDs.Items.Count; i++)
				{
					// The match is exact and case-sensitive. If two presets share an ID, the first
					// one is selected.
					if (((PresetItem)this.comboBox_IDs.Items[i]).ID == this.textBox_Input.Text)
					{
						index = i;
						break;
					}
				}
				// -1 clears the selection. The list is DropDownList, so it can never show free
				// text.
				this.comboBox_IDs.SelectedIndex = index;
			}
			finally
			{
				this._updating = false;
			}
		}

		private void comboBox_IDs_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this._updating) return;
			PresetItem item = this.comboBox_IDs.SelectedItem as PresetItem;
			// A cleared selection (-1) yields no item, and the typed text is left alone.
			if (item == null) return;
			this._updating = true;
			try
			{
				this.textBox_Input.Text = item.ID;
			}
			finally
			{
				this._updating = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.textBox_Input = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.comboBox_IDs = new System.Windows.Forms.ComboBox();
			this.button_OK = new System.Windows.Forms.Button();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			// 
			// textBox_Input
			// 
			this.textBox_Input.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_Input.Location = new System.Drawing.Point(100, 12);
			this.textBox_Input.Name = "textBox_Input";
			this.textBox_Input.Size = new System.Drawing.Size(200, 19);
			this.textBox_Input.TabIndex = 1;
			this.textBox_Input.TextChanged += new System.EventHandler(this.textBox_Input_TextChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 40);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "定義済み";
			// 
			// comboBox_IDs
			// 
			this.comboBox_IDs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.comboBox_IDs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox_IDs.FormattingEnabled = true;
			this.comboBox_IDs.Location = new System.Drawing.Point(100, 37);
			this.comboBox_IDs.Name = "comboBox_IDs";
			this.comboBox_IDs.Size = new System.Drawing.Size(200, 20);
			this.comboBox_IDs.TabIndex = 3;
			this.comboBox_IDs.SelectedIndexChanged += new System.EventHandler(this.comboBox_IDs_SelectedIndexChanged);
			// 
			// button_OK
			// 
			this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(144, 70);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(75, 23);
			this.button_OK.TabIndex = 4;
			this.button_OK.Text = "OK";
			this.button_OK.UseVisualStyleBackColor = true;
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.Location = new System.Drawing.Point(225, 70);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new System.Drawing.Size(75, 23);
			this.button_Cancel.TabIndex = 5;
			this.button_Cancel.Text = "キャンセル";
			this.button_Cancel.UseVisualStyleBackColor = true;
			// 
			// StationIDInputDialog
			// 
			this.AcceptButton = this.button_OK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new System.Drawing.Size(312, 105);
			this.Controls.Add(this.button_Cancel);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.comboBox_IDs);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBox_Input);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StationIDInputDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
