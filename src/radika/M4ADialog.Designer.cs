namespace radika
{
    partial class M4ADialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        private void InitializeComponent()
        {
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.checkBox_EnabledReleaseDate = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBox_Podcast = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // button_OK
            // 
            this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Location = new System.Drawing.Point(79, 86);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 0;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(160, 86);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 1;
            this.button_Cancel.Text = "キャンセル";
            this.button_Cancel.UseVisualStyleBackColor = true;
            // 
            // checkBox_EnabledReleaseDate
            // 
            this.checkBox_EnabledReleaseDate.AutoSize = true;
            this.checkBox_EnabledReleaseDate.Location = new System.Drawing.Point(12, 12);
            this.checkBox_EnabledReleaseDate.Name = "checkBox_EnabledReleaseDate";
            this.checkBox_EnabledReleaseDate.Size = new System.Drawing.Size(230, 16);
            this.checkBox_EnabledReleaseDate.TabIndex = 2;
            this.checkBox_EnabledReleaseDate.Text = "タグ｢年｣の項目を｢リリース日｣として使用する";
            this.checkBox_EnabledReleaseDate.UseVisualStyleBackColor = true;
            this.checkBox_EnabledReleaseDate.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(12, 31);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(221, 25);
            this.label1.TabIndex = 3;
            this.label1.Text = "*｢年｣項目を｢リリース日｣として使用しますが、プレイヤーによっては未対応の場合もあります。";
            // 
            // checkBox_Podcast
            // 
            this.checkBox_Podcast.AutoSize = true;
            this.checkBox_Podcast.Location = new System.Drawing.Point(12, 59);
            this.checkBox_Podcast.Name = "checkBox_Podcast";
            this.checkBox_Podcast.Size = new System.Drawing.Size(120, 16);
            this.checkBox_Podcast.TabIndex = 4;
            this.checkBox_Podcast.Text = "｢ポッドキャスト｣フラグ";
            this.checkBox_Podcast.UseVisualStyleBackColor = true;
            // 
            // M4ADialog
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(247, 121);
            this.Controls.Add(this.checkBox_Podcast);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBox_EnabledReleaseDate);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "M4ADialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "M4A出力設定";
            this.Load += new System.EventHandler(this.M4ADialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.CheckBox checkBox_EnabledReleaseDate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBox_Podcast;
    }
}
