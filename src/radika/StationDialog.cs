using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace radika
{
    /// <summary>
    /// 新しいラジオ局の名前と ID を入力するダイアログです。
    /// </summary>
    public class StationDialog : Form
    {
        private TextBox textBox_Name;
        private TextBox textBox_ID;
        private ErrorProvider errorProvider1;

        public StationDialog()
        {
            Text = "ラジオ局の追加";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 110);

            errorProvider1 = new ErrorProvider();
            errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;

            var label_Name = new Label { Text = "局名", Location = new Point(12, 15), AutoSize = true };
            textBox_Name = new TextBox { Location = new Point(90, 12), Size = new Size(250, 19) };
            textBox_Name.Validating += textBox_Name_Validating;
            var label_ID = new Label { Text = "局ID", Location = new Point(12, 43), AutoSize = true };
            textBox_ID = new TextBox { Location = new Point(90, 40), Size = new Size(250, 19) };

            var button_OK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(184, 75), Size = new Size(75, 23) };
            var button_Cancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, CausesValidation = false, Location = new Point(265, 75), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { label_Name, textBox_Name, label_ID, textBox_ID, button_OK, button_Cancel });
            AcceptButton = button_OK;
            CancelButton = button_Cancel;
            FormClosing += StationDialog_FormClosing;
        }

        /// <summary>
        /// 局名
        /// </summary>
        public string StationName
        {
            get { return textBox_Name.Text; }
            set { textBox_Name.Text = value; }
        }

        /// <summary>
        /// 局ID。空なら null。
        /// </summary>
        public string StationID
        {
            get { return string.IsNullOrEmpty(textBox_ID.Text) ? null : textBox_ID.Text; }
            set { textBox_ID.Text = value; }
        }

        private void StationDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                e.Cancel = !ValidateChildren(ValidationConstraints.Enabled);
            }
        }

        private void textBox_Name_Validating(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox_Name.Text))
            {
                errorProvider1.SetError(textBox_Name, "入力してください。");
                e.Cancel = true;
                return;
            }
            errorProvider1.SetError(textBox_Name, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                errorProvider1.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
