/*
 * Applies user attribute edits taken from ListView rows. exec first maps the preview column
 * selections to parameter names. For each row, Make_Param_ini then writes that row's values into
 * param_ini, and Get_Object binds to the user and sets each parameter through UserObjEdit. Rows
 * that fail are logged, counted and written as CSV records through errEntryAdd. param_ini and
 * editUsr are created in exec before the row loop, because Get_Object reads both of them.
 */
using System;
using System.Linq;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ADW
{
    class listedit : edit_pare
    {
        string msg_title = "ユーザー情報編集";
        AdsiEdit.UserObjEdit editUsr;

        /// <summary>
        /// Static, so it is evaluated once when the class is first used; exec reads param[0] to
        /// param[max_item-1], so the array must have at least that many elements.
        /// </summary>
        public static int max_item = listedit_preview.get_max_item_static();//parameter.txtのキー項目数

        private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
        }

        public void exec(ListView lv, string[] param)
        {
            //出力エントリ配列を初期化
            errEntryAdd("[" + msg_title + "]");

            param_ini = new MemIniFile(CommonFunc.crd + param_ini_FileName);

            // Rewrites the caller's array in place, and columns marked as unused become "-".
            for (int i = 0; i < max_item; i++)//プレビュー選択値をＤＢ値に変換
            {
                if (param[i] == preview.non_use)
                {
                    param[i] = "-";
                }
                else
                {
                    param[i] = CommonFunc.ParamTableRev(AdsiEdit.AdwParamValue.user_TypeIndex, param[i], paramTable);
                }
            }

            editUsr = new AdsiEdit.UserObjEdit();

            editUsr.param_ini = param_ini;
            editUsr.LogAdd = LogAdd;
            editUsr.errLogAdd = errLogAdd;

            for (int i = 0; i < lv.Items.Count; i++)//データ読込
            {
                Make_Param_ini(lv.Items[i], param);

                string target_line = CommonFunc.RemovalQuota(lv.Items[i].Text);//""は保存しない
                //targetはdomain指定対象
                if(CommonFunc.DCtoDCDN(target_line) == "")
                {
                    errLogAdd(msg_title, "パスにドメイン名(DC=xxx)が含まれていません", target_line, "");
                    errCountUp();
                    errEntryAdd(Rec_to_csv(lv.Items[i]));
                    continue;//次に進む
                }
                if (Get_Object(target_line))//オブジェクト取得 & 書込み
                {
                    LogAdd(msg_title, "編集成功", target_line, "");
                    sucCountUp();
                }
                else
                {
                    errCountUp();

                    errEntryAdd(Rec_to_csv(lv.Items[i]));

                }

                if (AbortCheck())
                {
                    abortFunc();
                    break;
                }
            }
            // The success line is always logged, and the error line only when at least one row
            // failed or was rejected.
            LogAdd(msg_title, "" + sucCount() + "件の変更に成功しました", "", "");
            if(errCount() > 0)
            {
                errLogAdd(msg_title, "" + errCount() + "件の変更が不完全です", "", "");
            }
        }

        private bool Get_Object(string DomainPath)
        {
            CommonFunc.debug_DomainPath(ref DomainPath);

            string msg = "";

            if (!de_exists(DomainPath, ref msg))
            {
                errLogAdd(msg_title, msg, DomainPath, "");
                return false;
            }

            // Binds with CommonFunc.debug_user and debug_pass, while de_exists has already
            // confirmed the path.
            DirectoryEntry de = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);

            TStringList param_list = new TStringList();

            // Reads every key=value line of param_sec, which Make_Param_ini has just filled for
            // this row.
            param_list.Text = param_ini.ReadSection(param_sec);

            string param = "";
            string value = "";
            bool att_suc = true;

            for (int i = 0; i < param_list.Count(); i++)
            {
                // Splits at the first "=", so a value may itself contain "=".
                param = param_list.Strings[i].Substring(0, param_list.Strings[i].IndexOf("="));
                value = param_list.Strings[i].Substring(param_list.Strings[i].IndexOf("=") + 1);
                value = CommonFunc.RemovalQuota(value);

                // After a failed set, the entry is disposed and bound again, and the remaining
                // parameters are still tried; a single failure makes the whole row count as
                // failed.
                if (!editUsr.paramSet(de, param, value, AdsiEdit.AdwParamValue.user_TypeIndex))
                {
                    de.Dispose();
                    de = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
                    att_suc = false;
                }
            }
            de.Dispose();

            return att_suc;
        }


    }
}
