/*
 * Runs a domain export from the objects chosen in a list box into a directory of files. exec sorts
 * and deduplicates the selection, validates it and writes the domain name into the export ini
 * file. It then calls the OU, user, group, computer and group membership exports in that order,
 * each only when its flag is set and no earlier step has returned false. Each step builds a worker
 * object and hands it the selection lists, logging delegates and abort and status callbacks. It
 * then turns the worker's result code into success, cancellation or a prompt about warnings, and a
 * finished step records its data file name in the export ini file under its own section.
 */
using System;
using System.Windows.Forms;


namespace ADW
{
    class export_domain : exp_imp_domain
    {
        /// <summary>
        /// Title passed to LogAdd and errLogAdd for the messages of exec, check and the per-type
        /// steps.
        /// </summary>
        const string msg_title = "エクスポート";

        /// <summary>
        /// Parameter file looked up in the CommonFunc.crd folder, not in the export directory.
        /// check stops the export when it is missing, and the user, group and computer steps read
        /// their sections from it.
        /// </summary>
        public string export_param_ini_name = "export_param.ini";

        /// <summary>
        /// Live item collections of the caller's list boxes, set before exec. DeduplicateList
        /// rewrites select_listbox in place, so the visible list changes. Both collections are
        /// passed by reference to every worker.
        /// </summary>
        public ListBox.ObjectCollection select_listbox;
        public ListBox.ObjectCollection exclude_listbox;

        /// <summary>
        /// Chosen by the caller before exec; an unset flag skips that step but does not stop the
        /// later ones.
        /// </summary>
        public bool export_flg_ou;
        public bool export_flg_user;
        public bool export_flg_group;
        public bool export_flg_pc;
        public bool export_flg_group_membership;

        /// <summary>
        /// Opened in exec after check passes; the user, group and computer steps read sections from
        /// it, so they depend on exec having set it.
        /// </summary>
        IniFile export_param_ini;

        // パネルにログを吐く
        private void PanelLogAdd(string msg)
        {
            exp_imp_LogTextBox.AppendText(msg + "\r\n");
        }

        /// <summary>
        /// Handed to every worker as its errEntryAdd callback; the body is empty, so those calls
        /// record nothing.
        /// </summary>
        private void errEntryAdd(string rec)
        {
        }

        public void exec(string exp_dir)
        {
            // The trailing backslash lets file names be joined directly. Deduplication runs before
            // check, so validation and every export see the sorted, deduplicated list, and a
            // failed check returns before any export file is touched.
            exp_dir += @"\";

            //選択リストの重複を除く
            DeduplicateList();

            //事前チェック
            if (!check())
                return;

            //export方針もろもろ
            PanelLogAdd("エクスポートを開始します" + "\r\n");
            LogAdd(msg_title, "エクスポートを開始します", "", "");
            // export_ini lives in the export directory; each step adds its section only after it
            // succeeds, so the file lists just the completed exports.
            export_ini = new IniFile(exp_dir + export_ini_name);
            export_ini.WriteString(ini_sec_general, ini_sec_general_domain, getExportDomainName());
            export_param_ini = new IniFile(CommonFunc.crd + export_param_ini_name);

            // resexec chains the steps: once a step returns false, later flagged steps are
            // skipped, though the closing log lines are still written. The OU step needs no gate
            // because it runs first.
            bool resexec = true;
            if (export_flg_ou)
            {
                resexec = this.export_ou(exp_dir + export_filename_ou);
            }

            if (export_flg_user)
            {
                if (resexec)
                    resexec = this.export_user(exp_dir + export_filename_user);
            }

            if (export_flg_group)
            {
                if (resexec)
                    resexec = this.export_group(exp_dir + export_filename_group);
            }

            if (export_flg_pc)
            {
                if (resexec)
                    resexec = this.export_pc(exp_dir + export_filename_pc);
            }

            if (export_flg_group_membership)
            {
                if (resexec)
                    resexec = this.export_groupmembership(exp_dir + export_filename_groupmembership);
            }

            PanelLogAdd("エクスポートが終了しました" + "\r\n");
            LogAdd(msg_title, "エクスポートが終了しました", "", "");
        }

