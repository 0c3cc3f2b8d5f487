/*
 * Holds two M4A output options as check box states: using the tag year as the release date, and
 * the podcast flag. Callers set them before showing the form and read them afterwards.
 */
using System;
using System.Windows.Forms;

namespace radika
{
    public partial class M4ADialog : Form
    {
        #region プロパティ
        /// <summary>
        /// Each property reads and writes the check box directly and keeps no stored copy.
        /// </summary>
        public bool EnabledReleaseDate
        {
            get { return this.checkBox_EnabledReleaseDate.Checked; }
            set { this.checkBox_EnabledReleaseDate.Checked = value; }
        }
        public bool IsPodcast
        {
            get { return this.checkBox_Podcast.Checked; }
            set { this.checkBox_Podcast.Checked = value; }
        }
        #endregion
        #region コンストラクタ・解体プロセス
        public M4ADialog()
        {
            InitializeComponent();
        }
        #endregion
        #region イベント処理(コントロール)
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {

        }
        #endregion


        private void M4ADialog_Load(object sender, EventArgs e)
        {

        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            
        }
    }
}
