/*
 * Builds the main window at runtime on top of the designer layout. The constructor runs
 * InitializeComponent and then one Init method per feature, and each one adds a tab to mainTab
 * through the AddPage/AddFlow/AddButton helpers. Each feature's Run method creates a worker object
 * and hands it the shared logging, error-entry, abort and status callbacks through a Wire
 * overload. It then copies settings from the tab's controls into the worker and calls the worker
 * through Run, which resets the abort flag, disables the run buttons, hides the result list and
 * logs any exception. The Stop button sets abortFlag, which workers read through AbortCheck, and
 * also sets adt.Terminate. The directory tab instead starts the adThread reader, fills a virtual
 * ListView from vListViewItems and is polled by dirTreeTimer until the reader finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.DirectoryServices;
using System.Windows.Forms;
using AdsiEdit;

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
        /// <summary>
        /// paramTable has to be assigned before a Form2 is constructed, because infoReadInit reads
        /// its section keys to build check boxes. It is also handed to workers, previews and the
        /// static infoRead fields.
        /// </summary>
        internal static IniFile paramTable;

        /// <summary>
        /// Set only by the Stop button, cleared at the start of every Run, and exposed to workers
        /// through AbortCheck.
        /// </summary>
        private bool abortFlag = false;
        /// <summary>
        /// Holds every button created with run = true. Run disables them for the duration of a
        /// feature and re-enables them in its finally block. The designer's Stop button is not in
        /// this list, so it stays enabled.
        /// </summary>
        private readonly List<Control> runControls = new List<Control>();

        public Form2()
        {
            // InitializeComponent must come first because the helpers add to mainTab and the tree
            // uses objImageList. MakeImages must run before dirTreeInit, which gives the root node
            // image 0. The designer already placed the directory tab in mainTab, so the remaining
            // tabs appear after it in the order of these calls.
            InitializeComponent();
            MakeImages();
            dirTreeInit();
            addumpInit();
            infoReadInit();
            grpInfoReadInit();
            existsCheckInit();
            winNTDumpInit();
            csvEditInit();
            ouCreateInit();
            grpEditInit();
            exportInit();
            importInit();
        }

        #region 共通部品 (ログ・エラーエントリ・中止・ステータス)
        internal void LogAdd(string sec, string mes, string dn, string opt_mes)
        {
            // The four strings fill the section, message, target and supplement columns of
            // logListView, in that order.
            ListViewItem item = new ListViewItem(new string[] { sec, mes, dn, opt_mes });
            // EnsureVisible scrolls the log so the newest row is shown.
            logListView.Items.Add(item).EnsureVisible();
        }

        internal void errLogAdd(string sec, string mes, string dn, string opt_mes)
        {
            ListViewItem item = new ListViewItem(new string[] { sec, mes, dn, opt_mes });
            // Same row layout as LogAdd; only the red text marks it as an error.
            item.ForeColor = Color.Red;
            logListView.Items.Add(item).EnsureVisible();
        }

        internal void errEntryAdd(string dn)
        {
            // One DN per line, so the error entry tab collects the targets that failed.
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

        /// <summary>
        /// Sets both stop signals, so one click reaches a running feature worker and the background
        /// directory reader. Neither flag is cleared here; abortFlag is cleared by the next Run.
        /// </summary>
        internal void stopButton_Click(object sender, EventArgs e)
        {
            abortFlag = true;
            adt.Terminate = true;
        }

        /// <summary>
        /// This overload copies five callbacks and no parameter table. The edit_pare overload takes
        /// paramTable but no status updater. The exp_imp_domain overload also receives the page's
        /// own log text box but no errEntryAdd.
        /// </summary>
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

        private void Wire(exp_imp_domain obj, TextBox panelLog)
        {
            obj.LogAdd = LogAdd;
            obj.errLogAdd = errLogAdd;
            obj.AbortCheck = AbortCheck;
            obj.StatusPanelUpdate = StatusPanelUpdate;
            obj.exp_imp_LogTextBox = panelLog;
            obj.paramTable = paramTable;
        }

        /// <summary>
        /// 機能を1回実行する。中止フラグを戻し、実行中は実行ボタンを止め、例外はエラーログへ。
        /// 結果のリストビューは実行中は隠す (Mono の ListView は BeginUpdate 中の再描画で落ちるため)。
        /// </summary>
        private void Run(string title, Action exec, ListView result)
        {
            // Clearing the flag first means a Stop pressed during an earlier run does not end this
            // one at once.
            abortFlag = false;
            foreach (Control c in runControls) c.Enabled = false;
            if (result != null) result.Visible = false;
            try
            {
                exec();
            }
            catch (Exception ex)
            {
                // Exceptions never reach the caller. The title, message and exception type name go
                // to the red log, and any code after the Run call still executes.
                errLogAdd(title, ex.Message, "", ex.GetType().Name);
            }
            finally
            {
                // Runs even after an exception, so the result list and run buttons are always
                // restored.
                if (result != null) result.Visible = true;
                foreach (Control c in runControls) c.Enabled = true;
            }
        }

        // 0 ドメイン, 1 OU, 2 コンテナ, 3 ユーザ, 4 グループ, 5 コンピュータ
        private void MakeImages()
        {
            // Position in this array becomes the image index, which is the order listed above; the
            // root node uses index 0.
            Color[] colors = { Color.SteelBlue, Color.Goldenrod, Color.Gray, Color.SeaGreen, Color.IndianRed, Color.MediumPurple };
            foreach (Color c in colors)
            {
                Bitmap b = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(Color.Transparent);
                    // Each image is a transparent 16×16 bitmap with a 12×12 coloured square inset
                    // by 2 pixels.
                    g.FillRectangle(new SolidBrush(c), 2, 2, 12, 12);
                }
                objImageList.Images.Add(b);
            }
        }

        private void Form2_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Asks the background directory reader to stop when the window closes.
            adt.Terminate = true;
        }
        #endregion

        #region 画面部品の組み立て
        private TabPage AddPage(string title)
        {
            TabPage page = new TabPage(title);
            // Pages are appended, so tab order follows the order of the Init calls.
            mainTab.TabPages.Add(page);
            return page;
        }

        private FlowLayoutPanel AddFlow(Control parent, DockStyle dock)
        {
            FlowLayoutPanel f = new FlowLayoutPanel();
            f.Dock = dock;
            f.AutoSize = true;
            // GrowAndShrink keeps a top-docked row only as tall as its controls, so the Fill
            // control below gets the rest of the page.
            f.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            parent.Controls.Add(f);
            return f;
        }

        private Button AddButton(Control parent, string text, EventHandler click, bool run)
        {
            Button b = new Button();
            b.Text = text;
            b.AutoSize = true;
            b.Click += click;
            parent.Controls.Add(b);
            // Only buttons created with run = true are disabled while a feature runs.
            if (run) runControls.Add(b);
            return b;
        }

        private CheckBox AddCheck(Control parent, string text, bool check)
        {
            CheckBox c = new CheckBox();
            c.Text = text;
            c.AutoSize = true;
            c.Checked = check;
            parent.Controls.Add(c);
            return c;
        }

        private ComboBox AddCombo(Control parent, int width, params string[] items)
        {
            ComboBox c = new ComboBox();
            c.DropDownStyle = ComboBoxStyle.DropDownList;
            c.Width = width;
            c.Items.AddRange(items);
            // A combo built with no items keeps SelectedIndex at -1. csvEditRun reads that as an
            // unused column.
            if (items.Length > 0) c.SelectedIndex = 0;
            parent.Controls.Add(c);
            return c;
        }

        private TextBox AddText(Control parent, int width, string text)
        {
            TextBox t = new TextBox();
            t.Width = width;
            t.Text = text;
            parent.Controls.Add(t);
            return t;
        }

        private Label AddLabel(Control parent, string text)
        {
            Label l = new Label();
            l.Text = text;
            l.AutoSize = true;
            // The 8-pixel top margin moves the label down within a flow row of text boxes and
            // combos.
            l.Margin = new Padding(3, 8, 3, 0);
            parent.Controls.Add(l);
            return l;
        }

        // 複数行のテキスト。input なら改行とタブを入力でき、折り返さない。そうでなければ表示だけ
        private TextBox AddMultiText(Control parent, DockStyle dock, bool input)
        {
            TextBox t = new TextBox();
            t.Multiline = true;
            t.ScrollBars = ScrollBars.Both;
            t.Dock = dock;
            t.ReadOnly = !input;
            // In input mode Enter and Tab go into the text instead of moving focus. The OU tab
            // needs tabs in its text to express levels.
            t.AcceptsReturn = t.AcceptsTab = input;
            t.WordWrap = !input;
            parent.Controls.Add(t);
            return t;
        }

        // 結果表示のリストビュー (ページの残りを埋める。最初に追加する)
        private ListView AddResultList(Control parent)
        {
            ListView lv = new ListView();
            // Added before the edge-docked controls, so WinForms docks those later controls first
            // and this list gets only the space that is left.
            lv.Dock = DockStyle.Fill;
            lv.View = View.Details;
            lv.FullRowSelect = true;
            parent.Controls.Add(lv);
            return lv;
        }

        // 対象パスと除外パスのリストボックス
        private void AddPathLists(Control parent, out ListBox selectList, out ListBox excludeList)
        {
            Panel p = new Panel();
            p.Dock = DockStyle.Left;
            // The panel is 400 pixels wide. The target list fills it, the exclude list is 80
            // pixels high at the bottom, and the input row sits at the top.
            p.Width = 400;
            ListBox sel = new ListBox();
            sel.Dock = DockStyle.Fill;
            sel.HorizontalScrollbar = true;
            p.Controls.Add(sel);
            ListBox exc = new ListBox();
            exc.Dock = DockStyle.Bottom;
            exc.Height = 80;
            exc.HorizontalScrollbar = true;
            p.Controls.Add(exc);
            FlowLayoutPanel row = AddFlow(p, DockStyle.Top);
            TextBox path = AddText(row, 390, "LDAP://");
            // Adds the text exactly as typed, with no check and no duplicate test. The list
            // buttons use run = false, so they stay usable during a run.
            AddButton(row, "対象に追加", delegate { sel.Items.Add(path.Text); }, false);
            AddButton(row, "除外に追加", delegate { exc.Items.Add(path.Text); }, false);
            AddButton(row, "削除", delegate
            {
                // Removes the selected entry of each list, so one click can delete from both at
                // once.
                if (sel.SelectedIndex >= 0) sel.Items.RemoveAt(sel.SelectedIndex);
                if (exc.SelectedIndex >= 0) exc.Items.RemoveAt(exc.SelectedIndex);
            }, false);
            AddButton(row, "自動選択", delegate
            {
                TStringList l = new TStringList();
                // A false result is reported as no access to the domain and adds nothing.
                // Otherwise every returned path is appended to the target list.
                if (!CommonFunc_Directory.autoSelectListBox(ref l))
                {
                    errLogAdd("自動選択", "ドメインへアクセスできません", "", "");
                    return;
                }
                for (int i = 0; i < l.Count(); i++) sel.Items.Add(l.Strings[i]);
            }, false);
            AddLabel(row, "対象パス (上) / 除外パス (下)");
            parent.Controls.Add(p);
            selectList = sel;
            excludeList = exc;
        }

        // ファイルを選ばせる (取り消しなら null)
        private string AskFile(FileDialog dlg, string filter)
        {
            dlg.Filter = filter;
            // Returns null on Cancel. The dialog is always disposed here, so callers must pass a
            // new dialog each time.
            string fn = dlg.ShowDialog(this) == DialogResult.OK ? dlg.FileName : null;
            dlg.Dispose();
            return fn;
        }

        private void SaveList(ListView lv, Action<string, ListView> save)
        {
            // ListView.Clear also removes the columns, so a list that has not produced a result
            // yet has no columns and saving is skipped without a dialog.
            if (lv.Columns.Count == 0) return;
            string fn = AskFile(new SaveFileDialog(), "CSV (*.csv)|*.csv|テキスト (*.txt)|*.txt|すべて (*.*)|*.*");
            if (fn != null) save(fn, lv);
        }
        #endregion

        #region リスト出力 (addump)
        internal ListBox dumpSelectList, dumpExcludeList;
        internal ListView dumpListView;
        internal ComboBox dumpModeCombo;
        internal CheckBox dumpTypeCheck, dumpUserCheck, dumpGroupCheck, dumpPcCheck, dumpOuCheck, dumpAnonCheck;
        private TextBox dumpSampleText;

        private void addumpInit()
        {
            TabPage page = AddPage("リスト出力");
            // Build order is result list (Fill), then sample text on the right, the option row at
            // the top and the path lists on the left.
            dumpListView = AddResultList(page);
            dumpSampleText = AddMultiText(page, DockStyle.Right, false);
            dumpSampleText.Width = 260;
            FlowLayoutPanel opt = AddFlow(page, DockStyle.Top);
            dumpModeCombo = AddCombo(opt, 110, "DN形式", "階層形式", "CSV形式", "ツリー形式");
            dumpTypeCheck = AddCheck(opt, "種別を出力", true);
            dumpUserCheck = AddCheck(opt, "ユーザ", true);
            dumpGroupCheck = AddCheck(opt, "グループ", true);
            dumpPcCheck = AddCheck(opt, "コンピュータ", true);
            dumpOuCheck = AddCheck(opt, "OU・コンテナ", true);
            dumpAnonCheck = AddCheck(opt, "その他", true);
            AddButton(opt, "実行", delegate { addumpRun(); }, true);
            AddButton(opt, "保存", delegate { SaveList(dumpListView, addump.SaveToFile); }, true);
            AddPathLists(page, out dumpSelectList, out dumpExcludeList);
            // Only the format and the type check change the sample. The object-kind checks do not
            // affect it, so they have no handler.
            dumpModeCombo.SelectedIndexChanged += delegate { addumpSample(); };
            dumpTypeCheck.CheckedChanged += delegate { addumpSample(); };
            // Fills the sample once at startup, since no change event has fired yet.
            addumpSample();
        }

        private void addumpSample()
        {
            // The mode is taken from the combo's displayed text through addump.ListMode, not from
            // its index.
            CommonFunc_R.SelectAdDumpSampleView(addump.ListMode(dumpModeCombo.Text), dumpTypeCheck.Checked, dumpSampleText);
        }

        internal void addumpRun()
        {
            addump obj = new addump();
            Wire(obj);
            // The ListBox item collections themselves are passed, not copies of their contents.
            obj.read_selectList = dumpSelectList.Items;
            obj.read_excludeList = dumpExcludeList.Items;
            // Clears rows and columns from the previous run before the worker writes into the
            // view.
            dumpListView.Clear();
            obj.dumpListView = dumpListView;
            obj.dump_mode = addump.ListMode(dumpModeCombo.Text);
            obj.g_objTypeFlg = dumpTypeCheck.Checked;
            // Each checked kind adds its flag by OR. For example, only User and Computer checked
            // gives include_flg_user | include_flg_pc, and nothing checked gives 0.
            obj.include_FilterIndex = (dumpUserCheck.Checked ? addump.include_flg_user : 0)
                | (dumpGroupCheck.Checked ? addump.include_flg_group : 0)
                | (dumpPcCheck.Checked ? addump.include_flg_pc : 0)
                | (dumpOuCheck.Checked ? addump.include_flg_ou : 0)
                | (dumpAnonCheck.Checked ? addump.include_flg_anon : 0);
            Run("リスト出力", obj.exec, dumpListView);
        }
        #endregion

        #region 情報収集 (infoRead)
        internal ListBox infoSelectList, infoExcludeList;
        internal ListView infoReadListView;
        internal TabControl infoReadMenuTab;

        private void infoReadInit()
        {
            TabPage page = AddPage("情報収集");
            infoReadListView = AddResultList(page);
            infoReadMenuTab = new TabControl();
            infoReadMenuTab.Dock = DockStyle.Right;
            infoReadMenuTab.Width = 500;
            page.Controls.Add(infoReadMenuTab);
            string[] titles = { "ユーザ", "グループ", "コンピュータ", "OU" };
            // sections[i] belongs to titles[i], so each sub-tab lists the keys of its own
            // parameter-table section.
            string[] sections = { infoRead.user_Sec, infoRead.group_Sec, infoRead.pc_Sec, infoRead.ou_Sec };
            for (int i = 0; i < 4; i++)
            {
                TabPage p = new TabPage(titles[i]);
                p.AutoScroll = true;
                // The OU tab has no account-name choice, so the same index means a different key
                // there. Index 2 is account name on the first three tabs but location on the OU
                // tab.
                ComboBox key = i < 3 ? AddCombo(p, 160, "AdsPath", "オブジェクト名", "アカウント名", "場所", "階層表現")
                    : AddCombo(p, 160, "AdsPath", "オブジェクト名", "場所", "階層表現");
                key.Location = new Point(80, 4);
                Label l = AddLabel(p, "主キー");
                l.Location = new Point(8, 0);
                GroupBox g = new GroupBox();
                g.Text = "属性";
                g.Location = new Point(6, 32);
                TStringList captions = new TStringList();
                captions.Text = paramTable.ReadKeys(sections[i]);
                for (int j = 0; j < captions.Count(); j++)
                {
                    CheckBox c = AddCheck(g, captions.Strings[j], false);
                    // Check boxes are laid out in two columns. For example, j = 3 gives x = 10 +
                    // 230 = 240 and y = 18 + 22 × 1 = 40.
                    c.Location = new Point(10 + 230 * (j % 2), 18 + 22 * (j / 2));
                }
                // The height allows for rounded-up rows. With 5 captions, (5 + 1) / 2 = 3 rows, so
                // the height is 26 + 66 = 92.
                g.Size = new Size(470, 26 + 22 * ((captions.Count() + 1) / 2));
                p.Controls.Add(g);
                infoReadMenuTab.TabPages.Add(p);
            }
            // These static fields are assigned before readOnCheckList is called and before the
            // select-all buttons can be used.
            infoRead.infoReadMenuTab = infoReadMenuTab;
            infoRead.paramTable = paramTable;
            FlowLayoutPanel opt = AddFlow(page, DockStyle.Top);
            AddButton(opt, "全選択", delegate { infoRead.infoRead_AllGroupBox_Check(infoReadMenuTab.SelectedTab, true); }, false);
            AddButton(opt, "全解除", delegate { infoRead.infoRead_AllGroupBox_Check(infoReadMenuTab.SelectedTab, false); }, false);
            AddButton(opt, "実行", delegate { infoReadRun(); }, true);
            AddButton(opt, "保存", delegate { SaveList(infoReadListView, infoRead.SaveToFile); }, true);
            AddPathLists(page, out infoSelectList, out infoExcludeList);
            // Passes an IniFile opened on CommonFunc.crd joined with edit_pare.param_ini_FileName.
            infoRead.readOnCheckList(new IniFile(CommonFunc.crd + edit_pare.param_ini_FileName));
        }

        internal void infoReadRun()
        {
            infoRead obj = new infoRead();
            Wire(obj);
            obj.read_selectList = infoSelectList.Items;
            obj.read_excludeList = infoExcludeList.Items;
            infoReadListView.Clear();
            obj.infoReadListView = infoReadListView;
            // Only the path lists and the result view are passed here. The attribute choices stay
            // in infoReadMenuTab.
            Run("情報収集", obj.exec, infoReadListView);
        }
        #endregion

        #region グループ所属取得 (grpInfoRead)
        internal ListBox grpSelectList, grpExcludeList;
        internal ListView grpInfoListView;
        internal RadioButton grpJoinRadio, grpMemberRadio, grpCsvRadio, grpTreeRadio, grpTabRadio;
        internal ComboBox grpMainKeyCombo, grpElementKeyCombo;
        internal CheckBox grpInfoRead_objTypeCheck;
        private TextBox grpSampleText;

        private RadioButton AddRadio(Control parent, string text, bool check)
        {
            // Radio buttons in the same container exclude one another. That is why the mode choice
            // and the format choice each get their own flow panel below.
            RadioButton r = new RadioButton();
            r.Text = text;
            r.AutoSize = true;
            r.Checked = check;
            parent.Controls.Add(r);
            return r;
        }

        private void grpInfoReadInit()
        {
            TabPage page = AddPage("グループ所属取得");
            grpInfoListView = AddResultList(page);
            grpSampleText = AddMultiText(page, DockStyle.Right, false);
            grpSampleText.Width = 300;
            FlowLayoutPanel opt2 = AddFlow(page, DockStyle.Top);
            AddLabel(opt2, "主キー");
            grpMainKeyCombo = AddCombo(opt2, 130, "AdsPath", "コンテナ名", "階層表現", "親DN,コンテナ名");
            AddLabel(opt2, "要素キー");
            grpElementKeyCombo = AddCombo(opt2, 130, "アカウント名", "コンテナ名", "階層表現", "AdsPath");
            grpInfoRead_objTypeCheck = AddCheck(opt2, "種別を出力", false);
            AddButton(opt2, "インポート形式", delegate
            {
                // The combos and the check box are passed by ref so the helper can change their
                // selections for the import format.
                grpInfoRead.grpInfoRead_setImport_style(grpJoinRadio.Checked, grpMemberRadio.Checked, grpCsvRadio.Checked,
                    grpTreeRadio.Checked, grpTabRadio.Checked, ref grpMainKeyCombo, ref grpElementKeyCombo, ref grpInfoRead_objTypeCheck);
            }, false);
            AddButton(opt2, "実行", delegate { grpInfoReadRun(); }, true);
            AddButton(opt2, "保存", delegate { SaveList(grpInfoListView, grpInfoRead.SaveToFile); }, true);
            FlowLayoutPanel opt1 = AddFlow(page, DockStyle.Top);
            FlowLayoutPanel mode = AddFlow(opt1, DockStyle.None);
            grpJoinRadio = AddRadio(mode, "所属グループ取得", true);
            grpMemberRadio = AddRadio(mode, "グループメンバシップ", false);
            FlowLayoutPanel form = AddFlow(opt1, DockStyle.None);
            grpCsvRadio = AddRadio(form, "CSV形式", true);
            grpTreeRadio = AddRadio(form, "ツリー形式", false);
            grpTabRadio = AddRadio(form, "タブ形式", false);
            AddPathLists(page, out grpSelectList, out grpExcludeList);
            grpMainKeyCombo.SelectedIndexChanged += delegate { grpInfoReadOption(false); };
            grpElementKeyCombo.SelectedIndexChanged += delegate { grpInfoReadOption(false); };
            grpInfoRead_objTypeCheck.CheckedChanged += delegate { grpInfoReadOption(false); };
            foreach (RadioButton r in new RadioButton[] { grpJoinRadio, grpMemberRadio, grpCsvRadio, grpTreeRadio, grpTabRadio })
                r.CheckedChanged += delegate(object s, EventArgs e) { if (((RadioButton)s).Checked) grpInfoReadOption(true); };
            // Sets default keys and the first sample at startup.
            grpInfoReadOption(true);
        }

        // モードと形式が変わったら既定のキーを選び、見本を作り直す
        private void grpInfoReadOption(bool defaults)
        {
            // Changing a combo's selection here also raises its SelectedIndexChanged handler,
            // which rebuilds the sample with defaults = false. The call below then rebuilds it
            // once more with the final settings.
            if (defaults)
                grpInfoRead.grpInfoReadDefaultResult(grpJoinRadio.Checked, grpMemberRadio.Checked, grpCsvRadio.Checked,
                    grpTreeRadio.Checked, grpTabRadio.Checked, ref grpMainKeyCombo, ref grpElementKeyCombo);
            grpSampleText.Text = grpInfoRead.grpInfoReadSampleViewText(grpInfoRead_objTypeCheck.Checked, grpJoinRadio.Checked,
                grpMemberRadio.Checked, grpCsvRadio.Checked, grpTreeRadio.Checked, grpTabRadio.Checked,
                grpMainKeyCombo.SelectedIndex, grpElementKeyCombo.SelectedIndex);
        }

        internal void grpInfoReadRun()
        {
            grpInfoRead obj = new grpInfoRead();
            Wire(obj);
            obj.read_selectList = grpSelectList.Items;
            obj.read_excludeList = grpExcludeList.Items;
            grpInfoListView.Clear();
            obj.gprInfoRead_ListView = grpInfoListView;
            // Only two modes exist: the joined-groups radio, or membership for any other state.
            obj.getMode = grpJoinRadio.Checked ? grpInfoRead.mdJoinGrp : grpInfoRead.mdMember;
            // 0 is CSV, 1 is tree and 2 is tab format.
            obj.resultType = grpCsvRadio.Checked ? 0 : grpTreeRadio.Checked ? 1 : 2;
            // The keys are passed as indices, so they depend on the item order of the combos built
            // in grpInfoReadInit.
            obj.mainKey_Index = grpMainKeyCombo.SelectedIndex;
            obj.elementKey_Index = grpElementKeyCombo.SelectedIndex;
            obj.g_objTypeFlg = grpInfoRead_objTypeCheck.Checked;
            Run("グループ所属取得", obj.exec, grpInfoListView);
        }
        #endregion

        #region 存在確認 (exists_check)
        internal TextBox existsTextBox;

        private void existsCheckInit()
        {
            TabPage page = AddPage("存在確認");
            existsTextBox = AddMultiText(page, DockStyle.Fill, true);
            FlowLayoutPanel opt = AddFlow(page, DockStyle.Top);
            AddButton(opt, "実行", delegate { existsCheckRun(); }, true);
            AddLabel(opt, "1行に1パス。実行後は存在しないパスが残ります");
        }

        internal void existsCheckRun()
        {
            exists_check obj = new exists_check();
            Wire(obj);
            TStringList l = new TStringList();
            // Assigning Text splits the box contents into one entry per line.
            l.Text = existsTextBox.Text;
            // The list is passed by ref. No result list is hidden because this tab shows its
            // output in the text box.
            Run("存在確認", delegate { obj.exec(ref l); }, null);
            // Written back even if exec threw, because Run catches the exception. Per the tab's
            // label, the lines left are the paths that do not exist.
            existsTextBox.Text = l.Text;
        }
        #endregion

        #region サーバローカルダンプ (winNTDump)
        internal TextBox ntServerText, ntUserText, ntPassText;
        internal ComboBox ntModeCombo;
        internal CheckBox[] ntFlagChecks;
        private int[] ntFlags;
        internal CheckBox ntInvalidGrpCheck;
        internal ListView winNTdumpListView;

        private void winNTDumpInit()
        {
            TabPage page = AddPage("サーバローカルダンプ");
            winNTdumpListView = AddResultList(page);
            FlowLayoutPanel flags = AddFlow(page, DockStyle.Top);
            string[] captions = { "説明", "SID", "フルネーム", "次回ログオン時にパスワード変更が必要", "パスワードを変更できない",
                "パスワードを無期限にする", "アカウントは無効", "ロックアウト" };
            // This array runs parallel to captions: ntFlags[i] is the flag for check box i, so the
            // two must keep the same order and length.
            ntFlags = new int[] { winNTDump.dumpflg_Description, winNTDump.dumpflg_SID, winNTDump.dumpflg_Fullname,
                winNTDump.dumpflg_PASSWORD_EXPIRED, winNTDump.dumpflg_PASSWD_CANT_CHANGE, winNTDump.dumpflg_DONT_EXPIRE_PASSWD,
                winNTDump.dumpflg_ACCOUNTDISABLE, winNTDump.dumpflg_LOCKOUT };
            ntFlagChecks = new CheckBox[captions.Length];
            for (int i = 0; i < captions.Length; i++) ntFlagChecks[i] = AddCheck(flags, captions[i], true);
            ntInvalidGrpCheck = AddCheck(flags, "メンバのいないグループも出力", false);
            FlowLayoutPanel opt = AddFlow(page, DockStyle.Top);
            AddLabel(opt, "サーバ");
            ntServerText = AddText(opt, 140, "");
            AddLabel(opt, "ユーザ");
            ntUserText = AddText(opt, 160, "");
            AddLabel(opt, "パスワード");
            ntPassText = AddText(opt, 120, "");
            // The password is only masked on screen; winNTDumpRun copies it into the worker as a
            // plain string.
            ntPassText.UseSystemPasswordChar = true;
            ntModeCombo = AddCombo(opt, 110, "ダンプ", "グループ情報");
            AddButton(opt, "実行", delegate { winNTDumpRun(); }, true);
            AddButton(opt, "保存", delegate { SaveList(winNTdumpListView, winNTDump.SaveToFile); }, true);
        }

        internal void winNTDumpRun()
        {
            winNTDump obj = new winNTDump();
            Wire(obj);
            winNTdumpListView.Clear();
            obj.winNTdumpListView = winNTdumpListView;
            obj.serverName = ntServerText.Text;
            obj.userName = ntUserText.Text;
            obj.passWord = ntPassText.Text;
            obj.getMode = winNTDump.ListMode(ntModeCombo.Text);
            // Starts from 0 and ORs in the flag of each checked box. For example, only SID and
            // Lockout checked gives dumpflg_SID | dumpflg_LOCKOUT.
            obj.dumpflg = 0;
            for (int i = 0; i < ntFlagChecks.Length; i++)
                if (ntFlagChecks[i].Checked) obj.dumpflg |= ntFlags[i];
            obj.getInvalidMemberGrpFlg = ntInvalidGrpCheck.Checked;
            Run("ｻｰﾊﾞﾛｰｶﾙﾀﾞﾝﾌﾟ", obj.exec, winNTdumpListView);
        }
        #endregion

        #region 新規作成・一括編集 (newcreate, listedit, pcEdit, grpInfoEdit と preview)
        internal ComboBox csvKindCombo;
        internal ListView csvListView;
        internal ComboBox[] csvColumnCombos;
        private TextBox[] csvColumnTexts;
        private preview csvPreview;
        private string csvFileName;

        private void csvEditInit()
        {
            TabPage page = AddPage("新規作成・一括編集");
            csvListView = AddResultList(page);
            csvListView.MultiSelect = false;
            csvListView.HideSelection = false;
            csvListView.SelectedIndexChanged += delegate
            {
                // Shows the values of the selected CSV row in the read-only text boxes under the
                // column combos.
                if (csvListView.SelectedItems.Count > 0) csvPreview.SelectedPreview(csvListView.SelectedItems[0], csvColumnTexts);
            };
            FlowLayoutPanel columns = AddFlow(page, DockStyle.Top);
            // The number of column slots is fixed by the preview class, and each slot is a combo
            // stacked over a read-only text box.
            int n = preview.get_max_item_static();
            csvColumnCombos = new ComboBox[n];
            csvColumnTexts = new TextBox[n];
            for (int i = 0; i < n; i++)
            {
                FlowLayoutPanel col = AddFlow(columns, DockStyle.None);
                col.FlowDirection = FlowDirection.TopDown;
                // These combos start empty; csvOpen fills them once a file and kind are known.
                csvColumnCombos[i] = AddCombo(col, 104);
                csvColumnTexts[i] = AddText(col, 104, "");
                csvColumnTexts[i].ReadOnly = true;
            }
            FlowLayoutPanel opt = AddFlow(page, DockStyle.Top);
            csvKindCombo = AddCombo(opt, 150, "ユーザ作成", "グループ作成", "コンピュータ作成", "ユーザ情報編集", "コンピュータ編集", "グループ属性編集");
            // Changing the kind reopens the last file, so the preview and column choices are
            // rebuilt for the new kind.
            csvKindCombo.SelectedIndexChanged += delegate { if (csvFileName != null) csvOpen(csvFileName); };
            AddButton(opt, "CSVを開く", delegate
            {
                string fn = AskFile(new OpenFileDialog(), "CSV (*.csv)|*.csv|すべて (*.*)|*.*");
                if (fn != null) csvOpen(fn);
            }, true);
            AddButton(opt, "実行", delegate { csvEditRun(); }, true);
        }

        // 種類に合うプレビューを作り、列の割り当て候補を表のキーから作る
        internal void csvOpen(string fn)
        {
            string sec;
            int type;
            // Combo index 0–5 picks the preview class and the parameter section. The default
            // branch covers index 5, group attribute edit.
            switch (csvKindCombo.SelectedIndex)
            {
                case 0: csvPreview = new newcreate_preview(); sec = AdwParamValue.user_Sec; type = AdwParamValue.user_TypeIndex; break;
                case 1: csvPreview = new grpcreate_preview(); sec = AdwParamValue.group_Sec; type = AdwParamValue.group_TypeIndex; break;
                case 2: csvPreview = new pccreate_preview(); sec = AdwParamValue.pc_Sec; type = AdwParamValue.pc_TypeIndex; break;
                case 3: csvPreview = new listedit_preview(); sec = AdwParamValue.user_Sec; type = AdwParamValue.user_TypeIndex; break;
                case 4: csvPreview = new pcedit_preview(); sec = AdwParamValue.pc_Sec; type = AdwParamValue.pc_TypeIndex; break;
                default: csvPreview = new grpinfoedit_preview(); sec = AdwParamValue.group_Sec; type = AdwParamValue.group_TypeIndex; break;
            }
            csvPreview.paramTable = paramTable;
            csvPreview.typeIndex = type;
            TStringList k = new TStringList();
            k.Text = paramTable.ReadKeys(sec);
            // Slot 0 is the unused marker and the section keys follow. For example, 3 keys give an
            // array of 4.
            csvPreview.cb_itm = new string[k.Count() + 1];
            csvPreview.cb_itm[0] = preview.non_use;
            for (int i = 0; i < k.Count(); i++) csvPreview.cb_itm[i + 1] = k.Strings[i];

            // The file name is stored before loading, so a later kind change retries the same file
            // even if this load fails.
            csvFileName = fn;
            csvListView.Clear();
            for (int i = 0; i < csvColumnCombos.Length; i++)
            {
                csvColumnCombos[i].Items.Clear();
                csvColumnTexts[i].Text = "";
            }
            // Column 0 is fixed to AdsPath after all combos and texts are cleared. ColumnSetting
            // then fills the combos for this file.
            csvColumnCombos[0].Items.Add("AdsPath");
            csvColumnCombos[0].SelectedIndex = 0;
            try
            {
                csvPreview.ColumnSetting(fn, csvColumnCombos);
                // A negative row count is logged as no data. Exceptions from either call are
                // logged rather than thrown.
                if (csvPreview.ReadOnCSV(fn, csvListView, csvColumnTexts) < 0) errLogAdd(csvKindCombo.Text, "データがありません", fn, "");
            }
            catch (Exception ex)
            {
                errLogAdd(csvKindCombo.Text, ex.Message, fn, "");
            }
        }

        internal void csvEditRun()
        {
            string[] param = new string[csvColumnCombos.Length];
            for (int i = 0; i < param.Length; i++)
                param[i] = csvColumnCombos[i].SelectedIndex >= 0 ? csvColumnCombos[i].Text : preview.non_use;
            switch (csvKindCombo.SelectedIndex)
            {
                case 0:
                case 1:
                case 2:
                    newcreate nc = new newcreate();
                    Wire(nc);
                    // Indices 0, 1 and 2 share the newcreate worker; only the object class
                    // differs, chosen from the same index.
                    nc.AdsClass = csvKindCombo.SelectedIndex == 0 ? newcreate.user_Md : csvKindCombo.SelectedIndex == 1 ? newcreate.group_Md : newcreate.pc_Md;
                    Run(csvKindCombo.Text, delegate { nc.exec(csvListView, param); }, null);
                    break;
                case 3:
                    listedit le = new listedit();
                    Wire(le);
                    Run(csvKindCombo.Text, delegate { le.exec(csvListView, param); }, null);
                    break;
                case 4:
                    pcEdit pe = new pcEdit();
                    Wire(pe);
                    Run(csvKindCombo.Text, delegate { pe.exec(csvListView, param); }, null);
                    break;
                default:
                    grpInfoEdit ge = new grpInfoEdit();
                    Wire(ge);
                    Run(csvKindCombo.Text, delegate { ge.exec(csvListView, param); }, null);
                    break;
            }
        }
        #endregion

        #region OU作成 (oucreate)
        internal TextBox ouListTextBox, ouDomainTextBox;

        private void ouCreateInit()
        {
            TabPage page = AddPage("OU作成");
            ouListTextBox = AddMultiText(page, DockStyle.Fill, true);
            FlowLayoutPanel opt = AddFlow(page, DockStyle.Top);
            AddLabel(opt, "ドメイン");
            ouDomainTextBox = AddText(opt, 200, "");
            AddButton(opt, "実行", delegate { ouCreateRun(); }, true);
            AddLabel(opt, "1行に1つのOU。タブの数で階層を表します");
        }

        internal void ouCreateRun()
        {
            oucreate obj = new oucreate();
            Wire(obj);
            TStringList l = new TStringList();
            l.Text = ouListTextBox.Text;
            // Each line of the text box is one OU; the domain text is trimmed of surrounding
            // spaces first.
            Run("OU作成", delegate { obj.exec(l, ouDomainTextBox.Text.Trim()); }, null);
        }
        #endregion

        #region グループ所属編集 (grpedit, grpEditcrOu)
        internal TextBox grpEditTextBox;
        internal ComboBox grpEditModeCombo;
        internal RadioButton grpEditCsvRadio, grpEditTabRadio;
        internal CheckBox grpEditOuCheck;
        private TextBox grpEditDescText;
        /// <summary>
        /// Maps combo index to edit mode. Indices 0–2 give 0, 1 and 2, and indices 3–5 give 10, 11
        /// and 12, so "グループメンバ削除" at index 4 becomes 11. It must have one entry per combo item.
        /// </summary>
        private static readonly int[] grpEditModes = { 0, 1, 2, 10, 11, 12 };

        private void grpEditInit()
        {
            TabPage page = AddPage("グループ所属編集");
            grpEditTextBox = AddMultiText(page, DockStyle.Fill, true);
            grpEditDescText = AddMultiText(page, DockStyle.Right, false);
            grpEditDescText.Width = 420;
            FlowLayoutPanel opt = AddFlow(page, DockStyle.Top);
            grpEditModeCombo = AddCombo(opt, 160, "グループへの所属", "グループからの脱退", "グループの上書き",
                "グループメンバ追加", "グループメンバ削除", "グループメンバ上書き");
            FlowLayoutPanel style = AddFlow(opt, DockStyle.None);
            grpEditCsvRadio = AddRadio(style, "CSV形式", true);
            grpEditTabRadio = AddRadio(style, "タブ形式", false);
            grpEditOuCheck = AddCheck(opt, "OU単位", false);
            AddButton(opt, "実行", delegate { grpEditRun(); }, true);
            grpEditModeCombo.SelectedIndexChanged += delegate { grpEditDesc(); };
            // Only the CSV radio is watched. Selecting either radio also changes the CSV radio's
            // Checked state, so both switches refresh the description.
            grpEditCsvRadio.CheckedChanged += delegate { grpEditDesc(); };
            grpEditOuCheck.CheckedChanged += delegate { grpEditDesc(); };
            grpEditDesc();
        }

        private void grpEditDesc()
        {
            int mode = grpEditModes[grpEditModeCombo.SelectedIndex];
            // With the OU check set, the description comes from grpEditcrOu and the CSV/tab choice
            // is ignored.
            grpEditDescText.Text = grpEditOuCheck.Checked ? grpEditcrOu.getModeDescription(mode)
                : grpedit.getModeDescription(grpEditCsvRadio.Checked, grpEditTabRadio.Checked, mode);
        }

        internal void grpEditRun()
        {
            int mode = grpEditModes[grpEditModeCombo.SelectedIndex];
            // In OU mode the list style is not used; only the edit mode is passed.
            if (grpEditOuCheck.Checked)
            {
                grpEditcrOu o = new grpEditcrOu();
                Wire(o);
                o.edit_mode = mode;
                Run("グループ所属編集", delegate { o.exec(grpEditTextBox); }, null);
                return;
            }
            grpedit g = new grpedit();
            Wire(g);
            g.list_mode = grpEditCsvRadio.Checked ? grpedit.csv_Md : grpedit.tab_Md;
            g.edit_mode = mode;
            Run("グループ所属編集", delegate { g.exec(grpEditTextBox); }, null);
        }
        #endregion

        #region ドメインエクスポート (export_domain)
        internal ListBox exportSelectList, exportExcludeList;
        internal CheckBox exportOuCheck, exportUserCheck, exportGroupCheck, exportPcCheck, exportMemberCheck;
        internal TextBox exportFolderText;
        private TextBox exportLogText;

        private void exportInit()
        {
            TabPage page = AddPage("ドメインエクスポート");
            exportLogText = AddMultiText(page, DockStyle.Fill, false);
            FlowLayoutPanel opt = AddFlow(page, DockStyle.Top);
            exportOuCheck = AddCheck(opt, "OU", true);
            exportUserCheck = AddCheck(opt, "ユーザ", true);
            exportGroupCheck = AddCheck(opt, "グループ", true);
            exportPcCheck = AddCheck(opt, "コンピュータ", true);
            exportMemberCheck = AddCheck(opt, "グループメンバシップ", true);
            AddLabel(opt, "出力フォルダ");
            exportFolderText = AddText(opt, 260, "");
            AddButton(opt, "参照", delegate
            {
                FolderBrowserDialog dlg = new FolderBrowserDialog();
                if (dlg.ShowDialog(this) == DialogResult.OK) exportFolderText.Text = dlg.SelectedPath;
                dlg.Dispose();
            }, true);
            AddButton(opt, "実行", delegate { exportRun(); }, true);
            AddPathLists(page, out exportSelectList, out exportExcludeList);
        }

        internal void exportRun()
        {
            // Trailing separators are removed. For example, "C:\out\" becomes "C:\out".
            string folder = exportFolderText.Text.TrimEnd('\\', '/');
            // An empty or missing folder is logged and nothing runs. The worker is created only
            // after this check.
            if (!System.IO.Directory.Exists(folder))
            {
                errLogAdd("エクスポート", "出力フォルダが存在しません", folder, "");
                return;
            }
            export_domain obj = new export_domain();
            // The export tab's own text box becomes the worker's detailed log, in addition to the
            // shared log.
            Wire(obj, exportLogText);
            obj.select_listbox = exportSelectList.Items;
            obj.exclude_listbox = exportExcludeList.Items;
            obj.export_flg_ou = exportOuCheck.Checked;
            obj.export_flg_user = exportUserCheck.Checked;
            obj.export_flg_group = exportGroupCheck.Checked;
            obj.export_flg_pc = exportPcCheck.Checked;
            obj.export_flg_group_membership = exportMemberCheck.Checked;
            Run("エクスポート", delegate { obj.exec(folder); }, null);
        }
        #endregion

        #region ドメインインポート (import_domain)
        internal TextBox importFileText;
        internal CheckBox importOuCheck, importUserCheck, importGroupCheck, importPcCheck, importMemberCheck, importContinueCheck;
        private TextBox importInfoText, importLogText;

        private void importInit()
        {
            TabPage page = AddPage("ドメインインポート");
            importLogText = AddMultiText(page, DockStyle.Fill, false);
            importInfoText = AddMultiText(page, DockStyle.Top, false);
            importInfoText.Height = 90;
            FlowLayoutPanel opt = AddFlow(page, DockStyle.Top);
            importOuCheck = AddCheck(opt, import_domain.import_j_str_ou, false);
            importUserCheck = AddCheck(opt, import_domain.import_j_str_user, false);
            importGroupCheck = AddCheck(opt, import_domain.import_j_str_group, false);
            importPcCheck = AddCheck(opt, import_domain.import_j_str_computer, false);
            importMemberCheck = AddCheck(opt, import_domain.import_j_str_groupmenbership, false);
            importContinueCheck = AddCheck(opt, "警告で止めない", false);
            AddLabel(opt, "adw.exp");
            importFileText = AddText(opt, 300, "");
            // The path is read-only, so it is set only through the open dialog and importOpen.
            importFileText.ReadOnly = true;
            AddButton(opt, "開く", delegate
            {
                string fn = AskFile(new OpenFileDialog(), "adw.exp|adw.exp|すべて (*.*)|*.*");
                if (fn != null) importOpen(fn);
            }, true);
            AddButton(opt, "実行", delegate { importRun(); }, true);
        }

        // adw.exp の内容を示し、含まれるものだけチェックできるようにする
        internal void importOpen(string fn)
        {
            TStringList msg = new TStringList();
            int flg = 0;
            importFileText.Text = fn;
            importInfoText.Text = import_domain.open_exportFile(fn, ref flg, ref msg) + "\r\n" + msg.Text;
            CheckBox[] checks = { importOuCheck, importUserCheck, importGroupCheck, importPcCheck, importMemberCheck };
            // Bit i of flg controls checks[i]. For example, flg = 5 (binary 101) enables and
            // checks the OU and group boxes and disables and clears the others.
            for (int i = 0; i < checks.Length; i++) checks[i].Enabled = checks[i].Checked = (flg & (1 << i)) != 0;
        }

        internal void importRun()
        {
            // Does nothing until a file has been opened.
            if (importFileText.Text == "") return;
            import_domain obj = new import_domain();
            Wire(obj, importLogText);
            obj.import_flg_ou = importOuCheck.Checked;
            obj.import_flg_user = importUserCheck.Checked;
            obj.import_flg_group = importGroupCheck.Checked;
            obj.import_flg_pc = importPcCheck.Checked;
            obj.import_flg_group_membership = importMemberCheck.Checked;
            obj.warning_ContinueFlg = importContinueCheck.Checked;
            Run("インポート", delegate { obj.exec(importFileText.Text); }, null);
        }
        #endregion

        #region ディレクトリ参照 (adThread)
        /// <summary>
        /// One reader is shared by every tree selection. vListViewItems holds the rows the virtual
        /// list displays. The two fields below track the reader for dirTreeTimer.
        /// </summary>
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
            // Setting the index raises filterComboBox_SelectedIndexChanged, but no node is
            // selected yet, so nothing loads.
            filterComboBox.SelectedIndex = 0;
            string dn = CommonFunc_Directory.GetRootDSE();
            // An empty RootDSE result leaves the tree empty and logs that the domain cannot be
            // reached.
            if (dn == "")
            {
                errLogAdd("ディレクトリ参照", "ドメインへアクセスできません", "", "");
                return;
            }
            TreeNode root = ouTreeView.Nodes.Add(CommonFunc.DCtoFQDN(dn));
            // The root shows a DNS-style name, but its Tag keeps the DN that dirTreePath appends.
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
            // A running read is asked to stop and then waited for. DoEvents keeps the window
            // pumping messages meanwhile, so other handlers can run during the wait.
            if (adt.ThreadRunning)
            {
                adt.Terminate = true;
                while (adt.ThreadRunning) Application.DoEvents();
            }
            // The virtual size is set to 0 before the list is cleared, so RetrieveVirtualItem is
            // never asked for an index that no longer exists.
            cnListView.VirtualListSize = 0;
            vListViewItems.Clear();
            string path = dirTreePath(node);
            try
            {
                // Reading NativeObject forces a bind, so an unreachable path is logged and the
                // reader is never started.
                object o = new DirectoryEntry(path, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure).NativeObject;
            }
            catch (Exception ex)
            {
                errLogAdd("ディレクトリ参照", "アクセスできません", path, ex.Message);
                return;
            }
            LogAdd("ディレクトリ参照", "アクセスします", path, "");
            // The node is kept so the timer can expand it and log its path once the reader ends.
            adt.pre = node;
            adt.filterType = filterComboBox.SelectedIndex;
            // Resets the timer's bookkeeping for this read.
            dirTreeSawRunning = false;
            dirTreeIdle = 0;
            adt.adThreadCall(path);
            dirTreeTimer.Start();
        }

        private void dirTreeTimer_Tick(object sender, EventArgs e)
        {
            // Ticks every 200 ms. The read counts as finished once the reader has been seen
            // running and has stopped, or after 10 ticks (about 2 s) without ever seeing it run.
            // That covers a reader that ends before the first tick: ticks 1–9 return, and tick 10
            // goes on.
            dirTreeSawRunning |= adt.ThreadRunning;
            if (adt.ThreadRunning || (!dirTreeSawRunning && ++dirTreeIdle < 10)) return;
            dirTreeTimer.Stop();
            adt.pre.Expand();
            // The log reports either that the read was stopped or how many items were collected.
            if (adt.Terminate) LogAdd("ディレクトリ参照", "中止されました", dirTreePath(adt.pre), "");
            else LogAdd("ディレクトリ参照", vListViewItems.Count.ToString() + "件取得しました", dirTreePath(adt.pre), "");
        }

        private void ouTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            dirTreeRun(e.Node);
        }

        private void filterComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A new filter reloads the selected node; with no selection it does nothing.
            if (ouTreeView.SelectedNode != null) dirTreeRun(ouTreeView.SelectedNode);
        }

        private void cnListView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // Serves rows straight from vListViewItems by index. VirtualListSize must not exceed
            // its Count, or this lookup throws.
            e.Item = (ListViewItem)vListViewItems[e.ItemIndex];
        }
        #endregion
    }
}
