/*
 * Edits the settings for an external program that data is piped to: the program path, its argument
 * text, a file extension and an output header type. The public properties read and write the
 * controls directly, so values set before ShowDialog appear in the fields, and values read
 * afterwards hold the user's last edits. OK and Cancel close the dialog through their DialogResult
 * and are also the Enter and Escape buttons. The two "..." buttons open a file picker for the
 * program and a macro editor for the arguments.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace radika
{
    /// <summary>
    /// パイプダイアログ
    /// </summary>
    public class PipeDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// 拡張子設定
        /// </summary>
        public string ExtensionSetting
        {
            // No separate copy is kept; the text box is the only storage, so reading after the
            // dialog closes returns what the user typed.
            get
            {
                return this.fileNameTextBox_Extension.Text;
            }
            set
            {
                this.fileNameTextBox_Extension.Text = value;
            }
        }

        /// <summary>
        /// 実行ファイル
        /// </summary>
        public string Path
        {
            // Also used as the starting file name of the picker opened by the program button.
            get
            {
                return this.fileNameTextBox_Program.Text;
            }
            set
            {
                this.fileNameTextBox_Program.Text = value;
            }
        }

        /// <summary>
        /// 引数
        /// </summary>
        public string Args
        {
            // Replaced as a whole when the macro editor closes with OK.
            get
            {
                return this.formTextBox_Args.Text;
            }
            set
            {
                this.formTextBox_Args.Text = value;
            }
        }

        /// <summary>
        /// ヘッダータイプ
        /// </summary>
        public PipeOutputType HeaderType
        {
            get
            {
                // The list position is the value: choosing the third entry, "PCM RAW", gives index
                // 2, cast to PipeOutputType 2; with nothing selected the index is -1, and that is
                // cast as well.
                return (PipeOutputType)this.comboBox_HeaderType.SelectedIndex;
            }
            set
            {
                // The enum value must be a valid list position from -1 to 4, or ComboBox rejects
                // it with ArgumentOutOfRangeException.
                this.comboBox_HeaderType.SelectedIndex = (int)value;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public PipeDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        ///プログラムボタンのクリック 
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void button_Program_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                // Seeding the picker with the current path makes it open at the program already
                // chosen.
                dialog.FileName = this.Path;
                // The EXE filter comes first, so it is the one selected when the picker opens.
                dialog.Filter = "EXEファイル(*.exe)|*.exe|バッチファイル(*.bat)|*.bat|すべてのファイル(*.*)|*.*";

                // Passing this form as owner keeps the picker modal over the dialog; on Cancel the
                // path stays as it was.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.Path = dialog.FileName;
                }
            }
            catch (InvalidOperationException)
            {
                // If showing the picker fails with InvalidOperationException, the path is cleared
                // rather than left as it was.
                this.Path = "";
            }

        }

        /// <summary>
        /// 引数マクロボタンのクリック
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void button_ArgsMacro_Click(object sender, EventArgs e)
        {
            DorteRa.Controls.ReplaceMacroDialog dialog
                = new DorteRa.Controls.ReplaceMacroDialog();

            // The editor works on a copy of the argument text, so Args changes only at the OK
            // check below.
            dialog.MacroText = this.Args;
            // A sample tag and sample file path give the editor concrete values to expand the
            // macros with.
            dialog.Macro = new RadikaPipeReplaceMacro(new global::DorteRa.Sound.AudioTag()
            {
                Title = "タイトル",
                Artist = "アーティスト",
                Album = "アルバム",
                Genre = "ジャンル",
                Comment = "コメント",
                Track = 1,
            }
            , @"C\:ディレクトリ\ファイル名.flv");

            if (DialogResult.OK == dialog.ShowDialog(this))
            {
                this.Args = dialog.MacroText;
            }
        }




        #region " コード " 

        /// <summary>
        /// 後始末
        /// </summary>
        /// <param name="disposing">マネージリソース、アンマネージリソースを解放するには true</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit Dispose call, not from the
            // finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void InitializeComponent()
        {
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.fileNameTextBox_Program = new DorteRa.Controls.FileNameTextBox();
            this.formTextBox_Args = new DorteRa.Controls.FormTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.button_Program = new System.Windows.Forms.Button();
            this.button_ArgsMacro = new System.Windows.Forms.Button();
            this.fileNameTextBox_Extension = new DorteRa.Controls.FileNameTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBox_HeaderType = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // button_OK
            // 
            this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Location = new System.Drawing.Point(289, 187);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 11;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(370, 187);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 12;
            this.button_Cancel.Text = "キャンセル";
            this.button_Cancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "プログラム";
            // 
            // fileNameTextBox_Program
            // 
            this.fileNameTextBox_Program.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fileNameTextBox_Program.Location = new System.Drawing.Point(107, 14);
            this.fileNameTextBox_Program.Name = "fileNameTextBox_Program";
            this.fileNameTextBox_Program.Size = new System.Drawing.Size(309, 19);
            this.fileNameTextBox_Program.TabIndex = 1;
            this.fileNameTextBox_Program.TextInputMode = DorteRa.Controls.FileNameTextBox.InputMode.Path;
            // 
            // formTextBox_Args
            // 
            this.formTextBox_Args.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.formTextBox_Args.Location = new System.Drawing.Point(107, 43);
            this.formTextBox_Args.Name = "formTextBox_Args";
            this.formTextBox_Args.Size = new System.Drawing.Size(309, 19);
            this.formTextBox_Args.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = "引数";
            // 
            // button_Program
            // 
            this.button_Program.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Program.Location = new System.Drawing.Point(422, 12);
            this.button_Program.Name = "button_Program";
            this.button_Program.Size = new System.Drawing.Size(23, 23);
            this.button_Program.TabIndex = 2;
            this.button_Program.Text = "...";
            this.button_Program.UseVisualStyleBackColor = true;
            this.button_Program.Click += new System.EventHandler(this.button_Program_Click);
            // 
            // button_ArgsMacro
            // 
            this.button_ArgsMacro.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_ArgsMacro.Location = new System.Drawing.Point(422, 41);
            this.button_ArgsMacro.Name = "button_ArgsMacro";
            this.button_ArgsMacro.Size = new System.Drawing.Size(23, 23);
            this.button_ArgsMacro.TabIndex = 5;
            this.button_ArgsMacro.Text = "...";
            this.button_ArgsMacro.UseVisualStyleBackColor = true;
            this.button_ArgsMacro.Click += new System.EventHandler(this.button_ArgsMacro_Click);
            // 
            // fileNameTextBox_Extension
            // 
            this.fileNameTextBox_Extension.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fileNameTextBox_Extension.Location = new System.Drawing.Point(107, 68);
            this.fileNameTextBox_Extension.Name = "fileNameTextBox_Extension";
            this.fileNameTextBox_Extension.Size = new System.Drawing.Size(309, 19);
            this.fileNameTextBox_Extension.TabIndex = 7;
            this.fileNameTextBox_Extension.TextInputMode = DorteRa.Controls.FileNameTextBox.InputMode.Extension;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 71);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 12);
            this.label3.TabIndex = 6;
            this.label3.Text = "拡張子";
            // 
            // comboBox_HeaderType
            // 
            this.comboBox_HeaderType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_HeaderType.FormattingEnabled = true;
            this.comboBox_HeaderType.Items.AddRange(new object[] {
            "AAC ADTS",
            "FLV",
            "PCM RAW",
            "RIFF/WAVE PCMサンプルサイズ0",
            "RIFF/WAVE PCMサンプルサイズMAX"});
            this.comboBox_HeaderType.Location = new System.Drawing.Point(107, 93);
            this.comboBox_HeaderType.Name = "comboBox_HeaderType";
            this.comboBox_HeaderType.Size = new System.Drawing.Size(309, 20);
            this.comboBox_HeaderType.TabIndex = 10;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 96);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(55, 12);
            this.label4.TabIndex = 9;
            this.label4.Text = "出力タイプ";
            // 
            // PipeDialog
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(457, 222);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboBox_HeaderType);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.fileNameTextBox_Extension);
            this.Controls.Add(this.button_ArgsMacro);
            this.Controls.Add(this.button_Program);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.formTextBox_Args);
            this.Controls.Add(this.fileNameTextBox_Program);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PipeDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "パイプ設定";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// OKボタン
        /// </summary>
        private System.Windows.Forms.Button button_OK;

        /// <summary>
        /// Cancelボタン
        /// </summary>
        private System.Windows.Forms.Button button_Cancel;

        /// <summary>
        /// Labelプログラム
        /// </summary>
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// プログラム
        /// </summary>
        private DorteRa.Controls.FileNameTextBox fileNameTextBox_Program;

        /// <summary>
        /// 引数
        /// </summary>
        private DorteRa.Controls.FormTextBox formTextBox_Args;

        /// <summary>
        /// Label引数
        /// </summary>
        private System.Windows.Forms.Label label2;

        /// <summary>
        /// プログラムボタン
        /// </summary>
        private System.Windows.Forms.Button button_Program;

        /// <summary>
        /// 引数マクロボタン
        /// </summary>
        private System.Windows.Forms.Button button_ArgsMacro;

        /// <summary>
        /// 拡張子
        /// </summary>
        private DorteRa.Controls.FileNameTextBox fileNameTextBox_Extension;

        /// <summary>
        /// Label拡張子
        /// </summary>
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// ヘッダーコンボボックス
        /// </summary>
        private System.Windows.Forms.ComboBox comboBox_HeaderType;

        /// <summary>
        /// Labelヘッダー
        /// </summary>
        private System.Windows.Forms.Label label4;

        #endregion " コード " 

    }
}