        // select_listboxの重複を除く
        private void DeduplicateList()
        {
            // Copies the items as strings, sorts them with Tree_ListSort and passes them with
            // exclude_listbox to Tree_DeduplicateList. It then replaces the list box contents with
            // the result, so every item becomes its ToString text.
            TStringList tmpList = new TStringList();
            for (int i = 0; i < select_listbox.Count; i++)
            {
                tmpList.Add(select_listbox[i].ToString());
            }
            CommonFunc_R.Tree_ListSort(ref tmpList);

            CommonFunc_R.Tree_DeduplicateList(ref tmpList,exclude_listbox);
            
            select_listbox.Clear();
            for (int i = 0; i < tmpList.Count(); i++)
            {
                select_listbox.Add(tmpList.Strings[i]);
            }
        }


        //危険、危険のツリー構成のような場合は対応不能
        private bool check()
        {
            // A missing parameter file stops at once without a dialog.
            if (!System.IO.File.Exists(CommonFunc.crd + export_param_ini_name))
            {
                errLogAdd(msg_title, export_param_ini_name + "が見つかりません。ストップします" , "", "");
                return false;
            }

            // Every entry is checked before deciding. Each rejected entry goes to the error log,
            // the panel and warnMsg, and any warning stops the export after ShowWarning, whatever
            // the user answers.
            TStringList warnMsg = new TStringList();
            int warningcnt = 0;
            for (int i = 0; i < select_listbox.Count; i++)
            {
                string tgtpath = select_listbox[i].ToString();
                //domain
                tgtpath = CommonFunc.DeleteLDAP(tgtpath).ToLower();
                // Keeps the part of the DN above the domain. Once DeleteLDAP and ToLower give
                // ou=sales,dc=ex,dc=com, the cut at the first dc= leaves ou=sales, and the
                // trailing comma is dropped next. Each entry must contain dc=, since a -1 from
                // IndexOf makes String.Remove throw.
                tgtpath = tgtpath.Remove(tgtpath.IndexOf("dc="));
                // An empty remainder means the entry is the domain root itself, which the final
                // else rejects.
                if (tgtpath != "")
                {
                    if (tgtpath.Substring(tgtpath.Length - 1, 1) == ",") //最右の","を除去
                        tgtpath = tgtpath.Remove(tgtpath.Length - 1, 1);

                    // ou
                    if (CommonFunc.Get_LeftDIT_cn_or_ou(tgtpath).ToLower() == ini_sec_ou)
                    {
                        // Only the exact string ou=domain controllers is rejected here; any other
                        // ou entry passes.
                        if (tgtpath == "ou=domain controllers")
                        {
                            string warn_msg1 = @"Domain Contollersは指定できません。インポートには適さない情報です";
                            errLogAdd(msg_title, warn_msg1, select_listbox[i].ToString(), "");
                            PanelLogAdd("[" + select_listbox[i].ToString()+"]");
                            PanelLogAdd(warn_msg1);
                            warnMsg.Add("[" + select_listbox[i].ToString() + "]");
                            warnMsg.Add(warn_msg1);
                            warningcnt += 1;
                            continue;
                        }
                    }
                    else if (CommonFunc.Get_LeftDIT_cn_or_ou(tgtpath).ToLower() == "cn")
                    {
                        // Among cn entries, cn=computers is accepted and cn=users is rejected. Any
                        // other cn entry is rejected when Get_DNLastCommaPos returns -1. A cn
                        // entry that passes that test, such as cn=bob,cn=users or cn=bob,ou=sales,
                        // is accepted, which lets accounts inside Users be chosen one by one.
                        if (tgtpath == "cn=computers")
                        {
                        }
                        else if (tgtpath == "cn=users")
                        {
                            string warn_msg2 = @"Usersコンテナは指定できません。異なるドメインでインポートするとADの信頼性を低下させます";
                            string warn_msg3 = @"管理者によってUsersコンテナ内に作成されたアカウントをエクスポートしたい場合は、個々に選択してください"+"\r\n";
                            errLogAdd(msg_title, warn_msg2, select_listbox[i].ToString(), "");
                            errLogAdd(msg_title, warn_msg3, select_listbox[i].ToString(), "");
                            PanelLogAdd("[" + select_listbox[i].ToString() + "]");
                            PanelLogAdd(warn_msg2);
                            PanelLogAdd(warn_msg3);
                            warnMsg.Add("[" + select_listbox[i].ToString() + "]");
                            warnMsg.Add(warn_msg2);
                            warnMsg.Add(warn_msg3);
                            warningcnt += 1;
                            continue;
                        }
                        else if (CommonFunc.Get_DNLastCommaPos(',', tgtpath) == -1)
                        {
                            string warn_msg4 = @"システムコンテナは指定できません。異なるドメインでインポートするとADの信頼性を低下させます" + "\r\n";
                            errLogAdd(msg_title, warn_msg4, select_listbox[i].ToString(), "");
                            PanelLogAdd("[" + select_listbox[i].ToString() + "]");
                            PanelLogAdd(warn_msg4);
                            warnMsg.Add("[" + select_listbox[i].ToString() + "]");
                            warnMsg.Add(warn_msg4);
                            warningcnt += 1;
                            continue;
                        }
                    }
                    else
                    {
                        // Entries whose leading component is neither the OU section name nor cn
                        // cannot be classified and are rejected.
                        string warn_msg5 = @"解析できません";
                        errLogAdd(msg_title, warn_msg5, select_listbox[i].ToString(), "");
                        PanelLogAdd("[" + select_listbox[i].ToString() + "]");
                        PanelLogAdd(warn_msg5);
                        warnMsg.Add("[" + select_listbox[i].ToString() + "]");
                        warnMsg.Add(warn_msg5);
                        warningcnt += 1;
                        continue;
                    }
                }
                else
                {
                    string warn_msg6 = @"「ドメイン」は指定できません。OUもしくはアカウントを個々に選択してください" + "\r\n";
                    errLogAdd(msg_title, warn_msg6, select_listbox[i].ToString(), "");
                    PanelLogAdd("[" + select_listbox[i].ToString() + "]");
                    PanelLogAdd(warn_msg6);
                    warnMsg.Add("[" + select_listbox[i].ToString() + "]");
                    warnMsg.Add(warn_msg6);
                    warningcnt += 1;
                    continue;
                }
            }
            // The count and a stop notice are appended before the dialog, and false is returned
            // whatever ShowWarning reports.
            if (warningcnt != 0)
            {
                warnMsg.Add(warningcnt.ToString() + "件の警告があります" + "\r\n" + "エクスポートを中止します");
                ShowWarning("エクスポート警告", warningcnt, warnMsg);
                return false;
            }
            return true;
        }


