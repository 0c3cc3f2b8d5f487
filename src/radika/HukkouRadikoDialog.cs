using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace radika
{
	/// <summary>
	/// Edits the station ID of each registered station for a plug-in that keeps its own
	/// station name → ID list (復興ラジコ, NHK). A station with an empty ID is left out of the list.
	/// </summary>
	public class HukkouRadikoDialog : Form
	{
		private DataGridView dataGridView;
		private DataGridViewTextBoxColumn columnName;
		private DataGridViewTextBoxColumn columnID;
		private Button buttonOK;
		private Button buttonCancel;

		public HukkouRadikoDialog(string[] stationNames)
		{
			if (stationNames == null) throw new ArgumentNullException("stationNames");
			InitializeComponent();
			foreach (var name in stationNames)
			{
				dataGridView.Rows.Add(name, "");
			}
		}

		private void InitializeComponent()
		{
			dataGridView = new DataGridView();
			columnName = new DataGridViewTextBoxColumn();
			columnID = new DataGridViewTextBoxColumn();
			buttonOK = new Button();
			buttonCancel = new Button();
			((System.ComponentModel.ISupportInitialize)dataGridView).BeginInit();
			SuspendLayout();

			columnName.HeaderText = "局名";
			columnName.ReadOnly = true;
			columnName.Width = 200;
			columnID.HeaderText = "局ID";
			columnID.Width = 140;
			dataGridView.AllowUserToAddRows = false;
			dataGridView.AllowUserToDeleteRows = false;
			dataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			dataGridView.Columns.AddRange(new DataGridViewColumn[] { columnName, columnID });
			dataGridView.Location = new System.Drawing.Point(12, 12);
			dataGridView.Size = new System.Drawing.Size(400, 300);
			dataGridView.RowHeadersVisible = false;

			buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.Location = new System.Drawing.Point(256, 322);
			buttonOK.Size = new System.Drawing.Size(75, 23);
			buttonOK.Text = "OK";
			buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new System.Drawing.Point(337, 322);
			buttonCancel.Size = new System.Drawing.Size(75, 23);
			buttonCancel.Text = "キャンセル";

			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			ClientSize = new System.Drawing.Size(424, 357);
			Controls.Add(dataGridView);
			Controls.Add(buttonOK);
			Controls.Add(buttonCancel);
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			StartPosition = FormStartPosition.CenterParent;
			Text = "局IDの設定";
			((System.ComponentModel.ISupportInitialize)dataGridView).EndInit();
			ResumeLayout(false);
		}

		/// <summary>
		/// Station name → ID. Setting it fills the IDs of the listed stations; names that are not
		/// listed are added as rows so no setting is lost.
		/// </summary>
		public Dictionary<string, string> StationValueList
		{
			get
			{
				var ret = new Dictionary<string, string>();
				foreach (DataGridViewRow row in dataGridView.Rows)
				{
					string name = row.Cells[0].Value as string;
					string id = ((row.Cells[1].Value as string) ?? "").Trim();
					if (!string.IsNullOrEmpty(name) && id.Length > 0)
					{
						ret[name] = id;
					}
				}
				return ret;
			}
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				var rest = new Dictionary<string, string>(value);
				foreach (DataGridViewRow row in dataGridView.Rows)
				{
					string name = row.Cells[0].Value as string;
					string id;
					if (name != null && rest.TryGetValue(name, out id))
					{
						row.Cells[1].Value = id;
						rest.Remove(name);
					}
				}
				foreach (var kv in rest)
				{
					dataGridView.Rows.Add(kv.Key, kv.Value);
				}
			}
		}
	}
}
