/*
 * Lets the user pick a region, a category and a station from a tree, and exposes the choice as a
 * comma-separated key through GeterArgText. The constructor builds fixed region nodes, gives each
 * one five category nodes, and then restores the station lists that were saved today in
 * YahooArea.xml. FormClosing writes every category's stations back to that file with the current
 * date. Selecting a category that has no stations yet starts a background thread; it reads today's
 * listing page through YahooProgramGeter and HTMLReader, then adds the station nodes on the UI
 * thread via BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DorteRa;
using DorteRa.Core.HTML;

namespace DorteRa.Core.Radio {
    /// <remarks>
    /// [引数]
    /// 地域ID,ジャンルID
    /// </remarks>
    public class YahooDialog : Form {
        private IContainer components;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.TreeView treeView_Station;
        private RadioView radioView1;
        private System.Windows.Forms.Button button_Test;
        private ContextMenuStrip contextMenuStrip_Tree;
        private ToolStripMenuItem toolStripMenuItem_Reload;
        private Label label1;

        public YahooDialog() {
            InitializeComponent();

            // 地域のIDと地域名の配列です。
            // これを1つずつ取り出し、TreeView上に表示させます。
            var aArea_ID_Text = new[] {
			new { id = "10", Text = "北海道（札幌）"},
			new { id = "11", Text = "北海道（函館）"},
			new { id = "12", Text = "北海道（旭川）"},
			new { id = "13", Text = "北海道（帯広）"},
			new { id = "14", Text = "北海道（釧路）"},
			new { id = "15", Text = "北海道（北見）"},
			new { id = "16", Text = "北海道（室蘭）"},
			new { id = "22", Text = "青森"},
			new { id = "20", Text = "岩手"},
			new { id = "18", Text = "秋田"},
			new { id = "19", Text = "山形"},
			new { id = "17", Text = "宮城"},
			new { id = "21", Text = "福島"},
			new { id = "28", Text = "栃木"},
			new { id = "25", Text = "群馬"},
			new { id = "26", Text = "茨城"},
			new { id = "23", Text = "東京"},
			new { id = "24", Text = "神奈川"},
			new { id = "29", Text = "埼玉"},
			new { id = "27", Text = "千葉"},
			new { id = "32", Text = "山梨"},
			new { id = "31", Text = "新潟"},
			new { id = "30", Text = "長野"},
			new { id = "34", Text = "石川"},
			new { id = "37", Text = "富山"},
			new { id = "36", Text = "福井"},
			new { id = "35", Text = "静岡"},
			new { id = "33", Text = "愛知"},
			new { id = "39", Text = "岐阜"},
			new { id = "38", Text = "三重"},
			new { id = "43", Text = "和歌山"},
			new { id = "44", Text = "奈良"},
			new { id = "45", Text = "滋賀"},
			new { id = "41", Text = "京都"},
			new { id = "40", Text = "大阪"},
			new { id = "42", Text = "兵庫"},
			new { id = "53", Text = "徳島"},
			new { id = "51", Text = "愛媛"},
			new { id = "54", Text = "高知"},
			new { id = "52", Text = "香川"},
			new { id = "47", Text = "岡山"},
			new { id = "46", Text = "広島"},
			new { id = "49", Text = "鳥取"},
			new { id = "48", Text = "島根"},
			new { id = "50", Text = "山口"},
			new { id = "55", Text = "福岡"},
			new { id = "61", Text = "佐賀"},
			new { id = "56", Text = "熊本"},
			new { id = "57", Text = "長崎"},
			new { id = "60", Text = "大分"},
			new { id = "59", Text = "宮崎"},
			new { id = "58", Text = "鹿児島"},
			new { id = "62", Text = "沖縄"},
		};
            // Each region node's Name is its ID, which becomes the first field of every key below
            // it.
            foreach (var area in aArea_ID_Text) {
                treeView_Station.Nodes.Add(new TreeNode {
                    Text = area.Text,
                    Name = area.id,
                });
            }
            // Every region gets the same five categories. The category node's Name, for example
            // "23,FM", is the key that the saved file, Find and GeterArgText all use.
            foreach (TreeNode areaNode in treeView_Station.Nodes) {
                areaNode.Nodes.Add(new CategoryTreeNode {
                    Text = "AM",
                    Name = areaNode.Name + ",AM",
                    AreaID = areaNode.Name,
                    CategoryID = "AM"
                });
                areaNode.Nodes.Add(new CategoryTreeNode {
                    Text = "FM",
                    Name = areaNode.Name + ",FM",
                    AreaID = areaNode.Name,
                    CategoryID = "FM"
                });
                areaNode.Nodes.Add(new CategoryTreeNode {
                    Text = "TV",
                    Name = areaNode.Name + ",TV",
                    AreaID = areaNode.Name,
                    CategoryID = "TV"
                });
                areaNode.Nodes.Add(new CategoryTreeNode {
                    Text = "BS1",
                    Name = areaNode.Name + ",BS1",
                    AreaID = areaNode.Name,
                    CategoryID = "BS1"
                });
                areaNode.Nodes.Add(new CategoryTreeNode {
                    Text = "BS2",
                    Name = areaNode.Name + ",BS2",
                    AreaID = areaNode.Name,
                    CategoryID = "BS2"
                });
            }

            // 局情報の読み込み
            {
                // Saved lists are reused only when they were saved on today's date. Older entries
                // are skipped, so those categories fetch from the web when they are selected.
                var aList = SettingSerializer.Load<List<YahooArea>>("YahooArea.xml");
                foreach (YahooArea lArea in aList) {
                    if (lArea.Date.Date != DateTime.Now.Date) {
                        // 日付が違っています。
                        continue;
                    }
                    // A saved AreaID holds the category key, so the whole tree is searched for it.
                    // No match, or a match that is not a category node, is skipped.
                    var aTreeNode = treeView_Station.Nodes.Find(lArea.AreaID, true);
                    if (aTreeNode.Length > 0) {
                        var aCTN = aTreeNode[0] as CategoryTreeNode;
                        if (aCTN != null) {
                            foreach (var item in lArea.Stations) {
                                aCTN.Nodes.Add(new TreeNode {
                                    Text = item,
                                    Name = lArea.AreaID + "," + item,
                                });
                            }
                            // Marked as loaded so that selecting it later does not fetch again.
                            aCTN.StationLoaded = true;
                        }
                    }
                }
            }
        }

        public string CategoryText {
            get {
                if (string.IsNullOrEmpty(this.GeterArgText)) {
                    return null;
                }
                // RemoveEmptyEntries drops blank fields, so "10,,AM" still gives AM as the second
                // part. For "10,AM,station" CategoryText is AM, and AreaText below is 10.
                var aArgs = this.GeterArgText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (aArgs.Length < 2) {
                    return null;
                }
                return aArgs[1];
            }
        }
        public string AreaText {
            get {
                if (string.IsNullOrEmpty(this.GeterArgText)) {
                    return null;
                }
                var aArgs = this.GeterArgText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (aArgs.Length < 1) {
                    return null;
                }
                return aArgs[0];
            }
        }
        public string GeterArgText {
            get {
                // Null when nothing is selected. Otherwise it is the node's Name: "23" for a
                // region, "23,FM" for a category, or "23,FM," followed by the station name for a
                // station.
                if (treeView_Station.SelectedNode == null) {
                    return null;
                }
                return treeView_Station.SelectedNode.Name;
            }
            set {
                // An empty value changes nothing. A key with no matching node is added as a new
                // top-level node and selected, so GeterArgText returns that same key. The tree
                // then scrolls back to its first node.
                if (!string.IsNullOrEmpty(value)) {
                    var aNodes = this.treeView_Station.Nodes.Find(value, true);
                    if (aNodes.Length > 0) {
                        this.treeView_Station.SelectedNode = aNodes[0];
                    } else {
                        var aNode = new TreeNode {
                            Text = value,
                            Name = value,
                        };
                        this.treeView_Station.Nodes.Add(aNode);
                        this.treeView_Station.SelectedNode = aNode;
                        this.treeView_Station.Nodes[0].EnsureVisible();
                    }
                }
            }
        }

        private void YahooDialog_Load(object sender, EventArgs e) {

        }

        private void YahooDialog_FormClosing(object sender, FormClosingEventArgs e) {
            // Only categories with at least one station are saved, so regions and top-level nodes
            // added by the setter are never written. The category key is stored as AreaID, which
            // is what the constructor searches for.
            var aList = new List<YahooArea>();
            foreach (TreeNode areaNode in treeView_Station.Nodes) {
                foreach (TreeNode categoryNode in areaNode.Nodes) {
                    var aArea = new YahooArea(categoryNode.Name, DateTime.Now);
                    foreach (TreeNode stationNode in categoryNode.Nodes) {
                        aArea.Stations.Add(stationNode.Text);
                    }
                    if (aArea.Stations.Count > 0) {
                        aList.Add(aArea);
                    }
                }
            }
            // A save failure is ignored, so the dialog still closes.
            try {
                SettingSerializer.Save<List<YahooArea>>("YahooArea.xml", aList);
            } catch (SettingSerializerException) {
            }
        }

        private void treeView_Station_AfterSelect(object sender, TreeViewEventArgs e) {
            // A category's stations are fetched the first time it is selected; Reload fetches again.
            var aNode = e.Node as CategoryTreeNode;
            // A category that already has children, even without the loaded flag, is not fetched.
            if (aNode != null && !aNode.StationLoaded && aNode.Nodes.Count == 0) {
                this.LoadStation(aNode);
            }
        }

        private void treeView_Station_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e) {
            // A click on a node, right-click included, selects it first, so the context menu and
            // Reload act on the node under the pointer.
            treeView_Station.SelectedNode = e.Node;
        }

        private void treeView_Station_MouseClick(object sender, MouseEventArgs e) {
        }

        private void contextMenuStrip_Tree_Opening(object sender, CancelEventArgs e) {
            var aNode = treeView_Station.SelectedNode as CategoryTreeNode;
            // Reload is enabled only for a category whose stations are already loaded.
            toolStripMenuItem_Reload.Enabled = aNode != null && aNode.StationLoaded;
        }

        private void toolStripMenuItem_Reload_Click(object sender, EventArgs e) {
            var aNode = treeView_Station.SelectedNode as CategoryTreeNode;
            if (aNode != null) {
                // The current station nodes are removed before the fetch starts.
                aNode.Nodes.Clear();
                this.LoadStation(aNode);
            }
        }

        private void button_OK_Click(object sender, EventArgs e) {
        }

        private void button_Cancel_Click(object sender, EventArgs e) {
        }

        private void button_Test_Click(object sender, EventArgs e) {
        }

        private void LoadStation(CategoryTreeNode areaNode) {
            if (areaNode == null) {
                throw new ArgumentNullException("areaNode");
            }
            // The fetch runs on a new thread so it does not block the dialog. Every tree change
            // goes back to the form's thread through BeginInvoke.
            new Thread(() => {
                try {
                    var aStationList = this.GetStation(areaNode.AreaID, areaNode.CategoryID);
                    MethodInvoker aInvoker = null;
                    try {
                        if (aInvoker == null) {
                            aInvoker = new MethodInvoker(delegate {
                                areaNode.Nodes.Clear();
                                foreach (var station in aStationList) {
                                    var aStationKey = areaNode.AreaID + "," + areaNode.CategoryID + "," + station.ToString();
                                    // Find with false searches only top-level nodes, so only a
                                    // node added by the GeterArgText setter can match. That node
                                    // is moved under this category instead of a duplicate being
                                    // created.
                                    var aNodes = this.treeView_Station.Nodes.Find(aStationKey, false);
                                    if (aNodes.Length > 0) {
                                        aNodes[0].Text = station;
                                        aNodes[0].Remove();
                                        areaNode.Nodes.Add(aNodes[0]);
                                    } else {
                                        areaNode.Nodes.Add(new TreeNode {
                                            Text = station,
                                            Name = aStationKey,
                                        });
                                    }
                                }
                                areaNode.Expand();
                                areaNode.StationLoaded = true;
                            });
                        }
                        // BeginInvoke throws InvalidOperationException when the form has no window
                        // handle, for example after it has closed. The loaded list is then
                        // discarded.
                        this.BeginInvoke(aInvoker);
                    } catch (InvalidOperationException) {
                    }
                } catch (RadioProgramGeterException e) {
                    // The error box is shown on the UI thread, owned by this dialog.
                    var aInvoker = new MethodInvoker(delegate {
                        MessageBox.Show(this, "局の一覧を取得出来ませんでした。\r\n" + e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    });
                    this.BeginInvoke(aInvoker);
                }
            }).Start();
        }

        /// <summary>
        /// 指定した地域と時間帯の番組表の局名一覧を取得します。
        /// </summary>
        /// <param name="area">地域IDです。</param>
        /// <param name="category">ジャンル名又はジャンルのIDです。</param>
        /// <returns>番組表の局名一覧を返します。</returns>
        /// <exception cref="ArgumentNullException">引数areaか引数categoryがnull又は空の時</exception>
        private string[] GetStation(string area, string category) {
            if (string.IsNullOrEmpty(area)) {
                throw new ArgumentNullException("area");
            }
            if (string.IsNullOrEmpty(category)) {
                throw new ArgumentNullException("category");
            }
            var aList = new List<string>();
            try {
                // The listing page of today read as YahooProgramGeter reads it: the station headings
                // ("station..." tags) that follow the "channel<count>" tag, up to that count.
                var aHtml = new HTMLReader(YahooProgramGeter.GetPage(YahooProgramGeter.CreatePath(DateTime.Now, area, category, 5, 24)));
                // Zero means the channel tag has not been seen yet. After that, aCount holds how
                // many station headings to collect.
                int aCount = 0;
                while (aHtml.Read()) {
                    var aClass = aHtml.State == HTMLReaderState.BeginTag ? aHtml.Attributes["class"] : null;
                    if (aClass == null) {
                        continue;
                    }
                    if (aCount == 0) {
                        if (aClass.Value.StartsWith("channel")) {
                            // The digits after the seven-letter "channel" prefix give the count;
                            // for example, the class "channel12" means 12 stations. Digits that do
                            // not parse end up wrapped as RadioProgramGeterException.
                            aCount = int.Parse(aClass.Value.Substring(7));
                        }
                    } else if (aClass.Value.ToLower().StartsWith("station")) {
                        aList.Add(aHtml.ReadTagText());
                        // Reading stops once the announced count is reached, so later
                        // station-class tags on the page are ignored.
                        if (aList.Count >= aCount) {
                            break;
                        }
                    }
                }
            } catch (RadioProgramGeterException) {
                throw;
            } catch (Exception e) {
                throw new RadioProgramGeterException(e);
            }
            // An empty result is reported as an error, so the user sees a message rather than an
            // empty category.
            if (aList.Count == 0) {
                throw new RadioProgramGeterException("局が存在しません。読み込めないHTMLの構造です。");
            }
            return aList.ToArray();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.treeView_Station = new System.Windows.Forms.TreeView();
            this.contextMenuStrip_Tree = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_Reload = new System.Windows.Forms.ToolStripMenuItem();
            this.radioView1 = new RadioView();
            this.button_Test = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.contextMenuStrip_Tree.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_OK
            // 
            this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Location = new System.Drawing.Point(371, 544);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 0;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(452, 544);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 1;
            this.button_Cancel.Text = "キャンセル";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // treeView_Station
            // 
            this.treeView_Station.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.treeView_Station.ContextMenuStrip = this.contextMenuStrip_Tree;
            this.treeView_Station.HideSelection = false;
            this.treeView_Station.Location = new System.Drawing.Point(12, 24);
            this.treeView_Station.Name = "treeView_Station";
            this.treeView_Station.Size = new System.Drawing.Size(213, 510);
            this.treeView_Station.TabIndex = 2;
            this.treeView_Station.MouseClick += new System.Windows.Forms.MouseEventHandler(this.treeView_Station_MouseClick);
            this.treeView_Station.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_Station_AfterSelect);
            this.treeView_Station.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_Station_NodeMouseClick);
            // 
            // contextMenuStrip_Tree
            // 
            this.contextMenuStrip_Tree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Reload});
            this.contextMenuStrip_Tree.Name = "contextMenuStrip_Tree";
            this.contextMenuStrip_Tree.Size = new System.Drawing.Size(151, 26);
            this.contextMenuStrip_Tree.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Tree_Opening);
            // 
            // toolStripMenuItem_Reload
            // 
            this.toolStripMenuItem_Reload.Name = "toolStripMenuItem_Reload";
            this.toolStripMenuItem_Reload.Size = new System.Drawing.Size(150, 22);
            this.toolStripMenuItem_Reload.Text = "局の再読み込み";
            this.toolStripMenuItem_Reload.Click += new System.EventHandler(this.toolStripMenuItem_Reload_Click);
            // 
            // radioView1
            // 
            this.radioView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.radioView1.BackColor = System.Drawing.Color.Gray;
            this.radioView1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.radioView1.ItemWidth = 80;
            this.radioView1.Location = new System.Drawing.Point(231, 24);
            this.radioView1.MinimumSize = new System.Drawing.Size(20, 20);
            this.radioView1.Name = "radioView1";
            this.radioView1.SelectedItem = null;
            this.radioView1.SelectedSchedule = null;
            this.radioView1.SelectedStation = null;
            this.radioView1.Size = new System.Drawing.Size(296, 481);
            this.radioView1.TabIndex = 3;
            // 
            // button_Test
            // 
            this.button_Test.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Test.Location = new System.Drawing.Point(371, 511);
            this.button_Test.Name = "button_Test";
            this.button_Test.Size = new System.Drawing.Size(75, 23);
            this.button_Test.TabIndex = 4;
            this.button_Test.Text = "テスト";
            this.button_Test.UseVisualStyleBackColor = true;
            this.button_Test.Click += new System.EventHandler(this.button_Test_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(521, 12);
            this.label1.TabIndex = 5;
            this.label1.Text = "*仕様上、午前4時以前に始まり午前4時以降に終了する番組については正しい番組情報を取得出来ません。";
            // 
            // YahooDialog
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(539, 579);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button_Test);
            this.Controls.Add(this.radioView1);
            this.Controls.Add(this.treeView_Station);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "YahooDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Yahoo番組表設定";
            this.Load += new System.EventHandler(this.YahooDialog_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.YahooDialog_FormClosing);
            this.contextMenuStrip_Tree.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// One saved record per category. AreaID holds the category key, and Date is the day it was
        /// saved, which the constructor compares with today. The parameterless form leaves AreaID
        /// null and Date at MinValue, which never equals today.
        /// </summary>
        public class YahooArea {

            /// <summary>
            /// 取得年月日
            /// </summary>
            public DateTime Date { get; set; }
            /// <summary>
            /// 地域ID
            /// </summary>
            public string AreaID { get; set; }
            /// <summary>
            /// 局一覧
            /// </summary>
            public List<string> Stations { get; set; }

            /// <summary>
            /// <see cref="YahooArea"/>クラスの新しいインスタンスを初期化します。
            /// </summary>
            public YahooArea(string areaID, DateTime date) {
                this.Date = date;
                this.AreaID = areaID;
                this.Stations = new List<string>();
            }

            /// <summary>
            /// <see cref="YahooArea"/>クラスの既定のコンストラクタです。
            /// </summary>
            public YahooArea()
                : this(null, DateTime.MinValue) {
            }
        }

        /// <summary>
        /// A category node that carries its region ID and category ID as separate fields, and
        /// records whether its station list has been filled in. The properties are set by object
        /// initializers.
        /// </summary>
        public class CategoryTreeNode : TreeNode {
            public string CategoryID { get; set; }
            public string AreaID { get; set; }
            /// <summary>
            /// Set after a successful fetch or a restore from the file. AfterSelect checks it
            /// together with the child count.
            /// </summary>
            public bool StationLoaded { get; set; }

            /// <summary>
            /// <see cref="CategoryTreeNode"/>クラスの既定のコンストラクタです。初期化は行われません。
            /// </summary>
            public CategoryTreeNode() {
            }
        }
    }

}