        // とりあえず１つ目ID_EXPORT_DOMAINS_PATH_DNSの値
        private string getExportDomainName()
        {
            // Returns the DCtoFQDN result of the first entry for which it is non-empty. It returns
            // an empty string when the list is empty or no entry converts.
            string res = "";
            for (int i = 0; i < select_listbox.Count; i ++) 
            {
                res = select_listbox[i].ToString();
                res = CommonFunc.DCtoFQDN(res);
                if (res != "")
                    break;
            }
            return res;
        }

        /// <summary>
        /// Copies the selection lists, logging delegates, abort and status callbacks and paramTable
        /// onto the worker, then returns the same instance. That is why callers can cast the result
        /// back to the subclass they passed in.
        /// </summary>
        private export_obj export_obj_setParam(export_obj export_obj_obj)
        {
            export_obj_obj.read_selectList = this.select_listbox;
            export_obj_obj.read_excludeList = this.exclude_listbox;
            export_obj_obj.LogAdd_exp = this.LogAdd;
            export_obj_obj.errLogAdd_exp = this.errLogAdd;
            export_obj_obj.errEntryAdd = new dele_errEntryAdd(errEntryAdd);
            export_obj_obj.PanelLogAdd = new PanelLogAdd_dele(this.PanelLogAdd);
            export_obj_obj.AbortCheck = this.AbortCheck;
            export_obj_obj.StatusPanelUpdate = this.StatusPanelUpdate;
            export_obj_obj.paramTable = this.paramTable;
            return export_obj_obj;
        }


        //OU抽出
        private bool export_ou(string fn)
        {
            // The user, group and computer steps follow the same pattern. On success the data file
            // name goes under key 1 of the step's section in export_ini and completion is logged.
            // On false, cancellation is logged and false is returned so exec skips the later
            // steps.
            LogAdd(msg_title, "OU構造をエクスポートします", "", "");
            PanelLogAdd("OU構造をエクスポートします");
            if (export_ou_exec(fn))
            {
                export_ini.WriteString(ini_sec_ou, "1", export_filename_ou);
                PanelLogAdd("OUエクスポートが終了しました" + "\r\n");
                LogAdd(msg_title, "OUエクスポートが終了しました", "", "");
                return true;
            }
            else
            {
                PanelLogAdd("キャンセルされました" + "\r\n");
                LogAdd(msg_title, "キャンセルされました", "", "");
                return false;
            }
        }

