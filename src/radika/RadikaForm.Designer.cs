namespace radika
{
    partial class RadikaForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        private System.Windows.Forms.NotifyIcon notifyIcon_Main;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_NotifyIcon;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_NotifyIcon_Play;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_NotifyIcon_Rec;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator16;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_NotifyIcon_VolumeUp;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_NotifyIcon_VolumeDown;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_NotifyIcon_Mute;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator15;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_MainWindow;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ProgramWindow;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_NotifyIcon_Option;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_WebProgramView;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Notify_OpenSaveDirectory;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_NotifyIcon_Quit;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem ファイルFToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Quit;
        private System.Windows.Forms.ToolStripMenuItem ツールTToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Option;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Tuner;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_KeyBind;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_TopMost;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Rating;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CompleteAction;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CompleteAction_Non;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CompleteAction_Standby;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CompleteAction_Hibernation;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CompleteAction_Reboot;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CompleteAction_Shutdown;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CompleteAction_Close;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Device;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator27;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_InitializeWizard;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_StationUpdate;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_SuspendModeWizard;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_OpenSaveDirectory;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_UpdateSchedule;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CreateStartupShortcut;
        private System.Windows.Forms.ToolStripMenuItem ヘルプHToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Version;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton_AddSchedule;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_AddSchedule;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton toolStripButton_RadioView;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private DorteRa.Controls.ToolStripButtonEx toolStripButton_PlayStart;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator19;
        private System.Windows.Forms.ToolStripButton toolStripButton_RecordingAllStop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripButton toolStripButton_Equalizer;
        private DorteRa.Controls.ToolStripButtonEx toolStripButtonEx_Volume;
        private DorteRa.Controls.ToolStripTrackBar toolStripTrackBar_Volume;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripButton toolStripButton_radikoOpen;
        private System.Windows.Forms.ToolStripButton toolStripButton_Help;
        private DorteRa.Controls.ListViewEx listView_Stations;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_List;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_List_Play;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_List_Recording;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CrrentProgramOnesSchedule;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator20;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Jump;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_SendMail;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator25;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ProgramNameCopy;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_PersonalityCopy;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CommentCopy;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_URLCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_NewStaion;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_DeleteStation;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator24;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_StationSetImage;
        private System.Windows.Forms.Timer timer_Main;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_ConnectionCount;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_Sound;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_NextSchedule;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_Level;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_Feed;
        private DorteRa.Controls.ListViewEx listView_Task;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_Task;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Task_Play;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Task_Split;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Task_StopRecording;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator22;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Task_ClearTask;
        private System.Windows.Forms.Timer timer_Sub;
        private System.Windows.Forms.Timer timer_Level;
        private System.Windows.Forms.TabControl tabControl_Main;
        private System.Windows.Forms.TabPage tabPage_Station;
        private System.Windows.Forms.TabPage tabPage_Task;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private DorteRa.Controls.ListViewEx listView_Schedule;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_Schedule;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Schedule_New;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_STDSchedule_New;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator17;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Schedule_Enable;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Schedule_Edit;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Schedule_Delete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator23;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Schedule_PriorityUp;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Schedule_PriorityDown;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator26;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Schedule_CompleteClear;
        private DorteRa.Controls.ListViewEx listView_ScheduleInstance;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_ScheduleInstance;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ScheduleInstance_Extension;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ScheduleInstance_Extension_Input;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ScheduleInstance_Extension_5;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ScheduleInstance_Extension_10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator18;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ScheduleInstance_Shortening_5;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ScheduleInstance_Shortening_10;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ScheduleInstance_Cancel;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_Feed;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Feed_Copy;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Feed_URLCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStrip toolStrip_Player;
        private System.Windows.Forms.ToolStripButton toolStripButton_Player_Play;
        private System.Windows.Forms.ToolStripButton toolStripButton_Player_Stop;
        private System.Windows.Forms.ToolStripButton toolStripButton_Player_Pause;
        private System.Windows.Forms.ToolStripButton toolStripButton_Player_BackSkip;
        private System.Windows.Forms.ToolStripButton toolStripButton_Player_Skip;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripButton toolStripButton_Player_Rate;
        private DorteRa.Controls.ToolStripTrackBar toolStripTrackBar_Player_Rate;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator21;
        private System.Windows.Forms.ToolStripLabel toolStripLabel_Player_SeekBar;
        private DorteRa.Controls.ToolStripTrackBar toolStripTrackBar_Player_SeekBar;
    }
}
