/*
 * Backs a modal form for editing one schedule: each public property reads or writes one control
 * directly, so the controls themselves are the only state and callers fill them before ShowDialog
 * and read them after. Station names come from the app at construction, and PluginEditArea hands
 * out an empty group box for the caller to populate. Tag checkboxes switch their text boxes and
 * macro buttons on and off, and each macro button opens a ReplaceMacroDialog previewed with fixed
 * sample data. Pressing OK runs Validating on enabled controls in FormClosing and keeps the form
 * open on any failure.
 */
#region

using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DorteRa.Controls;
using DorteRa.Core.Radio;
using DorteRa.Sound;

#endregion

namespace radika {
    public partial class SchedulePluginDialog : Form {

        /// <summary>
        /// Stations are listed in the order app.Stations yields them, and only their names are
        /// stored, so Station later returns a name rather than a RadikaStation.
        /// </summary>
        public SchedulePluginDialog(RadikaApp app) {
            if (app == null)
                throw new ArgumentNullException("app");

            InitializeComponent();

            // Preselects the first completion entry so CompleteAction never starts as index -1
            // before a caller sets it.
            comboBox_CompleteAction.SelectedIndex = 0;
            foreach (RadikaStation station in app.Stations) {
                comboBox_Station.Items.Add(station.Name);
            }
        }

        public bool ScheduleEnabled {
            get { return checkBox_Enable.Checked; }
            set { checkBox_Enable.Checked = value; }
        }

        public bool IsRecording {
            get { return checkBox_IsRecording.Checked; }
            set { checkBox_IsRecording.Checked = value; }
        }

        public bool IsPlaying {
            get { return checkBox_IsPlayng.Checked; }
            set { checkBox_IsPlayng.Checked = value; }
        }

        public string ScheduleTitle {
            get { return formTextBox_Title.Text; }
            set { formTextBox_Title.Text = value; }
        }

        public string TagTitle {
            get { return formTextBox_TagTitle.Text; }
            set { formTextBox_TagTitle.Text = value; }
        }


        public string Artist {
            get { return formTextBox_Artist.Text; }
            set { formTextBox_Artist.Text = value; }
        }


        public string Album {
            get { return formTextBox_Album.Text; }
            set { formTextBox_Album.Text = value; }
        }

        public string Genre {
            get { return formTextBox_Genre.Text; }
            set { formTextBox_Genre.Text = value; }
        }

        public string Comment {
            get { return formTextBox_Comment.Text; }
            set { formTextBox_Comment.Text = value; }
        }

        /// <summary>
        /// The designer gives this control a range of 0 to 100000; NumericUpDown throws
        /// ArgumentOutOfRangeException when the setter gets a value outside it.
        /// </summary>
        public int Track {
            get { return decimal.ToInt32(numericUpDown_Track.Value); }
            set { numericUpDown_Track.Value = value; }
        }

        public string Image {
            get { return fileNameTextBox_Image.Text; }
            set { fileNameTextBox_Image.Text = value; }
        }

        public bool EnableTagTitle {
            get { return checkBox_TagTitle.Checked; }
            set { checkBox_TagTitle.Checked = value; }
        }

        public bool EnableArtist {
            get { return checkBox_Artist.Checked; }
            set { checkBox_Artist.Checked = value; }
        }

        public bool EnableAlbum {
            get { return checkBox_Album.Checked; }
            set { checkBox_Album.Checked = value; }
        }

        public bool EnableGenre {
            get { return checkBox_Genre.Checked; }
            set { checkBox_Genre.Checked = value; }
        }

        public bool EnableComment {
            get { return checkBox_Comment.Checked; }
            set { checkBox_Comment.Checked = value; }
        }

        public bool EnableTrack {
            get { return checkBox_Track.Checked; }
            set { checkBox_Track.Checked = value; }
        }

        /// <summary>
        /// Setting any Enable* property raises CheckedChanged, so the handlers below also enable or
        /// disable the matching inputs when a caller loads saved values.
        /// </summary>
        public bool EnableImage {
            get { return checkBox_Image.Checked; }
            set { checkBox_Image.Checked = value; }
        }

        public string SaveDirectory {
            get { return formTextBox_SaveDirectory.Text; }
            set { formTextBox_SaveDirectory.Text = value; }
        }

        /// <summary>
        /// Casts the list position straight to the enum, so it only works while the enum numbers
        /// follow the six combo items in order; a value outside 0..5 makes the setter throw.
        /// </summary>
        public CompleteAction CompleteAction {
            get { return (CompleteAction) comboBox_CompleteAction.SelectedIndex; }
            set { comboBox_CompleteAction.SelectedIndex = (int) value; }
        }

        public string Station {
            get { return comboBox_Station.Text; }
            set { comboBox_Station.Text = value; }
        }

