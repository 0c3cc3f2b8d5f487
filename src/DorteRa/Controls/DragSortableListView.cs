/*
 * Lets the user reorder a ListView's items by dragging the selected ones within the same list.
 * OnItemDrag packs the selection into a ListViewItem array, OnDragOver allows a move only for such
 * an array from this list dropped on a non-dragged spot, and OnDragDrop removes and reinserts the
 * items. While a drag is inside the control, a timer scrolls the list when the cursor nears its
 * top or bottom edge.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace DorteRa.Controls
{
	/// <summary>
	/// ドラッグして並び順を変えられるListView
	/// </summary>
	public class DragSortableListView : ListView
	{
		/// <summary>
		/// Auto-scroll timer: started by OnDragEnter and stopped by OnDragLeave or OnDragDrop, so
		/// it only ticks while a drag is over the list.
		/// </summary>
		Timer _timer = new Timer();

		/// <summary>
		/// DragSortableListViewClassクラスの新しいインスタンスを初期化する
		/// </summary>
		public DragSortableListView()
			: base()
		{
			this.AllowDrop = true;
			this._timer.Interval = 200;
			this._timer.Tick += new EventHandler(_timer_Tick);
		}

		private void _timer_Tick(object sender, EventArgs e)
		{
			Point point = this.PointToClient(Control.MousePosition);
			ListViewItem item = this.GetItemAt(point.X, point.Y);
			if (item == null)
				return;
			// Scrolls one item at a time, and only while the cursor is over an item: within 30
			// pixels of the top it reveals the previous item, within 30 pixels of the bottom the
			// next one.
			if (point.Y < 30)
			{
				if (item.Index > 0)
					this.EnsureVisible(item.Index - 1);
			}
			else if (point.Y > this.Size.Height - 30)
			{
				if (item.Index < this.Items.Count - 1)
					this.EnsureVisible(item.Index + 1);
			}
		}

		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			base.OnItemDrag(e);
			List<ListViewItem> items = new List<ListViewItem>();
			foreach (ListViewItem item in this.SelectedItems)
				items.Add(item);
			if (items.Count > 0)
				this.DoDragDrop(items.ToArray(), DragDropEffects.Move);
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			base.OnDragDrop(drgevent);
			this._timer.Stop();
			Point point = this.PointToClient(new Point(drgevent.X, drgevent.Y));
			ListViewItem to = this.GetItemAt(point.X, point.Y);
			ListViewItem[] items = drgevent.Data.GetData(typeof(ListViewItem[])) as ListViewItem[];
			foreach (ListViewItem i in items)
				this.Items.Remove(i);
			// The index is read after the removals; OnDragOver refuses a drop on a dragged item,
			// so the target is still in the list and its index is current.
			int index = to != null ? to.Index : this.Items.Count;
			// Every item is inserted at the same index, pushing earlier ones down. For A,B dropped
			// at 2 the reversed order inserts B at 2, then A at 2, giving A,B.
			Array.Reverse(items);//なぜか逆さまに入るので
			foreach (ListViewItem i in items)
				this.Items.Insert(index, i);
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			base.OnDragOver(drgevent);
			drgevent.Effect = DragDropEffects.None;
			Point point = this.PointToClient(new Point(drgevent.X, drgevent.Y));
			ListViewItem to = this.GetItemAt(point.X, point.Y);
			ListViewItem[] items = drgevent.Data.GetData(typeof(ListViewItem[])) as ListViewItem[];
			// Reading items[0] relies on a non-empty array, which OnItemDrag ensures for drags it
			// starts.
			if (items != null &&  items[0].ListView == this)
			{
				foreach (ListViewItem i in items)
				{
					if (i == to)
					{
						return;
					}
				}
				if ((drgevent.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
					drgevent.Effect |= DragDropEffects.Move;
			}
		}

		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			base.OnDragEnter(drgevent);
			this._timer.Start();
		}

		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);
			this._timer.Stop();
		}
	}
}
