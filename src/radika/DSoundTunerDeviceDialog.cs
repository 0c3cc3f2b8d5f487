using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DorteRa.Core;

namespace radika
{
	/// <summary>
	/// サウンドカードキャプチャの設定ダイアログ(AudioCaptureTunerDevicePluginとDSoundTunerDevicePlugin)。
	/// 入力デバイス、出力プラグイン、選局に使うラジオチューナーと、局ごとの「有効,モード,周波数[Hz]」を編集する。
	/// </summary>
	public class DSoundTunerDeviceDialog : Form
	{
		private readonly string[] _stationNames;
		private readonly ComboBox _device = new ComboBox();
		private readonly ComboBox _recordingPlugin = new ComboBox();
		private readonly Button _recordingSetting = new Button();
		private readonly ComboBox _radioTunerPlugin = new ComboBox();
		private readonly TextBox _radioTunerSetting = new TextBox();
		private readonly DataGridView _stations = new DataGridView();

		private IAMFWriterPlugin[] _recordingPlugins = new IAMFWriterPlugin[0];
		private IRadioTunerPlugin[] _radioTunerPlugins = new IRadioTunerPlugin[0];

		/// <summary>
		/// 局名 → "有効,モード,周波数"
		/// </summary>
		public Dictionary<string, string> StationValueList { get; set; }
		public string Device { get; set; }
		public Guid RecordingPluginID { get; set; }
		public string RecordingPluginSetting { get; set; }
		public Guid RadioTunerPluginID { get; set; }
		public string RadioTunerPluginSetting { get; set; }

		public DSoundTunerDeviceDialog(string[] stationNames)
		{
			if (stationNames == null) throw new ArgumentNullException("stationNames");
			_stationNames = stationNames;
			StationValueList = new Dictionary<string, string>();
			InitializeComponent();
		}

		private sealed class Item
		{
			public string Text;
			public object Value;
			public override string ToString() { return Text; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			_device.Items.Clear();
			foreach (var d in AudioCaptureTunerDevicePlugin.DeviceItems)
			{
				_device.Items.Add(new Item { Text = d.Name, Value = d.ID });
			}
			if (!string.IsNullOrEmpty(Device) && !_device.Items.Cast<Item>().Any(x => (string)x.Value == Device))
			{
				_device.Items.Add(new Item { Text = "(不明なデバイス) " + Device, Value = Device });
			}
			_device.SelectedItem = _device.Items.Cast<Item>().FirstOrDefault(x => (string)x.Value == Device);
			if (_device.SelectedIndex < 0 && _device.Items.Count > 0) _device.SelectedIndex = 0;

			_recordingPlugins = AssemblyPluginLoader<IAMFPCMPacketWriterPlugin>.CreatePluginInstanceDirectory();
			foreach (var p in _recordingPlugins)
			{
				if (p.Guid == RecordingPluginID) p.Setting = RecordingPluginSetting;
				_recordingPlugin.Items.Add(new Item { Text = p.Title, Value = p });
			}
			_recordingPlugin.SelectedItem = _recordingPlugin.Items.Cast<Item>().FirstOrDefault(x => ((IAMFWriterPlugin)x.Value).Guid == RecordingPluginID);
			if (_recordingPlugin.SelectedIndex < 0 && _recordingPlugin.Items.Count > 0) _recordingPlugin.SelectedIndex = 0;

			_radioTunerPlugins = AssemblyPluginLoader<IRadioTunerPlugin>.CreatePluginInstanceDirectory();
			_radioTunerPlugin.Items.Add(new Item { Text = "(使用しない)", Value = null });
			foreach (var p in _radioTunerPlugins)
			{
				_radioTunerPlugin.Items.Add(new Item { Text = p.Title, Value = p });
			}
			_radioTunerPlugin.SelectedItem = _radioTunerPlugin.Items.Cast<Item>().FirstOrDefault(x => x.Value != null && ((IRadioTunerPlugin)x.Value).Guid == RadioTunerPluginID);
			if (_radioTunerPlugin.SelectedIndex < 0) _radioTunerPlugin.SelectedIndex = 0;
			_radioTunerSetting.Text = RadioTunerPluginSetting ?? "";

			_stations.Rows.Clear();
			foreach (var name in _stationNames)
			{
				string value;
				string[] v = StationValueList != null && StationValueList.TryGetValue(name, out value) && value != null
					? value.Split(',') : new string[0];
				bool enabled;
				bool.TryParse(v.Length > 0 ? v[0] : "", out enabled);
				string mode = v.Length > 1 && Enum.IsDefined(typeof(TunerModeType), v[1]) ? v[1] : TunerModeType.Non.ToString();
				_stations.Rows.Add(name, enabled, mode, v.Length > 2 ? v[2] : "");
			}
		}