        //OU抽出実行
        private bool export_ou_exec(string exp_fn)
        {
            // Wires the worker field by field instead of through export_obj_setParam, so it gets
            // no paramTable and no parameter section. Result code -1 gives false and 0 gives true.
            // A positive code is a warning count: the count and a continue question are appended
            // to logBuff, which is shared with the worker, and the answer from ShowWarning decides
            // whether the export goes on.
            TStringList logBuff = new TStringList();
            export_ou export_ou_obj = new export_ou();
            export_ou_obj.logBuff = logBuff;
            export_ou_obj.read_selectList = this.select_listbox;
            export_ou_obj.read_excludeList = this.exclude_listbox;
            export_ou_obj.LogAdd_exp = this.LogAdd;
            export_ou_obj.errLogAdd_exp = this.errLogAdd;
            export_ou_obj.errEntryAdd = new dele_errEntryAdd(errEntryAdd);
            export_ou_obj.PanelLogAdd = new PanelLogAdd_dele(this.PanelLogAdd);
            export_ou_obj.AbortCheck = this.AbortCheck;
            export_ou_obj.StatusPanelUpdate = this.StatusPanelUpdate;
            int res = export_ou_obj.exec(exp_fn);
            if (res == -1)
                return false;
            if (res == 0)
                return true;
            logBuff.Add(res.ToString() + "件の警告があります" + "\r\n" + "続行しますか？");
            return ShowWarning("OUエクスポートエラー", res, logBuff);
        }

        //user抽出
        private bool export_user(string fn)
        {
            LogAdd(msg_title, "ユーザアカウントをエクスポートします", "", "");
            PanelLogAdd("ユーザアカウントをエクスポートします");
            if (export_user_exec(fn))
            {
                export_ini.WriteString(ini_sec_user, "1", export_filename_user);
                // A successful user export also writes ini_sec_general_password_word under the
                // password key of the general section.
                export_ini.WriteString(ini_sec_general, ini_sec_general_password, ini_sec_general_password_word);
                PanelLogAdd("ユーザエクスポートが終了しました" + "\r\n");
                LogAdd(msg_title, "ユーザエクスポートが終了しました", "", "");
                return true;
            }
            else
            {
                PanelLogAdd("キャンセルされました" + "\r\n");
                LogAdd(msg_title, "キャンセルされました", "", "");
                return false;
            }
        }

        //user抽出実行
        private bool export_user_exec(string fn)
        {
            TStringList logBuff = new TStringList();
            export_user export_user_obj = new export_user();
            // The cast holds because export_obj_setParam returns the very object it was given.
            export_user_obj = (export_user)this.export_obj_setParam(export_user_obj);
            export_user_obj.logBuff = logBuff;
            // Loads the user section of the parameter file as the worker's export_param text.
            export_user_obj.export_param.Text = this.export_param_ini.ReadSectionKeyValues(ini_sec_user);
            int res = export_user_obj.exec(fn);
            if (res == -1)
                return false;
            if (res == 0)
                return true;
            logBuff.Add(res.ToString() + "件の警告があります" + "\r\n" + "続行しますか？");
            return ShowWarning("ユーザエクスポートエラー", res, logBuff);
        }

        //group抽出
        private bool export_group(string fn)
        {
            LogAdd(msg_title, "グループアカウントをエクスポートします", "", "");
            PanelLogAdd("グループアカウントをエクスポートします");
            if (export_group_exec(fn))
            {
                export_ini.WriteString(ini_sec_group, "1", export_filename_group);
                PanelLogAdd("グループエクスポートが終了しました" + "\r\n");
                LogAdd(msg_title, "グループエクスポートが終了しました", "", "");
                return true;
            }
            else
            {
                PanelLogAdd("キャンセルされました" + "\r\n");
                LogAdd(msg_title, "キャンセルされました", "", "");
                return false;
            }
        }



