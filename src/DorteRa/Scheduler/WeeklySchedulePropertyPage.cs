using System;
using System.Windows.Forms;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// WeeklySchedulePluginのプロパティページ(日付指定か曜日指定、開始時刻、長さ)
	/// </summary>
	public class WeeklySchedulePropertyPage : SchedulePropertyPage
	{
		private RadioButton _radioDate = new RadioButton { Text = "日付指定", AutoSize = true, Checked = true };
		private RadioButton _radioWeek = new RadioButton { Text = "曜日指定", AutoSize = true };
		private DateTimePicker _date = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 120, Value = DateTime.Today };
		private CheckBox[] _week;
		private DateTimePicker _begin = CreateTimePicker();
		private DateTimePicker _length = CreateTimePicker();

		public WeeklySchedulePropertyPage()
		{
			TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

			table.Controls.Add(_radioDate, 0, 0);
			table.Controls.Add(_date, 1, 0);

			FlowLayoutPanel week = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
			_week = CreateWeekBoxes(week);
			table.Controls.Add(_radioWeek, 0, 1);
			table.Controls.Add(week, 1, 1);

			table.Controls.Add(CreateLabel("開始時刻"), 0, 2);
			table.Controls.Add(_begin, 1, 2);
			table.Controls.Add(CreateLabel("長さ"), 0, 3);
			table.Controls.Add(_length, 1, 3);
			Controls.Add(table);

			SetTime(_length, new TimeSpan(1, 0, 0));
			_radioDate.CheckedChanged += delegate { UpdateUI(); };
			_radioDate.CheckedChanged += ValueChanged;
			_radioWeek.CheckedChanged += ValueChanged;
			_date.ValueChanged += ValueChanged;
			_begin.ValueChanged += ValueChanged;
			_length.ValueChanged += ValueChanged;
			UpdateUI();
		}

		private void UpdateUI()
		{
			_date.Enabled = _radioDate.Checked;
			foreach (CheckBox b in _week)
			{
				b.Enabled = !_radioDate.Checked;
			}
		}

		/// <summary>
		/// 日付指定ならtrue、曜日指定ならfalse
		/// </summary>
		public bool IsSetDate
		{
			get { return _radioDate.Checked; }
			set
			{
				_radioDate.Checked = value;
				_radioWeek.Checked = !value;
			}
		}

		public DateTime Date
		{
			get { return _date.Value.Date; }
			set { _date.Value = value.Date; }
		}

		public DayOfWeekFlag Week
		{
			get { return GetWeek(_week); }
			set { SetWeek(_week, value); }
		}

		public TimeSpan Begin
		{
			get { return _begin.Value.TimeOfDay; }
			set { SetTime(_begin, value); }
		}

		public TimeSpan Length
		{
			get { return _length.Value.TimeOfDay; }
			set { SetTime(_length, value); }
		}
	}
}
