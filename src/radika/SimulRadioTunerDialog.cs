using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DorteRa.Core;

namespace radika
{
	/// <summary>
	/// サイマルラジオチューナーの設定ダイアログ。局名ごとのストリームURL(rtsp://)、再試行、接続数、録音に使う出力プラグインを設定する。
	/// </summary>
	public class SimulRadioTunerDialog : Form
	{
		private DataGridView dataGridView_Station;
		private DataGridViewComboBoxColumn column_Name;
		private DataGridViewTextBoxColumn column_URL;
		private System.Windows.Forms.NumericUpDown numericUpDown_MaxRetryCount;
		private System.Windows.Forms.NumericUpDown numericUpDown_RetryIntervalSeconds;
		private System.Windows.Forms.NumericUpDown numericUpDown_TimeoutSeconds;
		private System.Windows.Forms.NumericUpDown numericUpDown_MaxConnectionCount;
		private ComboBox comboBox_Plugin;
		private IAMFWriterPlugin[] _plugins;
		private string[] _stationNames;

		public SimulRadioTunerDialog(string[] stationNames)
		{
			if (stationNames == null) throw new ArgumentNullException("stationNames");
			_stationNames = stationNames;

			Text = "サイマルラジオの設定";
			FormBorderStyle = FormBorderStyle.Sizable;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(520, 400);

			column_Name = new DataGridViewComboBoxColumn { HeaderText = "局名", Width = 160 };
			column_Name.Items.AddRange(stationNames.Distinct().ToArray());
			column_URL = new DataGridViewTextBoxColumn { HeaderText = "URL", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
			dataGridView_Station = new DataGridView
			{
				Location = new Point(12, 12),
				Size = new Size(496, 200),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
				AllowUserToAddRows = true,
				AllowUserToDeleteRows = true,
				RowHeadersWidth = 24,
			};
			dataGridView_Station.Columns.AddRange(new DataGridViewColumn[] { column_Name, column_URL });
			// 局名の一覧に無い値(設定に残っている局)でも落ちないようにする
			dataGridView_Station.DataError += delegate(object sender, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; };

			var button_List = new Button { Text = "局一覧から設定", Location = new Point(12, 218), Size = new Size(120, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			button_List.Click += button_List_Click;

			numericUpDown_MaxRetryCount = AddNumeric("最大再試行回数", 0, 100, 250);
			numericUpDown_RetryIntervalSeconds = AddNumeric("再試行間隔(秒)", 0, 3600, 278);
			numericUpDown_TimeoutSeconds = AddNumeric("タイムアウト(秒)", 1, 3600, 306);
			numericUpDown_MaxConnectionCount = AddNumeric("最大接続数", 1, 100, 334);

			comboBox_Plugin = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(280, 250), Size = new Size(150, 20), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			var label_Plugin = new Label { Text = "録音形式", Location = new Point(280, 232), AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			var button_PluginSetting = new Button { Text = "設定", Location = new Point(436, 249), Size = new Size(72, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			button_PluginSetting.Click += button_PluginSetting_Click;
			try
			{
				_plugins = AssemblyPluginLoader<IAMFWMAPacketWriterPlugin>.CreatePluginInstanceDirectory();
			}
			catch (AssemblyPluginLoaderException)
			{
				_plugins = new IAMFWriterPlugin[0];
			}
			comboBox_Plugin.Items.AddRange(_plugins.Select(x => (object)x.Title).ToArray());

			var button_OK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(352, 368), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var button_Cancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, Location = new Point(433, 368), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			Controls.AddRange(new Control[] { dataGridView_Station, button_List, label_Plugin, comboBox_Plugin, button_PluginSetting, button_OK, button_Cancel });
			AcceptButton = button_OK;
			CancelButton = button_Cancel;
		}

		private System.Windows.Forms.NumericUpDown AddNumeric(string text, int min, int max, int y)
		{
			var label = new Label { Text = text, Location = new Point(12, y + 2), AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			var numeric = new System.Windows.Forms.NumericUpDown { Minimum = min, Maximum = max, Location = new Point(150, y), Size = new Size(80, 19), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			Controls.Add(label);
			Controls.Add(numeric);
			return numeric;
		}

		/// <summary>
		/// 局名 → URL
		/// </summary>
		public Dictionary<string, string> StationValueList
		{
			get
			{
				var ret = new Dictionary<string, string>();
				foreach (DataGridViewRow row in dataGridView_Station.Rows)
				{
					if (row.IsNewRow) continue;
					string name = row.Cells[0].Value as string;
					string url = row.Cells[1].Value as string;
					if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(url))
					{
						ret[name] = url.Trim();
					}
				}
				return ret;
			}
			set
			{
				dataGridView_Station.Rows.Clear();
				if (value == null) return;
				foreach (var pair in value)
				{
					AddRow(pair.Key, pair.Value);
				}
			}
		}

		private void AddRow(string name, string url)
		{
			if (!column_Name.Items.Contains(name))
			{
				column_Name.Items.Add(name);
			}
			dataGridView_Station.Rows.Add(name, url);
		}

		public int MaxRetryCount
		{
			get { return (int)numericUpDown_MaxRetryCount.Value; }
			set { numericUpDown_MaxRetryCount.Value = Clamp(numericUpDown_MaxRetryCount, value); }
		}

		public int RetryIntervalSeconds
		{
			get { return (int)numericUpDown_RetryIntervalSeconds.Value; }
			set { numericUpDown_RetryIntervalSeconds.Value = Clamp(numericUpDown_RetryIntervalSeconds, value); }
		}

		public int TimeoutSeconds
		{
			get { return (int)numericUpDown_TimeoutSeconds.Value; }
			set { numericUpDown_TimeoutSeconds.Value = Clamp(numericUpDown_TimeoutSeconds, value); }
		}

		public int MaxConnectionCount
		{
			get { return (int)numericUpDown_MaxConnectionCount.Value; }
			set { numericUpDown_MaxConnectionCount.Value = Clamp(numericUpDown_MaxConnectionCount, value); }
		}

		private static decimal Clamp(System.Windows.Forms.NumericUpDown numeric, int value)
		{
			return Math.Max(numeric.Minimum, Math.Min(numeric.Maximum, value));
		}

		/// <summary>
		/// 録音に使う出力プラグイン(WMAパケットを扱うもの)
		/// </summary>
		public Guid PluginID
		{
			get
			{
				int index = comboBox_Plugin.SelectedIndex;
				return index < 0 ? _pluginID : _plugins[index].Guid;
			}
			set
			{
				_pluginID = value;
				comboBox_Plugin.SelectedIndex = Array.FindIndex(_plugins, x => x.Guid == value);
			}
		}
		private Guid _pluginID;

		public string PluginSetting
		{
			get
			{
				int index = comboBox_Plugin.SelectedIndex;
				return index < 0 ? _pluginSetting : _plugins[index].Setting;
			}
			set
			{
				_pluginSetting = value;
				int index = comboBox_Plugin.SelectedIndex;
				if (index >= 0 && value != null)
				{
					_plugins[index].Setting = value;
				}
			}
		}
		private string _pluginSetting;

		private void button_PluginSetting_Click(object sender, EventArgs e)
		{
			int index = comboBox_Plugin.SelectedIndex;
			if (index >= 0)
			{
				_plugins[index].ShowDialog(this);
			}
		}

		/// <summary>
		/// サイマルラジオの局一覧を取得し、同じ名前の局にそのURLを設定する。
		/// </summary>
		private void button_List_Click(object sender, EventArgs e)
		{
			var list = new List<RadioStation>();
			try
			{
				if (DialogResult.OK != SimulRadioTunerDevicePlugin.ShowStationUpdateDialog(this, list))
				{
					return;
				}
			}
			catch (CheckedException ex)
			{
				MessageBox.Show(this, "局一覧を取得できませんでした。\r\n" + ex.Message, ApplicationMessage.ApplicationVersionTitle);
				return;
			}
			var current = StationValueList;
			foreach (var station in list.Where(x => _stationNames.Contains(x.Name)))
			{
				current[station.Name] = station.ID;
			}
			StationValueList = current;
		}
	}
}
