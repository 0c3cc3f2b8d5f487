namespace radika {
    partial class SchedulePluginDialog {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.formTextBox_Title = new DorteRa.Controls.FormTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.checkBox_Enable = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.comboBox_CompleteAction = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.numericUpDown_Priority = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.formTextBox_SaveDirectory = new DorteRa.Controls.FileNameTextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.button_SaveDirectoryMacro = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.button_ImageMacro = new System.Windows.Forms.Button();
            this.checkBox_Image = new System.Windows.Forms.CheckBox();
            this.button_Image = new System.Windows.Forms.Button();
            this.fileNameTextBox_Image = new DorteRa.Controls.FileNameTextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.numericUpDown_Track = new System.Windows.Forms.NumericUpDown();
            this.checkBox_Track = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.checkBox_Comment = new System.Windows.Forms.CheckBox();
            this.button_TagTitleMacro = new System.Windows.Forms.Button();
            this.checkBox_Genre = new System.Windows.Forms.CheckBox();
            this.formTextBox_TagTitle = new DorteRa.Controls.FormTextBox();
            this.checkBox_Album = new System.Windows.Forms.CheckBox();
            this.button_CommentMacro = new System.Windows.Forms.Button();
            this.checkBox_Artist = new System.Windows.Forms.CheckBox();
            this.checkBox_TagTitle = new System.Windows.Forms.CheckBox();
            this.formTextBox_Comment = new DorteRa.Controls.FormTextBox();
            this.button_GenreMacro = new System.Windows.Forms.Button();
            this.formTextBox_Genre = new DorteRa.Controls.FormTextBox();
            this.button_AlbumMacro = new System.Windows.Forms.Button();
            this.formTextBox_Album = new DorteRa.Controls.FormTextBox();
            this.button_ArtistMacro = new System.Windows.Forms.Button();
            this.formTextBox_Artist = new DorteRa.Controls.FormTextBox();
            this.comboBox_Station = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.checkBox_IsPlayng = new System.Windows.Forms.CheckBox();
            this.checkBox_IsRecording = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Priority)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Track)).BeginInit();
            this.SuspendLayout();
            // 
            // button_OK
            // 
            this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Location = new System.Drawing.Point(739, 516);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 10;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.CausesValidation = false;
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(820, 516);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 11;
            this.button_Cancel.Text = "キャンセル";
            this.button_Cancel.UseVisualStyleBackColor = true;
            // 
            // formTextBox_Title
            // 
            this.formTextBox_Title.Location = new System.Drawing.Point(56, 36);
            this.formTextBox_Title.Name = "formTextBox_Title";
            this.formTextBox_Title.Size = new System.Drawing.Size(394, 19);
            this.formTextBox_Title.TabIndex = 2;
            this.formTextBox_Title.Validating += new System.ComponentModel.CancelEventHandler(this.formTextBox_Title_Validating);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 39);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "予約名";
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(14, 87);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(436, 423);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "予定";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // checkBox_Enable
            // 
            this.checkBox_Enable.AutoSize = true;
            this.checkBox_Enable.Checked = true;
            this.checkBox_Enable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_Enable.Location = new System.Drawing.Point(12, 12);
            this.checkBox_Enable.Name = "checkBox_Enable";
            this.checkBox_Enable.Size = new System.Drawing.Size(104, 16);
            this.checkBox_Enable.TabIndex = 0;
            this.checkBox_Enable.Text = "スケジュール有効";
            this.checkBox_Enable.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 21);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(167, 12);
            this.label5.TabIndex = 0;
            this.label5.Text = "スケジュール完了動作の明示指定";
            // 
            // comboBox_CompleteAction
            // 
            this.comboBox_CompleteAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_CompleteAction.FormattingEnabled = true;
            this.comboBox_CompleteAction.Items.AddRange(new object[] {
            "共通の設定を使用する",
            "スタンバイ",
            "休止状態",
            "再起動",
            "シャットダウン",
            "アプリ終了"});
            this.comboBox_CompleteAction.Location = new System.Drawing.Point(179, 18);
            this.comboBox_CompleteAction.Name = "comboBox_CompleteAction";
            this.comboBox_CompleteAction.Size = new System.Drawing.Size(248, 20);
            this.comboBox_CompleteAction.TabIndex = 1;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.numericUpDown_Priority);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.formTextBox_SaveDirectory);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.button_SaveDirectoryMacro);
            this.groupBox2.Controls.Add(this.comboBox_CompleteAction);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Location = new System.Drawing.Point(459, 87);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(436, 110);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "オプション";
            // 
            // numericUpDown_Priority
            // 
            this.numericUpDown_Priority.Location = new System.Drawing.Point(179, 83);
            this.numericUpDown_Priority.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDown_Priority.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            -2147483648});
            this.numericUpDown_Priority.Name = "numericUpDown_Priority";
            this.numericUpDown_Priority.Size = new System.Drawing.Size(120, 19);
            this.numericUpDown_Priority.TabIndex = 8;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(6, 85);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(41, 12);
            this.label11.TabIndex = 7;
            this.label11.Text = "優先度";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(180, 68);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(192, 12);
            this.label10.TabIndex = 5;
            this.label10.Text = "*オプションの｢保存ディレクトリ｣内に作成";
            // 
            // formTextBox_SaveDirectory
            // 
            this.formTextBox_SaveDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.formTextBox_SaveDirectory.Location = new System.Drawing.Point(179, 46);
            this.formTextBox_SaveDirectory.Name = "formTextBox_SaveDirectory";
            this.formTextBox_SaveDirectory.Size = new System.Drawing.Size(222, 19);
            this.formTextBox_SaveDirectory.TabIndex = 3;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 49);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(90, 12);
            this.label6.TabIndex = 2;
            this.label6.Text = "保存ディレクトリ名";
            // 
            // button_SaveDirectoryMacro
            // 
            this.button_SaveDirectoryMacro.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_SaveDirectoryMacro.Location = new System.Drawing.Point(407, 44);
            this.button_SaveDirectoryMacro.Name = "button_SaveDirectoryMacro";
            this.button_SaveDirectoryMacro.Size = new System.Drawing.Size(23, 23);
            this.button_SaveDirectoryMacro.TabIndex = 4;
            this.button_SaveDirectoryMacro.Text = "...";
            this.button_SaveDirectoryMacro.UseVisualStyleBackColor = true;
            this.button_SaveDirectoryMacro.Click += new System.EventHandler(this.button_SaveDirectoryMacro_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.button_ImageMacro);
            this.groupBox3.Controls.Add(this.checkBox_Image);
            this.groupBox3.Controls.Add(this.button_Image);
            this.groupBox3.Controls.Add(this.fileNameTextBox_Image);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.numericUpDown_Track);
            this.groupBox3.Controls.Add(this.checkBox_Track);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.checkBox_Comment);
            this.groupBox3.Controls.Add(this.button_TagTitleMacro);
            this.groupBox3.Controls.Add(this.checkBox_Genre);
            this.groupBox3.Controls.Add(this.formTextBox_TagTitle);
            this.groupBox3.Controls.Add(this.checkBox_Album);
            this.groupBox3.Controls.Add(this.button_CommentMacro);
            this.groupBox3.Controls.Add(this.checkBox_Artist);
            this.groupBox3.Controls.Add(this.checkBox_TagTitle);
            this.groupBox3.Controls.Add(this.formTextBox_Comment);
            this.groupBox3.Controls.Add(this.button_GenreMacro);
            this.groupBox3.Controls.Add(this.formTextBox_Genre);
            this.groupBox3.Controls.Add(this.button_AlbumMacro);
            this.groupBox3.Controls.Add(this.formTextBox_Album);
            this.groupBox3.Controls.Add(this.button_ArtistMacro);
            this.groupBox3.Controls.Add(this.formTextBox_Artist);
            this.groupBox3.Location = new System.Drawing.Point(459, 203);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(436, 307);
            this.groupBox3.TabIndex = 9;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "タグ";
            // 
            // button_ImageMacro
            // 
            this.button_ImageMacro.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_ImageMacro.Enabled = false;
            this.button_ImageMacro.Location = new System.Drawing.Point(407, 259);
            this.button_ImageMacro.Name = "button_ImageMacro";
            this.button_ImageMacro.Size = new System.Drawing.Size(23, 23);
            this.button_ImageMacro.TabIndex = 25;
            this.button_ImageMacro.Text = "...";
            this.button_ImageMacro.UseVisualStyleBackColor = true;
            this.button_ImageMacro.Click += new System.EventHandler(this.button_ImageMacro_Click);
            // 
            // checkBox_Image
            // 
            this.checkBox_Image.AutoSize = true;
            this.checkBox_Image.Location = new System.Drawing.Point(6, 263);
            this.checkBox_Image.Name = "checkBox_Image";
            this.checkBox_Image.Size = new System.Drawing.Size(66, 16);
            this.checkBox_Image.TabIndex = 22;
            this.checkBox_Image.Text = "ジャケット";
            this.checkBox_Image.UseVisualStyleBackColor = true;
            this.checkBox_Image.CheckedChanged += new System.EventHandler(this.checkBox_Image_CheckedChanged);
            // 
            // button_Image
            // 
            this.button_Image.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Image.Enabled = false;
            this.button_Image.Location = new System.Drawing.Point(378, 259);
            this.button_Image.Name = "button_Image";
            this.button_Image.Size = new System.Drawing.Size(23, 23);
            this.button_Image.TabIndex = 24;
            this.button_Image.Text = "...";
            this.button_Image.UseVisualStyleBackColor = true;
            this.button_Image.Click += new System.EventHandler(this.button_Image_Click);
            // 
            // fileNameTextBox_Image
            // 
            this.fileNameTextBox_Image.Enabled = false;
            this.fileNameTextBox_Image.Location = new System.Drawing.Point(88, 261);
            this.fileNameTextBox_Image.Multiline = true;
            this.fileNameTextBox_Image.Name = "fileNameTextBox_Image";
            this.fileNameTextBox_Image.Size = new System.Drawing.Size(284, 38);
            this.fileNameTextBox_Image.TabIndex = 23;
            this.fileNameTextBox_Image.TextInputMode = DorteRa.Controls.FileNameTextBox.InputMode.Path;
            this.fileNameTextBox_Image.Validating += new System.ComponentModel.CancelEventHandler(this.fileNameTextBox_Image_Validating);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(214, 238);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(105, 12);
            this.label9.TabIndex = 18;
            this.label9.Text = "*実行するたび加算。";
            // 
            // numericUpDown_Track
            // 
            this.numericUpDown_Track.Enabled = false;
            this.numericUpDown_Track.Location = new System.Drawing.Point(88, 236);
            this.numericUpDown_Track.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numericUpDown_Track.Name = "numericUpDown_Track";
            this.numericUpDown_Track.Size = new System.Drawing.Size(120, 19);
            this.numericUpDown_Track.TabIndex = 17;
            // 
            // checkBox_Track
            // 
            this.checkBox_Track.AutoSize = true;
            this.checkBox_Track.Location = new System.Drawing.Point(6, 237);
            this.checkBox_Track.Name = "checkBox_Track";
            this.checkBox_Track.Size = new System.Drawing.Size(79, 16);
            this.checkBox_Track.TabIndex = 16;
            this.checkBox_Track.Text = "トラック番号";
            this.checkBox_Track.UseVisualStyleBackColor = true;
            this.checkBox_Track.CheckedChanged += new System.EventHandler(this.checkBox_Track_CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(4, 21);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(305, 12);
            this.label7.TabIndex = 0;
            this.label7.Text = "*チェックしない限りオプションの｢デフォルトのタグ｣が適用されます。";
            // 
            // checkBox_Comment
            // 
            this.checkBox_Comment.AutoSize = true;
            this.checkBox_Comment.Location = new System.Drawing.Point(6, 150);
            this.checkBox_Comment.Name = "checkBox_Comment";
            this.checkBox_Comment.Size = new System.Drawing.Size(57, 16);
            this.checkBox_Comment.TabIndex = 13;
            this.checkBox_Comment.Text = "コメント";
            this.checkBox_Comment.UseVisualStyleBackColor = true;
            this.checkBox_Comment.CheckedChanged += new System.EventHandler(this.checkBox_Comment_CheckedChanged);
            // 
            // button_TagTitleMacro
            // 
            this.button_TagTitleMacro.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_TagTitleMacro.Enabled = false;
            this.button_TagTitleMacro.Location = new System.Drawing.Point(407, 41);
            this.button_TagTitleMacro.Name = "button_TagTitleMacro";
            this.button_TagTitleMacro.Size = new System.Drawing.Size(23, 23);
            this.button_TagTitleMacro.TabIndex = 3;
            this.button_TagTitleMacro.Text = "...";
            this.button_TagTitleMacro.UseVisualStyleBackColor = true;
            this.button_TagTitleMacro.Click += new System.EventHandler(this.button_TagTitleMacro_Click);
            // 
            // checkBox_Genre
            // 
            this.checkBox_Genre.AutoSize = true;
            this.checkBox_Genre.Location = new System.Drawing.Point(6, 121);
            this.checkBox_Genre.Name = "checkBox_Genre";
            this.checkBox_Genre.Size = new System.Drawing.Size(61, 16);
            this.checkBox_Genre.TabIndex = 10;
            this.checkBox_Genre.Text = "ジャンル";
            this.checkBox_Genre.UseVisualStyleBackColor = true;
            this.checkBox_Genre.CheckedChanged += new System.EventHandler(this.checkBox_Genre_CheckedChanged);
            // 
            // formTextBox_TagTitle
            // 
            this.formTextBox_TagTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.formTextBox_TagTitle.Enabled = false;
            this.formTextBox_TagTitle.Location = new System.Drawing.Point(88, 43);
            this.formTextBox_TagTitle.Name = "formTextBox_TagTitle";
            this.formTextBox_TagTitle.Size = new System.Drawing.Size(313, 19);
            this.formTextBox_TagTitle.TabIndex = 2;
            // 
            // checkBox_Album
            // 
            this.checkBox_Album.AutoSize = true;
            this.checkBox_Album.Location = new System.Drawing.Point(6, 95);
            this.checkBox_Album.Name = "checkBox_Album";
            this.checkBox_Album.Size = new System.Drawing.Size(63, 16);
            this.checkBox_Album.TabIndex = 7;
            this.checkBox_Album.Text = "アルバム";
            this.checkBox_Album.UseVisualStyleBackColor = true;
            this.checkBox_Album.CheckedChanged += new System.EventHandler(this.checkBox_Album_CheckedChanged);
            // 
            // button_CommentMacro
            // 
            this.button_CommentMacro.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_CommentMacro.Enabled = false;
            this.button_CommentMacro.Location = new System.Drawing.Point(407, 146);
            this.button_CommentMacro.Name = "button_CommentMacro";
            this.button_CommentMacro.Size = new System.Drawing.Size(23, 23);
            this.button_CommentMacro.TabIndex = 15;
            this.button_CommentMacro.Text = "...";
            this.button_CommentMacro.UseVisualStyleBackColor = true;
            this.button_CommentMacro.Click += new System.EventHandler(this.button_CommentMacro_Click);
            // 
            // checkBox_Artist
            // 
            this.checkBox_Artist.AutoSize = true;
            this.checkBox_Artist.Location = new System.Drawing.Point(6, 70);
            this.checkBox_Artist.Name = "checkBox_Artist";
            this.checkBox_Artist.Size = new System.Drawing.Size(76, 16);
            this.checkBox_Artist.TabIndex = 4;
            this.checkBox_Artist.Text = "アーティスト";
            this.checkBox_Artist.UseVisualStyleBackColor = true;
            this.checkBox_Artist.CheckedChanged += new System.EventHandler(this.checkBox_Artist_CheckedChanged);
            // 
            // checkBox_TagTitle
            // 
            this.checkBox_TagTitle.AutoSize = true;
            this.checkBox_TagTitle.Location = new System.Drawing.Point(6, 45);
            this.checkBox_TagTitle.Name = "checkBox_TagTitle";
            this.checkBox_TagTitle.Size = new System.Drawing.Size(59, 16);
            this.checkBox_TagTitle.TabIndex = 1;
            this.checkBox_TagTitle.Text = "タイトル";
            this.checkBox_TagTitle.UseVisualStyleBackColor = true;
            this.checkBox_TagTitle.CheckedChanged += new System.EventHandler(this.checkBox_TagTitle_CheckedChanged);
            // 
            // formTextBox_Comment
            // 
            this.formTextBox_Comment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.formTextBox_Comment.Enabled = false;
            this.formTextBox_Comment.Location = new System.Drawing.Point(88, 148);
            this.formTextBox_Comment.Multiline = true;
            this.formTextBox_Comment.Name = "formTextBox_Comment";
            this.formTextBox_Comment.Size = new System.Drawing.Size(313, 82);
            this.formTextBox_Comment.TabIndex = 14;
            // 
            // button_GenreMacro
            // 
            this.button_GenreMacro.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_GenreMacro.Enabled = false;
            this.button_GenreMacro.Location = new System.Drawing.Point(407, 117);
            this.button_GenreMacro.Name = "button_GenreMacro";
            this.button_GenreMacro.Size = new System.Drawing.Size(23, 23);
            this.button_GenreMacro.TabIndex = 12;
            this.button_GenreMacro.Text = "...";
            this.button_GenreMacro.UseVisualStyleBackColor = true;
            this.button_GenreMacro.Click += new System.EventHandler(this.button_GenreMacro_Click);
            // 
            // formTextBox_Genre
            // 
            this.formTextBox_Genre.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.formTextBox_Genre.Enabled = false;
            this.formTextBox_Genre.Location = new System.Drawing.Point(88, 119);
            this.formTextBox_Genre.Name = "formTextBox_Genre";
            this.formTextBox_Genre.Size = new System.Drawing.Size(313, 19);
            this.formTextBox_Genre.TabIndex = 11;
            // 
            // button_AlbumMacro
            // 
            this.button_AlbumMacro.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_AlbumMacro.Enabled = false;
            this.button_AlbumMacro.Location = new System.Drawing.Point(407, 91);
            this.button_AlbumMacro.Name = "button_AlbumMacro";
            this.button_AlbumMacro.Size = new System.Drawing.Size(23, 23);
            this.button_AlbumMacro.TabIndex = 9;
            this.button_AlbumMacro.Text = "...";
            this.button_AlbumMacro.UseVisualStyleBackColor = true;
            this.button_AlbumMacro.Click += new System.EventHandler(this.button_AlbumMacro_Click);
            // 
            // formTextBox_Album
            // 
            this.formTextBox_Album.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.formTextBox_Album.Enabled = false;
            this.formTextBox_Album.Location = new System.Drawing.Point(88, 93);
            this.formTextBox_Album.Name = "formTextBox_Album";
            this.formTextBox_Album.Size = new System.Drawing.Size(313, 19);
            this.formTextBox_Album.TabIndex = 8;
            // 
            // button_ArtistMacro
            // 
            this.button_ArtistMacro.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_ArtistMacro.Enabled = false;
            this.button_ArtistMacro.Location = new System.Drawing.Point(407, 66);
            this.button_ArtistMacro.Name = "button_ArtistMacro";
            this.button_ArtistMacro.Size = new System.Drawing.Size(23, 23);
            this.button_ArtistMacro.TabIndex = 6;
            this.button_ArtistMacro.Text = "...";
            this.button_ArtistMacro.UseVisualStyleBackColor = true;
            this.button_ArtistMacro.Click += new System.EventHandler(this.button_ArtistMacro_Click);
            // 
            // formTextBox_Artist
            // 
            this.formTextBox_Artist.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.formTextBox_Artist.Enabled = false;
            this.formTextBox_Artist.Location = new System.Drawing.Point(88, 68);
            this.formTextBox_Artist.Name = "formTextBox_Artist";
            this.formTextBox_Artist.Size = new System.Drawing.Size(313, 19);
            this.formTextBox_Artist.TabIndex = 5;
            // 
            // comboBox_Station
            // 
            this.comboBox_Station.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Station.FormattingEnabled = true;
            this.comboBox_Station.Location = new System.Drawing.Point(56, 61);
            this.comboBox_Station.Name = "comboBox_Station";
            this.comboBox_Station.Size = new System.Drawing.Size(394, 20);
            this.comboBox_Station.TabIndex = 4;
            this.comboBox_Station.Validating += new System.ComponentModel.CancelEventHandler(this.comboBox_Station_Validating);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(10, 64);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(17, 12);
            this.label8.TabIndex = 3;
            this.label8.Text = "局";
            // 
            // checkBox_IsPlayng
            // 
            this.checkBox_IsPlayng.AutoSize = true;
            this.checkBox_IsPlayng.Location = new System.Drawing.Point(465, 62);
            this.checkBox_IsPlayng.Name = "checkBox_IsPlayng";
            this.checkBox_IsPlayng.Size = new System.Drawing.Size(48, 16);
            this.checkBox_IsPlayng.TabIndex = 7;
            this.checkBox_IsPlayng.Text = "聴取";
            this.checkBox_IsPlayng.UseVisualStyleBackColor = true;
            // 
            // checkBox_IsRecording
            // 
            this.checkBox_IsRecording.AutoSize = true;
            this.checkBox_IsRecording.Location = new System.Drawing.Point(465, 38);
            this.checkBox_IsRecording.Name = "checkBox_IsRecording";
            this.checkBox_IsRecording.Size = new System.Drawing.Size(48, 16);
            this.checkBox_IsRecording.TabIndex = 6;
            this.checkBox_IsRecording.Text = "録音";
            this.checkBox_IsRecording.UseVisualStyleBackColor = true;
            // 
            // SchedulePluginDialog
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(907, 551);
            this.Controls.Add(this.checkBox_IsPlayng);
            this.Controls.Add(this.checkBox_IsRecording);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.comboBox_Station);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.checkBox_Enable);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.formTextBox_Title);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SchedulePluginDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "スケジュール";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ScheduleDialog_FormClosing);
            this.Load += new System.EventHandler(this.ScheduleDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Priority)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Track)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;
        private DorteRa.Controls.FormTextBox formTextBox_Title;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.CheckBox checkBox_Enable;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox comboBox_CompleteAction;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button button_SaveDirectoryMacro;
        private DorteRa.Controls.FileNameTextBox formTextBox_SaveDirectory;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button button_ArtistMacro;
        private DorteRa.Controls.FormTextBox formTextBox_Artist;
        private System.Windows.Forms.Button button_CommentMacro;
        private DorteRa.Controls.FormTextBox formTextBox_Comment;
        private System.Windows.Forms.Button button_GenreMacro;
        private DorteRa.Controls.FormTextBox formTextBox_Genre;
        private System.Windows.Forms.Button button_AlbumMacro;
        private DorteRa.Controls.FormTextBox formTextBox_Album;
        private System.Windows.Forms.Button button_TagTitleMacro;
        private DorteRa.Controls.FormTextBox formTextBox_TagTitle;
        private System.Windows.Forms.CheckBox checkBox_Comment;
        private System.Windows.Forms.CheckBox checkBox_Genre;
        private System.Windows.Forms.CheckBox checkBox_Album;
        private System.Windows.Forms.CheckBox checkBox_Artist;
        private System.Windows.Forms.CheckBox checkBox_TagTitle;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox comboBox_Station;
        private System.Windows.Forms.NumericUpDown numericUpDown_Track;
        private System.Windows.Forms.CheckBox checkBox_Track;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox checkBox_IsPlayng;
        private System.Windows.Forms.CheckBox checkBox_IsRecording;
        private System.Windows.Forms.CheckBox checkBox_Image;
        private System.Windows.Forms.Button button_Image;
        private DorteRa.Controls.FileNameTextBox fileNameTextBox_Image;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown numericUpDown_Priority;
        private System.Windows.Forms.Button button_ImageMacro;
    }
}
