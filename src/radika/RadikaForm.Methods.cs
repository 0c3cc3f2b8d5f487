/*
 * Methods of the main form that rebuild the two schedule list views from scheduler state, check
 * for a newer release on a pool thread, and open the settings and wizard dialogs. Playback,
 * volume, mute and station selection are passed to App, and bindings are refreshed after each
 * change. Each list refresh saves scroll position and selection, then refills the list under the
 * scheduler lock and each item's own lock, then restores both. Refreshing the schedule list also
 * rebuilds the instance list for the first selected schedule. The station update runs a worker
 * dialog that finds the area ID if none is given and then parses the area's station list XML.
 * Schedule creation and editing add the edit dialog's result to Scheduler.Items under SyncRoot.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Web;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using radika.Properties;

using DorteRa;
using DorteRa.Core;
using DorteRa.Core.Radio;
using static DorteRa.Core.Radio.RadioView;
using DorteRa.Controls;
using DorteRa.RadikoClient;
using DorteRa.RadikoClient.Menu;
using DorteRa.Scheduler;

namespace radika{
	/// <summary>
	/// メインインターフェイス
	/// </summary>
	public partial class RadikaForm : Form{
		#region メソッド
		#region スケジュール リスト ビューの更新
		/// <summary>
		/// スケジュール リスト ビューを更新します。
		/// </summary>
		void UpdateScheduleListView(){
			// Scroll positions and selection are saved before the list is cleared so both can be
			// restored after the refill; the restore step multiplies the vertical value by the
			// first row's height to get pixels.
			int scrollVPos=GetScrollPos(listView_Schedule.Handle,ScrollBarKind.SB_VERT);
			int scrollHPos=GetScrollPos(listView_Schedule.Handle,ScrollBarKind.SB_HORZ);
			// Selection is kept as the RegisterSchedule objects stored in Tag, not as row indexes,
			// so it still matches after the rows are rebuilt.
			var selected=(from x in listView_Schedule.SelectedItems.OfType<ListViewItem>() select (RegisterSchedule)x.Tag).ToArray();
			
			// EndUpdate sits in finally, so redraw resumes even if building a row throws.
			this.listView_Schedule.BeginUpdate();
			try{
				this.listView_Schedule.Items.Clear();
				// The scheduler lock is held for the whole loop so Items cannot change
				// mid-enumeration; each schedule's SyncObject is then taken, always in this
				// scheduler-then-schedule order, which EditSchedule also uses.
				lock(App.Scheduler.SyncRoot){
					foreach(var reg in App.Scheduler.Items){
						lock(reg.SyncObject){
							var item=new ListViewItem();
							// A new ListViewItem has one subitem (its Text), so it is padded to
							// one subitem per column; with 8 columns, 7 are added, making indexes
							// 1 to 7 valid.
							while(this.listView_Schedule.Columns.Count>item.SubItems.Count){
								item.SubItems.Add(new ListViewItem.ListViewSubItem());
							}
							item.ImageIndex=(reg.Enabled?1:0);
							item.Text=reg.Name;
							
							// Negative values already print a minus sign, and "+00" adds an
							// explicit plus to the rest: 3 gives "+03", -3 gives "-03", 0 gives
							// "+00".
							if(reg.Priority<0){
								item.SubItems[1].Text=string.Format("{0:00}",reg.Priority);
							}else{
								item.SubItems[1].Text=string.Format("{0:+00}",reg.Priority);
							}
							
							{
								// The recording and playing check marks are set only when Tag is a
								// RadikaScheduleOption; otherwise those columns stay blank.
								var op=reg.Tag as RadikaScheduleOption;
								if(op!=null){
									item.SubItems[2].Text=op.IsRecording?"✓":"";
									item.SubItems[3].Text=op.IsPlaying?"✓":"";
								}
							}
							
							// The next-run column shows the earliest ScheduleTime among the
							// instances, or "empty" when there are none.
							if(reg.InstanceList.Count>0){
								item.SubItems[4].Text=reg.InstanceList.Min(x=>x.ScheduleTime).ToString("yyyy/MM/dd(ddd)HH:mm:ss");
							}else{
								item.SubItems[4].Text="empty";
							}
							// Active and total instance counts as two digits, for example 1 of 4
							// gives "01/04".
							item.SubItems[5].Text=string.Format("{0:d2}/{1:d2}",reg.ActiveInstanceCount,reg.InstanceCount);
							{
								// The type column shows the name of the plugin that handles
								// reg.Schedule, or "不明" when Plugins.Get finds none.
								var schedule=App.Scheduler.Plugins.Get(reg.Schedule);
								if(schedule!=null){
									item.SubItems[6].Text=schedule.Name;
								}else{
									item.SubItems[6].Text="不明";
								}
							}
							if(reg.IsUpdating){
								item.SubItems[7].Text="更新中…";
							}
							
							// Colour precedence: red if any instance is active, else blue if
							// instances exist, else gray if completed; otherwise the default
							// colour.
							if(reg.ActiveInstanceCount>0){
								item.ForeColor=Color.Red;
							}else if(reg.InstanceCount>0){
								item.ForeColor=Color.Blue;
							}else if(reg.Completed){
								item.ForeColor=Color.Gray;
							}
							
							this.listView_Schedule.Items.Add(item);
							// Only schedules that were selected before the refresh are selected
							// again; each one sets Focused, so focus ends on the last one.
							if(selected.Contains(reg)){
								item.Selected=true;
								item.Focused=true;
							}
							item.Tag=reg;
						}
					}
				}
			}finally{
				this.listView_Schedule.EndUpdate();
				// The first row's height is needed to turn the saved vertical position into
				// pixels, so scrolling is skipped on an empty list.
				if(this.listView_Schedule.Items.Count>0){
					listView_Schedule.Scroll(scrollHPos,scrollVPos*listView_Schedule.Items[0].Bounds.Height);
				}
			}
			// The instance list is rebuilt last so it follows the selection just restored.
			UpdateScheduleInstanceListView();
		}
		/// <summary>
		/// スケジュール実体リスト ビューを更新します。
		/// </summary>
		void UpdateScheduleInstanceListView(){
			// Only the first selected schedule is shown, since the loop breaks after one; with no
			// selection, null clears the instance list.
			var selection=(from x in listView_Schedule.SelectedItems.OfType<ListViewItem>() select (RegisterSchedule)x.Tag).ToArray();
			if(selection.Count()>0){
				foreach(var x in selection){
					UpdateScheduleInstanceListView(x);
					break;
				}
			}else{
				UpdateScheduleInstanceListView(null);
			}
		}
		/// <summary>
		/// スケジュール実体リスト ビューを更新します。
		/// </summary>
		/// <param name="reg">スケジュール</param>
		void UpdateScheduleInstanceListView(RegisterSchedule reg){
			// Same save, refill and restore steps as the schedule list, with selection matched on
			// ScheduleInstance objects.
			int scrollVPos=GetScrollPos(listView_ScheduleInstance.Handle,ScrollBarKind.SB_VERT);
			int scrollHPos=GetScrollPos(listView_ScheduleInstance.Handle,ScrollBarKind.SB_HORZ);
			var selected=(from x in listView_ScheduleInstance.SelectedItems.OfType<ListViewItem>() select (ScheduleInstance)x.Tag).ToArray();
			
			this.listView_ScheduleInstance.BeginUpdate();
			try{
				this.listView_ScheduleInstance.Items.Clear();
				// A null reg leaves the cleared list empty.
				if(reg!=null){
					lock(reg.SyncObject){
						foreach(var inst in reg.InstanceList){
							lock(inst.SyncObject){
								var item=new ListViewItem();
								while(this.listView_ScheduleInstance.Columns.Count>item.SubItems.Count){
									item.SubItems.Add(new ListViewItem.ListViewSubItem());
								}
								item.Text=inst.Name;
								item.ImageIndex=(inst.Enabled?1:0);
								// Each known state maps to a Japanese label and a colour; any
								// other state shows its enum name in the default colour.
								switch(inst.State){
								case ScheduleState.Standby:
									item.SubItems[1].Text="待機";
									break;
								case ScheduleState.ResumedSuspend:
									item.ForeColor=Color.Blue;
									item.SubItems[1].Text="準備中";
									break;
								case ScheduleState.Reserve:
									item.ForeColor=Color.Green;
									item.SubItems[1].Text="仮実行中";
									break;
								case ScheduleState.Running:
									item.ForeColor=Color.Red;
									item.SubItems[1].Text="実行中";
									break;
								case ScheduleState.Completed:
									item.ForeColor=Color.Gray;
									item.SubItems[1].Text="完了";
									break;
								default:
									item.SubItems[1].Text=inst.State+"";
									break;
								}
								// Remaining time is shown only for Reserve and Running. It is
								// CompleteTime minus now, built from the Hours, Minutes and
								// Seconds parts; 1h05m30s shows as 01:05:30.
								if(inst.State==ScheduleState.Reserve||inst.State==ScheduleState.Running){
									TimeSpan ts=inst.CompleteTime-DateTime.Now;
									item.SubItems[2].Text=string.Format("{0:d2}:{1:d2}:{2:d2}",ts.Hours,ts.Minutes,ts.Seconds);
								}
								item.SubItems[3].Text=inst.ScheduleTime.ToString("yyyy/MM/dd(ddd)HH:mm:ss");
								// The end column is ScheduleTime plus Length, so a 21:00 start
								// with a 1:30 length shows 22:30.
								item.SubItems[4].Text=(inst.ScheduleTime+inst.Length).ToString("yyyy/MM/dd(ddd)HH:mm:ss");
								item.SubItems[5].Text=string.Format("{0:d2}:{1:d2}:{2:d2}",inst.Length.Hours,inst.Length.Minutes,inst.Length.Seconds);
								this.listView_ScheduleInstance.Items.Add(item);
								if(selected.Contains(inst)){
									item.Selected=true;
									item.Focused=true;
								}
								item.Tag=inst;
							}
						}
					}
				}
			}finally{
				this.listView_ScheduleInstance.EndUpdate();
				if(this.listView_ScheduleInstance.Items.Count>0){
					listView_ScheduleInstance.Scroll(scrollHPos,scrollVPos*listView_ScheduleInstance.Items[0].Bounds.Height);
				}
			}
		}
		/// <summary>
		/// コントロール形式
		/// </summary>
		public enum ScrollBarKind:int{
			/// <summary>
			/// フォーム コントロール内で水平スクロール バーを表します。
			/// </summary>
			SB_HORZ=0,
			/// <summary>
			/// フォーム コントロール内で垂直スクロール バーを表します。
			/// </summary>
			SB_VERT=1,
			/// <summary>
			/// スクロール バー コントロールを表します。
			/// </summary>
			SB_CTL=2,
			/// <summary>
			/// 垂直および水平スクロール バーの両方を表します。
			/// </summary>
			SB_BOTH=3,
		}
		#endregion
		#region 新バージョンが公開されているかどうか調べる
		/// <summary>
		/// 新バージョンが公開されているかどうか調べる
		/// </summary>
		/// <returns>新バージョンがあったら true</returns>
		bool ShowUpdateNotify(){
			// _newVersion is set by the UpdateCheck worker; while it is empty, no balloon is shown
			// and false is returned.
			if(string.IsNullOrEmpty(_newVersion)){
				return false;
			}
			var str=new StringBuilder();
			str.Append("最新バージョン Ver ");
			str.Append(_newVersion);
			str.Append(" がリリースされています。\r\n");
			str.Append("アップデートすることをお勧めします。\r\n");
			// Each topic goes on its own line in 『』 brackets, after a blank line that follows the
			// advice text.
			foreach(var t in _newTopics){
				str.Append("\r\n『"+t+"』");
			}
			ShowBalloonTip(str.ToString());
			return true;
		}
		/// <summary>
		/// バージョンチェックを行います。
		/// </summary>
		void UpdateCheck(){
			//一日以上経過していなければ処理を行わない
			if((DateTime.Now-_lastUpdateCheck).TotalDays<1){
				// Checks run at most once per day. The timestamp is set before the request starts,
				// so a failed request also waits a day.
				return;
			}
			_lastUpdateCheck=DateTime.Now;
			
			//バージョンチェック
			ThreadPool.QueueUserWorkItem(arg=>{
				MethodInvoker method=null;
				try{
					// The fetched text is read as Shift_JIS: the first line is the version, and
					// the lines after it are topics until a blank line or the end. Any exception
					// is only written to the console, so a failed check gives no notice.
					using(var web=new WebClient())
					using(var st=web.OpenRead("http://author.example/soft/RadikaVer.txt"))
					using(var r=new StreamReader(st,Encoding.GetEncoding("Shift_JIS"))){
						//最初の行がバージョン情報
						var v=r.ReadLine();
						// A notice is prepared only when the running version compares as lower
						// than the fetched one.
						if(ApplicationMessage.ApplicationVersion.CompareTo(v)<0){
							//新規バージョンが存在する
							_newVersion=v;
							// Earlier topics are cleared so the lists from two checks do not mix.
							_newTopics.Clear();
							
							//次の空白の無い行が新バージョンのトピック
							while(true){
								var t=r.ReadLine();
								if(string.IsNullOrEmpty(t)){
									break;
								}
								_newTopics.Add(t.Trim());
							}
							
							if(method==null){
								method=delegate{
									ShowUpdateNotify();
								};
							}
							// This code runs on a pool thread, so the notice is marshalled to the
							// UI thread with BeginInvoke.
							BeginInvoke(method);
						}
					}
				}catch(Exception ex){
					Console.WriteLine(ex);
				}
			});
		}
		#endregion
		#region ウィザード
		/// <summary>
		/// ウィザード ダイアログで Radika を初期化します。
		/// </summary>
		void InitializeWizard(){
			var dialog=new WizardTest(new InitializeWizard_Start_Page(Settings,App));
			dialog.ShowDialog("Radika初期設定ウィザード",this);
		}
		/// <summary>
		/// ウィザード ダイアログでサスペンドモードの設定を行います。
		/// </summary>
		void SuspendModeWizard(){
			var dialog=new WizardTest(new WizardPanel2(Settings,App));
			dialog.ShowDialog("サスペンドモードの設定",this);
		}
		/// <summary>
		/// ウィザード ダイアログでラジオ局情報の更新を行います。
		/// </summary>
		void StationUpdate(){
			var page=new InitializeWizard_UpdateStation_Page(Settings,App);
			page.NextPage=false;
			var dialog=new WizardTest(page);
			dialog.ShowDialog("ラジオ局の設定",this);
		}
		/// <summary>
		/// ウィザード ダイアログで聴取率取得を行います。
		/// </summary>
		void ShowEnabledRatingUpdateDialog(){
			var page=new InitializeWizard_Rating_Page(Settings,App);
			page.NextPage=false;
			var dialog=new WizardTest(page);
			dialog.ShowDialog("聴取率情報表示の設定",this);
		}
		#endregion
		#region バインド
		/// <summary>
		/// バインディングを再度行います。
		/// </summary>
		void UpdateBinding(){
			// Re-reads every Binding on App's binding context so controls show values changed in
			// code; every playback, volume and mute method here calls it after changing App.
			BindingContext[App].Bindings.OfType<Binding>().ToList().ForEach(x=>x.ReadValue());
		}
		#endregion
		#region Radika オプションを表示
		/// <summary>
		/// Radika のオプションを表示します。
		/// </summary>
		void ShowOptionDialog(){
			var dialog=new OptionDialog(Settings,App);
			dialog.ShowDialog(this);
		}
		#endregion
		#region ヘルプを表示
		/// <summary>
		/// Radika のヘルプを表示します。
		/// </summary>
		void ShowHelp(){
			// Opens the help page through the shell; any failure to start it is ignored.
			try{
				//标准浏览器 URL
				Process.Start("http://author.example/article/171773343.html?1291437482");
			}catch{
			}
		}
		#endregion
		#region キー バインド ダイアログ ボックスを表示
		/// <summary>
		/// キー バインド ダイアログ ボックスを表示します。
		/// </summary>
		void ShowKeyBindDialog(){
			var dialog=new DorteRa.Core.KeyListenerEditDialog(_keyBindManager);
			dialog.ShowDialog(this);
		}
		#endregion
		#region チューナーのダイアログ ボックスを表示
		/// <summary>
		/// チューナーのダイアログ ボックスを表示します。
		/// </summary>
		void ShowTunerDialog(){
			var dialog=new TunerDialog(Settings,App);
			dialog.ShowDialog(this);
		}
		#endregion
		#region ラジオ局を選択 再生

		/// <summary>
		/// ラジオ局を切り替えを行います。
		/// </summary>
		/// <param name="next">次なら true, 前なら false</param>
		void SelectStationMove(bool next){
			RadikaStation select=null;
			lock(App.Stations){
				// With no stations nothing happens. Index wraps both ways: with 5 stations,
				// previous from 0 gives -1, then 4; next from 4 gives 5, then 0. An unlisted
				// SelectedStation starts at index 0 in either direction.
				if(App.Stations.Count==0)return;
				int index=App.Stations.IndexOf(App.SelectedStation);
				if(index<0){
					index=0;
				}else{
					index=next?index+1:index-1;
				}
				unchecked{
					while(index<0){
						index+=App.Stations.Count;
					}
					while(index>=App.Stations.Count){
						index-=App.Stations.Count;
					}
				}
				if(index>=0&&index<App.Stations.Count){
					select=App.Stations[index];
				}
			}
			SelectStation(select);
		}
		/// <summary>
		/// ラジオ局を切り替えます。
		/// </summary>
		/// <param name="st">ラジオ局</param>
		void SelectStation(RadikaStation st){
			// While playing, a switch restarts playback on the new station; otherwise only the
			// selection changes.
			if(App.IsPlaying){
				PlayStart(st);
			}else{
				App.SelectedStation=st;
			}
		}
		/// <summary>
		/// 選択されているラジオ局で再生を開始します。
		/// </summary>
		void SelectStationPlayStart(){
			// Only the first selected station is used; an empty selection does nothing.
			SelectedStations.Take(1).ToList().ForEach(x=>PlayStart(x));
		}
		/// <summary>
		/// 選択されているラジオ局のプレブューを切り替えます。
		/// </summary>
		void SelectStationTogglePlay(){
			SelectedStations.Take(1).ToList().ForEach(x=>TogglePlay(x));
		}
		/// <summary>
		/// プレビューを切り替えを行います。
		/// </summary>
		/// <param name="preview">プレビューなら true, 停止なら false</param>
		void Preview(bool preview){
			if(!preview){
				PlayStop();
			}else{
				PlayStart();
			}
		}
		/// <summary>
		/// ラジオ局にラジオを切り替えて、再生を開始します。
		/// </summary>
		/// <param name="st">ラジオ局</param>
		void PlayStart(RadikaStation st){
			App.PlayStart(st);
			UpdateBinding();
		}
		/// <summary>
		/// 選択されているラジオ局の再生を開始します。
		/// </summary>
		void PlayStart(){
			App.SelectedStationPlayStart();
			UpdateBinding();
		}
		/// <summary>
		/// 選択されているラジオ局に再生を停止します。
		/// </summary>
		void PlayStop(){
			App.PlayStop();
			UpdateBinding();
		}
		/// <summary>
		/// 選択されているラジオ局の再生を切り替えます。
		/// </summary>
		void TogglePlay(RadikaStation st){
			App.TogglePlay(st);
			UpdateBinding();
		}
		/// <summary>
		/// 選択されているラジオ局の再生を切り替えます。
		/// </summary>
		void TogglePlay(){
			App.TogglePlay();
			UpdateBinding();
		}
		/// <summary>
		/// 選択されているラジオ局で録音を開始します。
		/// </summary>
		void SelectedStationRecording(){
			var st=App.SelectedStation;
			if(st!=null){
				App.StartRecording(st);
			}
		}
		#endregion
		#region 録音を停止
		/// <summary>
		/// 録音をすべて停止します。
		/// </summary>
		/// <param name="info">確認メッセージを表示する場合は true, 表示しない場合は false</param>
		void RecordingAllStop(bool info){
			if(info){
				// Confirmation is asked only when info is true; Cancel leaves every recording
				// running.
				if(MessageBox.Show(this,"全ての録音を停止します。\r\nよろしいですか？",ApplicationMessage.ApplicationVersionTitle,MessageBoxButtons.OKCancel,MessageBoxIcon.Information)!=DialogResult.OK){
					return;
				}
			}
			// Each task is stopped while App.Tasks is locked.
			lock(App.Tasks){
				foreach(var t in App.Tasks){
					t.Stop();
				}
			}
		}
		/// <summary>
		/// 全接続を切断します。
		/// </summary>
		void ConnectionClose(){
			//ラジオの再生を停止します。
			App.PlayStop();
			//録音を全て停止
			App.RecordingAllStop();
			// Bindings are refreshed after both playback and recording are stopped.
			UpdateBinding();
		}
		#endregion
		#region 音量を上げる
		/// <summary>
		/// 音量を上げます。
		/// </summary>
		/// <param name="volume">上げる音量</param>
		void AddVolume(int volume){
			// The result is clamped to 0–100: 95+10 gives 100, 5-10 gives 0.
			int v=App.PlayVolume+volume;
			if(v>100){
				v=100;
			}else if(v<0){
				v=0;
			}
			App.PlayVolume=v;
			UpdateBinding();
		}
		#endregion
		#region ミュート
		/// <summary>
		/// ミュートを切り替えます。
		/// </summary>
		void ToggleMute(){
			App.PlayMute=!App.PlayMute;
			UpdateBinding();
		}
		/// <summary>
		/// ミュートを切り替えます。
		/// </summary>
		/// <param name="mute">ミュートにする場合は true, 解除する場合は false</param>
		void Mute(bool mute){
			// Bindings are refreshed only when the mute state actually changes.
			if(App.PlayMute!=mute){
				App.PlayMute=mute;
				UpdateBinding();
			}
		}
		#endregion
		#region ラジオ局
		/// <summary>
		/// 新しいラジオ局を作成します。
		/// </summary>
		void CreateNewStation(){
			var dialog=new StationDialog();
			if(dialog.ShowDialog(this)==DialogResult.OK){
				// The name check and the add happen under one lock on Stations; a duplicate name
				// throws RadikaFormException and nothing is added.
				var st=new RadikaStation(dialog.StationName,dialog.StationID);
				lock(App.Stations){
					if(App.Stations.Contains(st.Name)){
						throw new RadikaFormException("すでに同名のラジオ局が登録されています。");
					}
					App.Stations.Add(st);
				}
			}
		}
		/// <summary>
		/// ラジオ局を削除します。
		/// </summary>
		/// <param name="station">ラジオ局</param>
		void DeleteStation(RadikaStation station){
			if(station==null){
				throw new ArgumentNullException("station");
			}
			lock(App.Stations){
				App.Stations.Remove(station);
			}
		}
		/// <summary>
		/// ラジオ局更新ダイアログを表示します。
		/// </summary>
		/// <param name="window">親ウィンドウ</param>
		/// <param name="stationList">ラジオ局数</param>
		/// <param name="hukkou">福岡エリアの取得なら true, それ以外なら false</param>
		/// <param name="area">エリア</param>
		/// <returns>ダイアログ結果</returns>
		public static DialogResult ShowStationUpdateDialog(IWin32Window window,List<RadikoStation> stationList,bool hukkou,ref int area){
			// area is copied to a local because a ref parameter cannot be captured by an anonymous
			// method; it is written back only on OK.
			var dialog=new BackgroundWorkerDialog();
			int areaID=area;
			dialog.DoWork+=delegate(object sender,DoWorkEventArgs e){
				try{
					//area取得
					if(areaID<=0){
						dialog.ReportProgress(0,"エリアIDの取得開始");
						using(var web=new WebClient())
						using(var st=web.OpenRead("http://radiko.jp/area"))
						using(var r=new StreamReader(st)){
							//HTML 取得
							var html=r.ReadToEnd();
							if(!string.IsNullOrEmpty(html)){
								//クラス "JP{0}" から現在居る地方 ID(2桁)を取得
								var regex=new Regex("class=\\\"JP(\\d{1,2})\\\"");
								var m=regex.Match(html);
								if(m==null){
									throw new RadikaFormException("エリアIDを取得出来ませんでした。");
								}
								if(!int.TryParse(m.Groups[1].ToString(),out areaID)){
									throw new RadikaFormException("エリアIDを取得出来ませんでした。");
								}
								dialog.ReportProgress(0,string.Format("エリアIDの取得完了 JP{0}",areaID));
							}
						}
					}else{
						dialog.ReportProgress(0,string.Format("指定されたエリアID JP{0} 内のラジオ局取得",areaID));
					}
					//キャンセルされているかどうか調べる
					if(dialog.CancellationPending){
						e.Cancel=true;
						return;
					}
					
					//全ての局を取得
					var dictionary=new Dictionary<string,string[]>();
					dialog.ReportProgress(0,"エリア内ラジオ局の取得開始");
					using(var web=new WebClient()){
						var url="http://radiko.jp/v2/station/list/JP";
						// hukkou picks the other host; the area number and ".xml" are appended, so
						// area 13 requests .../JP13.xml.
						if(hukkou){
							url="http://fukkou.radiko.jp/v2/station/list/JP";
						}
						using(var st=web.OpenRead(url+areaID.ToString()+".xml"))
						using(var xml=new XmlTextReader(st)){
							// With no XmlResolver, external resources the document refers to are
							// not fetched.
							xml.XmlResolver=null;
							string id=null,name=null,imgURL=null;
							while(xml.Read()){
								//Element 開始
								if(xml.NodeType==XmlNodeType.Element){
									// A station start element resets all three fields so values do
									// not carry over between stations; each logo element
									// overwrites imgURL, so the last logo inside a station wins.
									switch(xml.Name){
									case "station":
										imgURL=null;
										name=null;
										id=null;
										break;
									case "name":
										//放送局名
										name=xml.ReadString();
										if(!string.IsNullOrEmpty(name)){
											dialog.ReportProgress(0,string.Format("ラジオ局名 {0}",name));
										}
										break;
									case "id":
										//放送局 ID
										id=xml.ReadString();
										if(!string.IsNullOrEmpty(id)){
											dialog.ReportProgress(0,string.Format("ラジオ局ID {0}",id));
										}
										break;
									case "logo_large":
										imgURL=xml.ReadString();
										//放送局 大画像
										break;
									case "logo_medium":
										imgURL=xml.ReadString();
										//放送局 中画像
										break;
									case "logo_small":
										imgURL=xml.ReadString();
										//放送局 小画像
										break;
									case "logo_xsmall":
										imgURL=xml.ReadString();
										//放送局 極小画像
										break;
									}
								//Element 終了
								}else if(xml.NodeType==XmlNodeType.EndElement){
									switch(xml.Name){
									case "station":
										//ラジオ局情報の終了
										if(!string.IsNullOrEmpty(name)&&!string.IsNullOrEmpty(id)){
											if(!dictionary.ContainsKey(id)){
												dictionary.Add(id,new string[]{name,imgURL});
											}
										}
										break;
									}
								}
								//キャンセルされているかどうか調べる
								if(dialog.CancellationPending){
									e.Cancel=true;
									return;
								}
							}
						}
					}
					dialog.ReportProgress(0,string.Format("{0}個の聴取可能ラジオ局を取得",dictionary.Count));
					// The entries are appended to the caller's list, not replacing it, each tagged
					// with the area ID used.
					var query=dictionary.Select(x=>new RadikoStation(x.Value[0],x.Key,areaID){ImageURL=x.Value[1]});
					stationList.AddRange(query);
				}catch(XmlException ex){
					// XML, web and IO errors are wrapped in RadikaFormException; any other
					// exception passes through unchanged.
					throw new RadikaFormException(ex);
				}catch(WebException ex){
					throw new RadikaFormException(ex);
				}catch(System.IO.IOException ex){
					throw new RadikaFormException(ex);
				}
			};
			// When the result is not OK, the worker's exception is rethrown if there is one;
			// otherwise Cancel is returned and area is left unchanged.
			if(DialogResult.OK!=dialog.ShowDialog(window)){
				if(dialog.WorkerException!=null){
					throw dialog.WorkerException;
				}
				return DialogResult.Cancel;
			}
			area=areaID;
			
			return DialogResult.OK;
		}
		#endregion
		#region スケジュール

		#region ラジオ



		/// <summary>
		/// ラジオ番組情報からスケジュールを追加します。
		/// </summary>
		/// <param name="st">ラジオ局</param>
		void AddRadioProgramSchedule(RadikaStation st){
			if(st==null){
				throw new ArgumentNullException("st");
			}
			//現在の radio 番組を取得
			var program=st.CurrentRadioProgram;
			// Nothing is scheduled when the station has no current program.
			if(program==null){
				return;
			}
			AddRadioProgramSchedule(st,program);
		}
		/// <summary>
		/// ラジオ番組情報からスケジュールを追加します。
		/// </summary>
		/// <param name="st">ラジオ局</param>
		/// <param name="program">ラジオ番組</param>
		void AddRadioProgramSchedule(RadikaStation st,RadioProgram program){
			if(st==null){
				throw new ArgumentNullException("st");
			}
			if(program==null){
				throw new ArgumentNullException("program");
			}
			// A null result means the dialog was cancelled; only a non-null schedule is added,
			// under SyncRoot.
			var reg=ShowScheduleEditDialog(null,st.Name,program);
			if(reg!=null){
				lock(App.Scheduler.SyncRoot){
					App.Scheduler.Items.Add(reg);
				}
			}
		}

		#endregion

		#region 新規

		/// <summary>
		/// 新しいスケジュールを作成します。
		/// </summary>
		void CreateSchedule(RadikaStation st){
			if(st==null){
				throw new ArgumentNullException("st");
			}
			var reg=ShowScheduleEditDialog(null,st.Name,null);
			if(reg!=null){
				lock(App.Scheduler.SyncRoot){
					App.Scheduler.Items.Add(reg);
				}
			}
		}
		/// <summary>
		/// 新しいスケジュールを作成します。
		/// </summary>
		/// <param name="plugin">スケジュールプラグイン</param>
		void CreatePluginSchedule(ISchedulePlugin plugin){
			if(plugin==null){
				throw new ArgumentNullException("plugin");
			}
			var reg=ShowPluginScheduleEditDialog(plugin,null);
			if(reg!=null){
				lock(App.Scheduler.SyncRoot){
					App.Scheduler.Items.Add(reg);
				}
			}
		}
		/// <summary>
		/// 新しいスケジュールを作成します。
		/// </summary>
		void CreateSchedule(){
			var reg=ShowScheduleEditDialog(null,null,null);
			if(reg!=null){
				lock(App.Scheduler.SyncRoot){
					App.Scheduler.Items.Add(reg);
				}
			}
		}

		#endregion

		#region 編集・編集・削除

		/// <summary>
		/// スケジュールを編集します。
		/// </summary>
		/// <param name="sc">スケジュール</param>
		void EditSchedule(RegisterSchedule sc){
			if(sc==null){
				throw new ArgumentNullException("sc");
			}
			//間違えないように いったん消しておきます
			lock(App.Scheduler.SyncRoot)
			lock(sc.SyncObject){
				// A schedule with running instances cannot be edited. Others are removed from
				// Items before the dialog opens, so the scheduler does not hold it during editing.
				if(sc.ActiveInstanceCount>0){
					throw new RadikaFormException("実行中のスケジュールです。");
				}
				App.Scheduler.Items.Remove(sc);
			}
			// Weekly and one-time schedules use the built-in dialog; others use the dialog of the
			// plugin found for them. If no plugin is found, sc is left as it was.
			if(sc.Schedule is WeeklySchedule||sc.Schedule is OnesSchedule){
				//曜日・時間／特定の日付・時間
				sc=ShowScheduleEditDialog(sc,null,null);
			}else{
				var p=App.Scheduler.Plugins.Get(sc.Schedule);
				if(p!=null){
					//特定の日時
					sc=ShowPluginScheduleEditDialog(p,sc);
				}
			}
			// Whatever sc holds after the dialog is added back under SyncRoot.
			lock(App.Scheduler.SyncRoot){
				App.Scheduler.Items.Add(sc);
			}
		}
		#endregion

		#endregion

		#endregion
	}
}
