/*
 * Exports the container hierarchy of the selected paths as a tree-format file, reusing addump's
 * tree walk with the filter forced to OUs only. The constructor points the inherited LogAdd and
 * errLogAdd at internal handlers that forward to the LogAdd_exp and errLogAdd_exp delegates and to
 * PanelLogAdd; each error message is also stored in logBuff and counted in err. exec builds a
 * fresh ListView, walks, saves through addump.SaveToFile and returns err, which abortFunc sets to
 * -1. All three delegates and logBuff must be assigned before exec.
 */
using System;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ADW
{
    class export_ou : addump
    {
        private const string msg_title = "エクスポート[OU]";

       /// <summary>
       /// This and TreeDumpStart are private redeclarations reached only through exportOU;
       /// addump.exec keeps using addump's own versions.
       /// </summary>
       private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
            err = -1;
        }


        public PanelLogAdd_dele PanelLogAdd;
        public dele_LogAdd LogAdd_exp;
        public dele_LogAdd errLogAdd_exp;
        public TStringList logBuff;

        private int err = 0;

        public export_ou()
        {
            // Replaces the base logging delegates so everything the inherited TreeDump logs goes
            // through the handlers below.
            LogAdd = LogAdd_internal;
            errLogAdd = errLogAdd_internal;
        }

        private void LogAdd_internal(string sec, string mes, string dn, string opt_mes)
        {
            // Forwards under this class's title and ignores sec; the panel line appends the
            // hierarchical form of dn after a tab when dn is not empty.
            LogAdd_exp(msg_title, mes, dn, opt_mes);
            if (dn != "")
            {
                mes = mes + "\t" + CommonFunc_R.DNtoRegularization(dn);
            }
            PanelLogAdd(mes);
        }
        private void errLogAdd_internal(string sec, string mes, string dn, string opt_mes)
        {
            errLogAdd_exp(msg_title, mes, dn, opt_mes);
            if (dn != "")
            {
                mes = mes + "\t" + CommonFunc_R.DNtoRegularization(dn);
            }
            PanelLogAdd(mes);
            // Only error messages reach logBuff, and each one raises err.
            warningLogAdd(mes);
            
        }
        private void warningLogAdd(string mes) 
        {
            logBuff.Add(mes);

            err++;
        }

        
        public int exec(string fn)
        {
            // A new ListView per call, so results never carry over between exports.
            dumpListView = new ListView();
            // 取得できたツリーが無くても空のツリーとして保存できるよう、見出しの列を置いておく
            dumpListView.Columns.Add("");

            exportOU();
            saveOU(fn);

            return err;
        }

        private void exportOU()
        {
            // Forces OU-only, tree mode and no type column, overriding whatever the caller set.
            include_FilterIndex = include_flg_ou;
            dump_mode = TreeDumpMd;
            g_objTypeFlg = false;

            //リストを空白削除
            ListRemoveBlank();

            if (dump_mode == TreeDumpMd)
            {
                TreeDumpStart();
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
            for (int i = 0; i < read_selectList.Count; i++)
            {
                tmpList.Add(read_selectList[i].ToString());
            }
            CommonFunc_R.Tree_ListSort(ref tmpList);
            CommonFunc_R.Tree_DeduplicateList(ref tmpList, read_excludeList);


            //ツリー作成
            dumpListView.BeginUpdate();
            for (int i = 0; i < tmpList.Strings.Count; i++)
            {
                LogAdd(msg_title, "アクセスします", tmpList.Strings[i], "");

                // Start paths that Get_LeftDIT_cn_or_ou reports as cn go to TreeDumpCN, which
                // builds the tree for the parent instead; all others use the inherited TreeDump.
                if (CommonFunc.Get_LeftDIT_cn_or_ou(tmpList.Strings[i]).ToLower() == "cn")
                {
                    TreeDumpCN(tmpList.Strings[i]);
                }
                else
                {
                    TreeDump(tmpList.Strings[i]);
                }
                //abort
                if (AbortCheck())
                {
                    abortFunc();
                    break;
                }

            }
            addumpTreeProc.Tree_ResultCleanUp(dumpListView, TreeDumpMd_s);
            dumpListView.EndUpdate();

            //戻り値の表記
            g_cnt = dumpListView.Items.Count;
            StatusPanelUpdate(g_cnt.ToString() + " 個取得");
            LogAdd(msg_title, g_cnt.ToString() + "件取得しました", "", "");
        }

        /// <summary>
        /// The exclusion test uses the original path; only afterwards is the path replaced by its
        /// parent DN. The parent is checked to exist and passed to Tree_MakeTree without a type
        /// column, and no children are walked.
        /// </summary>
        private void TreeDumpCN(string DomainPath)
        {
            // 除外対象と一致するかどうか調べる
            if (SerchExclude(DomainPath, msg_title))
            {
                return;
            }

            DomainPath = "LDAP://" + CommonFunc.GetParentDN(DomainPath);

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

            // The returned class name is not used here.
            addumpTreeProc.Tree_MakeTree(path, false, Mainkey_index, dumpListView);
            AdObj.Dispose();
        }

        private void saveOU(string fn)
        {
            addump.SaveToFile(fn, dumpListView);
        }
    }
}
