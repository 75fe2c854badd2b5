/*
 * Imports group memberships. It rewrites each group path to the target domain, builds the group
 * cache and then runs the tab-mode edit inherited from grpedit. Logging is rerouted through
 * LogAdd_internal and errLogAdd_internal. These forward to the caller-supplied delegates and the
 * panel, and each error is also stored in logBuff and counted in err, which exec returns. Callers
 * must assign PanelLogAdd, LogAdd_imp, errLogAdd_imp and logBuff before exec, because the internal
 * handlers call them directly.
 */
using System;
using System.Linq;


namespace ADW
{
    class import_grpmembership : grpedit
    {

        string msg_title = "インポート[グループ所属]";
        public PanelLogAdd_dele PanelLogAdd;
        public dele_LogAdd LogAdd_imp;
        public dele_LogAdd errLogAdd_imp;
        public TStringList logBuff = null;
        /// <summary>
        /// Number of error log entries in the current exec run, or -1 once it has been aborted.
        /// </summary>
        int err = 0;

        //grpeditのコンストラクタを消しているため、自前で初期化
        public import_grpmembership()
        {
            LogAdd = LogAdd_internal;
            errLogAdd = errLogAdd_internal;
        }

        //PanelLogAdd2とLogAdd_importとerrLogAdd_importを包含
        private void LogAdd_internal(string sec, string mes, string dn, string opt_mes)
        {
            // The sec argument is ignored, and msg_title is always passed instead.
            LogAdd_imp(msg_title, mes, dn, opt_mes);//"[インポート[グループ所属]]"固定とする

            if (dn != "")
            {
                // Only the panel text gets the regularized DN after a tab; the delegate receives
                // the message unchanged.
                mes = mes + "\t" + CommonFunc_R.DNtoRegularization(dn);
            }
            PanelLogAdd(mes);
        }

        //errWarningLogAdd2とerrLogAdd_importとerrLogAdd_importを包含
        private void errLogAdd_internal(string sec, string mes, string dn, string opt_mes)
        {
            errLogAdd_imp(msg_title, mes, dn, opt_mes);//"[インポート[グループ所属]]"固定とする

            if (dn != "")
            {
                mes = mes + "\t" + CommonFunc_R.DNtoRegularization(dn);
            }
            PanelLogAdd(mes);
            warningLogAdd(mes);
        }

        //ログバッファとエラー回数に加算する
        private void warningLogAdd(string mes)
        {
            logBuff.Add(mes);
            err++;
        }

        //中断時
        private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
            err = -1;
        }



        //グループ所属インポートの実行
        public int exec(TStringList grp_st_list, string domain)
        {
            // Reset on every call so the returned count covers only this run.
            err = 0;
            replaceNewDomains(ref grp_st_list, domain);//グループのパスにドメインも指定してもらう
            list_mode = tab_Md;
            edit_mode = 0;

            // On failure errLogAdd raises err from 0 to 1 through warningLogAdd, so the caller
            // receives 1.
            if (!MakeGrpCache(grp_st_list))
            {
                errLogAdd(msg_title, CommonFunc.EncloseQuota("グループ編集リストに有効なドメイン名(ex. dc=example,dc=local)が確認できません"), "", "");
                return err;
            }
            
            TABStart(grp_st_list);
            return err;
        }

        private void replaceNewDomains(ref TStringList grp_st_list, string newDomain)
        {
            for (int i = 0; i < grp_st_list.Count(); i++)
            {
                string line = grp_st_list.Strings[i];
                if (line == "")//空工程はない
                {
                    continue;
                }
                if (line.Substring(0, 1) == "#")//コメント行はない。念のため。
                {
                    continue;
                }
                // The length test keeps Substring(0, 2) from throwing on a one-character line.
                if (line.Length > 1 && line.Substring(0, 2) == "\"#")//コメント行はない。念のため。
                {
                    continue;
                }
                if (line.Substring(0, 1) == "\t")
                {
                    continue;//ユーザー行はない。念のため。
                }
                // The match ignores case, and only lines containing an LDAP path are passed to
                // replaceNewDomain.
                if (line.ToLower().IndexOf("ldap://") < 0)
                {
                    continue;//グループのパスに含まれていない
                }
                grp_st_list.Strings[i] = import_obj.replaceNewDomain(line, newDomain);
            }
        }
    }
}
