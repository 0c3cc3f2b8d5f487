using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DorteRa.Controls
{
	/// <summary>
	/// 列クリックでの並べ替え、並べ替え矢印、文字列での絞り込み、スクロール位置の指定が出来るListView
	/// </summary>
	public class ListViewEx : ListView
	{
		int _sortColumnIndex = 0;
		SortOrder _sortOrder = SortOrder.None;
		bool _autoSort = true;
		bool _autoColumnClickSort = true;
		bool _drawSortArrow = true;

		string _filterText = "";
		bool _enableFilterColor = true;
		Color _filterColor = Color.Red;
		Color _filterSubColor = Color.Green;
		// Items taken out of the list by the filter, and the rows left in it at that time.
		List<ListViewItem> _filteredOutItems = new List<ListViewItem>();
		List<ListViewItem> _filteredInItems = new List<ListViewItem>();
		// Original fore colour of the rows the filter colours.
		Dictionary<ListViewItem, Color> _filterColoredItems = new Dictionary<ListViewItem, Color>();

		/// <summary>
		/// ListViewExクラスの新しいインスタンスを初期化する
		/// </summary>
		public ListViewEx()
			: base()
		{
		}

		#region 並べ替え

		/// <summary>
		/// 並べ替えに使う列の番号
		/// </summary>
		[Category("ListViewEx"), DefaultValue(0)]
		public int SortColumnIndex
		{
			get { return this._sortColumnIndex; }
			set
			{
				// Negative indexes are rejected. An index past a row's columns is not; that row
				// then sorts as empty text.
				if (value < 0) throw new ArgumentOutOfRangeException("SortColumnIndex");
				if (this._sortColumnIndex == value) return;
				this._sortColumnIndex = value;
				this.UpdateSort();
			}
		}

		/// <summary>
		/// 並べ替えの順序。Noneなら並べ替えない
		/// </summary>
		[Category("ListViewEx"), DefaultValue(SortOrder.None)]
		public SortOrder SortOrder
		{
			get { return this._sortOrder; }
			set
			{
				if (this._sortOrder == value) return;
				this._sortOrder = value;
				this.UpdateSort();
			}
		}

		/// <summary>
		/// 項目を追加したときも並べ替えた順序を保つ
		/// </summary>
		[Category("ListViewEx"), DefaultValue(true)]
		public bool AutoSort
		{
			get { return this._autoSort; }
			set
			{
				if (this._autoSort == value) return;
				this._autoSort = value;
				this.UpdateSort();
			}
		}

		/// <summary>
		/// 列ヘッダのクリックで並べ替える列と順序を切り替える
		/// </summary>
		[Category("ListViewEx"), DefaultValue(true)]
		public bool AutoColumnClickSort
		{
			get { return this._autoColumnClickSort; }
			set { this._autoColumnClickSort = value; }
		}

		/// <summary>
		/// 並べ替えている列のヘッダに矢印を表示する
		/// </summary>
		[Category("ListViewEx"), DefaultValue(true)]
		public bool DrawSortArrow
		{
			get { return this._drawSortArrow; }
			set
			{
				if (this._drawSortArrow == value) return;
				this._drawSortArrow = value;
				this.UpdateSortArrow();
			}
		}

		/// <summary>
		/// ダブルバッファで描画する
		/// </summary>
		[Category("ListViewEx"), DefaultValue(false)]
		public new bool DoubleBuffered
		{
			get { return base.DoubleBuffered; }
			set { base.DoubleBuffered = value; }
		}

		protected override void OnColumnClick(ColumnClickEventArgs e)
		{
			base.OnColumnClick(e);
			if (!this._autoColumnClickSort) return;

			// The same column flips the order; another column starts ascending.
			if (this._sortColumnIndex == e.Column && this._sortOrder == SortOrder.Ascending)
				this._sortOrder = SortOrder.Descending;
			else
				this._sortOrder = SortOrder.Ascending;
			this._sortColumnIndex = e.Column;

			if (this._autoSort)
			{
				this.UpdateSort();
			}
			else
			{
				// Sorted once; rows added later keep their place.
				this.ListViewItemSorter = new ItemComparer(this._sortColumnIndex, this._sortOrder);
				this.ListViewItemSorter = null;
				this.UpdateSortArrow();
			}
		}

		/// <summary>
		/// 並べ替えの設定をListViewに反映する
		/// </summary>
		void UpdateSort()
		{
			// With a sorter set, the ListView sorts itself whenever rows are added.
			if (this._autoSort && this._sortOrder != SortOrder.None)
			{
				this.ListViewItemSorter = new ItemComparer(this._sortColumnIndex, this._sortOrder);
			}
			else
			{
				this.ListViewItemSorter = null;
			}
			this.UpdateSortArrow();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// The arrow lives in the native header, so it is set again whenever the handle is
			// created or recreated.
			this.UpdateSortArrow();
		}

		/// <summary>
		/// 列の文字列を比べる。数字の部分は数として比べる
		/// </summary>
		class ItemComparer : IComparer
		{
			int _column;
			SortOrder _order;

			public ItemComparer(int column, SortOrder order)
			{
				this._column = column;
				this._order = order;
			}

			/// <summary>
			/// Both rows must be ListViewItems. Descending only negates the ascending result.
			/// </summary>
			public int Compare(object x, object y)
			{
				int result = CompareText(GetText((ListViewItem)x), GetText((ListViewItem)y));
				return this._order == SortOrder.Descending ? -result : result;
			}

			string GetText(ListViewItem item)
			{
				// A missing column reads as "", which sorts before any non-empty text.
				if (item == null || this._column >= item.SubItems.Count) return "";
				return item.SubItems[this._column].Text ?? "";
			}

			/// <summary>
			/// "9kb" &lt; "1,024kb", "2.5" &lt; "10" のように数字の並びを数として比べる
			/// </summary>
			public static int CompareText(string a, string b)
			{
				// Runs of digits compare by value and other characters compare one at a time,
				// ignoring case. For "01" and "1", the values are equal and nothing is left, so
				// the case-sensitive comparison of the whole strings decides.
				int i = 0, j = 0;
				while (i < a.Length && j < b.Length)
				{
					if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
					{
						decimal na = ReadNumber(a, ref i);
						decimal nb = ReadNumber(b, ref j);
						int c = na.CompareTo(nb);
						if (c != 0) return c;
					}
					else
					{
						int c = string.Compare(a, i, b, j, 1, StringComparison.CurrentCultureIgnoreCase);
						if (c != 0) return c;
						i++;
						j++;
					}
				}
				// Rest is measured from where each string stopped, since number runs can differ in
				// length. "ab" comes before "abc" because 0 characters remain against 1.
				int rest = (a.Length - i).CompareTo(b.Length - j);
				if (rest != 0) return rest;
				return string.Compare(a, b, StringComparison.CurrentCulture);
			}

			/// <summary>
			/// Moves index past the number. Commas followed by a digit are skipped only before the
			/// point, and one point followed by a digit is kept. "1,024.5kb" gives 1024.5 with
			/// index on 'k'; for "3.x" reading stops at '.', giving 3.
			/// </summary>
			static decimal ReadNumber(string s, ref int index)
			{
				var sb = new System.Text.StringBuilder();
				bool point = false;
				while (index < s.Length)
				{
					char c = s[index];
					if (char.IsDigit(c))
					{
						sb.Append(c);
					}
					else if (c == ',' && index + 1 < s.Length && char.IsDigit(s[index + 1]) && !point)
					{
						// thousands separator
					}
					else if (c == '.' && !point && index + 1 < s.Length && char.IsDigit(s[index + 1]))
					{
						point = true;
						sb.Append('.');
					}
					else
					{
						break;
					}
					index++;
				}
				decimal value;
				// Parsing fails on runs too long for decimal, and on digits such as full-width
				// ones that char.IsDigit accepts. Those runs all read as MaxValue, so they sort
				// last and equal to each other.
				if (!decimal.TryParse(sb.ToString(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
					value = decimal.MaxValue;
				return value;
			}
		}

		#endregion

		#region 並べ替え矢印 (Windows)

		const int LVM_FIRST = 0x1000;
		const int LVM_GETHEADER = LVM_FIRST + 31;
		const int LVM_SCROLL = LVM_FIRST + 20;
		const int HDM_FIRST = 0x1200;
		const int HDM_GETITEM = HDM_FIRST + 11;
		const int HDM_SETITEM = HDM_FIRST + 12;
		const int HDI_FORMAT = 0x0004;
		const int HDF_SORTDOWN = 0x0200;
		const int HDF_SORTUP = 0x0400;

		/// <summary>
		/// The field order and sizes must match the native header item, since HDM_GETITEM and
		/// HDM_SETITEM write through it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct HDITEM
		{
			public int mask;
			public int cxy;
			public IntPtr pszText;
			public IntPtr hbm;
			public int cchTextMax;
			public int fmt;
			public IntPtr lParam;
			public int iImage;
			public int iOrder;
			public uint type;
			public IntPtr pvFilter;
			public uint state;
		}

		[DllImport("user32.dll")]
		static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		static extern IntPtr SendMessageHDItem(IntPtr hWnd, int msg, IntPtr wParam, ref HDITEM lParam);

		static bool IsWindows
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
		}

		/// <summary>
		/// 列ヘッダの並べ替え矢印を更新する。矢印はWindowsのヘッダコントロールが描く
		/// </summary>
		void UpdateSortArrow()
		{
			// Only the Details view has a header.
			if (!IsWindows || !this.IsHandleCreated || this.View != View.Details) return;
			IntPtr header = SendMessage(this.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
			if (header == IntPtr.Zero) return;
			for (int i = 0; i < this.Columns.Count; i++)
			{
				var item = new HDITEM();
				item.mask = HDI_FORMAT;
				SendMessageHDItem(header, HDM_GETITEM, new IntPtr(i), ref item);
				// Both arrow bits are cleared on every column so the previous column loses its
				// arrow. Because the format is read first, the other format bits are written back
				// unchanged.
				item.fmt &= ~(HDF_SORTDOWN | HDF_SORTUP);
				if (this._drawSortArrow && i == this._sortColumnIndex)
				{
					if (this._sortOrder == SortOrder.Ascending) item.fmt |= HDF_SORTUP;
					else if (this._sortOrder == SortOrder.Descending) item.fmt |= HDF_SORTDOWN;
				}
				SendMessageHDItem(header, HDM_SETITEM, new IntPtr(i), ref item);
			}
		}

		#endregion

		#region スクロール

		/// <summary>
		/// 表示位置をスクロールする
		/// </summary>
		/// <param name="dx">横方向のスクロール量(ピクセル)</param>
		/// <param name="dy">縦方向のスクロール量(ピクセル)</param>
		public void Scroll(int dx, int dy)
		{
			// On Windows this creates the handle if needed and passes dx and dy to the native
			// list.
			if (IsWindows)
			{
				SendMessage(this.Handle, LVM_SCROLL, new IntPtr(dx), new IntPtr(dy));
				return;
			}
			// Elsewhere the list scrolls by rows: the row dy pixels down becomes the top row.
			if (dy > 0 && this.Items.Count > 0 && this.View == View.Details)
			{
				int height = this.Items[0].Bounds.Height;
				if (height <= 0) return;
				int index = Math.Min(dy / height, this.Items.Count - 1);
				this.TopItem = this.Items[index];
			}
		}

		#endregion

		#region フィルタ

		/// <summary>
		/// 絞り込む文字列。含まない行は一覧から外す。空なら絞り込まない
		/// </summary>
		[Category("ListViewEx"), DefaultValue("")]
		public string FilterText
		{
			get { return this._filterText; }
			set
			{
				// Null is stored as "", which clears the filter.
				if (value == null) value = "";
				if (this._filterText == value) return;
				this._filterText = value;
				this.ApplyFilter();
			}
		}

		/// <summary>
		/// 絞り込んだ行に色を付ける
		/// </summary>
		[Category("ListViewEx"), DefaultValue(true)]
		public bool EnableFilterColor
		{
			get { return this._enableFilterColor; }
			set
			{
				if (this._enableFilterColor == value) return;
				this._enableFilterColor = value;
				this.ApplyFilter();
			}
		}

		/// <summary>
		/// 項目の文字列が絞り込み文字列を含む行の色
		/// </summary>
		[Category("ListViewEx")]
		public Color FilterColor
		{
			get { return this._filterColor; }
			set
			{
				this._filterColor = value;
				this.ApplyFilter();
			}
		}

		/// <summary>
		/// サブ項目だけが絞り込み文字列を含む行の色
		/// </summary>
		[Category("ListViewEx")]
		public Color FilterSubColor
		{
			get { return this._filterSubColor; }
			set
			{
				this._filterSubColor = value;
				this.ApplyFilter();
			}
		}

		/// <summary>
		/// 絞り込みをやり直す
		/// </summary>
		void ApplyFilter()
		{
			// With nothing taken out, nothing coloured and no filter, there is nothing to undo or
			// apply.
			if (this._filteredOutItems.Count == 0 && this._filterColoredItems.Count == 0 && this._filterText.Length == 0)
				return;

			this.BeginUpdate();
			try
			{
				// Rows taken out earlier come back only if the list still holds every row left
				// in it then; a list rebuilt by its owner drops them.
				bool unchanged = true;
				foreach (var item in this._filteredInItems)
				{
					if (item.ListView != this)
					{
						unchanged = false;
						break;
					}
				}
				if (unchanged)
				{
					foreach (var item in this._filteredOutItems)
					{
						// Rows that have since been put into any list are left there. Re-added
						// rows land at the end, or in sorted place while a sorter is set.
						if (item.ListView == null) this.Items.Add(item);
					}
				}
				this._filteredOutItems.Clear();
				this._filteredInItems.Clear();

				// Colours are put back before filtering again, so the colour saved below is always
				// the row's own colour and not a filter colour.
				foreach (var pair in this._filterColoredItems)
				{
					pair.Key.ForeColor = pair.Value;
				}
				this._filterColoredItems.Clear();

				if (this._filterText.Length == 0) return;

				// The rows are copied first because rows are removed while looping.
				foreach (ListViewItem item in new ArrayList(this.Items))
				{
					bool mainMatch = Contains(item.Text, this._filterText);
					bool subMatch = false;
					// Sub item 0 is item.Text, which is already checked.
					for (int i = 1; i < item.SubItems.Count && !subMatch; i++)
					{
						subMatch = Contains(item.SubItems[i].Text, this._filterText);
					}
					if (!mainMatch && !subMatch)
					{
						this._filteredOutItems.Add(item);
						this.Items.Remove(item);
						continue;
					}
					this._filteredInItems.Add(item);
					if (this._enableFilterColor)
					{
						this._filterColoredItems[item] = item.ForeColor;
						// A match in the main text wins over a match only in sub items.
						item.ForeColor = mainMatch ? this._filterColor : this._filterSubColor;
					}
				}
			}
			finally
			{
				this.EndUpdate();
			}
		}

		static bool Contains(string text, string filter)
		{
			// Null or empty text never matches. Matching ignores case, hiragana against katakana,
			// and full against half width.
			if (string.IsNullOrEmpty(text)) return false;
			return CultureInfo.CurrentCulture.CompareInfo.IndexOf(text, filter,
				CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth) >= 0;
		}

		#endregion
	}
}