		private void RecordingSetting_Click(object sender, EventArgs e)
		{
			var item = _recordingPlugin.SelectedItem as Item;
			if (item != null) ((IAMFWriterPlugin)item.Value).ShowDialog(this);
		}

		private void OK_Click(object sender, EventArgs e)
		{
			var list = new Dictionary<string, string>();
			foreach (DataGridViewRow row in _stations.Rows)
			{
				var name = row.Cells[0].Value as string;
				if (string.IsNullOrEmpty(name)) continue;
				bool enabled = row.Cells[1].Value is bool && (bool)row.Cells[1].Value;
				string mode = row.Cells[2].Value as string ?? TunerModeType.Non.ToString();
				string frequency = Convert.ToString(row.Cells[3].Value) ?? "";
				int f;
				if (enabled && frequency.Length > 0 && !int.TryParse(frequency, out f))
				{
					MessageBox.Show(this, name + " の周波数は整数[Hz]で入力してください。", Text);
					return;
				}
				list[name] = enabled + "," + mode + "," + frequency;
			}
			StationValueList = list;

			var device = _device.SelectedItem as Item;
			Device = device != null ? (string)device.Value : "";

			var recording = _recordingPlugin.SelectedItem as Item;
			if (recording != null)
			{
				var p = (IAMFWriterPlugin)recording.Value;
				RecordingPluginID = p.Guid;
				RecordingPluginSetting = p.Setting;
			}

			var tuner = _radioTunerPlugin.SelectedItem as Item;
			RadioTunerPluginID = tuner != null && tuner.Value != null ? ((IRadioTunerPlugin)tuner.Value).Guid : Guid.Empty;
			RadioTunerPluginSetting = _radioTunerSetting.Text;

			DialogResult = DialogResult.OK;
			Close();
		}

		private void InitializeComponent()
		{
			// The size is set first: the anchored controls below keep their distances to this client area.
			ClientSize = new Size(522, 12 + 4 * 28 + 230 + 35);
			int y = 12;
			Func<string, Control, Control> row = (label, control) =>
			{
				Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
				control.Location = new Point(130, y);
				control.Width = 380;
				control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				Controls.Add(control);
				y += 28;
				return control;
			};

			_device.DropDownStyle = ComboBoxStyle.DropDownList;
			row("入力デバイス", _device);
			_recordingPlugin.DropDownStyle = ComboBoxStyle.DropDownList;
			row("出力プラグイン", _recordingPlugin).Width = 300;
			_recordingSetting.Text = "設定";
			_recordingSetting.Location = new Point(435, y - 28);
			_recordingSetting.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			_recordingSetting.Click += RecordingSetting_Click;
			Controls.Add(_recordingSetting);
			_radioTunerPlugin.DropDownStyle = ComboBoxStyle.DropDownList;
			row("ラジオチューナー", _radioTunerPlugin);
			row("チューナーのデバイス", _radioTunerSetting);

			_stations.Location = new Point(12, y);
			_stations.Size = new Size(498, 220);
			_stations.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_stations.AllowUserToAddRows = false;
			_stations.AllowUserToDeleteRows = false;
			_stations.RowHeadersVisible = false;
			_stations.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "局名", ReadOnly = true, Width = 180 });
			_stations.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "有効", Width = 50 });
			var mode = new DataGridViewComboBoxColumn { HeaderText = "モード", Width = 100 };
			mode.Items.AddRange(Enum.GetNames(typeof(TunerModeType)));
			_stations.Columns.Add(mode);
			_stations.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "周波数[Hz]", Width = 140 });
			Controls.Add(_stations);
			y += 230;

			var ok = new Button { Text = "OK", Location = new Point(354, y), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			ok.Click += OK_Click;
			var cancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, Location = new Point(435, y), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;

			FormBorderStyle = FormBorderStyle.Sizable;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "キャプチャの設定";
		}
	}
}
