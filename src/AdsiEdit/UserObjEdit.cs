/*
 * Writes user-specific attributes for the shared AdObjEdit editing flow, with one override per
 * value kind: text, boolean flags, dates and logon hours. Each override matches the parameter name
 * against the keys it knows, writes the attribute on the given DirectoryEntry, mostly committing
 * at once, and returns true on success. A key that no branch knows returns false without a log
 * entry. Any exception is caught, logged through errLogAdd with the object's path, and turns the
 * result into false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.DirectoryServices;
using ADW;

namespace AdsiEdit
{
    class UserObjEdit : AdObjEdit
    {
        #region Put処理(外部アクセス用文字列型)
        /// <summary>
        /// param is lowercased first, so keys match in any case; the value is used as given.
        /// </summary>
        protected override bool PutInfo_StrExF(System.DirectoryServices.DirectoryEntry AdObj, string param, string value)
        {
            bool flg = false;
            //小文字にしておく
            param = param.ToLower();

            try
            {
                if (param == "password")
                {                                   //パスワードの設定
                    // SetPassword is an ADSI method called by name; it applies the password at
                    // once, without CommitChanges.
                    AdObj.Invoke("SetPassword", new object[] { value });
                    flg = true;
                }

                if (param == "manager" || param == "managedby")
                {                //マネージャの設定
                    // An empty value clears the attribute; otherwise surrounding quotes are
                    // stripped before the value is stored.
                    if (value == "")
                    {
                        AdObj.Properties[param].Value = null;
                    }
                    else
                    {
                        AdObj.Properties[param].Value = ADW.CommonFunc.RemovalQuota(value);
                    }
                    AdObj.CommitChanges();
                    flg = true;
                }

                if (param == "info" || param == "streetaddress")
                {
                    //改行参照を置き換える
                    value = value.Replace(AdwParamValue.returnCode, "\r\n");

                    //''は"に戻す
                    value = value.Replace("''", "\"");

                    if (value == "")
                    {
                        AdObj.Properties[param].Value = null;
                    }
                    else
                    {
                        AdObj.Properties[param].Value = value;
                    }
                    AdObj.CommitChanges();
                    flg = true;
                }

                // homedirectory behaves differently depending on whether the ini has a
                // homedirectory_option section.
                if (param =="homedirectory")
                {
                    //オプション指定がない通常処理
                    if (!param_ini.ExistsSection(param + "_option"))
                    {
                        // Without options the home folder is set and homedrive is cleared; a
                        // failure in either step is logged and returned.
                        flg = PutInfo_str(AdObj, param, value);
                        if (!flg)
                        {
                            errLogAdd(param, "設定できませんでした [" + value + "]", AdObj.Path, "");
                        }
                        else
                        {
                            flg = PutInfo_str(AdObj, "homedrive", "");
                            if (!flg)
                            {
                                errLogAdd(param, "消去できませんでした", AdObj.Path, "");
                            }
                        }
                    }
                    else
                    {
                        //オプション指定があるときの特別仕様
                        //homedirectory
                        flg = PutInfo_str(AdObj, param, value);

                        if (!flg)
                        {
                            errLogAdd("ﾎｰﾑﾃﾞｨﾚｸﾄﾘ", "設定ができませんでした [" + value + "]", AdObj.Path, "");
                        }
                        else
                        {
                            //homedrive
                            string homedrive = param_ini.ReadString(param + "_option", "homedrive", "Z:");
                            // The drive letter comes from the option section, Z: by default.
                            flg = PutInfo_str(AdObj, "homedrive", homedrive);
                            if (!flg)
                            {
                                errLogAdd("ﾎｰﾑﾄﾞﾗｲﾌﾞ", "設定ができませんでした [" + homedrive + "]", AdObj.Path, "");
                            }

                            //dircreate (ホームドライブが設定できなかったときは作らない)
                            if (flg && param_ini.ReadBool(param + "_option", "dircreate", false))
                            {
                                // Runs only when homedrive was set and dircreate is true. Success
                                // is judged afterwards by Directory.Exists, and CreateDirectory
                                // does nothing if the folder already exists.
                                Directory.CreateDirectory(value);
                                flg = Directory.Exists(value);
                                if (!(flg))
                                {
                                    errLogAdd("ﾎｰﾑﾃﾞｨﾚｸﾄﾘ", "作成ができませんでした [" + value + "]", AdObj.Path, "");
                                }
                                else
                                {
                                //dir Administrators

                                string dirac = param_ini.ReadString(param + "_option", "homeDirectoryAdministrator", "Administrators");
                                // Passes the folder, the user's samaccountname and the group named
                                // by homeDirectoryAdministrator (Administrators by default) to
                                // ntAcl.sectacl, whose result becomes the return value.
                                flg = ADW.ntAcl.sectacl(value, AdObj.Properties["samaccountname"].Value.ToString(),dirac);
                                if (flg)
                                {
                                    LogAdd("ﾎｰﾑﾃﾞｨﾚｸﾄﾘ", "アクセス権を設定しました [" + value + "]", AdObj.Path, "");
                                }
                                else
                                {
                                    errLogAdd("ﾎｰﾑﾃﾞｨﾚｸﾄﾘ", "アクセス権設定に失敗しました[" + value + "]", AdObj.Path, "");
                                }
                                }
                            }


                        }
                    }
                }

                //ふりがな系5項目
                if (param == "msds-phoneticfirstname"
                || param == "msds-phoneticlastname"
                || param == "msds-phoneticdisplayname"
                || param == "msds-phoneticdepartment"
                || param == "msds-phoneticcompanyname")
                {
                    // In ADSI, PutEx with control code 1 clears the attribute; a non-empty value
                    // is written with Put.
                    if (value == "")
                    {
                        AdObj.Invoke("PutEx", new object[] { 1, param, "" });
                    }
                    else
                    {
                        AdObj.Invoke("Put", new object[] { param, value });
                    }
                    AdObj.CommitChanges();
                    flg = true;
                }

                //ダイヤルインコールバック設定
                if (param=="msnpallowdialin")
                {
                    // The text value is turned into a dial-in code by the shared helper before it
                    // is written.
                    int ctrl = CommonFunc.AllowDialin_TrueFalseNPS(value);
                    UserObjEditProc.Set_AllowDialin_Propertie(AdObj,ctrl);
                    AdObj.CommitChanges();
                    flg = true;
                }

                //オブジェクト名
                if (param=="object_name")
                {
                    // value becomes the new RDN, and ldap is the path the renamed object would
                    // have under the same parent.
                    value = "CN=" + value;
                    string ldap = "LDAP://" + value + "," + CommonFunc.GetParentDN(AdObj.Path);
                    string msg = "";
                    bool errChk = false;
                    System.DirectoryServices.DirectoryEntry objTmp;
                    
                    //既存重複チェック
                    if (de_exists_getObj(ldap, ref msg, out objTmp))
                    {
                        string strNewAcount;
                        string strOldAcount;
                        strNewAcount = objTmp.Properties["sAMAccountName"].Value.ToString();
                        strOldAcount = AdObj.Properties["sAMAccountName"].Value.ToString();
                        objTmp.Dispose();

                        // A name already used by an object with a different sAMAccountName blocks
                        // the rename. If the object found there has the same sAMAccountName, it
                        // counts as this object and the rename proceeds.
                        if (strNewAcount != strOldAcount)
                        {
                            errChk = true;
                        }
                    }
                    //既存重複チェック終了

                    if (errChk)
                    {
                        errLogAdd("オブジェクト名変更", "オブジェクト名はすでに使用されています[" + value + "]", AdObj.Path, "");
                    }
                    else
                    {
                        AdObj.Rename(value);
                        AdObj.CommitChanges();
                        flg = true;
                    }
                }

            }
            catch
            {
                 flg = false;
                 // The password is left out of the failure message; other values are shown in
                 // brackets.
                 errLogAdd(param, "設定できませんでした" + (param == "password" ? "" : " [" + value + "]"), AdObj.Path, "");
            }
            return flg;
        }
        #endregion

        #region Put処理(外部アクセス用BOOL型)
        /// <summary>
        /// Keys here are compared as passed, without lowercasing. All flag writes reach the shared
        /// CommitChanges at the end, so they are saved together.
        /// </summary>
        protected override bool PutInfo_BoolEx(DirectoryEntry AdObj, string param, string value)
        {
            bool flg = false;
            try
            {
                // Only the text true, in any case, means set; anything else clears the flag.
                bool setb = (value.ToLower() == "true");
                int uac_value;

                if (param == "accountdisabled")
                {
                    uac_value = (int)AdObj.Properties["userAccountControl"].Value;
                    if (setb)
                    {
                        // Bits are set with OR and cleared with AND NOT, so the other
                        // userAccountControl flags are kept; the lock branch below works the same
                        // way.
                        AdObj.Properties["userAccountControl"].Value = uac_value | (int)UFValue.uf_account_disable;
                    }
                    else
                    {
                        AdObj.Properties["userAccountControl"].Value = uac_value & ~(int)UFValue.uf_account_disable;
                    }
                    flg = true;
                }

                if (param == "isaccountlocked")
                {
                    uac_value = (int)AdObj.Properties["userAccountControl"].Value;
                    if (setb)
                    {
                        AdObj.Properties["userAccountControl"].Value = uac_value | (int)UFValue.uf_lockout;
                    }
                    else
                    {
                        AdObj.Properties["userAccountControl"].Value = uac_value & ~(int)UFValue.uf_lockout;
                    }
                    flg = true;
                }

                if (param == "ads_uf_dont_expire_passwd")
                {
                    //■■　パスワードは無期限設定なので、次回ログオンパスワード変更がクリアされる  ■■
                    if (setb && UserObjEditProc.User_PasswordChange_NextLogonBool(AdObj))
                    {
                        // "Password never expires" and "must change at next logon" exclude each
                        // other, so setting the former logs the loss of the latter first.
                        LogAdd("ads_uf_dont_expire_passwd", "「パスワードは無期限」に設定されました。「次回ログオン時にパスワード変更が必要」はクリアされます", AdObj.Path, "");
                    }


                    uac_value = (int)AdObj.Properties["userAccountControl"].Value;
                    if (setb)
                    {
                        AdObj.Properties["userAccountControl"].Value = uac_value | (int)UFValue.uf_dont_expire_passwd;
                    }
                    else
                    {
                        AdObj.Properties["userAccountControl"].Value = uac_value & ~(int)UFValue.uf_dont_expire_passwd;
                    }
                    flg = true;
                }

                if (param == "ads_uf_passwd_cant_change")
                {
                    //■■　ユーザーによる変更を可以可を変える場合の処理 

                    if (setb)
                    {
                        //ユーザーによる変更不可にする場合は以前の状況を調べて参照。
                        bool Ret;
                        // If checking the next-logon state throws, it is treated as not set, and
                        // the cannot-change flag may then be applied.
                        try
                        {
                            //■■　次回ログオン時にパスワード変更がすでにチェックされている場合の処理 ■■
                            if (UserObjEditProc.User_PasswordChange_NextLogonBool(AdObj))
                            {
                                Ret = true;
                            }
                            else
                            {
                                Ret = false;
                            }
                        }
                        catch
                        {
                            Ret = false;
                        }

                        // A refusal is logged, but flg is still set to true below, so the caller
                        // sees success; only exceptions yield false.
                        if (Ret)
                        {
                            //■■　拒否処理　■■
                            errLogAdd("ads_uf_passwd_cant_change", "「次回ログオン時にパスワード変更が必要」がすでに設定されています。「パスワードを変更できない」を同時に設定することはできません", AdObj.Path, "");
                        }
                        else
                        {
                            // When setting, the flag is written only if it is not already set;
                            // clearing is always written.
                            if (!(UserObjEditProc.User_Cant_Change_Password(AdObj)))
                            {
                                UserObjEditProc.User_Set_Cant_Change_PassWord(AdObj, setb);
                            }
                        }
                    }
                    else
                    {
                        UserObjEditProc.User_Set_Cant_Change_PassWord(AdObj, setb);
                    }
                    flg = true;
                }

                if (param == "ads_uf_password_expired")
                {
                    //■■　次回ログオン時にパスワード変更　■■
                    //次回ログオン時にパスワード
                    //この場合はシステム管理者しかパスワードを変えられないため
                    //以下の特別処理をする

                    //この場合はユーザー変更可にする。
                    bool KyakkaFlg=false;
                    bool paswd_flg = (value.ToLower() == "true");

                    if (paswd_flg)
                    {

                        //□□□　パスワード変更不可フラグをたてている場合は同時に許可することができません 
                        if (UserObjEditProc.User_Cant_Change_Password(AdObj))
                        {
                                errLogAdd("ads_uf_password_expired", "「パスワードを変更できない」がすで設定されています。「次回ログオンときにパスワードが変更が必要」を同時に設定することはできません", AdObj.Path, "");
                                KyakkaFlg = true;
                        }

                        if (!(KyakkaFlg))
                        {

                            //□□□　パスワード無期限が設定されていた場合は、次回ログオン時パスワード変更よりも優先されます
                            int p_flg = (int)AdObj.Properties["userAccountControl"].Value;
                            // Never-expires is tested only when the cannot-change check did not
                            // already refuse. Either condition sets KyakkaFlg, and then pwdLastSet
                            // is left unchanged while the method still returns true.
                            if ((p_flg & (int)UFValue.uf_dont_expire_passwd)>0)
                            {
                                errLogAdd("ads_uf_password_expired", "「パスワードは無期限」がすでに設定されています。「次回ログオン時にパスワードが変更が必要」よりも優先されます", AdObj.Path, "");
                                KyakkaFlg = true;
                            }
                        }
                    }

                    if (!(KyakkaFlg))
                    {
                        if (value.ToLower() == "true")
                        {
                            // pwdLastSet 0 marks the password as expired, so a change is required
                            // at next logon; -1 makes the directory store the current time, which
                            // removes that requirement.
                            AdObj.Properties["pwdLastSet"].Value = 0;
                        }
                        else
                        {
                            AdObj.Properties["pwdLastSet"].Value = -1;
                        }
                        AdObj.CommitChanges();
                    }
                    flg = true;
                }

                // Shared commit for every branch. It is also reached for unknown keys, which still
                // return false.
                AdObj.CommitChanges();
            }
            catch
            {
                flg = false;
                errLogAdd(param, "設定できませんでした [" + value + "]", AdObj.Path, "");
            }
            return flg;
        }
        #endregion

        #region Put処理(外部アクセス用日付/時刻型)
        protected override bool PutInfo_DateTimeEx(DirectoryEntry AdObj, string param, string value)
        {
            bool flg = false;
            try
            {
                if (param == "accountexpirationdate")
                {
                    // Several texts mean no expiry: the word なし, the two fixed base dates, an
                    // empty string and 0.
                    if ((value == "なし") || (value == "1970/01/01") || (value == "1601/01/01 9:00:00") || (value == "") || (value == "0"))
                    {
                        DateTime nodate = DateTime.Parse("1970/01/01");
                        //見た目は時間設定しないで　９：００　と出るけど、実際には　０：００　になってしている。
                        //このため無期限を表す、　１９７０／０１／０１　に自動的に調整される。

                        AdObj.InvokeSet("AccountExpirationDate", new object[] { nodate });
                    }
                    else
                    {
                        
                        //正確に望まれた時間に期限切れを設定するのが困難なため、容認（１日設定効日付の範囲を広くする）で「翌日１２：００」を設定する。
                        //「翌日０：００」を指定しないと２３：５９で切れるため。
                        AdObj.InvokeSet("AccountExpirationDate", new object[] { DateTime.Parse(value).AddDays(1) });
                        
                    }
                    // Either way the value is committed at once; text that DateTime.Parse cannot
                    // read throws and is logged as a failure.
                    AdObj.CommitChanges();
                    flg = true;

                }

            }
            catch
            {
                flg = false;
                errLogAdd(param, "設定できませんでした [" + value + "]", AdObj.Path, "");
            }
            return flg;
        }
        #endregion

        #region Put処理(外部アクセス用特殊型)

        /// <summary>
        /// Builds the 21-byte logonHours value, one bit per hour of the week, from text such as
        /// 月9-17 or 月0-12,13-24, with days separated by /.
        /// </summary>
        protected override bool PutInfo_LogonHours(DirectoryEntry AdObj, string param, string value)
        {
            bool Ret = false;

            try
            {
                //以下のように入力されたログオン時間を引数にする
                //日/月/火/水/木/土
                if (value == "日0-24/月0-24/火0-24/水0-24/木0-24/金0-24/土0-24")
                {
                    // The all-hours text clears the attribute here; the text is still parsed
                    // below, and the resulting bytes are written.
                    AdObj.Properties["logonHours"].Clear();
                    Ret = true;
                }
                else
                {
                    if(value == ""){
                        // An empty value becomes day names with no ranges, so every bit stays zero
                        // and no logon hour is allowed.
                        value = "日/月/火/水/木/土";
                    }
                }

                //	シフトを表すバイト列
                byte[] shift = new byte[21];
                //	入力値を変換
                string[] days = value.Split('/');
                foreach (string parm in days)
                {
                    // The first character picks the day. An empty segment, such as one after a
                    // trailing /, makes Substring throw and is logged by the catch.
                    int shift_off = -1;
                    //日付を判別
                    switch (parm.Substring(0, 1))
                    {
                        case "日": shift_off = 0; break;
                        case "月": shift_off = 1; break;
                        case "火": shift_off = 2; break;
                        case "水": shift_off = 3; break;
                        case "木": shift_off = 4; break;
                        case "金": shift_off = 5; break;
                        case "土": shift_off = 6; break;
                    }
                    if (shift_off == -1)
                    {
                        //不正な値
                        errLogAdd("logonHours", "不正な値です [" + value + "]", AdObj.Path, "");
                        // An unknown day character stops the whole write before anything is
                        // stored.
                        return false;
                    }

                    //	一旦hoursに変換
                    bool[] hours = new bool[24];

                    	for (int i = 0; i < 24; i++) {
                                hours[i] = false;
                            }

                    //	時0-15,20-24の場合を変換
                    string hours_str = parm.Remove(0, 1);
                    string[] hourRanges = hours_str.Split(',');
                    foreach (string h in hourRanges)
                    {
                        if (h != "")
                        {

                            //	開始& 終了
                            int start = int.Parse(h.Substring(0, h.IndexOf('-')));
                            // Ranges are start-end with the end exclusive, so 9-17 sets hours 9
                            // through 16; an end above 24 overruns hours, and the exception is
                            // caught.
                            int end = int.Parse(h.Substring(h.LastIndexOf('-') + 1));

                            for (int i = start; i < end; i++)
                            {
                                hours[i] = true;
                            }
                        }
                    }

                    //	bit列に
                    byte[] shift_bit = new byte[4];
                    for (int i = 0; i < 4; i++)
                    {
                        shift_bit[i] = 0;
                    }

                    // Hour 0 goes to the top bit of shift_bit[0], hours 1-8 to bits 0-7 of
                    // shift_bit[1], hours 9-16 to shift_bit[2] and hours 17-23 to bits 0-6 of
                    // shift_bit[3]. A full day gives 80 FF FF 7F, and 9-17 gives 00 00 FF 00.
                    for (int i = 0; i < 24; i++)
                    {
                        if (hours[i])
                        {
                            if (i == 0)
                            {
                                //　特殊な場合
                                shift_bit[0] = 0x80;
                            }
                            else if (i <= 8)
                            {
                                shift_bit[1] += (byte)Math.Pow(2, i - 1);
                            }
                            else if ((9 <= i) && ((i <= 16)))
                            {
                                shift_bit[2] += (byte)Math.Pow(2, i - 9);

                            }
                            else if ((17 <= i) && ((i <= 23)))
                            {
                                shift_bit[3] += (byte)Math.Pow(2, i - 17);
                            }
                        }
                    }

                    //shiftにいれる
                    if (shift_off > 0)
                    {
                        // Monday through Saturday start at byte (day-1)*3+1, so Monday uses bytes
                        // 1-4 and Saturday bytes 16-19. Each day's last byte is the next day's
                        // first, and += acts as OR because their bits (0x7F and 0x80) do not
                        // overlap.
                        shift_off -= 1;
                        shift[shift_off * 3 + 1] += shift_bit[0];
                        shift[shift_off * 3 + 2] += shift_bit[1];
                        shift[shift_off * 3 + 3] += shift_bit[2];
                        shift[shift_off * 3 + 4] += shift_bit[3];
                    }
                    else
                    {
                        // Sunday wraps around the end: its four bytes go to 19, 20, 0 and 1,
                        // sharing byte 19 with Saturday and byte 1 with Monday.
                        shift[19] += shift_bit[0];
                        shift[20] += shift_bit[1];
                        shift[0] += shift_bit[2];
                        shift[1] += shift_bit[3];
                    }

                }

                // All days are written in one assignment and one commit.
                AdObj.Properties["logonHours"].Value = shift;
                AdObj.CommitChanges();
                Ret = true;
            }
            catch
            {
                Ret = false;
                errLogAdd(param, "設定できませんでした [" + value + "]", AdObj.Path, "");                
            }
            

            return Ret;
        }
        #endregion
    }
}
