using System;
using System.Drawing;
using System.Windows.Forms;

namespace radika
{
    /// <summary>
    /// スケジュールを延長・短縮する分数を入力するダイアログです。負の値は短縮です。
    /// </summary>
    public class ExtensionInputDialog : Form
    {
        private System.Windows.Forms.NumericUpDown numericUpDown_Minute;

        public ExtensionInputDialog()
        {
            Text = "延長･短縮";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 85);

            var label_Minute = new Label { Text = "延長する分数 (マイナスで短縮)", Location = new Point(12, 12), AutoSize = true };
            // Up to one day either way.
            numericUpDown_Minute = new System.Windows.Forms.NumericUpDown { Location = new Point(12, 30), Size = new Size(100, 19), Minimum = -1440, Maximum = 1440 };
            var label_Unit = new Label { Text = "分", Location = new Point(118, 32), AutoSize = true };
            var button_OK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(92, 55), Size = new Size(75, 23) };
            var button_Cancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, Location = new Point(173, 55), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { label_Minute, numericUpDown_Minute, label_Unit, button_OK, button_Cancel });
            AcceptButton = button_OK;
            CancelButton = button_Cancel;
        }

        /// <summary>
        /// 延長する分数。入力できる範囲(-1440～1440)の外の値はその端に丸めます。
        /// </summary>
        public int Minute
        {
            get { return decimal.ToInt32(numericUpDown_Minute.Value); }
            set { numericUpDown_Minute.Value = Math.Max(numericUpDown_Minute.Minimum, Math.Min(numericUpDown_Minute.Maximum, value)); }
        }
    }
}
