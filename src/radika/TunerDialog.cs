/*
 * Dialog for managing the application's tuner device list, whose order sets priority as the
 * on-screen label says. The combo box offers every plugin type found. New builds a fresh instance
 * of the selected type and adds it only if that device's own settings dialog returns OK. The list
 * view supports editing, removal and drag-reordering. Each change goes to the tuner collection
 * taken from App. UpdateList then rebuilds the view from that collection while keeping selection
 * and scroll position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DorteRa.Controls;
using System.Drawing;

namespace radika
{
	public class TunerDialog : Form
	{
		private Button	button_OK;
		private ListViewEx listView_Tuner;
		private Button button_Create;
		private System.Windows.Forms.ComboBox comboBox_Plugin;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private ToolStripMenuItem toolStripMenuItem_Edit;
		private ToolStripMenuItem toolStripMenuItem_Remove;
		private Label label1;


		/// <summary>
		/// Set from App.TunerDevices once at construction; all add, remove and reorder operations
		/// here go through it.
		/// </summary>
		RadikaApp.RadikaTunerDeviceCollection _tunerList;

		public MySettings Settings { get; private set; }
		public RadikaApp App { get; private set; }

		public TunerDialog(MySettings setting, RadikaApp app)
		{
			if(setting == null)	throw new ArgumentNullException("setting");
			if (app == null) throw new ArgumentNullException("app");

			Settings = setting;
			App = app;

			_tunerList = App.TunerDevices;

			InitializeComponent();
		}

		private void TunerDialog_Load(object sender, EventArgs e)
		{
			// Plugins show by their Title property. The first is preselected when any exist, so
			// New has a type to use.
			comboBox_Plugin.DisplayMember = "Title";
			foreach (var p in BaseTunerDevicePlugin.EnumPlugin())
			{
				comboBox_Plugin.Items.Add(p);
			}
			if (comboBox_Plugin.Items.Count > 0)
			{
				comboBox_Plugin.SelectedIndex = 0;
			}

			UpdateList();
		}

		private void listView_Tuner_SelectedIndexChanged(object sender, EventArgs e)
		{
			
		}

		private void listView_Tuner_DoubleClick(object sender, EventArgs e)
		{
			this.SelectItemEdit();
		}

		private void button_Create_Click(object sender, EventArgs e)
		{
			var t = comboBox_Plugin.SelectedItem as ITunerDevicePlugin;
			if (t == null) return;

			// Builds the new device through the type's public parameterless constructor, so each
			// plugin type needs one. The listed instance serves only as a type sample.
			var dev = (ITunerDevicePlugin)t.GetType().GetConstructor(Type.EmptyTypes).Invoke(null);
			// Only a device confirmed with OK is added; a cancelled one is discarded, though the
			// list is refreshed either way.
			if (DialogResult.OK == Edit(dev))
			{
				lock (_tunerList) _tunerList.Add(dev);
			}
			UpdateList();
		}

		void toolStripMenuItem_Edit_Click(object sender, EventArgs e)
		{
			this.SelectItemEdit();
		}

		void toolStripMenuItem_Remove_Click(object sender, EventArgs e)
		{
			if (this.listView_Tuner.SelectedItems.Count == 0) return;

			// Each row's Tag holds its device. Rows whose Tag isn't a device are skipped, and the
			// index check leaves devices no longer in the list alone.
			foreach (var dev in this.listView_Tuner.SelectedItems.Cast<ListViewItem>()
				.Select(x=>x.Tag).OfType<ITunerDevicePlugin>())
			{
				lock (_tunerList)
				{
					var id = _tunerList.IndexOf(dev);
					if (id >=0)
					{
						_tunerList.RemoveAt(id);
					}
				}
			}

			UpdateList();
		}

		#region ListView Edit
		private void listView_Tuner_ItemDrag(object sender, ItemDragEventArgs e)
		{
			// The drag payload is an array of the selected rows; DragOver and DragDrop read it
			// back by the type ListViewItem[].
			List<ListViewItem> list = new List<ListViewItem>();
			foreach (ListViewItem item in listView_Tuner.SelectedItems)
			{
				list.Add(item);
			}
			if (list.Count > 0)
			{
				//ドラッグ＆ドロップ操作を開始する
				listView_Tuner.DoDragDrop(list.ToArray(), DragDropEffects.Move);
			}
		}

		private void listView_Tuner_DragOver(object sender, DragEventArgs e)
		{
			// Starts from no drop. Move is offered only for rows from this same list view, and not
			// while the cursor is over one of the dragged rows.
			e.Effect = DragDropEffects.None;

			Point p = listView_Tuner.PointToClient(new Point(e.X, e.Y));
			ListViewItem tItem =  listView_Tuner.GetItemAt(p.X, p.Y);

			ListViewItem[] items = e.Data.GetData(typeof(ListViewItem[])) as ListViewItem[];

			if (items != null && items[0].ListView == listView_Tuner)
			{
				foreach (var x in items)
					if (x == tItem) return;
				if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
					e.Effect |= DragDropEffects.Move;
			}
		}

		private void listView_Tuner_DragDrop(object sender, DragEventArgs e)
		{
			Point p = listView_Tuner.PointToClient(new Point(e.X, e.Y));
			ListViewItem tItem = listView_Tuner.GetItemAt(p.X, p.Y);

			ListViewItem[] items = e.Data.GetData(typeof(ListViewItem[])) as ListViewItem[];

			// Dragged devices are removed first, so the insert index below applies to the
			// shortened list.
			foreach (var x in items)
			{
				_tunerList.Remove((ITunerDevicePlugin)x.Tag);
			}

			// The target row's index is clamped to the shortened list, and a drop on empty space
			// appends. Example: with A,B,C,D, dragging A onto C (index 2) leaves B,C,D after
			// removal, so m=2 and A goes before D, giving B,C,A,D.
			int m = tItem != null ? Math.Min(tItem.Index, _tunerList.Count) : _tunerList.Count;

			// Inserting each dragged device at the same index in reverse keeps their relative
			// order. Dragged [A,B] reverses to [B,A]: B goes in at m, then A at m, giving A,B.
			Array.Reverse(items);
			foreach (var item in items)
			{
				_tunerList.Insert(m, (ITunerDevicePlugin)item.Tag);
			}

			UpdateList();
		}

		private void listView_Tuner_DragEnter(object sender, DragEventArgs e)
		{

		}

		#endregion

		#region Functions
		void UpdateList()
		{
			// Scroll positions are read before the rows are cleared. The vertical value is
			// restored later by multiplying it by a row height, treating it as a row count.
			var y = RadikaForm.GetScrollPos(this.listView_Tuner.Handle, RadikaForm.ScrollBarKind.SB_VERT);
			var x = RadikaForm.GetScrollPos(this.listView_Tuner.Handle, RadikaForm.ScrollBarKind.SB_HORZ);

			//選択状態
			var selected = this.listView_Tuner.SelectedItems.OfType<ListViewItem>().Select(p => p.Tag).ToArray();

			this.listView_Tuner.BeginUpdate();
			try
			{
				// Devices selected before the rebuild (the Tags in selected) are matched by
				// object, so their new rows are selected and focused again.
				this.listView_Tuner.Items.Clear();
				lock (_tunerList)
				{
					foreach (var item in _tunerList)
					{
						var lvi = new ListViewItem(item.Title);
						// Pads the sub-items to the column count so that SubItems[1] exists for
						// the description.
						while (this.listView_Tuner.Columns.Count > lvi.SubItems.Count)
						{
							lvi.SubItems.Add(new ListViewItem.ListViewSubItem());
						}

						lvi.Tag = item;
						lvi.SubItems[1].Text
							= item.Description;
						this.listView_Tuner.Items.Add(lvi);

						if (selected.Contains(item))
						{
							lvi.Focused = true;
							lvi.Selected = true;
						}
					}
				}
			}
			finally
			{
				this.listView_Tuner.EndUpdate();

				// Scrolling is restored after EndUpdate, even if the rebuild threw, and only when
				// a row exists to take a height from.
				if (this.listView_Tuner.Items.Count > 0)
					this.listView_Tuner.Scroll(x, y * this.listView_Tuner.Items[0].Bounds.Height);
			}
		}

		void SelectItemEdit()
		{
			if (this.listView_Tuner.SelectedItems.Count == 0) return;

			// Only the first selected row is edited. Its dialog result is ignored and the list is
			// refreshed so that any changed title or description shows.
			ITunerDevicePlugin d = this.listView_Tuner.SelectedItems[0].Tag as ITunerDevicePlugin;
			
			Edit(d);

			UpdateList();
		}

		DialogResult Edit(ITunerDevicePlugin p)
		{
			string[] names;
			// Every station name is passed to the device's own settings dialog, whose result goes
			// back to the caller.
			lock (App.Stations.ToArray())
				names = App.Stations.Select(x => x.Name).ToArray();
			return p.ShowDialog(this, names);
		}
		#endregion
		#region コード
		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.button_OK = new System.Windows.Forms.Button();
			this.listView_Tuner = new DorteRa.Controls.ListViewEx();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem_Edit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Remove = new System.Windows.Forms.ToolStripMenuItem();
			this.button_Create = new System.Windows.Forms.Button();
			this.comboBox_Plugin = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// button_OK
			// 
			this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(437, 301);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(75, 23);
			this.button_OK.TabIndex = 5;
			this.button_OK.Text = "OK";
			this.button_OK.UseVisualStyleBackColor = true;
			// 
			// listView_Tuner
			// 
			this.listView_Tuner.AllowDrop = true;
			this.listView_Tuner.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.listView_Tuner.AutoColumnClickSort = false;
			this.listView_Tuner.AutoSort = false;
			this.listView_Tuner.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.listView_Tuner.ContextMenuStrip = this.contextMenuStrip1;
			this.listView_Tuner.DoubleBuffered = true;
			this.listView_Tuner.DrawSortArrow = false;
			this.listView_Tuner.FilterColor = System.Drawing.Color.Red;
			this.listView_Tuner.FilterSubColor = System.Drawing.Color.Green;
			this.listView_Tuner.FullRowSelect = true;
			this.listView_Tuner.GridLines = true;
			this.listView_Tuner.HideSelection = false;
			this.listView_Tuner.Location = new System.Drawing.Point(12, 40);
			this.listView_Tuner.Name = "listView_Tuner";
			this.listView_Tuner.Size = new System.Drawing.Size(500, 255);
			this.listView_Tuner.TabIndex = 2;
			this.listView_Tuner.UseCompatibleStateImageBehavior = false;
			this.listView_Tuner.View = System.Windows.Forms.View.Details;
			this.listView_Tuner.SelectedIndexChanged += new System.EventHandler(this.listView_Tuner_SelectedIndexChanged);
			this.listView_Tuner.DoubleClick += new System.EventHandler(this.listView_Tuner_DoubleClick);
			this.listView_Tuner.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView_Tuner_DragDrop);
			this.listView_Tuner.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView_Tuner_DragEnter);
			this.listView_Tuner.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listView_Tuner_ItemDrag);
			this.listView_Tuner.DragOver += new System.Windows.Forms.DragEventHandler(this.listView_Tuner_DragOver);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "チューナー名";
			this.columnHeader1.Width = 194;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "詳細";
			this.columnHeader2.Width = 290;
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Edit,
            this.toolStripMenuItem_Remove});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(111, 48);
			// 
			// toolStripMenuItem_Edit
			// 
			this.toolStripMenuItem_Edit.Name = "toolStripMenuItem_Edit";
			this.toolStripMenuItem_Edit.Size = new System.Drawing.Size(110, 22);
			this.toolStripMenuItem_Edit.Text = "編集(&E)";
			this.toolStripMenuItem_Edit.Click += new System.EventHandler(this.toolStripMenuItem_Edit_Click);
			// 
			// toolStripMenuItem_Remove
			// 
			this.toolStripMenuItem_Remove.Name = "toolStripMenuItem_Remove";
			this.toolStripMenuItem_Remove.Size = new System.Drawing.Size(110, 22);
			this.toolStripMenuItem_Remove.Text = "削除(&R)";
			this.toolStripMenuItem_Remove.Click += new System.EventHandler(this.toolStripMenuItem_Remove_Click);
			// 
			// button_Create
			// 
			this.button_Create.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Create.Location = new System.Drawing.Point(437, 12);
			this.button_Create.Name = "button_Create";
			this.button_Create.Size = new System.Drawing.Size(75, 23);
			this.button_Create.TabIndex = 1;
			this.button_Create.Text = "新規チューナー";
			this.button_Create.UseVisualStyleBackColor = true;
			this.button_Create.Click += new System.EventHandler(this.button_Create_Click);
			// 
			// comboBox_Plugin
			// 
			this.comboBox_Plugin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.comboBox_Plugin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox_Plugin.FormattingEnabled = true;
			this.comboBox_Plugin.Location = new System.Drawing.Point(12, 14);
			this.comboBox_Plugin.Name = "comboBox_Plugin";
			this.comboBox_Plugin.Size = new System.Drawing.Size(419, 20);
			this.comboBox_Plugin.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 306);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(149, 12);
			this.label1.TabIndex = 6;
			this.label1.Text = "*並びで優先度が決定します。";
			// 
			// TunerDialog
			// 
			this.AcceptButton = this.button_OK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(524, 336);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox_Plugin);
			this.Controls.Add(this.button_Create);
			this.Controls.Add(this.listView_Tuner);
			this.Controls.Add(this.button_OK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TunerDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "チューナーの設定";
			this.Load += new System.EventHandler(this.TunerDialog_Load);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		#endregion
	}
}
