/*
 * Provides the TBS settings dialog and the plugin class that exposes the TBS getter. TBSDialog has
 * a Test button that opens today's feed URL with the system's default handler. Its OK and Cancel
 * buttons close it through their DialogResult values and do nothing else. TBSProgramGeterPlugin
 * hands a new TBSProgramGeter and the "TBS_" prefix to its base class, and reports a title, a
 * description and the Guid set by its attribute.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace DorteRa.Core.Radio {
    /// <summary>TBSラジオの設定ダイアログです。</summary>
    public class TBSDialog : Form {
        private System.ComponentModel.IContainer components;

        public TBSDialog() {
            this.InitializeComponent();
        }

        private System.Windows.Forms.Button button_Test;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;

        private void TBSDialog_Load(object sender, EventArgs e) {

        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.button_Test = new System.Windows.Forms.Button();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button_Test
            // 
            this.button_Test.Location = new System.Drawing.Point(12, 12);
            this.button_Test.Name = "button_Test";
            this.button_Test.Size = new System.Drawing.Size(75, 23);
            this.button_Test.TabIndex = 0;
            this.button_Test.Text = "テスト";
            this.button_Test.UseVisualStyleBackColor = true;
            this.button_Test.Click += new System.EventHandler(this.button_Test_Click);
            // 
            // button_OK
            // 
            this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Location = new System.Drawing.Point(11, 43);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 1;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(92, 43);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 2;
            this.button_Cancel.Text = "キャンセル";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // TBSDialog
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(179, 78);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Test);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TBSDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "TBSラジオの設定";
            this.Load += new System.EventHandler(this.TBSDialog_Load);
            this.ResumeLayout(false);

        }

        private void button_Test_Click(object sender, EventArgs e) {
            var aDate = DateTime.Now;
            try {
                // Builds the same daily URL format that the getter downloads. Any failure to
                // launch a handler is swallowed.
                Process.Start(
                    "http://www.tbs.co.jp/radio/todays954/" +
                    aDate.ToString("yyyy") + "/" + aDate.ToString("MM") + "/" + aDate.ToString("dd") + ".xml"
                );
            } catch {
            }
        }

        private void button_OK_Click(object sender, EventArgs e) {
        }

        private void button_Cancel_Click(object sender, EventArgs e) {
        }

    }
    [System.Runtime.InteropServices.Guid("A08B4A42-D83B-4199-B4B2-7274ECFF8171")]
    public class TBSProgramGeterPlugin : DBRadioProgramGeter, IRadioProgramGeterPlugin, IRadioProgramGeter {

        /// <summary>
        /// A new TBSProgramGeter and the "TBS_" prefix are passed to the base constructor.
        /// </summary>
        public TBSProgramGeterPlugin()
            : base(new TBSProgramGeter(), "TBS_") {
        }

        #region プロパティ
        public string Title {
            get {
                return "TBSラジオ番組";
            }
        }

        public string Description {
            get {
                return "TBSラジオの番組表から番組情報を取得します。\r\nラジコ番組表より一部詳しい情報が載っています。\r\n番組情報も随時更新されています。";
            }
        }
        #endregion

        #region IRadioProgramGeterPlugin メンバ

        public Guid Guid {
            // Reads the Guid attribute on the concrete type, so the value stays the same from run
            // to run.
            get { return this.GetType().GUID; }
        }
        #endregion
    }
}