        /// <summary>
        /// Disabling the combo also exempts it from comboBox_Station_Validating, because
        /// FormClosing validates only enabled controls.
        /// </summary>
        public bool EnabledStation {
            get { return comboBox_Station.Enabled; }
            set { comboBox_Station.Enabled = value; }
        }

        public GroupBox PluginEditArea {
            get { return groupBox1; }
        }

        /// <summary>
        /// Range is -10 to 10 as set in the designer; out-of-range values passed to the setter
        /// throw.
        /// </summary>
        public int Priority {
            get {
                return decimal.ToInt32(numericUpDown_Priority.Value);
            }
            set {
                numericUpDown_Priority.Value = value;
            }
        }

        private void ScheduleDialog_Load(object sender, EventArgs e) {

        }

        /// <summary>
        /// Only the OK path is checked: button_OK carries DialogResult.OK, while Cancel and the
        /// close box leave another result and close without validation.
        /// </summary>
        private void ScheduleDialog_FormClosing(object sender, FormClosingEventArgs e) {
            if (DialogResult.OK == this.DialogResult) {
                // Runs every Validating handler on enabled children; a disabled tag box or station
                // combo is skipped, and any handler that cancels keeps the dialog open.
                e.Cancel = !this.ValidateChildren(ValidationConstraints.Enabled);

                // The record/listen check only ever sets Cancel to true, so a failure from
                // ValidateChildren above still stands even when this check passes and clears its
                // icon.
                if (!IsRecording && !IsPlaying) {
                    errorProvider1.SetError(checkBox_IsRecording, "録音するか聴取するかを最低一つチェックしてください。");
                    errorProvider1.SetIconAlignment(checkBox_IsRecording, ErrorIconAlignment.TopLeft);
                    e.Cancel = true;
                    return;
                }
                errorProvider1.SetError(checkBox_IsRecording, null);
            }
        }

        private void button_OK_Click(object sender, EventArgs e) {
        }

        #region マクロUI

        /// <summary>
        /// The macro preview is fed constant sample strings and today's date as yyyyMMdd, not the
        /// schedule being edited; the text box changes only when the macro dialog returns OK.
        /// </summary>
        private void button_SaveDirectoryMacro_Click(object sender, EventArgs e) {
            var dialog = new ReplaceMacroDialog();
            dialog.MacroText = formTextBox_SaveDirectory.Text;
            dialog.Macro = new RadikaFileNameReplaceMacro("TBSラジオ", "予約名", new AudioTag {Title = "タイトル", Artist = "アーティスト", Album = "アルバム", Genre = "ジャンル", Comment = "コメント", Track = 1}, new RadioProgram(DateTime.Today.ToString("yyyyMMdd"), "番組タイトル", "番組ジャンル", "番組パーソナリティー", "番組コメント", "番組URL"));

            if (DialogResult.OK == dialog.ShowDialog(this))
                formTextBox_SaveDirectory.Text = dialog.MacroText;
        }

        private void button_TagTitleMacro_Click(object sender, EventArgs e) {
            var dialog = new ReplaceMacroDialog();
            dialog.MacroText = formTextBox_TagTitle.Text;
            // Title uses the title-specific macro type with a sample AudioTag, unlike the other
            // tag fields, which go through EditIDTagMacro without a tag.
            dialog.Macro = new RadikaIDTagTitleReplaceMacro("TBSラジオ", "予約名", new AudioTag {Title = "タイトル", Artist = "アーティスト", Album = "アルバム", Genre = "ジャンル", Comment = "コメント", Track = 1}, new RadioProgram(DateTime.Today.ToString("yyyyMMdd"), "番組タイトル", "番組ジャンル", "番組パーソナリティー", "番組コメント", "番組URL"));

            if (DialogResult.OK == dialog.ShowDialog(this))
                formTextBox_TagTitle.Text = dialog.MacroText;

        }

        private void button_ArtistMacro_Click(object sender, EventArgs e) {
            EditIDTagMacro(formTextBox_Artist);
        }

        private void button_AlbumMacro_Click(object sender, EventArgs e) {
            EditIDTagMacro(formTextBox_Album);
        }

        private void button_GenreMacro_Click(object sender, EventArgs e) {
            EditIDTagMacro(formTextBox_Genre);
        }

        private void button_CommentMacro_Click(object sender, EventArgs e) {
            EditIDTagMacro(formTextBox_Comment);
        }

        private void button_Image_Click(object sender, EventArgs e) {
            var dialog = new StationImageDialog();
            dialog.FilePath = fileNameTextBox_Image.Text;

            // 画像選択ダイアログを開く
            if (dialog.ShowDialog(this) == DialogResult.OK) {
                // Focus moves to the path box before its text changes, so its Validating handler
                // runs once focus leaves it again.
                fileNameTextBox_Image.Select();
                fileNameTextBox_Image.Text = dialog.FilePath;
            }
        }

