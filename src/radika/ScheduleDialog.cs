/*
 * Modal dialog for editing one schedule entry: each public property reads or writes a control
 * directly, so the caller sets properties before ShowDialog and reads them back after an OK
 * result. Start and end are held as times of day on two DateTimePickers pinned to
 * DateTimePicker.MinimumDateTime, and RecordingTime turns the pair into a duration that may cross
 * midnight. Radio buttons and tag check boxes switch their paired controls on and off, and the
 * macro buttons open ReplaceMacroDialog with sample data for preview. On closing with OK,
 * FormClosing runs control validation plus the weekday and record/listen checks, and any failure
 * keeps the dialog open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using DorteRa.Controls ;
using DorteRa.Scheduler;

using TimeSpan = System.TimeSpan;

namespace radika
{
    public partial class ScheduleDialog : Form
    {
        #region プロパティ

            /// <summary>
            /// Backed by checkBox_Enable, which the designer leaves checked, so a new dialog starts
            /// with the schedule enabled.
            /// </summary>
            public bool ScheduleEnabled
            {
                get { return checkBox_Enable.Checked; }
                set { checkBox_Enable.Checked = value; }
            }

            public bool IsRecording
            {
                get { return checkBox_IsRecording.Checked; }
                set { checkBox_IsRecording.Checked = value; }
            }
            
            public bool IsPlaying
            {
                get { return checkBox_IsPlayng.Checked; }
                set { checkBox_IsPlayng.Checked = value; }
            }

            public string ScheduleTitle
            {
                get { return formTextBox_Title.Text; }
                set { formTextBox_Title.Text = value; }
            }

            public string TagTitle
            {
                get { return this.formTextBox_TagTitle.Text; }
                set { formTextBox_TagTitle.Text = value; }
            }

            public string Artist
            {
                get { return this.formTextBox_Artist.Text; }
                set { formTextBox_Artist.Text = value; }
            }

            public string Album
            {
                get { return this.formTextBox_Album.Text; }
                set { formTextBox_Album.Text = value; }
            }

            public string Genre
            {
                get { return this.formTextBox_Genre.Text; }
                set { formTextBox_Genre.Text = value; }
            }

            public string Comment
            {
                get { return this.formTextBox_Comment.Text; }
                set { formTextBox_Comment.Text = value; }
            }

            /// <summary>
            /// Getter converts the NumericUpDown decimal to int; the setter throws
            /// ArgumentOutOfRangeException for values outside the control's range of 0 to 100000.
            /// </summary>
            public int Track
            {
                get { return decimal .ToInt32( this.numericUpDown_Track.Value) ; }
                set { numericUpDown_Track.Value = value; }
            }

            public string Image
            {
                get { return this.fileNameTextBox_Image.Text; }
                set { fileNameTextBox_Image.Text = value; }
            }
            
            public bool EnableTagTitle
            {
                get { return this.checkBox_TagTitle.Checked; }
                set { checkBox_TagTitle.Checked = value; }
            }

            public bool EnableArtist
            {
                get { return this.checkBox_Artist.Checked; }
                set { checkBox_Artist.Checked = value; }
            }

            public bool EnableAlbum
            {
                get { return this.checkBox_Album.Checked ; }
                set { checkBox_Album.Checked = value; }
            }

            public bool EnableGenre
            {
                get { return this.checkBox_Genre.Checked; }
                set { checkBox_Genre.Checked = value; }
            }

            public bool EnableComment
            {
                get { return this.checkBox_Comment.Checked; }
                set { checkBox_Comment.Checked = value; }
            }

            public bool EnableTrack
            {
                get { return this.checkBox_Track.Checked; }
                set { checkBox_Track.Checked = value; }
            }

            public bool EnableImage
            {
                get { return this.checkBox_Image.Checked; }
                set { checkBox_Image.Checked = value; }
            }

            public string SaveDirectory
            {
                get { return formTextBox_SaveDirectory.Text; }
                set { formTextBox_SaveDirectory.Text= value; }
            }

            /// <summary>
            /// Begin picker's date part is always MinimumDateTime, because the constructor limits
            /// its range to that day. The value minus that base is therefore a time of day from
            /// 00:00:00 to 23:59:59.
            /// </summary>
            public TimeSpan BeginTime
            {
                get
                {
                    return this.dateTimePicker_BeginTime.Value - DateTimePicker.MinimumDateTime;
                }
                set
                {
                    // Only hours, minutes and seconds are kept, so days and fractions are dropped:
                    // 1.02:03:04.5 becomes 02:03:04 and always fits the picker's range.
                    var span = new TimeSpan(value.Hours, value.Minutes, value.Seconds);
                    this.dateTimePicker_BeginTime.Value = DateTimePicker.MinimumDateTime + span;
                }
            }

            /// <summary>
            /// Duration from the begin picker to the end picker, where the end picker holds an end
            /// time of day on the same base date.
            /// </summary>
            public TimeSpan RecordingTime
            {
                get
                {
                    // Equal start and end means a full 24 hours, not zero; the setter produces
                    // this case when given a one-day span.
                    if (dateTimePicker_RecordingTime.Value == dateTimePicker_BeginTime.Value)
                    { return new TimeSpan(1, 0, 0, 0); }
                    else
                        if (dateTimePicker_RecordingTime.Value > dateTimePicker_BeginTime.Value)
                        { return dateTimePicker_RecordingTime.Value - dateTimePicker_BeginTime.Value; }
                        else
                        {
                            // End earlier than start means the recording passes midnight. The
                            // result is the time from start to the next midnight plus the time
                            // from midnight to the end. Begin 23:00 and end 01:00 give 1h + 1h =
                            // 2h.
                            var begin = DateTimePicker.MinimumDateTime.AddDays(1.0);
                            var sp1 = begin - dateTimePicker_BeginTime.Value;

                            var sp2 = dateTimePicker_RecordingTime.Value - DateTimePicker.MinimumDateTime;

                            return sp1 + sp2;
                        }
                }
                set
                {
                    // Days are dropped here, so a 24-hour span becomes zero and puts the end on
                    // the start. The getter then reads that back as 24 hours.
                    TimeSpan span = new TimeSpan(value.Hours, value.Minutes, value.Seconds);
                    // End is computed from the current begin picker, so BeginTime must be set
                    // before this setter. The button handlers therefore save RecordingTime, move
                    // BeginTime, then write the saved duration back.
                    var end = dateTimePicker_BeginTime.Value + span;

                    // MaxDate is 23:59:59 on the base day. An end past it belongs to the next day,
                    // so one day is taken off and the end wraps to the early hours. Begin 23:00
                    // with 2h gives base+1 day 01:00, stored as 01:00.
                    if (end <= this.dateTimePicker_RecordingTime.MaxDate)
                    {
                        this.dateTimePicker_RecordingTime.Value = end;
                    }
                    else
                    {
                        this.dateTimePicker_RecordingTime.Value = end - new TimeSpan (1, 0, 0, 0);
                    }
                }
            }

            public DateTime Date
            {
                // Time part is stripped both ways, so only the calendar day of a single-shot
                // schedule is kept.
                get { return this.dateTimePicker_Date.Value.Date; }
                set { dateTimePicker_Date.Value = value.Date; }
            }

            /// <summary>
            /// Builds a DayOfWeekFlag bit set from the seven check boxes. No box checked yields
            /// DayOfWeekFlag.Non, which FormClosing rejects for weekly schedules.
            /// </summary>
            public DayOfWeekFlag Week
            {
                get
                {
                    var flag = DayOfWeekFlag.Non;

                    flag |= checkBox_Monday.Checked ? DayOfWeekFlag.Monday : DayOfWeekFlag.Non;
                    flag |= checkBox_Tuesday.Checked ? DayOfWeekFlag.Tuesday : DayOfWeekFlag.Non;
                    flag |= checkBox_Wednesday.Checked ? DayOfWeekFlag.Wednesday : DayOfWeekFlag.Non;
                    flag |= checkBox_Thursday.Checked ? DayOfWeekFlag.Thursday : DayOfWeekFlag.Non;
                    flag |= checkBox_Friday.Checked ? DayOfWeekFlag.Friday : DayOfWeekFlag.Non;
                    flag |= checkBox_Saturday.Checked ? DayOfWeekFlag.Saturday : DayOfWeekFlag.Non;
                    flag |= checkBox_Sunday.Checked ? DayOfWeekFlag.Sunday : DayOfWeekFlag.Non;

                    return flag;
                }
                set
                {
                    // Each box is checked only when its own bit is set, so any other bits in the
                    // value have no effect.
                    checkBox_Monday.Checked = (value & DayOfWeekFlag.Monday) == DayOfWeekFlag.Monday;
                    checkBox_Tuesday.Checked = (value & DayOfWeekFlag.Tuesday) == DayOfWeekFlag.Tuesday;
                    checkBox_Wednesday.Checked = (value & DayOfWeekFlag.Wednesday) == DayOfWeekFlag.Wednesday;
                    checkBox_Thursday.Checked = (value & DayOfWeekFlag.Thursday) == DayOfWeekFlag.Thursday;
                    checkBox_Friday.Checked = (value & DayOfWeekFlag.Friday) == DayOfWeekFlag.Friday;
                    checkBox_Saturday.Checked = (value & DayOfWeekFlag.Saturday) == DayOfWeekFlag.Saturday;
                    checkBox_Sunday.Checked = (value & DayOfWeekFlag.Sunday) == DayOfWeekFlag.Sunday;
                }
            }

            public bool IsSetDate
            {
                get
                {
                    return this.radioButton_Date.Checked;
                }
                // Both radio buttons are set explicitly, so the pair is always consistent even
                // before the controls are shown.
                set
                {
                    this.radioButton_Date.Checked = value;
                    this.radioButton_Weekry.Checked = !value;
                }
            }

            /// <summary>
            /// Plain negation of IsSetDate; the dialog has only the single-shot and weekly modes.
            /// </summary>
            public bool IsSetWeek
            {
                get { return !this.IsSetDate; }
                set { IsSetDate = !value; }
            }

            /// <summary>
            /// Maps the combo box index straight to the enum. The item order in the designer must
            /// match the CompleteAction values, with index 0 as the shared-setting entry. Setting a
            /// value beyond the item count throws ArgumentOutOfRangeException.
            /// </summary>
            public CompleteAction CompleteAction
            {
                get { return (CompleteAction)this.comboBox_CompleteAction.SelectedIndex; }
                set { comboBox_CompleteAction.SelectedIndex = (int)value; }
            }

            /// <summary>
            /// Text of a DropDownList combo box, filled with station names in the constructor. The
            /// Validating handler requires a selected item, not just text.
            /// </summary>
            public string Station
            {
                get { return this.comboBox_Station.Text; }
                set { this.comboBox_Station.Text = value ; }
            }

            /// <summary>
            /// Designer range is -10 to 10; values outside it throw ArgumentOutOfRangeException in
            /// the setter.
            /// </summary>
            public int Priority
            {
                get { return decimal.ToInt32( this.numericUpDown_Priority.Value); }
                set { this.numericUpDown_Priority.Value = value; }
            }

        #endregion


        #region コンストラクタ

            /// <summary>
            /// Throws ArgumentNullException when app is null. app is used only to list the station
            /// names.
            /// </summary>
            public ScheduleDialog( RadikaApp app  )
            {
                if (app == null)
                {
                    throw new ArgumentNullException("app");
                }

                InitializeComponent();

                // Range limits must be set before any Value assignment. They confine both pickers
                // to one day, which the BeginTime and RecordingTime arithmetic relies on.
                this.dateTimePicker_BeginTime.MinDate = DateTimePicker.MinimumDateTime;
                this.dateTimePicker_BeginTime.MaxDate = DateTimePicker.MinimumDateTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                // Sets the picker value, which raises ValueChanged and refreshes the duration text
                // box.
                this.BeginTime = DateTime.Now.TimeOfDay;
                
                this.dateTimePicker_RecordingTime.MinDate = DateTimePicker.MinimumDateTime;
                this.dateTimePicker_RecordingTime.MaxDate = DateTimePicker.MinimumDateTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                // Set after BeginTime because it is relative to the start; the default end is one
                // hour after now.
                this.RecordingTime = new TimeSpan (1, 0, 0); 

                // Neither radio button is checked in the designer. Checking this one raises
                // CheckedChanged, which runs UpdateUI and disables the weekday boxes.
                this.radioButton_Date.Checked = true;
                // Index 0 is the entry that uses the shared setting.
                this.comboBox_CompleteAction.SelectedIndex = 0;
                
                foreach (var station in app.Stations)
                {
                    comboBox_Station.Items.Add(station.Name );
                }
            }
        #endregion


        private void ScheduleDialog_Load(object sender, EventArgs e)
        {

        }


        private void ScheduleDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only OK closes are checked, since the OK button sets DialogResult to OK. Cancel and
            // the title-bar close skip all checks.
            if (DialogResult.OK == this.DialogResult)
            {
                // Runs the Validating handlers of enabled controls only: the title, the station,
                // and the image path while its check box is on. Disabled tag fields are skipped.
                e.Cancel = !this.ValidateChildren(ValidationConstraints.Enabled);


                // 曜日設定
                if (IsSetWeek && Week == DayOfWeekFlag.Non)
                {
                    // Weekly mode with no weekday checked sets an error on the radio button and
                    // keeps the dialog open. Otherwise the error is cleared so it goes away after
                    // a correction.
                    errorProvider1.SetError(radioButton_Weekry , "曜日を最低一つチェックしてください。");
                    errorProvider1.SetIconAlignment(radioButton_Weekry, ErrorIconAlignment.TopLeft);
                    e.Cancel = true;
                }
                else
                    errorProvider1.SetError(radioButton_Weekry, null);

                // 録音・聴取設定
                if( ! IsRecording && ! IsPlaying  )
                {
                    // At least one of recording and listening must be chosen; the same
                    // set-or-clear pattern applies.
                    errorProvider1.SetError(checkBox_IsRecording, "録音するか聴取するかを最低一つチェックしてください。");
                    errorProvider1.SetIconAlignment(checkBox_IsRecording, ErrorIconAlignment.TopLeft);
                    e.Cancel = true;
                    return;
                }
                else
                    errorProvider1.SetError(checkBox_IsRecording, null);
               
            }

        }

        private void button_OK_Click(object sender, EventArgs e)
        {

        }

        private void radioButton_Date_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void radioButton_Weekry_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Enables the date picker only in single-shot mode and the seven weekday boxes only in
        /// weekly mode. Values in disabled controls are kept but ignored.
        /// </summary>
        private void UpdateUI()
        {
            dateTimePicker_Date.Enabled = radioButton_Date.Checked;
            checkBox_Monday.Enabled = radioButton_Weekry.Checked;
            checkBox_Tuesday.Enabled = radioButton_Weekry.Checked;
            checkBox_Wednesday.Enabled = radioButton_Weekry.Checked;
            checkBox_Thursday.Enabled = radioButton_Weekry.Checked;
            checkBox_Friday.Enabled = radioButton_Weekry.Checked;
            checkBox_Saturday.Enabled = radioButton_Weekry.Checked;
            checkBox_Sunday.Enabled = radioButton_Weekry.Checked;
        }

        private void dateTimePicker_BeginTime_ValueChanged(object sender, EventArgs e)
        {
            // (int)TotalHours is used instead of Hours so that a full-day duration shows as 24時間
            // 00分 00秒. Hours would give 0 for a one-day span.
            textBox_RecordingTime.Text =
                            string.Format("{0:d2}時間 {1:d2}分 {2:d2}秒",
                                (int)this.RecordingTime.TotalHours,
                                this.RecordingTime.Minutes,
                                this.RecordingTime.Seconds);
        }

        private void dateTimePicker_RecordingTime_ValueChanged(object sender, EventArgs e)
        {
            textBox_RecordingTime.Text =
                            string.Format("{0:d2}時間 {1:d2}分 {2:d2}秒",
                                (int)this.RecordingTime.TotalHours,
                                this.RecordingTime.Minutes,
                                this.RecordingTime.Seconds);
        }

        /// <summary>
        /// Opens the macro editor on the current save-directory text. The macro object is built
        /// from fixed sample tag and program values, with today's date as yyyyMMdd, so replacements
        /// can be previewed. The text box changes only on OK.
        /// </summary>
        private void button_SaveDirectoryMacro_Click(object sender, EventArgs e)
        {
            var dialog = new ReplaceMacroDialog() ;
            dialog.MacroText = this.formTextBox_SaveDirectory.Text ;
            dialog.Macro = new RadikaFileNameReplaceMacro (
                "TBSラジオ", "予約名",
                new DorteRa.Sound.AudioTag()
                {
                    Title = "タイトル",
                    Artist = "アーティスト",
                    Album = "アルバム",
                    Genre = "ジャンル",
                    Comment = "コメント",
                    Track = 1
                },
                new DorteRa.Core.Radio.RadioProgram(DateTime.Today.ToString("yyyyMMdd"), "番組タイトル", "番組ジャンル", "番組パーソナリティー", "番組コメント", "番組URL"));

            if (DialogResult.OK == dialog.ShowDialog(this))
            {
                this.formTextBox_SaveDirectory.Text = dialog.MacroText ;
            }
        }

        private void button_TagTitleMacro_Click(object sender, EventArgs e)
        {
            var dialog = new ReplaceMacroDialog();
            dialog.MacroText = this.formTextBox_TagTitle.Text;
            // Uses a different macro class from the other tag fields, and it also gets a sample
            // AudioTag.
            dialog.Macro = new RadikaIDTagTitleReplaceMacro(
                "TBSラジオ", "予約名",
                new DorteRa.Sound.AudioTag()
                {
                    Title = "タイトル",
                    Artist = "アーティスト",
                    Album = "アルバム",
                    Genre = "ジャンル",
                    Comment = "コメント",
                    Track = 1
                },
                new DorteRa.Core.Radio.RadioProgram(DateTime.Today.ToString("yyyyMMdd"), "番組タイトル", "番組ジャンル", "番組パーソナリティー", "番組コメント", "番組URL"));

            if (DialogResult.OK == dialog.ShowDialog(this))
            {
                this.formTextBox_TagTitle.Text = dialog.MacroText;
            }
        }

        /// <summary>
        /// Artist, album, genre and comment share EditIDTagMacro, so all four use the same macro
        /// class and sample program.
        /// </summary>
        private void button_ArtistMacro_Click(object sender, EventArgs e)
        {
            this.EditIDTagMacro(this.formTextBox_Artist);
        }

        private void button_AlbumMacro_Click(object sender, EventArgs e)
        {
            this.EditIDTagMacro(this.formTextBox_Album);
        }

        private void button_GenreMacro_Click(object sender, EventArgs e)
        {
            this.EditIDTagMacro(this.formTextBox_Genre);
        }

        private void button_CommentMacro_Click(object sender, EventArgs e)
        {
            this.EditIDTagMacro(this.formTextBox_Comment);
        }

        private void button_Image_Click(object sender, EventArgs e)
        {
            StationImageDialog dialog = new StationImageDialog() ;
            dialog.FilePath = this.fileNameTextBox_Image.Text;

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // Focus moves to the text box before its text is replaced, so its Validating
                // handler runs when focus later leaves it.
                fileNameTextBox_Image.Select();
                fileNameTextBox_Image.Text = dialog.FilePath;
            }

        }

        private void button_ImageMacro_Click(object sender, EventArgs e)
        {
            var dialog = new ReplaceMacroDialog();
            dialog.MacroText = this.fileNameTextBox_Image.Text;
            // Image macros are previewed against a sample program image and a sample local path
            // rather than tag data.
            dialog.Macro = 
                new RadikaImageReplaceMacro(
                    new DorteRa.Core.Radio.RadioProgram() {Image = "http://test.com/test.jpg" } ,
                    @"C:\test\test.jpg" );

            if (DialogResult.OK == dialog.ShowDialog(this))
            {
                this.fileNameTextBox_Image.Text = dialog.MacroText;
            }

        }

        /// <summary>
        /// Works on any TextBox. The text is written back only when the macro dialog returns OK, so
        /// Cancel leaves the field unchanged.
        /// </summary>
        private void EditIDTagMacro(TextBox textBox)
        {
            var dialog = new ReplaceMacroDialog();
            dialog.MacroText = textBox.Text;
            dialog.Macro = new RadikaIDTagReplaceMacro(
                "TBSラジオ", "予約名",
                new DorteRa.Core.Radio.RadioProgram(DateTime.Today.ToString("yyyyMMdd"), "番組タイトル", "番組ジャンル", "番組パーソナリティー", "番組コメント", "番組URL"));

            if (DialogResult.OK == dialog.ShowDialog(this))
            {
                textBox.Text = dialog.MacroText;
            }
        }

        private void formTextBox_Title_Validating(object sender, CancelEventArgs e)
        {
            // Runs when focus leaves the title and again from ValidateChildren on OK. Cancelling
            // keeps focus in an empty title, and the error is cleared once text is entered.
            if( string.IsNullOrEmpty ( formTextBox_Title.Text) )
            {
                errorProvider1.SetError(formTextBox_Title, "入力してください。");
                errorProvider1.SetIconAlignment(formTextBox_Title, ErrorIconAlignment.TopLeft);
                e.Cancel = true;
                return;
            }

            errorProvider1.SetError(formTextBox_Title, null);
        }

        private void comboBox_Station_Validating(object sender, CancelEventArgs e)
        {
            // Index -1 means no station is selected, which is the state after construction unless
            // Station was set to a listed name.
            if(  comboBox_Station.SelectedIndex < 0)
            {
                errorProvider1.SetError(comboBox_Station, "録音する局を選択してください。");
                errorProvider1.SetIconAlignment(comboBox_Station, ErrorIconAlignment.TopLeft);
                e.Cancel = true;
                return;
            }

            errorProvider1.SetError(comboBox_Station, null);

        }

        private void button_Begin_SetNow_Click(object sender, EventArgs e)
        {
            // Keeps the current duration so the end moves with the new start.
            var end = this.RecordingTime;

            DateTime now = DateTime.Now  ;
            // Clears the milliseconds to leave whole seconds; the BeginTime setter also drops any
            // fraction.
            now = now.AddMilliseconds( now.Millisecond * -1  );
            
            this.BeginTime = now.TimeOfDay;
            this.RecordingTime = end;
        }

        private void button_Begin_SetSec_Click(object sender, EventArgs e)
        {
            var end = this.RecordingTime;

            var now = BeginTime;
            // Rounds up to the next whole minute and clears the seconds: 10:15:30 becomes
            // 10:16:00, and 10:15:00 also moves to 10:16:00. TotalHours is used because BeginTime
            // never reaches a day.
            now = new TimeSpan((int)now.TotalHours, now.Minutes + 1, 0);
            // From 23:59 the result is 24:00:00, which has Days 1, so it wraps to midnight.
            // Without this, the BeginTime setter would keep only Hours 0 and Minutes 0, which
            // gives the same midnight.
            if( now.Days > 0 )
            {
                now = new TimeSpan(0);
            }

            this.BeginTime = now;
            this.RecordingTime = end;
        }

        private void button_Begin_SetMin_Click(object sender, EventArgs e)
        {
            var end = this.RecordingTime;

            var now = BeginTime;
            // Rounds up to the next whole hour: 10:15:30 becomes 11:00:00, and any time after
            // 23:00 wraps to 00:00:00.
            now = new TimeSpan((int)now.TotalHours + 1, 0, 0);
            if (now.Days > 0)
            {
                now = new TimeSpan(0);
            }

            this.BeginTime = now;
            this.RecordingTime = end;
        }

        /// <summary>
        /// Each tag check box enables its text box and macro button. Unchecked fields stay disabled
        /// and are skipped by ValidateChildren.
        /// </summary>
        private void checkBox_TagTitle_CheckedChanged(object sender, EventArgs e)
        {
            this.formTextBox_TagTitle.Enabled = this.checkBox_TagTitle.Checked;
            this.button_TagTitleMacro.Enabled = this.checkBox_TagTitle.Checked;
        }

        private void checkBox_Artist_CheckedChanged(object sender, EventArgs e)
        {
            this.formTextBox_Artist.Enabled = this.checkBox_Artist.Checked;
            this.button_ArtistMacro.Enabled = this.checkBox_Artist.Checked;
        }

        private void checkBox_Album_CheckedChanged(object sender, EventArgs e)
        {
            this.formTextBox_Album.Enabled = this.checkBox_Album.Checked;
            this.button_AlbumMacro.Enabled = this.checkBox_Album.Checked;
        }

        private void checkBox_Genre_CheckedChanged(object sender, EventArgs e)
        {
            this.formTextBox_Genre.Enabled = this.checkBox_Genre.Checked;
            this.button_GenreMacro.Enabled = this.checkBox_Genre.Checked;
        }

        private void checkBox_Comment_CheckedChanged(object sender, EventArgs e)
        {
            this.formTextBox_Comment.Enabled = this.checkBox_Comment.Checked;
            this.button_CommentMacro.Enabled = this.checkBox_Comment.Checked;
        }

        /// <summary>
        /// Track has no macro button, so only the number box is toggled.
        /// </summary>
        private void checkBox_Track_CheckedChanged(object sender, EventArgs e)
        {
            this.numericUpDown_Track.Enabled = this.checkBox_Track.Checked;
        }

        /// <summary>
        /// Image enables three controls: the path text box, the file-picker button and the macro
        /// button.
        /// </summary>
        private void checkBox_Image_CheckedChanged(object sender, EventArgs e)
        {
            this.button_Image.Enabled = this.checkBox_Image.Checked;
            this.fileNameTextBox_Image.Enabled = this.checkBox_Image.Checked;
            this.button_ImageMacro.Enabled = this.checkBox_Image.Checked;
        }

        private void fileNameTextBox_Image_Validating(object sender, CancelEventArgs e)
        {
        }

        private void numericUpDown_Priority_ValueChanged(object sender, EventArgs e)
        {

        }
    }
}
