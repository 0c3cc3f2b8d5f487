/*
 * Draws a radio timetable as a grid, with one column per visible station and one row per hour,
 * starting at ViewDateTime. The header strips are painted on the control itself: hour labels on
 * the left, station names along the top, and a calendar cell in the corner. Programme blocks,
 * schedules and the current-time line are painted on an inner scrolling panel. Programme lists are
 * cached per station in _programDictionary; thread-pool work fills each list for the view day and
 * the days on either side, appending on the UI thread through Invoke. Panel mouse events are
 * converted to control coordinates and forwarded, so hover tracking and selection are handled in
 * one place. The nested collections call back into the view so that changes to stations, schedules
 * and per-plugin options refresh the cache and the painting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DorteRa.Controls;

namespace DorteRa.Core.Radio
{
    /// <summary>
    /// ラジオ番組ビュー
    /// </summary>
    public class RadioView : UserControl
    {
        #region イベントの宣言
        /// <summary>
        /// ViewDateTimeプロパティの値が変更された場合に発生します。
        /// </summary>
        [Category("RadioView")]
        public event EventHandler ViewDateTimeChanged;

        /// <summary>
        /// ViewHourプロパティの値が変更された場合に発生します。
        /// </summary>
        [Category("RadioView")]
        public event EventHandler ViewHourChanged;

        /// <summary>
        /// SelectedStationプロパティの値が変更された場合に発生します。
        /// </summary>
        [Category("RadioView")]
        public event EventHandler SelctedStationChanged;

        /// <summary>
        /// SelectedItemプロパティの値が変更された場合に発生します。
        /// </summary>
        [Category("RadioView")]
        public event EventHandler SelctedItemChanged;

        /// <summary>
        /// SelectedScheduleプロパティの値が変更された場合に発生します。
        /// </summary>
        [Category("RadioView")]
        public event EventHandler SelctedScheduleChanged;

        /// <summary>
        ///  MouseStationプロパティの値が変更された場合に発生します。
        /// </summary>
        [Category("RadioView")]
        public event EventHandler MouseStationChanged;

        /// <summary>
        /// MouseItemプロパティの値が変更された場合に発生します。
        /// </summary>
        [Category("RadioView")]
        public event EventHandler MouseItemChanged;

        /// <summary>
        /// MouseScheduleプロパティの値が変更された場合に発生します。
        /// </summary>
        [Category("RadioView")]
        public event EventHandler MouseScheduleChanged;

        /// <summary>
        /// コントロール上でマウス クリック操作が行われたときに発生します。
        /// </summary>
        [Category("RadioView")]
        public event MouseEventHandler ViewMouseClick;

        /// <summary>
        /// コントロール上でダブルクリックされたときに発生します。
        /// </summary>
        [Category("RadioView")]
        public event MouseEventHandler ViewMouseDoubleClick;

        /// <summary>
        /// ラジオプログラムをクリック操作が行われたときに発生します。
        /// </summary>
        [Category("RadioView")]
        public event RadioProgramEventHandler RadioProgramClick;

        /// <summary>
        /// ラジオプログラムがダブルクリックされたときに発生します。
        /// </summary>
        [Category("RadioView")]
        public event RadioProgramEventHandler RadioProgramDoubleClick;

        /// <summary>
        /// ラジオスケジュールがクリック操作が行われたときに発生します。
        /// </summary>
        [Category("RadioView")]
        public event RadioScheduleEventHandler RadioScheduleClick;

        /// <summary>
        /// ラジオスケジュールがダブルクリックされたときに発生します。
        /// </summary>
        [Category("RadioView")]
        public event RadioScheduleEventHandler RadioScheduleDoubleClick;
        #endregion

        /// <summary>
        /// Start of the visible window. The setter truncates it to a whole hour, and the
        /// constructor starts it at 5:00; every row, programme and schedule position is measured
        /// from it in minutes.
        /// </summary>
        private DateTime _viewDateTime;
        private RadioViewStation _mouseStation;
        private RadioProgram _mouseItem;
        private RadioViewSchedule _mouseSchedule;
        private RadioViewStation _selectStation;
        private RadioProgram _selectItem;
        private RadioViewSchedule _selectSchedule;
        /// <summary>
        /// Written only by UpdateItemSize and used there to size the scroll area; it counts all
        /// stations, hidden ones included.
        /// </summary>
        private int _stationCount;
        /// <summary>
        /// Resize-drag flags. MouseDown sets one of them when the cursor is on a resize grip,
        /// MouseMove resizes while one is set, and MouseUp clears both.
        /// </summary>
        private bool _isWidthDraging;
        private bool _isHeightDraging;
        /// <summary>
        /// Both collections are created in the constructor and hold a reference back to this view;
        /// their overrides keep _programDictionary and the painting in step with their contents.
        /// </summary>
        private RadioViewScheduleCollection _schedules;
        private RadioViewStationCollection _stations;
        private IContainer components;
        private DoubleBufferPanel doubleBufferPanel1;
        private System.Windows.Forms.Timer timer1;

        /// <summary>
        /// Pixel width of one station column and pixel height of one hour row; all grid coordinates
        /// are multiples or fractions of these two values.
        /// </summary>
        private int _itemWidth = 80;
        private int _itemHeight = 50;

        /// <summary>
        /// Number of hour rows shown, kept between 1 and 24 by its setter; the visible window is
        /// ViewDateTime to ViewDateTime plus this many hours.
        /// </summary>
        private int _viewHour = 24;
        private bool _autoUpdate = true;
        private bool _enableSelectDateDialog = true;
        private bool _drawFreq = true;

        /// <summary>
        /// Holds one key per station in Stations, added and removed by RadioViewStationCollection.
        /// A null value means the station has not been fetched for the current day; a non-null list
        /// is the one its background fetch appends to.
        /// </summary>
        private Dictionary<RadioViewStation, List<RadioProgram>> _programDictionary = new Dictionary<RadioViewStation, List<RadioProgram>>();
        /// <summary>
        /// Shared tooltip that UpdateMouseItem refills whenever the hovered programme or schedule
        /// changes.
        /// </summary>
        private ToolTipTextBox _toolTip = new ToolTipTextBox();

        /// <summary>
        /// Gets the time bar width.
        /// </summary>
        [Browsable(false)]
        public int TimeBarWidth
        {
            get
            {
                // The panel's X position is set to twice the font height, so the time bar's width
                // equals that gap; for a font height of 12 it is 24 px.
                return this.doubleBufferPanel1.Location.X;
            }
        }

        /// <summary>
        /// Gets the station bar height.
        /// </summary>
        [Browsable(false)]
        public int StationBarHeight
        {
            get
            {
                // Same derivation as TimeBarWidth: the panel's Y position, which is twice the font
                // height, is the height of the station header.
                return this.doubleBufferPanel1.Location.Y;
            }
        }

        /// <summary>
        /// 幅の大きさ
        /// </summary>
        [Category("RadioView"), DefaultValue(100)]
        public int ItemWidth
        {
            get
            {
                return _itemWidth;
            }
            set
            {
                // Setting the same value does nothing. Values below 1 throw before anything
                // changes; otherwise UpdateItemSize resizes the scroll area and repaints.
                if (value != _itemWidth)
                {
                    if (value < 1)
                    {
                        throw new ArgumentOutOfRangeException("ShowHour");
                    }
                    _itemWidth = value;
                    this.UpdateItemSize();
                }
            }
        }

        /// <summary>
        /// 高さの大きさ
        /// </summary>
        [Category("RadioView"), DefaultValue(50)]
        public int ItemHeight
        {
            get
            {
                return _itemHeight;
            }
            set
            {
                // Same rule as ItemWidth: values below 1 throw, and a change resizes the scroll
                // area and repaints.
                if (value != _itemHeight)
                {
                    if (value < 1)
                    {
                        throw new ArgumentOutOfRangeException("ShowHour");
                    }
                    _itemHeight = value;
                    this.UpdateItemSize();
                }
            }
        }

        /// <summary>
        /// 表示する時間(Hour)
        /// </summary>
        [Category("RadioView"), DefaultValue(24)]
        public int ViewHour
        {
            get
            {
                return this._viewHour;
            }
            set
            {
                // The range is checked before the equality test, so a value outside 1..24 throws
                // even when nothing would change.
                if (value > 24 || value < 1)
                {
                    throw new ArgumentOutOfRangeException("ShowHour");
                }
                if (value != this._viewHour)
                {
                    this._viewHour = value;
                    // The scroll height is ItemHeight times ViewHour, so it is recomputed before
                    // listeners are told about the change.
                    this.UpdateItemSize();
                    if (this.ViewHourChanged != null)
                    {
                        this.ViewHourChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// 表示している番組表の日時
        /// </summary>
        [Category("RadioView"), ReadOnly(true), Browsable(false)]
        public DateTime ViewDateTime
        {
            get
            {
                return _viewDateTime;
            }
            set
            {
                // The comparison uses the full incoming value, while the stored value is truncated
                // below.
                if (_viewDateTime != value)
                {
                    // When the date differs, every cached list is set to null first, so
                    // UpdateStations below queues fetches for the new date.
                    if (_viewDateTime.Date != value.Date)
                    {
                        this.ClearRadioProgram();
                    }
                    // Keeps the date and hour only: 10:45:30 becomes 10:00, so rows line up with
                    // whole hours.
                    _viewDateTime = value.Date.AddHours(value.Hour);
                    // Fetches are queued only for stations whose list is null, which means every
                    // station after a day change and none after an hour-only change; the call also
                    // resizes and repaints.
                    UpdateStations();
                    if (ViewDateTimeChanged != null)
                    {
                        ViewDateTimeChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// 表示している番組表の日時
        /// </summary>
        [Category("RadioView"), ReadOnly(true), Browsable(false)]
        public DateTime ViewDate
        {
            get
            {
                return this._viewDateTime.Date;
            }
            set
            {
                // Keeps the current start hour: with the view at 5:00, choosing another day shows
                // that day from 5:00. The change goes through the ViewDateTime setter, so fetches
                // and events follow.
                DateTime now = value.Date;
                this.ViewDateTime = now.AddHours(this.ViewDateTime.Hour);
            }
        }

        /// <summary>
        /// 自動的に1分おきにアップデートする
        /// </summary>
        [Category("RadioView"), DefaultValue(true)]
        public bool AutoUpdate
        {
            get
            {
                return this._autoUpdate;
            }
            set
            {
                // Only timer1_Tick reads this flag; turning it off stops the per-minute repaint
                // without stopping the timer.
                if (value != this._autoUpdate)
                {
                    this._autoUpdate = value;
                }
            }
        }

        /// <summary>
        /// 表示する日を選択するダイアログを使用可能にするかどうか
        /// </summary>
        [Category("RadioView"), DefaultValue(true)]
        public bool EnableSelectDateDialog
        {
            get
            {
                return this._enableSelectDateDialog;
            }
            set
            {
                // Read by the click handler to open the calendar and by the header painter to
                // decide whether the corner cell gets its hover frame.
                if (value != this._enableSelectDateDialog)
                {
                    this._enableSelectDateDialog = value;
                }
            }
        }

        /// <summary>
        /// 周波数を表示するかどうか
        /// </summary>
        [Category("RadioView"), DefaultValue(50)]
        public bool DrawFreq
        {
            get
            {
                return this._drawFreq;
            }
            set
            {
                // Chooses between the station's ToString text and its Title in the station header,
                // so a change only needs a repaint.
                if (value != this._drawFreq)
                {
                    this._drawFreq = value;
                    UpdateView();
                }
            }
        }

        /// <summary>
        /// ステーション文字セット
        /// </summary>
        [Browsable(false)]
        public RadioViewStationCollection Stations
        {
            get
            {
                return this._stations;
            }
        }

        /// <summary>
        /// スケジュール文字セット
        /// </summary>
        [Browsable(false)]
        public RadioViewScheduleCollection Schedules
        {
            get
            {
                return this._schedules;
            }
        }

        /// <summary>
        /// 選択している局
        /// </summary>
        [Browsable(false)]
        public RadioViewStation SelectedStation
        {
            get
            {
                return this._selectStation;
            }
            set
            {
                // No repaint here, since the painters read only SelectedItem and SelectedSchedule.
                if (value != this._selectStation)
                {
                    this._selectStation = value;
                    if (this.SelctedStationChanged != null)
                    {
                        this.SelctedStationChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// 選択している番組
        /// </summary>
        [Browsable(false)]
        public RadioProgram SelectedItem
        {
            get
            {
                return this._selectItem;
            }
            set
            {
                if (value != this._selectItem)
                {
                    // Repaint because the programme painter gives the selected programme the
                    // system highlight colours, overriding every other colour.
                    this._selectItem = value;
                    this.UpdateView();
                    if (this.SelctedItemChanged != null)
                    {
                        this.SelctedItemChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// 選択しているスケジュール
        /// </summary>
        [Browsable(false)]
        public RadioViewSchedule SelectedSchedule
        {
            get
            {
                return this._selectSchedule;
            }
            set
            {
                if (value != this._selectSchedule)
                {
                    // DrawSchedule compares each schedule with this field to pick the inverted
                    // hatch, so a change needs a repaint.
                    this._selectSchedule = value;
                    this.UpdateView();
                    if (this.SelctedScheduleChanged != null)
                    {
                        this.SelctedScheduleChanged(this, new EventArgs());
                    }
                }
            }
        }

        [Browsable(false)]
        public int ViewBeginHour
        {
            get
            {
                // Hour of ViewDateTime, used to label the time rows modulo 24.
                return this.ViewDateTime.Hour;
            }
        }

        [Browsable(false)]
        public DayOfWeek ViewWeek
        {
            get
            {
                // Day of week of ViewDateTime, the start of the visible window.
                return this.ViewDateTime.DayOfWeek;
            }
        }

        /// <summary>
        /// マウスでさしている局またはnull
        /// </summary>
        [Browsable(false)]
        public RadioViewStation MouseStation
        {
            get
            {
                return this._mouseStation;
            }
            // Only UpdateMouseItem writes the hover properties, which keeps them and their change
            // events in step with the cursor.
            private set
            {
                if (value != this._mouseStation)
                {
                    this._mouseStation = value;
                    if (this.MouseStationChanged != null)
                    {
                        this.MouseStationChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// マウスで指している番組またはnull
        /// </summary>
        [Browsable(false)]
        public RadioProgram MouseItem
        {
            get
            {
                return this._mouseItem;
            }
            private set
            {
                if (value != this._mouseItem)
                {
                    this._mouseItem = value;
                    if (this.MouseItemChanged != null)
                    {
                        this.MouseItemChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// マウスで指しているスケジュールまたはnull
        /// </summary>
        [Browsable(false)]
        public RadioViewSchedule MouseSchedule
        {
            get
            {
                return this._mouseSchedule;
            }
            // Read by the click handler and by MouseDown, where a hovered schedule takes priority
            // over a hovered programme.
            private set
            {
                if (value != this._mouseSchedule)
                {
                    this._mouseSchedule = value;
                    if (this.MouseScheduleChanged != null)
                    {
                        this.MouseScheduleChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Passes straight through to the shared tooltip used for hover text.
        /// </summary>
        public Size ToolTipMaximumSize
        {
            get
            {
                return this._toolTip.MaximumSize;
            }
            set
            {
                this._toolTip.MaximumSize = value;
            }
        }


        #region テストコード用コード
        /// <summary>
        /// Sample station list. Each enumeration lazily builds new station objects, each with its
        /// own getter plugin and option strings. Stations built with a null plugin end up with no
        /// getter, so UpdateStations gives them placeholder programmes, and the station built with
        /// false is hidden.
        /// </summary>
        public static IEnumerable<RadioViewStation> MyRadioStation
        {
            get
            {
                IRadioProgramGeterPlugin mufi = null;
                IRadioProgramGeterPlugin radiko = new RadikoProgramGeterPlugin();
                IRadioProgramGeterPlugin tbs = new TBSProgramGeterPlugin();
                yield return new MultiOptionRadioViewStation("NHK第1", RadioMode.AM, 594000, new NHKXMLProgramGeterPlugin(), "netr1");
                yield return new MultiOptionRadioViewStation("NHK第2", RadioMode.AM, 693000, new NHKXMLProgramGeterPlugin(), "netr2");
                yield return new MultiOptionRadioViewStation("AFN", RadioMode.AM, 810000, false);
                yield return new MultiOptionRadioViewStation("TBSラジオ", RadioMode.AM, 954000, "TBS-RADIO", 54, "23,AM,TBSラジオ", "TBS,13", tbs);
                yield return new MultiOptionRadioViewStation("文化放送", RadioMode.AM, 1134000, "BUNCAHOUSOU", 55, "23,AM,文化放送", "QRR,13", radiko);
                yield return new MultiOptionRadioViewStation("ニッポン放送", RadioMode.AM, 1242000, "NIPPONHOUSOU", 56, "23,AM,ニッポン放送", "LFR,13", radiko);
                yield return new MultiOptionRadioViewStation("ラジオ日本", RadioMode.AM, 1422000, "RADIO-NIPPON", 60, "23,AM,ラジオ日本", "", mufi);
                yield return new MultiOptionRadioViewStation("Inter-FM", RadioMode.FM, 76100000.0M, "INTERFM", 78, "23,FM,Inter-FM", "INT,13", radiko);
                yield return new MultiOptionRadioViewStation("放送大学", RadioMode.FM, 77100000.0M, "", 63, "23,AM,放送大学ラジオ", "", mufi);
                yield return new MultiOptionRadioViewStation("BayFM", RadioMode.FM, 78000000M, "BAY-FM", 76, "23,FM,BAYFM", "", mufi);
                yield return new MultiOptionRadioViewStation("NACK5", RadioMode.FM, 79500000.0M, "NACK5", 75, "23,FM,NACK5", "", mufi);
                yield return new MultiOptionRadioViewStation("TOKYO FM", RadioMode.FM, 80000000M, "TFM", 58, "23,FM,TOKYO FM", "FMT,13", radiko);
                yield return new MultiOptionRadioViewStation("J-WAVE", RadioMode.FM, 81300000.0M, "JWAVE", 73, "23,FM,J-WAVE", "FMJ,13", radiko);
                yield return new MultiOptionRadioViewStation("NHK-FM", RadioMode.FM, 82500000.0M, new NHKXMLProgramGeterPlugin(), "netfm");
                yield return new MultiOptionRadioViewStation("FMヨコハマ", RadioMode.FM, 84700000.0M, "FMYOKOHAMA", 68, "23,FM,FMヨコハマ", "", mufi);
            }
        }
        #endregion

        /// <summary>
        /// RadioViewのコンストラクタ
        /// </summary>
        public RadioView()
        {
            // Designer setup runs first, so the panel and timer exist before the layout below uses
            // them.
            InitializeComponent();
            // Header sizes come from the font: both header strips are twice the font height, and
            // the panel fills the rest. With a font height of 12 and a 262×234 client area, the
            // panel sits at (24,24) and measures 238×210.
            this.doubleBufferPanel1.Location = new System.Drawing.Point(this.Font.Height * 2, this.Font.Height * 2);
            this.doubleBufferPanel1.Size = new System.Drawing.Size(this.ClientSize.Width - this.TimeBarWidth, this.ClientSize.Height - this.StationBarHeight);
            // The control paints its own header strips, so double buffering and painting only in
            // WM_PAINT avoid flicker while scrolling.
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.MouseWheel += new MouseEventHandler(RadioView_MouseWheel);
            this.doubleBufferPanel1.MouseWheel += new MouseEventHandler(doubleBufferPanel1_MouseWheel);

            // The day starts at 5:00. Before 5 a.m. the view opens on the previous day: at 3:00 it
            // starts yesterday at 5:00, and at 14:00 it starts today at 5:00.
            DateTime now = DateTime.Now.Date;
            if (DateTime.Now.Hour < 5)
            {
                now = now.AddDays(-1);
            }
            now = now.AddHours(5);
            // Assigned to the field directly, not through the setter, so no events fire and no
            // fetch runs before the collections below exist.
            _viewDateTime = now;
            // The collections are created last because each needs this view and fills
            // _programDictionary when stations are added.
            _stations = new RadioViewStationCollection(this);
            _schedules = new RadioViewScheduleCollection(this);
        }

        #region イベント
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // The header sizes depend on the font height, so the panel layout is recomputed on the
            // same formula as in the constructor.
            this.doubleBufferPanel1.Location = new System.Drawing.Point(this.Font.Height * 2, this.Font.Height * 2);
            this.doubleBufferPanel1.Size = new System.Drawing.Size(this.ClientSize.Width - this.TimeBarWidth, this.ClientSize.Height - this.StationBarHeight);
        }

        private void RadioView_Load(object sender, System.EventArgs e)
        {
            // Queues fetches for stations added before the control loaded; GetRadioProgramThread
            // waits for the handle anyway, so earlier queuing is also handled.
            UpdateStations();
        }

        /// <summary>
        /// コントロール上でマウス クリック操作が行われたときに発生します。
        /// </summary>
        /// <param name="e">イベント データを含む <see cref="T:System.EventArgs"></see>。</param>
        private void RadioView_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            //日付選択ボタンを押したか
            Rectangle rect = new Rectangle(0, 0, this.TimeBarWidth, this.StationBarHeight);
            // The corner cell above the time bar acts as the date button. The hit test uses the
            // live cursor position rather than e.Location, so clicks forwarded from the panel are
            // tested the same way.
            if (this.EnableSelectDateDialog && rect.Contains(this.PointToClient(Cursor.Position)))
            {
                this.ShowCalendar();
            }
            else
            {
                if (this.ViewMouseClick != null)
                {
                    this.ViewMouseClick(this, e);
                }
                // A hovered schedule takes priority: when one is under the cursor, the programme
                // beneath it raises no click event.
                if (this.MouseSchedule != null)
                {
                    if (this.RadioScheduleClick != null)
                    {
                        this.RadioScheduleClick(this, new RadioScheduleEventArgs(this.MouseSchedule));
                    }
                }
                else if (this.MouseItem != null)
                {
                    if (this.RadioProgramClick != null)
                    {
                        this.RadioProgramClick(this, new RadioProgramEventArgs(this.MouseItem));
                    }
                }
            }
        }

        /// <summary>
        /// コントロール上でダブルクリックされたときに発生します。
        /// </summary>
        /// <param name="e">イベント データを格納している EventArgs。</param>
        private void RadioView_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this.ViewMouseDoubleClick != null)
            {
                this.ViewMouseDoubleClick(this, e);
            }
            // MouseDown has already copied the hovered item into the selection, so a double click
            // acts on what the cursor was over.
            this.OnEnter();
        }

        /// <summary>
        /// コントロール上でマウスのボタンが押されたときに発生します。
        /// </summary>
        /// <param name="e">イベント データを含む <see cref="T:System.Windows.Forms.MouseEventArgs"></see>。</param>
        private void RadioView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A drag starts only when none is running and the cursor is on one of the two grips:
            // the right edge of the first station header resizes columns, and the bottom edge of
            // the first time row resizes rows.
            if (!this._isWidthDraging && !this._isHeightDraging)
            {
                if (this.IsWidthDraging())
                {
                    Cursor.Current = Cursors.SizeWE;
                    this._isWidthDraging = true;
                }
                else if (this.IsHeightDraging())
                {
                    Cursor.Current = Cursors.SizeNS;
                    this._isHeightDraging = true;
                }
            }
            
            // Hover is refreshed without painting, then copied into the selection. When a schedule
            // is hovered, SelectedItem becomes null, which OnEnter relies on to act on the
            // schedule.
            this.UpdateMouseItem(false);
            this.SelectedStation = this.MouseStation;
            this.SelectedSchedule = this.MouseSchedule;
            this.SelectedItem = (this.MouseSchedule != null ? null : this.MouseItem);
        }

        /// <summary>
        /// コントロール上でマウス カーソルが移動したときに発生します。
        /// </summary>
        /// <param name="e">イベント データを含む <see cref="T:System.Windows.Forms.MouseEventArgs"></see>。</param>
        private void RadioView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point pLocal = this.PointToClient(Cursor.Position);
            // AutoScrollPosition is zero or negative, so adding it moves a content coordinate to
            // where it appears on screen.
            int hs = this.doubleBufferPanel1.AutoScrollPosition.X;
            int vs = this.doubleBufferPanel1.AutoScrollPosition.Y;
            // With no drag running, only the cursor shape changes over a grip; the flags are set
            // on MouseDown.
            if (!this._isWidthDraging && !this._isHeightDraging)
            {
                if (this.IsWidthDraging())
                {
                    Cursor.Current = Cursors.SizeWE;
                }
                else if (this.IsHeightDraging())
                {
                    Cursor.Current = Cursors.SizeNS;
                }
            }
            else if (this._isWidthDraging)
            {
                Cursor.Current = Cursors.SizeWE;
                // The new width is the distance from the first column's left edge to the cursor.
                // With TimeBarWidth 24, no scroll and the cursor at x 124, columns become 100 px
                // wide; values of zero or less are ignored.
                var f = pLocal.X - (hs + this.TimeBarWidth);
                if (f > 0)
                {
                    this.ItemWidth = f;
                }
            }
            else if (this._isHeightDraging)
            {
                Cursor.Current = Cursors.SizeNS;
                // Rows are sized the same way, from the top of the first row down to the cursor,
                // and again only positive values are applied.
                var f = pLocal.Y - (vs + this.StationBarHeight);
                if (f > 0)
                {
                    this.ItemHeight = f;
                }
            }

            // Runs after any resize so the hover target matches the new geometry, and repaints if
            // it changed.
            this.UpdateMouseItem(true);
        }

        private void RadioView_MouseLeave(object sender, System.EventArgs e)
        {
            // Hover is recomputed from wherever the cursor now is, then both surfaces repaint so
            // frames and the corner highlight follow.
            this.UpdateMouseItem(false);
            this.UpdateView();
        }

        /// <summary>
        /// コントロール上でマウスのボタンが離されたときに発生します。
        /// </summary>
        /// <param name="e">イベント データを含む <see cref="T:System.Windows.Forms.MouseEventArgs"></see>。</param>
        private void RadioView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Ends any resize; the next MouseMove only updates the cursor shape and hover again.
            this._isWidthDraging = false;
            this._isHeightDraging = false;
        }

        private void RadioView_MouseWheel(object sender, MouseEventArgs e)
        {
            // Scrolling moves content under a still cursor, so hover is recomputed and the view
            // repainted.
            this.UpdateMouseItem(false);
            this.UpdateView();
        }

        #endregion

        #region プロパティ

        private void OnDispose(bool disposing)
        {
            // Clearing the collections runs their ClearItems overrides, which remove the station
            // keys from _programDictionary while the view is still intact.
            if (disposing)
            {
                this._stations.Clear();
                this._schedules.Clear();
            }
		}
        #endregion

        #region プリント処理

        //ビュー描画用
		private void RadioViewDraw(Graphics g, int hOffset, int vOffset, bool printer, int index, int count)
		{
			// Paints the header strips. hOffset and vOffset are the panel scroll offsets on
			// screen, or 0 when printing, so the headers scroll with the grid. index and count
			// pick a page of visible stations, with -1 meaning no limit; printer mode uses white
			// and black and leaves out interactive parts.
			Brush headrBack = printer ? Brushes.White :  Brushes.Gray;
			Brush headrFore = printer ? Brushes.Black : Brushes.White;
			using (StringFormat sf = new StringFormat(StringFormat.GenericDefault))
			{
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;
				sf.FormatFlags |= StringFormatFlags.NoWrap;
				//描画
				//時間帯
				for (int i = 0; i != this.ViewHour; i++)
				{
					// Row i's top: with vOffset -100, StationBarHeight 24 and ItemHeight 50, row 3
					// starts at 24 - 100 + 150 = 74.
					Rectangle rect = new Rectangle(0, vOffset + this.StationBarHeight + i * this.ItemHeight, this.TimeBarWidth, this.ItemHeight);
					g.FillRectangle(headrBack, rect);
					// The hatched strip along the bottom of the first row marks the row-height
					// grip that IsHeightDraging tests.
					if (i == 0)
					{
						using (Brush br = new HatchBrush(HatchStyle.Percent20, Color.Black, Color.Gray))
						{
							Rectangle newrect = new Rectangle(rect.Location, rect.Size);
							newrect.Y = newrect.Y + newrect.Height - 5;
							newrect.Height = 5;
							g.FillRectangle(br, newrect);
						}
					}
					g.DrawRectangle(Pens.Black, rect);
					// Labels wrap past midnight: starting at 5, row 20 is labelled 1.
					int hour = (i + this.ViewBeginHour) % 24;
					g.DrawString(hour.ToString(), this.Font, headrFore, (RectangleF)rect, sf);
				}
				//ステーション
				{
					int readc = 0;
					int drawc = 0;
					foreach (RadioViewStation st in this.Stations)
					{
						if (st.Visible)
						{
							// Paging over visible stations only: the first index of them are
							// skipped and drawing stops after count. With index 6 and count 3, the
							// 7th to 9th visible stations are drawn.
							if (count >= 0 && drawc >= count)
							{
								break;
							}
							if (index >= 0 && readc < index)
							{
								readc++;
								continue;
							}
							Rectangle rect = new Rectangle(hOffset + this.TimeBarWidth + drawc * this.ItemWidth, 0, this.ItemWidth, this.StationBarHeight);
							g.FillRectangle(headrBack, rect);
							// The hatched strip on the right edge of the first drawn column marks
							// the column-width grip that IsWidthDraging tests.
							if (drawc == 0)
							{
								using (Brush br = new HatchBrush(HatchStyle.Percent20, Color.Black, Color.Gray))
								{
									Rectangle newrect = new Rectangle(rect.Location, rect.Size);
									newrect.X = newrect.X + newrect.Width - 5;
									newrect.Width = 5;
									g.FillRectangle(br, newrect);
								}
							}
							g.DrawRectangle(Pens.Black, rect);
							// DrawFreq picks the station's full ToString text or just its title.
							g.DrawString(this.DrawFreq ? st.ToString() : st.Title, this.Font, headrFore, (RectangleF)rect, sf);
							readc++;
							drawc++;
						}
					}
					if (!printer)
					{
						// Schedules whose station key matches no visible station are drawn in the
						// time bar column, so they still show. The value named Width is used as
						// the rectangle's height: with ItemHeight 50, a schedule starting 90
						// minutes into the window is drawn 75 px down and a 30-minute one is 25 px
						// tall.
						var scs = this.GetNonStationScheduleList();
						foreach (RadioViewSchedule sc in scs)
						{
							float X = 0;
							float Y = this.StationBarHeight + vOffset + (float)(this.ItemHeight * ((sc.Begin - this.ViewDateTime).TotalMinutes / 60));
							float Width = (float)(this.ItemHeight * (sc.Time.TotalMinutes / 60));
							Rectangle rect = new Rectangle((int)X, (int)Y, this.TimeBarWidth, (int)Width);
							DrawSchedule(g, rect, sc);
						}
					}
					//ヘッダー
					{
						// The corner cell is painted last so it covers any schedule or label that
						// ran into it.
						Rectangle rect = new Rectangle(0, 0, this.TimeBarWidth, this.StationBarHeight);
						g.FillRectangle(headrBack, rect);
						g.DrawImage(DorteRa.Core.Radio.Properties.Resources.Calendar, new Point((this.TimeBarWidth - DorteRa.Core.Radio.Properties.Resources.Calendar.Width) / 2, (this.StationBarHeight - DorteRa.Core.Radio.Properties.Resources.Calendar.Height) / 2));
						g.DrawRectangle(Pens.Black, rect);
						// A thick blue frame marks the date button while the cursor is over it and
						// the dialog is enabled.
						if (this.EnableSelectDateDialog && rect.Contains(this.PointToClient(Cursor.Position)))
						{
							using (Pen p = new Pen(Color.Blue, 3))
							{
								g.DrawRectangle(p, rect);
							}
						}
					}

				}
			}
		}

        #endregion

        private void RadioView_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The panel's scroll offsets are passed on so the headers line up with the scrolled
            // grid; -1 for index and count draws every visible station.
            int hOffset = this.doubleBufferPanel1.AutoScrollPosition.X;
            int vOffset = this.doubleBufferPanel1.AutoScrollPosition.Y;
            this.RadioViewDraw(g, hOffset, vOffset, false, -1, -1);
        }

        private void timer1_Tick(object sender, System.EventArgs e)
        {
            // The timer fires every 60000 ms. The repaint only moves the current-time line and the
            // on-air colouring; it fetches nothing.
            if (this.AutoUpdate)
            {
                this.UpdateView();
            }
        }

        private void RadioView_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
        }

        #region RadioView計算系メソッド

        private bool IsWidthDraging()
        {
            Point pLocal = this.PointToClient(Cursor.Position);
            int hs = this.doubleBufferPanel1.AutoScrollPosition.X;
            int vs = this.doubleBufferPanel1.AutoScrollPosition.Y;
            if (this.ClientRectangle.Contains(pLocal))
            {
                // A 3 px strip starting one pixel left of the first column's right edge, across
                // the station header. With TimeBarWidth 24, ItemWidth 80 and no scroll, it covers
                // x 103 to 105.
                Rectangle r = new Rectangle(hs + this.TimeBarWidth + this.ItemWidth - 1, 0, 3, this.StationBarHeight);
                return r.Contains(pLocal);
            }
            else
            {
                return false;
            }
        }

        private bool IsHeightDraging()
        {
            Point pLocal = this.PointToClient(Cursor.Position);
            int hs = this.doubleBufferPanel1.AutoScrollPosition.X;
            int vs = this.doubleBufferPanel1.AutoScrollPosition.Y;
            if (this.ClientRectangle.Contains(pLocal))
            {
                // The matching 3 px strip across the time bar at the bottom edge of the first hour
                // row, shifted by the vertical scroll.
                Rectangle r = new Rectangle(0, vs + this.StationBarHeight + this.ItemHeight - 1, this.TimeBarWidth, 3);
                return r.Contains(pLocal);
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region doubleBufferPanelイベント

        private void doubleBufferPanelDraw(Graphics g,int hOffset, int vOffset, bool printer, int index, int count)
        {
            // Paints the grid content in panel coordinates: programme blocks, per-station
            // schedules, hour lines and the current-time line. On screen the offsets are the
            // scroll position; when printing they are the header sizes, so the grid lands below
            // and beside the headers on the page.
            using (StringFormat sf = new StringFormat(StringFormat.GenericDefault)
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Near,
                Trimming = StringTrimming.EllipsisCharacter
            })
            {
                //描画
                //番組描画
                Point? pos = this.doubleBufferPanel1.PointToClient(Cursor.Position);
                if (!this.ClientRectangle.Contains(pos.Value))
				{
					pos = null;
				}
				int readc = 0;
				int drawc = 0;
				foreach (RadioViewStation st in this.Stations)
                {
                    if (st.Visible)
                    {
                        if (count >= 0 && drawc >= count)
                        {
                            break;
                        }
                        if (index >= 0 && readc < index)
                        {
                            readc++;
                            continue;
                        }
                        // Column left edge for the drawn station; drawc counts only stations drawn
                        // so far, so hidden stations leave no gap.
                        float X = hOffset + drawc * this.ItemWidth;
                        RadioProgram[] ss = this.GetPrograms(st);
                        if (ss != null)
                        {
                            foreach (RadioProgram p in ss)
                            {
                                // Only programmes overlapping the visible window are painted;
                                // lists also hold the neighbouring days.
                                if (this.IsShowProgram(p))
                                {
                                    Brush b = Brushes.White;
                                    Brush f = Brushes.Black;
                                    // Colour precedence follows assignment order: on air gives
                                    // orange, no ProgramID gives grey (red text when there is a
                                    // comment), and selection overrides both. The printout keeps
                                    // white and black.
                                    DateTime now = DateTime.Now;
                                    if (!printer)
                                    {
                                        //放送中だったら色を変える
                                        if (p.Begin <= now && p.End > now)
                                        {
                                            b = Brushes.Orange;
                                            f = Brushes.White;
                                        }
                                        //番組表がない番組
                                        if (string.IsNullOrEmpty(p.ProgramID))
                                        {
                                            if (string.IsNullOrEmpty(p.Comment))
                                            {
                                                b = Brushes.Gray;
                                                f = Brushes.White;
                                            }
                                            else
                                            {
                                                b = Brushes.Gray;
                                                f = Brushes.Red;
                                            }
                                        }
                                        if (this.SelectedItem == p)
                                        {
                                            b = SystemBrushes.Highlight;
                                            f = SystemBrushes.HighlightText;
                                        }
                                    }
                                    // Vertical position is proportional to minutes from
                                    // ViewDateTime. With the window at 5:00 and ItemHeight 50, a
                                    // 6:30 start is drawn 75 px down, and a 90-minute programme is
                                    // 75 px tall; earlier starts give negative Y and are clipped.
                                    float Y = vOffset + (float)(this.ItemHeight * ((p.Begin - this.ViewDateTime).TotalMinutes / 60));
                                    float Height = (float)(this.ItemHeight * (p.Time.TotalMinutes / 60));
                                    RectangleF rect = new RectangleF(X, Y, this.ItemWidth, Height);
                                    g.FillRectangle(b, rect);
                                    g.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width, rect.Height);
                                    RectangleF rect2 = RectangleF.Inflate(rect, -1, -1);
                                    // The start minute goes in the top-left corner as two digits,
                                    // and the title rectangle is narrowed and shifted right by one
                                    // font height to leave room for it.
                                    g.DrawString(p.Begin.Minute.ToString("00"), this.Font, f, rect2);
                                    rect2.Inflate(-5, 0);
                                    rect2.Offset(this.Font.Height, 0);
                                    g.DrawString(p.Title, this.Font, f, rect2, sf);
                                    if (!string.IsNullOrEmpty(p.Comment) || !string.IsNullOrEmpty(p.Personality))
                                    {
                                        // The title's measured height gives where personality and
                                        // comment start; if nothing is left of the block, they are
                                        // skipped.
                                        SizeF size = g.MeasureString(p.Title, this.Font, rect2.Size, sf);
                                        rect2.Y += size.Height;
                                        rect2.Height -= size.Height;
                                        if (rect2.Height > 0)
                                        {
                                            string com;
                                            if (!string.IsNullOrEmpty(p.Personality))
                                            {
                                                com = p.Personality + "\r\n" + p.Comment;
                                            }
                                            else
                                            {
                                                com = p.Comment;
                                            }
                                            g.DrawString(com, this.Font, Brushes.Gray, rect2, sf);
                                        }
                                    }
                                    // A programme gets the hover frame only when no schedule is
                                    // hovered, matching the priority used by clicks.
                                    if (this.MouseSchedule == null && p == this.MouseItem && printer == false)
                                    {
                                        this.DrawSelctRect(g, Rectangle.Round(rect));
                                    }
                                }
                            }
                        }
                        //スケジュール描画

                        if (!printer)
                        {
                            // Schedules tied to this station are drawn in the right half of its
                            // column; UpdateMouseItem hit-tests the same half.
                            foreach (RadioViewSchedule sc in this.Schedules)
                            {
                                if (this.IsShowSchedule(sc))
                                {
                                    if (sc.StationKey != null && sc.StationKey.Equals(st.StationKey))
                                    {
                                        Rectangle rect = new Rectangle((int)X + this.ItemWidth / 2, (int)(vOffset + this.ItemHeight * ((sc.Begin - this.ViewDateTime).TotalMinutes / 60)), this.ItemWidth / 2, (int)(this.ItemHeight * (sc.Time.TotalMinutes / 60)));
                                        this.DrawSchedule(g, rect, sc);
                                    }
                                }
                            }
                        }
                        readc++;
                        drawc++;
                    }
                }
                //横線
                {
                    // Station count the lines span: all stations when count is negative, otherwise
                    // count capped by the stations left after index. With 15 stations, index 12
                    // and count 6, that is 3. Hidden stations are counted too.
                    int allstcount = count < 0 ? this.Stations.Count : count < this.Stations.Count - index ? count : this.Stations.Count - index;
                    // When printing, lines start right of the time bar, since the page has no
                    // scroll and the grid sits beside the header.
                    int x_ = printer ? this.TimeBarWidth : 0;
                    int w_ = this.ItemWidth * allstcount;
                    using (Pen pen = new Pen(Color.FromArgb(128, Color.LightGray)))
                    {
                        for (int i = 0; i != this.ViewHour; i++)
                        {
                            int y_ = vOffset + i * this.ItemHeight;
                            g.DrawLine(pen, new Point(x_, y_), new Point(x_ + w_, y_));
                        }
                    }
                    if (!printer)
                    {
                        using (Pen pen = new Pen(Color.FromArgb(128, Color.Red)))
                        {
							int y_ = vOffset;
							// Current time as an offset from the window start: at 7:15 with the
							// window at 5:00 and ItemHeight 50, the red line sits 112 px down.
							y_ += (int)(this.ItemHeight * ((DateTime.Now - this.ViewDateTime).TotalMinutes / 60));
							g.DrawLine(pen, new Point(x_, y_), new Point(x_ + w_, y_));
                        }
                    }
                }
            }
        }

        private void doubleBufferPanel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Screen painting passes the scroll offsets and no paging limits.
            int hOffset = this.doubleBufferPanel1.AutoScrollPosition.X;
            int vOffset = this.doubleBufferPanel1.AutoScrollPosition.Y;
            this.doubleBufferPanelDraw(g, hOffset,vOffset, false, -1, -1);
        }

        private void doubleBufferPanel1_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            // Scrolling moves content under the cursor, so hover is recomputed and both surfaces
            // repaint, which also keeps the header strips in step.
            this.UpdateMouseItem(false);
            this.UpdateView();
        }

        private void doubleBufferPanel1_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Panel coordinates are converted through screen space into control coordinates before
            // being forwarded, so the control's own handlers do the work. With the panel at
            // (24,24), a click at (10,10) becomes (34,34).
            Point pos = this.PointToClient(doubleBufferPanel1.PointToScreen(e.Location));
            this.OnMouseClick(new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pos.X, pos.Y, e.Delta));
        }

        private void doubleBufferPanel1_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point pos = this.PointToClient(doubleBufferPanel1.PointToScreen(e.Location));
            this.OnMouseDoubleClick(new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pos.X, pos.Y, e.Delta));
        }

        private void doubleBufferPanel1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point pos = this.PointToClient(doubleBufferPanel1.PointToScreen(e.Location));
            this.OnMouseDown(new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pos.X, pos.Y, e.Delta));
        }

        private void doubleBufferPanel1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point pos = this.PointToClient(doubleBufferPanel1.PointToScreen(e.Location));
            this.OnMouseUp(new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pos.X, pos.Y, e.Delta));
        }

        private void doubleBufferPanel1_Click(object sender, System.EventArgs e)
        {
            // Click and double click are forwarded so listeners on the control receive them for
            // the whole area.
            this.OnClick(new System.EventArgs());
        }

        private void doubleBufferPanel1_DoubleClick(object sender, System.EventArgs e)
        {
            this.OnDoubleClick(new System.EventArgs());
        }

        private void doubleBufferPanel1_MouseLeave(object sender, System.EventArgs e)
        {
            this.UpdateMouseItem(false);
            this.UpdateView();
        }

        private void doubleBufferPanel1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point pos = this.PointToClient(doubleBufferPanel1.PointToScreen(e.Location));
            this.OnMouseMove(new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pos.X, pos.Y, e.Delta));
        }

        private void doubleBufferPanel1_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point pos = this.PointToClient(doubleBufferPanel1.PointToScreen(e.Location));
            this.OnMouseWheel(new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pos.X, pos.Y, e.Delta));
        }

        private void doubleBufferPanel1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Key events are forwarded so the arrow and Enter handling in RadioView_PreviewKeyDown
            // also works when the panel has focus.
            this.OnKeyDown(e);
        }

        private void doubleBufferPanel1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            this.OnPreviewKeyDown(e);
        }

        #endregion

        /// <summary>
        /// スケジュールの描画
        /// </summary>
        /// <param name="g"></param>
        /// <param name="rect"></param>
        /// <param name="schedule"></param>
        private void DrawSchedule(Graphics g, Rectangle rect, RadioViewSchedule schedule)
        {
            // The two brushes swap which hatch colour is half-transparent and which is fully
            // transparent, so the selected schedule shows the inverted pattern; the outline uses
            // the schedule's colour at alpha 128.
            using (Brush hb = new HatchBrush(HatchStyle.BackwardDiagonal, Color.FromArgb(128, schedule.Color), Color.FromArgb(0, schedule.Color)))
            using (Brush hb2 = new HatchBrush(HatchStyle.BackwardDiagonal, Color.FromArgb(0, schedule.Color), Color.FromArgb(128, schedule.Color)))
            using (Pen pen = new Pen(Color.FromArgb(128, schedule.Color), 1))
            {
                g.FillRectangle(schedule == this._selectSchedule ? hb2 : hb, rect.X, rect.Y, rect.Width, rect.Height);
                g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            }
            // The hover frame is drawn on top of the fill, using the same inset frame as
            // programmes.
            if (this._mouseSchedule == schedule)
            {
                this.DrawSelctRect(g, Rectangle.Round(rect));
            }
        }

        private void DrawSelctRect(Graphics g, Rectangle rect)
        {
            // Insets the rectangle by 2 px on each side so the 3 px pen stays inside the block: an
            // 80×50 block gets a 76×46 frame starting 2 px in.
            rect = new Rectangle(rect.X + 2, rect.Y + 2, rect.Width - 4, rect.Height - 4);
            using (Pen pen = new Pen(Color.FromArgb(128, Color.Blue), 3))
            {
                g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            }
        }

        private List<RadioViewSchedule> GetNonStationScheduleList()
        {
            // A copy is filtered, so Schedules is untouched. What remains are schedules with a
            // null key or with a key that matches no visible station, which includes schedules of
            // hidden stations.
            var scs = this.Schedules.ToList();
            scs.RemoveAll(s =>
            {
                bool res = false;
                foreach (RadioViewStation sta in this.Stations)
                {
                    if (sta.Visible)
                    {
                        if (s.StationKey != null && s.StationKey.Equals(sta.StationKey))
                        {
                            res = true; break;
                        }
                    }
                }
                return res;
            });
            return scs;
        }
        #region 表示更新

        private void UpdateMouseItem(bool draw)
        {
            // p is panel-local; subtracting the zero-or-negative scroll position gives content
            // coordinates X and Y.
            System.Drawing.Point p = this.doubleBufferPanel1.PointToClient(Cursor.Position);
            int X = p.X - this.doubleBufferPanel1.AutoScrollPosition.X;
            int Y = p.Y - this.doubleBufferPanel1.AutoScrollPosition.Y;
            RadioViewStation station = null;
            bool half=false;
            // A cursor left of the panel, over the time bar, gives no station, which sends the
            // schedule search below to the station-less schedules drawn there.
            if (p.X >= 0 && X >= 0)
            {
                // half is true on the right half of a column, where station schedules are drawn.
                // With ItemWidth 80 and X 250, 250 % 80 = 10 is in the left half and the column
                // index is 3.
                half = (X % this.ItemWidth) > (this.ItemWidth / 2);
                X /= this.ItemWidth;
                int c = 0;
                // The column index counts only visible stations, matching how the painters lay
                // columns out.
                foreach (RadioViewStation sta in this.Stations)
                {
                    if (sta.Visible)
                    {
                        if (c == X)
                        {
                            station = sta;
                        }
                        c++;
                    }
                }
            }
            {
                // Time under the cursor: with ItemHeight 50 and Y 175, h is 3 and m is 25/50 × 60
                // = 30, so ViewDateTime plus 3:30.
                int h = Y / this.ItemHeight;
                int m = (int)((double)(Y % this.ItemHeight) / this.ItemHeight * 60);
                DateTime v = this.ViewDateTime;
                DateTime time = v.AddHours(h);
                time = time.AddMinutes(m);


                RadioViewSchedule sc = null;
                if (station != null)
                {
                    if (half)
                    {
                        foreach (RadioViewSchedule s in this.Schedules)
                        {
                            if (s.StationKey != null && s.StationKey.Equals(station.StationKey))
                            {
                                // A schedule matches when it began at or before the time and ends
                                // after it, the same half-open interval used for programmes.
                                if (!(s.Begin > time) && !(s.End <= time))
                                {
                                    sc = s;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a station, the station-less schedules are searched, whatever the
                    // horizontal half.
                    foreach (RadioViewSchedule s in this.GetNonStationScheduleList())
                    {
                        if (!(s.Begin > time) && !(s.End <= time))
                        {
                            sc = s;
                            break;
                        }
                    }

                }

                RadioProgram item = null;
                if (station != null)
                {
                    RadioProgram[] ss = this.GetPrograms(station);
                    if (ss != null)
                    {
                        foreach (RadioProgram p_ in ss)
                        {
                            // The first programme in list order that contains the time wins.
                            if (p_.Begin <= time && p_.End > time)
                            {
                                item = p_;
                                break;
                            }
                        }
                    }
                }
                // Tooltip work and hover events happen only when the target changes, so moving
                // within one block does not restart the tooltip.
                if (this.MouseSchedule != sc || this.MouseItem != item)
                {
                    //toolTip設定
                    this._toolTip.Visible = false;
                    this._toolTip.Image = null;
                    string text = null;
                    if (sc != null)
                    {
                        text = CreateScheduleToolTipText(sc);
                        // Schedule tooltips carry no image; programme tooltips load the
                        // programme's image location.
                        this._toolTip.ImageLocation = null;
                    }
                    else if (item != null)
                    {
                        text = CreateProgramToolTipText(item, station);
                        this._toolTip.ImageLocation = item.Image;
                    }
                    this._toolTip.Text = text;
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Shown only when there is text; it gets 500 and the panel's bounds in
                        // screen coordinates.
                        this._toolTip.ShowToolTip(500,new Rectangle(this.PointToScreen(this.doubleBufferPanel1.Location),this.doubleBufferPanel1.Size));
                    }
                    // MouseSchedule is set before MouseItem, so listeners of the item event can
                    // already read the new schedule.
                    this.MouseSchedule = sc;
                    this.MouseItem = item;
                    // Callers pass false when they repaint themselves or do not need a repaint.
                    if (draw)
                    {
                        this.UpdateView();
                    }
                }

                if (this.MouseStation != station)
                {
                    this.MouseStation = station;
                }

            }
        }

        private bool IsShowProgram(RadioProgram p)
        {
            // Half-open overlap with the window: with a 24-hour window from 5:00, a programme from
            // 4:00 to 5:00 is out and one from 4:30 to 5:30 is in.
            DateTime begin = this.ViewDateTime;
            DateTime end = this.ViewDateTime.AddHours(this.ViewHour);
            if (p.Begin < end && p.End > begin)
            {
                return true;
            }
            return false;
        }

        private bool IsShowSchedule(RadioSchedule p)
        {
            // Same overlap rule as for programmes, applied to schedules.
            DateTime begin = this.ViewDateTime;
            DateTime end = this.ViewDateTime.AddHours(this.ViewHour);
            if (p.Begin < end && p.End > begin)
            {
                return true;
            }
            return false;
        }

        private void ClearRadioProgram(RadioViewStation station)
        {
            if (station == null)
            {
                throw new ArgumentNullException("staton");
            }
            // Only an existing key is set to null, which makes the next UpdateStations refetch; an
            // unknown station adds no entry.
            if (this._programDictionary.ContainsKey(station))
            {
                this._programDictionary[station] = null;
            }
        }

        private void ClearRadioProgram()
        {
            foreach (RadioViewStation st in this.Stations)
            {
                // The indexer adds missing keys, and every list becomes null, so UpdateStations
                // refetches every station.
                this._programDictionary[st] = null;
            }
        }

        private void UpdateStations()
        {
            foreach (RadioViewStation st in this.Stations)
            {
                // The indexer throws for a station without a key; the station collection adds one
                // before it calls this method.
                List<RadioProgram> list = this._programDictionary[st];
                if (list == null)
                {
                    // The new list is stored before the fetch is queued, and the fetch appends
                    // into that same list. If the entry is later set to null, the old list is left
                    // out of the dictionary and its late results are never drawn.
                    this._programDictionary[st] = list = new List<RadioProgram>();
                    if (st.Geter != null)
                    {
                        // The argument order here (option, date, list, getter) must match the
                        // unpacking in GetRadioProgramThread.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.GetRadioProgramThread), new object[] { st.Option, this.ViewDateTime, list, st.Geter });
                    }
                    else
                    {
                        // With no getter, three placeholder programmes cover the previous, current
                        // and next calendar day, midnight to midnight, so the column shows why it
                        // is empty.
                        list.Add(new RadioProgram() { Title = "番組データソースが設定されていません。", Begin = this.ViewDateTime.Date.AddDays(0), End = this.ViewDateTime.Date.AddDays(1) });
                        list.Add(new RadioProgram() { Title = "番組データソースが設定されていません。", Begin = this.ViewDateTime.Date.AddDays(-1), End = this.ViewDateTime.Date.AddDays(0) });
                        list.Add(new RadioProgram() { Title = "番組データソースが設定されていません。", Begin = this.ViewDateTime.Date.AddDays(1), End = this.ViewDateTime.Date.AddDays(2) });
                    }
                }
            }
            // Runs even when nothing was queued, so station adds and removals always resize the
            // scroll area and repaint.
            this.UpdateItemSize();
        }

        private void UpdateItemSize()
        {
            // The scroll area is one column per station by one row per hour. Fifteen stations at
            // 80 px and 24 hours at 50 px give 1200×1200; hidden stations are included in the
            // width.
            this._stationCount = this.Stations.Count;
            this.doubleBufferPanel1.AutoScroll = true;
            this.doubleBufferPanel1.AutoScrollMinSize = new Size(this.ItemWidth * this._stationCount, this.ItemHeight * this.ViewHour);
            this.UpdateView();
        }

        private void UpdateView()
        {
            // The headers and the grid are separate surfaces, so both are invalidated.
            this.Invalidate();
            this.doubleBufferPanel1.Invalidate();
        }

        private void GetRadioProgramThread(object state)
        {
            // Waits until the control's handle exists so Invoke below has a target, and gives up
            // if the control is being disposed first; Sleep(0) yields the thread between checks.
            while (!this.Created)
            {
                if (this.Disposing)
                {
                    return;
                }
                if (this.IsDisposed)
                {
                    return;
                }
                Thread.Sleep(0);
            }
            object[] args = (object[])state;
            string option = (string)args[0];
            DateTime date = (DateTime)args[1];
            List<RadioProgram> list = (List<RadioProgram>)args[2];
            IRadioProgramGeter geter = (IRadioProgramGeter)args[3];
            // The view day is fetched first, then the next and the previous day. Each arrives in
            // its own Invoke, so a list fills in three chunks in that order rather than sorted by
            // time.
            this.GetRadioProgram(option, date, list, geter);
            this.GetRadioProgram(option, date.AddDays(1), list, geter);
            this.GetRadioProgram(option, date.AddDays(-1), list, geter);
        }

        private void GetRadioProgram(string arg, DateTime date, List<RadioProgram> list, IRadioProgramGeter geter)
        {
            RadioProgram[] array;
            try
            {
                // An empty or null result becomes one placeholder programme covering the whole
                // day, so the column is not blank.
                array = geter.GetPrograms(arg, date);
                if (array == null || array.Length == 0)
                {
                    array = new RadioProgram[] { new RadioProgram() { Title = "番組情報が0です。", Begin = date.Date, End = date.Date.AddDays(1) } };
                }
            }
            catch (RadioProgramGeterException ex)
            {
                // A getter failure becomes a day-long placeholder whose title holds the message
                // and whose comment holds the exception type name.
                array = new RadioProgram[] { new RadioProgram() { Title = "例外が投げられました。\r\n" + ex.Message, Comment = ex.GetType().Name, Begin = date.Date, End = date.Date.AddDays(1) } };
            }
            try
            {
                // The list is shared with UI-thread readers, so appending and repainting are
                // marshalled to the UI thread. A disposed control or a missing handle makes Invoke
                // throw, and those results are dropped.
                this.Invoke((MethodInvoker)(() =>
                {
                    list.AddRange(array);
                    this.UpdateView();
                }));
            }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        #endregion

        public static string CreateScheduleToolTipText(RadioSchedule sc)
        {
            return CreateScheduleToolTipText(sc,true);
        }

        public static string CreateScheduleToolTipText(RadioSchedule sc,bool useTitle)
        {
            // Null gives null, which UpdateMouseItem treats as no tooltip.
            if (sc == null) return null;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("スケジュール"));
            if (useTitle && !string.IsNullOrEmpty(sc.Title))
            {
                sb.AppendLine(string.Format("「{0}」",sc.Title));
            }
            sb.Append("開始:");
            sb.AppendLine(sc.Begin.ToString("yyyy年MM月dd日(ddd)HH:mm"));
            sb.Append("終了:");
            sb.AppendLine(sc.End.ToString("yyyy年MM月dd日(ddd)HH:mm"));
            sb.Append("時間:");
            sb.AppendLine(sc.Time.ToString());
            // Trim drops the newline that AppendLine leaves after the last line.
            return sb.ToString().Trim();
        }

        public static string CreateProgramToolTipText(RadioProgram program, RadioStation station)
        {
            return CreateProgramToolTipText(program,station,true);
        }

        public static string CreateProgramToolTipText(RadioProgram program,RadioStation station,bool useTitle)
        {
            if (program == null) return null;
            StringBuilder sb = new StringBuilder();
            if (useTitle)
            {
                sb.AppendLine(string.Format("「{0}」", program.Title));
            }
            if (!string.IsNullOrEmpty(program.Genre)) sb.AppendLine(program.Genre);
            if (!string.IsNullOrEmpty(program.Personality)) sb.AppendLine(program.Personality);
            if (!string.IsNullOrEmpty(program.Comment)) sb.AppendLine(program.Comment);
            if (station != null) sb.AppendLine(station.Title);
            sb.Append("開始:");
            sb.AppendLine(program.Begin.ToString("yyyy年MM月dd日(ddd)HH:mm"));
            sb.Append("終了:");
            sb.AppendLine(program.End.ToString("yyyy年MM月dd日(ddd)HH:mm"));
            // DateTime.MinValue stands for no expiration, so that line is left out.
            if (program.ExpirationDate != DateTime.MinValue)
            {
                sb.Append("有効:");
                sb.AppendLine(program.ExpirationDate.ToString("yyyy年MM月dd日(ddd)HH:mm"));
            }
            sb.Append("時間:");
            // Hours use TotalHours so long programmes are not cut to days: 1 h 30 min prints as
            // 01時間30分00秒, and 26 hours prints 26.
            sb.AppendLine(string.Format("{0:d2}時間{1:d2}分{2:d2}秒",(int)program.Time.TotalHours, program.Time.Minutes, program.Time.Seconds));
            sb.Append("番組ID:");
            sb.AppendLine(program.ProgramID);
            return sb.ToString().Trim();
        }

        /// <summary>
        /// すべての局に一つのRadioProgramGeterを設定します
        /// </summary>
        /// <param name="geter">rediuProgranGeter</param>
        public void AllSetRadioStation(IRadioProgramGeter geter)
        {
            // Each change raises a Geter property change on the station; when the station
            // collection reports it as an item change, OnListChanged clears that station's list
            // and queues a refetch.
            foreach (RadioViewStation st in this.Stations)
            {
                st.Geter = geter;
            }
        }

        /// <summary>
        /// キャッシュを消去します。
        /// </summary>
        /// <param name="station"></param>
        public void ClearCash(RadioViewStation station)
        {
            if (station == null)
            {
                throw new ArgumentNullException("staton");
            }
            // Only stations registered in this view are accepted; an unknown one throws here.
            if (!this._programDictionary.ContainsKey(station))
            {
                throw new ArgumentException("staton");
            }
            // Only getters implementing the cache interface are cleared, for the same three days
            // that a fetch loads; failures of the getter's own exception type are ignored, and
            // nothing is refetched here.
            IRadioProgramGeterCashable cashable = station.Geter as IRadioProgramGeterCashable;
            if (cashable != null)
            {
                try
                {
                    cashable.ClearCash(station.Option, this.ViewDateTime.Date);
                    cashable.ClearCash(station.Option, this.ViewDateTime.Date.AddDays(1));
                    cashable.ClearCash(station.Option, this.ViewDateTime.Date.AddDays(-1));
                }
                catch (RadioProgramGeterException) { }//無視
            }
        }

        /// <summary>
        /// 番組データをリロードする
        /// </summary>
        /// <param name="station"></param>
        public void RegetProgramData(RadioViewStation station)
        {
            if (station == null)
            {
                throw new ArgumentNullException("staton");
            }
            // The cached list is dropped and the getter's cache cleared before UpdateStations
            // queues the fetch, so the fetch cannot be served the old cached data.
            this.ClearRadioProgram(station);
            this.ClearCash(station);
            this.UpdateStations();
        }

        /// <summary>
        /// 番組を再取得する
        /// </summary>
        public void RegetProgramData()
        {
            // Every list is dropped and every getter cache cleared before any fetch is queued.
            this.ClearRadioProgram();
            foreach (RadioViewStation st in this.Stations)
            {
                this.ClearCash(st);
            }
            this.UpdateStations();
        }

        /// <summary>
        /// 番組を更新する
        /// </summary>
        public void UpdateProgramData()
        {
            // Refetches every station without clearing getter caches, so a caching getter may
            // return what it already has.
            this.ClearRadioProgram();
            this.UpdateStations();
        }

        /// <summary>
        /// 指定時間へスクロールする
        /// </summary>
        /// <param name="date"></param>
        public void ScrollToDateTime(System.DateTime date)
        {
            // Only times inside the visible window scroll. Only the Hours part is used: with the
            // window at 5:00 and ItemHeight 50, 8:40 scrolls to 150, the top of the 8:00 row.
            if (date >= this.ViewDateTime)
            {
                if (date < this.ViewDateTime.AddHours(this.ViewHour))
                {
                    System.Drawing.Point s = this.doubleBufferPanel1.AutoScrollPosition;
                    s.Y = (date - this.ViewDateTime).Hours * this.ItemHeight;
                    // Assigning AutoScrollPosition takes a positive offset, though reading it
                    // returns a negative one.
                    this.doubleBufferPanel1.AutoScrollPosition = s;
                }
            }
        }

        #region ロード,アップデート

        /// <summary>
        /// カレンダーを表示をします
        /// </summary>
        public void ShowCalendar()
        {
            // The dialog is modeless and opens at the cursor. Picking a date sets ViewDate, which
            // keeps the current start hour and triggers fetches for the new day.
            MonthCalendarDialog dialog = new MonthCalendarDialog();
            dialog.StartPosition = FormStartPosition.Manual;
            dialog.Location = Cursor.Position;
            dialog.Date = this.ViewDate;
            dialog.DateSelected += (sender_, e_) =>
            {
                this.ViewDate = ((MonthCalendarDialog)sender_).Date;
            };
            dialog.Show(this);
        }

        #endregion

        #region プリント

        /// <summary>
        /// 印刷用のPrintDocumentを取得する
        /// </summary>
        /// <returns></returns>
        public PrintDocument GetPrintDocument()
        {
            // The document type carries the paging position between pages, and PrintPage draws
            // each page with the view's own painters.
            PrintDocument printDocument = new MyPrintDocument();
            printDocument.PrintPage += new PrintPageEventHandler(this.printDocument_PrintPage);
			return printDocument;
        }

        //印刷時用
        private sealed class MyPrintDocument : PrintDocument
        {
            /// <summary>
            /// Index of the first station to print on the next page; the handler advances it by one
            /// page's worth of stations.
            /// </summary>
            public int PrintCount
            {
                get; set;
            }
            public MyPrintDocument()
            {
                this.PrintCount = 0;
            }
            protected override void OnBeginPrint(PrintEventArgs e)
            {
                // A preview and the print made from it run the same document, so each job starts
                // at the first station.
                this.PrintCount = 0;
                base.OnBeginPrint(e);
            }
        }

        /// <summary>
        /// 印刷イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            MyPrintDocument mypd = (MyPrintDocument)sender;
            // Stations per page is how many whole columns fit beside the time bar: a page 850 wide
            // with a 24 px time bar and 80 px columns fits 10. If none fit, the job is cancelled.
            int allstationcount = (e.PageBounds.Width - this.TimeBarWidth) / this.ItemWidth;
            if (allstationcount == 0)
            {
                e.Cancel = true;
                return;
            }
            // The grid is drawn first with offsets equal to the header sizes, then the headers
            // with zero offsets on top; both use the same index and count so they cover the same
            // stations.
            this.doubleBufferPanelDraw(e.Graphics, this.TimeBarWidth, this.StationBarHeight, true, mypd.PrintCount, allstationcount);
            this.RadioViewDraw(e.Graphics, 0, 0, true, mypd.PrintCount, allstationcount);
            // PrintCount is the index of the first station on the next page. It lives on the
            // document, and OnBeginPrint sets it back to 0, so every job starts at 0.
            mypd.PrintCount += allstationcount;
            // Pages continue while the next start index is below the station count, which includes
            // hidden stations.
            e.HasMorePages = mypd.PrintCount < this.Stations.Count;
        }
        #endregion


        /// <summary>
        /// 番組を取得する
        /// </summary>
        /// <param name="st"></param>
        /// <returns></returns>
        public RadioProgram[] GetPrograms(RadioViewStation st)
        {
            // Returns a copy, so callers can iterate while a background fetch appends to the
            // cached list. A station with no key or an unfetched list gives an empty array.
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }
            List<RadioProgram> list = null;
			if (this._programDictionary.TryGetValue(st, out list) && list != null)
            {
				return list.ToArray();
			}
			return new RadioProgram[0];
        }

        #region キー処理


        private void OnEnter()
        {
            // Acts on the selection, which a mouse press sets to what is under the cursor and the
            // arrow keys move to another programme.
            if (this.SelectedSchedule != null && this.SelectedItem == null)
            {
                // A schedule is acted on only when no programme is selected, which MouseDown
                // guarantees whenever a schedule was under the cursor.
                if (this.RadioScheduleDoubleClick != null)
                {
                    this.RadioScheduleDoubleClick(this, new RadioScheduleEventArgs(this.SelectedSchedule));
                }
            }
            else if (this.SelectedItem != null)
            {
                if (this.RadioProgramDoubleClick != null)
                {
                    this.RadioProgramDoubleClick(this, new RadioProgramEventArgs(this.SelectedItem));
                }
            }
        }

        private void RadioView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }


        /// <summary>
        /// The search is limited to programmes in the window. With next, it takes the first
        /// programme starting at or after p; otherwise it scans backwards for the last programme
        /// starting at or before p. When p is null or nothing matches, the first programme scanned
        /// is returned (the last in the window when scanning backwards), or null when the window
        /// holds none.
        /// </summary>
        private RadioProgram GetNextProgram(RadioViewStation st, RadioProgram p, bool next)
        {
            RadioProgram[] ss = this.GetPrograms(st);
            if (ss == null || ss.Length == 0)
            {
                return null;
            }
            // Only programmes in the window are searched, in list order, which is the order the
            // three day fetches appended them, so first and last refer to that order rather than
            // to time.
            ss = Array.FindAll(ss, x => { return this.IsShowProgram(x); });
            if (p != null)
            {
                if (next)
                {
                    foreach (RadioProgram s in ss)
                    {
                        if (s.Begin >= p.Begin)
                        {
                            return s;
                        }
                    }
                }
                else
                {
                    Array.Reverse(ss);
                    foreach (RadioProgram s in ss)
                    {
                        if (s.Begin <= p.Begin)
                        {
                            return s;
                        }
                    }
                }
            }
            return ss.Length > 0 ? ss[0] : null;
        }

        /// <summary>
        /// コントロールがキー入力メッセージをプロセスする前に発生します。
        /// </summary>
        /// <param name="e">イベント データを含む <see cref="T:System.Windows.Forms.PreviewKeyDownEventHandler"></see>。</param>
        private void RadioView_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // The first switch only starts a selection: with nothing selected, any arrow or Tab
            // selects the first in-window programme of the first station that has one, and returns
            // without moving.
            Keys keyCode = e.KeyCode;
            switch (keyCode)
            {
                case Keys.Tab:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    if (this.SelectedItem == null)
                    {
                        foreach (RadioViewStation st in this.Stations)
                        {
                            RadioProgram[] ss = this.GetPrograms(st);
                            if (ss != null)
                            {
                                foreach (RadioProgram p in ss)
                                {
                                    if (this.IsShowProgram(p))
                                    {
                                        this.SelectedStation = st;
                                        this.SelectedItem = p;
                                        // Marking the key as input keeps it from being taken for
                                        // dialog navigation, so the control handles it.
                                        e.IsInputKey = true;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            switch (keyCode)
            {
                case Keys.Enter:
                    // Enter acts on the current selection, the same as a double click.
                    this.OnEnter();
                    break;
                // Up searches every station's in-window programmes for the selected one, selects
                // the programme before it in list order, and wraps to the last when it is the
                // first; the owning station becomes selected.
                case Keys.Up:
                    if (this.SelectedStation != null)
                    {
                        foreach (RadioViewStation st in this.Stations)
                        {
                            RadioProgram[] ss = this.GetPrograms(st);
                            if (ss != null)
                            {
                                ss = Array.FindAll(ss, x => { return this.IsShowProgram(x); });
                                RadioProgram prev = null;
                                foreach (RadioProgram p in ss)
                                {
                                    if (p == this.SelectedItem)
                                    {
                                        this.SelectedStation = st;
                                        if (prev != null)
                                        {
                                            this.SelectedItem = prev;
                                        }
                                        else
                                        {
                                            this.SelectedItem = ss[ss.Length - 1];
                                        }
                                        e.IsInputKey = true;
                                        return;
                                    }
                                    prev = p;
                                }
                            }
                        }
                    }
                    break;

                // Left moves to the previous station in collection order, wrapping from the first
                // to the last, hidden stations included. It then picks the nearest programme there
                // starting at or before the selected one.
                case Keys.Left:
                    if (this.SelectedStation != null)
                    {
                        RadioViewStation prev = null;
                        foreach (RadioViewStation st in this.Stations)
                        {
                            if (st == this.SelectedStation)
                            {
                                if (prev != null)
                                {
                                    this.SelectedStation = prev;
                                }
                                else
                                {
                                    this.SelectedStation = this.Stations[this.Stations.Count - 1];
                                }
                                this.SelectedItem = this.GetNextProgram(this.SelectedStation, this.SelectedItem, false);
                                e.IsInputKey = true;
                                return;
                            }
                            prev = st;
                        }
                    }
                    break;

                // Down mirrors Up: the programme after the selected one in list order, wrapping to
                // the first of the same station when the selected one is last.
                case Keys.Down:
                    if (this.SelectedStation != null)
                    {
                        foreach (RadioViewStation st in this.Stations)
                        {
                            RadioProgram[] ss = this.GetPrograms(st);
                            if (ss != null)
                            {
                                ss = Array.FindAll(ss, x => { return this.IsShowProgram(x); });
                                bool next = false;
                                foreach (RadioProgram p in ss)
                                {
                                    if (next)
                                    {
                                        this.SelectedStation = st;
                                        this.SelectedItem = p;
                                        e.IsInputKey = true;
                                        return;
                                    }
                                    if (p == this.SelectedItem)
                                    {
                                        next = true;
                                    }
                                }
                                if (next && ss.Length > 0)
                                {
                                    this.SelectedStation = st;
                                    this.SelectedItem = ss[0];
                                    e.IsInputKey = true;
                                    return;
                                }
                            }
                        }
                    }
                    break;

                // Right and Tab move to the next station, wrapping from the last to the first, and
                // pick the first programme there starting at or after the selected one.
                case Keys.Right:
                case Keys.Tab:
                    if (this.SelectedStation != null)
                    {
                        bool final = false;
                        foreach (RadioViewStation st in this.Stations)
                        {
                            if (final)
                            {
                                this.SelectedStation = st;
                                this.SelectedItem = this.GetNextProgram(this.SelectedStation, this.SelectedItem, true);
                                e.IsInputKey = true;
                                return;
                            }
                            if (st == this.SelectedStation)
                            {
                                final = true;
                            }
                        }
                        if (final && this.Stations.Count > 0)
                        {
                            this.SelectedStation = this.Stations[0];
                            this.SelectedItem = this.GetNextProgram(this.SelectedStation, this.SelectedItem, true);
                            e.IsInputKey = true;
                        }
                    }
                    break;
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Collections are cleared before components and the base control are disposed, so
            // their overrides can still reach the view.
            this.OnDispose(disposing);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the timer and panel and wires their handlers. The timer runs from creation with
        /// a 60000 ms interval; the panel is anchored on all sides so it grows with the control,
        /// and its designer location and size are replaced in the constructor by the font-based
        /// layout.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.doubleBufferPanel1 = new DorteRa.Controls.DoubleBufferPanel();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 60000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // doubleBufferPanel1
            // 
            this.doubleBufferPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.doubleBufferPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.doubleBufferPanel1.Location = new System.Drawing.Point(20, 20);
            this.doubleBufferPanel1.Name = "doubleBufferPanel1";
            this.doubleBufferPanel1.Size = new System.Drawing.Size(242, 214);
            this.doubleBufferPanel1.TabIndex = 0;
            this.doubleBufferPanel1.DoubleClick += new System.EventHandler(this.doubleBufferPanel1_DoubleClick);
            this.doubleBufferPanel1.MouseLeave += new System.EventHandler(this.doubleBufferPanel1_MouseLeave);
            this.doubleBufferPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.doubleBufferPanel1_Paint);
            this.doubleBufferPanel1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.doubleBufferPanel1_PreviewKeyDown);
            this.doubleBufferPanel1.Click += new System.EventHandler(this.doubleBufferPanel1_Click);
            this.doubleBufferPanel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.doubleBufferPanel1_MouseMove);
            this.doubleBufferPanel1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.doubleBufferPanel1_MouseDoubleClick);
            this.doubleBufferPanel1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.doubleBufferPanel1_Scroll);
            this.doubleBufferPanel1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.doubleBufferPanel1_MouseClick);
            this.doubleBufferPanel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.doubleBufferPanel1_MouseDown);
            this.doubleBufferPanel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.doubleBufferPanel1_MouseUp);
            this.doubleBufferPanel1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.doubleBufferPanel1_KeyDown);
            // 
            // RadioView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gray;
            this.Controls.Add(this.doubleBufferPanel1);
            this.MinimumSize = new System.Drawing.Size(20, 20);
            this.Name = "RadioView";
            this.Size = new System.Drawing.Size(262, 234);
            this.Load += new System.EventHandler(this.RadioView_Load);
            this.MouseLeave += new System.EventHandler(this.RadioView_MouseLeave);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.RadioView_Paint);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.RadioView_PreviewKeyDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.RadioView_MouseMove);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.RadioView_MouseDoubleClick);
            this.Scroll += new System.Windows.Forms.ScrollEventHandler(this.RadioView_Scroll);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioView_MouseClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.RadioView_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.RadioView_MouseUp);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RadioView_KeyDown);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// RadioViewStation表示用の局
        /// </summary>
        public class RadioViewStation : RadioStation
        {
            /// <summary>
            /// _option is handed to the getter with each fetch date; _geter is the source the view
            /// fetches programmes from.
            /// </summary>
            private string _option;
            private IRadioProgramGeter _geter;
            private bool _visible = true;

            /// <summary>
            /// 局を表示するかどうか
            /// </summary>
            /// <value><c>true</c> 局を表示する; それ以外 <c>false</c>.</value>
            public bool Visible
            {
                get
                {
                    return _visible;
                }
                set
                {
                    // Raises PropertyChanged only on a real change; the station collection turns
                    // it into a repaint.
                    if (_visible != value)
                    {
                        _visible = value;
                        OnPropertyChanged("Visible");
                    }
                }
            }

            /// <summary>
            /// このオブジェクトのオプションを取得または設定します。
            /// </summary>
            /// <value>The option.</value>
            public string Option
            {
                get
                {
                    return this._option;
                }
                set
                {
                    // A changed option raises PropertyChanged, which makes the station collection
                    // drop this station's list and refetch it.
                    if (this._option != value)
                    {
                        this._option = value;
                        this.OnPropertyChanged("Option");
                    }
                }
            }

            /// <summary>
            /// 番組情報を取得するオブジェクトを取得または設定します。
            /// </summary>
            /// <value>The geter.</value>
            public IRadioProgramGeter Geter
            {
                get
                {
                    return this._geter;
                }
                set
                {
                    // Changing the getter also raises PropertyChanged, handled like an Option
                    // change: the cached list is dropped and refetched.
                    if (this._geter != value)
                    {
                        this._geter = value;
                        this.OnPropertyChanged("Geter");
                    }
                }
            }

            /// <summary>
            /// 番組情報を取得するオブジェクトをプラグインとして取得または設定します。
            /// </summary>
            /// <value>The geter plugin.</value>
            public IRadioProgramGeterPlugin GeterPlugin
            {
                get
                {
                    // Null when there is no getter or when the getter is not a plugin.
                    return this.Geter as IRadioProgramGeterPlugin;
                }
                set
                {
                    this.Geter = value;
                }
            }

            /// <summary>
            /// 番組情報を取得するオブジェクトをプラグインのGuidとして取得または設定します。
            /// </summary>
            /// <value>The geter plugin ID.</value>
            public Guid GeterPluginID
            {
                get
                {
                    IRadioProgramGeterPlugin plugin = this.GeterPlugin;
                    // Guid.Empty stands for no plugin; the option collection uses this value as
                    // its lookup key.
                    return (plugin == null ? Guid.Empty : plugin.Guid);
                }
                set
                {
                    try
                    {
                        // The plugin is created from its Guid; if loading fails, the getter is set
                        // to null, so the station shows placeholders rather than throwing.
                        this.GeterPlugin = AssemblyPluginLoader<IRadioProgramGeterPlugin>.CreatePluginInstanceDirectory(value);
                    }
                    catch (AssemblyPluginLoaderException)
                    {
                        this.GeterPlugin = null;
                    }
                    catch (RadioProgramGeterException)
                    {
                        this.GeterPlugin = null;
                    }
                }
            }

            /// <summary>
            /// このオブジェクトに関連付けられているユーザー定義のデータを取得または設定します。
            /// </summary>
            /// <value>このオブジェクトと関連付けられた拡張データ。既定値は null です。</value>
            public object Tag { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="RadioViewStation"/> class.
            /// </summary>
            public RadioViewStation()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RadioViewStation"/> class.
            /// </summary>
            /// <param name="title">Title.</param>
            public RadioViewStation(string title) : base(title)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RadioViewStation"/> class.
            /// </summary>
            /// <param name="title">Title.</param>
            /// <param name="mode">Mode.</param>
            /// <param name="freq">Freq.</param>
            public RadioViewStation(string title, RadioMode mode, decimal freq) : base(title, mode, freq)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RadioViewStation"/> class.
            /// </summary>
            /// <param name="title">Title.</param>
            /// <param name="mode">Mode.</param>
            /// <param name="freq">Freq.</param>
            /// <param name="visible">表示するか</param>
            public RadioViewStation(string title, RadioMode mode, decimal freq, bool visible) : base(title, mode, freq)
            {
                // Set through the property, so the change raises PropertyChanged like any later
                // change.
                this.Visible = visible;
            }
        }

        /// <summary>
        /// RadioViewStationのコレクションを表します。
        /// </summary>
        public class RadioViewStationCollection : BindingListEx<RadioViewStation>
        {
            /// <summary>
            /// The owning view, whose cache and painting this collection keeps in step.
            /// </summary>
            private RadioView _view;

            internal RadioViewStationCollection(RadioView view) : base(new SelfKeyedCollection<RadioViewStation>())
            {
                if (view == null)
                {
                    throw new ArgumentNullException("view");
                }
                this._view = view;
            }

            protected override void InsertItem(int index, RadioViewStation item)
            {
                // The base insert runs first, then the station gets a key with a null list, and
                // UpdateStations queues its fetch.
                base.InsertItem(index, item);
                this.AddRadioStation(item);
                _view.UpdateStations();
            }

            protected override void SetItem(int index, RadioViewStation item)
            {
                // The old station's key is removed and the new one's added, with a null list, so
                // the replacement is fetched fresh.
                RadioViewStation old = this[index];
                base.SetItem(index, item);
                this.RemoveRadioStation(old);
                this.AddRadioStation(item);
                _view.UpdateStations();
            }

            protected override void RemoveItem(int index)
            {
                RadioViewStation old = this[index];
                base.RemoveItem(index);
                this.RemoveRadioStation(old);
                _view.UpdateStations();
            }

            protected override void ClearItems()
            {
                // The keys are copied first, because removing entries while enumerating a
                // dictionary's keys throws.
                base.ClearItems();
                foreach (RadioViewStation sta in new List<RadioViewStation>(_view._programDictionary.Keys))
                {
                    this.RemoveRadioStation(sta);
                }
                _view.UpdateStations();
            }

            protected override void OnListChanged(ListChangedEventArgs e)
            {
                switch (e.ListChangedType)
                {
                    case ListChangedType.ItemChanged:
                        // A null descriptor or a change to Option or Geter means the data source
                        // changed, so that station's list is dropped and refetched.
                        if (e.PropertyDescriptor == null || e.PropertyDescriptor.Name == "Option" || e.PropertyDescriptor.Name == "Geter")
                        {
                            _view.ClearRadioProgram(this[e.NewIndex]);
                            _view.UpdateStations();
                            break;
                        }
                        else if(e.PropertyDescriptor.Name == "Title" || e.PropertyDescriptor.Name == "Freq"
                                || e.PropertyDescriptor.Name == "Mode" || e.PropertyDescriptor.Name == "Visible" || e.PropertyDescriptor.Name == "StationKey")
                        {
                            _view.UpdateView();
                            break;
                        }
                        break;
                    case ListChangedType.Reset:
                        break;
                    case ListChangedType.ItemAdded:
                        break;
                    case ListChangedType.ItemDeleted:
                        break;
                    case ListChangedType.ItemMoved:
                        break;
                    default:
                        break;
                }
                base.OnListChanged(e);
            }

            private void AddRadioStation(RadioViewStation st)
            {
                // Registers the station with no data yet. Dictionary.Add throws for a key that is
                // already present, so a station object can be registered only once.
                _view._programDictionary.Add(st, null);
            }

            private void RemoveRadioStation(RadioViewStation st)
            {
                _view._programDictionary.Remove(st);
            }
        }

        /// <summary>
        /// One option string for one getter plugin, keyed by the plugin's Guid.
        /// </summary>
        public class RadioViewStationOption
        {
            private string _option;

            /// <summary>
            /// プラグインのGuid
            /// </summary>
            public Guid Guid { get; private set; }

            /// <summary>
            /// オプション
            /// </summary>
            public string Option
            {
                get
                {
                    return this._option;
                }
                set
                {
                    // OptionChanged fires only on a real change; the option collection relies on
                    // this to stop its two-way sync.
                    if (this._option != value)
                    {
                        this._option = value;
                        if(this.OptionChanged != null)
                        {
                            this.OptionChanged(this, new EventArgs());
                        }
                    }
                }
            }

            /// <summary>
            /// オブジェクトの Option が変更されたときに発生します。
            /// </summary>
            public event EventHandler OptionChanged;

            /// <summary>
            /// Initializes a new instance of the <see cref="RadioViewStationOption"/> class.
            /// </summary>
            /// <param name="guid">Plugin Guid</param>
            public RadioViewStationOption(Guid guid)
            {
                // Guid.Empty is refused because it stands for no plugin and would clash with
                // GeterPluginID's empty value.
                if (guid == Guid.Empty)
                {
                    throw new ArgumentNullException("guid");
                }
                this.Guid = guid;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RadioViewStationOption"/> class.
            /// </summary>
            /// <param name="guid">Plugin Guid</param>
            /// <param name="opton">Option</param>
            public RadioViewStationOption(Guid guid, string opton) : this(guid)
            {
                this.Option = opton;
            }

        }

        /// <summary>
        /// Keyed by plugin Guid, so a station holds at most one option per plugin. The option for
        /// the current plugin is mirrored into Station.Option both ways.
        /// </summary>
        public class RadioViewStationOptionCollection : System.Collections.ObjectModel.KeyedCollection<Guid, RadioViewStationOption>
        {
            /// <summary>
            /// 指定した要素からキーを抽出します。
            /// </summary>
            /// <returns>指定した要素のキー。</returns>
            /// <param name="item">キーを抽出する要素。</param>
            protected override Guid GetKeyForItem(RadioViewStationOption item)
            {
                // The Guid is the key, so adding a second option for the same plugin throws.
                return item.Guid;
            }

            /// <summary>
            /// このコレクションに関連づけられている RadioViewStation オブジェクトを取得します。
            /// </summary>
            /// <value>The station.</value>
            public RadioViewStation Station { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="RadioViewStationOptionCollection"/> class.
            /// </summary>
            /// <param name="station"></param>
            public RadioViewStationOptionCollection(RadioViewStation station)
            {
                if (station == null)
                {
                    throw new ArgumentNullException("station");
                }
                this.Station = station;
                // Subscribing to the station lets Option and Geter changes update the stored
                // options.
                this.Station.PropertyChanged += Station_PropertyChanged;
            }

            /// <summary>
            /// Inserts the item.
            /// </summary>
            /// <param name="index">Index.</param>
            /// <param name="item">Item.</param>
            protected override void InsertItem(int index, RadioViewStationOption item)
            {
                // Every stored option is watched; if it belongs to the current plugin, its value
                // becomes the station's option at once.
                base.InsertItem(index, item);
                item.OptionChanged += item_OptionChanged;
                if (item.Guid == this.Station.GeterPluginID)
                {
                    this.Station.Option = item.Option;
                }
            }

            /// <summary>
            /// Sets the item.
            /// </summary>
            /// <param name="index">Index.</param>
            /// <param name="item">Item.</param>
            protected override void SetItem(int index, RadioViewStationOption item)
            {
                // The old item is unhooked and the new one hooked; if the current plugin's option
                // is replaced, the station's option is cleared and then set from the new item.
                RadioViewStationOption old = this[index];
                base.SetItem(index, item);
                old.OptionChanged -= item_OptionChanged;
                item.OptionChanged += item_OptionChanged;
                if (old.Guid == this.Station.GeterPluginID)
                {
                    this.Station.Option = null;
                }
                if (item.Guid == this.Station.GeterPluginID)
                {
                    this.Station.Option = item.Option;
                }
            }

            /// <summary>
            /// Removes the item.
            /// </summary>
            /// <param name="index">Index.</param>
            protected override void RemoveItem(int index)
            {
                // Removing the current plugin's option clears the station's option.
                RadioViewStationOption old = this[index];
                base.RemoveItem(index);
                old.OptionChanged -= item_OptionChanged;
                if (old.Guid == this.Station.GeterPluginID)
                {
                    this.Station.Option = null;
                }
            }

            /// <summary>
            /// Clears the items.
            /// </summary>
            protected override void ClearItems()
            {
                // The items are copied before the base clear empties the list, so every handler
                // can still be detached.
                List<RadioViewStationOption> old = new List<RadioViewStationOption>(this.Items);
                base.ClearItems();
                old.ForEach(x => x.OptionChanged -= item_OptionChanged);
                // After a clear no plugin has an option, so the station's option is cleared.
                this.Station.Option = null;
            }

            /// <summary>
            /// Item_s the option changed.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">E.</param>
            void item_OptionChanged(object sender, EventArgs e)
            {
                // Edits to the current plugin's option reach the station. An empty option removes
                // its entry, so an entry with an empty option is dropped whenever its value
                // changes to empty.
                RadioViewStationOption item = (RadioViewStationOption)sender;
                if (this.Station.GeterPluginID == item.Guid)
                {
                    this.Station.Option = item.Option;
                }
                if (string.IsNullOrEmpty(item.Option))
                {
                    this.Remove(item.Guid);
                }
            }

            /// <summary>
            /// Station_s the property changed.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">E.</param>
            void Station_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    // A station Option change is written back to the current plugin's entry, or a
                    // new entry is added when the plugin is known and the option is not empty. The
                    // loop ends because both setters skip unchanged values: setting "X" on the
                    // station sets the entry to "X", whose event sets the station to "X" again
                    // without raising anything.
                    case "Option":
                        if (this.Contains(this.Station.GeterPluginID))
                        {
                            this[this.Station.GeterPluginID].Option = this.Station.Option;
                        }
                        else if (this.Station.GeterPluginID != System.Guid.Empty && !string.IsNullOrEmpty(this.Station.Option))
                        {
                            this.Add(new RadioViewStationOption(this.Station.GeterPluginID, this.Station.Option));
                        }
                        break;
                    // When the getter changes, the station takes the option stored for the new
                    // plugin, or null when none is stored; no plugin gives Guid.Empty, which is
                    // never a key.
                    case "Geter":
                        if (this.Contains(this.Station.GeterPluginID))
                        {
                            this.Station.Option = this[this.Station.GeterPluginID].Option;
                        }
                        else
                        {
                            this.Station.Option = null;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public class MultiOptionRadioViewStation : RadioViewStation
        {
            /// <summary>
            /// Created in every constructor before any getter or option is set, so those
            /// assignments already reach its handlers.
            /// </summary>
            public RadioViewStationOptionCollection Options { get; private set; }

            public MultiOptionRadioViewStation() : base()
            {
                Options = new RadioViewStationOptionCollection(this);
            }

            public MultiOptionRadioViewStation(string title) : base(title)
            {
                Options = new RadioViewStationOptionCollection(this);
            }

            public MultiOptionRadioViewStation(string title, RadioMode mode, decimal freq) : base(title, mode, freq)
            {
                Options = new RadioViewStationOptionCollection(this);
            }

            public MultiOptionRadioViewStation(string title, RadioMode mode, decimal freq, bool visible) : base(title, mode, freq, visible)
            {
                Options = new RadioViewStationOptionCollection(this);
            }

            internal MultiOptionRadioViewStation(string title, RadioMode mode, decimal freq, string mufiID, int nikkanID, string yahoo, string radiko, IRadioProgramGeterPlugin plugin) : base(title, mode, freq)
            {
                Options = new RadioViewStationOptionCollection(this);
                // Stores an option under four plugin type GUIDs. The numeric ID is padded to four
                // digits, so 54 becomes "0054". Setting the plugin afterwards makes
                // Station_PropertyChanged copy the stored option for that plugin into Option.
                Options.Add(new RadioViewStationOption(typeof(NikkanSportsProgramGeterPlugin).GUID, nikkanID.ToString("0000")));
                Options.Add(new RadioViewStationOption(typeof(MufiProgramGeterPlugin).GUID, mufiID));
                Options.Add(new RadioViewStationOption(typeof(MufiMusicProgramGeterPlugin).GUID, mufiID));
                Options.Add(new RadioViewStationOption(typeof(RadikoProgramGeterPlugin).GUID, radiko));
                this.GeterPlugin = plugin;
            }

            public MultiOptionRadioViewStation(string title, RadioMode mode, decimal freq, IRadioProgramGeterPlugin plugin, string option) : base(title, mode, freq)
            {
                Options = new RadioViewStationOptionCollection(this);
                // The plugin is set first and the option second, so the option is stored under
                // that plugin's Guid when both are non-empty.
                this.GeterPlugin = plugin;
                this.Option = option;
            }
        }

        /// <summary>
        /// RadioView用スケジュール
        /// </summary>
        public class RadioViewSchedule : RadioSchedule
        {
            /// <summary>
            /// Colour of the schedule's hatch and outline, drawn at alpha 128; red by default.
            /// </summary>
            private Color _color = Color.Red;

            /// <summary>
            /// 色
            /// </summary>
            public Color Color
            {
                get
                {
                    return this._color;
                }
                set
                {
                    if (this._color != value)
                    {
                        this._color = value;
                        this.OnPropertyChanged("Color");
                    }
                }
            }

            /// <summary>
            /// このオブジェクトに関連付けられているユーザー定義のデータを取得または設定します。
            /// </summary>
            /// <value>このオブジェクトと関連付けられた拡張データ。既定値は null です。</value>
            public object Tag { get; set; }

            public RadioViewSchedule(DateTime begin, TimeSpan span) : base(begin, span)
            {
            }

            public RadioViewSchedule(string title, DateTime begin, TimeSpan span) : base(title, begin, span)
            {
            }

            public RadioViewSchedule(string title, object station, DateTime begin, TimeSpan span) : base(title, station, begin, span)
            {
            }
        }

        /// <summary>
        /// RadioViewスケジュールのコレクションを表します。
        /// </summary>
        public class RadioViewScheduleCollection : BindingListEx<RadioViewSchedule>
        {
            private RadioView _view;

            internal RadioViewScheduleCollection(RadioView view) : base(new SelfKeyedCollection<RadioViewSchedule>())
            {
                if (view == null)
                {
                    throw new ArgumentNullException("view");
                }
                this._view = view;
            }

            protected override void InsertItem(int index, RadioViewSchedule item)
            {
                // Each change repaints only when the affected schedule touches the visible window.
                base.InsertItem(index, item);
                this.UpdateView(item);
            }

            protected override void SetItem(int index, RadioViewSchedule item)
            {
                RadioViewSchedule old = this[index];
                base.SetItem(index, item);
                // Both the old and the new schedule are checked, since either may be on screen.
                this.UpdateView(old);
                this.UpdateView(item);
            }

            protected override void RemoveItem(int index)
            {
                RadioViewSchedule old = this[index];
                base.RemoveItem(index);
                this.UpdateView(old);
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                // Clearing repaints unconditionally, since any of the removed schedules may have
                // been shown.
                _view.UpdateView();
            }

            protected override void OnListChanged(ListChangedEventArgs e)
            {
                switch (e.ListChangedType)
                {
                    case ListChangedType.ItemChanged:
                        // A null descriptor or a change to station, start, length or colour alters
                        // how the schedule is drawn, so the view repaints.
                        if (e.PropertyDescriptor == null
                            || e.PropertyDescriptor.Name == "StationKey"
                            || e.PropertyDescriptor.Name == "Begin" || e.PropertyDescriptor.Name == "Time"
                            || e.PropertyDescriptor.Name == "Color")
                        {
                            _view.UpdateView();
                            break;
                        } break;
                    case ListChangedType.Reset:
                        break;
                    case ListChangedType.ItemAdded:
                        break;
                    case ListChangedType.ItemDeleted:
                        break;
                    case ListChangedType.ItemMoved:
                        break;
                    default:
                        break;
                }
                base.OnListChanged(e);
            }

            private void UpdateView(RadioViewSchedule sc)
            {
                DateTime b = this._view.ViewDateTime;
                DateTime e = b.AddHours(this._view.ViewHour);
                // Repaints when the start or the end falls in the window (&& binds tighter than
                // ||). With a window from 5:00 to the next 5:00, a schedule from 3:00 to the next
                // 6:00 has neither end inside, so it triggers no repaint.
                if (sc.Begin >= this._view.ViewDateTime && sc.Begin < e || sc.End >= this._view.ViewDateTime && sc.End < e)
                {
                    this._view.UpdateView();
                }
            }
        }
    }
}
