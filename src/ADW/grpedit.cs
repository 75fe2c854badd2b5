/*
 * Applies group membership edits, read from the text of a text box, to Active Directory. exec
 * builds a group cache from the first header line that yields a domain, then hands the list to
 * CSVStart or TABStart according to list_mode. CSV records hold the target path and names on one
 * comma line; tab records are a header followed by tab-indented names. Both pass each record to
 * GRPEdit_exec, which picks an operation by edit_mode: 0 to 2 join, leave or replace an account's
 * groups, and 10 to 12 add, remove or replace a group's members. Each operation returns 0
 * (success), 1 (target unopenable) or 2 (some names failed), and the parsers turn that into logs
 * and counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.DirectoryServices;
namespace ADW
{
    class grpedit:edit_pare
    {
        /// <summary>
        /// These are the values of list_mode, which exec and MakeGrpCache both read, so list_mode
        /// must be set before exec runs.
        /// </summary>
        public const int csv_Md = 0;
        public const int tab_Md = 1;

        /// <summary>
        /// Created by MakeGrpCache for the domain found in the list. Every operation resolves names
        /// through it, so it must exist before GRPEdit_exec runs.
        /// </summary>
        private TGrpCache GrpCache;

        public int list_mode;
        /// <summary>
        /// Selects the operation in GRPEdit_exec: 0, 1 and 2 act on an account's groups, and 10, 11
        /// and 12 act on a group's members.
        /// </summary>
        public int edit_mode;
        private string msg_title = "グループ所属";

        /// <summary>
        /// Returns the help text for CSV form, tab form, or both. If both flags are true, the tab
        /// text replaces the CSV text because it is assigned last. An unknown mode index gives an
        /// empty string.
        /// </summary>
        public static string getModeDescription(bool csvMd, bool tabMd, int mode_index)
        {
            string tmp = "";

            if (csvMd)
            {
                switch (mode_index)
                {
                    case 0:
                        tmp = "対象を指定のグループへ所属させます。"
                            + "\r\n\r\n\"LDAP://CN=ユーザ1,OU=総務課,DC=example,DC=local\",grp1,grp2(アカウント名で指定します)"
                            + "\r\n　↓\r\nユーザ1「Domain Users」 ＋ grp1 ＋ grp2 → ユーザ１「Domain Users, grp1, grp2」";
                        break;
                    case 1:
                        tmp = "対象を指定のグループから脱退させます。"
                            + "\r\n\r\n\"LDAP://CN=ユーザ1,OU=総務課,DC=example,DC=local\",grp1"
                            + "\r\n　↓\r\nユーザ1「Domain Users,grp1,grp2」 － grp1 → ユーザ１「Domain Users, grp2」"; break;
                    case 2:
                        tmp = "対象の所属グループを指定のグループで上書きします。"
                            + "\r\n\r\n\"LDAP://CN=ユーザ1,OU=総務課,DC=example,DC=local\",grp3"
                            + "\r\n　↓\r\nユーザ1「Domain Users,grp1,grp2」 ＝ grp3 → ユーザ１「Domain Users, grp3」"; break;
                    case 10:
                        tmp = "グループへ指定メンバを追加します。"
                            + "\r\n\r\n\"LDAP://CN=グループ1,OU=総務課,DC=example,DC=local\",user2,user3,grp2"
                            + "\r\n　↓\r\nグループ１（user1）＋ user2 ＋ user3 ＋ grp2 → グループ１（user1,user2, user3, grp2）"; break;
                    case 11:
                        tmp = "グループから指定メンバを削除します。"
                            + "\r\n\r\n\"LDAP://CN=グループ1,OU=総務課,DC=example,DC=local\",user1"
                            + "\r\n　↓\r\nグループ１（user1, user2) － user1 → グループ１（user2）"; break;
                    case 12:
                        tmp = "グループのメンバシップを指定メンバで上書きします"
                            + "\r\n\r\n\"LDAP://CN=ユーザ1,OU=総務課,DC=example,DC=local\",grp3"
                            + "\r\n　↓\r\nグループ１（user1, user2） ＝ user3 → グループ１（user3）" ; break;
                }
            }
            if (tabMd)
            {
                switch (mode_index)
                {
                    case 0: tmp = "対象を指定のグループへ所属させます。\r\n\r\n\"LDAP://CN=ユーザ1,OU=総務課,DC=example,DC=local\"\r\n\tgrp1  (アカウント名で指定します)\r\n\tgrp2\r\n\u3000\u3000↓\r\nユーザ1「Domain Users」 ＋ grp1 ＋ grp2 → ユーザ１「Domain Users, grp1, grp2」"; break;
                    case 1: tmp = "対象を指定のグループから脱退させます。\r\n\r\n\"LDAP://CN=ユーザ1,OU=総務課,DC=example,DC=local\"\r\n\tgrp1\r\n\u3000\u3000↓\r\nユーザ1「Domain Users,grp1,grp2」 － grp1 → ユーザ１「Domain Users, grp2」"; break;
                    case 2: tmp = "対象の所属グループを指定のグループで上書きします。\r\n\r\n\"LDAP://CN=ユーザ1,OU=総務課,DC=example,DC=local\"\r\n\tgrp3\r\n\u3000\u3000↓\r\nユーザ1「Domain Users,grp1,grp2」 ＝ grp3 → ユーザ１「Domain Users, grp3」"; break;
                    case 10: tmp = "グループへ指定メンバを追加します。\r\n\r\n\"LDAP://CN=グループ1,OU=総務課,DC=example,DC=local\"\r\n\tuser2\r\n\tuser3\r\n\tgrp2\r\n\u3000\u3000↓\r\nグループ１（user1）＋ user2 ＋ user3 ＋ grp2 → グループ１（user1, user2, user3, grp2）"; break;
                    case 11: tmp = "グループから指定メンバを削除します。\r\n\r\n\"LDAP://CN=グループ1,OU=総務課,DC=example,DC=local\"\r\n\tuser1\r\n\u3000\u3000↓\r\nグループ１（user1, user2） － user1 → グループ１（user2）"; break;
                    case 12: tmp = "グループのメンバシップを指定メンバで上書きします\r\n\r\n\"LDAP://CN=ユーザ1,OU=総務課,DC=example,DC=local\"\r\n\tgrp3\r\n\u3000\u3000↓\r\nグループ１（user1, user2） ＝ user3 → グループ１（user3）"; break;
                }
            }

            return tmp;
        }

        private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
        }

        private string mode_title()
        {
            string tmp = "";

            switch (edit_mode)
            {
                case 0: tmp = "グループへの所属"; break;
                case 1: tmp = "グループからの脱退"; break;
                case 2: tmp = "グループの上書き"; break;
                case 10: tmp = "グループメンバ追加"; break;
                case 11: tmp = "グループメンバ削除"; break;
                case 12: tmp = "グループメンバ上書き"; break;
            }

            return tmp;
        }

        public void exec(TextBox grpedit_list)
        {
            msg_title = mode_title();

            // The heading goes into the error-entry list first, so failed records written later
            // follow it.
            errEntryAdd("[" + msg_title + "]");

            TStringList list = new TStringList();

            list.Text = grpedit_list.Text;

            // Without a cache no name can be resolved, so the run stops here with nothing changed.
            if (!MakeGrpCache(list))
            {
                errLogAdd(msg_title, CommonFunc.EncloseQuota("グループ編集リストに有効なドメイン名(ex. dc=example,dc=local)が確認できません"), "", "");
                return;
            }

            switch (list_mode)
            {
                case csv_Md:
                    CSVStart(list);
                    break;
                case tab_Md:
                    TABStart(list);
                    break;
            }
        }

        /// <summary>
        /// Applies each non-comment line as soon as CSV_rec parses it, so a failure on one line
        /// does not stop later lines. Abort is checked only after a record has been applied; it
        /// ends the loop, and the totals are still logged.
        /// </summary>
        private void CSVStart(TStringList grp_st_list)
        {
            System.Collections.ArrayList grp_edit_list = new System.Collections.ArrayList();
            string frec, dn;
            dn = "";
            string msg = "";

            for (int i = 0; i < grp_st_list.Count(); ++i)
            {
                frec = grp_st_list.Strings[i];
                if (frec != "")
                {
                    if ((frec.Length >= 2) && (frec.Substring(0, 1) != "#") && (frec.Substring(0, 2) != "\"#"))
                    {
                        CSV_rec(frec, ref dn, ref grp_edit_list);
                        // A record whose parsed path is empty is skipped and not counted.
                        if (dn != "")
                        {
                            int ExecRes = GRPEdit_exec(dn, grp_edit_list, ref msg);


                            // Success messages are built as ",g1,g2", so the leading comma is
                            // dropped before logging.
                            if (msg != "" && msg.Substring(0, 1) == ",")
                            {
                                msg = msg.Remove(0, 1);
                            }

                            // On 1 the original line is recorded. On 2 msg is recorded instead:
                            // the quoted target path followed by only the failed names, which has
                            // the same shape as an input line.
                            switch (ExecRes)
                            {
                                case 0: LogAdd(msg_title, "正常終了しました", dn, msg); sucCountUp(); break;
                                case 1: errEntryAdd(frec); errCountUp(); break;
                                case 2: errEntryAdd(msg); errCountUp(); break;
                            }

                            if (AbortCheck()) {
                                abortFunc();
                                break;
                            }
                        }
                    }
                }
            }

            LogAdd(msg_title, sucCount().ToString() + "件の変更に成功しました", "", "");

            if (errCount() > 0)
            {
                errLogAdd(msg_title, errCount().ToString() + "件の変更が不完全です", "", "");
            }
        }

        /// <summary>
        /// Splits one CSV line. The first field, unquoted and passed through debug_DomainPath,
        /// becomes dn, and every later field is added as a name as it stands. grp_array is cleared
        /// first, so names never carry over from the previous record.
        /// </summary>
        private void CSV_rec( string grp_rec, ref string dn, ref System.Collections.ArrayList grp_array)
        {
            TStringList tmp = new TStringList();

            CommonFunc.DivCommna(grp_rec, ref tmp);

            dn = CommonFunc.RemovalQuota(tmp.Strings[0]);
            
            CommonFunc.debug_DomainPath(ref dn);

            grp_array.Clear();

            for (int i = 1; i < tmp.Count(); ++i)
            {
                grp_array.Add(tmp.Strings[i]);
            }

            return;
        }

        /// <summary>
        /// Groups lines into records: a line not starting with a tab is a header holding the target
        /// path, and the tab-indented lines after it are its names. A record is applied only when
        /// the next header arrives, or after the loop for the last one. Abort is checked before
        /// each line.
        /// </summary>
        protected void TABStart(TStringList grp_st_list)
        {
            System.Collections.ArrayList grp_edit_list = new ArrayList();
            string frec, dn;
            TStringList tmp = new TStringList();
            int rt,i,j,l,m,n;

            dn = "";
            string msg = "";

            for (i = 0; i < grp_st_list.Count(); ++i)
            {
                if (AbortCheck())
                {
                    abortFunc();
                    break;
                }
                frec = grp_st_list.Strings[i];
                if (frec != "")
                {
                    // Unlike the CSV filter, single-character lines pass here unless they are #.
                    // The length test keeps Substring(0, 2) from failing on them.
                    if ((frec.Substring(0, 1) != "#")
                        && ((frec.Length <= 1) || (frec.Substring(0, 2) != "\"#")))
                    {
                        if (frec.Substring(0, 1) != "\t")
                        {
                            // The first header only stores its path and does not clear the list.
                            // Tab lines before it therefore join the first record: "\tg0", a
                            // header, then "\tg1" applies g0 and g1 to that header's path.
                            if (dn == "")
                            {
                                frec = CommonFunc.RemoveTab(frec);
                                dn = CommonFunc.RemovalQuota(frec);
                            }
                            else
                            {
                                CommonFunc.debug_DomainPath(ref dn);
                                rt = GRPEdit_exec(dn, grp_edit_list, ref msg);
                                switch (rt)
                                {
                                    case 0:
                                        LogAdd(msg_title, "正常終了しました", dn, "");
                                        sucCountUp();
                                        break;
                                    case 1:
                                        errEntryAdd(dn);
                                        for (l = 0; l < grp_edit_list.Count; l++)
                                        {
                                            errEntryAdd("\t" + grp_edit_list[l].ToString());
                                        }
                                        errCountUp();
                                        break;
                                    // The failure message is split on commas to write the target
                                    // path, then each failed name after a tab, matching the tab
                                    // input layout.
                                    case 2:
                                        CommonFunc.DivCommna(msg, ref tmp);
                                        errEntryAdd(tmp.Strings[0]);
                                        for (m = 1; m < tmp.Count(); m++)
                                        {
                                            errEntryAdd("\t" + tmp.Strings[m]);
                                        }
                                        errCountUp();
                                        break;
                                }
                                // The new header becomes the pending record, and the list is
                                // emptied for its names.
                                dn = CommonFunc.RemovalQuota(frec);
                                grp_edit_list.Clear();
                            }
                        }
                        else
                        {
                            frec = CommonFunc.RemoveTab(frec);
                            grp_edit_list.Add(frec);
                        }
                    }
                }
            }
            // Flushes the final record. If the list held no header line, dn is still empty here
            // and still goes to GRPEdit_exec. After an abort the pending record is not applied.
            CommonFunc.debug_DomainPath(ref dn);
            // -1 matches no case below, so after an abort the pending record is neither logged nor
            // counted.
            rt = AbortCheck() ? -1 : GRPEdit_exec(dn, grp_edit_list, ref msg);
            switch (rt)
            {
                case 0:
                    LogAdd(msg_title, "正常終了しました", dn, "");
                    sucCountUp();
                    break;
                case 1:
                    errEntryAdd(dn);
                    for (j = 0; j < grp_edit_list.Count; j++)
                    {
                        errEntryAdd("\t" + grp_edit_list[j].ToString());
                    }
                    errCountUp();
                    break;
                case 2:
                    CommonFunc.DivCommna(msg, ref tmp);
                    errEntryAdd(tmp.Strings[0]);
                    for (n = 1; n < tmp.Count(); n++)
                    {
                        errEntryAdd("\t" + tmp.Strings[n]);
                    }
                    errCountUp();
                    break;
            }

            LogAdd(msg_title, sucCount().ToString() + "件の変更に成功しました", "", "");

            if (errCount() > 0)
            {
                errLogAdd(msg_title, errCount().ToString() + "件の変更が不完全です", "", "");
            }
        }

        /// <summary>
        /// Dispatches one record to the operation chosen by edit_mode and returns its code. An
        /// edit_mode outside the six known values leaves the code at 0.
        /// </summary>
        private int GRPEdit_exec(string dn, System.Collections.ArrayList grp_edit_array,ref string msg)
        {
            // Member names are looked up with the cache's user search category, and this
            // assignment stays on GrpCache for later calls.
            if (edit_mode >= 10)
            {
                GrpCache.SearcCategory = GrpCache.SearchCategory_mode_user;
            }
            
            int rt = 0;

            switch (edit_mode)
            {
                case 0: rt = usr_join_grp(dn, grp_edit_array, ref msg); break;
                case 1: rt = usr_remove_grp(dn, grp_edit_array, ref msg); break;
                case 2: rt = usr_write_grp(dn, grp_edit_array, ref msg); break;
                case 10: rt = grpmembership_add_usr(dn, grp_edit_array, ref msg); break;
                case 11: rt = grpmembership_remove_usr(dn, grp_edit_array, ref msg); break;
                case 12: rt = grpmembership_write_usr(dn, grp_edit_array, ref msg); break;
                default: break;
            }

            return rt;
        }

        /// <summary>
        /// Takes the first non-empty line that starts with neither # nor a tab, extracts its path
        /// in the form list_mode dictates, and reduces it with DCtoDCDN. The first line that gives
        /// a non-empty result decides the domain: the LDAP prefix is removed, the cache is built
        /// and true is returned. Lines that give nothing are passed over, and false means no line
        /// gave a domain.
        /// </summary>
        protected bool MakeGrpCache( TStringList grp_st_list)
        {
            TStringList tmp = new TStringList();
            string str, dn = "";

            for (int i = 0; i < grp_st_list.Count(); ++i)
            {
                str = grp_st_list.Strings[i];
                if (str != ""
                    && str.Substring(0, 1) != "#"
                    && str.Substring(0, 1) != "\t"
                    )
                {
                    switch (list_mode)
                    {
                        case csv_Md:
                            CommonFunc.DivCommna(str, ref tmp);
                            // A CSV line with an empty first field has no path and is passed over.
                            if (tmp.Strings[0] == "") continue;
                            dn = CommonFunc.RemovalQuota(tmp.Strings[0]);
                            break;
                        case tab_Md:
                            str = CommonFunc.RemoveTab(str);
                            dn = CommonFunc.RemovalQuota(str);
                            break;
                        default:
                            break;
                    }
                    
                    dn = CommonFunc.DCtoDCDN(dn);

                    if (dn != "")
                    {
                        dn = CommonFunc.DeleteLDAP(dn);
                        GrpCache = new TGrpCache(dn);

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the path with de_exists and only then opens it with the configured account and
        /// Secure authentication. On failure obj is null and the result is false. On success the
        /// caller owns the entry and disposes it.
        /// </summary>
        private bool obj_GetTest(string dn, out System.DirectoryServices.DirectoryEntry obj)
        {
            bool rt = false;

            string msg = "";
            if (de_exists(dn, ref msg))
            {
                obj = new DirectoryEntry(dn, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
                rt = true;
            }
            else
            {
                obj = null;
            }

            return rt;
        }

        /// <summary>
        /// Compares each value of the group's cached member attribute with usrdn, ignoring case,
        /// and stops at the first match. usrdn must be in the same bare form as the stored values.
        /// A group with no members gives false. Callers refresh the cache first, so the check sees
        /// the committed state.
        /// </summary>
        private bool check_grp_Membership(DirectoryEntry oGrp, string usrdn)
        {
            bool rt = false;

            System.DirectoryServices.PropertyValueCollection tmp;

            tmp = oGrp.Properties["member"];
            foreach (object um in tmp)
            {
                rt = false;
                if (um.ToString().ToLower() == usrdn.ToLower())
                {
                    rt = true;
                    break;
                }
            }

            return rt;
        }

        /// <summary>
        /// Adds the account to each named group, committing each group separately so that one
        /// failure does not undo the others. Returns 1 if the account cannot be opened, and 0 if
        /// every name succeeded, with msg as ",g1,g2". Otherwise returns 2, with msg as the quoted
        /// LDAP path followed by the failed names.
        /// </summary>
        protected byte usr_join_grp(string dn,ArrayList grp_array,ref string msg)
        {
            byte rt = 0;
            bool suc = true;

            DirectoryEntry oUser;

            if (!obj_GetTest(dn, out oUser))
            {
                errLogAdd(msg_title, "オブジェクトが取得できません", dn, "");
                return 1;
            }
            // The entry is opened only to prove the account exists, and it is released at once.
            oUser.Dispose();

            // The path is reduced here to the form that is written into member and compared
            // against it.
            dn = CommonFunc.debug_DeleteDomainPath(dn);
            dn = CommonFunc.DeleteLDAP(dn);

            DirectoryEntry oGrp = new System.DirectoryServices.DirectoryEntry();

            string errlog = "" ,suclog = "";

            for (int i = 0; i < grp_array.Count; ++i)
            {
                // Empty names are skipped and count as neither success nor failure.
                if (grp_array[i].ToString() != "")
                {
                    if (!GrpCache.ObjSearch(grp_array[i].ToString(), ref oGrp))
                    {
                        errLogAdd(msg_title, grp_array[i].ToString() + "が見つかりません", dn, "");
                        errlog += "," + grp_array[i].ToString();
                        suc = false;
                    }
                    else
                    {
                        try
                        {
                            oGrp.Properties["member"].Add(dn);
                            oGrp.CommitChanges();
                            suclog += "," + grp_array[i].ToString();
                        }
                        catch
                        {
                            // If the commit throws but a fresh read shows the account is a member,
                            // the name raises no error, though it is not added to suclog either.
                            oGrp.RefreshCache();
                            if (!check_grp_Membership(oGrp, dn))
                            {
                                errLogAdd(msg_title, grp_array[i].ToString() + "の所属に失敗しました", dn, "");
                                errlog += "," + grp_array[i].ToString();
                                suc = false;
                            }
                        }
                    }
                }
            }

            if (suc)
            {
                msg = suclog;
                rt = 0;
            }
            else
            {
                msg = "\"LDAP://" + dn + "\"" + errlog;
                rt = 2;
            }
            return rt;
        }

        /// <summary>
        /// Mirrors usr_join_grp but removes the account from each named group, with the same return
        /// codes and msg layout.
        /// </summary>
        protected byte usr_remove_grp(string dn,ArrayList grp_array,ref string msg)
        {
            byte rt = 0;
            bool suc = true;

            DirectoryEntry oUser;

            if (!obj_GetTest(dn, out oUser))
            {
                errLogAdd(msg_title, "ユーザが取得できません", dn, "");
                return 1;
            }
            oUser.Dispose();

            dn = CommonFunc.debug_DeleteDomainPath(dn);
            dn = CommonFunc.DeleteLDAP(dn);

            DirectoryEntry oGrp = new System.DirectoryServices.DirectoryEntry();

            string errlog = "", suclog = "";

            for (int i = 0; i < grp_array.Count; ++i)
            {
                if (grp_array[i].ToString() != "")
                {
                    if (!GrpCache .ObjSearch(grp_array[i].ToString(), ref oGrp))
                    {
                        errLogAdd(msg_title,grp_array[i].ToString() + "が見つかりません", dn, ""); 
                        errlog += "," + grp_array[i].ToString();
                        suc = false;
                    }
                    else
                    {
                        try
                        {
                            oGrp.Properties["member"].Remove(dn);
                            oGrp.CommitChanges();
                            suclog += "," + grp_array[i].ToString();
                        }
                        catch
                        {
                            // A throw is ignored here when a fresh read shows the account is no
                            // longer a member.
                            oGrp.RefreshCache();
                            if (check_grp_Membership(oGrp, dn))
                            {
                                errLogAdd(msg_title, grp_array[i].ToString() + "の脱退に失敗しました", dn, "");
                                errlog += "," + grp_array[i].ToString();
                                suc = false;
                            }
                        }
                    }
                }
            }

            if (suc)
            {
                msg = suclog;
                rt = 0;
            }
            else
            {
                msg = "\"LDAP://" + dn + "\"" + errlog;
                rt = 2;
            }
            return rt;
        }

        /// <summary>
        /// Reads the account's current groups through the ADSI Groups method, removes the account
        /// from all of them, then joins the listed groups. It returns only 0 or 1. A partial
        /// failure in either step, or an unreadable group list, becomes 1, so callers record the
        /// whole record rather than only the failed names.
        /// </summary>
        protected byte usr_write_grp(string dn, ArrayList grp_array, ref string msg)
        {
            DirectoryEntry user;

            if (!obj_GetTest(dn, out user))
            {
                errLogAdd(msg_title, "ユーザが取得できません", dn, "");
                return 1;
            }

            byte in_rt,rt;
            
            try
            {
                object glist = user.Invoke("Groups");
                ArrayList memberOf = new ArrayList();

                foreach (object g in ((System.Collections.IEnumerable)glist))
                {
                    DirectoryEntry groupDE = new DirectoryEntry(g);
                    // Current groups are passed on by samAccountName, so usr_remove_grp can look
                    // them up in the cache.
                    memberOf.Add(groupDE.Properties["samAccountName"].Value);
                    groupDE.Dispose();
                }

                in_rt = usr_remove_grp(dn, memberOf, ref msg);
                // The removal message is dropped, so msg ends up holding only the join result.
                msg = "";
                // 1 means the account could not be reopened, so the join is not tried. A partial
                // removal (2) carries on to the join.
                switch (in_rt)
                {
                    case 1:
                        return 1;
                    default:
                        break;
                }
            }
            catch
            {
                // If the group list cannot be read, the removal step is skipped and the join still
                // runs, but the replace is reported as incomplete.
                errLogAdd(msg_title, "所属グループが取得できません", dn, "");
                in_rt = 2;
            }
            finally
            {
                user.Dispose();
            }

            // Join 0 becomes 1 when removal was partial or the group list was unreadable (in_rt
            // 2). Join 2 becomes 1, and join 1 stays 1.
            rt = usr_join_grp(dn, grp_array, ref msg);
            switch (rt)
            {
                case 0:
                    if (in_rt == 2) rt = 1;
                    break;
                case 2:
                    rt = 1;
                    break;
                default:
                    break;
            }
            return rt;
        }

        private byte grpmembership_add_usr (string grpdn,ArrayList usr_array,ref string msg)
        {
            bool suc = true;

            string res;
            DirectoryEntry oGrp;
            if (!obj_GetTest(grpdn, out oGrp)) {
                errLogAdd(msg_title, "グループが取得できません", grpdn, "");
                return 1;
            }

            string errlog = "", suclog = "";

            for (int i = 0; i < usr_array.Count; ++i)
            {
                if (usr_array[i].ToString() != "")
                {
                    res = GrpCache.PathSearch(usr_array[i].ToString());
                    if (res == "")
                    {
                        errLogAdd(msg_title, usr_array[i] + "が見つかりません", grpdn, "");
                        errlog += "," + usr_array[i];
                        suc = false;
                    }
                    else
                    {
                        // The found path is reduced to the form stored in member before it is
                        // added or checked.
                        res = CommonFunc.debug_DeleteDomainPath(res);
                        res = CommonFunc.DeleteLDAP(res);
                        try
                        {
                            oGrp.Properties["member"].Add(res);
                            oGrp.CommitChanges();
                            suclog += "," + usr_array[i].ToString();
                        }
                        catch
                        {
                            // An add that throws but leaves the account in member is not counted
                            // as a failure.
                            oGrp.RefreshCache();
                            if (!check_grp_Membership(oGrp, res))
                            {
                                errLogAdd(msg_title, usr_array[i] + "の追加に失敗しました", grpdn, "");
                                errlog += "," + usr_array[i];
                                suc = false;
                            }
                        }
                    }
                }
            }
            oGrp.Dispose();

            if (suc)
            {
                msg = suclog;
                return 0;
            }
            else
            {
                msg = "\"" + grpdn + "\"" + errlog;
                return 2;
            }
        }

        /// <summary>
        /// Mirrors grpmembership_add_usr but removes each named account. A throw is ignored if a
        /// refresh shows the account is gone from member.
        /// </summary>
        private byte grpmembership_remove_usr(string grpdn, ArrayList usr_array, ref string msg)
        {
            bool suc = true;

            string res;
            DirectoryEntry oGrp;
            if (!obj_GetTest(grpdn, out oGrp)) {
                errLogAdd(msg_title, "グループが取得できません", grpdn, "");
                return 1;
            }

            string errlog = "", suclog = "";

            for (int i = 0; i < usr_array.Count; ++i)
            {
                if (usr_array[i].ToString() != "")
                {
                    res = GrpCache.PathSearch(usr_array[i].ToString());
                    if (res == "")
                    {
                        errLogAdd(msg_title, usr_array[i] + "が見つかりません", grpdn, "");
                        errlog += "," + usr_array[i];
                        suc = false;
                    }
                    else
                    {
                        res = CommonFunc.debug_DeleteDomainPath(res);
                        res = CommonFunc.DeleteLDAP(res);
                        try
                        {
                            oGrp.Properties["member"].Remove(res);
                            oGrp.CommitChanges();
                            suclog += "," + usr_array[i].ToString();
                        }
                        catch
                        {
                            oGrp.RefreshCache();
                            if (check_grp_Membership(oGrp, res))
                            {
                                errLogAdd(msg_title, usr_array[i] + "の削除に失敗しました", grpdn, "");
                                errlog += "," + usr_array[i];
                                suc = false;
                            }
                        }
                    }
                }
            }
            oGrp.Dispose();

            if (suc)
            {
                msg = suclog;
                return 0;
            }
            else
            {
                msg = "\"" + grpdn + "\"" + errlog;
                return 2;
            }

        }

        /// <summary>
        /// Reads the group's current members through the ADSI Members method, removes them all with
        /// grpmembership_remove_usr, then adds the listed names with grpmembership_add_usr. Like
        /// usr_write_grp, it folds any partial failure into 1, so the result is 0 only when both
        /// steps fully succeed.
        /// </summary>
        private byte grpmembership_write_usr(string grpdn, ArrayList usr_array, ref string msg)
        {

            DirectoryEntry group;

            if (!obj_GetTest(grpdn, out group)) {
                errLogAdd(msg_title, "グループが取得できません", grpdn, "");
                return 1;
            }

            ArrayList members = new ArrayList();

            byte in_rt,rt;

            // A member list that cannot be read fails this record, and the run goes on.
            // Members without an account name (contacts) cannot be named, so they stay.
            try
            {
                object mlist = group.Invoke("Members", null);
                foreach (object m in ((System.Collections.IEnumerable)mlist))
                {
                    DirectoryEntry memberDE = new DirectoryEntry(m);
                    members.Add(memberDE.Properties["samAccountName"].Value ?? "");
                    memberDE.Dispose();
                }
            }
            catch
            {
                errLogAdd(msg_title, "メンバが取得できません", grpdn, "");
                return 1;
            }
            finally
            {
                // The group is released after reading, and the remove and add steps each open it
                // again by path.
                group.Dispose();
            }

            in_rt = grpmembership_remove_usr(grpdn, members, ref msg);
            msg = "";

            switch (in_rt)
            {
                case 1:
                    return 1;
                default:
                    rt = grpmembership_add_usr(grpdn, usr_array,ref msg);
                    switch (rt)
                    {
                        case 0:
                            // If one current member cannot be removed (in_rt 2) while every add
                            // succeeds, the result is still 1.
                            if (in_rt == 2) rt = 1;
                            break;
                        case 2:
                            rt = 1;
                            break;
                        default:
                            break;
                    }
                    return rt;
            }
        }
    }
}
