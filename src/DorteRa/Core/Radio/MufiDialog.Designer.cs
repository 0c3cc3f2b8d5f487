using System.Windows.Forms;
using System.ComponentModel;

namespace DorteRa.Core.Radio
{
	public partial class MufiDialog
	{
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			button_OK = new System.Windows.Forms.Button();
			button_Cancel = new System.Windows.Forms.Button();
			label1 = new System.Windows.Forms.Label();
			comboBox_IDs = new System.Windows.Forms.ComboBox();
			radioView1 = new DorteRa.Core.Radio.RadioView();
			textBox_Input = new System.Windows.Forms.TextBox();
			label2 = new System.Windows.Forms.Label();
			button_Test = new System.Windows.Forms.Button();
			this.SuspendLayout();

			button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			button_OK.Location = new System.Drawing.Point(99, 546);
			button_OK.Name = "button_OK";
			button_OK.Size = new System.Drawing.Size(75, 23);
			button_OK.TabIndex = 6;
			button_OK.Text = "OK";
			button_OK.UseVisualStyleBackColor = true;
			button_OK.Click += new System.EventHandler(this.button_OK_Click);

			button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			button_Cancel.Location = new System.Drawing.Point(180, 546);
			button_Cancel.Name = "button_Cancel";
			button_Cancel.Size = new System.Drawing.Size(75, 23);
			button_Cancel.TabIndex = 7;
			button_Cancel.Text = "キャンセル";
			button_Cancel.UseVisualStyleBackColor = true;
			
			
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(12, 15);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(38, 12);
			label1.TabIndex = 0;
			label1.Text = "MufiID";
			
			comboBox_IDs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			comboBox_IDs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBox_IDs.FormattingEnabled = true;
			comboBox_IDs.Location = new System.Drawing.Point(70, 37);
			comboBox_IDs.Name = "comboBox_IDs";
			comboBox_IDs.Size = new System.Drawing.Size(185, 20);
			comboBox_IDs.TabIndex = 3;
			comboBox_IDs.SelectedIndexChanged += new System.EventHandler(this.comboBox_IDs_SelectedIndexChanged);
			comboBox_IDs.TextChanged += new System.EventHandler(this.comboBox_IDs_TextChanged);
			radioView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right)
                        | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Top)));
			radioView1.BackColor = System.Drawing.Color.Gray;
			radioView1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			radioView1.ItemWidth = 80;
			radioView1.Location = new System.Drawing.Point(14, 63);
			radioView1.MinimumSize = new System.Drawing.Size(20, 20);
			radioView1.Name = "radioView1";
			radioView1.SelectedItem = null;
			radioView1.SelectedSchedule = null;
			radioView1.SelectedStation = null;
			radioView1.Size = new System.Drawing.Size(241, 446);
			radioView1.TabIndex = 4;
			textBox_Input.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			textBox_Input.Location = new System.Drawing.Point(70, 12);
			textBox_Input.Name = "textBox_Input";
			textBox_Input.Size = new System.Drawing.Size(185, 19);
			textBox_Input.TabIndex = 1;
			textBox_Input.TextChanged += new System.EventHandler(this.textBox_Input_TextChanged);
			
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(12, 40);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(52, 12);
			label2.TabIndex = 2;
			label2.Text = "定義済み";
			
			button_Test.Location = new System.Drawing.Point(99, 515);
			button_Test.Name = "button_Test";
			button_Test.Size = new System.Drawing.Size(75, 23);
			button_Test.TabIndex = 5;
			button_Test.Text = "テスト";
			button_Test.UseVisualStyleBackColor = true;
			button_Test.Click += new System.EventHandler(this.button_Test_Click);
			AcceptButton = button_OK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = button_Cancel;
			this.ClientSize = new System.Drawing.Size(267, 581);
			this.Controls.Add(button_Test);
			this.Controls.Add(label2);
			this.Controls.Add(textBox_Input);
			this.Controls.Add(radioView1);
			this.Controls.Add(comboBox_IDs);
			this.Controls.Add(label1);
			this.Controls.Add(button_Cancel);
			this.Controls.Add(button_OK);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			this.Name = "MufiDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "MufiIDの選択";
			Load += new System.EventHandler(this.MufiSelectDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Button button_OK;
		private System.Windows.Forms.Button button_Cancel;
		private System.Windows.Forms.Label label1;
		private ComboBox comboBox_IDs;
		private RadioView radioView1;
		private TextBox textBox_Input;
		private Label label2;
		private Button button_Test;
	}
}
