/*
 * Presents a checklist of radio stations for one of three sources and adds the checked ones to
 * _app.Stations. Three instances of the class are chained through Next, Radiko then HukkouRadiko
 * then NHK, and the first two copy NextPage forward; after the NHK page the wizard either stops or
 * opens the IE check page. The list is filled on Loaded from a fetch dialog or a built-in default
 * set, and OnNextReturn with true saves the checked entries and then tries to download their
 * logos. A static cache of fetched stations is shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace radika
{
	/// <summary>
	/// InitializeWizard_UpdateStation_Page.xaml の相互作用ロジック
	/// </summary>
	public partial class InitializeWizard_UpdateStation_Page : WizardPage
	{
		/// <summary>
		/// Exposed to the view through DataContext = this; each entry's Enabled is its check state,
		/// and only enabled entries are saved.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<Staion> StaionList { get; private set; }

		/// <summary>
		/// Copied into each chained page; on the NHK page false ends the wizard with Next() instead
		/// of opening the IE check page.
		/// </summary>
		public bool NextPage { get; set; }

		/// <summary>
		/// Entry point of the chain, which always starts in Radiko mode.
		/// </summary>
		public InitializeWizard_UpdateStation_Page(MySettings settings, RadikaApp app)
			: this(settings, app, StationMode.Radiko)
		{
		}

		/// <summary>
		/// Private, so only the chain builds the HukkouRadiko and NHK pages; hukkou is the mode
		/// itself.
		/// </summary>
		private InitializeWizard_UpdateStation_Page(MySettings settings, RadikaApp app, StationMode hukkou)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");
			if (app == null)
				throw new ArgumentNullException("app");
			_settings = settings;
			_app = app;
			_stationMode = hukkou;
			NextPage = true;
			// Created before InitializeComponent and before DataContext is set, so the view finds
			// a list from its first binding.
			StaionList = new System.Collections.ObjectModel.ObservableCollection<Staion>();

			InitializeComponent();
			DataContext = this;

			// Only Radiko reads the numeric area value; HukkouRadiko forces 13 in Updatestation
			// and NHK loads defaults, so the control is disabled for both.
			switch(_stationMode)
			{
				case StationMode.Radiko:
					Title = "ラジコの設定";
					numericUpDown1.IsEnabled = true;
					break;
				case StationMode.HukkouRadiko:
					Title = "復興ラジコの設定";
					numericUpDown1.IsEnabled = false;
					break;
				case StationMode.NHK:
					Title = "NHKサイマルの設定";
					numericUpDown1.IsEnabled = false;
					break;
				default:
					// Any other enum value fails construction.
					throw new System.InvalidProgramException();
			}
		}

		private void WizardPage_Loaded(object sender, RoutedEventArgs e)
		{
			// Fetches only while the list is empty, with init true so a failed fetch falls back to
			// the defaults; a filled list is kept if Loaded runs again.
			if (StaionList.Count == 0)
				Updatestation(true);
			// Kept as the owner for the logo download dialogs in SaveStation.
			_parent = Window.GetWindow(this).GetIWin32Window();
		}
		private void WizardPage_Initialized(object sender, EventArgs e)
		{
		}

		private void buttonBack_Click(object sender, RoutedEventArgs e)
		{
			Back();
		}

		private void buttonNext_Click(object sender, RoutedEventArgs e)
		{
			switch(_stationMode)
			{
				case StationMode.Radiko:
					// The next page is this same class in the next mode, carrying NextPage
					// forward.
					Next(new InitializeWizard_UpdateStation_Page(_settings, _app, StationMode.HukkouRadiko) { NextPage = this.NextPage });
					break;
				case StationMode.HukkouRadiko:
					Next(new InitializeWizard_UpdateStation_Page(_settings, _app, StationMode.NHK) { NextPage = this.NextPage });
					break;
				case StationMode.NHK:
					{
						if (NextPage == false)
						{
							Next();
						}
						else
						{
							string checkStation = null;
							// The static cache is filled only by an earlier local update or an
							// earlier pass here, so otherwise the dialog runs once with area 0; a
							// non-OK result or a CheckedException leaves it null.
							if (_localStations == null)
							{
								int taiou = 0;
								var list = new List<RadikoStation>();
								try
								{
									// 全局取得しようとする
									if (System.Windows.Forms.DialogResult.OK == radika.RadikaForm.ShowStationUpdateDialog(this.GetIWin32Window(), list, false, ref taiou))
									{
										_localStations = list;
									}
								}
								catch (DorteRa.Core.CheckedException)
								{ }
							}
							// The first cached station's ID goes to the IE check page; with no
							// stations checkStation stays null.
							if (_localStations != null && _localStations.Count > 0)
							{
								// 1局目
								checkStation = _localStations[0].ID;
							}
							Next(new InitializeWizard_IECheck_Page(_settings, _app, checkStation));
						}
					}
					break;
				default:
					return;			// unreachable
			}
		}

		/// <summary>
		/// Saving waits for the following pages to report success; a false result adds nothing.
		/// </summary>
		protected override void OnNextReturn(bool result)
		{
			if(result)
				SaveStation();
		}

		private void button_Update_Click(object sender, RoutedEventArgs e)
		{
			Updatestation(false);
		}

		/// <summary>
		/// Check all and uncheck all set Enabled on every entry, and each setter raises
		/// PropertyChanged so the check boxes follow.
		/// </summary>
		private void CheckAll_Checked(object sender, RoutedEventArgs e)
		{
			foreach(var one in StaionList)
				one.Enabled = true;
		}

		private void CheckAll_Unchecked(object sender, RoutedEventArgs e)
		{
			foreach(var one in StaionList)
				one.Enabled = false;
		}

		//----------------------------------
		// public enum StationMode
		public enum StationMode
		{
			/// <summary>
			/// The mode selects the page title, the fetch path, the default list and how
			/// CreateStation builds each station.
			/// </summary>
			Radiko, HukkouRadiko, NHK
		}
		//----------------------------------
		// private
		private MySettings _settings;
		private RadikaApp _app;
		/// <summary>
		/// Set once in the constructor and never changed.
		/// </summary>
		private StationMode _stationMode;

		/// <summary>
		/// Adds checked entries whose Name is not yet in _app.Stations, then tries to download a
		/// logo for each station added in this call.
		/// </summary>
		private void SaveStation()
		{
			// 重複チェックして放り込んでいくよー
			// 待機可能局
			ITunerDevicePlugin[] plugin;
			// The tuner plugins are copied to an array under their own lock, so CreateStation can
			// register HukkouRadiko and NHK stations with them while only _app.Stations is locked.
			lock (_app.TunerDevices)
			{
				plugin = _app.TunerDevices.ToArray();
			}
			var addedStations = new List<RadikaStation>();
			lock (_app.Stations)
			{
				StaionList.Where(x => x.Enabled).ToList().ForEach(x =>
				{
					// 取得しようとして局が被っているなら(＝設定されているなら)もう処理しない
					if (_app.Stations.Contains(x.Name))
						return;
					var createStation = x.CreateStation(_stationMode, plugin);
					// The image URL is stored first and replaced below by the downloaded file's
					// path.
					createStation.ImageFilePath = x.Image;
					addedStations.Add(createStation);
					_app.Stations.Add(createStation);
				});
			}

			// 追加した分のロゴを取得を試みる
			foreach (var station in addedStations)
			{
				// ロゴファイルが無い場合はDLする
				try
				{
					// Downloads run after the Stations lock is released; a station with no image
					// URL keeps its empty path.
					if (!string.IsNullOrEmpty(station.ImageFilePath))
					{
						// The returned path replaces the URL; a RadikaFormException skips the
						// assignment, so the URL stays and the loop moves on.
						station.ImageFilePath = StationImageDialog.ShowDownloadFile_To_DirectoryDialog(_parent, station.ImageFilePath, System.Windows.Forms.Application.StartupPath + "\\image\\");
					}
				}
				catch (RadikaForm.RadikaFormException)
				{
				}
			}
		}

		/// <summary>
		/// Static, so one fetch result is shared by every page instance for the life of the
		/// process; filled by local Radiko updates and by the NHK page's Next.
		/// </summary>
		private static List<RadikoStation> _localStations;
		private IWin32Window _parent;

		/// <summary>
		/// Refills StaionList for the current mode; with init true, a failure shows a message and
		/// loads the defaults, while a button-driven refresh keeps the current list on failure.
		/// </summary>
		private void Updatestation(bool init)
		{
			try
			{
				// The numeric value is the area handed to the dialog, which may change it through
				// ref.
				int taiou = decimal.ToInt32(numericUpDown1.Value);
				switch (_stationMode)
				{
					case StationMode.HukkouRadiko:		//HukkouRadiko
						// HukkouRadiko always fetches with area 13 and then shares the Radiko
						// path, so it never takes the local branch.
						taiou = 13;
						goto case StationMode.Radiko;
					case StationMode.NHK:         //NHK
						// NHK has no fetch and always shows its built-in list.
						LoadDefaultStation();
						break;
					case StationMode.Radiko:		//Radiko
					default:
						// An area of 0 or less is a local update whose result is cached; e.g. with
						// 0 the first refresh shows the dialog and stores the list, and later
						// refreshes reuse it without the dialog.
						bool localUpdate = taiou <= 0;
						var list = new List<RadikoStation>();
						if (localUpdate && _localStations != null)
						{
							list = _localStations;
						}
						else if (System.Windows.Forms.DialogResult.OK != RadikaForm.ShowStationUpdateDialog(this.GetIWin32Window(), list, _stationMode == StationMode.HukkouRadiko, ref taiou))
						{
							// A non-OK dialog result becomes a CheckedException, so cancel and
							// fetch failure reach the same catch.
							throw new DorteRa.Core.CheckedException("キャンセルされました。");
						}
						if (localUpdate)
						{
							_localStations = list;
						}
						// Shows whatever area the dialog returned.
						this.numericUpDown1.Value = taiou;
						LoadStation(list.ToArray());
						break;
				}
			}
			catch (DorteRa.Core.CheckedException ex)
			{
				// The failure comes before LoadStation, so StaionList keeps its old entries; only
				// the first load reports it and falls back to the defaults.
				if (init)
				{
					System.Windows.MessageBox.Show(Window.GetWindow(this), "聴取可能なラジオ局を取得できませんでした。\r\nデフォルトのラジオ局を読み込みます。\r\n" + ex.Message, DorteRa.Core.ApplicationMessage.ApplicationVersionTitle);
					LoadDefaultStation();
				}
			}
		}

		private void button_Default_Click(object sender, RoutedEventArgs e)
		{
			LoadDefaultStation();
		}

		/// <summary>
		/// Picks the built-in list for the mode; the NHK list goes through the RadioStation
		/// overload.
		/// </summary>
		private void LoadDefaultStation()
		{
			switch(_stationMode)
			{
				case StationMode.Radiko:
					LoadStation(RadikoStation.DefaultStation.ToArray());
					break;
				case StationMode.HukkouRadiko:
					LoadStation(RadikoStation.DefaultHukkouStation.ToArray());
					break;
				case StationMode.NHK:
					LoadStation(RadioStation.DefaultNHKStation.ToArray());
					break;
				default:
					return;			// unreachable
			}
		}

		private void NumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
		}
		private void NumericUpDown_SideButtonClick(object sender, RoutedEventArgs e)
		{
			// The side button refetches with the current numeric value.
			Updatestation(false);
		}

		/// <summary>
		/// Replaces StaionList with the given stations, pre-checking only those whose Name and ID
		/// are both absent from _app.Stations, so stations already registered start unchecked.
		/// </summary>
		private void LoadStation(RadikoStation[] stations)
		{
			if (stations == null)
				throw new ArgumentNullException("stations");

			StaionList.Clear();
			lock (_app.Stations)
			{
				// names and ids are lazy queries, evaluated again for each station while the lock
				// is held.
				var names = _app.Stations.Select(x => x.Name);
				var ids = _app.Stations.Select(x => x.ID);
				foreach (var print in stations)
				{
					StaionList.Add(new Staion
					{
						Name = print.Name,
						ID = print.ID,
						Enabled = (!names.Contains(print.Name) && !ids.Contains(print.ID)),
						Area = print.Area,
						Image = print.ImageURL
					});
				}
			}
		}
		/// <summary>
		/// Same as the RadikoStation overload, except that Area is stored as 0.
		/// </summary>
		private void LoadStation(RadioStation[] stations)
		{
			if (stations == null)
				throw new ArgumentNullException("stations");

			StaionList.Clear();
			lock (_app.Stations)
			{
				var names = _app.Stations.Select(x => x.Name);
				var ids = _app.Stations.Select(x => x.ID);
				foreach (var print in stations)
				{
					StaionList.Add(new Staion
					{
						Name = print.Name,
						ID = print.ID,
						Enabled = (!names.Contains(print.Name) && !ids.Contains(print.ID)),
						Area = 0,
						Image = print.ImageURL
					});
				}
			}
		}
		//----------------------------------------------
		// public class Staion
		public class Staion : BaseNotifyPropertyChanged
		{
			/// <summary>
			/// Each setter in this class raises PropertyChanged only when the value actually
			/// changes.
			/// </summary>
			public string Name
			{
				get { return _name; }
				set
				{
					if (Name != value)
					{
						_name = value;
						OnPropertyChanged(this, x => x.Name);
					}
				}
			}
			public string ID
			{
				get { return _id; }
				set
				{
					if (ID != value)
					{
						_id = value;
						OnPropertyChanged(this, x => x.ID);
					}
				}
			}
			public string Image
			{
				get { return _image; }
				set
				{
					if (Image != value)
					{
						_image = value;
						OnPropertyChanged(this, x => x.Image);
					}
				}
			}
			public int Area
			{
				get { return _area; }
				set
				{
					if (Area != value)
					{
						_area = value;
						OnPropertyChanged(this, x => x.Area);
					}
				}
			}
			public bool Enabled
			{
				get { return _enabled; }
				set
				{
					if (Enabled != value)
					{
						_enabled = value;
						OnPropertyChanged(this, x => x.Enabled);
					}
				}
			}
			public Staion()
			{
				// New entries start checked; LoadStation then sets their real state.
				this.Enabled = true;
			}
			/// <summary>
			/// Builds the station to register for the given mode; plugin is the tuner snapshot,
			/// used only by the HukkouRadiko and NHK cases.
			/// </summary>
			public RadikaStation CreateStation(StationMode stationMode, ITunerDevicePlugin[] plugin)
			{
				if (plugin == null)
					throw new ArgumentNullException("plugin");

				RadikaStation build;
				switch (stationMode)
				{
					case StationMode.Radiko:
						// The Option written below is the ID and the area joined by a comma; e.g.
						// ID X with Area 13 gives "X,13".
						build = new RadikaStation(Name, ID);
						build.Station.GeterPluginID = typeof(DorteRa.Core.Radio.RadikoProgramGeterPlugin).GUID;
						// Radikoはいっぱいあるからこれだけは書こう
						build.Station.Option = build.ID + "," + this.Area.ToString();
						// TBS keeps that Option and only swaps the program plugin.
						if (build.ID == "TBS")
						{
							// tbsは正規radikoだ
							build.Station.GeterPluginID = typeof(DorteRa.Core.Radio.TBSProgramGeterPlugin).GUID;
						}
						break;
					case StationMode.HukkouRadiko:
						// RadikaStation gets no ID here; the ID goes only to each
						// HukkouRadikoTunerDevicePlugin in the snapshot.
						build = new RadikaStation(Name, null);
						build.Station.GeterPluginID = typeof(DorteRa.Core.Radio.RadikoProgramGeterPlugin).GUID;
						// 復興局は入れる必要があるなぁ
						foreach (var hukkouTuner in plugin.OfType<HukkouRadikoTunerDevicePlugin>())
						{
							hukkouTuner.AddNewStation(Name, ID);
						}
						break;
					case StationMode.NHK:
						build = new RadikaStation(Name, null);
						// どれが当たっても基本これ
						build.Station.GeterPluginID = typeof(DorteRa.Core.Radio.NHKProgramGeterPlugin).GUID;
						// nhkだけどサイマル設定書いておく
						switch (ID)
						{
							// Only R1, R2 and FM get an Option; any other ID leaves it unset.
							case "R1":
								build.Station.Option = "1,5";
								break;
							case "R2":
								build.Station.Option = "1,6";
								break;
							case "FM":
								build.Station.Option = "1,7";
								break;
						}
						// NHKならこれだろな
						foreach (var nhkTuner in plugin.OfType<BaseNHKTunerDevicePlugin>())
						{
							// The station is registered with every BaseNHKTunerDevicePlugin in the
							// snapshot, as HukkouRadiko does with its own tuners.
							nhkTuner.AddNewStation(Name, ID);
						}
						break;
					default:
						// Any other mode fails the build.
						throw new System.InvalidProgramException();
				}
				return build;
			}
			//----------------------------------
			// private
			private string _name;
			private string _id;
			private string _image;
			private int _area;
			private bool _enabled;
		}
	}

}
