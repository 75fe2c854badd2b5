namespace ADW
{
    partial class Form2
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitMain = new System.Windows.Forms.SplitContainer();
            this.mainTab = new System.Windows.Forms.TabControl();
            this.logTab = new System.Windows.Forms.TabControl();
            this.logPage = new System.Windows.Forms.TabPage();
            this.logListView = new System.Windows.Forms.ListView();
            this.logSecColumn = new System.Windows.Forms.ColumnHeader();
            this.logMesColumn = new System.Windows.Forms.ColumnHeader();
            this.logDnColumn = new System.Windows.Forms.ColumnHeader();
            this.logOptColumn = new System.Windows.Forms.ColumnHeader();
            this.errEntryPage = new System.Windows.Forms.TabPage();
            this.errEntryTextBox = new System.Windows.Forms.TextBox();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.stopButton = new System.Windows.Forms.Button();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.objImageList = new System.Windows.Forms.ImageList(this.components);
            this.dirTreePage = new System.Windows.Forms.TabPage();
            this.dirSplit = new System.Windows.Forms.SplitContainer();
            this.ouTreeView = new System.Windows.Forms.TreeView();
            this.cnListView = new System.Windows.Forms.ListView();
            this.cnNameColumn = new System.Windows.Forms.ColumnHeader();
            this.filterComboBox = new System.Windows.Forms.ComboBox();
            this.selectObjBar = new System.Windows.Forms.StatusStrip();
            this.selectObjLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.selectObjCountLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.dirTreeTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // splitMain
            // 
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitMain.Panel1.Controls.Add(this.mainTab);
            this.splitMain.Panel2.Controls.Add(this.logTab);
            this.splitMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitMain.Size = new System.Drawing.Size(1240, 836);
            this.splitMain.SplitterDistance = 620;
            this.splitMain.Name = "splitMain";
            // 
            // mainTab
            // 
            this.mainTab.Controls.Add(this.dirTreePage);
            this.mainTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainTab.Name = "mainTab";
            this.mainTab.TabIndex = 0;
            // 
            // logTab
            // 
            this.logTab.Controls.Add(this.logPage);
            this.logTab.Controls.Add(this.errEntryPage);
            this.logTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logTab.Name = "logTab";
            // 
            // logPage
            // 
            this.logPage.Controls.Add(this.logListView);
            this.logPage.Name = "logPage";
            this.logPage.Text = "ログ";
            // 
            // logListView
            // 
            this.logListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.logSecColumn, this.logMesColumn, this.logDnColumn, this.logOptColumn});
            this.logListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logListView.FullRowSelect = true;
            this.logListView.Name = "logListView";
            this.logListView.View = System.Windows.Forms.View.Details;
            this.logSecColumn.Text = "種別";
            this.logSecColumn.Width = 120;
            this.logMesColumn.Text = "メッセージ";
            this.logMesColumn.Width = 260;
            this.logDnColumn.Text = "対象";
            this.logDnColumn.Width = 380;
            this.logOptColumn.Text = "補足";
            this.logOptColumn.Width = 200;
            // 
            // errEntryPage
            // 
            this.errEntryPage.Controls.Add(this.errEntryTextBox);
            this.errEntryPage.Name = "errEntryPage";
            this.errEntryPage.Text = "エラーエントリ";
            // 
            // errEntryTextBox
            // 
            this.errEntryTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errEntryTextBox.Multiline = true;
            this.errEntryTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.errEntryTextBox.WordWrap = false;
            this.errEntryTextBox.Name = "errEntryTextBox";
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.stopButton);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Height = 32;
            this.bottomPanel.Name = "bottomPanel";
            // 
            // stopButton
            // 
            this.stopButton.Location = new System.Drawing.Point(6, 4);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(90, 24);
            this.stopButton.Text = "中止";
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.statusLabel });
            this.statusStrip.Name = "statusStrip";
            // 
            // objImageList
            // 
            this.objImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.objImageList.ImageSize = new System.Drawing.Size(16, 16);
            // 
            // dirTreePage
            // 
            this.dirTreePage.Controls.Add(this.dirSplit);
            this.dirTreePage.Name = "dirTreePage";
            this.dirTreePage.Text = "ディレクトリ参照";
            // 
            // dirSplit
            // 
            this.dirSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dirSplit.Panel1.Controls.Add(this.ouTreeView);
            this.dirSplit.Panel2.Controls.Add(this.cnListView);
            this.dirSplit.Panel2.Controls.Add(this.filterComboBox);
            this.dirSplit.Panel2.Controls.Add(this.selectObjBar);
            this.dirSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.dirSplit.Size = new System.Drawing.Size(990, 430);
            this.dirSplit.SplitterDistance = 360;
            this.dirSplit.Name = "dirSplit";
            // 
            // ouTreeView
            // 
            this.ouTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ouTreeView.HideSelection = false;
            this.ouTreeView.ImageList = this.objImageList;
            this.ouTreeView.Name = "ouTreeView";
            this.ouTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.ouTreeView_AfterSelect);
            // 
            // cnListView
            // 
            this.cnListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.cnNameColumn });
            this.cnListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cnListView.Name = "cnListView";
            this.cnListView.SmallImageList = this.objImageList;
            this.cnListView.View = System.Windows.Forms.View.Details;
            this.cnListView.VirtualMode = true;
            this.cnListView.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.cnListView_RetrieveVirtualItem);
            this.cnNameColumn.Text = "名前";
            this.cnNameColumn.Width = 300;
            // 
            // filterComboBox
            // 
            this.filterComboBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.filterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.filterComboBox.Items.AddRange(new object[] { "すべて", "ユーザ", "グループ", "コンピュータ" });
            this.filterComboBox.Name = "filterComboBox";
            this.filterComboBox.SelectedIndexChanged += new System.EventHandler(this.filterComboBox_SelectedIndexChanged);
            // 
            // selectObjBar
            // 
            this.selectObjBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.selectObjLabel, this.selectObjCountLabel });
            this.selectObjBar.Name = "selectObjBar";
            this.selectObjLabel.Text = "オブジェクト数:";
            // 
            // dirTreeTimer
            // 
            this.dirTreeTimer.Interval = 200;
            this.dirTreeTimer.Tick += new System.EventHandler(this.dirTreeTimer_Tick);
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1240, 900);
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.statusStrip);
            this.Name = "Form2";
            this.Text = "ADW";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form2_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.SplitContainer splitMain;
        private System.Windows.Forms.TabControl mainTab;
        private System.Windows.Forms.TabControl logTab;
        private System.Windows.Forms.TabPage logPage;
        internal System.Windows.Forms.ListView logListView;
        private System.Windows.Forms.ColumnHeader logSecColumn;
        private System.Windows.Forms.ColumnHeader logMesColumn;
        private System.Windows.Forms.ColumnHeader logDnColumn;
        private System.Windows.Forms.ColumnHeader logOptColumn;
        private System.Windows.Forms.TabPage errEntryPage;
        private System.Windows.Forms.TextBox errEntryTextBox;
        private System.Windows.Forms.Panel bottomPanel;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.ImageList objImageList;
        private System.Windows.Forms.TabPage dirTreePage;
        private System.Windows.Forms.SplitContainer dirSplit;
        internal System.Windows.Forms.TreeView ouTreeView;
        private System.Windows.Forms.ListView cnListView;
        private System.Windows.Forms.ColumnHeader cnNameColumn;
        internal System.Windows.Forms.ComboBox filterComboBox;
        private System.Windows.Forms.StatusStrip selectObjBar;
        private System.Windows.Forms.ToolStripStatusLabel selectObjLabel;
        private System.Windows.Forms.ToolStripStatusLabel selectObjCountLabel;
        internal System.Windows.Forms.Timer dirTreeTimer;
    }
}
