/*
 * Creates computer accounts during import. Set_msgTitle prepares editPc with the shared ini and
 * log delegates and must run before Create_Account. Create_Account derives the account names from
 * the leftmost CN of the DN and adds a computer object under de_parent. It then sets, in order,
 * samaccountname, account control, password, the disabled flag and the managing account, returning
 * false at the first of these that fails. The remaining keys of the ini section are applied one by
 * one; a failure there makes the result false but lets the loop carry on.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.DirectoryServices;
using ADW.Properties;

namespace ADW
{
    class import_pc:import_obj
    {
        /// <summary>
        /// Writes each parameter to the new object; created in Set_msgTitle.
        /// </summary>
        private AdsiEdit.PcObjEdit editPc;
        private string msg_title_str = "インポート[コンピュータ]";
        protected override string msg_title()
        {
            return msg_title_str;
        }

        protected override void Set_msgTitle()
        {
            editPc = new AdsiEdit.PcObjEdit();
            editPc.param_ini = param_ini;
            editPc.LogAdd = LogAdd;
            editPc.errLogAdd = errLogAdd;

            lv = new ListView();
        }

        protected override void Set_JParam_to_EParam_interface(ref string[] param)
        {
            Set_JParam_to_EParam(AdsiEdit.AdwParamValue.pc_TypeIndex, ref param);
        }

        protected override bool Create_Account(string DomainPath, DirectoryEntry de_parent) {
            

            //CN=HogeのHogeを作る
            DirectoryEntry objAdPc;
            
            //　コンピュータのパラメーター初期化
            string wordPC_name;
            string wordPC_2k_name;
            string wordPC_Pass;
            make_pcNameParameter(DomainPath, out wordPC_name, out wordPC_2k_name, out wordPC_Pass);
            
            //PCの管理番号チェック
            if (wordPC_2k_name.Length > 16)
            {
                // pc_2k_name includes the trailing $, so more than 16 characters means more than
                // 15 before it. Names cut from the CN never exceed 16; only a samaccountname from
                // the ini can. For example, ACCOUNTINGSERVER1 becomes ACCOUNTINGSERVER1$ with 18
                // characters and is rejected.
                errLogAdd(msg_title(),"コンピュータ名(Win2000以前)に使用できる文字数は15文字以下です["+ wordPC_2k_name +"]",DomainPath,"");
                return false;
            }

            string cn_str = CommonFunc.GetLeftCN(DomainPath);
            // The object is named after the full leftmost CN, not the shortened pre-Windows 2000
            // name.
            objAdPc = de_parent.Children.Add("CN=" + cn_str, "computer");

            //samaccountnameは必須
            string paramName = "samaccountname";
            string wordvalue = wordPC_2k_name;

            //■■ samaccountname設定
            //失敗したらユーザーを作れないのでここでリターン
            if (!(editPc.paramSet(objAdPc, paramName, wordvalue, AdsiEdit.AdwParamValue.pc_TypeIndex)))
            {
                errLogAdd(paramName, "コンピュータ名(Win2000以前)の設定に失敗しました。ｱｶｳﾝﾄ名が重複している可能性があります[" + wordvalue + "]", objAdPc.Path, "");
                return false;
            }
            
            
            //アカウント制御初期化

                wordvalue = "4128";//UF_WORKSTATION_TRUST_ACCOUNT + UF_ACCOUNTDISABLE + UF_PASSWD_NOTREQD(0x0080)
                if (!(editPc.paramSet(objAdPc, "accountControl", wordvalue, AdsiEdit.AdwParamValue.pc_TypeIndex)))
                {
                    errLogAdd(paramName, "コンピュータアカウントのアカウントフラグ設定に失敗しました[UF_WORKSTATION_TRUST_ACCOUNT+UF_ACCOUNTDISABLE+UF_PASSWD_NOTREQD(4128)]", objAdPc.Path, "");
                    return false;
                }

            //パスワード初期化
                paramName = "password";
                wordvalue = wordPC_Pass;
                if (!(editPc.paramSet(objAdPc, paramName, wordvalue, AdsiEdit.AdwParamValue.pc_TypeIndex)))
                {
                    errLogAdd("setpassword", "コンピュータアカウントのパスワードの設定に失敗しました",objAdPc.Path,"");
                    return false;
                }


            // paramSetSuccess only tracks the ini loop below; the two settings before that loop
            // still return early on failure.
            bool paramSetSuccess = true;

            //アカウント無効チェックを入れることがあるので先にやる
            paramName = "accountdisabled";
            // The disabled flag defaults to false when the key is absent.
            wordvalue = param_ini.ReadString(edit_pare.param_sec, paramName, "false");
            if (!(editPc.paramSet(objAdPc, paramName, wordvalue, AdsiEdit.AdwParamValue.pc_TypeIndex)))
            {
                errLogAdd("accountdisabled", "コンピュータアカウントの無効に失敗しました", objAdPc.Path, "");
                return false;
            }

            //アカウント管理が未入力の場合はパ－ミッション設定することが少ない
            paramName = "accountuser";
            wordvalue = param_ini.ReadString(edit_pare.param_sec, paramName, "");
            // Skipped entirely when the ini leaves the managing account empty.
            if (wordvalue != "")
            {
                if (!(editPc.paramSet(objAdPc, paramName, wordvalue, AdsiEdit.AdwParamValue.pc_TypeIndex)))
                {
                    errLogAdd("accountuser", "コンピュータアカウントの管理アカウントの設定に失敗しました[" + wordvalue + "]", objAdPc.Path, "");
                    return false;
                }
            }

            //■■　その他ユーザー項目設定
            TStringList param_sec_str = new TStringList();
            param_sec_str.Text = param_ini.ReadSection(edit_pare.param_sec);
            for (int i = 0; i < param_sec_str.Count(); i++)
            {
                // Each line is key=value split at the first =, so a value may itself contain =;
                // surrounding quotes are then removed from the value.
                paramName = param_sec_str.Strings[i].Substring(0, param_sec_str.Strings[i].IndexOf("="));
                wordvalue = param_sec_str.Strings[i].Substring(param_sec_str.Strings[i].IndexOf("=") + 1);
                wordvalue = CommonFunc.RemovalQuota(wordvalue);

                //セットできなかったパラメーター名を控えておく。
                //設定済みの項目は除く
                if (paramName.ToLower() != "samaccountname" && paramName.ToLower() != "password" && paramName.ToLower() != "accountdisabled" && paramName.ToLower() != "accountuser" && paramName.ToLower() != "accountcontrol" && (paramName.ToLower() != "w2k_account")
                    && (!(editPc.paramSet(objAdPc, paramName, wordvalue, AdsiEdit.AdwParamValue.pc_TypeIndex))))
                {
                    //DirectoryEntryのキャシュを破棄
                    objAdPc = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, System.DirectoryServices.AuthenticationTypes.Secure);
                    // A failed key replaces objAdPc with a fresh entry bound to DomainPath,
                    // which drops unwritten cached properties.
                    paramSetSuccess = false;
                }
            }
            return paramSetSuccess;
        }

        private void make_pcNameParameter(string dn,out string pc_name,out string pc_2k_name,out string pc_pass){
            
            //Windows2000対応名かの判定
            bool w2k_flg;
            // Only the text true, in any case, turns on the 15-character limit for the password;
            // anything else, including a missing key, leaves it off.
            string waccount = param_ini.ReadString(edit_pare.param_sec, "w2k_account", "false");
            if (waccount.ToLower() == "true")
            {
                w2k_flg = true;
            }
            else
            {
                w2k_flg = false;
            }


            make_pcName(dn, out pc_name, out pc_2k_name);

            //お望みのsamaccountnameがあったらつかう
            string wordvalue = param_ini.ReadString(edit_pare.param_sec, "samaccountname", "");
            // An explicit samaccountname overrides the one cut from the CN, with $ added when
            // missing, so PC01 and PC01$ both give PC01$. It is not shortened here, which is why
            // Create_Account checks its length.
            if (wordvalue != "")
            {
                if(wordvalue.Substring(wordvalue.Length-1,1)!="$"){
                    wordvalue = wordvalue + "$";
                }
                pc_2k_name = wordvalue;
            }

            // The password is the lowercased CN plus $, cut to 15 characters first when the limit
            // is on. web-server-01-primary gives web-server-01-p$ with the limit and
            // web-server-01-primary$ without it.
            if ( (w2k_flg == true) && pc_name.Length>15)
            {
                pc_pass = pc_name.Substring(0, 15).ToLower() + "$";
            }
            else
            {
                pc_pass = pc_name.ToLower() + "$";
            }
        }

        /// <summary>
        /// pc_name is the CN as written. pc_2k_name is its uppercase form, cut to the first 15
        /// characters, plus $: pc01 gives PC01$, and web-server-01-primary gives WEB-SERVER-01-P$.
        /// </summary>
        private void make_pcName(string dn,out string pc_name,out string pc_2k_name)
        {
            pc_name= CommonFunc.GetLeftCN(dn);
            
            pc_2k_name = pc_name.ToUpper();
            
            
            if (pc_2k_name.Length <= 15)
            {
                //15文字以内ならそのままつける
                pc_2k_name = pc_2k_name.ToUpper() + "$";
            }
            else
            {
                //15文字以上は先頭から15文字
                pc_2k_name = pc_2k_name.Substring(0, 15).ToUpper() + "$";
            }
        }



    }


    
}
