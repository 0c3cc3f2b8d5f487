/*
 * Dialog for choosing the ID string that a BaseMufiGeter is queried with. On Load the combo box is
 * filled from a fixed table of station name and ID pairs, and its SelectedValue is bound to the
 * text box, so choosing an entry writes that entry's ID into the text box. Every change to the
 * text box rebuilds the RadioView preview as one station fetched through the getter passed to the
 * constructor. The test button opens two server addresses built from the current ID.
 */
using System;
using System.Windows.Forms;

namespace DorteRa.Core.Radio
{
	public partial class MufiDialog : Form
	{
		/// <summary>
		/// Row of the predefined table. Text is what the combo box shows: StationName "A" with ID
		/// "B" displays "A : B", and an empty ID shows just "A".
		/// </summary>
		class MufiIdItem
		{
			public string StationName { get; set; }
			public string ID { get; set; }

			public string Text
			{
				get
				{
					if (string.IsNullOrEmpty(ID))
						return StationName;
					return StationName + " : " + ID;
				}
			}
			/// <summary>
			/// Returns the item itself, so a binding member named This yields the whole object
			/// rather than one of its properties.
			/// </summary>
			public MufiIdItem This
			{
				get { return this; }
			}
		}


		/// <summary>
		/// Each ID here is what ValueMember exposes as SelectedValue, and so it is the value that
		/// reaches the text box.
		/// </summary>
		MufiIdItem[] _idItems = new MufiIdItem[] {
				new MufiIdItem(){StationName="ラジオ関西" , ID="RADIO-KANSAI"},
				new MufiIdItem(){StationName="TBSラジオ" , ID="TBS-RADIO"},
				new MufiIdItem(){StationName="ABCラジオ"  , ID="ABC-RADIO"},
				new MufiIdItem(){StationName="文化放送"   , ID="BUNCAHOUSOU"},
				new MufiIdItem(){StationName="KBS京都"    , ID="KBSKYOTO"},
				new MufiIdItem(){StationName="MBSラジオ"  , ID="MBS-RADIO"},
				new MufiIdItem(){StationName="ニッポン放送" , ID="NIPPONHOUSOU"},
				new MufiIdItem(){StationName="ラジオ大阪" , ID="RADIO-OSAKA"},
				new MufiIdItem(){StationName="ラジオ日本" , ID="RADIO-NIPPON"},
				new MufiIdItem(){StationName="Inter-FM"   , ID="INTERFM"},
				new MufiIdItem(){StationName="FM-COCOLO"  , ID="COCOLO"},
				new MufiIdItem(){StationName="BayFM"      , ID="BAY-FM"},
				new MufiIdItem(){StationName="NACK5"      , ID="NACK5"},
				new MufiIdItem(){StationName="TOKYO FM"   , ID="TFM"},
				new MufiIdItem(){StationName="FM802"      , ID="FM802"},
				new MufiIdItem(){StationName="J-WAVE"     , ID="JWAVE"},
				new MufiIdItem(){StationName="FMヨコハマ"  , ID="FMYOKOHAMA"},
				new MufiIdItem(){StationName="FM-OOSAKA"  , ID="OOSAKA"},
			new MufiIdItem(){StationName="α-STATION"  , ID="ALPHA"},
			new MufiIdItem(){StationName="Kiss-FM KOBE"  , ID="Kiss-fm"},
		};


		public MufiDialog(BaseMufiGeter geter)
		{
			// Rejected here because textBox_Input_TextChanged hands this getter to every preview
			// station it builds.
			if (geter == null)
				throw new ArgumentNullException("geter");

			_geter = geter;
			InitializeComponent();
		}



		/// <summary>
		/// The text box holds the result. Setting this property, even before the dialog is shown,
		/// fires TextChanged and so rebuilds the preview.
		/// </summary>
		public string SelectID
		{
			get { return textBox_Input.Text; }
			set { textBox_Input.Text = value; }
		}

		MufiIdItem SelectMufiIdItem
		{
			// Null when nothing is selected.
			get { return comboBox_IDs.SelectedItem as MufiIdItem; }
		}



		BaseMufiGeter _geter;


		private void MufiSelectDialog_Load(object sender, EventArgs e)
		{
			comboBox_IDs.DisplayMember = "Text";
			comboBox_IDs.ValueMember = "ID";
			// The binding below is added only after DataSource is set, so SelectedValue has
			// ID-bearing items to match against.
			comboBox_IDs.DataSource = _idItems;

			// OnPropertyChanged copies a new combo selection into the text box at once, not only
			// when focus leaves the combo box.
			Binding binding = new Binding("SelectedValue", textBox_Input, "Text", false, DataSourceUpdateMode.OnPropertyChanged);
			comboBox_IDs.DataBindings.Add(binding);
		}

		private void button_OK_Click(object sender, EventArgs e)
		{
		}

		private void comboBox_IDs_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void comboBox_IDs_TextChanged(object sender, EventArgs e)
		{
		}

		private void textBox_Input_TextChanged(object sender, EventArgs e)
		{
			// The preview is rebuilt from scratch on every text change, and an empty ID leaves it
			// with no stations.
			radioView1.Stations.Clear();
			if (!string.IsNullOrEmpty(SelectID))
			{
				string id = SelectID;

				// The typed ID is used both as the station's name and as its Option string.
				RadioView.RadioViewStation station = new RadioView.RadioViewStation(id);
				station.Geter = _geter;
				station.Option = SelectID;
				radioView1.Stations.Add(station);
			}
			else
			{
				radioView1.Stations.Clear();
			}
		}

		private void button_Test_Click(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(SelectID))
			{
				try
				{
					// Each address is opened in its own try, so if the first fails to start the
					// second is still tried. Both failures are ignored.
					System.Diagnostics.Process.Start("http://music.e-onkyo.com/0001/PROGRAM_" + SelectID + ".js");
				}
				catch
				{ }
				try
				{
					// The second address adds today's date after the ID, as an underscore followed
					// by yyyyMMdd digits.
					System.Diagnostics.Process.Start("http://qs1.mufi-club.com/0000/QST_" + SelectID + DateTime.Now.ToString("_yyyyMMdd") + ".xml");
				}
				catch
				{ }
			}
		}


	}
}
