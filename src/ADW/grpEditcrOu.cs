/*
 * Applies group membership edits to Active Directory accounts, with the groups taken from the
 * container that holds each account. exec switches the inherited list mode to tab form and builds
 * the group cache from the first path that yields a domain. It then passes each non-comment line
 * to grpedit_Start. An OU path edits every user directly inside that OU, or every computer when
 * edit_mode is 10 or above, against the groups directly inside the same OU. A CN path edits one
 * account against the groups of its parent container, and GRPEdit_exec feeds the shared success
 * and error counters that exec reports at the end.
 */
using System;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ADW
{
    class grpEditcrOu : grpedit
    {
        /// <summary>
        /// Builds the help text in three parts: a format header, the single-account description
        /// with its example path, then the whole-OU description with the OU example path always
        /// appended last. Modes 0 to 2 describe user accounts and 10 to 12 computer accounts. Any
        /// other index gets only the header and the OU example.
        /// </summary>
        public static string getModeDescription(int mode_index)
        {
            string tmp = "書式：\r\n\r\n";
            switch (mode_index)
            {
                case 0:
                    tmp+="指定アカウントを同じOUに配置されているグループへ所属させます。\r\n";
                    tmp += "\"LDAP://CN=ユーザ1,OU=総務課,DC=example,DC=local\"\r\n\r\n";
                    break;
                case 1:
                    tmp += "指定アカウントを同じOUに配置されているグループから脱退させます。\r\n";
                    tmp += "\"LDAP://CN=ユーザ1,OU=総務課,DC=example,DC=local\"\r\n\r\n";
                    break;
                case 2:
                    tmp += "現在所属しているグループから全て脱退させ、\r\n指定アカウントと同じOUに配置されているグループへのみ所属させます。\r\n";
                    tmp += "\"LDAP://CN=ユーザ1,OU=総務課,DC=example,DC=local\"\r\n\r\n";
                    break;
                case 10:
                    tmp += "指定アカウントを同じOUに配置されているグループへ所属させます。\r\n";
                    tmp += "\"LDAP://CN=PC1,OU=総務課,DC=example,DC=local\"\r\n\r\n";
                    break;
                case 11:
                    tmp += "指定アカウントを同じOUに配置されているグループから脱退させます。\r\n";
                    tmp += "\"LDAP://CN=PC1,OU=総務課,DC=example,DC=local\"\r\n\r\n";
                    break;
                case 12:
                    tmp += "現在所属しているグループから全て脱退させ、\r\n　指定アカウントと同じOUに配置されているグループへのみ所属させます。\r\n";
                    tmp += "\"LDAP://CN=PC1,OU=総務課,DC=example,DC=local\"\r\n\r\n";
                    break;
                default:
                    break;
            }

            // This second switch appends the OU-wide form of the same mode, so each known mode
            // shows both accepted input forms.
            switch (mode_index)
            {
                case 0:
                    tmp += "指定OU内のユーザを、同じOU内のグループへ所属させます。\r\n";
                    break;
                case 1:
                    tmp += "指定OU内のユーザを、同じOU内のグループから脱退させます。\r\n";
                    break;
                case 2:
                    tmp += "指定OU内のユーザを、現在所属しているグループから全て脱退させ\r\n同じOU内のグループへ所属させます。\r\n";
                    break;
                case 10:
                    tmp += "指定OU内のコンピュータアカウントを、同じOU内のグループへ所属させます。\r\n";
                    break;
                case 11:
                    tmp += "指定OU内のコンピュータアカウントを、同じOU内のグループから脱退させます。\r\n";
                    break;
                case 12:
                    tmp += "指定OU内のコンピュータアカウントを、現在所属しているグループから全て脱退させ\r\n　同じOU内のグループへ所属させます。\r\n";
                    break;
                default:
                    break;
            }
            tmp += "\"LDAP://OU=総務課,DC=example,DC=local\"\r\n";

            return tmp;
        }

        private string msg_title = "OU単位グループ所属";

        /// <summary>
        /// Maps edit_mode to the log title, and the user and computer variants of one operation (0
        /// and 10, 1 and 11, 2 and 12) share a title. Any other mode yields an empty string.
        /// </summary>
        private string mode_title()
        {
            string tmp = "";

            switch (edit_mode)
            {
                case 0:
                case 10: 
                    tmp = "OU単位グループ所属"; 
                    break;
                case 1:
                case 11: 
                    tmp = "OU単位グループ脱退"; 
                    break;
                case 2:
                case 12: 
                    tmp = "OU単位グループ上書き"; 
                    break;
            }

            return tmp;
        }

        public void exec(TextBox grpedit_list)
        {
            msg_title = mode_title();

            // The bracketed title goes into the error-entry list first, so entries added later for
            // failed paths follow this heading.
            errEntryAdd("[" + msg_title + "]");

            TStringList list = new TStringList();

            list.Text = grpedit_list.Text;

            // MakeGrpCache reads list_mode, so it must be set before that call. In tab mode each
            // header line is taken whole, with the tab removed and quotes stripped, instead of
            // being split on commas.
            list_mode = tab_Md;

            if (!MakeGrpCache(list))
            {
                errLogAdd(msg_title, CommonFunc.EncloseQuota("グループ編集リストに有効なドメイン名(ex. dc=example,dc=local)が確認できません"), "", "");
                return;
            }

            string frec;
            for (int i = 0; i < list.Count(); ++i)
            {
                frec = list.Strings[i];
                if (frec != "")
                {
                    // Skips lines shorter than two characters and comment lines that start with #
                    // or a quoted #.
                    if ((frec.Length >= 2) && (frec.Substring(0, 1) != "#") && (frec.Substring(0, 2) != "\"#"))
                    {
                        grpedit_Start(CommonFunc.RemovalQuota(frec));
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
        /// Chooses the work by the type of the leftmost RDN. ou edits every matching account in
        /// that OU, cn edits one account, and any other type is skipped with no log and no count.
        /// </summary>
        private void grpedit_Start(string dn)
        {
            string ldn = CommonFunc.Get_LeftDIT_cn_or_ou(dn).ToLower();

            string msg = "";

            if (ldn == "ou")
            {
                System.Collections.ArrayList grp_list = new System.Collections.ArrayList();
                System.Collections.ArrayList usr_list = new System.Collections.ArrayList();
                if (!get_SelectOU_obj(dn,ref grp_list,ref usr_list,ref msg))
                {
                    errCountUp();
                    errEntryAdd(dn);
                    errLogAdd(msg_title, "OUへアクセスできません[" + msg + "]", dn, "");
                    return;
                }
                // An OU with no groups, or with no matching accounts, is logged as information and
                // not counted as an error.
                if (grp_list.Count == 0)
                {
                    LogAdd(msg_title, "OU内にグループアカウントがありません", dn, "");
                    return;
                }
                if (usr_list.Count == 0)
                {
                    if (edit_mode >= 10)
                    {
                        LogAdd(msg_title, "OU内にコンピュータアカウントがありません", dn, "");
                    }
                    else
                    {
                        LogAdd(msg_title, "OU内にユーザーアカウントがありません", dn, "");
                    }
                    return;
                }
                // Every account is edited against the same group list, and a failure on one
                // account does not stop the rest.
                foreach (string frec in usr_list)
                {
                    GRPEdit_exec(frec, grp_list);
                }
            }
            else
            {
                if (ldn == "cn")
                {
                    string dnstr = dn;
                    CommonFunc.debug_DomainPath(ref dnstr);

                    DirectoryEntry oEntry;
                    if (!de_exists_getObj(dnstr, ref msg, out oEntry))
                    {
                        errCountUp();
                        errEntryAdd(dn);
                        errLogAdd(msg_title, "指定オブジェクトへアクセスできませんでした[" + msg + "]", dn, "");
                        return;
                    }

                    // Only user and computer objects are edited. Other classes are logged and
                    // skipped without raising the error count.
                    switch (CommonFunc.ADTypejudge(oEntry.SchemaClassName))
                    {
                        case TADTypes.user:
                        case TADTypes.computer:
                            break;
                        default:
                            errLogAdd(msg_title, "ユーザアカウントおよびコンピュータアカウントではありません。スキップします", dn, "");
                            return;
                    }

                    System.Collections.ArrayList grp_list = new System.Collections.ArrayList();
                    // A null account list makes get_SelectOU_obj skip the account search and
                    // collect only the groups.
                    System.Collections.ArrayList dumy = null;
                    string parentdn = "LDAP://" + CommonFunc.GetParentDN(dn);
                    if (!get_SelectOU_obj(parentdn, ref grp_list , ref dumy, ref msg))
                    {
                        errCountUp();
                        errEntryAdd(dn);
                        errLogAdd(msg_title, "OUへアクセスできません[" + msg + "]", parentdn, "");
                        return;
                    }
                    if (grp_list.Count == 0)
                    {
                        LogAdd(msg_title, "OU内にグループアカウントがありません", dn, "");
                        return;
                    }
                    GRPEdit_exec(dnstr, grp_list);
                }
            }
            return;
        }

        /// <summary>
        /// Opens the given path and, for each list that is not null, clears it and fills it from a
        /// one-level search of that object's children. Groups are collected by samAccountName, the
        /// form the inherited join and remove methods look up in the cache. Accounts are collected
        /// by full path. Returns false only when the path cannot be opened, with msg set by
        /// de_exists_getObj.
        /// </summary>
        private bool get_SelectOU_obj(string ouStr,
            ref System.Collections.ArrayList grp_obj_list,
            ref System.Collections.ArrayList usr_obj_list,
            ref string msg)
        {
            DirectoryEntry ou;

            if (!de_exists_getObj(ouStr, ref msg, out ou))
            {
                return false;
            }

            if (grp_obj_list != null)
            {
                grp_obj_list.Clear();
                string oCstr = "(objectCategory=group)";

                DirectorySearcher oSearcher;
                oSearcher = new DirectorySearcher(ou);
                oSearcher.Filter = "(&" + oCstr + ")";
                // A non-zero page size makes the search page through all results instead of
                // stopping at the server's per-query limit.
                oSearcher.PageSize = 1000;
                oSearcher.CacheResults = true;
                // OneLevel limits the search to direct children, so groups and accounts in sub-OUs
                // are not included.
                oSearcher.SearchScope = SearchScope.OneLevel;

                SearchResultCollection RES;
                RES = oSearcher.FindAll();

                foreach (SearchResult R in RES)
                {
                    grp_obj_list.Add(R.Properties["samaccountname"][0].ToString());
                }
                RES.Dispose();
                oSearcher.Dispose();
            }

            if (usr_obj_list != null)
            {
                usr_obj_list.Clear();
                string oCstr = "(objectCategory=user)";
                if (edit_mode >= 10)
                {
                    oCstr = "(objectCategory=computer)";
                }

                DirectorySearcher oSearcher;
                oSearcher = new DirectorySearcher(ou);
                oSearcher.Filter = "(&" + oCstr + ")";
                oSearcher.PageSize = 1000;
                oSearcher.CacheResults = true;
                oSearcher.SearchScope = SearchScope.OneLevel;

                SearchResultCollection RES;
                RES = oSearcher.FindAll();

                foreach (SearchResult R in RES)
                {
                    // The full LDAP path is kept because the edit methods open the account by
                    // path.
                    string dn = R.Path;
                    usr_obj_list.Add(dn);
                }
                RES.Dispose();
                oSearcher.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Runs the inherited join, remove or replace for one account and turns its result into
        /// counts. 0 is logged as success with the group names in msg. 1 (the account could not be
        /// opened) and 2 (some groups failed) record the account in the error-entry list and raise
        /// the error count.
        /// </summary>
        private void GRPEdit_exec(string user_dn, System.Collections.ArrayList grp_array)
        {
            byte rt = 0;

            string msg = "";

            switch (edit_mode)
            {
                case 0: 
                case 10: 
                    rt = usr_join_grp(user_dn, grp_array, ref msg); 
                    break;
                case 1:
                case 11: 
                    rt = usr_remove_grp(user_dn, grp_array, ref msg); 
                    break;
                case 2:
                case 12: 
                    rt = usr_write_grp(user_dn, grp_array, ref msg); 
                    break;
            }

            switch (rt)
            {
                case 0://[正常終了]
                case 10:
                    LogAdd(msg_title, "正常終了しました", user_dn, msg);
                    sucCountUp();
                    break;
                case 1:
                case 11:
                    errEntryAdd(user_dn);
                    errCountUp();
                    break;
                case 2:
                case 12:
                    errEntryAdd(user_dn);
                    errCountUp();
                    break;
            }
        }
    }
}
