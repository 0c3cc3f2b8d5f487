using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DorteRa.Core.Radio;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// キーワード予約のプロパティページ。
	/// キーワード、検索対象、放送局(指定するときだけ)、曜日、開始時刻と時間範囲を編集する。
	/// </summary>
	public class KeywordRadioProgramSchedulePropertyPage : SchedulePropertyPage
	{
		private TextBox _keyword = new TextBox { Dock = DockStyle.Fill };
		private CheckBox _title = new CheckBox { Text = "タイトル", AutoSize = true, Checked = true };
		private CheckBox _personality = new CheckBox { Text = "パーソナリティー", AutoSize = true, Checked = true };
		private CheckBox _comment = new CheckBox { Text = "コメント", AutoSize = true, Checked = true };
		private CheckBox _useTarget = new CheckBox { Text = "放送局を指定する", AutoSize = true, Checked = true };
		private CheckedListBox _target = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, Height = 100 };
		private CheckBox[] _week;
		private DateTimePicker _begin = CreateTimePicker();
		private DateTimePicker _length = CreateTimePicker();

		/// <param name="station">選択できる放送局名</param>
		public KeywordRadioProgramSchedulePropertyPage(string[] station)
		{
			ClientSize = new Size(420, 330);
			TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			for (int i = 0; i < 7; i++)
			{
				// Row 3 holds the station list. It is the only percent row, so it takes all
				// leftover height; the other rows size to their content.
				table.RowStyles.Add(new RowStyle(i == 3 ? SizeType.Percent : SizeType.AutoSize, 100));
			}

			table.Controls.Add(CreateLabel("キーワード"), 0, 0);
			table.Controls.Add(_keyword, 1, 0);

			FlowLayoutPanel searchTarget = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
			searchTarget.Controls.Add(_title);
			searchTarget.Controls.Add(_personality);
			searchTarget.Controls.Add(_comment);
			table.Controls.Add(CreateLabel("検索対象"), 0, 1);
			table.Controls.Add(searchTarget, 1, 1);

			// The check box sits in the value column with no label so it lines up under the
			// search-target boxes.
			table.Controls.Add(_useTarget, 1, 2);
			table.Controls.Add(CreateLabel("放送局"), 0, 3);
			table.Controls.Add(_target, 1, 3);

			FlowLayoutPanel week = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
			_week = CreateWeekBoxes(week);
			table.Controls.Add(CreateLabel("曜日"), 0, 4);
			table.Controls.Add(week, 1, 4);

			table.Controls.Add(CreateLabel("開始時刻"), 0, 5);
			table.Controls.Add(_begin, 1, 5);
			table.Controls.Add(CreateLabel("時間範囲"), 0, 6);
			table.Controls.Add(_length, 1, 6);
			Controls.Add(table);

			// A null list leaves the station list empty. Empty names and duplicate names are
			// skipped.
			if (station != null)
			{
				foreach (string s in station)
				{
					if (!String.IsNullOrEmpty(s) && !_target.Items.Contains(s))
					{
						_target.Items.Add(s);
					}
				}
			}

			// The defaults are set before any handler is attached. ValueChanged also does nothing
			// until OnLoad, so these never raise Save.
			Week = DayOfWeekFlag.Sunday | DayOfWeekFlag.Monday | DayOfWeekFlag.Tuesday | DayOfWeekFlag.Wednesday
				| DayOfWeekFlag.Thursday | DayOfWeekFlag.Friday | DayOfWeekFlag.Saturday;
			// 23:59:59 is the largest range a time picker can hold below one day.
			Length = new TimeSpan(23, 59, 59);

			_keyword.TextChanged += ValueChanged;
			_title.CheckedChanged += ValueChanged;
			_personality.CheckedChanged += ValueChanged;
			_comment.CheckedChanged += ValueChanged;
			// This runs before the save handler, so the list is enabled or disabled before Save is
			// raised.
			_useTarget.CheckedChanged += delegate { _target.Enabled = _useTarget.Checked; };
			_useTarget.CheckedChanged += ValueChanged;
			// ItemCheckはチェックが変わる前に発生するので、変わった後に保存させる
			_target.ItemCheck += delegate { BeginInvokeSave(); };
			_begin.ValueChanged += ValueChanged;
			_length.ValueChanged += ValueChanged;
		}

		private void BeginInvokeSave()
		{
			// Without a handle the change is not posted. The save in OnLoad picks up the checks
			// that were set before the page was shown.
			if (IsHandleCreated)
			{
				BeginInvoke(new EventHandler(ValueChanged), this, EventArgs.Empty);
			}
		}

		public string Keyword
		{
			get { return _keyword.Text; }
			set { _keyword.Text = value; }
		}

		/// <summary>
		/// チェックされた放送局。一覧に無い局を設定すると一覧に加えてチェックする
		/// </summary>
		public string[] Target
		{
			get
			{
				List<string> ret = new List<string>();
				foreach (object o in _target.CheckedItems)
				{
					// Only strings are ever added to the list.
					ret.Add((string)o);
				}
				return ret.ToArray();
			}
			set
			{
				// Every SetItemChecked raises ItemCheck, so setting this after the page is shown
				// posts one save per changed item.
				for (int i = 0; i < _target.Items.Count; i++)
				{
					_target.SetItemChecked(i, false);
				}
				if (value == null) return;
				foreach (string s in value)
				{
					if (String.IsNullOrEmpty(s)) continue;
					int index = _target.Items.IndexOf(s);
					// A name that is not in the list is appended and then checked.
					if (index < 0)
					{
						index = _target.Items.Add(s);
					}
					_target.SetItemChecked(index, true);
				}
			}
		}

		public bool UseTarget
		{
			get { return _useTarget.Checked; }
			set
			{
				_useTarget.Checked = value;
				_target.Enabled = value;
			}
		}

		public SearchTarget SearchTarget
		{
			get
			{
				// None is returned when all three boxes are unchecked. The dialog rejects that
				// value.
				SearchTarget t = SearchTarget.None;
				if (_title.Checked) t |= SearchTarget.Title;
				if (_personality.Checked) t |= SearchTarget.Personality;
				if (_comment.Checked) t |= SearchTarget.Comment;
				return t;
			}
			set
			{
				// Only the three known flags are read. Any other bits in value are ignored.
				_title.Checked = (value & SearchTarget.Title) == SearchTarget.Title;
				_personality.Checked = (value & SearchTarget.Personality) == SearchTarget.Personality;
				_comment.Checked = (value & SearchTarget.Comment) == SearchTarget.Comment;
			}
		}

		public DayOfWeekFlag Week
		{
			get { return GetWeek(_week); }
			set { SetWeek(_week, value); }
		}

		/// <summary>
		/// 開始時刻(1日未満)
		/// </summary>
		public TimeSpan Begin
		{
			// Only the time of day is read. The date part of the picker value plays no part.
			get { return _begin.Value.TimeOfDay; }
			set { SetTime(_begin, value); }
		}

		/// <summary>
		/// 時間範囲(1日未満)
		/// </summary>
		public TimeSpan Length
		{
			get { return _length.Value.TimeOfDay; }
			set { SetTime(_length, value); }
		}
	}
}
