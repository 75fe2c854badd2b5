/*
 * Lists group relationships for directory objects and fills a ListView in one of three layouts,
 * CSV, tree or tab. In join mode it gathers the groups an object belongs to, and in member mode it
 * gathers a group's members. exec picks a layout from resultType. The layout's start method then
 * walks read_selectList, binds each target through the base class and recurses into container
 * children. Rows are written as it goes, and the first column's header is set to the layout label
 * so SaveToFile can choose the matching writer later. Static helpers also build preview text and
 * reset option controls for the settings form.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.DirectoryServices;

namespace ADW
{
    /// <summary>
    /// Relies on state from readOnAD: read_selectList supplies the targets, and g_cnt, AbortCheck,
    /// the log and error-entry methods and the exclusion check are used by every layout. The public
    /// fields must be set before exec is called.
    /// </summary>
    class grpInfoRead : readOnAD
    {
        // constant
        public const int mdJoinGrp = 1;
        public const int mdMember = 2;
        /// <summary>
        /// File-format codes returned by ListMode and read by SaveToFile. They start at 1, while
        /// resultType uses 0 to 2 for the same three layouts.
        /// </summary>
        public const int CSVDumpMd = 1;
        public const int TreeDumpMd = 2;
        public const int TabDumpMd = 3;
        /// <summary>
        /// These labels are written into the first column header after a run. ListMode compares
        /// against them exactly, so changing one also changes how SaveToFile recognises results
        /// saved from that layout.
        /// </summary>
        private const string CSVDumpMd_s = "CSV形式";
        private const string TreeDumpMd_s = "ツリー形式";
        private const string TabDumpMd_s = "タブ形式";

        // public
        public int getMode = mdJoinGrp;
        /// <summary>
        /// The only output target; every write method adds columns and items directly to this
        /// control, so it must be assigned before exec.
        /// </summary>
        public ListView gprInfoRead_ListView;
        /// <summary>
        /// Chosen by exec's switch. Any value outside 0 to 2 writes nothing, but the completion
        /// status and log are still produced.
        /// </summary>
        public int resultType;		// 0:CSV,1:ツリー,2:タブ
        /// <summary>
        /// Passed to Get_mainKeyObj and to the tree helpers for the row that names each object.
        /// CSVHeader also has a header for value 3.
        /// </summary>
        public int mainKey_Index;	// 0:AdsPath,1:コンテナ名,2:階層表現
        /// <summary>
        /// Passed to Get_elementKey, Get_elementKeyObj, Get_SIDtoObjName and the sort helpers, so
        /// it decides how every group or member entry is rendered.
        /// </summary>
        public int elementKey_Index;	// 0:アカウント名,1:コンテナ名,2:階層表現,3:AdsPath
        /// <summary>
        /// When true, every layout adds a leading object-class column. Row and column counts all
        /// grow by one to make room for it.
        /// </summary>
        public bool g_objTypeFlg;

        // private
        string msg_title = "グループ所属取得";

        /// <summary>
        /// Called only after AbortCheck returns true in a start loop. The loop breaks right after
        /// it, so the remaining selected targets are not visited.
        /// </summary>
        private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
        }

        /// <summary>
        /// Entry point. It adds a section marker to the error entries before any target is read, so
        /// errors logged during this run appear under it.
        /// </summary>
        public void exec()
        {
            errEntryAdd("[" + msg_title + "]");
            ListRemoveBlank();

            // resultType 0, 1 and 2 select CSV, tree and tab. The reported count g_cnt is shared
            // with the base class, and the write methods raise it through cntUp once per object
            // written.
            switch (resultType)
            {
                case 0: CSV_ModeStart(); break;
                case 1: TREE_ModeStart(); break;
                case 2: TAB_ModeStart(); break;
            }

            // Runs even after an abort, so the status shows how many objects were written before
            // stopping.
            StatusPanelUpdate(g_cnt.ToString() + " 個取得");
            LogAdd(msg_title, "完了", g_cnt.ToString() + "件取得しました", "");
        }
        // ****************************************
        //  CSV
        // ****************************************
        private void CSV_ModeStart()
        {
            // The header row is added before any data row, so it always becomes the first item and
            // is saved as the first line.
            CSVHeader();

            // BeginUpdate and EndUpdate bracket the whole walk so the ListView does not repaint
            // for each added row.
            gprInfoRead_ListView.BeginUpdate();
            for (int cnt = 0; cnt < read_selectList.Count; cnt++)
            {
                string target = read_selectList[cnt].ToString();

                LogAdd(msg_title, "アクセスします", read_selectList[cnt].ToString(), "");

                // Errors for one target are logged inside CSV_Mode and do not stop the loop. Only
                // AbortCheck ends it early.
                CSV_Mode(target);

                // Checked after each target, not before, so the first target is always processed.
                if (AbortCheck())
                {
                    abortFunc(); break;
                }
            }
            gprInfoRead_ListView.EndUpdate();

            // Column 0's header acts as the format tag that SaveToFile reads back through
            // ListMode. It is guarded because with no targets written no column may have been
            // added.
            if (gprInfoRead_ListView.Columns.Count > 0)
            {
                gprInfoRead_ListView.Columns[0].Text = CSVDumpMd_s;
            }
        }

        /// <summary>
        /// Builds the header row from getMode, mainKey_Index, elementKey_Index and g_objTypeFlg.
        /// For example, in join mode with mainKey_Index 1, elementKey_Index 0 and no type column,
        /// the row has two cells: the object header with its container-name suffix, and the group
        /// header with its account-name suffix.
        /// </summary>
        private void CSVHeader()
        {
            string hd1 = "";
            string hd2 = "";
            // The header pair is the object with its groups in join mode, or the group with its
            // members in member mode.
            if (getMode == mdJoinGrp)
            {
                hd1 = "オブジェクト(";
                hd2 = "所属グループ(";
            }
            else
            {
                hd1 = "グループ(";
                hd2 = "メンバ(";
            }

            string hd1_2 = "";
            // Index values with no case leave the suffix empty, so the header cell then carries an
            // unclosed parenthesis.
            switch (mainKey_Index)
            {
                case 0: hd1_2 = "AdsPath)"; break;
                case 1: hd1_2 = "コンテナ名)"; break;
                case 2: hd1_2 = "階層表現)"; break;
                case 3: hd1_2 = "親DN,コンテナ名)"; break;
            }
            string hd2_2 = "";
            switch (elementKey_Index)
            {
                case 0: hd2_2 = "アカウント名)"; break;
                case 1: hd2_2 = "コンテナ名)"; break;
                case 2: hd2_2 = "階層表現)"; break;
                case 3: hd2_2 = "AdsPath)"; break;
            }

            ListViewItem lv;
            // With the type column, the comment marker moves onto a separate "#" type cell and the
            // object header becomes the second cell, matching the layout CSVWrite uses.
            if (g_objTypeFlg)
            {
                lv = gprInfoRead_ListView.Items.Add("#タイプ");
                lv.SubItems.Add(hd1 + hd1_2);
            }
            else
            {
                lv = gprInfoRead_ListView.Items.Add("#" + hd1 + hd1_2);
            }
            // The element header is a single cell even though data rows can spread their results
            // over many columns.
            lv.SubItems.Add(hd2 + hd2_2);
        }

        /// <summary>
        /// Handles one selected path. It skips excluded paths, binds the object and then, by schema
        /// class, either recurses into children or writes a single row for the object itself.
        /// </summary>
        private void CSV_Mode(string DomainPath)
        {
            // Runs before binding, so an excluded target costs no directory access.
            if (SerchExclude(DomainPath, msg_title)) { return; }

            // DomainPath is passed by ref and may be rewritten here. Binding and error messages
            // use the rewritten value.
            CommonFunc.debug_DomainPath(ref DomainPath);

            string error_kind = "";


            DirectoryEntry AdObj;
            // When binding fails, error_kind holds the reason. The path is both logged and added
            // to the error entries, and nothing is written for it.
            if (!de_exists_getObj(DomainPath, ref error_kind, out AdObj))
            {
                errLogAdd(msg_title, error_kind, DomainPath, "");
                errEntryAdd(DomainPath);
                return;
            }

            string ObjClsType = AdObj.SchemaClassName;

            // The key is computed before the class switch, even for containers, which never use it
            // here.
            string mainkey = grpInfoReadProc.Get_mainKeyObj(AdObj, mainKey_Index);

            

            ArrayList result_st = new ArrayList();
            ArrayList result_list_objType = new ArrayList();
            result_st.Clear();
            result_list_objType.Clear();

            // Containers write no row for themselves and only list their children. Users and
            // computers are written only in join mode. Groups are written in both modes. Every
            // other class is ignored.
            switch (CommonFunc.ADTypejudge(ObjClsType))
            {
                case TADTypes.domaindns:
                case TADTypes.organizationalunit:
                case TADTypes.builtindomain:
                case TADTypes.container:
                    CSV_Mode_contain(AdObj);
                    break;
                case TADTypes.user:
                case TADTypes.computer:
                    // Users and computers have no members, so member mode silently skips them and
                    // cntUp is not called.
                    if (getMode != mdJoinGrp) { break; }
                    get_join_group(AdObj, ref result_st, ref result_list_objType);
                    CSVWrite(mainkey, g_objTypeFlg, ObjClsType, result_st);
                    break;
                case TADTypes.group:
                    if (getMode == mdJoinGrp)
                    {
                        get_join_group(AdObj, ref result_st, ref result_list_objType);
                    }
                    else
                    {
                        get_group_membership(AdObj, ref result_st, ref result_list_objType);
                    }
                    CSVWrite(mainkey, g_objTypeFlg, ObjClsType, result_st);
                    break;

                // 対象外　想定できない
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
                case TADTypes.volume:
                case TADTypes.printqueue:
                case TADTypes.unknown:
                    break;
            }
        } // CSV_Mode()

        /// <summary>
        /// Recursive walk over one container's direct children. Nested containers are handled by
        /// calling itself, so the whole subtree under a selected container is flattened into CSV
        /// rows.
        /// </summary>
        private void CSV_Mode_contain(DirectoryEntry ContainerObj)
        {
            string child_path;
            string ObjClsType;
            ArrayList result_st = new ArrayList();
            ArrayList result_list_objType = new ArrayList();

            // Each child is a new DirectoryEntry enumerated from Children, and the enumeration
            // order decides the row order.
            foreach (DirectoryEntry Children in ContainerObj.Children)
            {
                // The abort check runs before every child at every depth. If AbortCheck keeps
                // returning true, each recursion level breaks in turn and the walk unwinds.
                if (AbortCheck())
                {
                    break;
                }

                child_path = Children.Path;

                if (SerchExclude(child_path, msg_title)) { continue; }

                ObjClsType = Children.SchemaClassName;

                string mainkey = grpInfoReadProc.Get_mainKeyObj(Children, mainKey_Index);

                // The two lists are reused across children and cleared here. Without the clear,
                // each child's row would also carry the previous child's groups.
                result_st.Clear();
                result_list_objType.Clear();

                // Only these classes are handled under a container. Any other class value matches
                // no case and is skipped.
                switch (CommonFunc.ADTypejudge(ObjClsType))
                {
                    case TADTypes.user:
                    case TADTypes.computer:
                        // The same rule as at the top level: in member mode a user or computer
                        // under a container produces no row.
                        if (getMode != mdJoinGrp)
                        {
                            break;
                        }
                        get_join_group(Children, ref result_st, ref result_list_objType);
                        CSVWrite(mainkey, g_objTypeFlg, ObjClsType, result_st);
                        break;
                    case TADTypes.group:
                        if (getMode == mdJoinGrp)
                        {
                            get_join_group(Children, ref result_st, ref result_list_objType);
                        }
                        else
                        {
                            get_group_membership(Children, ref result_st, ref result_list_objType);
                        }
                        CSVWrite(mainkey, g_objTypeFlg, ObjClsType, result_st);
                        break;
                    case TADTypes.domaindns:
                    case TADTypes.organizationalunit:
                    case TADTypes.builtindomain:
                    case TADTypes.container:
                        // The recursive call gets its own pair of lists, so clearing inside it
                        // does not affect this loop.
                        CSV_Mode_contain(Children);
                        break;

                    // 想定外
                    case TADTypes.volume:
                    case TADTypes.printqueue:
                    case TADTypes.unknown:
                        break;
                }
            }
        } // CSV_Mode_container()

        /// <summary>
        /// Writes one CSV row: an optional type cell, the key cell, then one cell per result in the
        /// order gathered. For example, with the type column on and 3 groups, column_cnt is 1 + 1 +
        /// 3 = 5, and the row is class, key, group1, group2, group3.
        /// </summary>
        private void CSVWrite(string mainkey, bool objTypeFlg, string objtype_str, ArrayList result_st)
        {
            cntUp();
            // Columns are only ever added, never removed, so the column count ends at the width of
            // the widest row written.
            int column_cnt = 1;
            if (objTypeFlg) { column_cnt++; }
            column_cnt += result_st.Count;

            // Starts from the current column count, so nothing is added when enough columns
            // already exist.
            for (int loop = gprInfoRead_ListView.Columns.Count; loop < column_cnt; loop++)
            {
                gprInfoRead_ListView.Columns.Add("");
            }

            ListViewItem lv;
            // The object's schema class name fills the first cell, which lines up with the type
            // header cell from CSVHeader.
            if (objTypeFlg)
            {
                lv = gprInfoRead_ListView.Items.Add(objtype_str);
                lv.SubItems.Add(mainkey);
            }
            else
            {
                lv = gprInfoRead_ListView.Items.Add(mainkey);
            }
            // コレクションからの結果を代入
            for (int index = 0; index < result_st.Count; index++)
            {
                lv.SubItems.Add(result_st[index].ToString());
            }
        } // CSVWrite()
        // ****************************************
        //  ツリー
        // ****************************************
        private void TREE_ModeStart()
        {
            // Copies the selected paths into a TStringList so they can be sorted and deduplicated
            // before the tree is built, leaving read_selectList untouched.
            TStringList target_list = new TStringList();

            for (int cnt = 0; cnt < read_selectList.Count; cnt++)
            {
                target_list.Add(read_selectList[cnt].ToString());
            }

            // The sort and the deduplication both take the list by ref. Deduplication runs after
            // sorting and also receives read_excludeList.
            CommonFunc_R.Tree_ListSort(ref target_list);

            // Changes made here decide which targets are visited below, so the loop uses
            // target_list.Count() and not read_selectList.
            CommonFunc_R.Tree_DeduplicateList(ref target_list, this.read_excludeList);

            gprInfoRead_ListView.BeginUpdate();
            for (int cnt = 0; cnt < target_list.Count(); cnt++)
            {
                string target = target_list.Strings[cnt];

                LogAdd(msg_title, "アクセスします", target, "");

                TREE_Mode(target);

                if (AbortCheck())
                {
                    abortFunc(); break;
                }
            }
            // Runs before EndUpdate and is given the tree label, the value SaveToFile later
            // matches through ListMode to pick the tree writer.
            addumpTreeProc.Tree_ResultCleanUp(gprInfoRead_ListView, TreeDumpMd_s);
            gprInfoRead_ListView.EndUpdate();
        }

        /// <summary>
        /// Handles one tree target. It binds the object, writes the root rows through
        /// Tree_MakeTree, then either recurses into children or writes the object's own result rows
        /// one level deeper.
        /// </summary>
        private void TREE_Mode(string DomainPath)
        {
            if (SerchExclude(DomainPath, msg_title)) { return; }

            // Keeps the path as selected before debug_DomainPath may rewrite it. The tree rows and
            // the DN level are based on this copy, while binding uses the rewritten path.
            string SearchRoot = DomainPath;
            CommonFunc.debug_DomainPath(ref DomainPath);

            string error_kind = "";

            DirectoryEntry AdObj;
            if (!de_exists_getObj(DomainPath, ref error_kind, out AdObj))
            {
                errLogAdd(msg_title, error_kind, DomainPath, "");
                errEntryAdd(DomainPath);
                return;
            }

            ArrayList result_st = new ArrayList();
            ArrayList result_list_objType = new ArrayList();
            result_st.Clear();
            result_list_objType.Clear();

            // The depth of the root, taken from its path. Children start one deeper, and result
            // rows one deeper again.
            int DN_level = CommonFunc_R.GetDNLevel(SearchRoot);

            string ObjClsType = AdObj.SchemaClassName;
            switch (CommonFunc.ADTypejudge(ObjClsType))
            {
                case TADTypes.domaindns:
                case TADTypes.organizationalunit:
                case TADTypes.builtindomain:
                case TADTypes.container:
                    // The root rows are written before the recursive walk, so the children appear
                    // under them.
                    addumpTreeProc.Tree_MakeTree(SearchRoot, g_objTypeFlg, mainKey_Index, gprInfoRead_ListView);
                    TREE_Mode_contain(AdObj, DN_level);
                    break;
                case TADTypes.user:
                case TADTypes.computer:
                    // In member mode a user or computer root is skipped before Tree_MakeTree, so
                    // it leaves no rows at all.
                    if (getMode != mdJoinGrp) { break; }
                    addumpTreeProc.Tree_MakeTree(SearchRoot, g_objTypeFlg, mainKey_Index, gprInfoRead_ListView);
                    get_join_group(AdObj, ref result_st, ref result_list_objType);
                    TreeWrite_element(DN_level, g_objTypeFlg, result_st, result_list_objType);
                    break;
                case TADTypes.group:
                    addumpTreeProc.Tree_MakeTree(SearchRoot, g_objTypeFlg, mainKey_Index, gprInfoRead_ListView);
                    if (getMode == mdJoinGrp)
                    {
                        get_join_group(AdObj, ref result_st, ref result_list_objType);
                    }
                    else
                    {
                        get_group_membership(AdObj, ref result_st, ref result_list_objType);
                    }
                    TreeWrite_element(DN_level, g_objTypeFlg, result_st, result_list_objType);
                    break;
                default:
                    break;
            }
        } // TREE_Mode()

        /// <summary>
        /// Writes each child as a tree row at level + 1 and then its results beneath it. For
        /// example, with a root at level 2, direct children are written at 3, their groups at 4,
        /// and a nested OU's children at 4.
        /// </summary>
        private void TREE_Mode_contain(DirectoryEntry ContainerObj, int level)
        {
            string child_path;
            string ObjClsType;
            ArrayList result_st = new ArrayList();
            ArrayList result_list_objType = new ArrayList();

            // level is a by-value copy. Raising it here affects only this call and the calls it
            // makes, so sibling containers keep the same depth.
            level++;

            foreach (DirectoryEntry Children in ContainerObj.Children)
            {
                if (AbortCheck())
                {
                    break;
                }

                child_path = Children.Path;

                if (SerchExclude(child_path, msg_title)) { continue; }

                ObjClsType = Children.SchemaClassName;
                // Reused lists are cleared per child so each child's rows show only its own groups
                // or members.
                result_st.Clear();
                    result_list_objType.Clear();
                switch (CommonFunc.ADTypejudge(ObjClsType))
                {
                    case TADTypes.user:
                    case TADTypes.computer:
                        if (getMode != mdJoinGrp) { break; }

                        string userKeyObj = grpInfoReadProc.Get_mainKeyObj(Children, mainKey_Index);

                        // The object's own row is written before get_join_group, so its group rows
                        // appear directly after it in the ListView.
                        addumpTreeProc.Tree_Write(level, ObjClsType, userKeyObj, g_objTypeFlg, gprInfoRead_ListView);

                        get_join_group(Children, ref result_st, ref result_list_objType);
                        // Passes the child's level, and TreeWrite_element adds one, which indents
                        // the results under the child.
                        TreeWrite_element(level, g_objTypeFlg, result_st, result_list_objType);
                        break;
                    case TADTypes.group:
                        string groupKeyObj = grpInfoReadProc.Get_mainKeyObj(Children, mainKey_Index);
                        addumpTreeProc.Tree_Write(level, ObjClsType, groupKeyObj, g_objTypeFlg, gprInfoRead_ListView);

                        if (getMode == mdJoinGrp)
                        {
                            get_join_group(Children, ref result_st, ref result_list_objType);
                        }
                        else
                        {
                            get_group_membership(Children, ref result_st, ref result_list_objType);
                        }
                        TreeWrite_element(level, g_objTypeFlg, result_st, result_list_objType);
                        break;
                    case TADTypes.domaindns:
                    case TADTypes.organizationalunit:
                    case TADTypes.builtindomain:
                    case TADTypes.container:
                        string containKeyObj = grpInfoReadProc.Get_mainKeyObj(Children, mainKey_Index);
                        addumpTreeProc.Tree_Write(level, ObjClsType, containKeyObj, g_objTypeFlg, gprInfoRead_ListView);
                        TREE_Mode_contain(Children, level);
                        break;
                    // 想定外
                    case TADTypes.volume:
                    case TADTypes.printqueue:
                    case TADTypes.unknown:
                        break;
                }
            }
        } // TREE_Mode_container()

        /// <summary>
        /// Counts one written object, sorts its results, then writes them one level below
        /// writeLevel. When the object has no results, it is counted but no rows are added.
        /// </summary>
        private void TreeWrite_element(int writeLevel, bool objTypeFlg, ArrayList result_list, ArrayList result_list_objType)
        {
            cntUp();

            // Join-mode results come from get_join_group, which may put a primary-group entry
            // first, and they go to the sort helper named for that. Member-mode results go to
            // Sort_ResultList. Both lists are passed by ref so they stay paired.
            if (getMode == mdJoinGrp)
            {
                grpInfoReadProc.Sort_ResultList_incPrimaryGroup(elementKey_Index, objTypeFlg, ref result_list, ref result_list_objType);
            }
            else
            {
                grpInfoReadProc.Sort_ResultList(elementKey_Index, objTypeFlg, ref result_list, ref result_list_objType);
            }

            // The level is raised only when there is something to write, so an empty result never
            // widens the ListView.
            if (result_list.Count > 0)
            {
                writeLevel++;
                TreeWrite_elementkey(writeLevel, objTypeFlg, result_list, result_list_objType);
            }
        }

        /// <summary>
        /// Writes one row per result, with the value placed in the cell for writeLevel and the
        /// type, when shown, in cell 0. For example, with writeLevel 3 and the type column on,
        /// writeLevel becomes 4, and each row is type, empty, empty, value.
        /// </summary>
        private void TreeWrite_elementkey(int writeLevel, bool objTypeFlg, ArrayList result_list, ArrayList result_list_objType)
        {
            // The type column takes cell 0, so every tree depth shifts right by one.
            if (objTypeFlg) { writeLevel++; }

            // The ListView grows to at least writeLevel columns so the value cell is visible.
            for (int loop = gprInfoRead_ListView.Columns.Count; loop < writeLevel; loop++)
            {
                gprInfoRead_ListView.Columns.Add("");
            }

            for (int index = 0; index < result_list.Count; index++)
            {

                if (getMode == mdJoinGrp)
                {
                    // Items.Add creates cell 0. The loop then adds writeLevel − 1 more, so the row
                    // has exactly writeLevel cells and index writeLevel − 1 exists.
                    ListViewItem lv = gprInfoRead_ListView.Items.Add("");
                    for (int loop = 1; loop < writeLevel; loop++)
                    {
                        lv.SubItems.Add("");
                    }
                    if (objTypeFlg)
                    {
                        lv.SubItems[0].Text = result_list_objType[index].ToString();
                    }
                    // Placing the value at the last cell is what makes the depth visible. Earlier
                    // cells stay empty unless cell 0 holds the type.
                    lv.SubItems[writeLevel - 1].Text = result_list[index].ToString();
                }
                else
                {
                    ListViewItem lv = gprInfoRead_ListView.Items.Add("");
                    for (int loop = 1; loop < writeLevel; loop++)
                    {
                        lv.SubItems.Add("");
                    }
                    if (objTypeFlg)
                    {
                        lv.SubItems[0].Text = result_list_objType[index].ToString();
                    }
                    lv.SubItems[writeLevel - 1].Text = result_list[index].ToString();
                    
                }
            }
        } // TreeWrite_element()
        // ****************************************
        //  タブ
        // ****************************************
        protected void TAB_ModeStart()
        {
            // Uses the same header row as CSV, so the tab layout's first line lists the same two
            // or three headings.
            CSVHeader();

            gprInfoRead_ListView.BeginUpdate();
            for (int cnt = 0; cnt < read_selectList.Count; cnt++)
            {
                string target = read_selectList[cnt].ToString();

                LogAdd(msg_title, "アクセスします", read_selectList[cnt].ToString(), "");

                TAB_Mode(target);

                if (AbortCheck())
                {
                    abortFunc(); break;
                }
            }
            gprInfoRead_ListView.EndUpdate();

            if (gprInfoRead_ListView.Columns.Count > 0)
            {
                gprInfoRead_ListView.Columns[0].Text = TabDumpMd_s;
            }
        }

        /// <summary>
        /// Same control flow as CSV_Mode, but it writes through TABWrite and passes the type list
        /// as well, so each result can show its own class.
        /// </summary>
        private void TAB_Mode(string DomainPath)
        {
            if (SerchExclude(DomainPath, msg_title)) { return; }

            CommonFunc.debug_DomainPath(ref DomainPath);

            string error_kind = "";


            DirectoryEntry AdObj;
            if (!de_exists_getObj(DomainPath, ref error_kind, out AdObj))
            {
                errLogAdd(msg_title, error_kind, DomainPath, "");
                errEntryAdd(DomainPath);
                return;
            }

            string ObjClsType = AdObj.SchemaClassName;

            string mainkey = grpInfoReadProc.Get_mainKeyObj(AdObj, mainKey_Index);

            ArrayList result_st = new ArrayList();
            ArrayList result_list_objType = new ArrayList();
            result_st.Clear();
            result_list_objType.Clear();

            switch (CommonFunc.ADTypejudge(ObjClsType))
            {
                case TADTypes.domaindns:
                case TADTypes.organizationalunit:
                case TADTypes.builtindomain:
                case TADTypes.container:
                    // As in CSV mode, a selected container writes no row for itself and only its
                    // descendants appear.
                    TAB_Mode_contain(AdObj);
                    break;
                case TADTypes.user:
                case TADTypes.computer:
                    if (getMode != mdJoinGrp) { break; }
                    get_join_group(AdObj, ref result_st, ref result_list_objType);
                    TABWrite(mainkey, g_objTypeFlg, ObjClsType, result_st, result_list_objType);
                    break;
                case TADTypes.group:
                    if (getMode == mdJoinGrp)
                    {
                        get_join_group(AdObj, ref result_st, ref result_list_objType);
                    }
                    else
                    {
                        get_group_membership(AdObj, ref result_st, ref result_list_objType);
                    }
                    TABWrite(mainkey, g_objTypeFlg, ObjClsType, result_st, result_list_objType);
                    break;

                // 対象外　想定できない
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
                case TADTypes.volume:
                case TADTypes.printqueue:
                case TADTypes.unknown:
                    break;
            }
        } // TAB_Mode()

        /// <summary>
        /// Recursive child walk for the tab layout. It mirrors CSV_Mode_contain, but the exclusion
        /// check uses a path built from distinguishedName.
        /// </summary>
        private void TAB_Mode_contain(DirectoryEntry ContainerObj)
        {
            string child_path;
            string ObjClsType;
            ArrayList result_st = new ArrayList();
            ArrayList result_list_objType = new ArrayList();

            foreach (DirectoryEntry Children in ContainerObj.Children)
            {
                if (AbortCheck())
                {
                    break;
                }

                child_path = ("LDAP://" + Children.Properties["distinguishedName"].Value.ToString());

                if (SerchExclude(child_path, msg_title)) { continue; }

                ObjClsType = Children.SchemaClassName;

                string mainkey = grpInfoReadProc.Get_mainKeyObj(Children, mainKey_Index);

                result_st.Clear();
                result_list_objType.Clear();

                switch (CommonFunc.ADTypejudge(ObjClsType))
                {
                    case TADTypes.user:
                    case TADTypes.computer:
                        if (getMode != mdJoinGrp) { break; }
                        get_join_group(Children, ref result_st, ref result_list_objType);
                        TABWrite(mainkey, g_objTypeFlg, ObjClsType, result_st, result_list_objType);
                        break;
                    case TADTypes.group:
                        if (getMode == mdJoinGrp)
                        {
                            get_join_group(Children, ref result_st, ref result_list_objType);
                        }
                        else
                        {
                            get_group_membership(Children, ref result_st, ref result_list_objType);
                        }
                        TABWrite(mainkey, g_objTypeFlg, ObjClsType, result_st, result_list_objType);
                        break;
                    case TADTypes.domaindns:
                    case TADTypes.organizationalunit:
                    case TADTypes.builtindomain:
                    case TADTypes.container:
                        TAB_Mode_contain(Children);
                        break;

                    // 想定外
                    case TADTypes.volume:
                    case TADTypes.printqueue:
                    case TADTypes.unknown:
                        break;
                }
            }
        } // TAB_Mode_container()

        /// <summary>
        /// Writes one object as a block of rows: first the object's own row, then one row per
        /// sorted result. For example, with the type column off and 2 groups, it writes [key], then
        /// ["", group1] and ["", group2].
        /// </summary>
        private void TABWrite(string mainkey, bool objTypeFlg, string objtype_str, ArrayList result_st, ArrayList result_list_objType)
        {
            cntUp();

            // Sorting happens before writing, so the block lists results in the helper's order
            // rather than the order gathered.
            if (getMode == mdJoinGrp)
            {
                grpInfoReadProc.Sort_ResultList_incPrimaryGroup(elementKey_Index, objTypeFlg, ref result_st, ref result_list_objType);
            }
            else
            {
                grpInfoReadProc.Sort_ResultList(elementKey_Index, objTypeFlg, ref result_st, ref result_list_objType);
            }

            // Always 2 columns, or 3 with the type column, whatever the number of results, because
            // each result gets its own row instead of its own column.
            int column_cnt = 1;
            if (objTypeFlg) { column_cnt++; }
            column_cnt++;
            for (int loop = gprInfoRead_ListView.Columns.Count; loop < column_cnt; loop++)
            {
                gprInfoRead_ListView.Columns.Add("");
            }

            // The object row fills only the first one or two cells. The result rows that follow
            // leave the key cell empty so the results sit indented below it.
            ListViewItem lv;
            if (objTypeFlg)
            {
                lv = gprInfoRead_ListView.Items.Add(objtype_str);
                lv.SubItems.Add(mainkey);
            }
            else
            {
                lv = gprInfoRead_ListView.Items.Add(mainkey);
            }
            // コレクションからの結果を代入
            for (int index = 0; index < result_st.Count; index++)
            {
                // With the type column, each result row carries the result's own class in cell 0,
                // an empty key cell, and the value in cell 2.
                if (objTypeFlg)
                {
                    lv = gprInfoRead_ListView.Items.Add(result_list_objType[index].ToString());
                    lv.SubItems.Add("");
                    lv.SubItems.Add(result_st[index].ToString());
                }
                else
                {
                    lv = gprInfoRead_ListView.Items.Add("");
                    lv.SubItems.Add(result_st[index].ToString());
                }
            }
        } // TABWrite()

        /// <summary>
        /// Fills the paired lists with the object's groups. A primary group, when
        /// Get_PrimaryGroupID returns a non-empty string, goes first with type "group", followed by
        /// every memberOf entry. The two lists always grow together, so index i in one matches
        /// index i in the other.
        /// </summary>
        private void get_join_group(DirectoryEntry AdObj,
            ref ArrayList result_list, ref ArrayList result_list_objType)
        {

            // The primary group is not taken from memberOf. It is resolved separately from its ID
            // through Get_SIDtoObjName, using the same element key.
            string PGID = grpInfoReadProc.Get_PrimaryGroupID(AdObj);
            if (PGID != "")
            {
                string result_st = grpInfoReadProc.Get_SIDtoObjName(PGID, elementKey_Index);
                result_list.Add(result_st);
                result_list_objType.Add("group");
            }


            // On failure, any entries added before the exception stay in the lists and are still
            // written. The error is logged and the quoted LDAP path is added to the error entries.
            if (!Get_Memberof(AdObj, ref result_list, ref result_list_objType))
            {
                errLogAdd(msg_title, "所属グループ取得が完了しませんでした", "LDAP://" + AdObj.Properties["distinguishedName"].Value.ToString(), "");
                errEntryAdd(CommonFunc.EncloseQuota("LDAP://" + AdObj.Properties["distinguishedName"].Value.ToString()));
            }
        }

        /// <summary>
        /// Converts each memberOf value through Get_elementKey, which also sets the type for that
        /// entry through elementKeyTypeObj. Returns false on any exception, so the caller only
        /// learns that reading stopped, not why.
        /// </summary>
        private bool Get_Memberof(DirectoryEntry AdObj, ref ArrayList result_list, ref ArrayList result_list_objType)
        {
            string elementKeyTypeObj = "";
            try
            {
                // An empty memberOf simply runs no iterations and returns true.
                foreach (string name in AdObj.Properties["memberof"])
                {
                    string result_st = grpInfoReadProc.Get_elementKey(name, elementKey_Index, ref elementKeyTypeObj);
                    result_list.Add(result_st);
                    result_list_objType.Add(elementKeyTypeObj);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        // グループメンバ
        //
        private void get_group_membership(DirectoryEntry AdObj, ref ArrayList result_list, ref ArrayList result_list_objType)
        {
            // The size of the member attribute decides the method. For example, 999 or fewer
            // values go to Get_Memberof_SmallGroup and 1000 go to Get_Memberof_BigGroup.
            int member_len = AdObj.Properties["member"].Count;
            if (member_len <= 999)
            {
                if (!Get_Memberof_SmallGroup(AdObj, ref result_list, ref result_list_objType))
                {
                    errLogAdd(msg_title, "グループメンバシップ取得が完了しませんでした", "LDAP://" + AdObj.Properties["distinguishedName"].Value.ToString(), "");
                    errEntryAdd(CommonFunc.EncloseQuota("LDAP://" + AdObj.Properties["distinguishedName"].Value.ToString()));
                }
            }
            else
            {
                if (!Get_Memberof_BigGroup(AdObj, ref result_list, ref result_list_objType))
                {
                    errLogAdd(msg_title, "グループメンバシップ取得が完了しませんでした", "LDAP://" + AdObj.Properties["distinguishedName"].Value.ToString(), "");
                    errEntryAdd(CommonFunc.EncloseQuota("LDAP://" + AdObj.Properties["distinguishedName"].Value.ToString()));
                }
            }
        }

        /// <summary>
        /// Reads the member attribute values directly and converts each through Get_elementKey. It
        /// works like Get_Memberof but on member instead of memberOf.
        /// </summary>
        private bool Get_Memberof_SmallGroup(DirectoryEntry AdObj, ref ArrayList result_list, ref ArrayList result_list_objType)
        {
            string result_st;
            string elementKeyTypeObj = "";
            try
            {
                foreach (string name in AdObj.Properties["member"])
                {
                    result_st = grpInfoReadProc.Get_elementKey(name, elementKey_Index, ref elementKeyTypeObj);
                    result_list.Add(result_st);
                    result_list_objType.Add(elementKeyTypeObj);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Enumerates members through the ADSI Members method instead of the member attribute. Each
        /// member is bound as a DirectoryEntry, so its key comes from Get_elementKeyObj and its
        /// type from its schema class name.
        /// </summary>
        private bool Get_Memberof_BigGroup(DirectoryEntry AdObj, ref ArrayList result_list, ref ArrayList result_list_objType)
        {
            try
            {
                string result_st = "";
                // Invoke calls the named ADSI method on the native object, and the result is cast
                // to IEnumerable for the loop.
                object members = AdObj.Invoke("Members", null);
                foreach (object member in (IEnumerable)members)
                {
                    // Wrapping each native member in a DirectoryEntry lets the same key helper and
                    // SchemaClassName be used as for other bound objects.
                    DirectoryEntry AdMember = new DirectoryEntry(member);
                    result_st = grpInfoReadProc.Get_elementKeyObj(AdMember, elementKey_Index);
                    string objtypeStr = AdMember.SchemaClassName;
                    // Disposed as soon as the key and class are read, so one entry is open at a
                    // time however many members there are.
                    AdMember.Dispose();
                    result_list.Add(result_st);
                    result_list_objType.Add(objtypeStr);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        //
        // スタティック
        //
        public static int ListMode(string mode_s)
        {
            // Maps a column-0 header label back to its format code. Any other text, including an
            // empty header, gives 0.
            if (mode_s == CSVDumpMd_s)
            {
                return CSVDumpMd;
            }
            else if (mode_s == TreeDumpMd_s)
            {
                return TreeDumpMd;
            }
            else if (mode_s == TabDumpMd_s)
            {
                return TabDumpMd;
            }

            return 0;
        }

        /// <summary>
        /// Chooses the writer from the column-0 header set by the start methods. A ListView with no
        /// columns, or an unrecognised header, gives 0 and no file is written.
        /// </summary>
        public static void SaveToFile(string fn, ListView ListResult)
        {
            // The column check runs first so Columns[0] is never read on an empty column
            // collection.
            int mode = ListResult.Columns.Count == 0 ? 0 : ListMode(ListResult.Columns[0].Text);

            switch (mode)
            {
                case CSVDumpMd: SavetToCSV(fn, ListResult); break;
                case TreeDumpMd: SaveToTree(fn, ListResult); break;
                case TabDumpMd: SaveToTab(fn, ListResult); break;
            }
        }

        //
        // SaveToCSV
        //
        static private void SavetToCSV(string fn, ListView ListResult)
        {
            // Writes every item as one line in Shift_JIS, overwriting any existing file because
            // append is false.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(fn, false, System.Text.Encoding.GetEncoding("Shift_Jis"));

            for (int a = 0; a < ListResult.Items.Count; a++)
            {
                string writeLine = "";
                for (int b = 0; b < ListResult.Items[a].SubItems.Count; b++)
                {
                    // Each cell goes through IncludeCommmaAddDblQrt before its trailing comma is
                    // added. Cell 0 is the item text itself, so the first column is included.
                    writeLine += CommonFunc_R.IncludeCommmaAddDblQrt(ListResult.Items[a].SubItems[b].Text) + ",";
                }
                // Drops the final comma. Every ListViewItem has at least its own text as a cell,
                // so the line is never empty here.
                writeLine = writeLine.Remove(writeLine.Length - 1, 1);
                sw.WriteLine(writeLine);
            }

            sw.Close();
        }

        //
        // SaveToTree
        //
        static private void SaveToTree(string fn, ListView ListResult)
        {
            // Writes each item as tab-separated cells in Shift_JIS. Empty cells are kept, so a
            // tree row's indentation becomes leading tabs.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(fn, false, System.Text.Encoding.GetEncoding("Shift_Jis"));
            string tmp_writeStr;
            for (int a = 0; a < ListResult.Items.Count; a++)
            {
                string writeLine = "";
                for (int b = 0; b < ListResult.Items[a].SubItems.Count; b++)
                {
                    tmp_writeStr = ListResult.Items[a].SubItems[b].Text;
                    // Both branches add one tab before the cell. For example, cells "", "", "grp"
                    // build "\t\t\tgrp", which becomes "\t\tgrp" after the leading tab is removed.
                    if (tmp_writeStr == "")
                    {
                        writeLine = writeLine + "\t";
                    }
                    else
                    {
                        writeLine = writeLine + "\t" + tmp_writeStr;
                    }
                }
                // Removes the tab added before cell 0, so a line starts with cell 0's text.
                writeLine = writeLine.Remove(0, 1);
                sw.WriteLine(writeLine);
            }

            sw.Close();
        }

        //
        // SaveToTab
        //
        static protected void SaveToTab(string fn, ListView ListResult)
        {
            // The tab layout is saved with the tree writer, so both produce the same tab-separated
            // line format.
            SaveToTree(fn, ListResult);
        }

        //
        // 出力結果サンプル取得
        //
        public static string grpInfoReadSampleViewText(bool objtype_flg, bool join_flg, bool membership_flg, bool csv_flg, bool tree_flg, bool tab_flg, int mainkey_index, int elementkey_index)
        {
            // Builds preview text for the settings form from fixed example values. The flags pick
            // a header, key text and result text, and Flg_Mode then selects the layout of the
            // preview.
            string result_st = "";

            string hd1 = "";             // mainkeyヘッダ
            string hd2 = "";             // elementkeyヘッダ
            string tmp_mainkey_str = "";  // mainkey
            string tmp_result_str = "";   // elementkey本体
            string tmp_1 = "";            // elementkey樹形図１行目（木構造）、ベタ打ち
            string tmp_2 = "";            // elementkey樹形図２行目（木構造）、ベタ打ち
            string tmp_3 = "";            // elementkey樹形図３行目（木構造）、ベタ打ち
            string tmp_AdsPath = "";

            // A bit sum: type 1, join 2, membership 4, CSV 8, tree 16, tab 32. Only the sums
            // listed in the switch produce text; any other combination returns an empty string.
            int Flg_Mode = 0;

            // 1.最初にヘッダ情報＆mainkey情報＆elementkey情報を入れる
            if(objtype_flg){
                hd1 = "#タイプ,";
            }
            else{
                hd1 = "#";
            }

            // The join and membership blocks both write into the same variables. If both flags
            // were true, the membership values would follow the join values in hd1 and replace the
            // example strings.
            if (join_flg)
            {
                switch (mainkey_index)
                {
                    case 0:
                        hd1 += "オブジェクト(AdsPath),";
                        tmp_AdsPath = "adspath";
                        tmp_mainkey_str = "\"LDAP://CN=ユーザ1,OU=営業部,DC=example,DC=local\"";
                        break;
                    case 1:
                        hd1 += "オブジェクト(コンテナ名),";
                        tmp_mainkey_str = "ユーザ1";
                        break;
                    case 2:
                        hd1 += "オブジェクト(階層表現),";
                        tmp_mainkey_str = "example.local/営業部/ユーザ1";
                        break;
                    case 3:
                         hd1 += "オブジェクト(親DN),コンテナ名,";
                         tmp_mainkey_str = "\"LDAP://OU=営業部,DC=example,DC=local\",ユーザ1";
                        break;
                }

                // Each element case sets the joined CSV result text and three separate lines used
                // by the tree and tab previews.
                switch (elementkey_index)
                {
                    case 0:
                        hd1 += "所属グループ(アカウント名)";
                        tmp_result_str = "Domain Users,salesGrp,managerGrp";
                        // The extra note is added only for AdsPath keys with element index 0 and
                        // no type column, the combination grpInfoRead_setImport_style forces.
                        if (tmp_AdsPath == "adspath" && !objtype_flg)
                        {
                            tmp_result_str += "\r\n\r\n※グループ所属1で読み込める形式です";
                        }
                        tmp_1 = "Domain Users\r\n";
                        tmp_2 = "salesGrp\r\n";
                        tmp_3 = "managerGrp\r\n";
                        if (tmp_AdsPath == "adspath" && !objtype_flg)
                        {
                            tmp_3 += "※グループ所属1で読み込める形式です";
                        }
                        break;
                    case 1:
                        hd1 += "所属グループ(コンテナ名)";
                        tmp_result_str = "Domain Users,営業グループ,マネージャグループ";
                        tmp_1 = "Domain Users\r\n";
                        tmp_2 = "営業グループ\r\n";
                        tmp_3 = "マネージャグループ\r\n";
                        break;
                    case 2:
                        hd1 += "所属グループ(階層表現)";
                        tmp_result_str = "example.local/Users/Domain Users,example.local/営業部/営業グループ,example.local/Sales/マネージャグループ";
                        tmp_1 = "example.local/Users/Domain Users\r\n";
                        tmp_2 = "example.local/営業部/営業グループ\r\n";
                        tmp_3 = "example.local/営業部/マネージャグループ\r\n";
                        break;
                    case 3:
                        hd1 += "所属グループ(AdsPath)";
                        tmp_result_str = "\"LDAP://CN=Domain Uses,CN=Users,DC=example,DC=local\",\"LDAP://CN=営業グループ,OU=営業部,DC=example,DC=local\",\"LDAP://CN=マネージャグループ,OU=営業部,DC=example,DC=local\"";
                        tmp_1 = "\"LDAP://CN=Domain Uses,CN=Users,DC=example,DC=local\"\r\n";
                        tmp_2 = "\"LDAP://CN=営業グループ,OU=営業部,DC=example,DC=local\"\r\n";
                        tmp_3 = "\"LDAP://CN=マネージャグループ,OU=営業部,DC=example,DC=local\"\r\n";
                        break;
                }
            }

            // Member-mode preview. Unlike the join block, it accepts mainkey_index 4 for the
            // parent DN plus container name form.
            if (membership_flg)
            {
                switch (mainkey_index)
                {
                    case 0:
                        hd1 += "グループ(AdsPath),";
                        tmp_AdsPath = "adspath";
                        tmp_mainkey_str = "\"LDAP://CN=営業グループ,OU=営業部,DC=example,DC=local\"";
                        break;
                    case 1:
                        hd1 += "グループ(コンテナ名),";
                        tmp_mainkey_str = "営業グループ";
                        break;
                    case 2:
                        hd1 += "グループ(階層表現),";
                        tmp_mainkey_str = "example.local/Sales/営業グループ";
                        break;
                    case 3:
                        hd1 += "グループ(アカウント名),";
                        tmp_mainkey_str = "salesGrp";
                        break;
                    case 4:
                        hd1 += "グループ(親DN),コンテナ名";
                        tmp_mainkey_str = "\"LDAP://OU=営業部,DC=example,DC=local\",営業グループ";
                        break;
                }

                // Element cases mirror the join block but show example users instead of groups.
                switch (elementkey_index)
                {
                    case 0:
                        hd1 += "メンバ(アカウント名)";
                        tmp_result_str = "user1,user2,user3";
                        if (tmp_AdsPath == "adspath" && !objtype_flg)
                        {
                            tmp_result_str += "\r\n\r\n※グループ所属1で読み込める形式です";
                        }
                        tmp_1 = "user1\r\n";
                        tmp_2 = "user2\r\n";
                        tmp_3 = "user3\r\n";
                        if (tmp_AdsPath == "adspath" && !objtype_flg)
                        {
                            tmp_3 += "※グループ所属1で読み込める形式です";
                        }
                        break;
                    case 1:
                        hd1 += "メンバ(コンテナ名)";
                        tmp_result_str = "ユーザ1,ユーザ2,ユーザ3";
                        tmp_1 = "ユーザ1\r\n";
                        tmp_2 = "ユーザ2\r\n";
                        tmp_3 = "ユーザ3\r\n";
                        break;
                    case 2:
                        hd1 += "メンバ(階層表現)";
                        tmp_result_str = "example.local/営業部/ユーザ1,example.local/営業部/ユーザ2,example.local/営業部/ユーザ3";
                        tmp_1 = "example.local/営業部/ユーザ1\r\n";
                        tmp_2 = "example.local/営業部/ユーザ2\r\n";
                        tmp_3 = "example.local/営業部/ユーザ3\r\n";
                        break;
                    case 3:
                        hd1 += "メンバ(AdsPath)";
                        tmp_result_str = "\"LDAP://CN=ユーザ1,OU=営業部,DC=example,DC=local\",\"LDAP://CN=ユーザ2,OU=営業部,DC=example,DC=local\",\"LDAP://CN=ユーザ3,OU=営業部,DC=example,DC=local\"";
                        tmp_1 = "\"LDAP://CN=ユーザ1,OU=営業部,DC=example,DC=local\"\r\n";
                        tmp_2 = "\"LDAP://CN=ユーザ2,OU=営業部,DC=example,DC=local\"\r\n";
                        tmp_3 = "\"LDAP://CN=ユーザ3,OU=営業部,DC=example,DC=local\"\r\n";
                        break;
                }
            }
            // 2.モード分岐
            if (objtype_flg)
            {
                // The type flag adds 1 to the sum, which is why each odd case below shows a class
                // cell before the key.
                Flg_Mode = 1;
            }

            if (join_flg)
            {
                Flg_Mode = Flg_Mode + 2;
            }
            if (membership_flg)
            {
                Flg_Mode = Flg_Mode + 4;
            }

            // CSV
            if (csv_flg)
            {
                Flg_Mode = Flg_Mode + 8;
            }

            // 樹形図
            if (tree_flg)
            {
                Flg_Mode = Flg_Mode + 16;
            }

            // タブ
            if (tab_flg)
            {
                Flg_Mode = Flg_Mode + 32;
            }

            // For example, membership with tab and a type column sums to 1 + 4 + 32 = 37, which
            // shows a group row followed by user rows.
            switch (Flg_Mode)
            {
                // CSV 所属グループ取得,CSV mainkey情報＋elementkey情報のみ
                case 10:
                    result_st = hd1 + "\r\n" + tmp_mainkey_str + "," + tmp_result_str;
                    break;
                // CSV 所属グループ取得,CSV mainkey情報(objtype)＋elementkey情報
                case 11:
                    result_st = hd1 + "\r\nuser," + tmp_mainkey_str + "," + tmp_result_str;
                    break;
                // CSV グループメンバシップ,CSV mainkey情報＋elementkey情報のみ
                case 12:
                    result_st = hd1 + "\r\n" + tmp_mainkey_str + "," + tmp_result_str;
                    break;
                // CSV グループメンバシップ,CSV mainkey情報(objtype)＋elementkey情報
                case 13:
                    result_st = hd1 + "\r\ngroup," + tmp_mainkey_str + "," + tmp_result_str;
                    break;
                // 樹形図 : 所属グループ取得,コン＋ユーザ
                case 18:
                    result_st = "example.local\r\n    Sales\r\n        ユーザ1\r\n            " + tmp_1 + "            " + tmp_2 + "            " + tmp_3;
                    break;
                // 樹形図 : 所属グループ取得,タイプ＋コン＋ユーザ
                case 19:
                    result_st = "domaindns           example.local\r\norganizationalunit      Sales\r\nuser                        ユーザ1\r\ngroup                           " + tmp_1 + "group                           " + tmp_2 + "group                           " + tmp_3;
                    break;
                // 樹形図 : グループメンバシップ,コン＋グループ
                case 20:
                    result_st = "example.local\r\n    Sales\r\n        営業グループ\r\n            " + tmp_1 + "            " + tmp_2 + "            " + tmp_3;
                    break;
                // 樹形図 : グループメンバシップ,タイプ＋コン＋グループ
                case 21:
                    result_st = "domaindns           example.local\r\norganizationalunit      Sales\r\ngroup                       営業グループ\r\nuser                            " + tmp_1 + "user                            " + tmp_2 + "user                            " + tmp_3;
                    break;
                // タブ 所属グループ取得／グループメンバシップ,タブ mainkey情報＋elementkey情報のみ
                case 34:
                case 36:
                    result_st = hd1 + "\r\n" + tmp_mainkey_str + "\r\n      " + tmp_1 + "      " + tmp_2 + "      " + tmp_3;
                    break;
                // タブ 所属グループ取得,タブ mainkey情報(objtype)＋elementkey情報
                case 35:
                    result_st = hd1 + "\r\nuser   " + tmp_mainkey_str + "\r\ngroup        " + tmp_1 + "group        " + tmp_2 + "group        " + tmp_3;
                    break;
                // タブ グループメンバシップ,タブ mainkey情報(objtype)＋elementkey情報
                case 37:
                    result_st = hd1 + "\r\ngroup  " + tmp_mainkey_str + "\r\nuser         " + tmp_1 + "user         " + tmp_2 + "user         " + tmp_3;
                    break;
            }

            return result_st;
        }

        //
        // 結果設定デフォルト
        //
        public static void grpInfoReadDefaultResult(bool join_flg, bool membership_flg, bool csv_flg, bool tree_flg, bool tab_flg, ref ComboBox mainkey_index, ref ComboBox elementkey_index)
        {
            // Sets default key selections for a chosen mode and layout. Join takes priority
            // because membership is only checked in the else branch. When several layout flags are
            // true, the later ones overwrite the earlier ones.
            if (join_flg)
            {
                // CSVはmainkey_indexを考慮できない。要注意！
                if (csv_flg)
                {
                    mainkey_index.SelectedIndex = 0;
                    elementkey_index.SelectedIndex = 0;
                }

                if (tree_flg)
                {
                    elementkey_index.SelectedIndex = 1;
                }

                if (tab_flg)
                {
                    mainkey_index.SelectedIndex = 0;
                    elementkey_index.SelectedIndex = 0;
                }
            }
            else if (membership_flg)
            {
                if (csv_flg)
                {
                    mainkey_index.SelectedIndex = 0;
                    elementkey_index.SelectedIndex = 0;
                }

                if (tree_flg)
                {
                    elementkey_index.SelectedIndex = 2;
                }

                if (tab_flg)
                {
                    mainkey_index.SelectedIndex = 0;
                    elementkey_index.SelectedIndex = 2;
                }
            }
        }

        //
        // 結果設定への子要素オプションの設定内容をシンクロナイズさせる
        //
        public static void grpInfoRead_setImport_style(bool join_flg, bool membership_flg, bool csv_flg, bool tree_flg, bool tab_flg, ref ComboBox mainkey_index, ref ComboBox elementkey_index, ref CheckBox grpInfoRead_objTypeCheck)
        {
            // Clears the type option first, so the layout chosen here never has a type column.
            grpInfoRead_objTypeCheck.Checked = false;

            // For CSV and tab, both key selectors are set to index 0 in either mode. The tree
            // layout leaves the selectors unchanged.
            if (join_flg)
            {
                if (csv_flg)
                {
                    // CSVはmainkey_indexを考慮できない。要注意！
                    mainkey_index.SelectedIndex = 0;
                    elementkey_index.SelectedIndex = 0;
                }

                // ツリー形式は対象外

                if (tab_flg)
                {
                    mainkey_index.SelectedIndex = 0;
                    elementkey_index.SelectedIndex = 0;
                }
            }
            else if (membership_flg)
            {
                if (csv_flg)
                {
                    mainkey_index.SelectedIndex = 0;
                    elementkey_index.SelectedIndex = 0;
                }

                // ツリー形式は対象外

                if (tab_flg)
                {
                    mainkey_index.SelectedIndex = 0;
                    elementkey_index.SelectedIndex = 0;
                }
            }
        }
    }
}
