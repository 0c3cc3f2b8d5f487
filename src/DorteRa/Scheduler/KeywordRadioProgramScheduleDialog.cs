using System;
using System.Windows.Forms;
using DorteRa.Core.Radio;

namespace DorteRa.Scheduler
{
	/// <summary>
	/// キーワード予約の設定ダイアログ(KeywordRadioProgramSchedulePropertyPageをOK/キャンセルで包む)
	/// </summary>
	public class KeywordRadioProgramScheduleDialog : SchedulePropertyPageDialog
	{
		private KeywordRadioProgramSchedulePropertyPage _page;

		/// <param name="station">選択できる放送局名</param>
		public KeywordRadioProgramScheduleDialog(string[] station)
			: this(new KeywordRadioProgramSchedulePropertyPage(station))
		{
		}

		/// <summary>
		/// The page is created once in the public constructor so the same object goes to the base
		/// dialog and to _page.
		/// </summary>
		private KeywordRadioProgramScheduleDialog(KeywordRadioProgramSchedulePropertyPage page)
			: base(page, "キーワード予約")
		{
			_page = page;
		}

		/// <summary>
		/// The checks run in this order and the first failure's message is shown. Null means the
		/// values are accepted.
		/// </summary>
		protected override string ValidatePage()
		{
			if (String.IsNullOrEmpty(Keyword)) return "キーワードを入力してください。";
			if (SearchTarget == SearchTarget.None) return "検索対象を最低一つチェックしてください。";
			// An empty station list is accepted when stations are not specified.
			if (UseTarget && Target.Length == 0) return "放送局を最低一つチェックしてください。";
			if (Week == DayOfWeekFlag.None) return "曜日を最低一つチェックしてください。";
			return null;
		}

		public string Keyword
		{
			get { return _page.Keyword; }
			set { _page.Keyword = value; }
		}

		public string[] Target
		{
			get { return _page.Target; }
			set { _page.Target = value; }
		}

		public bool UseTarget
		{
			get { return _page.UseTarget; }
			set { _page.UseTarget = value; }
		}

		public SearchTarget SearchTarget
		{
			get { return _page.SearchTarget; }
			set { _page.SearchTarget = value; }
		}

		public DayOfWeekFlag Week
		{
			get { return _page.Week; }
			set { _page.Week = value; }
		}

		public TimeSpan Begin
		{
			get { return _page.Begin; }
			set { _page.Begin = value; }
		}

		public TimeSpan Length
		{
			get { return _page.Length; }
			set { _page.Length = value; }
		}
	}
}
