using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRa.Core
{
	/// <summary>
	/// KeyBindManagerの割り当て(入力と動作)を編集するダイアログ。OKで割り当てを書き換える
	/// </summary>
	public class KeyListenerEditDialog : Form
	{
		private ListView listView_KeyBinds;
		private ColumnHeader columnHeader_Action;
		private ColumnHeader columnHeader_Listener;
		private ColumnHeader columnHeader_Param;
		private Button button_Add;
		private Button button_Edit;
		private Button button_Delete;
		private Button button_OK;
		private Button button_Cancel;

		readonly KeyBindManager _manager;

		/// <summary>
		/// KeyListenerEditDialogクラスの新しいインスタンスを初期化する
		/// </summary>
		/// <param name="manager">編集するKeyBindManager</param>
		public KeyListenerEditDialog(KeyBindManager manager)
		{
			if (manager == null) throw new ArgumentNullException("manager");
			this._manager = manager;
			InitializeComponent();

			// The list holds copies, so Cancel leaves the manager's bindings untouched. Only OK
			// writes them back.
			foreach (var bind in manager.KeyBinds)
			{
				var copy = new KeyBindManager.KeyBind(bind.BindActionKey, bind.ListenerGUID, bind.ListenerParam);
				copy.Enabled = bind.Enabled;
				this.listView_KeyBinds.Items.Add(this.CreateItem(copy));
			}
			this.UpdateButtons();
		}

		ListViewItem CreateItem(KeyBindManager.KeyBind bind)
		{
			var item = new ListViewItem();
			// Two empty sub-items are added so that SubItems[1] and [2] exist for SetItem.
			item.SubItems.Add("");
			item.SubItems.Add("");
			this.SetItem(item, bind);
			return item;
		}

		void SetItem(ListViewItem item, KeyBindManager.KeyBind bind)
		{
			var action = this._manager.FindBindAction(bind.BindActionKey);
			var plugin = this._manager.FindPlugin(bind.ListenerGUID);
			// A binding whose action or input isn't registered stays listed by key or GUID, and OK
			// keeps it.
			item.Text = action != null ? action.Title : string.Format("{0} (未登録)", bind.BindActionKey);
			item.SubItems[1].Text = plugin != null ? plugin.Title : bind.ListenerGUID.ToString("B");
			item.SubItems[2].Text = plugin != null ? plugin.GetParamTitle(bind.ListenerParam) : bind.ListenerParam;
			item.Checked = bind.Enabled;
			// Tag holds the binding that OK writes back, and a later edit replaces it.
			item.Tag = bind;
		}

		void UpdateButtons()
		{
			bool selected = this.listView_KeyBinds.SelectedItems.Count > 0;
			this.button_Edit.Enabled = selected;
			this.button_Delete.Enabled = selected;
			// Adding needs at least one action and one input, or the edit form has nothing to
			// choose from.
			this.button_Add.Enabled = this._manager.BindActions.Count > 0 && this._manager.Plugins.Count > 0;
		}

		void EditSelected()
		{
			if (this.listView_KeyBinds.SelectedItems.Count == 0) return;
			var item = this.listView_KeyBinds.SelectedItems[0];
			var bind = (KeyBindManager.KeyBind)item.Tag;
			// The checkbox may differ from the binding. It is copied first because the edit form
			// carries Enabled over to the binding it builds.
			bind.Enabled = item.Checked;
			using (var form = new KeyBindEditForm(this._manager, bind))
			{
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					this.SetItem(item, form.KeyBind);
				}
			}
		}

		private void button_Add_Click(object sender, EventArgs e)
		{
			using (var form = new KeyBindEditForm(this._manager, null))
			{
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					var item = this.CreateItem(form.KeyBind);
					this.listView_KeyBinds.Items.Add(item);
					// Only the new row ends up selected.
					this.listView_KeyBinds.SelectedItems.Clear();
					item.Selected = true;
					item.EnsureVisible();
				}
			}
		}

		private void button_Edit_Click(object sender, EventArgs e)
		{
			this.EditSelected();
		}

		private void button_Delete_Click(object sender, EventArgs e)
		{
			// The selected rows are copied first, since removing them would change SelectedItems
			// during enumeration.
			var items = new List<ListViewItem>();
			foreach (ListViewItem item in this.listView_KeyBinds.SelectedItems) items.Add(item);
			foreach (var item in items) this.listView_KeyBinds.Items.Remove(item);
			this.UpdateButtons();
		}

		private void listView_KeyBinds_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.UpdateButtons();
		}

		private void listView_KeyBinds_DoubleClick(object sender, EventArgs e)
		{
			this.EditSelected();
		}

		private void button_OK_Click(object sender, EventArgs e)
		{
			// The bindings are replaced as a whole, in the order of the list.
			this._manager.KeyBinds.Clear();
			foreach (ListViewItem item in this.listView_KeyBinds.Items)
			{
				var bind = (KeyBindManager.KeyBind)item.Tag;
				// Ticking a checkbox doesn't touch the binding, so its state is taken here.
				bind.Enabled = item.Checked;
				this._manager.KeyBinds.Add(bind);
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void InitializeComponent()
		{
			this.listView_KeyBinds = new System.Windows.Forms.ListView();
			this.columnHeader_Action = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Listener = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Param = new System.Windows.Forms.ColumnHeader();
			this.button_Add = new System.Windows.Forms.Button();
			this.button_Edit = new System.Windows.Forms.Button();
			this.button_Delete = new System.Windows.Forms.Button();
			this.button_OK = new System.Windows.Forms.Button();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listView_KeyBinds
			// 
			this.listView_KeyBinds.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.listView_KeyBinds.CheckBoxes = true;
			this.listView_KeyBinds.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader_Action,
			this.columnHeader_Listener,
			this.columnHeader_Param});
			this.listView_KeyBinds.FullRowSelect = true;
			this.listView_KeyBinds.GridLines = true;
			this.listView_KeyBinds.HideSelection = false;
			this.listView_KeyBinds.Location = new System.Drawing.Point(12, 12);
			this.listView_KeyBinds.Name = "listView_KeyBinds";
			this.listView_KeyBinds.Size = new System.Drawing.Size(479, 300);
			this.listView_KeyBinds.TabIndex = 0;
			this.listView_KeyBinds.UseCompatibleStateImageBehavior = false;
			this.listView_KeyBinds.View = System.Windows.Forms.View.Details;
			this.listView_KeyBinds.SelectedIndexChanged += new System.EventHandler(this.listView_KeyBinds_SelectedIndexChanged);
			this.listView_KeyBinds.DoubleClick += new System.EventHandler(this.listView_KeyBinds_DoubleClick);
			// 
			// columnHeader_Action
			// 
			this.columnHeader_Action.Text = "動作";
			this.columnHeader_Action.Width = 180;
			// 
			// columnHeader_Listener
			// 
			this.columnHeader_Listener.Text = "入力";
			this.columnHeader_Listener.Width = 120;
			// 
			// columnHeader_Param
			// 
			this.columnHeader_Param.Text = "条件";
			this.columnHeader_Param.Width = 170;
			// 
			// button_Add
			// 
			this.button_Add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Add.Location = new System.Drawing.Point(497, 12);
			this.button_Add.Name = "button_Add";
			this.button_Add.Size = new System.Drawing.Size(75, 23);
			this.button_Add.TabIndex = 1;
			this.button_Add.Text = "追加(&A)";
			this.button_Add.UseVisualStyleBackColor = true;
			this.button_Add.Click += new System.EventHandler(this.button_Add_Click);
			// 
			// button_Edit
			// 
			this.button_Edit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Edit.Location = new System.Drawing.Point(497, 41);
			this.button_Edit.Name = "button_Edit";
			this.button_Edit.Size = new System.Drawing.Size(75, 23);
			this.button_Edit.TabIndex = 2;
			this.button_Edit.Text = "編集(&E)";
			this.button_Edit.UseVisualStyleBackColor = true;
			this.button_Edit.Click += new System.EventHandler(this.button_Edit_Click);
			// 
			// button_Delete
			// 
			this.button_Delete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Delete.Location = new System.Drawing.Point(497, 70);
			this.button_Delete.Name = "button_Delete";
			this.button_Delete.Size = new System.Drawing.Size(75, 23);
			this.button_Delete.TabIndex = 3;
			this.button_Delete.Text = "削除(&D)";
			this.button_Delete.UseVisualStyleBackColor = true;
			this.button_Delete.Click += new System.EventHandler(this.button_Delete_Click);
			// 
			// button_OK
			// 
			this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_OK.Location = new System.Drawing.Point(416, 326);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(75, 23);
			this.button_OK.TabIndex = 4;
			this.button_OK.Text = "OK";
			this.button_OK.UseVisualStyleBackColor = true;
			this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.Location = new System.Drawing.Point(497, 326);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new System.Drawing.Size(75, 23);
			this.button_Cancel.TabIndex = 5;
			this.button_Cancel.Text = "キャンセル";
			this.button_Cancel.UseVisualStyleBackColor = true;
			// 
			// KeyListenerEditDialog
			// 
			this.AcceptButton = this.button_OK;
			this.CancelButton = this.button_Cancel;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(584, 361);
			this.Controls.Add(this.listView_KeyBinds);
			this.Controls.Add(this.button_Add);
			this.Controls.Add(this.button_Edit);
			this.Controls.Add(this.button_Delete);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.button_Cancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 250);
			this.Name = "KeyListenerEditDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "キーバインド";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// 1つの割り当てを編集するフォーム
		/// </summary>
		class KeyBindEditForm : Form
		{
			private Label label_Action;
			private ComboBox comboBox_Action;
			private Label label_Listener;
			private ComboBox comboBox_Listener;
			private Label label_Param;
			private ComboBox comboBox_Param;
			private Button button_OK;
			private Button button_Cancel;

			readonly bool _enabled;
			KeyBindManager.KeyBind _keyBind;

			/// <summary>
			/// 表示名と値の組
			/// </summary>
			class Choice
			{
				public Choice(string title, object value)
				{
					this.Title = title;
					this.Value = value;
				}
				public string Title { get; private set; }
				public object Value { get; private set; }
				public override string ToString() { return this.Title; }
			}

			public KeyBindEditForm(KeyBindManager manager, KeyBindManager.KeyBind bind)
			{
				// A new binding starts enabled, and an edited one keeps its state.
				this._enabled = bind == null || bind.Enabled;
				InitializeComponent();
				this.Text = bind == null ? "キーバインドの追加" : "キーバインドの編集";

				foreach (var action in manager.BindActions)
				{
					this.comboBox_Action.Items.Add(new Choice(action.Title, action.Key));
					if (bind != null && object.Equals(action.Key, bind.BindActionKey))
						this.comboBox_Action.SelectedIndex = this.comboBox_Action.Items.Count - 1;
				}
				foreach (var plugin in manager.Plugins)
				{
					this.comboBox_Listener.Items.Add(new Choice(plugin.Title, plugin));
					if (bind != null && plugin.ListenerGUID == bind.ListenerGUID)
						this.comboBox_Listener.SelectedIndex = this.comboBox_Listener.Items.Count - 1;
				}
				// When the binding's action or input is no longer registered, the first entry is
				// chosen.
				if (this.comboBox_Action.SelectedIndex < 0 && this.comboBox_Action.Items.Count > 0)
					this.comboBox_Action.SelectedIndex = 0;
				if (this.comboBox_Listener.SelectedIndex < 0 && this.comboBox_Listener.Items.Count > 0)
					this.comboBox_Listener.SelectedIndex = 0;
				// Setting the input's SelectedIndex above already ran UpdateParams with no current
				// condition. This call is what reselects the binding's own condition.
				this.UpdateParams(bind != null ? bind.ListenerParam : null);
			}

			/// <summary>
			/// 編集した割り当て
			/// </summary>
			public KeyBindManager.KeyBind KeyBind
			{
				get { return this._keyBind; }
			}

			void UpdateParams(string select)
			{
				this.comboBox_Param.Items.Clear();
				var choice = this.comboBox_Listener.SelectedItem as Choice;
				if (choice == null) return;
				var plugin = (IKeyListenerPlugin)choice.Value;
				foreach (var param in plugin.ListenerParams)
				{
					this.comboBox_Param.Items.Add(new Choice(plugin.GetParamTitle(param), param));
					if (select != null && KeyBindManager.EqualsParam(select, param))
						this.comboBox_Param.SelectedIndex = this.comboBox_Param.Items.Count - 1;
				}
				if (this.comboBox_Param.SelectedIndex < 0 && this.comboBox_Param.Items.Count > 0)
					this.comboBox_Param.SelectedIndex = 0;
			}

			private void comboBox_Listener_SelectedIndexChanged(object sender, EventArgs e)
			{
				// The current condition is kept when the new input offers an equal one. Otherwise
				// the first condition is chosen.
				var current = this.comboBox_Param.SelectedItem as Choice;
				this.UpdateParams(current != null ? (string)current.Value : null);
			}

			private void button_OK_Click(object sender, EventArgs e)
			{
				var action = this.comboBox_Action.SelectedItem as Choice;
				var listener = this.comboBox_Listener.SelectedItem as Choice;
				var param = this.comboBox_Param.SelectedItem as Choice;
				// The condition is null when the chosen input lists no parameters, so OK is
				// refused.
				if (action == null || listener == null || param == null)
				{
					MessageBox.Show(this, "動作、入力、条件を選んでください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				// A new binding is built here, and the one passed in is left as it was.
				this._keyBind = new KeyBindManager.KeyBind(action.Value, ((IKeyListenerPlugin)listener.Value).ListenerGUID, (string)param.Value);
				this._keyBind.Enabled = this._enabled;
				this.DialogResult = DialogResult.OK;
				this.Close();
			}

			private void InitializeComponent()
			{
				this.label_Action = new System.Windows.Forms.Label();
				this.comboBox_Action = new System.Windows.Forms.ComboBox();
				this.label_Listener = new System.Windows.Forms.Label();
				this.comboBox_Listener = new System.Windows.Forms.ComboBox();
				this.label_Param = new System.Windows.Forms.Label();
				this.comboBox_Param = new System.Windows.Forms.ComboBox();
				this.button_OK = new System.Windows.Forms.Button();
				this.button_Cancel = new System.Windows.Forms.Button();
				this.SuspendLayout();
				// 
				// label_Action
				// 
				this.label_Action.AutoSize = true;
				this.label_Action.Location = new System.Drawing.Point(12, 15);
				this.label_Action.Name = "label_Action";
				this.label_Action.TabIndex = 0;
				this.label_Action.Text = "動作(&A):";
				// 
				// comboBox_Action
				// 
				this.comboBox_Action.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
				this.comboBox_Action.Location = new System.Drawing.Point(80, 12);
				this.comboBox_Action.Name = "comboBox_Action";
				this.comboBox_Action.Size = new System.Drawing.Size(240, 20);
				this.comboBox_Action.TabIndex = 1;
				// 
				// label_Listener
				// 
				this.label_Listener.AutoSize = true;
				this.label_Listener.Location = new System.Drawing.Point(12, 43);
				this.label_Listener.Name = "label_Listener";
				this.label_Listener.TabIndex = 2;
				this.label_Listener.Text = "入力(&I):";
				// 
				// comboBox_Listener
				// 
				this.comboBox_Listener.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
				this.comboBox_Listener.Location = new System.Drawing.Point(80, 40);
				this.comboBox_Listener.Name = "comboBox_Listener";
				this.comboBox_Listener.Size = new System.Drawing.Size(240, 20);
				this.comboBox_Listener.TabIndex = 3;
				this.comboBox_Listener.SelectedIndexChanged += new System.EventHandler(this.comboBox_Listener_SelectedIndexChanged);
				// 
				// label_Param
				// 
				this.label_Param.AutoSize = true;
				this.label_Param.Location = new System.Drawing.Point(12, 71);
				this.label_Param.Name = "label_Param";
				this.label_Param.TabIndex = 4;
				this.label_Param.Text = "条件(&C):";
				// 
				// comboBox_Param
				// 
				this.comboBox_Param.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
				this.comboBox_Param.Location = new System.Drawing.Point(80, 68);
				this.comboBox_Param.Name = "comboBox_Param";
				this.comboBox_Param.Size = new System.Drawing.Size(240, 20);
				this.comboBox_Param.TabIndex = 5;
				// 
				// button_OK
				// 
				this.button_OK.Location = new System.Drawing.Point(164, 104);
				this.button_OK.Name = "button_OK";
				this.button_OK.Size = new System.Drawing.Size(75, 23);
				this.button_OK.TabIndex = 6;
				this.button_OK.Text = "OK";
				this.button_OK.UseVisualStyleBackColor = true;
				this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
				// 
				// button_Cancel
				// 
				this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				this.button_Cancel.Location = new System.Drawing.Point(245, 104);
				this.button_Cancel.Name = "button_Cancel";
				this.button_Cancel.Size = new System.Drawing.Size(75, 23);
				this.button_Cancel.TabIndex = 7;
				this.button_Cancel.Text = "キャンセル";
				this.button_Cancel.UseVisualStyleBackColor = true;
				// 
				// KeyBindEditForm
				// 
				this.AcceptButton = this.button_OK;
				this.CancelButton = this.button_Cancel;
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
				this.ClientSize = new System.Drawing.Size(332, 139);
				this.Controls.Add(this.label_Action);
				this.Controls.Add(this.comboBox_Action);
				this.Controls.Add(this.label_Listener);
				this.Controls.Add(this.comboBox_Listener);
				this.Controls.Add(this.label_Param);
				this.Controls.Add(this.comboBox_Param);
				this.Controls.Add(this.button_OK);
				this.Controls.Add(this.button_Cancel);
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
				this.MaximizeBox = false;
				this.MinimizeBox = false;
				this.Name = "KeyBindEditForm";
				this.ShowInTaskbar = false;
				this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				this.ResumeLayout(false);
				this.PerformLayout();
			}
		}
	}
}
