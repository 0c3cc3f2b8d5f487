using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using DorteRa;
using DorteRa.Controls;

namespace radika
{
    public partial class RadikaForm : Form
    {
        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RadikaForm));
            this.notifyIcon_Main = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip_NotifyIcon = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_NotifyIcon_Play = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_NotifyIcon_Rec = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_NotifyIcon_VolumeUp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_NotifyIcon_VolumeDown = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_NotifyIcon_Mute = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_MainWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_ProgramWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_NotifyIcon_Option = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_WebProgramView = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Notify_OpenSaveDirectory = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_NotifyIcon_Quit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.ファイルFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Quit = new System.Windows.Forms.ToolStripMenuItem();
            this.ツールTToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Option = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Tuner = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_KeyBind = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_TopMost = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Rating = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_CompleteAction = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_CompleteAction_Non = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_CompleteAction_Standby = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_CompleteAction_Hibernation = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_CompleteAction_Reboot = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_CompleteAction_Shutdown = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_CompleteAction_Close = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Device = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator27 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_InitializeWizard = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_StationUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_SuspendModeWizard = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_OpenSaveDirectory = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_UpdateSchedule = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_CreateStartupShortcut = new System.Windows.Forms.ToolStripMenuItem();
            this.ヘルプHToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Version = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripDropDownButton_AddSchedule = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripMenuItem_AddSchedule = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_RadioView = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_PlayStart = new DorteRa.Controls.ToolStripButtonEx();
            this.toolStripSeparator19 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_RecordingAllStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_Equalizer = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonEx_Volume = new DorteRa.Controls.ToolStripButtonEx();
            this.toolStripTrackBar_Volume = new DorteRa.Controls.ToolStripTrackBar();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_radikoOpen = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_Help = new System.Windows.Forms.ToolStripButton();
            this.listView_Stations = new DorteRa.Controls.ListViewEx();
            this.contextMenuStrip_List = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_List_Play = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_List_Recording = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_CrrentProgramOnesSchedule = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator20 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_Jump = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_SendMail = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator25 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_ProgramNameCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_PersonalityCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_CommentCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_URLCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_NewStaion = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_DeleteStation = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator24 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_StationSetImage = new System.Windows.Forms.ToolStripMenuItem();
            this.timer_Main = new System.Windows.Forms.Timer(this.components);
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel_ConnectionCount = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_Sound = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_NextSchedule = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_Level = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_Feed = new System.Windows.Forms.ToolStripStatusLabel();
            this.listView_Task = new DorteRa.Controls.ListViewEx();
            this.contextMenuStrip_Task = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_Task_Play = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_Task_Split = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Task_StopRecording = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator22 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_Task_ClearTask = new System.Windows.Forms.ToolStripMenuItem();
            this.timer_Sub = new System.Windows.Forms.Timer(this.components);
            this.timer_Level = new System.Windows.Forms.Timer(this.components);
            this.tabControl_Main = new System.Windows.Forms.TabControl();
            this.tabPage_Station = new System.Windows.Forms.TabPage();
            this.tabPage_Task = new System.Windows.Forms.TabPage();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.listView_Schedule = new DorteRa.Controls.ListViewEx();
            this.contextMenuStrip_Schedule = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_Schedule_New = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_STDSchedule_New = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator17 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_Schedule_Enable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Schedule_Edit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Schedule_Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator23 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_Schedule_PriorityUp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Schedule_PriorityDown = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator26 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_Schedule_CompleteClear = new System.Windows.Forms.ToolStripMenuItem();
            this.listView_ScheduleInstance = new DorteRa.Controls.ListViewEx();
            this.contextMenuStrip_ScheduleInstance = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_ScheduleInstance_Extension = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_ScheduleInstance_Extension_Input = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_ScheduleInstance_Extension_5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_ScheduleInstance_Extension_10 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator18 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_ScheduleInstance_Shortening_5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_ScheduleInstance_Shortening_10 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_ScheduleInstance_Cancel = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip_Feed = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_Feed_Copy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Feed_URLCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.toolStrip_Player = new System.Windows.Forms.ToolStrip();
            this.toolStripButton_Player_Play = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_Player_Stop = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_Player_Pause = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_Player_BackSkip = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_Player_Skip = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_Player_Rate = new System.Windows.Forms.ToolStripButton();
            this.toolStripTrackBar_Player_Rate = new DorteRa.Controls.ToolStripTrackBar();
            this.toolStripSeparator21 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel_Player_SeekBar = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTrackBar_Player_SeekBar = new DorteRa.Controls.ToolStripTrackBar();

            this.contextMenuStrip_NotifyIcon.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.contextMenuStrip_List.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.contextMenuStrip_Task.SuspendLayout();
            this.tabControl_Main.SuspendLayout();
            this.tabPage_Station.SuspendLayout();
            this.tabPage_Task.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.contextMenuStrip_Schedule.SuspendLayout();
            this.contextMenuStrip_ScheduleInstance.SuspendLayout();
            this.contextMenuStrip_Feed.SuspendLayout();
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.toolStrip_Player.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon_Main
            // 
            this.notifyIcon_Main.ContextMenuStrip = this.contextMenuStrip_NotifyIcon;
            this.notifyIcon_Main.Text = "notifyIcon1";
            this.notifyIcon_Main.Visible = true;
            this.notifyIcon_Main.BalloonTipClicked += new System.EventHandler(this.notifyIcon_Main_BalloonTipClicked);
            this.notifyIcon_Main.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_Main_MouseDoubleClick);
            // 
            // contextMenuStrip_NotifyIcon
            // 
            this.contextMenuStrip_NotifyIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator10,
            this.toolStripMenuItem_NotifyIcon_Play,
            this.toolStripMenuItem_NotifyIcon_Rec,
            this.toolStripSeparator16,
            this.toolStripMenuItem_NotifyIcon_VolumeUp,
            this.toolStripMenuItem_NotifyIcon_VolumeDown,
            this.toolStripMenuItem_NotifyIcon_Mute,
            this.toolStripSeparator15,
            this.toolStripMenuItem_MainWindow,
            this.toolStripMenuItem_ProgramWindow,
            this.toolStripMenuItem_NotifyIcon_Option,
            this.toolStripMenuItem_WebProgramView,
            this.toolStripMenuItem_Notify_OpenSaveDirectory,
            this.toolStripSeparator1,
            this.toolStripMenuItem_NotifyIcon_Quit});
            this.contextMenuStrip_NotifyIcon.Name = "contextMenuStrip_NotifyIcon";
            this.contextMenuStrip_NotifyIcon.Size = new System.Drawing.Size(178, 270);
            this.contextMenuStrip_NotifyIcon.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.contextMenuStrip_NotifyIcon_Closed);
            this.contextMenuStrip_NotifyIcon.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_NotifyIcon_Opening);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(174, 6);
            // 
            // toolStripMenuItem_NotifyIcon_Play
            // 
            this.toolStripMenuItem_NotifyIcon_Play.Name = "toolStripMenuItem_NotifyIcon_Play";
            this.toolStripMenuItem_NotifyIcon_Play.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItem_NotifyIcon_Play.Text = "再生(&P)";
            this.toolStripMenuItem_NotifyIcon_Play.Click += new System.EventHandler(this.toolStripMenuItem_NotifyIcon_Play_Click);
            // 
            // toolStripMenuItem_NotifyIcon_Rec
            // 
            this.toolStripMenuItem_NotifyIcon_Rec.Name = "toolStripMenuItem_NotifyIcon_Rec";
            this.toolStripMenuItem_NotifyIcon_Rec.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItem_NotifyIcon_Rec.Text = "選択中の局を録音(&R)";
            this.toolStripMenuItem_NotifyIcon_Rec.Click += new System.EventHandler(this.toolStripMenuItem_NotifyIcon_Rec_Click);
            // 
            // toolStripSeparator16
            // 
            this.toolStripSeparator16.Name = "toolStripSeparator16";
            this.toolStripSeparator16.Size = new System.Drawing.Size(174, 6);
            // 
            // toolStripMenuItem_NotifyIcon_VolumeUp
            // 
            this.toolStripMenuItem_NotifyIcon_VolumeUp.Name = "toolStripMenuItem_NotifyIcon_VolumeUp";
            this.toolStripMenuItem_NotifyIcon_VolumeUp.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItem_NotifyIcon_VolumeUp.Text = "音量5%アップ(&U)";
            this.toolStripMenuItem_NotifyIcon_VolumeUp.Click += new System.EventHandler(this.toolStripMenuItem_NotifyIcon_VolumeUp_Click);
            // 
            // toolStripMenuItem_NotifyIcon_VolumeDown
            // 
            this.toolStripMenuItem_NotifyIcon_VolumeDown.Name = "toolStripMenuItem_NotifyIcon_VolumeDown";
            this.toolStripMenuItem_NotifyIcon_VolumeDown.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItem_NotifyIcon_VolumeDown.Text = "音量5%ダウン(&D)";
            this.toolStripMenuItem_NotifyIcon_VolumeDown.Click += new System.EventHandler(this.toolStripMenuItem_NotifyIcon_VolumeDown_Click);
            // 
            // toolStripMenuItem_NotifyIcon_Mute
            // 
            this.toolStripMenuItem_NotifyIcon_Mute.Name = "toolStripMenuItem_NotifyIcon_Mute";
            this.toolStripMenuItem_NotifyIcon_Mute.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItem_NotifyIcon_Mute.Text = "ミュート(&M)";
            this.toolStripMenuItem_NotifyIcon_Mute.Click += new System.EventHandler(this.toolStripMenuItem_NotifyIcon_Mute_Click);
            // 
            // toolStripSeparator15
            // 
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            this.toolStripSeparator15.Size = new System.Drawing.Size(174, 6);
            // 
            // toolStripMenuItem_MainWindow
            // 
            this.toolStripMenuItem_MainWindow.Name = "toolStripMenuItem_MainWindow";
            this.toolStripMenuItem_MainWindow.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItem_MainWindow.Text = "メインウィンドゥ(&S)";
            this.toolStripMenuItem_MainWindow.Click += new System.EventHandler(this.toolStripMenuItem_MainWindow_Click);
            // 
            // toolStripMenuItem_ProgramWindow
            // 
            this.toolStripMenuItem_ProgramWindow.Name = "toolStripMenuItem_ProgramWindow";
            this.toolStripMenuItem_ProgramWindow.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItem_ProgramWindow.Text = "番組表(&B)";
            this.toolStripMenuItem_ProgramWindow.Click += new System.EventHandler(this.toolStripMenuItem_ProgramWindow_Click);
            // 
            // toolStripMenuItem_NotifyIcon_Option
            // 
            this.toolStripMenuItem_NotifyIcon_Option.Name = "toolStripMenuItem_NotifyIcon_Option";
            this.toolStripMenuItem_NotifyIcon_Option.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItem_NotifyIcon_Option.Text = "オプション(&O)";
            this.toolStripMenuItem_NotifyIcon_Option.Click += new System.EventHandler(this.toolStripMenuItem_NotifyIcon_Option_Click);
            // 
            // toolStripMenuItem_WebProgramView
            // 
            this.toolStripMenuItem_WebProgramView.Name = "toolStripMenuItem_WebProgramView";
            this.toolStripMenuItem_WebProgramView.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItem_WebProgramView.Text = "Web番組表(&W)";
            this.toolStripMenuItem_WebProgramView.Click += new System.EventHandler(this.toolStripMenuItem_WebProgramView_Click);
            // 
            // toolStripMenuItem_Notify_OpenSaveDirectory
            // 
            this.toolStripMenuItem_Notify_OpenSaveDirectory.Name = "toolStripMenuItem_Notify_OpenSaveDirectory";
            this.toolStripMenuItem_Notify_OpenSaveDirectory.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItem_Notify_OpenSaveDirectory.Text = "保存フォルダ(&F)";
            this.toolStripMenuItem_Notify_OpenSaveDirectory.Click += new System.EventHandler(this.toolStripMenuItem_Notify_OpenSaveDirectory_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(174, 6);
            // 
            // toolStripMenuItem_NotifyIcon_Quit
            // 
            this.toolStripMenuItem_NotifyIcon_Quit.Name = "toolStripMenuItem_NotifyIcon_Quit";
            this.toolStripMenuItem_NotifyIcon_Quit.Size = new System.Drawing.Size(177, 22);
            this.toolStripMenuItem_NotifyIcon_Quit.Text = "終了(&X)";
            this.toolStripMenuItem_NotifyIcon_Quit.Click += new System.EventHandler(this.toolStripMenuItem_NotifyIcon_Quit_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ファイルFToolStripMenuItem,
            this.ツールTToolStripMenuItem,
            this.ヘルプHToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1039, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // ファイルFToolStripMenuItem
            // 
            this.ファイルFToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Quit});
            this.ファイルFToolStripMenuItem.Name = "ファイルFToolStripMenuItem";
            this.ファイルFToolStripMenuItem.Size = new System.Drawing.Size(66, 20);
            this.ファイルFToolStripMenuItem.Text = "ファイル(&F)";
            // 
            // toolStripMenuItem_Quit
            // 
            this.toolStripMenuItem_Quit.Name = "toolStripMenuItem_Quit";
            this.toolStripMenuItem_Quit.Size = new System.Drawing.Size(109, 22);
            this.toolStripMenuItem_Quit.Text = "終了(&X)";
            this.toolStripMenuItem_Quit.Click += new System.EventHandler(this.toolStripMenuItem_Quit_Click);
            // 
            // ツールTToolStripMenuItem
            // 
            this.ツールTToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Option,
            this.toolStripMenuItem_Tuner,
            this.toolStripMenuItem_KeyBind,
            this.toolStripMenuItem_TopMost,
            this.toolStripMenuItem_Rating,
            this.toolStripMenuItem_CompleteAction,
            this.toolStripMenuItem_Device,
            this.toolStripSeparator27,
            this.toolStripMenuItem_InitializeWizard,
            this.toolStripMenuItem_StationUpdate,
            this.toolStripMenuItem_SuspendModeWizard,
            this.toolStripSeparator6,
            this.toolStripMenuItem_OpenSaveDirectory,
            this.toolStripMenuItem_UpdateSchedule,
            this.toolStripSeparator3,
            this.toolStripMenuItem_CreateStartupShortcut});
            this.ツールTToolStripMenuItem.Name = "ツールTToolStripMenuItem";
            this.ツールTToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.ツールTToolStripMenuItem.Text = "ツール(&T)";
            this.ツールTToolStripMenuItem.DropDownOpening += new System.EventHandler(this.ツールTToolStripMenuItem_DropDownOpening);
            // 
            // toolStripMenuItem_Option
            // 
            this.toolStripMenuItem_Option.Name = "toolStripMenuItem_Option";
            this.toolStripMenuItem_Option.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_Option.Text = "オプション(&O)";
            this.toolStripMenuItem_Option.Click += new System.EventHandler(this.toolStripMenuItem_Option_Click);
            // 
            // toolStripMenuItem_Tuner
            // 
            this.toolStripMenuItem_Tuner.Name = "toolStripMenuItem_Tuner";
            this.toolStripMenuItem_Tuner.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_Tuner.Text = "チューナー(&T)";
            this.toolStripMenuItem_Tuner.Click += new System.EventHandler(this.toolStripMenuItem_Tuner_Click);
            // 
            // toolStripMenuItem_KeyBind
            // 
            this.toolStripMenuItem_KeyBind.Name = "toolStripMenuItem_KeyBind";
            this.toolStripMenuItem_KeyBind.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_KeyBind.Text = "キーバインド(&K)";
            this.toolStripMenuItem_KeyBind.Click += new System.EventHandler(this.toolStripMenuItem_KeyBind_Click);
            // 
            // toolStripMenuItem_TopMost
            // 
            this.toolStripMenuItem_TopMost.Name = "toolStripMenuItem_TopMost";
            this.toolStripMenuItem_TopMost.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_TopMost.Text = "常に手前に表示する(&T)";
            this.toolStripMenuItem_TopMost.Click += new System.EventHandler(this.toolStripMenuItem_TopMost_Click);
            // 
            // toolStripMenuItem_Rating
            // 
            this.toolStripMenuItem_Rating.Name = "toolStripMenuItem_Rating";
            this.toolStripMenuItem_Rating.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_Rating.Text = "聴取率情報を有効にする(&R)";
            this.toolStripMenuItem_Rating.Click += new System.EventHandler(this.toolStripMenuItem_Rating_Click);
            // 
            // toolStripMenuItem_CompleteAction
            // 
            this.toolStripMenuItem_CompleteAction.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_CompleteAction_Non,
            this.toolStripMenuItem_CompleteAction_Standby,
            this.toolStripMenuItem_CompleteAction_Hibernation,
            this.toolStripMenuItem_CompleteAction_Reboot,
            this.toolStripMenuItem_CompleteAction_Shutdown,
            this.toolStripMenuItem_CompleteAction_Close});
            this.toolStripMenuItem_CompleteAction.Name = "toolStripMenuItem_CompleteAction";
            this.toolStripMenuItem_CompleteAction.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_CompleteAction.Text = "スケジュール完了動作";
            this.toolStripMenuItem_CompleteAction.DropDownOpening += new System.EventHandler(this.toolStripMenuItem_CompleteAction_DropDownOpening);
            // 
            // toolStripMenuItem_CompleteAction_Non
            // 
            this.toolStripMenuItem_CompleteAction_Non.Name = "toolStripMenuItem_CompleteAction_Non";
            this.toolStripMenuItem_CompleteAction_Non.Size = new System.Drawing.Size(130, 22);
            this.toolStripMenuItem_CompleteAction_Non.Text = "何もしない";
            this.toolStripMenuItem_CompleteAction_Non.Click += new System.EventHandler(this.toolStripMenuItem_CompleteAction_Non_Click);
            // 
            // toolStripMenuItem_CompleteAction_Standby
            // 
            this.toolStripMenuItem_CompleteAction_Standby.Name = "toolStripMenuItem_CompleteAction_Standby";
            this.toolStripMenuItem_CompleteAction_Standby.Size = new System.Drawing.Size(130, 22);
            this.toolStripMenuItem_CompleteAction_Standby.Text = "スタンバイ";
            this.toolStripMenuItem_CompleteAction_Standby.Click += new System.EventHandler(this.toolStripMenuItem_CompleteAction_Standby_Click);
            // 
            // toolStripMenuItem_CompleteAction_Hibernation
            // 
            this.toolStripMenuItem_CompleteAction_Hibernation.Name = "toolStripMenuItem_CompleteAction_Hibernation";
            this.toolStripMenuItem_CompleteAction_Hibernation.Size = new System.Drawing.Size(130, 22);
            this.toolStripMenuItem_CompleteAction_Hibernation.Text = "休止状態";
            this.toolStripMenuItem_CompleteAction_Hibernation.Click += new System.EventHandler(this.toolStripMenuItem_CompleteAction_Hibernation_Click);
            // 
            // toolStripMenuItem_CompleteAction_Reboot
            // 
            this.toolStripMenuItem_CompleteAction_Reboot.Name = "toolStripMenuItem_CompleteAction_Reboot";
            this.toolStripMenuItem_CompleteAction_Reboot.Size = new System.Drawing.Size(130, 22);
            this.toolStripMenuItem_CompleteAction_Reboot.Text = "再起動";
            this.toolStripMenuItem_CompleteAction_Reboot.Click += new System.EventHandler(this.toolStripMenuItem_CompleteAction_Reboot_Click);
            // 
            // toolStripMenuItem_CompleteAction_Shutdown
            // 
            this.toolStripMenuItem_CompleteAction_Shutdown.Name = "toolStripMenuItem_CompleteAction_Shutdown";
            this.toolStripMenuItem_CompleteAction_Shutdown.Size = new System.Drawing.Size(130, 22);
            this.toolStripMenuItem_CompleteAction_Shutdown.Text = "シャットダウン";
            this.toolStripMenuItem_CompleteAction_Shutdown.Click += new System.EventHandler(this.toolStripMenuItem_CompleteAction_Shutdown_Click);
            // 
            // toolStripMenuItem_CompleteAction_Close
            // 
            this.toolStripMenuItem_CompleteAction_Close.Name = "toolStripMenuItem_CompleteAction_Close";
            this.toolStripMenuItem_CompleteAction_Close.Size = new System.Drawing.Size(130, 22);
            this.toolStripMenuItem_CompleteAction_Close.Text = "アプリ終了";
            this.toolStripMenuItem_CompleteAction_Close.Click += new System.EventHandler(this.toolStripMenuItem_CompleteAction_Close_Click);
            // 
            // toolStripMenuItem_Device
            // 
            this.toolStripMenuItem_Device.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
            this.toolStripMenuItem_Device.Name = "toolStripMenuItem_Device";
            this.toolStripMenuItem_Device.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_Device.Text = "再生デバイス(&P)";
            this.toolStripMenuItem_Device.DropDownOpening += new System.EventHandler(this.toolStripMenuItem_Device_DropDownOpening);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(168, 22);
            this.toolStripMenuItem1.Text = "toolStripMenuItem1";
            // 
            // toolStripSeparator27
            // 
            this.toolStripSeparator27.Name = "toolStripSeparator27";
            this.toolStripSeparator27.Size = new System.Drawing.Size(252, 6);
            // 
            // toolStripMenuItem_InitializeWizard
            // 
            this.toolStripMenuItem_InitializeWizard.Name = "toolStripMenuItem_InitializeWizard";
            this.toolStripMenuItem_InitializeWizard.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_InitializeWizard.Text = "初期設定ウィザード(&I)";
            this.toolStripMenuItem_InitializeWizard.Click += new System.EventHandler(this.toolStripMenuItem_InitializeWizard_Click);
            // 
            // toolStripMenuItem_StationUpdate
            // 
            this.toolStripMenuItem_StationUpdate.Name = "toolStripMenuItem_StationUpdate";
            this.toolStripMenuItem_StationUpdate.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_StationUpdate.Text = "ラジオ局設定ウィザード(&U)";
            this.toolStripMenuItem_StationUpdate.Click += new System.EventHandler(this.toolStripMenuItem_StationUpdate_Click);
            // 
            // toolStripMenuItem_SuspendModeWizard
            // 
            this.toolStripMenuItem_SuspendModeWizard.Name = "toolStripMenuItem_SuspendModeWizard";
            this.toolStripMenuItem_SuspendModeWizard.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_SuspendModeWizard.Text = "サスペンド移行モード設定ウィザード(&W)";
            this.toolStripMenuItem_SuspendModeWizard.Click += new System.EventHandler(this.toolStripMenuItem_SuspendModeWizard_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(252, 6);
            // 
            // toolStripMenuItem_OpenSaveDirectory
            // 
            this.toolStripMenuItem_OpenSaveDirectory.Name = "toolStripMenuItem_OpenSaveDirectory";
            this.toolStripMenuItem_OpenSaveDirectory.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_OpenSaveDirectory.Text = "保存フォルダを開く(&F)";
            this.toolStripMenuItem_OpenSaveDirectory.Click += new System.EventHandler(this.toolStripMenuItem_OpenSaveDirectory_Click);
            // 
            // toolStripMenuItem_UpdateSchedule
            // 
            this.toolStripMenuItem_UpdateSchedule.Name = "toolStripMenuItem_UpdateSchedule";
            this.toolStripMenuItem_UpdateSchedule.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_UpdateSchedule.Text = "スケジュールを強制更新(&S)";
            this.toolStripMenuItem_UpdateSchedule.Click += new System.EventHandler(this.toolStripMenuItem_UpdateSchedule_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(252, 6);
            // 
            // toolStripMenuItem_CreateStartupShortcut
            // 
            this.toolStripMenuItem_CreateStartupShortcut.Name = "toolStripMenuItem_CreateStartupShortcut";
            this.toolStripMenuItem_CreateStartupShortcut.Size = new System.Drawing.Size(255, 22);
            this.toolStripMenuItem_CreateStartupShortcut.Text = "スタートアップにショートカットを作成(&C)";
            this.toolStripMenuItem_CreateStartupShortcut.Click += new System.EventHandler(this.toolStripMenuItem_CreateStartupShortcut_Click);
            // 
            // ヘルプHToolStripMenuItem
            // 
            this.ヘルプHToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Version});
            this.ヘルプHToolStripMenuItem.Name = "ヘルプHToolStripMenuItem";
            this.ヘルプHToolStripMenuItem.Size = new System.Drawing.Size(62, 20);
            this.ヘルプHToolStripMenuItem.Text = "ヘルプ(&H)";
            // 
            // toolStripMenuItem_Version
            // 
            this.toolStripMenuItem_Version.Name = "toolStripMenuItem_Version";
            this.toolStripMenuItem_Version.Size = new System.Drawing.Size(161, 22);
            this.toolStripMenuItem_Version.Text = "バージョン情報(&A)...";
            this.toolStripMenuItem_Version.Click += new System.EventHandler(this.toolStripMenuItem_Version_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripDropDownButton_AddSchedule,
            this.toolStripButton_RadioView,
            this.toolStripSeparator2,
            this.toolStripButton_PlayStart,
            this.toolStripSeparator19,
            this.toolStripButton_RecordingAllStop,
            this.toolStripSeparator12,
            this.toolStripButton_Equalizer,
            this.toolStripButtonEx_Volume,
            this.toolStripTrackBar_Volume,
            this.toolStripSeparator13,
            this.toolStripButton_radikoOpen,
            this.toolStripButton_Help});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1039, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripDropDownButton_AddSchedule
            // 
            this.toolStripDropDownButton_AddSchedule.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_AddSchedule,
            this.toolStripSeparator5});
            this.toolStripDropDownButton_AddSchedule.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton_AddSchedule.Image")));
            this.toolStripDropDownButton_AddSchedule.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButton_AddSchedule.Name = "toolStripDropDownButton_AddSchedule";
            this.toolStripDropDownButton_AddSchedule.Size = new System.Drawing.Size(124, 22);
            this.toolStripDropDownButton_AddSchedule.Text = "スケジュールの追加";
            this.toolStripDropDownButton_AddSchedule.DropDownOpening += new System.EventHandler(this.toolStripDropDownButton_AddSchedule_DropDownOpening);
            // 
            // toolStripMenuItem_AddSchedule
            // 
            this.toolStripMenuItem_AddSchedule.Name = "toolStripMenuItem_AddSchedule";
            this.toolStripMenuItem_AddSchedule.Size = new System.Drawing.Size(118, 22);
            this.toolStripMenuItem_AddSchedule.Text = "通常予約";
            this.toolStripMenuItem_AddSchedule.Click += new System.EventHandler(this.toolStripMenuItem_AddSchedule_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(115, 6);
            // 
            // toolStripButton_RadioView
            // 
            this.toolStripButton_RadioView.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_RadioView.Image")));
            this.toolStripButton_RadioView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_RadioView.Name = "toolStripButton_RadioView";
            this.toolStripButton_RadioView.Size = new System.Drawing.Size(61, 22);
            this.toolStripButton_RadioView.Text = "番組表";
            this.toolStripButton_RadioView.Click += new System.EventHandler(this.toolStripButton_RadioView_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_PlayStart
            // 
            this.toolStripButton_PlayStart.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_PlayStart.Image")));
            this.toolStripButton_PlayStart.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_PlayStart.Name = "toolStripButton_PlayStart";
            this.toolStripButton_PlayStart.Size = new System.Drawing.Size(49, 22);
            this.toolStripButton_PlayStart.Text = "再生";
            this.toolStripButton_PlayStart.Click += new System.EventHandler(this.toolStripButton_PlayStart_Click);
            // 
            // toolStripSeparator19
            // 
            this.toolStripSeparator19.Name = "toolStripSeparator19";
            this.toolStripSeparator19.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_RecordingAllStop
            // 
            this.toolStripButton_RecordingAllStop.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_RecordingAllStop.Image")));
            this.toolStripButton_RecordingAllStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_RecordingAllStop.Name = "toolStripButton_RecordingAllStop";
            this.toolStripButton_RecordingAllStop.Size = new System.Drawing.Size(104, 22);
            this.toolStripButton_RecordingAllStop.Text = "全ての録音停止";
            this.toolStripButton_RecordingAllStop.Click += new System.EventHandler(this.toolStripButton_RecordingAllStop_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_Equalizer
            // 
            this.toolStripButton_Equalizer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_Equalizer.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_Equalizer.Image")));
            this.toolStripButton_Equalizer.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Equalizer.Name = "toolStripButton_Equalizer";
            this.toolStripButton_Equalizer.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_Equalizer.Text = "イコライザ";
            this.toolStripButton_Equalizer.Click += new System.EventHandler(this.toolStripButton_Equalizer_Click);
            // 
            // toolStripButtonEx_Volume
            // 
            this.toolStripButtonEx_Volume.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonEx_Volume.Image")));
            this.toolStripButtonEx_Volume.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonEx_Volume.Name = "toolStripButtonEx_Volume";
            this.toolStripButtonEx_Volume.Size = new System.Drawing.Size(77, 22);
            this.toolStripButtonEx_Volume.Text = "音量 100%";
            this.toolStripButtonEx_Volume.Click += new System.EventHandler(this.toolStripButtonEx_Volume_Click);
            // 
            // toolStripTrackBar_Volume
            // 
            this.toolStripTrackBar_Volume.Name = "toolStripTrackBar_Volume";
            this.toolStripTrackBar_Volume.Size = new System.Drawing.Size(104, 22);
            this.toolStripTrackBar_Volume.Text = "toolStripTrackBar1";
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_radikoOpen
            // 
            this.toolStripButton_radikoOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_radikoOpen.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_radikoOpen.Image")));
            this.toolStripButton_radikoOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_radikoOpen.Name = "toolStripButton_radikoOpen";
            this.toolStripButton_radikoOpen.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_radikoOpen.Text = "radiko.jpを開く";
            this.toolStripButton_radikoOpen.Click += new System.EventHandler(this.toolStripButton_radikoOpen_Click);
            // 
            // toolStripButton_Help
            // 
            this.toolStripButton_Help.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_Help.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_Help.Image")));
            this.toolStripButton_Help.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Help.Name = "toolStripButton_Help";
            this.toolStripButton_Help.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_Help.Text = "ヘルプ(&L)";
            this.toolStripButton_Help.Click += new System.EventHandler(this.toolStripButton_Help_Click);
            // 
            // listView_Stations
            // 
            this.listView_Stations.AllowColumnReorder = true;
            this.listView_Stations.AutoColumnClickSort = false;
            this.listView_Stations.AutoSort = false;
            this.listView_Stations.ContextMenuStrip = this.contextMenuStrip_List;
            this.listView_Stations.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_Stations.DoubleBuffered = true;
            this.listView_Stations.EnableFilterColor = false;
            this.listView_Stations.FilterColor = System.Drawing.Color.Red;
            this.listView_Stations.FilterSubColor = System.Drawing.Color.Green;
            this.listView_Stations.FilterText = "";
            this.listView_Stations.FullRowSelect = true;
            this.listView_Stations.GridLines = true;
            this.listView_Stations.HideSelection = false;
            this.listView_Stations.Location = new System.Drawing.Point(3, 3);
            this.listView_Stations.Name = "listView_Stations";
            this.listView_Stations.Size = new System.Drawing.Size(1025, 372);
            this.listView_Stations.TabIndex = 3;
            this.listView_Stations.UseCompatibleStateImageBehavior = false;
            this.listView_Stations.View = System.Windows.Forms.View.Details;
            this.listView_Stations.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listView_Stations_AfterLabelEdit);
            this.listView_Stations.SelectedIndexChanged += new System.EventHandler(this.listView_Stations_SelectedIndexChanged);
            this.listView_Stations.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listView_Stations_MouseDoubleClick);
            this.listView_Stations.MouseHover += new System.EventHandler(this.listView_Stations_MouseHover);
            this.listView_Stations.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listView_Stations_MouseMove);
            // 
            // contextMenuStrip_List
            // 
            this.contextMenuStrip_List.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_List_Play,
            this.toolStripMenuItem_List_Recording,
            this.toolStripMenuItem_CrrentProgramOnesSchedule,
            this.toolStripSeparator20,
            this.toolStripMenuItem_Jump,
            this.toolStripMenuItem_SendMail,
            this.toolStripSeparator25,
            this.toolStripMenuItem_ProgramNameCopy,
            this.toolStripMenuItem_PersonalityCopy,
            this.toolStripMenuItem_CommentCopy,
            this.toolStripMenuItem_URLCopy,
            this.toolStripSeparator9,
            this.toolStripMenuItem_NewStaion,
            this.toolStripMenuItem_DeleteStation,
            this.toolStripSeparator24,
            this.toolStripMenuItem_StationSetImage});
            this.contextMenuStrip_List.Name = "contextMenuStrip_List";
            this.contextMenuStrip_List.Size = new System.Drawing.Size(201, 292);
            this.contextMenuStrip_List.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_List_Opening);
            // 
            // toolStripMenuItem_List_Play
            // 
            this.toolStripMenuItem_List_Play.Name = "toolStripMenuItem_List_Play";
            this.toolStripMenuItem_List_Play.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_List_Play.Text = "再生(&P)";
            this.toolStripMenuItem_List_Play.Click += new System.EventHandler(this.toolStripMenuItem_List_Play_Click);
            // 
            // toolStripMenuItem_List_Recording
            // 
            this.toolStripMenuItem_List_Recording.Name = "toolStripMenuItem_List_Recording";
            this.toolStripMenuItem_List_Recording.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_List_Recording.Text = "録音(&R)";
            this.toolStripMenuItem_List_Recording.Click += new System.EventHandler(this.toolStripMenuItem_List_Recording_Click);
            // 
            // toolStripMenuItem_CrrentProgramOnesSchedule
            // 
            this.toolStripMenuItem_CrrentProgramOnesSchedule.Name = "toolStripMenuItem_CrrentProgramOnesSchedule";
            this.toolStripMenuItem_CrrentProgramOnesSchedule.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_CrrentProgramOnesSchedule.Text = "現在の番組を予約録音(&S)";
            this.toolStripMenuItem_CrrentProgramOnesSchedule.Click += new System.EventHandler(this.toolStripMenuItem_CrrentProgramOnesSchedule_Click);
            // 
            // toolStripSeparator20
            // 
            this.toolStripSeparator20.Name = "toolStripSeparator20";
            this.toolStripSeparator20.Size = new System.Drawing.Size(197, 6);
            // 
            // toolStripMenuItem_Jump
            // 
            this.toolStripMenuItem_Jump.Name = "toolStripMenuItem_Jump";
            this.toolStripMenuItem_Jump.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_Jump.Text = "ホームページを開く(&H)";
            this.toolStripMenuItem_Jump.Click += new System.EventHandler(this.toolStripMenuItem_Jump_Click);
            // 
            // toolStripMenuItem_SendMail
            // 
            this.toolStripMenuItem_SendMail.Name = "toolStripMenuItem_SendMail";
            this.toolStripMenuItem_SendMail.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_SendMail.Text = "メールを送る(&M)";
            this.toolStripMenuItem_SendMail.Click += new System.EventHandler(this.toolStripMenuItem_SendMail_Click);
            // 
            // toolStripSeparator25
            // 
            this.toolStripSeparator25.Name = "toolStripSeparator25";
            this.toolStripSeparator25.Size = new System.Drawing.Size(197, 6);
            // 
            // toolStripMenuItem_ProgramNameCopy
            // 
            this.toolStripMenuItem_ProgramNameCopy.Name = "toolStripMenuItem_ProgramNameCopy";
            this.toolStripMenuItem_ProgramNameCopy.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_ProgramNameCopy.Text = "番組名のコピー(&T)";
            this.toolStripMenuItem_ProgramNameCopy.Click += new System.EventHandler(this.toolStripMenuItem_ProgramNameCopy_Click);
            // 
            // toolStripMenuItem_PersonalityCopy
            // 
            this.toolStripMenuItem_PersonalityCopy.Name = "toolStripMenuItem_PersonalityCopy";
            this.toolStripMenuItem_PersonalityCopy.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_PersonalityCopy.Text = "パーソナリティ名をコピー(&A)";
            this.toolStripMenuItem_PersonalityCopy.Click += new System.EventHandler(this.toolStripMenuItem_PersonalityCopy_Click);
            // 
            // toolStripMenuItem_CommentCopy
            // 
            this.toolStripMenuItem_CommentCopy.Name = "toolStripMenuItem_CommentCopy";
            this.toolStripMenuItem_CommentCopy.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_CommentCopy.Text = "コメントをコピー(&C)";
            this.toolStripMenuItem_CommentCopy.Click += new System.EventHandler(this.toolStripMenuItem_CommentCopy_Click);
            // 
            // toolStripMenuItem_URLCopy
            // 
            this.toolStripMenuItem_URLCopy.Name = "toolStripMenuItem_URLCopy";
            this.toolStripMenuItem_URLCopy.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_URLCopy.Text = "関連URLをコピー(&U)";
            this.toolStripMenuItem_URLCopy.Click += new System.EventHandler(this.toolStripMenuItem_URLCopy_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(197, 6);
            // 
            // toolStripMenuItem_NewStaion
            // 
            this.toolStripMenuItem_NewStaion.Name = "toolStripMenuItem_NewStaion";
            this.toolStripMenuItem_NewStaion.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_NewStaion.Text = "局の追加(&N)";
            this.toolStripMenuItem_NewStaion.Click += new System.EventHandler(this.toolStripMenuItem_NewStaion_Click);
            // 
            // toolStripMenuItem_DeleteStation
            // 
            this.toolStripMenuItem_DeleteStation.Name = "toolStripMenuItem_DeleteStation";
            this.toolStripMenuItem_DeleteStation.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_DeleteStation.Text = "局の削除(&D)";
            this.toolStripMenuItem_DeleteStation.Click += new System.EventHandler(this.toolStripMenuItem_DeleteStation_Click);
            // 
            // toolStripSeparator24
            // 
            this.toolStripSeparator24.Name = "toolStripSeparator24";
            this.toolStripSeparator24.Size = new System.Drawing.Size(197, 6);
            // 
            // toolStripMenuItem_StationSetImage
            // 
            this.toolStripMenuItem_StationSetImage.Name = "toolStripMenuItem_StationSetImage";
            this.toolStripMenuItem_StationSetImage.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItem_StationSetImage.Text = "画像の設定(&I)";
            this.toolStripMenuItem_StationSetImage.Click += new System.EventHandler(this.toolStripMenuItem_StationSetImage_Click);
            // 
            // timer_Main
            // 
            this.timer_Main.Tick += new System.EventHandler(this.timer_Main_Tick);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel_ConnectionCount,
            this.toolStripStatusLabel_Sound,
            this.toolStripStatusLabel_NextSchedule,
            this.toolStripStatusLabel_Level,
            this.toolStripStatusLabel_Feed});
            this.statusStrip1.Location = new System.Drawing.Point(0, 478);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1039, 22);
            this.statusStrip1.TabIndex = 4;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel_ConnectionCount
            // 
            this.toolStripStatusLabel_ConnectionCount.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabel_ConnectionCount.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.toolStripStatusLabel_ConnectionCount.Name = "toolStripStatusLabel_ConnectionCount";
            this.toolStripStatusLabel_ConnectionCount.Size = new System.Drawing.Size(61, 17);
            this.toolStripStatusLabel_ConnectionCount.Text = "接続数 00";
            // 
            // toolStripStatusLabel_Sound
            // 
            this.toolStripStatusLabel_Sound.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabel_Sound.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.toolStripStatusLabel_Sound.Name = "toolStripStatusLabel_Sound";
            this.toolStripStatusLabel_Sound.Size = new System.Drawing.Size(359, 17);
            this.toolStripStatusLabel_Sound.Text = "バッファリング 000% サイレント 00.00秒 接続試行 00回 速度 0000.00kbps";
            // 
            // toolStripStatusLabel_NextSchedule
            // 
            this.toolStripStatusLabel_NextSchedule.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabel_NextSchedule.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.toolStripStatusLabel_NextSchedule.Name = "toolStripStatusLabel_NextSchedule";
            this.toolStripStatusLabel_NextSchedule.Size = new System.Drawing.Size(155, 17);
            this.toolStripStatusLabel_NextSchedule.Text = "Next:0000/00/00(月)00:00:00";
            this.toolStripStatusLabel_NextSchedule.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusLabel_Level
            // 
            this.toolStripStatusLabel_Level.AutoSize = false;
            this.toolStripStatusLabel_Level.BackColor = System.Drawing.Color.Black;
            this.toolStripStatusLabel_Level.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.toolStripStatusLabel_Level.Name = "toolStripStatusLabel_Level";
            this.toolStripStatusLabel_Level.Size = new System.Drawing.Size(200, 17);
            this.toolStripStatusLabel_Level.Text = "toolStripStatusLabel1";
            this.toolStripStatusLabel_Level.Paint += new System.Windows.Forms.PaintEventHandler(this.toolStripStatusLabel_Level_Paint);
            // 
            // toolStripStatusLabel_Feed
            // 
            this.toolStripStatusLabel_Feed.BackColor = System.Drawing.SystemColors.Window;
            this.toolStripStatusLabel_Feed.Name = "toolStripStatusLabel_Feed";
            this.toolStripStatusLabel_Feed.Size = new System.Drawing.Size(0, 0);
            this.toolStripStatusLabel_Feed.Spring = true;
            this.toolStripStatusLabel_Feed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripStatusLabel_Feed.Click += new System.EventHandler(this.toolStripStatusLabel_Feed_Click);
            this.toolStripStatusLabel_Feed.MouseUp += new System.Windows.Forms.MouseEventHandler(this.toolStripStatusLabel_Feed_MouseUp);
            // 
            // listView_Task
            // 
            this.listView_Task.AllowColumnReorder = true;
            this.listView_Task.ContextMenuStrip = this.contextMenuStrip_Task;
            this.listView_Task.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_Task.DoubleBuffered = true;
            this.listView_Task.EnableFilterColor = false;
            this.listView_Task.FilterColor = System.Drawing.Color.Red;
            this.listView_Task.FilterSubColor = System.Drawing.Color.Green;
            this.listView_Task.FullRowSelect = true;
            this.listView_Task.GridLines = true;
            this.listView_Task.HideSelection = false;
            this.listView_Task.Location = new System.Drawing.Point(3, 3);
            this.listView_Task.Name = "listView_Task";
            this.listView_Task.Size = new System.Drawing.Size(821, 372);
            this.listView_Task.TabIndex = 0;
            this.listView_Task.UseCompatibleStateImageBehavior = false;
            this.listView_Task.View = System.Windows.Forms.View.Details;
            this.listView_Task.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listView_Task_MouseDoubleClick);
            // 
            // contextMenuStrip_Task
            // 
            this.contextMenuStrip_Task.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Task_Play,
            this.toolStripSeparator7,
            this.toolStripMenuItem_Task_Split,
            this.toolStripMenuItem_Task_StopRecording,
            this.toolStripSeparator22,
            this.toolStripMenuItem_Task_ClearTask});
            this.contextMenuStrip_Task.Name = "contextMenuStrip_List";
            this.contextMenuStrip_Task.Size = new System.Drawing.Size(170, 104);
            this.contextMenuStrip_Task.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Task_Opening);
            // 
            // toolStripMenuItem_Task_Play
            // 
            this.toolStripMenuItem_Task_Play.Enabled = false;
            this.toolStripMenuItem_Task_Play.Name = "toolStripMenuItem_Task_Play";
            this.toolStripMenuItem_Task_Play.Size = new System.Drawing.Size(169, 22);
            this.toolStripMenuItem_Task_Play.Text = "再生(&P)";
            this.toolStripMenuItem_Task_Play.Click += new System.EventHandler(this.toolStripMenuItem_Task_Play_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(166, 6);
            // 
            // toolStripMenuItem_Task_Split
            // 
            this.toolStripMenuItem_Task_Split.Name = "toolStripMenuItem_Task_Split";
            this.toolStripMenuItem_Task_Split.Size = new System.Drawing.Size(169, 22);
            this.toolStripMenuItem_Task_Split.Text = "ファイル分割(&B)";
            this.toolStripMenuItem_Task_Split.Click += new System.EventHandler(this.toolStripMenuItem_Task_Split_Click);
            // 
            // toolStripMenuItem_Task_StopRecording
            // 
            this.toolStripMenuItem_Task_StopRecording.Name = "toolStripMenuItem_Task_StopRecording";
            this.toolStripMenuItem_Task_StopRecording.Size = new System.Drawing.Size(169, 22);
            this.toolStripMenuItem_Task_StopRecording.Text = "録音停止(&S)";
            this.toolStripMenuItem_Task_StopRecording.Click += new System.EventHandler(this.toolStripMenuItem_Task_StopRecording_Click);
            // 
            // toolStripSeparator22
            // 
            this.toolStripSeparator22.Name = "toolStripSeparator22";
            this.toolStripSeparator22.Size = new System.Drawing.Size(166, 6);
            // 
            // toolStripMenuItem_Task_ClearTask
            // 
            this.toolStripMenuItem_Task_ClearTask.Name = "toolStripMenuItem_Task_ClearTask";
            this.toolStripMenuItem_Task_ClearTask.Size = new System.Drawing.Size(169, 22);
            this.toolStripMenuItem_Task_ClearTask.Text = "完了タスクのクリア(&C)";
            this.toolStripMenuItem_Task_ClearTask.Click += new System.EventHandler(this.toolStripMenuItem_Task_ClearTask_Click);
            // 
            // timer_Sub
            // 
            this.timer_Sub.Interval = 1000;
            this.timer_Sub.Tick += new System.EventHandler(this.timer_Sub_Tick);
            // 
            // timer_Level
            // 
            this.timer_Level.Interval = 500;
            this.timer_Level.Tick += new System.EventHandler(this.timer_Level_Tick);
            // 
            // tabControl_Main
            // 
            this.tabControl_Main.Controls.Add(this.tabPage_Station);
            this.tabControl_Main.Controls.Add(this.tabPage_Task);
            this.tabControl_Main.Controls.Add(this.tabPage1);
            this.tabControl_Main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl_Main.Location = new System.Drawing.Point(0, 0);
            this.tabControl_Main.Name = "tabControl_Main";
            this.tabControl_Main.SelectedIndex = 0;
            this.tabControl_Main.Size = new System.Drawing.Size(1039, 404);
            this.tabControl_Main.TabIndex = 5;
            this.tabControl_Main.SelectedIndexChanged += new System.EventHandler(this.tabControl_Main_SelectedIndexChanged);
            // 
            // tabPage_Station
            // 
            this.tabPage_Station.Controls.Add(this.listView_Stations);
            this.tabPage_Station.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Station.Name = "tabPage_Station";
            this.tabPage_Station.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_Station.Size = new System.Drawing.Size(1031, 378);
            this.tabPage_Station.TabIndex = 0;
            this.tabPage_Station.Text = "ラジオ局";
            this.tabPage_Station.UseVisualStyleBackColor = true;
            // 
            // tabPage_Task
            // 
            this.tabPage_Task.Controls.Add(this.listView_Task);
            this.tabPage_Task.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Task.Name = "tabPage_Task";
            this.tabPage_Task.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_Task.Size = new System.Drawing.Size(827, 378);
            this.tabPage_Task.TabIndex = 1;
            this.tabPage_Task.Text = "タスク";
            this.tabPage_Task.UseVisualStyleBackColor = true;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.splitContainer1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(827, 378);
            this.tabPage1.TabIndex = 2;
            this.tabPage1.Text = "予約";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(3, 3);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.listView_Schedule);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.listView_ScheduleInstance);
            this.splitContainer1.Size = new System.Drawing.Size(821, 372);
            this.splitContainer1.SplitterDistance = 395;
            this.splitContainer1.TabIndex = 5;
            // 
            // listView_Schedule
            // 
            this.listView_Schedule.AllowColumnReorder = true;
            this.listView_Schedule.ContextMenuStrip = this.contextMenuStrip_Schedule;
            this.listView_Schedule.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_Schedule.DoubleBuffered = true;
            this.listView_Schedule.EnableFilterColor = false;
            this.listView_Schedule.FilterColor = System.Drawing.Color.Red;
            this.listView_Schedule.FilterSubColor = System.Drawing.Color.Green;
            this.listView_Schedule.FullRowSelect = true;
            this.listView_Schedule.GridLines = true;
            this.listView_Schedule.HideSelection = false;
            this.listView_Schedule.Location = new System.Drawing.Point(0, 0);
            this.listView_Schedule.MultiSelect = false;
            this.listView_Schedule.Name = "listView_Schedule";
            this.listView_Schedule.ShowItemToolTips = true;
            this.listView_Schedule.Size = new System.Drawing.Size(391, 368);
            this.listView_Schedule.TabIndex = 4;
            this.listView_Schedule.UseCompatibleStateImageBehavior = false;
            this.listView_Schedule.View = System.Windows.Forms.View.Details;
            this.listView_Schedule.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listView_Schedule_AfterLabelEdit);
            this.listView_Schedule.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listView_Schedule_ItemCheck);
            this.listView_Schedule.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView_Schedule_ItemChecked);
            this.listView_Schedule.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listView_Schedule_ItemSelectionChanged);
            this.listView_Schedule.SelectedIndexChanged += new System.EventHandler(this.listView_Schedule_SelectedIndexChanged);
            this.listView_Schedule.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listView_Schedule_MouseClick);
            this.listView_Schedule.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listView_Schedule_MouseDoubleClick);
            // 
            // contextMenuStrip_Schedule
            // 
            this.contextMenuStrip_Schedule.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Schedule_New,
            this.toolStripSeparator17,
            this.toolStripMenuItem_Schedule_Enable,
            this.toolStripMenuItem_Schedule_Edit,
            this.toolStripMenuItem_Schedule_Delete,
            this.toolStripSeparator23,
            this.toolStripMenuItem_Schedule_PriorityUp,
            this.toolStripMenuItem_Schedule_PriorityDown,
            this.toolStripSeparator26,
            this.toolStripMenuItem_Schedule_CompleteClear});
            this.contextMenuStrip_Schedule.Name = "contextMenuStrip_List";
            this.contextMenuStrip_Schedule.Size = new System.Drawing.Size(233, 176);
            this.contextMenuStrip_Schedule.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Schedule_Opening);
            // 
            // toolStripMenuItem_Schedule_New
            // 
            this.toolStripMenuItem_Schedule_New.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_STDSchedule_New,
            this.toolStripSeparator4});
            this.toolStripMenuItem_Schedule_New.Name = "toolStripMenuItem_Schedule_New";
            this.toolStripMenuItem_Schedule_New.Size = new System.Drawing.Size(232, 22);
            this.toolStripMenuItem_Schedule_New.Text = "新規予約(&N)";
            this.toolStripMenuItem_Schedule_New.DropDownOpening += new System.EventHandler(this.toolStripMenuItem_Schedule_New_DropDownOpening);
            // 
            // toolStripMenuItem_STDSchedule_New
            // 
            this.toolStripMenuItem_STDSchedule_New.Name = "toolStripMenuItem_STDSchedule_New";
            this.toolStripMenuItem_STDSchedule_New.Size = new System.Drawing.Size(118, 22);
            this.toolStripMenuItem_STDSchedule_New.Text = "通常予約";
            this.toolStripMenuItem_STDSchedule_New.Click += new System.EventHandler(this.toolStripMenuItem_STDSchedule_New_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(115, 6);
            // 
            // toolStripSeparator17
            // 
            this.toolStripSeparator17.Name = "toolStripSeparator17";
            this.toolStripSeparator17.Size = new System.Drawing.Size(229, 6);
            // 
            // toolStripMenuItem_Schedule_Enable
            // 
            this.toolStripMenuItem_Schedule_Enable.Name = "toolStripMenuItem_Schedule_Enable";
            this.toolStripMenuItem_Schedule_Enable.Size = new System.Drawing.Size(232, 22);
            this.toolStripMenuItem_Schedule_Enable.Text = "有効無効(&S)";
            this.toolStripMenuItem_Schedule_Enable.Click += new System.EventHandler(this.toolStripMenuItem_Schedule_Enable_Click);
            // 
            // toolStripMenuItem_Schedule_Edit
            // 
            this.toolStripMenuItem_Schedule_Edit.Name = "toolStripMenuItem_Schedule_Edit";
            this.toolStripMenuItem_Schedule_Edit.Size = new System.Drawing.Size(232, 22);
            this.toolStripMenuItem_Schedule_Edit.Text = "編集(&E)";
            this.toolStripMenuItem_Schedule_Edit.Click += new System.EventHandler(this.toolStripMenuItem_Schedule_Edit_Click);
            // 
            // toolStripMenuItem_Schedule_Delete
            // 
            this.toolStripMenuItem_Schedule_Delete.Name = "toolStripMenuItem_Schedule_Delete";
            this.toolStripMenuItem_Schedule_Delete.Size = new System.Drawing.Size(232, 22);
            this.toolStripMenuItem_Schedule_Delete.Text = "削除(&R)";
            this.toolStripMenuItem_Schedule_Delete.Click += new System.EventHandler(this.toolStripMenuItem_Schedule_Delete_Click);
            // 
            // toolStripSeparator23
            // 
            this.toolStripSeparator23.Name = "toolStripSeparator23";
            this.toolStripSeparator23.Size = new System.Drawing.Size(229, 6);
            // 
            // toolStripMenuItem_Schedule_PriorityUp
            // 
            this.toolStripMenuItem_Schedule_PriorityUp.Name = "toolStripMenuItem_Schedule_PriorityUp";
            this.toolStripMenuItem_Schedule_PriorityUp.Size = new System.Drawing.Size(232, 22);
            this.toolStripMenuItem_Schedule_PriorityUp.Text = "優先度を上げる(&U)";
            this.toolStripMenuItem_Schedule_PriorityUp.Click += new System.EventHandler(this.toolStripMenuItem_Schedule_PriorityUp_Click);
            // 
            // toolStripMenuItem_Schedule_PriorityDown
            // 
            this.toolStripMenuItem_Schedule_PriorityDown.Name = "toolStripMenuItem_Schedule_PriorityDown";
            this.toolStripMenuItem_Schedule_PriorityDown.Size = new System.Drawing.Size(232, 22);
            this.toolStripMenuItem_Schedule_PriorityDown.Text = "優先度を下げる(&D)";
            this.toolStripMenuItem_Schedule_PriorityDown.Click += new System.EventHandler(this.toolStripMenuItem_Schedule_PriorityDown_Click);
            // 
            // toolStripSeparator26
            // 
            this.toolStripSeparator26.Name = "toolStripSeparator26";
            this.toolStripSeparator26.Size = new System.Drawing.Size(229, 6);
            // 
            // toolStripMenuItem_Schedule_CompleteClear
            // 
            this.toolStripMenuItem_Schedule_CompleteClear.Name = "toolStripMenuItem_Schedule_CompleteClear";
            this.toolStripMenuItem_Schedule_CompleteClear.Size = new System.Drawing.Size(232, 22);
            this.toolStripMenuItem_Schedule_CompleteClear.Text = "完了済みのスケジュールを削除(&C)";
            this.toolStripMenuItem_Schedule_CompleteClear.Click += new System.EventHandler(this.toolStripMenuItem_Schedule_CompleteClear_Click);
            // 
            // listView_ScheduleInstance
            // 
            this.listView_ScheduleInstance.AllowColumnReorder = true;
            this.listView_ScheduleInstance.ContextMenuStrip = this.contextMenuStrip_ScheduleInstance;
            this.listView_ScheduleInstance.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_ScheduleInstance.DoubleBuffered = true;
            this.listView_ScheduleInstance.EnableFilterColor = false;
            this.listView_ScheduleInstance.FilterColor = System.Drawing.Color.Red;
            this.listView_ScheduleInstance.FilterSubColor = System.Drawing.Color.Green;
            this.listView_ScheduleInstance.FullRowSelect = true;
            this.listView_ScheduleInstance.GridLines = true;
            this.listView_ScheduleInstance.HideSelection = false;
            this.listView_ScheduleInstance.LabelEdit = true;
            this.listView_ScheduleInstance.Location = new System.Drawing.Point(0, 0);
            this.listView_ScheduleInstance.Name = "listView_ScheduleInstance";
            this.listView_ScheduleInstance.ShowItemToolTips = true;
            this.listView_ScheduleInstance.Size = new System.Drawing.Size(418, 368);
            this.listView_ScheduleInstance.TabIndex = 5;
            this.listView_ScheduleInstance.UseCompatibleStateImageBehavior = false;
            this.listView_ScheduleInstance.View = System.Windows.Forms.View.Details;
            this.listView_ScheduleInstance.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView_ScheduleInstance_ItemChecked);
            this.listView_ScheduleInstance.DoubleClick += new System.EventHandler(this.listView_ScheduleInstance_DoubleClick);
            this.listView_ScheduleInstance.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listView_ScheduleInstance_MouseClick);
            // 
            // contextMenuStrip_ScheduleInstance
            // 
            this.contextMenuStrip_ScheduleInstance.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_ScheduleInstance_Extension,
            this.toolStripMenuItem_ScheduleInstance_Cancel});
            this.contextMenuStrip_ScheduleInstance.Name = "contextMenuStrip_List";
            this.contextMenuStrip_ScheduleInstance.Size = new System.Drawing.Size(139, 48);
            this.contextMenuStrip_ScheduleInstance.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_ScheduleInstance_Opening);
            // 
            // toolStripMenuItem_ScheduleInstance_Extension
            // 
            this.toolStripMenuItem_ScheduleInstance_Extension.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_ScheduleInstance_Extension_Input,
            this.toolStripSeparator14,
            this.toolStripMenuItem_ScheduleInstance_Extension_5,
            this.toolStripMenuItem_ScheduleInstance_Extension_10,
            this.toolStripSeparator18,
            this.toolStripMenuItem_ScheduleInstance_Shortening_5,
            this.toolStripMenuItem_ScheduleInstance_Shortening_10});
            this.toolStripMenuItem_ScheduleInstance_Extension.Name = "toolStripMenuItem_ScheduleInstance_Extension";
            this.toolStripMenuItem_ScheduleInstance_Extension.Size = new System.Drawing.Size(138, 22);
            this.toolStripMenuItem_ScheduleInstance_Extension.Text = "延長･短縮(&E)";
            this.toolStripMenuItem_ScheduleInstance_Extension.Click += new System.EventHandler(this.toolStripMenuItem_ScheduleInstance_Extension_Click);
            // 
            // toolStripMenuItem_ScheduleInstance_Extension_Input
            // 
            this.toolStripMenuItem_ScheduleInstance_Extension_Input.Name = "toolStripMenuItem_ScheduleInstance_Extension_Input";
            this.toolStripMenuItem_ScheduleInstance_Extension_Input.Size = new System.Drawing.Size(127, 22);
            this.toolStripMenuItem_ScheduleInstance_Extension_Input.Text = "分数を入力";
            this.toolStripMenuItem_ScheduleInstance_Extension_Input.Click += new System.EventHandler(this.toolStripMenuItem_ScheduleInstance_Extension_Input_Click);
            // 
            // toolStripSeparator14
            // 
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            this.toolStripSeparator14.Size = new System.Drawing.Size(124, 6);
            // 
            // toolStripMenuItem_ScheduleInstance_Extension_5
            // 
            this.toolStripMenuItem_ScheduleInstance_Extension_5.Name = "toolStripMenuItem_ScheduleInstance_Extension_5";
            this.toolStripMenuItem_ScheduleInstance_Extension_5.Size = new System.Drawing.Size(127, 22);
            this.toolStripMenuItem_ScheduleInstance_Extension_5.Text = "5分延長";
            this.toolStripMenuItem_ScheduleInstance_Extension_5.Click += new System.EventHandler(this.toolStripMenuItem_ScheduleInstance_Extension_5_Click);
            // 
            // toolStripMenuItem_ScheduleInstance_Extension_10
            // 
            this.toolStripMenuItem_ScheduleInstance_Extension_10.Name = "toolStripMenuItem_ScheduleInstance_Extension_10";
            this.toolStripMenuItem_ScheduleInstance_Extension_10.Size = new System.Drawing.Size(127, 22);
            this.toolStripMenuItem_ScheduleInstance_Extension_10.Text = "10分延長";
            this.toolStripMenuItem_ScheduleInstance_Extension_10.Click += new System.EventHandler(this.toolStripMenuItem_ScheduleInstance_Extension_10_Click);
            // 
            // toolStripSeparator18
            // 
            this.toolStripSeparator18.Name = "toolStripSeparator18";
            this.toolStripSeparator18.Size = new System.Drawing.Size(124, 6);
            // 
            // toolStripMenuItem_ScheduleInstance_Shortening_5
            // 
            this.toolStripMenuItem_ScheduleInstance_Shortening_5.Name = "toolStripMenuItem_ScheduleInstance_Shortening_5";
            this.toolStripMenuItem_ScheduleInstance_Shortening_5.Size = new System.Drawing.Size(127, 22);
            this.toolStripMenuItem_ScheduleInstance_Shortening_5.Text = "5分短縮";
            this.toolStripMenuItem_ScheduleInstance_Shortening_5.Click += new System.EventHandler(this.toolStripMenuItem_ScheduleInstance_Shortening_5_Click);
            // 
            // toolStripMenuItem_ScheduleInstance_Shortening_10
            // 
            this.toolStripMenuItem_ScheduleInstance_Shortening_10.Name = "toolStripMenuItem_ScheduleInstance_Shortening_10";
            this.toolStripMenuItem_ScheduleInstance_Shortening_10.Size = new System.Drawing.Size(127, 22);
            this.toolStripMenuItem_ScheduleInstance_Shortening_10.Text = "10分短縮";
            this.toolStripMenuItem_ScheduleInstance_Shortening_10.Click += new System.EventHandler(this.toolStripMenuItem_ScheduleInstance_Shortening_10_Click);
            // 
            // toolStripMenuItem_ScheduleInstance_Cancel
            // 
            this.toolStripMenuItem_ScheduleInstance_Cancel.Name = "toolStripMenuItem_ScheduleInstance_Cancel";
            this.toolStripMenuItem_ScheduleInstance_Cancel.Size = new System.Drawing.Size(138, 22);
            this.toolStripMenuItem_ScheduleInstance_Cancel.Text = "キャンセル(&C)";
            this.toolStripMenuItem_ScheduleInstance_Cancel.Click += new System.EventHandler(this.toolStripMenuItem_ScheduleInstance_Cancel_Click);
            // 
            // contextMenuStrip_Feed
            // 
            this.contextMenuStrip_Feed.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Feed_Copy,
            this.toolStripMenuItem_Feed_URLCopy,
            this.toolStripSeparator8});
            this.contextMenuStrip_Feed.Name = "contextMenuStrip_Feed";
            this.contextMenuStrip_Feed.Size = new System.Drawing.Size(159, 54);
            // 
            // toolStripMenuItem_Feed_Copy
            // 
            this.toolStripMenuItem_Feed_Copy.Name = "toolStripMenuItem_Feed_Copy";
            this.toolStripMenuItem_Feed_Copy.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem_Feed_Copy.Text = "テキストをコピー(&C)";
            this.toolStripMenuItem_Feed_Copy.Click += new System.EventHandler(this.toolStripMenuItem_Feed_Copy_Click);
            // 
            // toolStripMenuItem_Feed_URLCopy
            // 
            this.toolStripMenuItem_Feed_URLCopy.Name = "toolStripMenuItem_Feed_URLCopy";
            this.toolStripMenuItem_Feed_URLCopy.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem_Feed_URLCopy.Text = "URLをコピー(&U)";
            this.toolStripMenuItem_Feed_URLCopy.Click += new System.EventHandler(this.toolStripMenuItem_Feed_URLCopy_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(155, 6);
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.toolStrip_Player);
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.tabControl_Main);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(1039, 404);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 49);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(1039, 429);
            this.toolStripContainer1.TabIndex = 6;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStrip_Player
            // 
            this.toolStrip_Player.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip_Player.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_Player_Play,
            this.toolStripButton_Player_Stop,
            this.toolStripButton_Player_Pause,
            this.toolStripButton_Player_BackSkip,
            this.toolStripButton_Player_Skip,
            this.toolStripSeparator11,
            this.toolStripButton_Player_Rate,
            this.toolStripTrackBar_Player_Rate,
            this.toolStripSeparator21,
            this.toolStripLabel_Player_SeekBar,
            this.toolStripTrackBar_Player_SeekBar});
            this.toolStrip_Player.Location = new System.Drawing.Point(0, 0);
            this.toolStrip_Player.Name = "toolStrip_Player";
            this.toolStrip_Player.Size = new System.Drawing.Size(497, 25);
            this.toolStrip_Player.Stretch = true;
            this.toolStrip_Player.TabIndex = 0;
            this.toolStrip_Player.Visible = false;
            // 
            // toolStripButton_Player_Play
            // 
            this.toolStripButton_Player_Play.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_Player_Play.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_Player_Play.Image")));
            this.toolStripButton_Player_Play.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Player_Play.Name = "toolStripButton_Player_Play";
            this.toolStripButton_Player_Play.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_Player_Play.Text = "再生";
            this.toolStripButton_Player_Play.Click += new System.EventHandler(this.toolStripButton_Player_Play_Click);
            // 
            // toolStripButton_Player_Stop
            // 
            this.toolStripButton_Player_Stop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_Player_Stop.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_Player_Stop.Image")));
            this.toolStripButton_Player_Stop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Player_Stop.Name = "toolStripButton_Player_Stop";
            this.toolStripButton_Player_Stop.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_Player_Stop.Text = "停止";
            this.toolStripButton_Player_Stop.Click += new System.EventHandler(this.toolStripButton_Player_Stop_Click);
            // 
            // toolStripButton_Player_Pause
            // 
            this.toolStripButton_Player_Pause.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_Player_Pause.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_Player_Pause.Image")));
            this.toolStripButton_Player_Pause.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Player_Pause.Name = "toolStripButton_Player_Pause";
            this.toolStripButton_Player_Pause.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_Player_Pause.Text = "一時停止";
            this.toolStripButton_Player_Pause.Click += new System.EventHandler(this.toolStripButton_Player_Pause_Click);
            // 
            // toolStripButton_Player_BackSkip
            // 
            this.toolStripButton_Player_BackSkip.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_Player_BackSkip.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_Player_BackSkip.Image")));
            this.toolStripButton_Player_BackSkip.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Player_BackSkip.Name = "toolStripButton_Player_BackSkip";
            this.toolStripButton_Player_BackSkip.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_Player_BackSkip.Text = "スキップ(戻)";
            this.toolStripButton_Player_BackSkip.Click += new System.EventHandler(this.toolStripButton_Player_BackSkip_Click);
            // 
            // toolStripButton_Player_Skip
            // 
            this.toolStripButton_Player_Skip.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_Player_Skip.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_Player_Skip.Image")));
            this.toolStripButton_Player_Skip.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Player_Skip.Name = "toolStripButton_Player_Skip";
            this.toolStripButton_Player_Skip.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_Player_Skip.Text = "スキップ";
            this.toolStripButton_Player_Skip.Click += new System.EventHandler(this.toolStripButton_Player_Skip_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton_Player_Rate
            // 
            this.toolStripButton_Player_Rate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton_Player_Rate.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_Player_Rate.Image")));
            this.toolStripButton_Player_Rate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Player_Rate.Name = "toolStripButton_Player_Rate";
            this.toolStripButton_Player_Rate.Size = new System.Drawing.Size(61, 22);
            this.toolStripButton_Player_Rate.Text = "速度 100%";
            this.toolStripButton_Player_Rate.Click += new System.EventHandler(this.toolStripButton_Player_Rate_Click);
            // 
            // toolStripTrackBar_Player_Rate
            // 
            this.toolStripTrackBar_Player_Rate.Maximum = 200;
            this.toolStripTrackBar_Player_Rate.Minimum = 50;
            this.toolStripTrackBar_Player_Rate.Name = "toolStripTrackBar_Player_Rate";
            this.toolStripTrackBar_Player_Rate.Size = new System.Drawing.Size(104, 22);
            this.toolStripTrackBar_Player_Rate.Text = "toolStripTrackBar1";
            this.toolStripTrackBar_Player_Rate.Value = 100;
            this.toolStripTrackBar_Player_Rate.Click += new System.EventHandler(this.toolStripTrackBar_Player_Rate_Click);
            // 
            // toolStripSeparator21
            // 
            this.toolStripSeparator21.Name = "toolStripSeparator21";
            this.toolStripSeparator21.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel_Player_SeekBar
            // 
            this.toolStripLabel_Player_SeekBar.Name = "toolStripLabel_Player_SeekBar";
            this.toolStripLabel_Player_SeekBar.Size = new System.Drawing.Size(91, 22);
            this.toolStripLabel_Player_SeekBar.Text = "00:00:00/00:00:00";
            // 
            // toolStripTrackBar_Player_SeekBar
            // 
            this.toolStripTrackBar_Player_SeekBar.Maximum = 1000000000;
            this.toolStripTrackBar_Player_SeekBar.Name = "toolStripTrackBar_Player_SeekBar";
            this.toolStripTrackBar_Player_SeekBar.Size = new System.Drawing.Size(104, 22);
            this.toolStripTrackBar_Player_SeekBar.Spring = true;
            this.toolStripTrackBar_Player_SeekBar.Text = "toolStripTrackBar2";
            this.toolStripTrackBar_Player_SeekBar.KeyDown += new System.Windows.Forms.KeyEventHandler(this.toolStripTrackBar_Player_SeekBar_KeyDown);
            this.toolStripTrackBar_Player_SeekBar.KeyUp += new System.Windows.Forms.KeyEventHandler(this.toolStripTrackBar_Player_SeekBar_KeyUp);
            this.toolStripTrackBar_Player_SeekBar.MouseDown += new System.Windows.Forms.MouseEventHandler(this.toolStripTrackBar_Player_SeekBar_MouseDown);
            this.toolStripTrackBar_Player_SeekBar.MouseUp += new System.Windows.Forms.MouseEventHandler(this.toolStripTrackBar_Player_SeekBar_MouseUp);
            // 
            // RadikaForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1039, 500);
            this.Controls.Add(this.toolStripContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "RadikaForm";
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RadikaForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RadikaForm_FormClosed);
            this.Load += new System.EventHandler(this.RadikaForm_Load);
            this.Shown += new System.EventHandler(this.RadikaForm_Shown);
            this.Resize += new System.EventHandler(this.RadikaForm_Resize);
            this.contextMenuStrip_NotifyIcon.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.contextMenuStrip_List.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.contextMenuStrip_Task.ResumeLayout(false);
            this.tabControl_Main.ResumeLayout(false);
            this.tabPage_Station.ResumeLayout(false);
            this.tabPage_Task.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.contextMenuStrip_Schedule.ResumeLayout(false);
            this.contextMenuStrip_ScheduleInstance.ResumeLayout(false);
            this.contextMenuStrip_Feed.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.toolStrip_Player.ResumeLayout(false);
            this.toolStrip_Player.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