        private void button_ImageMacro_Click(object sender, EventArgs e) {
            var dialog = new ReplaceMacroDialog();
            dialog.MacroText = fileNameTextBox_Image.Text;
            // The image macro gets a sample program holding only an image URL, plus a sample local
            // path.
            dialog.Macro = new RadikaImageReplaceMacro(new RadioProgram {
                Image =
                    "http://test.com/test.jpg"
            }, @"C:\test\test.jpg");

            if (DialogResult.OK == dialog.ShowDialog(this))
                fileNameTextBox_Image.Text = dialog.MacroText;
        }

        /// <summary>
        /// Shared by the artist, album, genre and comment buttons; any TextBox works, and its text
        /// is replaced only if the macro dialog returns OK.
        /// </summary>
        private void EditIDTagMacro(TextBox textBox) {
            var dialog = new ReplaceMacroDialog();
            dialog.MacroText = textBox.Text;
            dialog.Macro = new RadikaIDTagReplaceMacro("TBSラジオ", "予約名",
                                                       new RadioProgram(DateTime.Today.ToString("yyyyMMdd"), "番組タイトル", "番組ジャンル", "番組パーソナリティー", "番組コメント", "番組URL"));

            if (DialogResult.OK == dialog.ShowDialog(this))
                textBox.Text = dialog.MacroText;
        }

        #endregion

        #region Validating系

        /// <summary>
        /// Only null or empty text is rejected; a title of spaces passes. Clearing the error on
        /// success removes an icon left by an earlier failed attempt.
        /// </summary>
        private void formTextBox_Title_Validating(object sender, CancelEventArgs e) {
            if (string.IsNullOrEmpty(formTextBox_Title.Text)) {
                errorProvider1.SetError(formTextBox_Title, "入力してください。");
                errorProvider1.SetIconAlignment(formTextBox_Title, ErrorIconAlignment.TopLeft);
                e.Cancel = true;
                return;
            }
            errorProvider1.SetError(formTextBox_Title, null);
        }

        private void comboBox_Station_Validating(object sender, CancelEventArgs e) {
            // SelectedIndex is -1 when nothing is chosen, which is the case after construction
            // until a caller sets Station or the user picks one.
            if (comboBox_Station.SelectedIndex < 0) {
                errorProvider1.SetError(comboBox_Station, "録音する局を選択してください。");
                errorProvider1.SetIconAlignment(comboBox_Station, ErrorIconAlignment.TopLeft);
                e.Cancel = true;
                return;
            }

            errorProvider1.SetError(comboBox_Station, null);
        }

        #endregion

        #region 状態遷移系

        /// <summary>
        /// Each handler below keeps its inputs' Enabled equal to the checkbox; the designer starts
        /// both unchecked and disabled so the pairs agree from the first display.
        /// </summary>
        private void checkBox_TagTitle_CheckedChanged(object sender, EventArgs e) {
            formTextBox_TagTitle.Enabled = checkBox_TagTitle.Checked;
            button_TagTitleMacro.Enabled = checkBox_TagTitle.Checked;
        }

        private void checkBox_Artist_CheckedChanged(object sender, EventArgs e) {
            formTextBox_Artist.Enabled = checkBox_Artist.Checked;
            button_ArtistMacro.Enabled = checkBox_Artist.Checked;
        }

        private void checkBox_Album_CheckedChanged(object sender, EventArgs e) {
            formTextBox_Album.Enabled = checkBox_Album.Checked;
            button_AlbumMacro.Enabled = checkBox_Album.Checked;
        }

        private void checkBox_Genre_CheckedChanged(object sender, EventArgs e) {
            formTextBox_Genre.Enabled = checkBox_Genre.Checked;
            button_GenreMacro.Enabled = checkBox_Genre.Checked;
        }

        private void checkBox_Comment_CheckedChanged(object sender, EventArgs e) {
            formTextBox_Comment.Enabled = checkBox_Comment.Checked;
            button_CommentMacro.Enabled = checkBox_Comment.Checked;
        }

        private void checkBox_Track_CheckedChanged(object sender, EventArgs e) {
            numericUpDown_Track.Enabled = checkBox_Track.Checked;
        }

        /// <summary>
        /// Enabling the image box also brings its Validating handler into the ValidateChildren pass
        /// on OK.
        /// </summary>
        private void checkBox_Image_CheckedChanged(object sender, EventArgs e) {
            button_Image.Enabled = checkBox_Image.Checked;
            fileNameTextBox_Image.Enabled = checkBox_Image.Checked;
            button_ImageMacro.Enabled = checkBox_Image.Checked;
        }

        #endregion

        private void fileNameTextBox_Image_Validating(object sender, CancelEventArgs e) {
        }
    }
}
