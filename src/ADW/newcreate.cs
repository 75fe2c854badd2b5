/*
 * Creates Active Directory user, group or computer objects in bulk from a ListView whose item text
 * is each target DN. exec loads the parameter INI, uses Set_msgTitle to prepare the editor that
 * matches AdsClass, and translates the column labels into attribute keys. For each row,
 * Make_Param_ini fills the inherited param_ini section before Create_Object checks that the object
 * is absent and its parent is a container. Create_Object_proc then dispatches to a type-specific
 * routine, which commits the mandatory attributes first and applies the remaining INI keys through
 * the editor's paramSet. Successes and failures are counted, failing rows are logged as CSV, and
 * the loop stops early when AbortCheck reports true.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using AdsiEdit;
using System.DirectoryServices;

namespace ADW
{
    class newcreate : edit_pare
    {
        /// <summary>
        /// Number of parameter columns. Set_JParam_to_EParam converts exactly this many entries of
        /// the param array.
        /// </summary>
        public int max_item = preview.get_max_item_static();
        /// <summary>
        /// Selects the kind of object to create. It must be user_Md, group_Md or pc_Md for
        /// Set_msgTitle to prepare an editor, and it is also passed to ADTypejudge, so the values
        /// double as schema class names.
        /// </summary>
        public string AdsClass = user_Md;
        /// <summary>
        /// Only the editor that matches AdsClass is constructed, anew on each exec.
        /// </summary>
        private UserObjEdit editUsr;
        private GrpInfoObjEdit editGrp;
        private PcObjEdit editPc;

        public static string user_Md = "user";
        public static string group_Md = "group";
        public static string pc_Md = "computer";
        private string msg_title = "ユーザ作成";
        // ユーザ作成プロトコル

        private void abortFunc()
        {
            LogAdd("ユーザ作成", "中止されました", "", "");
        }

        /// <summary>
        /// Builds the editor for AdsClass and hands it the current param_ini and the log delegates.
        /// It copies the param_ini reference, so it must run after exec has loaded param_ini.
        /// </summary>
        private void Set_msgTitle()
        {
            if (AdsClass == user_Md)
            {
                msg_title = "ユーザ作成";
                editUsr = new UserObjEdit();
                editUsr.param_ini = this.param_ini;
                editUsr.LogAdd = this.LogAdd;
                editUsr.errLogAdd = this.errLogAdd;
            }
            if (AdsClass == group_Md)
            {
                msg_title = "グループ作成";
                editGrp = new GrpInfoObjEdit();
                editGrp.param_ini = this.param_ini;
                editGrp.LogAdd = this.LogAdd;
                editGrp.errLogAdd = this.errLogAdd;
            }
            if (AdsClass == pc_Md)
            {
                msg_title = "コンピュータ作成";
                editPc = new PcObjEdit();
                editPc.param_ini = this.param_ini;
                editPc.LogAdd = this.LogAdd;
                editPc.errLogAdd = this.errLogAdd;
            }
        }

        /// <summary>
        /// Replaces each of the first max_item labels with the internal key found by ParamTableRev
        /// in the section for AdsClass, which falls back to the user section. Slots equal to
        /// preview.non_use become "-".
        /// </summary>
        private void Set_JParam_to_EParam(ref string[] param)
        {
            int accType = AdwParamValue.user_TypeIndex;
            switch (CommonFunc.ADTypejudge(AdsClass))
            {
                case TADTypes.user:
                    accType = AdwParamValue.user_TypeIndex;
                    break;
                case TADTypes.group:
                    accType = AdwParamValue.group_TypeIndex;
                    break;
                case TADTypes.computer:
                    accType = AdwParamValue.pc_TypeIndex;
                    break;
                default:
                    break;
            }
            for (int i = 0; i < max_item; i++)
            {
                if (param[i] == preview.non_use)
                {
                    param[i] = "-";
                    continue;
                }
                param[i] = CommonFunc.ParamTableRev(accType, param[i], paramTable);
            }
        }

        public void exec(System.Windows.Forms.ListView lv, string[] param)
        {
            int i;
            string dp;

            // A fresh MemIniFile is loaded from the base directory on each run.
            param_ini = new MemIniFile(CommonFunc.crd + param_ini_FileName);
            Set_msgTitle();

            // Writes a header line into the error entry list before any failing rows are added.
            errEntryAdd("[" + msg_title + "]");
            Set_JParam_to_EParam(ref param);

            for (i = 0; i < lv.Items.Count; i++)
            {
                // Must run before Create_Object, because every creation routine reads its
                // attributes from param_ini and param_sec.
                Make_Param_ini(lv.Items[i], param);      // Paramを先に作っておかねばならない

                dp = CommonFunc.RemovalQuota(lv.Items[i].Text);
                // A path with no DC= component cannot be resolved to a domain, so the row is
                // counted as an error and written back as CSV without any directory access.
                if (CommonFunc.DCtoDCDN(dp) == "")
                {
                    errCountUp();
                    errLogAdd(this.msg_title, "パスにドメイン名(DC=xxx)が含まれていません", dp, "");
                    errEntryAdd(Rec_to_csv(lv.Items[i]));
                    continue;
                }

                if (Create_Object(dp))
                {
                    sucCountUp();
                    LogAdd(msg_title, "作成成功", dp, "");
                }
                else
                {
                    errCountUp();
                    errEntryAdd(Rec_to_csv(lv.Items[i]));
                }
                // Abort is checked only after a row has been fully processed, so the current
                // object is never left half-handled by the abort itself.
                if (AbortCheck())
                {
                    abortFunc();
                    break;
                }
            }
            LogAdd(msg_title, sucCount().ToString() + "件のアカウント作成に成功しました", "", "");
            if (errCount() > 0) errLogAdd(msg_title, errCount().ToString() + "件のアカウント作成が不完全です", "", "");
        }


        /// <summary>
        /// Checks that the target does not exist, binds its parent, and accepts only container-type
        /// parents before delegating to Create_Object_proc. The parent entry is disposed on every
        /// return path after it is constructed.
        /// </summary>
        private bool Create_Object(string DomainPath)
        {
            string w_str;
            string pp_str;
            string msg_str = "";

            DomainPath = CommonFunc.debug_DomainPath(ref DomainPath);

            pp_str = "";
            // de_exists returns false both when the object is absent and when the domain is
            // unreachable. The message text separates the two cases, so only a true absence lets
            // creation go on.
            if (de_exists(DomainPath, ref msg_str))
            {
                errLogAdd(msg_title, "CNオブジェクトがすでに存在しています", DomainPath, "");
                return false;
            }
            if (msg_str == "ドメインへアクセスできません")
            {
                errLogAdd(msg_title, msg_str, DomainPath, "");
                return false;
            }

            pp_str = "LDAP://" + CommonFunc.GetParentDN(DomainPath);    // 親の取り出し
            pp_str = CommonFunc.debug_DomainPath(ref pp_str);
            DirectoryEntry parent = new DirectoryEntry(pp_str, 
                CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
            try
            {
                // Reading NativeObject forces the bind, so a missing or unreachable parent fails
                // here instead of during Children.Add.
                Object nativeObject = parent.NativeObject;              // パス存在の確認
            }
            catch
            {
                errLogAdd(msg_title, "親オブジェクトが取得できません", DomainPath, "");
                parent.Dispose();
                return false;
            }

            w_str = parent.SchemaClassName;      // 親存在時点でSchemaClassNameを取得しておく
            // Only domainDNS, organizationalUnit, builtinDomain and container parents clear
            // errFlg. Every other class, including unknown, leaves it set and is rejected.
            bool errFlg = true;
            switch (CommonFunc.ADTypejudge(w_str))
            {
                case TADTypes.domaindns:
                    errFlg = false;
                    break;
                case TADTypes.organizationalunit:
                    errFlg = false;
                    break;
                case TADTypes.builtindomain:
                    errFlg = false;
                    break;
                case TADTypes.container:
                    errFlg = false;
                    break;
                case TADTypes.computer:                     // ココから下は許可
                    break;
                case TADTypes.foreignsecurityprincipal:
                    break;
                case TADTypes.infrastructureupdate:
                    break;
                case TADTypes.lostandfound:
                    break;
                case TADTypes.domainpolicy:
                    break;
                case TADTypes.dfsconfiguration:
                    break;
                case TADTypes.ntfrssettings:
                    break;
                case TADTypes.filelinktracking:
                    break;
                case TADTypes.serviceconnectionpoint:
                    break;
                case TADTypes.grouppolicycontainer:
                    break;
                case TADTypes.ridmanager:
                    break;
                case TADTypes.rpccontainer:
                    break;
                case TADTypes.samserver:
                    break;
                case TADTypes.group:
                    break;
                case TADTypes.volume:
                    break;
                case TADTypes.printqueue:
                    break;
                case TADTypes.unknown:
                    break;
            }
            if (errFlg)
                    {
                        errLogAdd(msg_title, "親オブジェクトがコンテナではありません", DomainPath, "");
                        parent.Dispose();
                        return false;
                    }
            if ( ! Create_Object_proc(DomainPath, parent) )
            {
                parent.Dispose();
                return false;
            }
            parent.Dispose();
            return true;
        }

        /// <summary>
        /// Dispatches on AdsClass. The user kind and the container-like kinds all use
        /// Create_UsrObject, group and computer have their own routines, and any other kind leaves
        /// result false.
        /// </summary>
        private bool Create_Object_proc(string DomainPath, DirectoryEntry de_parent)
        {
            bool result = false;
            switch (CommonFunc.ADTypejudge(AdsClass))
            {
                case TADTypes.domaindns:
                    result = Create_UsrObject(DomainPath, de_parent);
                    break;
                case TADTypes.organizationalunit:
                    result = Create_UsrObject(DomainPath, de_parent);
                    break;
                case TADTypes.user:
                    result = Create_UsrObject(DomainPath, de_parent);
                    break;
                case TADTypes.builtindomain:
                    result = Create_UsrObject(DomainPath, de_parent);
                    break;
                case TADTypes.container:
                    result = Create_UsrObject(DomainPath, de_parent);
                    break;
                case TADTypes.group:
                    result = Create_GrpObject(DomainPath, de_parent);
                    break;
                case TADTypes.computer:
                    result = Create_PcObject(DomainPath, de_parent);
                    break;
                case TADTypes.volume:
                    break;
                case TADTypes.printqueue:
                    break;
                case TADTypes.unknown:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Order matters: the entry is created and committed with sAMAccountName first, SetPassword
        /// is then invoked on the stored object, and only after that are the remaining keys
        /// applied. A password failure returns false and leaves the committed account without its
        /// other attributes.
        /// </summary>
        private bool Create_UsrObject(string DomainPath, DirectoryEntry de_parent)
        {
            string left_cn_str;
            string param_key;
            string param_str;
            DirectoryEntry newobj;

            left_cn_str = CommonFunc.GetLeftCN(DomainPath);
            // Children.Add only prepares the entry; nothing is written until CommitChanges.
            newobj = de_parent.Children.Add("CN=" + left_cn_str, "user");

            param_key = "samaccountname";
            param_str = param_ini.ReadString(param_sec, param_key, "");
            if (param_str == "")
            {
                errLogAdd(msg_title, "リストからログオンアカウントが読み取れません", newobj.Path, "");
                return false;
            }
            try
            {
                newobj.Properties[param_key].Value = param_str;
                newobj.CommitChanges();
            }
            catch
            {
                errLogAdd("samaccountname", "アカウント作成に失敗しました。ログオンアカウントが重複している可能性もあります[" + param_str + "]", newobj.Path, "");
                return false;
            }

            try
            {
                param_str = param_ini.ReadString(param_sec, "password", "");
                newobj.Invoke("SetPassword", new Object[] { param_str });
            }
            catch
            {
                errLogAdd("setpassword", "パスワード設定に失敗しました(パスワード要件を満たしていない可能性があります)。他パラメータの設定をスキップします", newobj.Path, "");
                return false;
            }

            bool result = true;
            bool upnRecFlg = false;
            TStringList keysSt = new TStringList();
            // ReadSection returns "key=value" lines. Each line is split at its first '=', so every
            // line must contain one.
            keysSt.Text = param_ini.ReadSection(param_sec);
            for (int i = 0; i < keysSt.Count(); i++)
            {
                param_key = keysSt.Strings[i].Substring(0, keysSt.Strings[i].IndexOf("="));
                param_str = keysSt.Strings[i].Substring(keysSt.Strings[i].IndexOf("=") + 1);
                param_str = CommonFunc.RemovalQuota(param_str);
                // sAMAccountName and the password were applied above, so they are skipped here.
                if ((param_key.ToLower() == "samaccountname") || (param_key.ToLower() == "password"))
                    continue;
                if (param_key.ToLower() == "userprincipalname") upnRecFlg = true;
                if (!editUsr.paramSet(newobj, param_key, param_str, AdwParamValue.user_TypeIndex))
                {
                    // After a failed paramSet, the entry is rebound from DomainPath so that later
                    // keys are applied to a fresh entry. The loop continues, but the overall
                    // result becomes false.
                    newobj = new DirectoryEntry(DomainPath, 
                        CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
                    result = false;
                }
            }

            if (!upnRecFlg)
            {
                param_key = "userPrincipalName";
                param_str = param_ini.ReadString(param_sec, "samaccountname", "") + "@" + CommonFunc.DCtoFQDN(newobj.Path);
                if (!editUsr.paramSet(newobj, param_key, param_str, AdwParamValue.user_TypeIndex))
                {
                    newobj = new DirectoryEntry(DomainPath, 
                        CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
                    errLogAdd("userPrincipalName", "ログオン名[" + param_str  + "]の設定に失敗しました。重複の可能性もあります", newobj.Path, "");
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Group scope and type are validated against the AdwParamValue constants before anything
        /// is created. An empty value is allowed and takes the default.
        /// </summary>
        private bool Create_GrpObject(string DomainPath, DirectoryEntry de_parent)
        {
            string param_str;
            string w_str;
 
            string grp_samaccountname = "samaccountname";
            string grp_groupscope = "groupscope";
            string grp_groupscope_l = AdwParamValue.grpScope_l;
            string grp_groupscope_g = AdwParamValue.grpScope_g;
            string grp_groupscope_u = AdwParamValue.grpScope_u;
            string grp_grouptype = "grouptype";
            string grp_grouptype_s = AdwParamValue.grpType_s;
            string grp_grouptype_m = AdwParamValue.grpType_m;

            w_str = param_ini.ReadString(param_sec, grp_groupscope, "");
            if (w_str != "")
            {
                bool bl = false;
                if (w_str == grp_groupscope_l) bl = true;
                if (w_str == grp_groupscope_g) bl = true;
                if (w_str == grp_groupscope_u) bl = true;
                if (!bl)
                {
                    errLogAdd(msg_title, "「グループの範囲」の指定が正しくありません", DomainPath, "");
                    return false;
                }
            }
            w_str = param_ini.ReadString(param_sec, grp_grouptype, "");
            if (w_str != "")
            {
                bool bl = false;
                if (w_str == grp_grouptype_s) bl = true;
                if (w_str == grp_grouptype_m) bl = true;
                if (!bl)
                {
                    errLogAdd(msg_title, "「グループの種類」の指定が正しくありません", DomainPath, "");
                    return false;
                }
            }

            string left_cn_str = CommonFunc.GetLeftCN(DomainPath);
            DirectoryEntry newobj;
            newobj = de_parent.Children.Add("CN=" + left_cn_str, "group");

            w_str = grp_grouptype;
            param_str = param_ini.ReadString(param_sec, w_str, "");
            // The group is a security group unless grouptype equals grpType_m.
            bool sgstype = true;
            if (param_str == grp_grouptype_m) sgstype = false;

            w_str = grp_groupscope;
            param_str = param_ini.ReadString(param_sec, w_str, "");
            // An empty scope defaults to global.
            if (param_str == "") param_str = grp_groupscope_g;

            try
            {
                // groupType is the scope flag, ORed with the security-enabled flag for security
                // groups. Distribution groups get the scope flag alone.
                if (sgstype)
                {
                    if (param_str == grp_groupscope_g)
                    {
                        newobj.Properties[grp_grouptype].Value =
                                ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_GLOBAL_GROUP
                                | ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_SECURITY_ENABLED;
                    }
                    if (param_str == grp_groupscope_l)
                    {
                        newobj.Properties[grp_grouptype].Value =
                                ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP
                                | ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_SECURITY_ENABLED;
                    }
                    if (param_str == grp_groupscope_u)
                    {
                        newobj.Properties[grp_grouptype].Value =
                                ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_UNIVERSAL_GROUP
                                | ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_SECURITY_ENABLED;
                    }
                }
                else
                {
                    if (param_str == grp_groupscope_g)
                    {
                        newobj.Properties[grp_grouptype].Value =
                                ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_GLOBAL_GROUP;
                    }
                    if (param_str == grp_groupscope_l)
                    {
                        newobj.Properties[grp_grouptype].Value =
                                ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP;
                    }
                    if (param_str == grp_groupscope_u)
                    {
                        newobj.Properties[grp_grouptype].Value =
                                ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_UNIVERSAL_GROUP;
                    }
                }
            }
            catch
            {
                errLogAdd(param_str, "グループの範囲もしくはグループの種類の適用に失敗しました", newobj.Path, "");
                return false;
            }

            w_str = grp_samaccountname;
            param_str = param_ini.ReadString(param_sec, grp_samaccountname, "");
            if (param_str == "")
            {
                // The group's sAMAccountName defaults to its CN value.
                param_str = CommonFunc.GetLeftCN(DomainPath);
            }
            try
            {
                newobj.Properties[w_str].Value = param_str;
                // groupType and sAMAccountName are written together in this first commit.
                newobj.CommitChanges();
            }
            catch
            {
                errLogAdd(grp_samaccountname, "グループ作成に失敗しました。作成したCN名とアカウント名が重複したか、グループの種類・グループの範囲の設定が失敗しました", newobj.Path, "");
                return false;
            }

            bool result = true;
            TStringList paramSt = new TStringList();
            paramSt.Text = param_ini.ReadSection(param_sec);
            for (int i = 0; i < paramSt.Count(); i++)
            {
                w_str = paramSt.Strings[i].Substring(0, paramSt.Strings[i].IndexOf("="));
                param_str = paramSt.Strings[i].Substring(paramSt.Strings[i].IndexOf("=") + 1);
                param_str = CommonFunc.RemovalQuota(param_str);
                // Keys are lowercased before comparison, so the lowercase constants match any
                // casing of the keys already applied.
                if ((w_str.ToLower() == grp_samaccountname) || (w_str.ToLower() == grp_groupscope)
                        || (w_str.ToLower() == grp_grouptype) ) continue;

                if (!editGrp.paramSet(newobj, w_str, param_str, AdwParamValue.group_TypeIndex))
                {
                    newobj = new DirectoryEntry(DomainPath, 
                        CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Derives the computer names and password, creates the entry, and then sets
        /// sAMAccountName, the account-control flags, the password, the disabled state and the
        /// optional managing user, in that order. Any failure in these steps returns false at once.
        /// The remaining INI keys are applied last, in the same way as for users.
        /// </summary>
        private bool Create_PcObject(string DomainPath, DirectoryEntry de_parent)
        {
            string pc_name = "";
            string pc_name_2k = "";
            string pc_pass = "";

            string param_key = "";
            string param_str = "";

            this.make_pcNameParameter(DomainPath, ref pc_name, ref pc_name_2k, ref pc_pass);
            // The length check includes the trailing "$".
            if (pc_name_2k.Length > 16)
            {
                errLogAdd(msg_title, "コンピュータ名(Win2000以前)に使用できる文字数は15文字以下です[" + pc_name_2k + "]", DomainPath, "");
                return false;
            }
            string left_cn_str = CommonFunc.GetLeftCN(DomainPath);
            DirectoryEntry newobj = de_parent.Children.Add("CN=" + left_cn_str, "computer");

            param_key = "samaccountname";
            param_str = pc_name_2k;
            if (!editPc.paramSet(newobj, param_key, param_str, AdwParamValue.pc_TypeIndex))
            {
                errLogAdd(param_key, "コンピュータ名(Win2000以前)の設定に失敗しました。アカウント名が重複している可能性があります[" + param_str + "]", newobj.Path, "");
                return false;
            }

            // Applies the flag combination 4128 given in the error message below.
            if (!editPc.paramSet(newobj, "accountControl", "4128", AdwParamValue.pc_TypeIndex))
            {
                errLogAdd(param_key, "コンピュータアカウントのアカウントフラグ設定に失敗しました[UF_WORKSTATION_TRUST_ACCOUNT+UF_ACCOUNTDISABLE+UF_PASSWD_NOTREQD(4128)]", newobj.Path, "");
                return false;
            }

            param_key = "password";
            if (!editPc.paramSet(newobj, param_key, pc_pass, AdwParamValue.pc_TypeIndex))
            {
                errLogAdd("setpassword", "コンピュータアカウントのパスワードの設定に失敗しました", newobj.Path, "");
                return false;
            }
            
            param_key = "accountdisabled";
            // The disabled state defaults to "false" when the key is absent.
            param_str = param_ini.ReadString(param_sec, "accountdisabled", "false");
            if (!editPc.paramSet(newobj, param_key, param_str, AdwParamValue.pc_TypeIndex))
            {
                errLogAdd("accountdisabled", "コンピュータアカウントの無効に失敗しました", newobj.Path, "");
                return false;
            }

            param_key = "accountuser";
            param_str = param_ini.ReadString(param_sec, "accountuser", "");
            if (param_str != "")
            {
                if (!editPc.paramSet(newobj, param_key, param_str, AdwParamValue.pc_TypeIndex))
                {
                    errLogAdd("accountuser", "コンピュータアカウントの管理アカウントの設定に失敗しました[" + param_str + "]", newobj.Path, "");
                    return false;
                }
            }

            bool result = true;
            TStringList paramSt = new TStringList();
            paramSt.Text = param_ini.ReadSection(param_sec);
            for (int i = 0; i < paramSt.Count(); i++)
            {
                param_key = paramSt.Strings[i].Substring(0, paramSt.Strings[i].IndexOf("="));
                param_str = paramSt.Strings[i].Substring(paramSt.Strings[i].IndexOf("=") + 1);
                param_str = CommonFunc.RemovalQuota(param_str);
                // Skips the keys already applied above and the w2k_account switch, which only
                // affects password derivation.
                if ((param_key.ToLower() == "samaccountname") || (param_key.ToLower() == "password")
                        || (param_key.ToLower() == "accountdisabled") || (param_key.ToLower() == "accountuser")
                        || (param_key.ToLower() == "accountcontrol") || (param_key.ToLower() == "w2k_account"))
                    {
                    continue;
                }

                if (!editPc.paramSet(newobj, param_key, param_str, AdwParamValue.pc_TypeIndex))
                {
                    newobj = new DirectoryEntry(DomainPath,
                        CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// When w2k_account is "true" (case-insensitive), the password is based on the first 15
        /// characters of the CN. For CN "Workstation-Long01" (18 characters), that gives
        /// "workstation-lon$". Otherwise the full lowercased CN plus "$" is used. A non-empty
        /// sAMAccountName in the INI replaces the derived pre-2000 name, with "$" added if missing.
        /// </summary>
        private void make_pcNameParameter(string dn, ref string pc_name, ref string pc_2k_name, ref string pc_pass)
        {
            bool w2k_account_flg;
            string in_teigi;

            in_teigi = param_ini.ReadString(param_sec, "w2k_account", "false");
            if (in_teigi.ToLower() == "true")
            {
                w2k_account_flg = true;
            }
            else
            {
                w2k_account_flg = false;
            }

            this.make_pcName(dn, ref pc_name, ref pc_2k_name);

            string userStr;
            userStr = param_ini.ReadString(param_sec, "samaccountname", "");
            if (userStr!="") 
            {
                if (userStr.Substring(userStr.Length-1,1) != "$") userStr = userStr + "$";
                pc_2k_name = userStr;
            }

            if (w2k_account_flg && (pc_name.Length > 15))
            {
                pc_pass = pc_name.Substring(0, 15).ToLower() + "$";
            }
            else
            {
                pc_pass = pc_name.ToLower() + "$";
            }
        }

        /// <summary>
        /// The pre-2000 name is the CN uppercased, cut to 15 characters, with "$" appended:
        /// "Workstation-Long01" gives "WORKSTATION-LON$".
        /// </summary>
        private void make_pcName(string dn, ref string pc_name, ref string pc_2k_name)
        {
            pc_name = CommonFunc.GetLeftCN(dn);
            pc_2k_name = pc_name.ToUpper();
            if (pc_2k_name.Length <= 15)
            {
                pc_2k_name = pc_2k_name.ToUpper() + "$";
            }
            else
            {
                pc_2k_name = pc_2k_name.Substring(0, 15).ToUpper() + "$";
            }
        }
    }
}
