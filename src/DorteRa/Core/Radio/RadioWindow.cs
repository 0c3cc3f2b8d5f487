/*
 * Shows a radio program guide in a window that hosts a RadioView control, and adds a main menu, a
 * status bar and a context menu around it. Each time a menu opens, its submenus are rebuilt from
 * the view's current stations and from the RadioViewModeMenuItems list. The Tag of each menu item
 * carries the station, getter or mode item to the shared click handlers. Double-clicks in the view
 * and clicks in the per-day program list both go through OnRadioProgramDoubleClick, which performs
 * DoubleClickAction first and then raises the window's own event. The status labels follow the
 * view's date and whatever is under the mouse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// ラジオ番組表ウィンドウです。
	/// </summary>
	public class RadioWindow : Form
	{
		// 番組表モードメニュー項目データを保持するクラス。
		public class RadioViewModeMenuItem
		{
			// メンバ変数宣言。
			private string _text;				// 項目の表示名。
			/// <summary>
			/// Never null once a constructor has finished, because both constructors assign it
			/// through the Getter setter, which rejects null.
			/// </summary>
			private IRadioProgramGeter _getter;	// 取得器。

			/// <summary>
			/// 項目の表示名を取得または設定します。
			/// nullまたは空欄を指定した場合は、例外が発生します。
			/// </summary>
			public string Text
			{
				get
				{
					return _text;
				}
				set
				{
					// An empty string is rejected as well as null, and both throw
					// ArgumentNullException.
					if (String.IsNullOrEmpty(value))
						throw new ArgumentNullException("Text");
					_text = value;
				}
			}

			/// <summary>
			/// コメントを取得または設定します。
			/// </summary>
			public string Comment { get; set; }

			/// <summary>
			/// 番組表情報を取得する時に使用する取得器を取得または設定します。
			/// nullを指定した場合は、例外が発生します。
			/// </summary>
			public IRadioProgramGeter Getter
			{
				get
				{
					return _getter;
				}
				// The setter is private, so only the constructors assign a getter and it cannot be
				// swapped after creation.
				private set
				{
					if (value == null)
						throw new ArgumentNullException("Geter");
					_getter = value;
				}
			}
			
			/// <summary>
			/// RadioViewModeMenuItemクラスの新しいインスタンスを初期化します。
			/// </summary>
			/// <param name="geter">取得器です。</param>
			public RadioViewModeMenuItem(IRadioProgramGeterPlugin geter)
			{
				if (geter == null)
					throw new ArgumentNullException("geter");
				// Text is set through the property, so a plugin whose Title is null or empty makes
				// this constructor throw ArgumentNullException for "Text" rather than for "geter".
				this.Text = geter.Title;
				this.Comment = geter.Description;
				// The plugin is stored through its IRadioProgramGeter interface, and that getter
				// is later placed in menu Tags and assigned to stations.
				this.Getter = geter;
			}

			/// <summary>
			/// RadioViewModeMenuItemクラスの新しいインスタンスを初期化します。
			/// </summary>
			/// <param name="text">項目の表示名です。nullまたは空欄を指定した場合は、例外が発生します。</param>
			/// <param name="geter">取得器です。</param>
			/// <exception cref="System.ArgumentNullException">textがnullまたは空欄です。</exception>
			/// <exception cref="System.ArgumentNullException">geterがnullです。</exception>
			public RadioViewModeMenuItem(string text, IRadioProgramGeterPlugin geter)
			{
				// This constructor checks the text itself before the setter runs, and leaves
				// Comment null, so menu tooltips built from this item stay empty.
				if (String.IsNullOrEmpty(text))
					throw new ArgumentNullException("text");
				if (geter == null)
					throw new ArgumentNullException("geter");
				this.Text = text;
				this.Getter = geter;
			}
		}

		// メンバ変数宣言。
		private BindingList<RadioViewModeMenuItem> _radioViewModeMenuItems = new BindingList<RadioViewModeMenuItem>();	// 番組表モードメニュー項目のリスト。

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// Holds the context menu, which is created with this container, so Dispose releases it
		/// together with the container.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem ファイルToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Close;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Tool;
		private System.Windows.Forms.StatusStrip statusStrip1;
		/// <summary>
		/// The hosted guide control; InitializeComponent wires its events to the handlers below and
		/// gives it contextMenuStrip1.
		/// </summary>
		private RadioView radioView1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Page;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_TitleCopy;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CommentCopy;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_ProgramName;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_ShowDate;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_Mode;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_PersonalityCopy;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_TitlePersonalityCopy;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Print;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_PrintPreview;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_GenreCopy;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_GeterOption_Clear;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_SelectStationRefresh;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Main_Mode;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Main_Date;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Main_Refresh;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Edit;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Geter;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Geter_Clear;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ProgramList;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Unvisible;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Main_Edit;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Main_Visible;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Main_GeterEdit;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Font;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_MailCopy;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			// The component container is released only on an explicit dispose, while base.Dispose
			// handles the controls added to Controls.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the menus and wires every Click, Opening and view event by handler name, so
		/// renaming a handler means updating it here too. Mode, GeterEdit, Edit and Visible under
		/// the Tool menu get no Click handler because their children are built when the menu opens.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RadioWindow));
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.ファイルToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Print = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_PrintPreview = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_Close = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Tool = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Font = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_Main_GeterEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Main_Edit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Main_Visible = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_Main_Mode = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Main_Date = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_Main_Refresh = new System.Windows.Forms.ToolStripMenuItem();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel_ShowDate = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel_Mode = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel_ProgramName = new System.Windows.Forms.ToolStripStatusLabel();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem_Page = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_TitleCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_PersonalityCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_TitlePersonalityCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_GenreCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_CommentCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_MailCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_Geter = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Geter_Clear = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_Edit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Unvisible = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_GeterOption_Clear = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_SelectStationRefresh = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_ProgramList = new System.Windows.Forms.ToolStripMenuItem();
			this.radioView1 = new RadioView();
			this.menuStrip1.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.ファイルToolStripMenuItem,
				this.toolStripMenuItem_Tool});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(505, 24);
			this.menuStrip1.TabIndex = 0;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// ファイルToolStripMenuItem
			// 
			this.ファイルToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripMenuItem_Print,
				this.toolStripMenuItem_PrintPreview,
				this.toolStripSeparator3,
				this.toolStripMenuItem_Close});
			this.ファイルToolStripMenuItem.Name = "ファイルToolStripMenuItem";
			this.ファイルToolStripMenuItem.Size = new System.Drawing.Size(51, 20);
			this.ファイルToolStripMenuItem.Text = "ファイル";
			// 
			// toolStripMenuItem_Print
			// 
			this.toolStripMenuItem_Print.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItem_Print.Image")));
			this.toolStripMenuItem_Print.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripMenuItem_Print.Name = "toolStripMenuItem_Print";
			this.toolStripMenuItem_Print.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P)));
			this.toolStripMenuItem_Print.Size = new System.Drawing.Size(146, 22);
			this.toolStripMenuItem_Print.Text = "印刷(&P)";
			this.toolStripMenuItem_Print.Click += new System.EventHandler(this.toolStripMenuItem_Print_Click);
			// 
			// toolStripMenuItem_PrintPreview
			// 
			this.toolStripMenuItem_PrintPreview.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItem_PrintPreview.Image")));
			this.toolStripMenuItem_PrintPreview.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripMenuItem_PrintPreview.Name = "toolStripMenuItem_PrintPreview";
			this.toolStripMenuItem_PrintPreview.Size = new System.Drawing.Size(146, 22);
			this.toolStripMenuItem_PrintPreview.Text = "印刷プレビュー";
			this.toolStripMenuItem_PrintPreview.Click += new System.EventHandler(this.toolStripMenuItem_PrintPreview_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(143, 6);
			// 
			// toolStripMenuItem_Close
			// 
			this.toolStripMenuItem_Close.Name = "toolStripMenuItem_Close";
			this.toolStripMenuItem_Close.Size = new System.Drawing.Size(146, 22);
			this.toolStripMenuItem_Close.Text = "終了(&X)";
			this.toolStripMenuItem_Close.Click += new System.EventHandler(this.toolStripMenuItem_Close_Click);
			// 
			// toolStripMenuItem_Tool
			// 
			this.toolStripMenuItem_Tool.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripMenuItem_Font,
				this.toolStripSeparator9,
				this.toolStripMenuItem_Main_GeterEdit,
				this.toolStripMenuItem_Main_Edit,
				this.toolStripMenuItem_Main_Visible,
				this.toolStripSeparator8,
				this.toolStripMenuItem_Main_Mode,
				this.toolStripMenuItem_Main_Date,
				this.toolStripSeparator6,
				this.toolStripMenuItem_Main_Refresh});
			this.toolStripMenuItem_Tool.Name = "toolStripMenuItem_Tool";
			this.toolStripMenuItem_Tool.Size = new System.Drawing.Size(46, 20);
			this.toolStripMenuItem_Tool.Text = "ツール";
			this.toolStripMenuItem_Tool.DropDownOpening += new System.EventHandler(this.toolStripMenuItem_Tool_DropDownOpening);
			// 
			// toolStripMenuItem_Font
			// 
			this.toolStripMenuItem_Font.Name = "toolStripMenuItem_Font";
			this.toolStripMenuItem_Font.Size = new System.Drawing.Size(208, 22);
			this.toolStripMenuItem_Font.Text = "フォントの変更(&F)";
			this.toolStripMenuItem_Font.Click += new System.EventHandler(this.toolStripMenuItem_Font_Click);
			// 
			// toolStripSeparator9
			// 
			this.toolStripSeparator9.Name = "toolStripSeparator9";
			this.toolStripSeparator9.Size = new System.Drawing.Size(205, 6);
			// 
			// toolStripMenuItem_Main_GeterEdit
			// 
			this.toolStripMenuItem_Main_GeterEdit.Name = "toolStripMenuItem_Main_GeterEdit";
			this.toolStripMenuItem_Main_GeterEdit.Size = new System.Drawing.Size(208, 22);
			this.toolStripMenuItem_Main_GeterEdit.Text = "局の情報取得先を設定(&S)";
			// 
			// toolStripMenuItem_Main_Edit
			// 
			this.toolStripMenuItem_Main_Edit.Name = "toolStripMenuItem_Main_Edit";
			this.toolStripMenuItem_Main_Edit.Size = new System.Drawing.Size(208, 22);
			this.toolStripMenuItem_Main_Edit.Text = "局の設定(&P)";
			// 
			// toolStripMenuItem_Main_Visible
			// 
			this.toolStripMenuItem_Main_Visible.Name = "toolStripMenuItem_Main_Visible";
			this.toolStripMenuItem_Main_Visible.Size = new System.Drawing.Size(208, 22);
			this.toolStripMenuItem_Main_Visible.Text = "表示非表示の設定(&V)";
			// 
			// toolStripSeparator8
			// 
			this.toolStripSeparator8.Name = "toolStripSeparator8";
			this.toolStripSeparator8.Size = new System.Drawing.Size(205, 6);
			// 
			// toolStripMenuItem_Main_Mode
			// 
			this.toolStripMenuItem_Main_Mode.Name = "toolStripMenuItem_Main_Mode";
			this.toolStripMenuItem_Main_Mode.Size = new System.Drawing.Size(208, 22);
			this.toolStripMenuItem_Main_Mode.Text = "番組表モードの一括設定(&Q)";
			// 
			// toolStripMenuItem_Main_Date
			// 
			this.toolStripMenuItem_Main_Date.Name = "toolStripMenuItem_Main_Date";
			this.toolStripMenuItem_Main_Date.Size = new System.Drawing.Size(208, 22);
			this.toolStripMenuItem_Main_Date.Text = "日付の切り替え(&D)";
			this.toolStripMenuItem_Main_Date.Click += new System.EventHandler(this.toolStripMenuItem_Main_Date_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(205, 6);
			// 
			// toolStripMenuItem_Main_Refresh
			// 
			this.toolStripMenuItem_Main_Refresh.Name = "toolStripMenuItem_Main_Refresh";
			this.toolStripMenuItem_Main_Refresh.Size = new System.Drawing.Size(208, 22);
			this.toolStripMenuItem_Main_Refresh.Text = "番組データの再取得(&R)";
			this.toolStripMenuItem_Main_Refresh.Click += new System.EventHandler(this.toolStripMenuItem_Main_Refresh_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripStatusLabel_ShowDate,
				this.toolStripStatusLabel_Mode,
				this.toolStripStatusLabel_ProgramName});
			this.statusStrip1.Location = new System.Drawing.Point(0, 339);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(505, 22);
			this.statusStrip1.TabIndex = 2;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel_ShowDate
			// 
			this.toolStripStatusLabel_ShowDate.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
			this.toolStripStatusLabel_ShowDate.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
			this.toolStripStatusLabel_ShowDate.Name = "toolStripStatusLabel_ShowDate";
			this.toolStripStatusLabel_ShowDate.Size = new System.Drawing.Size(93, 17);
			this.toolStripStatusLabel_ShowDate.Text = "0000年00月00日";
			// 
			// toolStripStatusLabel_Mode
			// 
			this.toolStripStatusLabel_Mode.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
			this.toolStripStatusLabel_Mode.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
			this.toolStripStatusLabel_Mode.Name = "toolStripStatusLabel_Mode";
			this.toolStripStatusLabel_Mode.Size = new System.Drawing.Size(4, 17);
			// 
			// toolStripStatusLabel_ProgramName
			// 
			this.toolStripStatusLabel_ProgramName.Name = "toolStripStatusLabel_ProgramName";
			this.toolStripStatusLabel_ProgramName.Size = new System.Drawing.Size(393, 17);
			this.toolStripStatusLabel_ProgramName.Spring = true;
			this.toolStripStatusLabel_ProgramName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripMenuItem_Page,
				this.toolStripMenuItem_MailCopy,
				this.toolStripSeparator2,
				this.toolStripMenuItem_TitleCopy,
				this.toolStripMenuItem_PersonalityCopy,
				this.toolStripMenuItem_TitlePersonalityCopy,
				this.toolStripMenuItem_GenreCopy,
				this.toolStripMenuItem_CommentCopy,
				this.toolStripSeparator4,
				this.toolStripMenuItem_Geter,
				this.toolStripMenuItem_Edit,
				this.toolStripMenuItem_Unvisible,
				this.toolStripMenuItem_GeterOption_Clear,
				this.toolStripSeparator1,
				this.toolStripMenuItem_SelectStationRefresh,
				this.toolStripSeparator5,
				this.toolStripMenuItem_ProgramList});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(226, 336);
			this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
			// 
			// toolStripMenuItem_Page
			// 
			this.toolStripMenuItem_Page.Name = "toolStripMenuItem_Page";
			this.toolStripMenuItem_Page.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_Page.Text = "ホームページ";
			this.toolStripMenuItem_Page.Click += new System.EventHandler(this.toolStripMenuItem_Page_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(222, 6);
			// 
			// toolStripMenuItem_TitleCopy
			// 
			this.toolStripMenuItem_TitleCopy.Name = "toolStripMenuItem_TitleCopy";
			this.toolStripMenuItem_TitleCopy.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_TitleCopy.Text = "番組名のコピー";
			this.toolStripMenuItem_TitleCopy.Click += new System.EventHandler(this.toolStripMenuItem_TitleCopy_Click);
			// 
			// toolStripMenuItem_PersonalityCopy
			// 
			this.toolStripMenuItem_PersonalityCopy.Name = "toolStripMenuItem_PersonalityCopy";
			this.toolStripMenuItem_PersonalityCopy.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_PersonalityCopy.Text = "パーソナリティ名のコピー";
			this.toolStripMenuItem_PersonalityCopy.Click += new System.EventHandler(this.toolStripMenuItem_PersonalityCopy_Click);
			// 
			// toolStripMenuItem_TitlePersonalityCopy
			// 
			this.toolStripMenuItem_TitlePersonalityCopy.Name = "toolStripMenuItem_TitlePersonalityCopy";
			this.toolStripMenuItem_TitlePersonalityCopy.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_TitlePersonalityCopy.Text = "番組名とパーソナリティ名のコピー";
			this.toolStripMenuItem_TitlePersonalityCopy.Click += new System.EventHandler(this.toolStripMenuItem_TitlePersonalityCopy_Click);
			// 
			// toolStripMenuItem_GenreCopy
			// 
			this.toolStripMenuItem_GenreCopy.Name = "toolStripMenuItem_GenreCopy";
			this.toolStripMenuItem_GenreCopy.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_GenreCopy.Text = "ジャンル名のコピー";
			this.toolStripMenuItem_GenreCopy.Click += new System.EventHandler(this.toolStripMenuItem_GenreCopy_Click);
			// 
			// toolStripMenuItem_CommentCopy
			// 
			this.toolStripMenuItem_CommentCopy.Name = "toolStripMenuItem_CommentCopy";
			this.toolStripMenuItem_CommentCopy.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_CommentCopy.Text = "コメントのコピー";
			this.toolStripMenuItem_CommentCopy.Click += new System.EventHandler(this.toolStripMenuItem_CommentCopy_Click);
			// 
			// toolStripMenuItem_MailCopy
			// 
			this.toolStripMenuItem_MailCopy.Name = "toolStripMenuItem_MailCopy";
			this.toolStripMenuItem_MailCopy.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_MailCopy.Text = "メール";
			this.toolStripMenuItem_MailCopy.Click += new System.EventHandler(this.toolStripMenuItem_MailCopy_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(222, 6);
			// 
			// toolStripMenuItem_Geter
			// 
			this.toolStripMenuItem_Geter.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripMenuItem_Geter_Clear,
				this.toolStripSeparator7});
			this.toolStripMenuItem_Geter.Name = "toolStripMenuItem_Geter";
			this.toolStripMenuItem_Geter.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_Geter.Text = "この局の情報取得先を設定";
			// 
			// toolStripMenuItem_Geter_Clear
			// 
			this.toolStripMenuItem_Geter_Clear.Name = "toolStripMenuItem_Geter_Clear";
			this.toolStripMenuItem_Geter_Clear.Size = new System.Drawing.Size(168, 22);
			this.toolStripMenuItem_Geter_Clear.Text = "取得先を設定しない";
			this.toolStripMenuItem_Geter_Clear.Click += new System.EventHandler(this.toolStripMenuItem_Geter_Clear_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new System.Drawing.Size(165, 6);
			// 
			// toolStripMenuItem_Edit
			// 
			this.toolStripMenuItem_Edit.Name = "toolStripMenuItem_Edit";
			this.toolStripMenuItem_Edit.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_Edit.Text = "この局の設定";
			this.toolStripMenuItem_Edit.Click += new System.EventHandler(this.toolStripMenuItem_Edit_Click);
			// 
			// toolStripMenuItem_Unvisible
			// 
			this.toolStripMenuItem_Unvisible.Name = "toolStripMenuItem_Unvisible";
			this.toolStripMenuItem_Unvisible.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_Unvisible.Text = "この局を非表示";
			this.toolStripMenuItem_Unvisible.Click += new System.EventHandler(this.toolStripMenuItem_Unvisible_Click);
			// 
			// toolStripMenuItem_GeterOption_Clear
			// 
			this.toolStripMenuItem_GeterOption_Clear.Name = "toolStripMenuItem_GeterOption_Clear";
			this.toolStripMenuItem_GeterOption_Clear.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_GeterOption_Clear.Text = "この局の設定のクリア";
			this.toolStripMenuItem_GeterOption_Clear.Click += new System.EventHandler(this.toolStripMenuItem_GeterOption_Clear_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(222, 6);
			// 
			// toolStripMenuItem_SelectStationRefresh
			// 
			this.toolStripMenuItem_SelectStationRefresh.Name = "toolStripMenuItem_SelectStationRefresh";
			this.toolStripMenuItem_SelectStationRefresh.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_SelectStationRefresh.Text = "この局の番組データ再取得";
			this.toolStripMenuItem_SelectStationRefresh.Click += new System.EventHandler(this.toolStripMenuItem_SelectStationRefresh_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(222, 6);
			// 
			// toolStripMenuItem_ProgramList
			// 
			this.toolStripMenuItem_ProgramList.Name = "toolStripMenuItem_ProgramList";
			this.toolStripMenuItem_ProgramList.Size = new System.Drawing.Size(225, 22);
			this.toolStripMenuItem_ProgramList.Text = "番組一覧";
			this.toolStripMenuItem_ProgramList.Click += new System.EventHandler(this.toolStripMenuItem_ProgramList_Click);
			// 
			// radioView1
			// 
			this.radioView1.BackColor = System.Drawing.Color.Gray;
			this.radioView1.ContextMenuStrip = this.contextMenuStrip1;
			this.radioView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.radioView1.DrawFreq = true;
			this.radioView1.ItemWidth = 80;
			this.radioView1.Location = new System.Drawing.Point(0, 24);
			this.radioView1.MinimumSize = new System.Drawing.Size(20, 20);
			this.radioView1.Name = "radioView1";
			this.radioView1.SelectedItem = null;
			this.radioView1.SelectedSchedule = null;
			this.radioView1.SelectedStation = null;
			this.radioView1.Size = new System.Drawing.Size(505, 315);
			this.radioView1.TabIndex = 3;
			this.radioView1.ViewDateTimeChanged += new System.EventHandler(this.radioView1_ViewDateTimeChanged);
			this.radioView1.MouseStationChanged += new System.EventHandler(this.radioView1_MouseStationChanged);
			this.radioView1.MouseItemChanged += new System.EventHandler(this.radioView1_MouseItemChanged);
			this.radioView1.MouseScheduleChanged += new System.EventHandler(this.radioView1_MouseScheduleChanged);
			this.radioView1.ViewMouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.radioView1_ViewMouseDoubleClick);
			this.radioView1.RadioProgramDoubleClick += new RadioProgramEventHandler(this.radioView1_RadioProgramDoubleClick);
			this.radioView1.RadioScheduleDoubleClick += new RadioScheduleEventHandler(this.radioView1_RadioScheduleDoubleClick);
			// 
			// RadioWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(505, 361);
			this.Controls.Add(this.radioView1);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "RadioWindow";
			this.Text = "番組表";
			this.Load += new System.EventHandler(this.RadioWindow_Load);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		#region コンストラクタ・デストラクタ

		/// <summary>
		/// RadioWindowクラスの新しいインスタンスを初期化します。
		/// </summary>
		public RadioWindow()
		{
			// Set before InitializeComponent so that, by default, a program double-click only
			// raises RadioProgramDoubleClick and performs no built-in action.
			this.DoubleClickAction = EnumDoubleClickAction.Non;
			InitializeComponent();
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// このウィンドウにホストされている番組表表示コントロールを取得します。
		/// </summary>
		public RadioView RadioView
		{
			get
			{
				// Returns the live control, so callers configure stations and other view settings
				// through it directly.
				return radioView1;
			}
		}

		/// <summary>
		/// 番組をダブルクリックしたときの動作を取得または設定します。
		/// </summary>
		[DefaultValue(EnumDoubleClickAction.Non)]
		public EnumDoubleClickAction DoubleClickAction { get; set; }

		/// <summary>
		/// 番組表モードメニュー項目のリストを取得します。
		/// </summary>
		public BindingList<RadioViewModeMenuItem> RadioViewModeMenuItems
		{
			get
			{
				// Returns the live list rather than a copy; the menus read it each time they open,
				// so an added or removed item shows up the next time a menu is shown.
				return _radioViewModeMenuItems;
			}
		}

		#endregion

		#region イベント

		/// <summary>
		/// ユーザーがラジオ番組をダブルクリックしたときに発生します。
		/// イベントハンドラを追加することで、ダブルクリックに対する動作を登録することが可能です。
		/// </summary>
		public event RadioProgramEventHandler RadioProgramDoubleClick;

		/// <summary>
		/// ユーザーがラジオ番組スケジュールをダブルクリックしたときに発生します。
		/// イベントハンドラを追加することで、ダブルクリックに対する動作を登録することが可能です。
		/// </summary>
		public event RadioScheduleEventHandler RadioScheduleDoubleClick;

		#endregion

		#region イベントハンドラ

		private void RadioWindow_Load(object sender, EventArgs e)
		{
			// Called with null arguments, which the handler ignores, so the date label is filled
			// in before any ViewDateTimeChanged event fires.
			radioView1_ViewDateTimeChanged(null, null);
			radioView1.Focus();
		}

		private void radioView1_ViewMouseDoubleClick(object sender, MouseEventArgs e)
		{

		}
		private void radioView1_RadioProgramDoubleClick(object sender, RadioProgramEventArgs e)
		{
			// Routed through OnRadioProgramDoubleClick so the configured DoubleClickAction runs
			// before subscribers are notified; a null Program there throws.
			OnRadioProgramDoubleClick(e.Program);
		}

		private void radioView1_RadioScheduleDoubleClick(object sender, RadioScheduleEventArgs e)
		{
			// A schedule double-click applies no DoubleClickAction and only raises the window's
			// event.
			OnRadioScheduleDoubleClick(e.Schedule);
		}

		private void radioView1_ViewDateTimeChanged(object sender, EventArgs e)
		{
			// The pattern pads month and day to two digits, giving the same width as the
			// placeholder text set in the designer.
			toolStripStatusLabel_ShowDate.Text = radioView1.ViewDateTime.ToString("yyyy年MM月dd日");
		}

		private void radioView1_MouseItemChanged(object sender, EventArgs e)
		{
			// Reuses the schedule handler because the label depends on both the mouse schedule and
			// the mouse item.
			radioView1_MouseScheduleChanged(sender, e);
		}

		private void radioView1_MouseScheduleChanged(object sender, EventArgs e)
		{
			// The schedule title takes priority over the item title, and the label is cleared when
			// the mouse is over neither.
			if (radioView1.MouseSchedule != null) toolStripStatusLabel_ProgramName.Text = radioView1.MouseSchedule.Title;
			else if (radioView1.MouseItem != null) toolStripStatusLabel_ProgramName.Text = radioView1.MouseItem.Title;
			else toolStripStatusLabel_ProgramName.Text = null;
		}

		private void radioView1_MouseStationChanged(object sender, EventArgs e)
		{
			// Gives "なし" when no station is under the mouse and the plugin Title when the
			// station's getter is a plugin. It gives "不明" otherwise, and that includes a station
			// with a null getter, because the `as` cast then yields null.
			string name = "なし";
			if (radioView1.MouseStation != null)
			{
				var geter = radioView1.MouseStation.Geter as IRadioProgramGeterPlugin;
				if (geter != null) name = geter.Title;
				else name = "不明";
			}
			toolStripStatusLabel_Mode.Text = name;
		}

		private void toolStripMenuItem_Print_Click(object sender, EventArgs e)
		{
			// Prints the view's print document, and only when the user confirms the dialog with
			// OK.
			PrintDialog dialog = new PrintDialog();
			dialog.Document = radioView1.GetPrintDocument();
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				dialog.Document.Print();
			}
		}

		private void toolStripMenuItem_PrintPreview_Click(object sender, EventArgs e)
		{
			PrintPreviewDialog dialog = new PrintPreviewDialog();
			dialog.Document = radioView1.GetPrintDocument();
			// Opens the preview with the same bounds as this window.
			dialog.Bounds = this.Bounds;
			dialog.ShowDialog(this);
		}

		private void toolStripMenuItem_Close_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Clears and rebuilds all four Tool submenus on every open, so they match the current
		/// stations and mode items without duplicating entries from earlier openings.
		/// </summary>
		private void toolStripMenuItem_Tool_DropDownOpening(object sender, EventArgs e)
		{
			// 番組表モード選択項目。
			toolStripMenuItem_Main_Mode.DropDownItems.Clear();
			// Disabled when the list is empty, so the user never sees an empty submenu.
			toolStripMenuItem_Main_Mode.Enabled = (this.RadioViewModeMenuItems.Count > 0);
			foreach (var item in this.RadioViewModeMenuItems)
			{
				ToolStripMenuItem item2 = new ToolStripMenuItem(item.Text);
				item2.ToolTipText = item.Comment;
				// Each entry's Tag holds the getter itself;
				// toolStripMenuItem_Mode_DropDownItem_Click casts it back and applies it to all
				// stations.
				item2.Tag = item.Getter;
				item2.Click += new EventHandler(toolStripMenuItem_Mode_DropDownItem_Click);
				toolStripMenuItem_Main_Mode.DropDownItems.Add(item2);
			}

			// 番組取得先選択項目。
			toolStripMenuItem_Main_GeterEdit.DropDownItems.Clear();
			// Each station gets a submenu whose Tag is the station. The click handler reaches that
			// station through OwnerItem.Tag of the clicked child.
			toolStripMenuItem_Main_GeterEdit.Enabled = (this.radioView1.Stations.Count > 0);
			foreach (var station in this.radioView1.Stations)
			{
				var sitem = new ToolStripMenuItem();
				sitem.Text = station.Title;
				sitem.Tag = station;
				this.toolStripMenuItem_Main_GeterEdit.DropDownItems.Add(sitem);

				// This entry has no Tag, so the handler's `as` cast yields null and the station's
				// getter is cleared.
				ToolStripItem item0 = new ToolStripMenuItem("取得先を設定しない");
				item0.Click += new EventHandler(toolStripMenuItem_Tool_GeterEdit_Click);
				sitem.DropDownItems.Add(item0);
				sitem.DropDownItems.Add(new ToolStripSeparator());

				foreach (var item in this.RadioViewModeMenuItems)
				{
					ToolStripMenuItem item2 = new ToolStripMenuItem(item.Text);
					item2.ToolTipText = item.Comment;
					item2.Tag = item.Getter;
					item2.Click += new EventHandler(toolStripMenuItem_Tool_GeterEdit_Click);
					sitem.DropDownItems.Add(item2);
				}
			}

			// 局情報編集項目。
			toolStripMenuItem_Main_Edit.DropDownItems.Clear();
			// Each entry is tagged with its station so the option editor opens for that station.
			toolStripMenuItem_Main_Edit.Enabled = (this.radioView1.Stations.Count > 0);
			foreach (var station in this.radioView1.Stations)
			{
				var item = new ToolStripMenuItem();
				item.Text = station.Title;
				item.Tag = station;
				item.Click += new EventHandler(toolStripMenuItem_Tool_Edit_Click);
				toolStripMenuItem_Main_Edit.DropDownItems.Add(item);
			}

			// 局情報表示項目。
			toolStripMenuItem_Main_Visible.DropDownItems.Clear();
			toolStripMenuItem_Main_Visible.Enabled = (this.radioView1.Stations.Count > 0);
			foreach (var station in this.radioView1.Stations)
			{
				var item = new ToolStripMenuItem();
				item.Text = station.Title;
				item.Tag = station;
				// The check mark shows visibility at the moment the menu opens; a click inverts
				// the station's Visible.
				item.Checked = station.Visible;
				item.Click += new EventHandler(toolStripMenuItem_Tool_Visible_Click);
				toolStripMenuItem_Main_Visible.DropDownItems.Add(item);
			}
		}

		private void toolStripMenuItem_Tool_GeterEdit_Click(object sender, EventArgs e)
		{
			// Relies on the clicked item sitting directly under a station-tagged item built in the
			// Tool menu's opening handler.
			var item2 = (ToolStripMenuItem)sender;
			var station = (DorteRa.Core.Radio.RadioView.RadioViewStation)item2.OwnerItem.Tag;
			IRadioProgramGeter getter = item2.Tag as IRadioProgramGeter;
			// Unlike the context-menu path, this only sets the getter and does not open the option
			// editor.
			station.Geter = getter;
		}

		private void toolStripMenuItem_Tool_Edit_Click(object sender, EventArgs e)
		{
			var item = (ToolStripMenuItem)sender;
			this.ShowGeterOption((DorteRa.Core.Radio.RadioView.RadioViewStation)item.Tag);
		}

		private void toolStripMenuItem_Tool_Visible_Click(object sender, EventArgs e)
		{
			var item = (ToolStripMenuItem)sender;
			var station = (DorteRa.Core.Radio.RadioView.RadioViewStation)item.Tag;
			station.Visible = !station.Visible;
		}

		private void toolStripMenuItem_Main_Refresh_Click(object sender, EventArgs e)
		{
			// Asks the view to fetch program data again for every station.
			this.radioView1.RegetProgramData();
		}

		private void toolStripMenuItem_Main_Date_Click(object sender, EventArgs e)
		{
			this.radioView1.ShowCalendar();
		}

		private void toolStripMenuItem_Mode_DropDownItem_Click(object sender, EventArgs e)
		{
			var item = (ToolStripMenuItem)sender;
			// Applies one getter to all stations through the view's AllSetRadioStation.
			radioView1.AllSetRadioStation((IRadioProgramGeter)item.Tag);
		}
		
		/// <summary>
		/// Enables each copy or open entry only when the matching field of SelectedItem is
		/// non-empty, and each station entry only when there is a SelectedStation. It then rebuilds
		/// the getter list and the three-day program list.
		/// </summary>
		private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
		{
			if (radioView1.SelectedItem != null)
			{
				toolStripMenuItem_Page.Enabled = !String.IsNullOrEmpty(radioView1.SelectedItem.URL);
				toolStripMenuItem_TitleCopy.Enabled = !String.IsNullOrEmpty(radioView1.SelectedItem.Title);
				toolStripMenuItem_PersonalityCopy.Enabled = !String.IsNullOrEmpty(radioView1.SelectedItem.Personality);
				toolStripMenuItem_CommentCopy.Enabled = !String.IsNullOrEmpty(radioView1.SelectedItem.Comment);
				toolStripMenuItem_TitlePersonalityCopy.Enabled = (!String.IsNullOrEmpty(radioView1.SelectedItem.Title) || !String.IsNullOrEmpty(radioView1.SelectedItem.Personality));
				toolStripMenuItem_GenreCopy.Enabled = !String.IsNullOrEmpty(radioView1.SelectedItem.Genre);
				toolStripMenuItem_MailCopy.Enabled = !String.IsNullOrEmpty(radioView1.SelectedItem.Mail);
			}
			else
			{
				toolStripMenuItem_Page.Enabled = false;
				toolStripMenuItem_TitleCopy.Enabled = false;
				toolStripMenuItem_PersonalityCopy.Enabled = false;
				toolStripMenuItem_CommentCopy.Enabled = false;
				toolStripMenuItem_GenreCopy.Enabled = false;
				toolStripMenuItem_TitlePersonalityCopy.Enabled = false;
				toolStripMenuItem_MailCopy.Enabled = false;
			}

			toolStripMenuItem_Geter.Enabled = (radioView1.SelectedStation != null);
			toolStripMenuItem_Edit.Enabled = (radioView1.SelectedStation != null);
			toolStripMenuItem_GeterOption_Clear.Enabled = (radioView1.SelectedStation != null);
			toolStripMenuItem_SelectStationRefresh.Enabled = (radioView1.SelectedStation != null);
			toolStripMenuItem_Unvisible.Enabled = (radioView1.SelectedStation != null);

			if (radioView1.SelectedStation != null)
			{
				// Keeps the first two fixed entries, the clear item and its separator, and removes
				// the getter entries added on the previous opening before adding them again.
				while (toolStripMenuItem_Geter.DropDownItems.Count > 2)
				{
					toolStripMenuItem_Geter.DropDownItems.RemoveAt(toolStripMenuItem_Geter.DropDownItems.Count - 1);
				}
				foreach (var item in _radioViewModeMenuItems)
				{
					ToolStripMenuItem titem = new ToolStripMenuItem();
					titem.Text = item.Text;
					titem.ToolTipText = item.Comment;
					// Here the Tag holds the whole mode item rather than only its getter, as the
					// Tool menu does; toolStripMenuItem_Geter_Item_Click reads Getter from it.
					titem.Tag = item;
					titem.Click += new EventHandler(toolStripMenuItem_Geter_Item_Click);
					toolStripMenuItem_Geter.DropDownItems.Add(titem);
					if (item.Getter != null && radioView1.SelectedStation.Geter != null)
					{
						// Matching is by runtime type, not by instance, so a station whose getter
						// is another instance of the same class still shows as checked. Two mode
						// items whose getters share a type are both checked.
						titem.Checked = (radioView1.SelectedStation.Geter.GetType() == item.Getter.GetType());
					}
				}
				// The clear entry is checked exactly when the station has no getter.
				toolStripMenuItem_Geter_Clear.Checked = (radioView1.SelectedStation.Geter == null);
			}

			// この局の番組一覧。
			toolStripMenuItem_ProgramList.Enabled = (radioView1.SelectedStation != null);
			toolStripMenuItem_ProgramList.DropDownItems.Clear();
			if (radioView1.SelectedStation != null)
			{
				// Three day entries, for the day before the view date, the view date and the day
				// after, each tagged with its DateTime. Their program entries are filled only when
				// the user opens one.
				ToolStripMenuItem[] dropItems = new ToolStripMenuItem[]
				{
					new ToolStripMenuItem() { Text = radioView1.ViewDate.AddDays(-1).ToShortDateString(), Tag = radioView1.ViewDate.AddDays(-1) },
					new ToolStripMenuItem() { Text = radioView1.ViewDate.ToShortDateString(), Tag = radioView1.ViewDate },
					new ToolStripMenuItem() { Text = radioView1.ViewDate.AddDays(1).ToShortDateString(), Tag = radioView1.ViewDate.AddDays(1) }
				};
				foreach (var item in dropItems) item.DropDownOpening += new EventHandler(toolStripMenuItem_ProgramList_Date_DropDownOpening);
				toolStripMenuItem_ProgramList.DropDownItems.AddRange(dropItems);
			}
		}

		private void toolStripMenuItem_ProgramList_Date_DropDownOpening(object sender, EventArgs e)
		{
			var titem = (ToolStripMenuItem)sender;
			// Filled only on the first open; the whole ProgramList submenu is rebuilt on each
			// context-menu opening, so the lists never carry over between openings.
			if (titem.DropDownItems.Count == 0)
			{
				if (titem.Tag != null && radioView1.SelectedStation != null)
				{
					DateTime date = (DateTime)titem.Tag;
					// Only programs whose Begin.Date equals the tagged date are listed, so a
					// program running past midnight appears under the day it starts.
					var list = radioView1.GetPrograms(radioView1.SelectedStation);
					foreach (var item in list)
					{
						if (item.Begin.Date == date)
						{
							ToolStripMenuItem titem2 = new ToolStripMenuItem();
							// Produces text such as "05:00～06:30 " followed by the title.
							titem2.Text = String.Format("{0}～{1} {2}", item.Begin.ToString("HH:mm"), item.End.ToString("HH:mm"), item.Title);
							titem2.ToolTipText = RadioView.CreateProgramToolTipText(item, radioView1.SelectedStation);
							titem2.Tag = item;
							titem2.Click += new EventHandler(toolStripMenuItem_ProgramList_Program_Click);
							titem.DropDownItems.Add(titem2);
						}
					}
				}
			}
		}

		private void toolStripMenuItem_ProgramList_Program_Click(object sender, EventArgs e)
		{
			var titem = (ToolStripMenuItem)sender;
			// Clicking a listed program counts as a double-click on it: the DoubleClickAction runs
			// and RadioProgramDoubleClick is raised.
			OnRadioProgramDoubleClick((RadioProgram)titem.Tag);
		}
		
		private void toolStripMenuItem_Page_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedItem != null)
			{
				OpenRadioProgramPage(radioView1.SelectedItem);
			}
		}

		private void toolStripMenuItem_TitleCopy_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedItem != null)
			{
				if (!String.IsNullOrEmpty(radioView1.SelectedItem.Title))
					Clipboard.SetText(radioView1.SelectedItem.Title);
			}
		}

		private void toolStripMenuItem_PersonalityCopy_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedItem != null)
			{
				if (!String.IsNullOrEmpty(radioView1.SelectedItem.Personality))
					Clipboard.SetText(radioView1.SelectedItem.Personality);
			}
		}

		/// <summary>
		/// Copies "Title:Personality", or the title alone when there is no personality. Nothing is
		/// copied when the title is empty.
		/// </summary>
		private void toolStripMenuItem_TitlePersonalityCopy_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedItem != null)
			{
				if (!String.IsNullOrEmpty(radioView1.SelectedItem.Title))
				{
					StringBuilder text = new StringBuilder();
					text.Append(radioView1.SelectedItem.Title);
					if (!String.IsNullOrEmpty(radioView1.SelectedItem.Personality))
					{
						text.Append(":");
						text.Append(radioView1.SelectedItem.Personality);
					}
					Clipboard.SetText(text.ToString());
				}
			}
		}

		private void toolStripMenuItem_GenreCopy_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedItem != null)
			{
				if (!String.IsNullOrEmpty(radioView1.SelectedItem.Genre))
					Clipboard.SetText(radioView1.SelectedItem.Genre);
			}
		}

		private void toolStripMenuItem_CommentCopy_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedItem != null)
			{
				if (!String.IsNullOrEmpty(radioView1.SelectedItem.Comment))
					Clipboard.SetText(radioView1.SelectedItem.Comment);
			}
		}

		private void toolStripMenuItem_MailCopy_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedItem != null)
			{
				// Opens a mail link for the selected program through OpenRadioMail.
				OpenRadioMail(radioView1.SelectedItem);
			}
		}

		private void toolStripMenuItem_SelectStationRefresh_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedStation != null)
			{
				// 選択中の局の番組表を再取得。
				radioView1.RegetProgramData(radioView1.SelectedStation);
			}
		}

		private void toolStripMenuItem_Edit_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedStation != null)
			{
				this.ShowGeterOption(radioView1.SelectedStation);
			}
		}

		private void toolStripMenuItem_Unvisible_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedStation != null)
			{
				// A hidden station can be shown again from the Tool menu's visibility list.
				radioView1.SelectedStation.Visible = false;
			}
		}

		private void toolStripMenuItem_GeterOption_Clear_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedStation != null)
			{
				// Clears only the station's options and keeps its getter.
				radioView1.SelectedStation.Option = null;
			}
		}

		private void toolStripMenuItem_Geter_Clear_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedStation != null)
			{
				// Clears the getter, so the status label shows "不明" for this station.
				radioView1.SelectedStation.Geter = null;
			}
		}

		private void toolStripMenuItem_Geter_Item_Click(object sender, EventArgs e)
		{
			if (radioView1.SelectedStation != null)
			{
				var item = (ToolStripMenuItem)sender;
				// Sets the new getter and opens its option editor at once. The editor receives the
				// Option left over from the previous getter.
				radioView1.SelectedStation.Geter = ((RadioViewModeMenuItem)item.Tag).Getter;
				ShowGeterOption(radioView1.SelectedStation);
			}
		}

		private void toolStripMenuItem_ProgramList_Click(object sender, EventArgs e)
		{

		}

		#endregion
		
		#region ユーザー定義メソッド

		/// <summary>
		/// 指定した局の取得先に応じたオプション設定画面を表示します。
		/// </summary>
		private void ShowGeterOption(DorteRa.Core.Radio.RadioView.RadioViewStation station)
		{
			// Throws on a null station and does nothing when the station has no getter. The value
			// returned by EditRadioStation replaces Option, whatever the user did in the editor.
			if (station == null)
				throw new ArgumentNullException("station");
			var geter = station.Geter;
			if (geter != null)
			{
				station.Option = geter.EditRadioStation(this, station.Option);
			}
		}

		/// <summary>
		/// RadioProgramDoubleClickイベントを発生させます。
		/// </summary>
		/// <param name="program">ダブルクリックした番組です。</param>
		private void OnRadioProgramDoubleClick(RadioProgram program)
		{
			if (program == null)
				throw new ArgumentNullException("program");

			// Non, or any value not listed here, performs no action, and the event below is raised
			// whatever the action.
			switch (DoubleClickAction)
			{
				case EnumDoubleClickAction.PageOpen:
					OpenRadioProgramPage(program);
					break;

				case EnumDoubleClickAction.TitleCopy:
					if (!String.IsNullOrEmpty(program.Title))
						Clipboard.SetText(program.Title);
					break;
			}
			// The event is raised only when there is at least one subscriber.
			if (this.RadioProgramDoubleClick != null)
				this.RadioProgramDoubleClick(this, new RadioProgramEventArgs(program));
		}

		/// <summary>
		/// RadioScheduleDoubleClickイベントを発生させます。
		/// </summary>
		/// <param name="schedule">ダブルクリックした番組スケジュールです。</param>
		private void OnRadioScheduleDoubleClick(RadioSchedule schedule)
		{
			// Throws on null before raising the event, the same rule the program path follows.
			if (schedule == null)
				throw new ArgumentNullException("schedule");
			if (this.RadioScheduleDoubleClick != null)
				this.RadioScheduleDoubleClick(this, new RadioScheduleEventArgs(schedule));
		}

		/// <summary>
		/// 指定した番組のホームページを規定のブラウザで開きます。
		/// </summary>
		/// <param name="program">ホームページを開きたい番組データです。</param>
		private void OpenRadioProgramPage(RadioProgram program)
		{
			if (program == null)
				throw new ArgumentNullException("program");
			try
			{
				Uri uri;
				// Opens only absolute http or https addresses; any other URL is ignored without a
				// message. Errors from Process.Start are shown in a message box instead of being
				// thrown.
				if (!String.IsNullOrEmpty(program.URL)
					&& Uri.TryCreate(program.URL, UriKind.Absolute, out uri)
					&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
					System.Diagnostics.Process.Start(uri.AbsoluteUri);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// 指定した番組表情報に指定された宛先にメールを送信します。
		/// </summary>
		/// <param name="program">宛先を含むラジオ番組情報です。</param>
		private void OpenRadioMail(RadioProgram program)
		{
			if (program == null)
				throw new ArgumentNullException("program");
			try
			{
				// The Mail value is appended to "mailto:" as it stands; an empty value does
				// nothing.
				if (!String.IsNullOrEmpty(program.Mail))
					System.Diagnostics.Process.Start("mailto:" + program.Mail);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void toolStripMenuItem_Font_Click(object sender, EventArgs e)
		{
			FontDialog dialog = new FontDialog();
			// The dialog starts from the view's current font, and the view changes only when the
			// user chooses OK.
			dialog.Font = this.radioView1.Font;
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				this.radioView1.Font = dialog.Font;
			}
		}

		#endregion

		#region 定数宣言

		/// <summary>
		/// 番組をダブルクリックしたときの動作を表します。
		/// </summary>
		public enum EnumDoubleClickAction
		{
			/// <summary>
			/// Matches the DefaultValue attribute and the value set in the constructor; it means no
			/// built-in action on double-click.
			/// </summary>
			Non,
			PageOpen,
			TitleCopy
		}

		#endregion
	}
}
