/*
 * Collects attributes of Active Directory objects into a ListView. Tick boxes on a tab control
 * select the attributes and a combo box on each page picks the main key. exec first writes the
 * current selections to param.ini with makeParam_ini, then readSection loads them back into four
 * reader objects, one each for users, groups, computers and containers. Each selected path is
 * opened and sorted by schema class, and containers are walked recursively. ResultList then prints
 * one block per object type, and SaveToFile can write the view out as comma-joined lines.
 * readOnCheckList does the reverse of makeParam_ini and restores the boxes from the file; both
 * walk the tab pages in the same index order.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.DirectoryServices;
using System.IO;

//情報取得 (基底クラス:readOnAD)
namespace ADW
{
    class infoRead : readOnAD
    {
        /// <summary>
        /// Created in exec and read by readSection, so readSection must run after exec has assigned
        /// and filled it.
        /// </summary>
        IniFile param_ini;
        /// <summary>
        /// Shared lookup table passed to CommonFunc.ParamTableRev and ParamTablePtr. Those calls
        /// translate between tick-box captions and the names stored in the ini file and shown in
        /// the header rows.
        /// </summary>
        public static IniFile paramTable;

        /// <summary>
        /// Static and shared by readOnCheckList and makeParam_ini. Both map tab page index 0 to
        /// users, 1 to groups, 2 to computers and 3 to containers, so the pages must stay in that
        /// order.
        /// </summary>
        public static TabControl infoReadMenuTab;                       //パラメータタブ
        public ListView infoReadListView;                               //結果表示先リストビュー

        const string param_ini_FileName = "param.ini";                 //設定ファイル名
        const string msg_title = "情報収集";

        /// <summary>
        /// Sections that hold one true entry per ticked attribute. readSection turns each section
        /// into a reader object's Param list.
        /// </summary>
        public const string user_Sec = "user_general";
        public const string group_Sec = "group_general";
        public const string ou_Sec = "ou_general";
        public const string pc_Sec = "pc_general";

        /// <summary>
        /// Sections that hold only the "mainkey" combo box index for each object type.
        /// </summary>
        const string user_Option = "user_option";
        const string group_Option = "group_option";
        const string ou_Option = "ou_option";
        const string pc_Option = "pc_option";

        infoReadUserObj readUsr;
        infoReadGrpObj readGrp;
        infoReadPcObj readPc;
        infoReadOuObj readOu;

        /// <summary>
        /// Only reaches tick boxes placed directly in the group box; a box nested in another
        /// container is left unchanged.
        /// </summary>
        public static void infoReadGroupBox_check(GroupBox grpbox, bool flg)
        {
            for (int e = 0; e < grpbox.Controls.Count; e++)
            {
                if (grpbox.Controls[e] is CheckBox)
                    ((CheckBox)grpbox.Controls[e]).Checked = flg;
            }
        }

        /// <summary>
        /// Ticks or clears every box in every group box lying directly on the page, by way of
        /// infoReadGroupBox_check.
        /// </summary>
        public static void infoRead_AllGroupBox_Check(TabPage select_TabPage, bool flg)
        {
            for (int e = 0; e < select_TabPage.Controls.Count; e++)
            {
                if (select_TabPage.Controls[e] is GroupBox)
                    infoReadGroupBox_check((GroupBox)select_TabPage.Controls[e], flg);
            }
        }

        //paramファイルから、チェックボックスに反映
        public static void readOnCheckList(IniFile paramIniFile)
        { 
            GroupBox grpbox;
            string param;

            string sec_general = "";
            string sec_option = "";
            int Arrind = 0;

            // The switch has no default case, so the section names and type index are set only for
            // page indexes 0 to 3.
            for (int e = 0; e < infoReadMenuTab.Controls.Count; e++)
            {
                switch (e)
                {
                    case 0:
                        sec_general = user_Sec;
                        sec_option = user_Option;
                        Arrind = infoReadObj.user_TypeIndex; break;
                    case 1:
                        sec_general = group_Sec;
                        sec_option = group_Option;
                        Arrind = infoReadObj.group_TypeIndex; break;
                    case 2:
                        sec_general = pc_Sec;
                        sec_option = pc_Option;
                        Arrind = infoReadObj.pc_TypeIndex; break;
                    case 3:
                        sec_general = ou_Sec;
                        sec_option = ou_Option;
                        Arrind = infoReadObj.ou_TypeIndex; break;
                }

                // Stays -1 until the first combo box is met, so only that one combo box receives
                // the stored index.
                int mainkey = -1;

                // Controls are scanned from the last index down to the first. "First combo box"
                // therefore means the one with the highest index in the collection.
                for (int eg = infoReadMenuTab.Controls[e].Controls.Count - 1; eg >= 0; eg--)
                {
                    if (mainkey == -1 && infoReadMenuTab.Controls[e].Controls[eg] is ComboBox)
                    {
                        // Falls back to 0 when the option section has no mainkey entry.
                        mainkey = paramIniFile.ReadInteger(sec_option, "mainkey", 0);
                        ((ComboBox)infoReadMenuTab.Controls[e].Controls[eg]).SelectedIndex = mainkey;
                    }

                    if (infoReadMenuTab.Controls[e].Controls[eg] is GroupBox)
                    {
                        grpbox = (GroupBox)infoReadMenuTab.Controls[e].Controls[eg];

                        for (int i = grpbox.Controls.Count - 1; i >= 0; i--)
                        {
                            if (grpbox.Controls[i] is CheckBox)
                            {
                                // Looks up the ini key for this caption under the current object
                                // type. An empty string means the table has no entry for it.
                                param = CommonFunc.ParamTableRev(Arrind, ((CheckBox)grpbox.Controls[i]).Text, paramTable);
                                // A caption the table cannot map was saved under its caption text.
                                if (param == "")
                                    param = ((CheckBox)grpbox.Controls[i]).Text;
                                // Boxes are only ever ticked here, never cleared. A box that is
                                // already ticked stays ticked when its key is missing or false.
                                if (paramIniFile.ReadBool(sec_general, param, false))
                                    ((CheckBox)grpbox.Controls[i]).Checked = true;
                            }
                        }
                    }
                }
            }
        }

        //読み取り設定を ini ファイルに保存
        public static void makeParam_ini(IniFile paramIniFile)
        {
            //params.iniファイル作成
            paramIniFile.Clear();

            // Clear() above empties the file first, so attributes that are no longer ticked leave
            // nothing behind. Only ticked boxes are written below.
            GroupBox grpbox;
            string param1, param2;
            string sec_general = "";
            string sec_option = "";
            int Arrind = 0;

            for (int e = 0; e < infoReadMenuTab.Controls.Count; e++)
            {
                switch (e)
                {
                    case 0:
                        sec_general = user_Sec;
                        sec_option = user_Option;
                        Arrind = infoReadObj.user_TypeIndex; break;
                    case 1:
                        sec_general = group_Sec;
                        sec_option = group_Option;
                        Arrind = infoReadObj.group_TypeIndex; break;
                    case 2:
                        sec_general = pc_Sec;
                        sec_option = pc_Option;
                        Arrind = infoReadObj.pc_TypeIndex; break;
                    case 3:
                        sec_general = ou_Sec;
                        sec_option = ou_Option;
                        Arrind = infoReadObj.ou_TypeIndex; break;
                }

                int mainkey = -1;

                // Same backward scan as readOnCheckList, so both methods pick the same combo box
                // and the same group boxes.
                for (int c = infoReadMenuTab.Controls[e].Controls.Count - 1; c >= 0; c--)
                {
                    if (mainkey == -1 && infoReadMenuTab.Controls[e].Controls[c] is ComboBox)
                    {
                        mainkey = ((ComboBox)infoReadMenuTab.Controls[e].Controls[c]).SelectedIndex;
                    }

                    if (infoReadMenuTab.Controls[e].Controls[c] is GroupBox)
                    {
                        grpbox = (GroupBox)infoReadMenuTab.Controls[e].Controls[c];

                        for (int i = grpbox.Controls.Count - 1; i >= 0; i--)
                        {
                            if (grpbox.Controls[i] is CheckBox)
                            {
                                if (((CheckBox)grpbox.Controls[i]).Checked)
                                {
                                    param1 = ((CheckBox)grpbox.Controls[i]).Text;
                                    param2 = CommonFunc.ParamTableRev(Arrind, param1, paramTable);
                                    // An unmapped caption is stored under its caption text as
                                    // written. A mapped name is stored lower-cased.
                                    if (param2 == "")
                                    {
                                        paramIniFile.WriteBool(sec_general, param1, true);
                                    }
                                    else
                                    {
                                        paramIniFile.WriteBool(sec_general, param2.ToLower(), true);
                                    }
                                }
                            }
                        }
                    }
                }
                // A page with no combo box, or one with nothing selected (-1), is saved with main
                // key 0.
                if (mainkey == -1)
                    mainkey = 0;
                paramIniFile.WriteInteger(sec_option, "mainkey", mainkey);
            }
        }

        //ファイル保存
        public static void SaveToFile(string fn, ListView infoReadListResult)
        {
            // The second argument false overwrites any existing file instead of appending. The
            // text is written in Shift_JIS.
            StreamWriter sw = new StreamWriter(fn, false, Encoding.GetEncoding("Shift_Jis"));
            string record_str;
            for (int y = 0; y < infoReadListResult.Items.Count; y++)
            {
                // Each row becomes one line: its first column followed by every further subitem,
                // joined with commas and with nothing added around the values.
                record_str = infoReadListResult.Items[y].SubItems[0].Text;
                for (int x = 1; x < infoReadListResult.Items[y].SubItems.Count; x++)
                {
                    record_str = record_str + "," + infoReadListResult.Items[y].SubItems[x].Text;
                }
                sw.WriteLine(record_str);
            }
            sw.Close();
        }


        //中止
        private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
        }

        //各々の情報ファイルの作成
        private void readSection()
        {
            // Fresh reader objects are made on each run, so Result lists from an earlier exec are
            // not carried over.
            readUsr = new infoReadUserObj();
            readGrp = new infoReadGrpObj();
            readPc = new infoReadPcObj();
            readOu = new infoReadOuObj();

            // Each Param list is filled from the section that makeParam_ini has just written, then
            // passed through CommonFunc_R.removeValue.
            readUsr.Param.Text = param_ini.ReadSection(user_Sec);
            readGrp.Param.Text = param_ini.ReadSection(group_Sec);
            readPc.Param.Text = param_ini.ReadSection(pc_Sec);
            readOu.Param.Text = param_ini.ReadSection(ou_Sec);

            CommonFunc_R.removeValue(ref readUsr.Param);
            CommonFunc_R.removeValue(ref readGrp.Param);
            CommonFunc_R.removeValue(ref readPc.Param);
            CommonFunc_R.removeValue(ref readOu.Param);

            readUsr.mainKeyIndex = param_ini.ReadInteger(user_Option, "mainkey", 0);
            readGrp.mainKeyIndex = param_ini.ReadInteger(group_Option, "mainkey", 0);
            readPc.mainKeyIndex = param_ini.ReadInteger(pc_Option, "mainkey", 0);
            readOu.mainKeyIndex = param_ini.ReadInteger(ou_Option, "mainkey", 0);

            // A type is read only when at least one of its attributes was ticked. Objects of the
            // other types are passed over and not counted.
            readUsr.Get_flg = readUsr.Param.Count() > 0;
            readGrp.Get_flg = readGrp.Param.Count() > 0;
            readPc.Get_flg = readPc.Param.Count() > 0;
            readOu.Get_flg = readOu.Param.Count() > 0;
        }

        //結果表示先のビューのヘッダ数に合わせてカラム作成
        private void columnsAdd()
        {
            // Uses the largest attribute count of the four types plus one for the main-key column.
            // For example, 5 user attributes and 3 group attributes give 6 columns. Columns are
            // only ever added, never removed.
            int Max = readUsr.Param.Count();
            if (Max < readGrp.Param.Count()) Max = readGrp.Param.Count();
            if (Max < readPc.Param.Count()) Max = readPc.Param.Count();
            if (Max < readOu.Param.Count()) Max = readOu.Param.Count();

            while (Max + 1 > infoReadListView.Columns.Count)
                infoReadListView.Columns.Add("");
        }

        //表示用パラメータを取得不可用に変換
        private void Get_ParamPtr(int typeIndex, ref TStringList l_param)
        {
            // Overwrites each entry of the caller's list in place with the result of
            // CommonFunc.ParamTablePtr. After display, Param no longer holds the names that were
            // read from the ini file.
            for (int i = 0; i < l_param.Count(); i++)
            {
                l_param.Strings[i] = CommonFunc.ParamTablePtr(typeIndex, l_param.Strings[i], paramTable);
            }
        }

        //検索結果を decodeパラメータに割り当てて表示
        private void ResultList_ObjResult(int typeIndex, infoReadObj infoObj)
        {
            //メインキー
            string key = "";
            // The header row's first cell is "#" followed by the main key name for the chosen
            // index. The display names of the attributes follow it.
            key = infoObj.Get_mainKeyName(infoObj.mainKeyIndex);
            ListViewItem lvi = infoReadListView.Items.Add("#" + key);

            //ヘッダ
            Get_ParamPtr(typeIndex, ref infoObj.Param);
            for (int i = 0; i < infoObj.Param.Count(); i++)
                lvi.SubItems.Add(infoObj.Param.Strings[i]);

            //内容
            infoReadListView.BeginUpdate();
            TStringList tmpWK = new TStringList();
            for (int i = 0; i < infoObj.Result.Count(); i++)
            {
                // Each stored record is split on commas. The first field becomes the row text and
                // the rest become subitems, lining up with the header row.
                CommonFunc.DivCommna(infoObj.Result.Strings[i], ref tmpWK);
                lvi = infoReadListView.Items.Add(tmpWK.Strings[0]);
                for (int set = 1; set < tmpWK.Count(); set++)
                    lvi.SubItems.Add(tmpWK.Strings[set]);
            }
            infoReadListView.EndUpdate();

        }

        //検索結果を decodeパラメータに割り当てて表示
        private void ResultList()
        {
            // A block is added only for a type that returned at least one record. A blank row
            // separates blocks, with no blank row after the last (container) block.
            if (readUsr.Result.Count() > 0)
            {
                infoReadListView.Items.Add("#ユーザ");
                ResultList_ObjResult(infoReadObj.user_TypeIndex, readUsr);
                infoReadListView.Items.Add("");
            }
            if (readGrp.Result.Count() > 0)
            {
                infoReadListView.Items.Add("#グループ");
                ResultList_ObjResult(infoReadObj.group_TypeIndex, readGrp);
                infoReadListView.Items.Add("");
            }
            if (readPc.Result.Count() > 0)
            {
                infoReadListView.Items.Add("#コンピュータ");
                ResultList_ObjResult(infoReadObj.pc_TypeIndex, readPc);
                infoReadListView.Items.Add("");
            }
            if (readOu.Result.Count() > 0)
            {
                infoReadListView.Items.Add("#OU");
                ResultList_ObjResult(infoReadObj.ou_TypeIndex, readOu);
            }
        }

        //実行
        public void exec()
        {
            errEntryAdd("[情報収集]");

            // param.ini is looked for under the path prefix CommonFunc.crd.
            param_ini = new IniFile(CommonFunc.crd + param_ini_FileName);

            //params.iniファイル作成
            makeParam_ini(param_ini);

            //読み取りファイル情報収集
            readSection();

            //View の項目数調整
            columnsAdd();

            //LDAPへのアクセス
            for (int i = 0; i < read_selectList.Count; i++)
            {
                // AbortCheck is tested after each top-level path; infoReadProcContainer also tests
                // it at each child while walking a path.
                LogAdd(msg_title, "アクセスします", read_selectList[i].ToString(), "");
                infoReadProc(read_selectList[i].ToString());
                if (AbortCheck())
                {
                    abortFunc();
                    break;
                }
            }

            // g_cnt is raised by cntUp once for every object handed to a reader's GetInfo.
            StatusPanelUpdate(g_cnt.ToString() + " 個取得");
            LogAdd(msg_title, g_cnt.ToString() + "件取得しました", "", "");

            //decodeパラメータ（名称置換え用のファイル）と突き合せさせた結果を View に表示
            ResultList();
        }

        private void infoReadProc(string DomainPath)
        {
            // Paths matched by SerchExclude are skipped without opening them.
            if (SerchExclude(DomainPath, msg_title)) return;

            CommonFunc.debug_DomainPath(ref DomainPath);

            //ドメインパス有効確認
            string msg = "";
            // When the path cannot be confirmed, the message from de_exists is logged and the path
            // is added to the error entries.
            if (!de_exists(DomainPath, ref msg))
            {
                errLogAdd(msg_title, msg, DomainPath, "");
                errEntryAdd(DomainPath);
                return;
            }

            // Binds with the credentials held in CommonFunc.debug_user and debug_pass, using
            // Secure authentication.
            DirectoryEntry de = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
            // The schema class name is lower-cased before CommonFunc.ADTypejudge classifies it.
            string objClass = de.SchemaClassName.ToLower();

            switch (CommonFunc.ADTypejudge(objClass))
            {
                case TADTypes.domaindns:
                case TADTypes.organizationalunit:
                case TADTypes.builtindomain:
                case TADTypes.container:
                    if (readOu.Get_flg)
                    {
                        cntUp();
                        readOu.GetInfo(de);
                    }
                    // Children are walked even when no container attribute is ticked, so users,
                    // groups and computers inside are still found.
                    infoReadProcContainer(de);
                    break;
                case TADTypes.user:
                    if (readUsr.Get_flg)
                    {
                        cntUp();
                        readUsr.GetInfo(de);
                    }
                    break;
                case TADTypes.group:
                    if (readGrp.Get_flg)
                    {
                        cntUp();
                        readGrp.GetInfo(de);
                    }
                    break;
                case TADTypes.computer:
                    if (readPc.Get_flg)
                    {
                        cntUp();
                        readPc.GetInfo(de);
                    }
                    break;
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
                default:
                    break;
            }
            de.Dispose();
        }

        /// <summary>
        /// Walks the children depth first, recursing into each container-type child. Every child
        /// entry is disposed after it is handled.
        /// </summary>
        private void infoReadProcContainer(DirectoryEntry ContainerObj)
        {
            string objPath;
            string objClass;

            foreach (DirectoryEntry de in ContainerObj.Children)
            {
                // Returns only from this level. Each enclosing call stops when its own next
                // AbortCheck call reports an abort.
                if (AbortCheck())
                {
                    de.Dispose();
                    return;
                }

                objPath = de.Path;

                // An excluded child is disposed and skipped, together with everything beneath it.
                if (SerchExclude(objPath, msg_title))
                {
                    de.Dispose();
                    continue;
                }

                objClass = de.SchemaClassName.ToLower();

                switch (CommonFunc.ADTypejudge(objClass))
                {
                    // These classes, and any class not listed, are neither read nor counted.
                    case TADTypes.volume:
                    case TADTypes.printqueue:
                    case TADTypes.unknown:
                        break;
                    case TADTypes.domaindns:
                    case TADTypes.organizationalunit:
                    case TADTypes.builtindomain:
                    case TADTypes.container:
                        if (readOu.Get_flg)
                        {
                            cntUp();
                            readOu.GetInfo(de);
                        }
                        
                        infoReadProcContainer(de);
                        break;
                    case TADTypes.user:
                        if (readUsr.Get_flg)
                        {
                            cntUp();
                            readUsr.GetInfo(de);
                        }
                        break;
                    case TADTypes.group:
                        if (readGrp.Get_flg)
                        {
                            cntUp();
                            readGrp.GetInfo(de);
                        }
                        break;
                    case TADTypes.computer:
                        if (readPc.Get_flg)
                        {
                            cntUp();
                            readPc.GetInfo(de);
                        }
                        break;
                    default:
                        break;
                }
                de.Dispose();
            }

        }
    }
}
