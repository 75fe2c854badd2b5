/*
 * Applies edits to a computer object in Active Directory through two AdObjEdit overrides.
 * PutInfo_StrExF handles string parameters: the password, the manager, an added access entry, the
 * account control value and a rename. PutInfo_BoolEx sets or clears the disabled bit of
 * userAccountControl. Both catch any exception, log it through errLogAdd and return false.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;

using ADW;

namespace AdsiEdit
{
    class PcObjEdit:AdObjEdit
    {
        protected override bool PutInfo_StrExF(DirectoryEntry AdObj, string param, string value)
        {
            bool res = false;
            // param is lowercased, so matching ignores case. The branches are separate if
            // statements, but their names differ, so at most one runs, and an unknown name returns
            // false without a log entry.
            param = param.ToLower();
            try
            {
                //password
                if (param == "password")
                {
                    // The ADSI SetPassword call is not followed by CommitChanges here.
                    AdObj.Invoke("SetPassword", new Object[] { value });
                    res = true;
                }
                //manager
                if (param == "manager" || param == "managedby")
                {
                    // An empty value clears the attribute by assigning null; otherwise the value
                    // goes through RemovalQuota first. The lowercased param is used as the
                    // attribute name.
                    if (value == "")
                        AdObj.Properties[param].Value = null;
                    else
                        AdObj.Properties[param].Value = ADW.CommonFunc.RemovalQuota(value);
                    AdObj.CommitChanges();
                    res = true;
                }
                //accountuser
                if (param == "accountuser")
                {
                    ActiveDs.IADsSecurityDescriptor ntsd;
                    ActiveDs.IADsAccessControlList acl;
                    ActiveDs.AccessControlEntry ace;

                    // Reads the security descriptor and appends an allow entry for the trustee
                    // named in value, with access mask -1, meaning every bit set, and the inherit
                    // flag. It then writes the descriptor back and commits.
                    ntsd = (ActiveDs.IADsSecurityDescriptor)AdObj.Properties["ntSecurityDescriptor"].Value;

                    acl = (ActiveDs.IADsAccessControlList)ntsd.DiscretionaryAcl;

                    ace = new ActiveDs.AccessControlEntryClass();
                    ace.AccessMask = -1; //フルアクセス
                    ace.AceType = (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED; //許可
                    ace.AceFlags = (int)ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE; //子オブジェクトに継承する

                    ace.Trustee = value;
                    acl.AddAce(ace);

                    ntsd.DiscretionaryAcl = acl;

                    AdObj.Properties["ntSecurityDescriptor"].Value = ntsd;

                    AdObj.CommitChanges();
                    res = true;
                }
                //accountcontrol
                if (param == "accountcontrol")
                {
                    // int.Parse throws on non-numeric text, which the catch turns into false and a
                    // log entry.
                    AdObj.Properties["userAccountControl"].Value = int.Parse(value);
                    AdObj.CommitChanges();
                    res = true;
                }

                // オブジェクト名
                //with LDAP
                if (param == "object_name" )
                {
                    // value becomes the new CN, and t_ldap is the path it would have beside this
                    // object. An object already there blocks the rename only if its sAMAccountName
                    // differs from this object's, so renaming onto itself still proceeds.
                    value = "CN="+value;
                    string t_ldap = "LDAP://" + value + "," + CommonFunc.GetParentDN(AdObj.Path);
                    string msg = "";
                    bool samaccountname_conflict = false;
                    DirectoryEntry de_tgt;
                    if (de_exists_getObj(t_ldap, ref msg, out de_tgt))
                    {
                        string tgt_accountname = de_tgt.Properties["sAMAccountName"].Value.ToString();
                        string this_accountname = AdObj.Properties["sAMAccountName"].Value.ToString();
                        de_tgt.Dispose();
                        if (tgt_accountname != this_accountname)
                            samaccountname_conflict = true;
                    }

                    if (samaccountname_conflict)
                        errLogAdd("オブジェクト名変更", "オブジェクト名はすでに使用されています[" + value + "]", AdObj.Path, "");
                    else
                    {
                        AdObj.Rename(value);
                        AdObj.CommitChanges();
                        res = true;
                    }
                }
            }
            catch
            {
                res = false;
                // For the password parameter the value is left out of the log, so it is not
                // written.
                errLogAdd(param, "設定できませんでした" + (param == "password" ? "" : " [" + value + "]"), AdObj.Path, "");
            }
            return res;
        }

        protected override bool PutInfo_BoolEx(DirectoryEntry AdObj, string param, string value)
        {
            bool res = false;
            try
            {
                // Any value other than true, in any case, counts as false. param is compared as
                // given, not lowercased. Only accountdisabled changes the disable bit and keeps
                // the other flags; other names still reach CommitChanges with nothing changed and
                // return false.
                bool value_b = (value.ToLower() == "true");
                if (param == "accountdisabled")
                {
                    int flg = (int)AdObj.Properties["userAccountControl"].Value;
                    if (value_b)
                        AdObj.Properties["userAccountControl"].Value = flg | (int)UFValue.uf_account_disable;
                    else
                        AdObj.Properties["userAccountControl"].Value = flg & ~(int)UFValue.uf_account_disable;
                    res = true;
                }
                AdObj.CommitChanges();
            }
            catch
            {
                res = false;
                errLogAdd(param, "設定できませんでした [" + value + "]", AdObj.Path, "");
            }
            return res;
        }
    }
}
