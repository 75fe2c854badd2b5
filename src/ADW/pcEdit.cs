/*
 * Applies column values from ListView rows to computer objects in the directory. exec first turns
 * each of the max_item column labels into a parameter name, with unused columns set to "-", then
 * for each row builds the ini section with Make_Param_ini, checks the path has a DC= part and
 * calls Get_Object, which opens the entry and applies every key=value through PcObjEdit.paramSet.
 * Failed rows are counted and recorded with errEntryAdd in CSV form, and an abort stops the loop
 * after the current row.
 */
using System;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ADW
{
    class pcEdit : edit_pare
    {
        /// <summary>
        /// Static, so it is read from pcedit_preview once when the type is first used.
        /// </summary>
        public static int max_item = pcedit_preview.get_max_item_static();
        private AdsiEdit.PcObjEdit editPc; 

        string msg_title = "PC情報編集";

        private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
        }
        /// <summary>
        /// param needs at least max_item entries and is rewritten in place, so the caller's array
        /// holds parameter names afterwards.
        /// </summary>
        public void exec(ListView lv, string[] param)
        {
            errEntryAdd("[" + msg_title + "]");

            // The same MemIniFile is handed to editPc below, so Make_Param_ini and Get_Object work
            // on the one object filled per row.
            param_ini = new MemIniFile(CommonFunc.crd + param_ini_FileName);

            for (int i = 0; i < max_item; i++)
            {
                if (param[i] == preview.non_use)
                {
                    param[i] = "-";
                }
                else
                {
                    // 項目名から、そのパラメータ名へ変換する
                    param[i] = CommonFunc.ParamTableRev(AdsiEdit.AdwParamValue.pc_TypeIndex, param[i], paramTable);
                }
            }

            editPc = new AdsiEdit.PcObjEdit();
            editPc.param_ini = param_ini;
            editPc.LogAdd = LogAdd;
            editPc.errLogAdd = errLogAdd;

            for (int i = 0; i < lv.Items.Count; i++)
            {
                //iniファイル組み立て
                Make_Param_ini(lv.Items[i], param);

                //ユーザ編集実行
                string path = CommonFunc.RemovalQuota(lv.Items[i].Text);

                // A path without a domain part is counted as failed and skipped before the
                // directory is contacted.
                if (CommonFunc.DCtoDCDN(path) == "")
                {
                    errLogAdd(msg_title, "パスにドメイン名(DC=xxx)が含まれていません", path, "");
                    errCountUp();
                    errEntryAdd(Rec_to_csv(lv.Items[i]));
                    continue;
                }

                if (Get_Object(path))
                {
                    LogAdd(msg_title, "編集成功", path, "");
                    sucCountUp();
                }
                else
                {
                    errCountUp();
                    errEntryAdd(Rec_to_csv(lv.Items[i]));
                }

                //abort
                if (AbortCheck())
                {
                    this.abortFunc();
                    break;
                }
            }
            //戻り
            LogAdd(msg_title, this.sucCount().ToString() + "件の変更に成功しました", "", "");
            if (this.errCount() > 0)
            {
                errLogAdd(msg_title, this.errCount().ToString() + "件の変更が不完全です", "", "");
            }
        }

        /// <summary>
        /// Checks the entry exists, opens it, and applies every line of param_sec. Each line is
        /// split at its first "=", so "k=a=b" gives key k and value a=b, and quotes are stripped
        /// from the value.
        /// </summary>
        private bool Get_Object(string DomainPath)
        {
            CommonFunc.debug_DomainPath(ref DomainPath);

            string errMsg = "";
            if (!de_exists(DomainPath, ref errMsg))
            {
                errLogAdd(msg_title, errMsg, DomainPath, "");
                return false;
            }

            DirectoryEntry AdObj = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);

            TStringList tmpList = new TStringList();
            tmpList.Text = param_ini.ReadSection(param_sec);

            string key, val;
            bool ret = true;

            for (int i = 0; i < tmpList.Count(); i++)
            {
                key = tmpList.Strings[i].Substring(0, tmpList.Strings[i].IndexOf("="));
                val = tmpList.Strings[i].Substring(tmpList.Strings[i].IndexOf("=") + 1);

                val = CommonFunc.RemovalQuota(val);

                // After a failed set the entry is disposed and reopened, so the remaining keys are
                // set on a freshly opened entry; the result becomes false, but later keys are
                // still applied.
                if (!editPc.paramSet(AdObj, key, val, AdsiEdit.AdwParamValue.pc_TypeIndex))
                {
                    AdObj.Dispose();
                    AdObj = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
                    ret = false;
                }
            }
            AdObj.Dispose();
            return ret;
        }
    }
}