        //group抽出実行
        private bool export_group_exec(string fn)
        {
            TStringList logBuff = new TStringList();
            export_group export_group_obj = new export_group();
            export_group_obj = (export_group)this.export_obj_setParam(export_group_obj);
            export_group_obj.logBuff = logBuff;
            // Same as the user step, but with the group section of the parameter file.
            export_group_obj.export_param.Text = this.export_param_ini.ReadSectionKeyValues(ini_sec_group);
            int res = export_group_obj.exec(fn);
            if (res == -1)
                return false;
            if (res == 0)
                return true;
            logBuff.Add(res.ToString() + "件の警告があります" + "\r\n" + "続行しますか？");
            return ShowWarning("グループエクスポートエラー", res, logBuff);
        }
        

        //pc抽出
        private bool export_pc(string fn)
        {
            LogAdd(msg_title, "コンピュータアカウントをエクスポート", "", "");
            PanelLogAdd("コンピュータアカウントをエクスポートします");
            if (export_pc_exec(fn))
            {
                export_ini.WriteString(ini_sec_computer, "1", export_filename_pc);
                PanelLogAdd("コンピュータエクスポートが終了しました" + "\r\n");
                LogAdd(msg_title, "コンピュータエクスポートが終了しました", "", "");
                return true;
            }
            else
            {
                PanelLogAdd("キャンセルされました" + "\r\n");
                LogAdd(msg_title, "キャンセルされました", "", "");
                return false;
            }
        }

        //pc抽出実行
        private bool export_pc_exec(string fn)
        {
            TStringList logBuff = new TStringList();
            export_pc export_pc_obj = new export_pc();
            export_pc_obj = (export_pc)this.export_obj_setParam(export_pc_obj);
            export_pc_obj.logBuff = logBuff;
            // Same as the user step, but with the computer section of the parameter file.
            export_pc_obj.export_param.Text = this.export_param_ini.ReadSectionKeyValues(ini_sec_computer);
            int res = export_pc_obj.exec(fn);
            if (res == -1)
                return false;
            if (res == 0)
                return true;
            logBuff.Add(res.ToString() + "件の警告があります" + "\r\n" + "続行しますか？");
            return ShowWarning("コンピューターエクスポートエラー", res, logBuff);
        }


        //groupmembership抽出
        private bool export_groupmembership(string fn)
        {
            LogAdd(msg_title, "グループメンバシップをエクスポートします", "", "");
            PanelLogAdd("グループメンバシップをエクスポートします");
            if (export_groupmembership_exec(fn))
            {
                // The group membership file is recorded under its section after a run that ends in
                // true.
                export_ini.WriteString(ini_sec_groupmembershp, "1", export_filename_groupmembership);
                PanelLogAdd("グループメンバシップが終了しました" + "\r\n");
                LogAdd(msg_title, "グループメンバシップが終了しました", "", "");
                return false;
            }
            else
            {
                PanelLogAdd("キャンセルされました" + "\r\n");
                LogAdd(msg_title, "キャンセルされました", "", "");
                return true;
            }
        }

        //groupmembership抽出実行
        private bool export_groupmembership_exec(string fn)
        {
            TStringList logBuff = new TStringList();
            export_groupmembership export_gm_obj = new export_groupmembership();

            // Wired field by field like the OU step, so this worker also gets no paramTable and no
            // parameter section.
            export_gm_obj.read_selectList = this.select_listbox;
            export_gm_obj.read_excludeList = this.exclude_listbox;
            export_gm_obj.logBuff = logBuff;
            export_gm_obj.LogAdd_exp = this.LogAdd;
            export_gm_obj.errLogAdd_exp = this.errLogAdd;
            export_gm_obj.errEntryAdd = new dele_errEntryAdd(errEntryAdd);
            export_gm_obj.PanelLogAdd = new PanelLogAdd_dele(this.PanelLogAdd);
            export_gm_obj.AbortCheck = this.AbortCheck;
            export_gm_obj.StatusPanelUpdate = this.StatusPanelUpdate;

            int res = export_gm_obj.exec(fn);
            if (res == -1)
                return false;
            if (res == 0)
                return true;
            logBuff.Add(res.ToString() + "件の警告があります" + "\r\n" + "続行しますか？");
            return ShowWarning("グループメンバシップエクスポートエラー", res, logBuff);
        }

    }
}
