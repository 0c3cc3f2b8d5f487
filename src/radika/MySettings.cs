/*
 * Holds the user settings as a flat set of public properties, with defaults given in the
 * constructor. Most members are plain auto-properties. A few wrap others so their values can be
 * written to XML: a TimeSpan is kept as ticks and a Font as text, while the real properties carry
 * XmlIgnore. Two counts are clamped on set against static limits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using DorteRa.Core;
using DorteRa.Scheduler;

namespace radika
{
	/// <summary>
	/// XmlSerializer writes each public read-write property without XmlIgnore under its own name,
	/// so renaming a property changes the stored format.
	/// </summary>
	public class MySettings
	{

		/// <summary>
		/// Upper bound for MaxRetryCount; the backing field starts at this value, so the default
		/// retry count is 1.
		/// </summary>
		public static readonly int MaxRetryLimit = 1;
		private int _maxRetryCount = MaxRetryLimit;

		/// <summary>
		/// Upper bound for MaxConnectionCount; the backing field starts at it, so the default is 2
		/// connections.
		/// </summary>
		public static readonly int MaxConnectionLimit = 2;
		private int _maxConnectionCount = MaxConnectionLimit;

		/// <summary>
		/// XmlSerializer runs this constructor first and then assigns only the elements present in
		/// the XML, so a setting missing from stored data keeps the value given here. Properties
		/// not assigned here keep their type default: false, 0, or null.
		/// </summary>
		public MySettings()
		{
			//HTTPポート
			GetProgramWaitTime = 60 * 1000;
			// LocalHostOnly and LocalHostNonAuth start true, while EnabledWebInterface is not set
			// and stays false.
			OpenPort = 8080;
			LocalHostOnly = true;
			LocalHostNonAuth = true;

			//デフォルト値整備
			StartUpCheck = true;
			FileNameNumberDigits = 2;
			// The main and radio windows each get a starting size and position; the equalizer
			// window stores only a position.
			MainFormSetting = new DorteRa.Core.FormSetting(new Size(900, 500), new Point(300, 300));
			RadioFormSetting = new DorteRa.Core.FormSetting(new Size(800, 800), new Point(100, 100));
			EqualizerFormSetting = new Point(100, 100);
			RadioViewItemWidth = 100;
			RadioViewItemHeight = 50;
			// The macro starts empty, while ScheduleFileNameMacro and SaveDirectory are not set
			// here and stay null.
			FileNameMacro = "";
			FileNameMax = 50;
			ShowPopup = true;
			ShowPopupSeconds = 10;
			// The three margins are unsigned, so a negative value cannot be stored.
			SuspendMargin = 60;
			StartMargin = 20;
			StopMargin = 20;
			FeedMode = RadikoFeedMode.Normal;
			CompleteAction = radika.CompleteAction.Non;
			SaveCompleteAction = false;
			CompleteActionWaitSeconds = 10;
			SuspendAutoSet = radika.CompleteActionSetMode.Standby;
			ShutdownAutoSet = radika.CompleteActionSetMode.Shutdown;
			AnotherResumeSuspendAutoSet = radika.CompleteActionSetMode.Reset;
			SelfResumeSuspendAutoSet = radika.CompleteActionSetMode.Standby;
			// Plugin IDs default to values exposed by BaseAMFWriterPlugin; their setting strings
			// stay null until set.
			RecordingPluginID = BaseAMFWriterPlugin.DefaultPlugin;
			LoopbackRecordingPluginID = BaseAMFWriterPlugin.LoopbackDefaultPlugin;
			PlayBufferMilliSeconds = 500;
			PlayVolume = 100;
			PlayVolumeBoost = 100;
			TimeoutSeconds = 60;
			RetryIntervalSeconds = 10;
			CompleteActionCancelMinute = 10;
			// Starts as an empty list, not null.
			CompleteActionCancelProcess = new List<string>();
			NonUpdateNotify = false;
			SharedConnection = true;
			PreviewAutoSuspendProtect = true;
			StationList_HederSize = new Size(80, 16);

			// Tag defaults are macro strings with @ tokens kept as written; DefaultImage holds two
			// tokens separated by CRLF, and DefaultAlbum is empty.
			DefaultTitle = "@NA3 @YEA年@MON月@DAY日";
			DefaultArtist = "@PPE";
			DefaultAlbum = "";
			DefaultGenre = "ラジオ";
			DefaultComment = "@PCO";
			DefaultImage = "@PIM\r\n@SIM";

			KeywordScheduleDeleteMode = DorteRa.Scheduler.MissingProgramDeleteMode.NoCancel;
			ExtensionMinute = 10;
			// Column settings start as empty arrays rather than null, so reading Length needs no
			// null check.
			StationColumnSettings = new ColumnSetting[0];
			TaskListColumnSettings = new ColumnSetting[0];
			ScheduleListColumnSettings = new ColumnSetting[0];
			ScheduleInstanceColumnSettings = new ColumnSetting[0];
			ScheduleListSpliterLength = 300;
			ProgramUpdateSchedule = true;
			// Six hours; this value is stored through ProgramUpdateScheduleTimeTicks.
			ProgramUpdateScheduleTime = new TimeSpan(6, 0, 0);
			SkipSeconds = 15;
			PriorityMode = radika.PriorityMode.SubsequentPriority;
			OverlapScheduleCancel = true;
			OverlapScheduleCancelMode = DorteRa.Scheduler.OverlapScheduleCancelMode.NoCancel;
			KeywordScheduleUpdateSeconds = 300;
			ToolTipMaximumSize = new Size(500, 700);
			// All three default bindings point at the notify icon listener plugin.
			Guid notifyIconPluginId = NotifyIconListenerPlugin.ListenerPluginGuid;
			// The first two bindings differ only in the form flag, Invisible versus Visible, for
			// the same left double click; string.Format joins the enum names, giving for example
			// LeftDoubleClick,Invisible. The third binding uses only the right double click flag.
			KeyBind = new[]
				{
					new KeyBindSetting
						(true,"Show",notifyIconPluginId,string.Format("{0},{1}",NotifyIconEventFlag.LeftDoubleClick,NotifyIconEventFormFlag.Invisible)),
					new KeyBindSetting
						(true, "Preview",notifyIconPluginId, string.Format("{0},{1}",NotifyIconEventFlag.LeftDoubleClick, NotifyIconEventFormFlag.Visible)),
					new KeyBindSetting
						(true, "ShowProgram", notifyIconPluginId, NotifyIconEventFlag.RightDoubleClick.ToString()),
				};
		}

		public int SelectedTabIndex { get; set; }
		public int ScheduleListSpliterLength { get; set; }

		public FormSetting MainFormSetting { get; set; }

		public bool TopMost { get; set; }

		public FormSetting RadioFormSetting { get; set; }

		public Point EqualizerFormSetting { get; set; }


		public int RadioViewItemWidth { get; set; }


		public int RadioViewItemHeight { get; set; }

		public ColumnSetting[] StationColumnSettings { get; set; }
		public ColumnSetting[] TaskListColumnSettings { get; set; }
		public ColumnSetting[] ScheduleListColumnSettings { get; set; }
		public ColumnSetting[] ScheduleInstanceColumnSettings { get; set; }


		public int TaskSortColumnIndex { get; set; }
		public SortOrder TaskSortOrder { get; set; }
		public int ScheduleSortColumnIndex { get; set; }
		public SortOrder ScheduleSortOrder { get; set; }
		public int ScheduleInstanceSortColumnIndex { get; set; }
		public SortOrder ScheduleInstanceSortOrder { get; set; }

		/// <summary>
		/// 起動時に最新バージョンのチェックを行うかどうか
		/// </summary>
		public bool StartUpCheck { get; set; }

		public bool IgnoreMinimized { get; set; }

		public string LastVersion { get; set; }

		/// <summary>
		/// ポップアップ表示
		/// </summary>
		public bool ShowPopup { get; set; }
		/// <summary>
		/// ポップアップ表示時間(秒)
		/// </summary>
		public int ShowPopupSeconds { get; set; }

		/// <summary>
		/// 子プロセスのウィンドウを表示するかどうか
		/// </summary>
		public bool ShowChildProcessWindow { get; set; }



		/// <summary>
		/// ユーザーエージェント
		/// </summary>
		public string UserAgent { get; set; }

		/// <summary>
		/// ファイルの名前の元
		/// </summary>
		public string FileNameMacro { get; set; }

		/// <summary>
		/// 録音予約ファイルの名前の元
		/// </summary>
		public string ScheduleFileNameMacro { get; set; }

		/// <summary>
		/// ファイル名の長さの上限
		/// </summary>
		public int FileNameMax { get; set; }

		/// <summary>
		/// 保存先のディレクトリ
		/// </summary>
		public string SaveDirectory { get; set; }

		/// <summary>
		/// プレビューを停止するまでのマージン(秒)
		/// </summary>
		public uint SuspendMargin { get; set; }
		/// <summary>
		/// 番組が始まる前にプレビューを開始する時間(秒)
		/// </summary>
		public uint StartMargin { get; set; }
		/// <summary>
		/// 番組が終わった後にプレビューを終了する時間(秒)
		/// </summary>
		public uint StopMargin { get; set; }

		/// <summary>
		/// 完了後にする動作
		/// </summary>
		public CompleteAction CompleteAction { get; set; }
		/// <summary>
		/// 完了後にする動作を保存する
		/// </summary>
		public bool SaveCompleteAction { get; set; }

		public RadikoFeedMode FeedMode { get; set; }
		/// <summary>
		/// 完了後にするYesNoメッセージのタイムアウト時間
		/// </summary>
		public int CompleteActionWaitSeconds { get; set; }

		/// <summary>
		/// 休止を選択したときの動作設定項目
		/// </summary>
		public CompleteActionSetMode SuspendAutoSet { get; set; }
		/// <summary>
		/// シャットダウンを選択したときの動作設定項目
		/// </summary>
		public CompleteActionSetMode ShutdownAutoSet { get; set; }
		/// <summary>
		/// 他のアプリで復帰可能を選択したときの動作設定項目
		/// </summary>
		public CompleteActionSetMode AnotherResumeSuspendAutoSet { get; set; }
		/// <summary>
		/// 自アプリのみで復帰可能を選ばれたときの動作設定項目
		/// </summary>
		public CompleteActionSetMode SelfResumeSuspendAutoSet { get; set; }

		/// <summary>
		/// 実行コマンドのファイル名
		/// </summary>
		public string CompleteCommandFile { get; set; }
		/// <summary>
		/// 実行コマンドの引数
		/// </summary>
		public string CompleteCommandArgs { get; set; }

		/// <summary>
		/// 録音プラグイン
		/// </summary>
		public Guid RecordingPluginID { get; set; }

		/// <summary>
		/// 録音プラグインの設定
		/// </summary>
		public string RecordingPluginStteng { get; set; }

		/// <summary>
		/// 録音プラグイン(Loopback)
		/// </summary>
		public Guid LoopbackRecordingPluginID { get; set; }

		/// <summary>
		/// 録音プラグインの設定(Loopback)
		/// </summary>
		public string LoopbackRecordingPluginStteng { get; set; }


		/// <summary>
		/// 再生バッファ(ミリ秒)
		/// </summary>
		public int PlayBufferMilliSeconds { get; set; }


		/// <summary>
		/// 再生API
		/// </summary>
		public SoundAPI SoundAPI { get; set; }

		/// <summary>
		/// プレビュー再生を行うデバイスのGUID
		/// </summary>
		public string PlayDevice { get; set; }

		public Size StationList_HederSize { get; set; }

		public Size ToolTipMaximumSize { get; set; }


		public int TimeoutSeconds { get; set; }


		/// <summary>
		/// Clamps only from above: setting 5 stores 1, while 0 or a negative value is stored
		/// unchanged.
		/// </summary>
		public int MaxRetryCount
		{
			get { return _maxRetryCount; }
			set
			{
				if (value > MaxRetryLimit) value = MaxRetryLimit;
				_maxRetryCount = value;
			}
		}


		/// <summary>
		/// Same rule with a limit of 2: setting 4 stores 2, and setting 1 stores 1.
		/// </summary>
		public int MaxConnectionCount
		{
			get { return _maxConnectionCount; }
			set
			{
				if (value > MaxConnectionLimit) value = MaxConnectionLimit;
				_maxConnectionCount = value;
			}
		}


		public int RecordingPriority { get; set; }


		public int RetryIntervalSeconds { get; set; }


		public int CompleteActionCancelMinute { get; set; }

		public List<string> CompleteActionCancelProcess { get; set; }


		public int PlayVolume { get; set; }

		public int PlayVolumeBoost { get; set; }

		/// <summary>
		/// Not set in the constructor, so it stays null until assigned.
		/// </summary>
		public int[] PlayEqualizerValues { get; set; }

		public bool IsPlay { get; set; }


		/// <summary>
		/// 選局されているラジオ局の位置
		/// </summary>
		public int SelectedStationIndex { get; set; }

		public bool NonUpdateNotify { get; set; }

		public bool SharedConnection { get; set; }

		public PreviewResumeMode ResumeMode { get; set; }

		public PreviewResumeMode SuspendResumeMode { get; set; }

		public bool PreviewAutoSuspendProtect { get; set; }

		public bool CloseButtonMinimum { get; set; }


		public string DefaultTitle { get; set; }

		public string DefaultArtist { get; set; }

		public string DefaultAlbum { get; set; }

		public string DefaultGenre { get; set; }

		public string DefaultComment { get; set; }

		public string DefaultImage { get; set; }

		public int ExtensionMinute { get; set; }


		public bool ProgramUpdateSchedule { get; set; }


		/// <summary>
		/// XmlIgnore keeps this property out of the XML; its value is written and read through
		/// ProgramUpdateScheduleTimeTicks.
		/// </summary>
		[XmlIgnore]
		public TimeSpan ProgramUpdateScheduleTime { get; set; }

		/// <summary>
		/// XmlSerializer does not write a TimeSpan's content, so the time is stored as a tick
		/// count. The default six hours is 216000000000 ticks, and reading that back rebuilds the
		/// same TimeSpan.
		/// </summary>
		public long ProgramUpdateScheduleTimeTicks
		{
			get { return ProgramUpdateScheduleTime.Ticks; }
			set { ProgramUpdateScheduleTime = new TimeSpan(value); }
		}

		public int KeywordScheduleUpdateSeconds { get; set; }



		/// <summary>
		/// 番組表から消えた番組を削除する
		/// </summary>
		public MissingProgramDeleteMode KeywordScheduleDeleteMode { get; set; }


		/// <summary>
		/// スキップ秒数
		/// </summary>
		public int SkipSeconds { get; set; }


		public bool PlayScheduleAutoStop { get; set; }


		public PriorityMode PriorityMode { get; set; }


		/// <summary>
		/// 重複した録音予約をキャンセルするか
		/// </summary>
		public bool OverlapScheduleCancel { get; set; }

		public OverlapScheduleCancelMode OverlapScheduleCancelMode { get; set; }


		public bool EnabledRatingUpdate { get; set; }

		public string RatingURL { get; set; }

		/// <summary>
		/// Excluded from the XML; RadioViewFontText carries it as a string. It is not set in the
		/// constructor, so it starts null.
		/// </summary>
		[XmlIgnore]
		public Font RadioViewFont { get; set; }


		/// <summary>
		/// Round-trips the font through FontConverter text.
		/// </summary>
		public string RadioViewFontText
		{
			get
			{
				FontConverter c = new FontConverter();
				return c.ConvertToString(RadioViewFont);
			}
			set
			{
				FontConverter c = new FontConverter();
				try
				{
					// The as cast yields null if the converter returns something other than a
					// Font.
					RadioViewFont = c.ConvertFromString(value) as Font;
				}
				catch (NotSupportedException)
				{
					RadioViewFont = null;
				}
			}
		}


		public string SWFPath { get; set; }

		public string AuthKeyPath { get; set; }


		public int SplitMinute { get; set; }


		public int FileNameNumberDigits { get; set; }

		public KeyBindSetting[] KeyBind { get; set; }

		public int GetProgramWaitTime { get; set; }
		public bool EnabledWebInterface { get; set; }
		public int OpenPort { get; set; }
		/// <summary>
		/// Not set in the constructor, so it holds the AuthenticationMode member whose value is 0.
		/// </summary>
		public AuthenticationMode Authentication { get;  set; }
		public string WebUserName { get; set; }
		public string WebPassword { get; set; }
		public bool LocalHostOnly { get; set; }
		public bool LocalHostNonAuth { get; set; }

	}
}
