using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// スケジュールプラグインのプロパティページの基底クラス。
	/// ISchedulePlugin.CreatePropertyPageで親コントロールの中に(TopLevel = false で)表示される。
	/// 表示されたときと、値が変わるたびにSaveが発生し、プラグインはそこでParamを書き換える。
	/// </summary>
	public class SchedulePropertyPage : Form
	{
		/// <summary>
		/// Stays false until OnLoad, so values set in constructors and before display never raise
		/// Save.
		/// </summary>
		private bool _loaded;

		/// <summary>
		/// ページの値をプラグインのParamへ保存させる
		/// </summary>
		public event EventHandler Save;

		public SchedulePropertyPage()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			AutoScroll = true;
			ClientSize = new Size(400, 300);
		}

		protected virtual void OnSave(EventArgs e)
		{
			EventHandler h = Save;
			if (h != null)
			{
				h(this, e);
			}
		}

		/// <summary>
		/// 値が変わったときに各コントロールから呼ぶ
		/// </summary>
		protected void ValueChanged(object sender, EventArgs e)
		{
			if (_loaded)
			{
				OnSave(EventArgs.Empty);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The flag is set before the first save, so that save and every later change each
			// raise Save once.
			_loaded = true;
			OnSave(EventArgs.Empty);
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (!TopLevel && Parent != null)
			{
				// The page fills its host only when it is embedded. A top-level page keeps its own
				// size.
				Dock = DockStyle.Fill;
			}
		}

		/// <summary>
		/// Monoのフォームは表示中のすべてのフォームを無効にするので、ShowDialogではダイアログの中のこのページも無効になる。
		/// 埋め込まれたページは親の状態に従う
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			// An embedded page is re-enabled only while its parent is enabled, so disabling the
			// parent still disables the page.
			if (!Enabled && !TopLevel && Parent != null && Parent.Enabled)
			{
				Enabled = true;
			}
		}

		/// <summary>
		/// 見出しのラベル
		/// </summary>
		protected static Label CreateLabel(string text)
		{
			return new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 3, 3) };
		}

		/// <summary>
		/// 時刻(HH:mm:ss)を入力するDateTimePicker
		/// </summary>
		protected static DateTimePicker CreateTimePicker()
		{
			return new DateTimePicker
			{
				Format = DateTimePickerFormat.Custom,
				CustomFormat = "HH:mm:ss",
				ShowUpDown = true,
				Width = 100,
				Value = DateTime.Today,
			};
		}

		/// <summary>
		/// 曜日のチェックボックス(日曜から)
		/// </summary>
		protected CheckBox[] CreateWeekBoxes(FlowLayoutPanel panel)
		{
			DayOfWeek[] days = { DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday };
			CheckBox[] boxes = new CheckBox[days.Length];
			for (int i = 0; i < days.Length; i++)
			{
				// Tag holds the box's DayOfWeekFlag. GetWeek and SetWeek cast Tag, so they need
				// boxes made here.
				boxes[i] = new CheckBox { Text = days[i].ToStringEx(), AutoSize = true, Tag = days[i].ToDayOfWeekFlag() };
				boxes[i].CheckedChanged += ValueChanged;
				panel.Controls.Add(boxes[i]);
			}
			return boxes;
		}

		protected static DayOfWeekFlag GetWeek(CheckBox[] boxes)
		{
			DayOfWeekFlag week = DayOfWeekFlag.None;
			foreach (CheckBox b in boxes)
			{
				if (b.Checked)
				{
					week |= (DayOfWeekFlag)b.Tag;
				}
			}
			return week;
		}

		protected static void SetWeek(CheckBox[] boxes, DayOfWeekFlag week)
		{
			foreach (CheckBox b in boxes)
			{
				DayOfWeekFlag f = (DayOfWeekFlag)b.Tag;
				// A box is checked only when its whole flag is present in week.
				b.Checked = (week & f) == f;
			}
		}

		/// <summary>
		/// 0:00からの時間(1日未満)をDateTimePickerに設定する
		/// </summary>
		protected static void SetTime(DateTimePicker picker, TimeSpan span)
		{
			// Days and milliseconds are dropped. For example, 1.02:30:00.500 is shown as 02:30:00.
			picker.Value = DateTime.Today + new TimeSpan(span.Hours, span.Minutes, span.Seconds);
		}
	}

	/// <summary>
	/// プロパティページを単独のダイアログとして表示する(ShowEditParamDialog用)
	/// </summary>
	public class SchedulePropertyPageDialog : Form
	{
		public SchedulePropertyPageDialog(SchedulePropertyPage page, string title)
		{
			if (page == null)
			{
				throw new ArgumentNullException("page");
			}
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			// The extra 40 pixels make room for the 36-pixel button strip.
			ClientSize = new Size(page.ClientSize.Width, page.ClientSize.Height + 40);

			Button ok = new Button { Text = "OK", Width = 80 };
			// Cancel closes the dialog through its DialogResult. OK has none, so a validation
			// failure can keep the dialog open.
			Button cancel = new Button { Text = "キャンセル", Width = 80, DialogResult = DialogResult.Cancel };
			ok.Click += delegate
			{
				string error = ValidatePage();
				if (error != null)
				{
					MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				// Setting DialogResult closes the modal dialog.
				DialogResult = DialogResult.OK;
			};
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(3) };
			// With right-to-left flow, the first control added ends up rightmost, so Cancel
			// appears to the right of OK.
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			AcceptButton = ok;
			CancelButton = cancel;

			Panel area = new Panel { Dock = DockStyle.Fill };
			// A Form must stop being top-level before it can be added as a child control.
			page.TopLevel = false;
			area.Controls.Add(page);
			page.Show();

			Controls.Add(area);
			Controls.Add(buttons);
		}

		/// <summary>
		/// OKのときに呼ばれる。不正ならメッセージ、よければnull
		/// </summary>
		protected virtual string ValidatePage()
		{
			return null;
		}
	}
}
