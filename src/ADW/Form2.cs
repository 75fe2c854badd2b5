using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ADW
{
    /// <summary>
    /// メイン画面：機能ごとのタブと、共通のログ・エラーエントリ・中止ボタン・ステータス
    /// </summary>
    partial class Form2 : Form
    {
        public const string dncache_FileName = "dncache.ini";
        public const string paramTable_FileName = "paramTable.ini";
        internal static IniFile dncache;
        internal static IniFile paramTable;

        private bool abortFlag = false;
        private readonly List<Control> runControls = new List<Control>();

        public Form2()
        {
            InitializeComponent();
            MakeImages();
            dirTreeInit();
        }

        #region 共通部品 (ログ・エラーエントリ・中止・ステータス)
        internal void LogAdd(string sec, string mes, string dn, string opt_mes)
        {
            ListViewItem item = new ListViewItem(new string[] { sec, mes, dn, opt_mes });
            logListView.Items.Add(item).EnsureVisible();
        }

        internal void errLogAdd(string sec, string mes, string dn, string opt_mes)
        {
            ListViewItem item = new ListViewItem(new string[] { sec, mes, dn, opt_mes });
            item.ForeColor = Color.Red;
            logListView.Items.Add(item).EnsureVisible();
        }

        internal void errEntryAdd(string dn)
        {
            errEntryTextBox.AppendText(dn + "\r\n");
        }

        internal bool AbortCheck()
        {
            return abortFlag;
        }

        internal void StatusPanelUpdate(string mes)
        {
            statusLabel.Text = mes;
        }

        private void stopButton_Click(object sender, EventArgs e)
        {
            abortFlag = true;
            adt.Terminate = true;
        }

        private void Wire(readOnAD obj)
        {
            obj.LogAdd = LogAdd;
            obj.errLogAdd = errLogAdd;
            obj.errEntryAdd = errEntryAdd;
            obj.AbortCheck = AbortCheck;
            obj.StatusPanelUpdate = StatusPanelUpdate;
        }

        private void Wire(edit_pare obj)
        {
            obj.LogAdd = LogAdd;
            obj.errLogAdd = errLogAdd;
            obj.errEntryAdd = errEntryAdd;
            obj.AbortCheck = AbortCheck;
            obj.paramTable = paramTable;
        }

        /// <summary>
        /// 機能を1回実行する。中止フラグを戻し、実行中は実行ボタンを止め、例外はエラーログへ。
        /// </summary>
        private void Run(string title, Action exec)
        {
            abortFlag = false;
            foreach (Control c in runControls) c.Enabled = false;
            try
            {
                exec();
            }
            catch (Exception ex)
            {
                errLogAdd(title, ex.Message, "", ex.GetType().Name);
            }
            finally
            {
                foreach (Control c in runControls) c.Enabled = true;
            }
        }

        // 0 ドメイン, 1 OU, 2 コンテナ, 3 ユーザ, 4 グループ, 5 コンピュータ
        private void MakeImages()
        {
            Color[] colors = { Color.SteelBlue, Color.Goldenrod, Color.Gray, Color.SeaGreen, Color.IndianRed, Color.MediumPurple };
            foreach (Color c in colors)
            {
                Bitmap b = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(Color.Transparent);
                    g.FillRectangle(new SolidBrush(c), 2, 2, 12, 12);
                }
                objImageList.Images.Add(b);
            }
        }

        private void Form2_FormClosing(object sender, FormClosingEventArgs e)
        {
            adt.Terminate = true;
        }
        #endregion

        #region ディレクトリ参照 (adThread)
        private adThread adt = new adThread();
        internal ArrayList vListViewItems = new ArrayList();
        private bool dirTreeSawRunning;
        private int dirTreeIdle;

        private void dirTreeInit()
        {
            adt.ouList = ouTreeView;
            adt.cnList = cnListView;
            adt.selectObjBar = selectObjBar;
            adt.vListViewItems = vListViewItems;
            filterComboBox.SelectedIndex = 0;
            string dn = CommonFunc_Directory.GetRootDSE();
            if (dn == "")
            {
                errLogAdd("ディレクトリ参照", "ドメインへアクセスできません", "", "");
                return;
            }
            TreeNode root = ouTreeView.Nodes.Add(CommonFunc.DCtoFQDN(dn));
            root.Tag = dn;
            root.ImageIndex = root.SelectedImageIndex = 0;
        }

        // ノードの ADsPath：ルートまでの RDN をつなぎ、ドメインの DN を付ける
        internal static string dirTreePath(TreeNode node)
        {
            string dn = "";
            for (; node.Parent != null; node = node.Parent) dn += node.Text + ",";
            return "LDAP://" + dn + (string)node.Tag;
        }

        /// <summary>
        /// ノードの子を読む。動いている読み込みは止めてから始める。
        /// </summary>
        internal void dirTreeRun(TreeNode node)
        {
            if (adt.ThreadRunning)
            {
                adt.Terminate = true;
                while (adt.ThreadRunning) Application.DoEvents();
            }
            cnListView.VirtualListSize = 0;
            vListViewItems.Clear();
            string path = dirTreePath(node);
            try
            {
                object o = new DirectoryEntry(path, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure).NativeObject;
            }
            catch (Exception ex)
            {
                errLogAdd("ディレクトリ参照", "アクセスできません", path, ex.Message);
                return;
            }
            LogAdd("ディレクトリ参照", "アクセスします", path, "");
            adt.pre = node;
            adt.filterType = filterComboBox.SelectedIndex;
            dirTreeSawRunning = false;
            dirTreeIdle = 0;
            adt.adThreadCall(path);
            dirTreeTimer.Start();
        }

        private void dirTreeTimer_Tick(object sender, EventArgs e)
        {
            dirTreeSawRunning |= adt.ThreadRunning;
            if (adt.ThreadRunning || (!dirTreeSawRunning && ++dirTreeIdle < 10)) return;
            dirTreeTimer.Stop();
            adt.pre.Expand();
            if (adt.Terminate) LogAdd("ディレクトリ参照", "中止されました", dirTreePath(adt.pre), "");
            else LogAdd("ディレクトリ参照", vListViewItems.Count.ToString() + "件取得しました", dirTreePath(adt.pre), "");
        }

        private void ouTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            dirTreeRun(e.Node);
        }

        private void filterComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ouTreeView.SelectedNode != null) dirTreeRun(ouTreeView.SelectedNode);
        }

        private void cnListView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            e.Item = (ListViewItem)vListViewItems[e.ItemIndex];
        }
        #endregion
    }
}
