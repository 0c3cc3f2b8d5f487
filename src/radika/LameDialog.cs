using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DorteRa.Sound;

namespace radika
{
	/// <summary>
	/// LAMEのエンコード設定とID3タグの設定ダイアログ
	/// </summary>
	/// <remarks>
	/// UseEncodeParameter false shows only the ID3 settings (MP3 copied without encoding).
	/// </remarks>
	public class LameDialog : Form
	{
		static readonly int[] _bitrates = { 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
		static readonly int[] _samplerates = { 0, 8000, 11025, 12000, 16000, 22050, 24000, 32000, 44100, 48000 };

		readonly ComboBox _bitrate = NewCombo(_bitrates.Select(x => x + " kbps"));
		readonly ComboBox _stereoMode = NewCombo(Enum.GetNames(typeof(LameLib.MpegMode)));
		readonly ComboBox _samplerate = NewCombo(_samplerates.Select(x => x == 0 ? "入力と同じ" : x + " Hz"));
		readonly CheckBox _vbr = new CheckBox { Text = "VBR", AutoSize = true };
		readonly ComboBox _vbrMethod = NewCombo(Enum.GetNames(typeof(LameLib.VBRMETHOD)));
		readonly ComboBox _maxBitrate = NewCombo(_bitrates.Select(x => x + " kbps"));
		readonly ComboBox _avgBitrate = NewCombo(_bitrates.Select(x => x + " kbps"));
		readonly System.Windows.Forms.NumericUpDown _quality = new System.Windows.Forms.NumericUpDown { Minimum = 0, Maximum = 9 };
		readonly ComboBox _id3Version = NewCombo(new[] { "ID3v2.3", "ID3v2.4" });
		readonly ComboBox _id3Encoding = NewCombo(new[] { "Shift_JIS", "UTF-16LE", "UTF-16BE", "UTF-8" });
		readonly TableLayoutPanel _table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Top };
		bool _useEncodeParameter = true;

		public LameDialog()
		{
			Text = "MP3設定";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 330);

			AddRow("ビットレート", _bitrate);
			AddRow("ステレオモード", _stereoMode);
			AddRow("サンプリングレート", _samplerate);
			AddRow("", _vbr);
			AddRow("VBR方式", _vbrMethod);
			AddRow("最大ビットレート", _maxBitrate);
			AddRow("平均ビットレート(ABR)", _avgBitrate);
			AddRow("VBR品質(0:高 - 9:低)", _quality);
			AddRow("ID3タグ", _id3Version);
			AddRow("文字コード", _id3Encoding);

			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel };
			var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Bottom };
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			Controls.Add(buttons);
			Controls.Add(_table);
			AcceptButton = ok;
			CancelButton = cancel;

			_vbr.CheckedChanged += (s, e) => UpdateEnabled();
			Bitrate = 128;
			StereoMode = LameLib.MpegMode.JOINT_STEREO;
			Samplingrate = 0;
			VBRMethod = LameLib.VBRMETHOD.VBR_METHOD_DEFAULT;
			MaxBitrate = 320;
			AvgBitrate = 128;
			ID3Version = AudioTag.ID3Version.ID3V2_3;
			ID3Encoding = AudioTag.ID3Encoding.Default;
			UpdateEnabled();
		}

		static ComboBox NewCombo(System.Collections.Generic.IEnumerable<string> items)
		{
			var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
			combo.Items.AddRange(items.Cast<object>().ToArray());
			return combo;
		}

		void AddRow(string label, Control control)
		{
			_table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
			_table.Controls.Add(control);
		}

		void UpdateEnabled()
		{
			foreach (Control c in new Control[] { _bitrate, _stereoMode, _samplerate, _vbr })
			{
				c.Enabled = _useEncodeParameter;
			}
			foreach (Control c in new Control[] { _vbrMethod, _maxBitrate, _avgBitrate, _quality })
			{
				c.Enabled = _useEncodeParameter && _vbr.Checked;
			}
		}

		static int Nearest(int[] values, int value)
		{
			int best = 0;
			for (int i = 1; i < values.Length; i++)
			{
				if (Math.Abs(values[i] - value) < Math.Abs(values[best] - value)) best = i;
			}
			return best;
		}

		/// <summary>
		/// エンコード設定を使うかどうか。falseならID3タグの設定だけを編集します。
		/// </summary>
		public bool UseEncodeParameter
		{
			get { return _useEncodeParameter; }
			set { _useEncodeParameter = value; UpdateEnabled(); }
		}

		public int Bitrate
		{
			get { return _bitrates[Math.Max(_bitrate.SelectedIndex, 0)]; }
			set { _bitrate.SelectedIndex = Nearest(_bitrates, value); }
		}

		public LameLib.MpegMode StereoMode
		{
			get { return (LameLib.MpegMode)Enum.Parse(typeof(LameLib.MpegMode), (string)_stereoMode.SelectedItem); }
			set { _stereoMode.SelectedItem = value.ToString(); }
		}

		/// <summary>
		/// 出力のサンプリングレート。0は入力と同じ
		/// </summary>
		public int Samplingrate
		{
			get { return _samplerates[Math.Max(_samplerate.SelectedIndex, 0)]; }
			set { _samplerate.SelectedIndex = Nearest(_samplerates, value); }
		}

		public bool EnableVBR
		{
			get { return _vbr.Checked; }
			set { _vbr.Checked = value; }
		}

		public LameLib.VBRMETHOD VBRMethod
		{
			get { return (LameLib.VBRMETHOD)Enum.Parse(typeof(LameLib.VBRMETHOD), (string)_vbrMethod.SelectedItem); }
			set { _vbrMethod.SelectedItem = value.ToString(); }
		}

		public int MaxBitrate
		{
			get { return _bitrates[Math.Max(_maxBitrate.SelectedIndex, 0)]; }
			set { _maxBitrate.SelectedIndex = Nearest(_bitrates, value); }
		}

		public int AvgBitrate
		{
			get { return _bitrates[Math.Max(_avgBitrate.SelectedIndex, 0)]; }
			set { _avgBitrate.SelectedIndex = Nearest(_bitrates, value); }
		}

		public int VBRQuality
		{
			get { return (int)_quality.Value; }
			set { _quality.Value = Math.Max(0, Math.Min(9, value)); }
		}

		public AudioTag.ID3Version ID3Version
		{
			get { return (AudioTag.ID3Version)Math.Max(_id3Version.SelectedIndex, 0); }
			set { _id3Version.SelectedIndex = (int)value; }
		}

		public AudioTag.ID3Encoding ID3Encoding
		{
			get { return (AudioTag.ID3Encoding)Math.Max(_id3Encoding.SelectedIndex, 0); }
			set { _id3Encoding.SelectedIndex = (int)value; }
		}
	}
}
