/*
 * Lists Active Directory objects reached from each start path in read_selectList into a WinForms
 * ListView, and saves such a list to a Shift_JIS text file. exec picks one of two walks by
 * dump_mode: the flat walk (DNDumpStart, DNDump, recursive DNDumpContainer, DNWrite) writes one
 * row per object in DN, hierarchical or CSV layout, while the tree walk (TreeDumpStart, TreeDump,
 * Tree_DumpContainer) sorts and deduplicates start paths and hands rows to addumpTreeProc. Both
 * walks test the bit mask include_FilterIndex to decide which object kinds get rows. SaveToFile
 * later recovers the layout from the first column's header text, so the header labels set here
 * also serve as the mode marker for saving.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ADW
{
    /// <summary>
    /// Callers set dump_mode, g_objTypeFlg, Mainkey_index, include_FilterIndex and dumpListView
    /// before exec; the selection lists, logging, abort check and exclusion test it uses come from
    /// its base class.
    /// </summary>
    class addump: readOnAD
    {
        /// <summary>
        /// Mode codes held in dump_mode. ListMode maps the header labels below back to these codes
        /// and returns 0 for any other text.
        /// </summary>
        public const int DNDumpMd = 1;
        public const int RegulaDumpMd = 2;
        public const int CSVDumpMd = 3;
        public const int TreeDumpMd = 4;

        private const string msg_title = "リスト出力";

        /// <summary>
        /// Header text put on column 0. SaveToFile reads it back through ListMode to choose the
        /// save format, so each label and its mode code must stay paired.
        /// </summary>
        private const string  DNDumpMd_s = "DN形式";

        private const string RegulaDumpMd_s = "階層形式";

        private const string CSVDumpMd_s = "CSV形式";

        /// <summary>
        /// Protected because export_ou also passes this label to Tree_ResultCleanUp.
        /// </summary>
        protected const string TreeDumpMd_s = "ツリー形式";

        /// <summary>
        /// Any value other than the four codes makes exec take the flat walk, and DNColumnsInit and
        /// DNWrite then add no mode-specific columns, so rows stay empty.
        /// </summary>
        public int dump_mode;
        /// <summary>
        /// When true, an extra leading column holds each object's schema class name, and every
        /// later column shifts right by one.
        /// </summary>
        public bool g_objTypeFlg;
        /// <summary>
        /// Used only by the tree walk, where it is handed to addumpTreeProc to pick the key shown
        /// for each row.
        /// </summary>
        public int Mainkey_index;

        public ListView dumpListView;

        /// <summary>
        /// Bit flags tested against include_FilterIndex; volumes and print queues share
        /// include_flg_anon.
        /// </summary>
        public static int include_flg_user      = 0x01;
        public static int include_flg_group     = 0x02;
        public static int include_flg_pc        = 0x04;
        public static int include_flg_ou        = 0x08;
        public static int include_flg_anon  = 0x40;
        /// <summary>
        /// The default 0x7f covers all five flags (0x01, 0x02, 0x04, 0x08 and 0x40), so every kind
        /// is listed until a caller narrows it; export_ou sets it to include_flg_ou alone.
        /// </summary>
        public int include_FilterIndex = 0x7f;

        /// <summary>
        /// Only logs the abort; each caller breaks out of its loop right after calling this.
        /// </summary>
        private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
        }

        public void exec()
        {
            // Writes a bracketed section marker first, so the failing paths that DNDump and
            // TreeDump later pass to errEntryAdd follow it.
            errEntryAdd("[リスト出力]");

            // リストを空白削除
            ListRemoveBlank();

            // Only TreeDumpMd takes the tree walk; DN, hierarchical, CSV and unknown codes all
            // take the flat walk.
            if (dump_mode == TreeDumpMd)
            {
                TreeDumpStart();
            }
            else
            {
                DNDumpStart();
            }
        }

        //----------------
        //DN形式抽出
        //----------------
        private void DNDumpStart()
        {
            //ヘッダ表記
            DNColumnsInit();

            // Repainting is suspended while rows are added; the abort path uses break rather than
            // return so EndUpdate below still runs.
            dumpListView.BeginUpdate();
            // Start paths are walked one by one; this loop checks for abort only after a whole
            // start path's subtree is done, while DNDumpContainer also checks between children.
            for (int i=0; i<read_selectList.Count; i++)
            {
                LogAdd(msg_title, "アクセスします", read_selectList[i].ToString() , "");

                DNDump(read_selectList[i].ToString());
                //abort
                if (AbortCheck())
                {
                    abortFunc();
                    break;
                }
            }
            dumpListView.EndUpdate();

            //戻り値の表記
            StatusPanelUpdate(g_cnt.ToString() + " 個取得");
            LogAdd(msg_title, g_cnt.ToString() + "件取得しました", "", "");
        }

        /// <summary>
        /// Handles one start path: skips it if excluded, resolves it to a DirectoryEntry, writes a
        /// row for the start object if its kind passes the filter, and for container kinds walks
        /// the children. A path that cannot be resolved is logged and recorded with errEntryAdd,
        /// and the walk moves on instead of throwing.
        /// </summary>
        private void DNDump(string DomainPath)
        {
            // 除外対象と一致するかどうか調べる
            if (SerchExclude(DomainPath, msg_title))
            {
                return;
            }

            // Runs after the exclusion test, so exclusion is matched against the path as given,
            // not the adjusted one.
            CommonFunc.debug_DomainPath(ref DomainPath);

            string errMsg = "";
            DirectoryEntry AdObj;

            if (!de_exists_getObj(DomainPath, ref errMsg, out AdObj))
            {
                errLogAdd(msg_title, errMsg, DomainPath, "");
                errEntryAdd(DomainPath);
                return;
            }

            string DN = "LDAP://" + AdObj.Properties["distinguishedName"].Value.ToString();
            string objType = AdObj.SchemaClassName;
            string sName;

            //オブジェクトタイプ
            switch (CommonFunc.ADTypejudge(objType))
            {
                // Container kinds get their own row only when include_flg_ou is set, but their
                // children are walked either way, so clearing the OU flag still lists users and
                // groups inside containers.
                case TADTypes.domaindns:
                case TADTypes.organizationalunit:
                case TADTypes.builtindomain:
                case TADTypes.container:
                    if ((include_FilterIndex & include_flg_ou) > 0)
                    {
                        sName = AdObj.Properties["name"].Value.ToString();
                        DNWrite(DN, sName, objType, g_objTypeFlg);
                    }

                    //子
                    DNDumpContainer(AdObj);
                    break;

                // Users and groups are named by samaccountname; computers, containers, volumes and
                // print queues by name.
                case TADTypes.user:
                    if ((include_FilterIndex & include_flg_user) > 0)
                    {
                        sName = AdObj.Properties["samaccountname"].Value.ToString();
                        DNWrite(DN, sName, objType, g_objTypeFlg);
                    }
                    break;

                case TADTypes.group:
                    if ((include_FilterIndex & include_flg_group) > 0)
                    {
                        sName = AdObj.Properties["samaccountname"].Value.ToString();
                        DNWrite(DN, sName, objType, g_objTypeFlg);
                    }

                    break;
                case TADTypes.computer:
                    if ((include_FilterIndex & include_flg_pc) > 0)
                    {
                        sName = AdObj.Properties["name"].Value.ToString();
                        DNWrite(DN, sName, objType, g_objTypeFlg);
                    }
                    break;

                // Volumes and print queues are both switched by the single include_flg_anon bit.
                case TADTypes.volume:
                case TADTypes.printqueue:
                    if ((include_FilterIndex & include_flg_anon) > 0)
                    {
                        sName = AdObj.Properties["name"].Value.ToString();
                        DNWrite(DN, sName, objType, g_objTypeFlg);
                    }
                    break;
            }
            // Kinds not matched above write nothing and are just disposed.
            AdObj.Dispose();
        }

        /// <summary>
        /// Recursive depth-first walk: each child is checked for abort, tested for exclusion using
        /// its rebuilt DN path, written if its kind passes the filter, and container children are
        /// fully descended before the next sibling. An abort breaks only the current level; each
        /// enclosing level stops at its own check before its next child, as long as AbortCheck
        /// keeps reporting the abort.
        /// </summary>
        private void DNDumpContainer(DirectoryEntry ContainerObj)
        {
            string path;

            //子を走査する
            foreach (DirectoryEntry Obj in ContainerObj.Children)
            {
                // 処理中断のチェック
                if (AbortCheck())
                {
                    break;
                }


                //DN表記
                path = "LDAP://" + Obj.Properties["distinguishedName"].Value.ToString();

                //#除外対象と一致するかどうか調べる
                if (SerchExclude(path, msg_title))
                {
                    // An excluded child is disposed and its whole subtree skipped, because the
                    // recursion happens only inside the switch below.
                    Obj.Dispose();
                    continue;
                }

                //オブジェクトタイプ
                string objType = Obj.SchemaClassName;
                string sName;
                
                switch (CommonFunc.ADTypejudge(objType))
                {
                    case TADTypes.unknown:
                        break;

                    case TADTypes.domaindns:
                    case TADTypes.organizationalunit:
                    case TADTypes.builtindomain:
                    case TADTypes.container:
                        if ((include_FilterIndex & include_flg_ou) > 0)
                        {
                            sName = Obj.Properties["name"].Value.ToString();
                            DNWrite(path, sName, objType, g_objTypeFlg);
                        }

                        //子
                        DNDumpContainer(Obj);
                        break;
                    case TADTypes.user:
                        if ((include_FilterIndex & include_flg_user) > 0)
                        {
                            sName = Obj.Properties["samaccountname"].Value.ToString();
                            DNWrite(path, sName, objType, g_objTypeFlg);
                        }
                        break;
                    case TADTypes.group:
                        if ((include_FilterIndex & include_flg_group) > 0)
                        {
                            sName = Obj.Properties["samaccountname"].Value.ToString();
                            DNWrite(path, sName, objType, g_objTypeFlg);
                        }
                        break;
                    case TADTypes.computer:
                        if ((include_FilterIndex & include_flg_pc) > 0)
                        {
                            sName = Obj.Properties["name"].Value.ToString();
                            DNWrite(path, sName, objType, g_objTypeFlg);
                        }
                        break;

                    case TADTypes.volume:
                    case TADTypes.printqueue:
                        if ((include_FilterIndex & include_flg_anon) > 0)
                        {
                            sName = Obj.Properties["name"].Value.ToString();
                            DNWrite(path, sName, objType, g_objTypeFlg);
                        }
                        break;
                }
                // Each child entry is disposed after use, including after the recursion into it
                // has returned.
                Obj.Dispose();
            }
        }

        private void DNWrite(string path, string samname, string objtype, bool l_objTypeFlg)
        {
            cntUp();

            // Items.Add creates SubItems[0], which is the item's own text, so setting
            // SubItems[0].Text fills the first column and each SubItems.Add fills the next one.
            ListViewItem lvItem = dumpListView.Items.Add("");

            if (l_objTypeFlg)
            {
                switch (dump_mode)
                {
                    case DNDumpMd:
                        lvItem.SubItems[0].Text = objtype;
                        lvItem.SubItems.Add(path);
                        lvItem.SubItems.Add(samname);
                        break;

                    case CSVDumpMd:
                        // CSV mode keeps the whole comma-joined line in one column; SavetToCSV
                        // writes that text unchanged.
                        lvItem.Text = objtype + "," + DNtoCSV(path);
                        break;

                    case RegulaDumpMd:
                        lvItem.SubItems[0].Text = objtype;
                        lvItem.SubItems.Add(DNtoRegularization(path));
                        lvItem.SubItems.Add(samname);
                        break;
                }

            }
            else
            {
                switch (dump_mode)
                {
                    case DNDumpMd:
                        lvItem.SubItems[0].Text = path;
                        lvItem.SubItems.Add(samname);
                        break;

                    case CSVDumpMd:
                        lvItem.Text = DNtoCSV(path);
                        break;

                    case RegulaDumpMd:
                        lvItem.SubItems[0].Text = DNtoRegularization(path);
                        lvItem.SubItems.Add(samname);
                        break;
                }
            }
        }

        /// <summary>
        /// Turns a path into its RDN values listed from the outermost container inward, with the
        /// domain part dropped, e.g. CN=Taro,OU=Sales,OU=Tokyo,DC=ex,DC=com becomes
        /// Tokyo,Sales,Taro.
        /// </summary>
        private string DNtoCSV(string path)
        {
             //余分な文字削除
            path = CommonFunc.DeleteLDAP(path);
            // Cuts at the first ",dc=" in any letter case; the search uses a lowered copy, so the
            // kept part keeps its original case. The path must contain ",dc=" for this cut.
            path = path.Remove(path.ToLower().IndexOf(",dc="));

            //カンマ区切りリストにして逆順に並び替え
            TStringList strbuff = new TStringList();
            CommonFunc.DivCommna(path, ref strbuff);

            string result = "";
            string str = "";
            // Walks the parts from last to first so the outermost container comes first; each
            // value loses everything up to its first "=", and IncludeCommmaAddDblQrt is applied so
            // a value containing a comma is quoted.
            for (int i = strbuff.Count() -1; i >= 0; i--)
            {
                str = strbuff.Strings[i];
                str = str.Remove(0, str.IndexOf("=") + 1);
                str = CommonFunc_R.IncludeCommmaAddDblQrt(str);

                result = result + "," + str;
            }
            // Drops the comma the loop puts before the first value.
            result = result.Remove(0,1);

            return result;
        }

        private string DNtoRegularization(string path)
        {
            return CommonFunc_R.DNtoRegularization(path);
        }

        /// <summary>
        /// Creates columns in the order DNWrite fills them: the optional 80-wide type column first,
        /// then path (260) and name (80). The mode label always goes on column 0, which is the type
        /// column when the flag is set, and SaveToFile relies on that column's text.
        /// </summary>
        private void DNColumnsInit()
        {
            if (g_objTypeFlg)
            {
                ColumnHeader clmh = dumpListView.Columns.Add("");
                clmh.Width = 80;
            }
            switch (dump_mode)
            {
                case DNDumpMd:
                    ColumnHeader clmh1 = dumpListView.Columns.Add("");
                    clmh1.Width = 260;
                    ColumnHeader clmh0 = dumpListView.Columns.Add("");
                    clmh0.Width = 80;

                    dumpListView.Columns[0].Text = DNDumpMd_s;
                    break;

                case RegulaDumpMd:
                    ColumnHeader clmh3 = dumpListView.Columns.Add("");
                    clmh3.Width = 260;
                    ColumnHeader clmh2 = dumpListView.Columns.Add("");
                    clmh2.Width = 80;

                    dumpListView.Columns[0].Text = RegulaDumpMd_s;
                    break;

                case CSVDumpMd:
                    // CSV uses a single 300-wide column: with the type flag the type column
                    // already exists and is widened and reused, because DNWrite puts the type
                    // inside the CSV text.
                    if (g_objTypeFlg)
                    {
                        dumpListView.Columns[0].Width = 300;
                    }
                    else
                    {
                        ColumnHeader clmh4 = dumpListView.Columns.Add("");
                        clmh4.Width = 300;
                    }
                    dumpListView.Columns[0].Text = CSVDumpMd_s;
                    break;
            }
        }

        //----------------
        //ツリー形式抽出
        //----------------
        private void TreeDumpStart()
        {
            //ツリー形式は本関数のみで完結

            //開始パスだけ残して、子パスを削除
            TStringList tmpList = new TStringList();
            // Copied into a TStringList because the sort and deduplicate helpers take that type by
            // ref.
            for (int i = 0; i < read_selectList.Count; i++)
            {
                tmpList.Add(read_selectList[i].ToString());
            }
            // The sort runs before Tree_DeduplicateList, which also receives read_excludeList; the
            // rest of this method walks only the paths left in tmpList.
            CommonFunc_R.Tree_ListSort(ref tmpList);
            CommonFunc_R.Tree_DeduplicateList(ref tmpList, read_excludeList);


            //ツリー作成
            dumpListView.BeginUpdate();
            for (int i = 0; i < tmpList.Strings.Count; i++)
            {
                LogAdd(msg_title, "アクセスします", tmpList.Strings[i], "");

                TreeDump(tmpList.Strings[i]);
                //abort
                if (AbortCheck())
                {
                    abortFunc();
                    break;
                }
            }
            // Runs once after all start paths and before EndUpdate, and receives the tree label,
            // the text ListMode maps back to TreeDumpMd when saving.
            addumpTreeProc.Tree_ResultCleanUp(dumpListView, TreeDumpMd_s);
            dumpListView.EndUpdate();

            //戻り値の表記
            g_cnt = dumpListView.Items.Count;
            StatusPanelUpdate(g_cnt.ToString() + " 個取得");
            LogAdd(msg_title, g_cnt.ToString() + "件取得しました", "", "");
        }

        /// <summary>
        /// Protected so export_ou can reuse it. Filters the start object by kind: leaf kinds return
        /// when their flag is clear, the listed system classes and unknown always return, and
        /// containers fall through. Tree_MakeTree then writes rows for the start path and returns a
        /// class name, which decides whether the children are walked.
        /// </summary>
        protected void TreeDump(string DomainPath)
        {
            // 除外対象と一致するかどうか調べる
            if (SerchExclude(DomainPath, msg_title))
            {
                return;
            }

            // path keeps the form from before debug_DomainPath; the tree helpers and GetDNLevel
            // get this form, while the directory lookup uses the adjusted DomainPath.
            string path = DomainPath;
            CommonFunc.debug_DomainPath(ref DomainPath);

            string errMsg = "";
            DirectoryEntry AdObj;

            if (!de_exists_getObj(DomainPath, ref errMsg, out AdObj))
            {
                errLogAdd(msg_title, errMsg, DomainPath, "");
                errEntryAdd(DomainPath);
                return;
            }

            string objType = AdObj.SchemaClassName;
            int cnt;


            //オブジェクトタイプ
            switch (CommonFunc.ADTypejudge(objType))
            {
                case TADTypes.user:
                    if ((include_FilterIndex & include_flg_user) == 0)
                    {
                        return;
                    }
                    break;
                case TADTypes.group:
                    if ((include_FilterIndex & include_flg_group) == 0)
                    {
                        return;
                    }
                    break;
                case TADTypes.computer:
                    if ((include_FilterIndex & include_flg_pc) == 0)
                    {
                        return;
                    }
                    break;

                case TADTypes.volume:
                case TADTypes.printqueue:
                    if ((include_FilterIndex & include_flg_anon) == 0)
                    {
                        return;
                    }
                    break;

                // These classes are never listed as start paths in tree mode, whatever the filter
                // holds.
                case TADTypes.foreignsecurityprincipal:
                case TADTypes.infrastructureupdate:
                case TADTypes.lostandfound:
                case TADTypes.domainpolicy:
                case TADTypes.dfsconfiguration:
                case TADTypes.ntfrssettings:
                case TADTypes.filelinktracking:
                case TADTypes.serviceconnectionpoint:
                case TADTypes.grouppolicycontainer:
                case TADTypes.ridmanager:
                case TADTypes.rpccontainer:
                case TADTypes.samserver:
                case TADTypes.unknown:
                    return;
            }

            // objType is replaced by the class Tree_MakeTree reports for path, and an empty string
            // is treated as a failed lookup. cntUp runs before that check, so a failed start path
            // still counts once, though the reported total comes from Items.Count.
            objType = addumpTreeProc.Tree_MakeTree(path, g_objTypeFlg, Mainkey_index, dumpListView);
            cntUp();
            if (objType == "")
            {
                errLogAdd(msg_title, "オブジェクトのタイプが取得できません", DomainPath, "");
                errEntryAdd(DomainPath);
                return;
            }
            // The start path's DN depth becomes the base level; the Tree_DumpContainer passes each
            // add one, so direct children are written at this depth plus one.
            cnt = CommonFunc_R.GetDNLevel(path);

            //オブジェクトタイプ
            switch (CommonFunc.ADTypejudge(objType))
            {
                // Only containers are walked further, reusing the AdObj already opened for the
                // start path.
                case TADTypes.domaindns:
                case TADTypes.organizationalunit:
                case TADTypes.builtindomain:
                case TADTypes.container:
                    Tree_DumpContainer(AdObj, cnt);
                    break;
            }
            AdObj.Dispose();
        }

        /// <summary>
        /// Two passes over the same children: first the leaf objects, then the containers with
        /// their subtrees, so at each level leaves are listed before sub-containers. Both passes
        /// get the same level and each raises it by one itself; e.g. a start path at depth 3 has
        /// its children written at 4 and its grandchildren at 5.
        /// </summary>
        private void Tree_DumpContainer(DirectoryEntry ContainerObj, int level)
        {
            Tree_DumpContainer_user(ContainerObj, level);
            Tree_DumpContainer_ou(ContainerObj, level);
        }
        private void Tree_DumpContainer_user(DirectoryEntry ContainerObj, int level)
        {
            // level is a copy, so the increment affects only this call and the sibling pass starts
            // from the same value.
            level++;
            string path;

            //子を走査する
            foreach (DirectoryEntry Obj in ContainerObj.Children)
            {
                // 処理中断のチェック
                if (AbortCheck())
                {
                    break;
                }

                //ADsPath
                path = Obj.Path;
                if (SerchExclude(path, msg_title))
                {
                    Obj.Dispose();
                    continue;
                }

                //オブジェクトタイプ
                string objType = Obj.SchemaClassName;
                string mainkey;

                switch (CommonFunc.ADTypejudge(objType))
                {
                    case TADTypes.user:
                        if ((include_FilterIndex & include_flg_user) > 0)
                        {
                            mainkey = addumpTreeProc.Tree_GetMainKey(Obj.Path, Mainkey_index, level);
                            cntUp();
                            addumpTreeProc.Tree_Write(level, objType, mainkey, g_objTypeFlg, dumpListView);
                        }
                        break;
                    case TADTypes.group:
                        if ((include_FilterIndex & include_flg_group) > 0)
                        {
                            mainkey = addumpTreeProc.Tree_GetMainKey(Obj.Path, Mainkey_index, level);
                            cntUp();
                            addumpTreeProc.Tree_Write(level, objType, mainkey, g_objTypeFlg, dumpListView);
                        }
                        break;
                    case TADTypes.computer:
                        if ((include_FilterIndex & include_flg_pc) > 0)
                        {
                            mainkey = addumpTreeProc.Tree_GetMainKey(Obj.Path, Mainkey_index, level);
                            cntUp();
                            addumpTreeProc.Tree_Write(level, objType, mainkey, g_objTypeFlg, dumpListView);
                        }
                        break;

                    case TADTypes.volume:
                    case TADTypes.printqueue:
                        if ((include_FilterIndex & include_flg_anon) > 0)
                        {
                            mainkey = addumpTreeProc.Tree_GetMainKey(Obj.Path, Mainkey_index, level);
                            cntUp();
                            addumpTreeProc.Tree_Write(level, objType, mainkey, g_objTypeFlg, dumpListView);
                        }
                        break;
                }
                Obj.Dispose();
            }
        }

        /// <summary>
        /// Writes every container child regardless of include_flg_ou and then descends into it, so
        /// the container structure is always present in tree output.
        /// </summary>
        private void Tree_DumpContainer_ou(DirectoryEntry ContainerObj, int level)
        {
            level++;
            string path;

            //子を走査する
            foreach (DirectoryEntry Obj in ContainerObj.Children)
            {
                // 処理中断のチェック
                if (AbortCheck())
                {
                    break;
                }

                //ADsPath
                path = Obj.Path;
                if (SerchExclude(path, msg_title))
                {
                    Obj.Dispose();
                    continue;
                }
                string mainkey;

                //オブジェクトタイプ
                string objType = Obj.SchemaClassName;

                switch (CommonFunc.ADTypejudge(objType))
                {
                    case TADTypes.domaindns:
                    case TADTypes.organizationalunit:
                    case TADTypes.builtindomain:
                    case TADTypes.container:

                        mainkey = addumpTreeProc.Tree_GetMainKey(Obj.Path, Mainkey_index, level);
                        addumpTreeProc.Tree_Write(level, objType, mainkey, g_objTypeFlg, dumpListView);
                        cntUp();
                        // Passes the already raised level, which Tree_DumpContainer raises again
                        // for the grandchildren.
                        Tree_DumpContainer(Obj, level);
                        break;
                }
                Obj.Dispose();
            }
        }

        //----------------
        //モード分け
        //----------------
        public static int ListMode(string mode_s)
        {
            // Exact, case-sensitive matches against the four header labels.
            if (mode_s == DNDumpMd_s)
            {
                return DNDumpMd;
            }

            if (mode_s == RegulaDumpMd_s)
            {
                return RegulaDumpMd;
            }

            if (mode_s == CSVDumpMd_s)
            {
                return CSVDumpMd;
            }

            if (mode_s == TreeDumpMd_s)
            {
                return TreeDumpMd;
            }

            // 0 matches no case in SaveToFile, so nothing is written and no file is created.
            return 0;
        }

        //----------------
        //出力保存
        //----------------
        public static void SaveToFile(string fn, ListView dumpListResult)
        {
            // The format is read back from column 0's header text, so a ListView whose first
            // header is not one of the four labels saves nothing.
            int mode = addump.ListMode(dumpListResult.Columns[0].Text);

            switch (mode)
            {
                case addump.DNDumpMd:
                    SaveToDN(fn, dumpListResult);
                    break;
                case addump.RegulaDumpMd:
                    SaveToReg(fn, dumpListResult);
                    break;
                case addump.CSVDumpMd:
                    SavetToCSV(fn, dumpListResult);
                    break;
                case addump.TreeDumpMd:
                    SaveToTree(fn, dumpListResult);
                    break;
            }
        }
        /// <summary>
        /// Overwrites fn in Shift_JIS with a "#" header line and one line per row. Exactly three
        /// columns means the type column is present; any other count is read as path plus name.
        /// </summary>
        private static void SaveToDN(string fn, ListView dumpListResult)
        {
            // TSヘッダ書込み
            System.IO.StreamWriter output = new System.IO.StreamWriter(fn, false, System.Text.Encoding.GetEncoding("Shift_Jis"));

            string line;

            if (dumpListResult.Columns.Count == 3)
            {
                //Column数が3なら、ToDNDump形式
                output.WriteLine("#タイプ,ADsPath,アカウント名");
                for (int i = 0; i < dumpListResult.Items.Count; i++)
                {
                    line = dumpListResult.Items[i].SubItems[0].Text + ",\"" +
                        dumpListResult.Items[i].SubItems[1].Text + "\"," +
                        CommonFunc_R.IncludeCommmaAddDblQrt(dumpListResult.Items[i].SubItems[2].Text);
                    output.WriteLine(line);
                }
            }
            else
            {
                //それ以外はノーマル
                output.WriteLine("#ADsPath,アカウント名");
                for (int i = 0; i < dumpListResult.Items.Count; i++)
                {
                    // The ADsPath is quoted because it contains commas. The name is quoted only
                    // when it contains a comma.
                    line = "\"" + dumpListResult.Items[i].SubItems[0].Text + "\"," +
                        CommonFunc_R.IncludeCommmaAddDblQrt(dumpListResult.Items[i].SubItems[1].Text);
                    output.WriteLine(line);
                }
            }
            output.Close();
        }
        /// <summary>
        /// Same shape as SaveToDN, but the hierarchical path is passed through
        /// IncludeCommmaAddDblQrt like the name instead of always being quoted.
        /// </summary>
        private static void SaveToReg(string fn, ListView dumpListResult)
        {
            // TSヘッダ書込み
            System.IO.StreamWriter output = new System.IO.StreamWriter(fn, false, System.Text.Encoding.GetEncoding("Shift_Jis"));

            string line;

            if (dumpListResult.Columns.Count == 3)
            {
                //Column数が3なら、ToDNDump形式
                output.WriteLine("#タイプ,階層形式,アカウント名");
                for (int i = 0; i < dumpListResult.Items.Count; i++)
                {
                    line = dumpListResult.Items[i].SubItems[0].Text + "," +
                        CommonFunc_R.IncludeCommmaAddDblQrt(dumpListResult.Items[i].SubItems[1].Text) + "," +
                        CommonFunc_R.IncludeCommmaAddDblQrt(dumpListResult.Items[i].SubItems[2].Text);
                    output.WriteLine(line);
                }
            }
            else
            {
                //それ以外はノーマル
                output.WriteLine("#階層形式,アカウント名");
                for (int i = 0; i < dumpListResult.Items.Count; i++)
                {
                    line = CommonFunc_R.IncludeCommmaAddDblQrt(dumpListResult.Items[i].SubItems[0].Text) + "," +
                        CommonFunc_R.IncludeCommmaAddDblQrt(dumpListResult.Items[i].SubItems[1].Text);
                    output.WriteLine(line);
                }
            }
            output.Close();
        }
        /// <summary>
        /// Rows already hold complete comma-joined lines built by DNWrite, with any type already
        /// inside, so each item's text is written as it stands under a single header line.
        /// </summary>
        private static void SavetToCSV(string fn, ListView dumpListResult)
        {
            // TSヘッダ書込み
            System.IO.StreamWriter output = new System.IO.StreamWriter(fn, false, System.Text.Encoding.GetEncoding("Shift_Jis"));

            output.WriteLine("#CSVタイプ");
            {
                string line;
                for (int i = 0; i < dumpListResult.Items.Count; i++)
                {
                    line = dumpListResult.Items[i].SubItems[0].Text;
                    output.WriteLine(line);
                }
            }
            output.Close();
        }
        /// <summary>
        /// Writes each row as its subitems joined with tabs, with no header line. An empty cell
        /// adds a bare tab so the indent is kept: subitems ["", "", "Sales"] build three tabs then
        /// Sales, and the Remove below drops one, leaving two tabs, so the indent equals the count
        /// of leading empty cells; a one-cell row ["Domain"] becomes just Domain.
        /// </summary>
        private static void SaveToTree(string fn, ListView dumpListResult)
        {
            // TSヘッダ書込み
            System.IO.StreamWriter output = new System.IO.StreamWriter(fn, false, System.Text.Encoding.GetEncoding("Shift_Jis"));

            {
                string line, text;
                for (int i = 0; i < dumpListResult.Items.Count; i++)
                {
                    line = "";
                    for (int j = 0; j < dumpListResult.Items[i].SubItems.Count; j++)
                    {
                        text = dumpListResult.Items[i].SubItems[j].Text;
                        if (text == "")
                        {
                            //太線対策
                            line += "\t";
                        }
                        else
                        {
                            line = line + "\t" + text;
                        }
                    }
                    line = line.Remove(0,1);    // インデント時の余分な\tを削除
                    output.WriteLine(line);
                }
            }
            output.Close();
        }


    }
}
