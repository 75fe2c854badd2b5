/*
 * Creates Active Directory user objects during an import and applies their attributes from each
 * user's ini section. exec records whether passwords are generated or fixed, keeps the caller's
 * list, and then runs the inherited import. Create_Account makes the user, commits sAMAccountName,
 * sets the password through ADSI and appends it to that list. It then applies every other section
 * entry through UserObjEdit and, when the section has no userPrincipalName, builds one. Generated
 * passwords come from PasswordGenerate, which draws characters from a rejection-sampled
 * cryptographic random source. The password mode and list are set only by the public exec, so they
 * must be in place before any account is created.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.DirectoryServices;

namespace ADW {
    class import_user : import_obj {

        /// <summary>
        /// Returned by msg_title and used as the source name in error log lines.
        /// </summary>
        private string msg_title_str = "インポート[ユーザ]";
        /// <summary>
        /// Attribute writer shared by every created account; built in Set_msgTitle.
        /// </summary>
        private AdsiEdit.UserObjEdit editUsr;

        /// <summary>
        /// Set by exec: true when the password argument was "random"; otherwise password_str holds
        /// the fixed password.
        /// </summary>
        private bool password_generate_flg;
        private string password_str;
        /// <summary>
        /// The caller's list, kept by reference; each created account appends one CSV line holding
        /// the quoted path, the account name and the password.
        /// </summary>
        private TStringList password_gen_list;

        /// <summary>
        /// Character pools for generated passwords: 23 upper, 25 lower, 6 marks and 8 digits. The
        /// letter and digit pools leave out I, O, Z, l, 0 and 1.
        /// </summary>
        private string password_chr_Upper = "ABCDEFGHJKLMNPQRSTUVWXY";
        private string password_chr_Lower = "abcdefghijkmnopqrstuvwxyz";
        private string password_chr_Mark = "!$@-#?";
        private string password_chr_number = "23456789";

        protected override string msg_title() {
            return msg_title_str;
        }
        /// <summary>
        /// Creates the UserObjEdit and hands it this import's ini and both log delegates, so its
        /// messages go to the same log; also gives lv a new ListView.
        /// </summary>
        protected override void Set_msgTitle() {
            editUsr = new AdsiEdit.UserObjEdit();
            editUsr.param_ini = this.param_ini;
            editUsr.LogAdd = this.LogAdd;
            editUsr.errLogAdd = this.errLogAdd;
            lv = new ListView();
        }

        /// <summary>
        /// "random" (exact, case-sensitive) turns on generation. Any other string becomes the
        /// password for accounts whose section has no password entry. password_st is stored, so
        /// lines added during the run appear in the caller's list.
        /// </summary>
        public int exec(TStringList user_list, string domain,
                         string password,ref TStringList password_st) {
            if (password == "random") {
                password_generate_flg = true;
            } else {
                password_generate_flg = false;
                password_str = password;
            }
            this.password_gen_list = password_st;
            // Runs the inherited import once the password mode is fixed.
            return exec(user_list, domain);
        }

        /// <summary>
        /// Converts parameters using the user type index.
        /// </summary>
        protected override void Set_JParam_to_EParam_interface(ref string[] param) {
            Set_JParam_to_EParam(AdsiEdit.AdwParamValue.user_TypeIndex, ref param);
        }

        /// <summary>
        /// Creates one user under de_parent, named by the leftmost CN of DomainPath. Returns false
        /// at once if sAMAccountName is missing, if the first commit fails, or if setting the
        /// password fails; in the last case the committed object stays in the directory. Later
        /// attribute failures only clear the result, so every remaining entry is still tried.
        /// </summary>
        protected override bool Create_Account(string DomainPath, System.DirectoryServices.DirectoryEntry de_parent) {
            string Name = CommonFunc.GetLeftCN(DomainPath);
            System.DirectoryServices.DirectoryEntry de = de_parent.Children.Add("CN=" + Name, "user");
            string param_name = "samaccountname";
            // sAMAccountName must be written and committed before the object exists in the
            // directory. An empty value here means nothing is committed.
            string param_value = param_ini.ReadString(edit_pare.param_sec, param_name, "");

            if (param_value == "") {
                errLogAdd(msg_title(), "リストからログオンアカウントが読み取れません", de.Path, "");
                return false;
            }

            try {
                de.Properties[param_name].Value = param_value;
                // A failed commit is logged as a possible duplicate logon name.
                de.CommitChanges();
            } catch {
                errLogAdd("samaccountname", "アカウント作成に失敗しました。ログオンアカウントが重複している可能性もあります[" + param_value + "]", de.Path, "");
                return false;
            }

            string pass_str;
            try {
                // A password entry in the section wins over the exec setting. An empty entry falls
                // back to the generated or fixed password.
                pass_str = param_ini.ReadString(edit_pare.param_sec, "password", "");
                if (pass_str == "") {
                    pass_str = GetPassword(DomainPath, password_generate_flg);
                }
                // ADSI SetPassword on the committed object. A value that fails domain policy
                // throws and lands in the catch.
                de.Invoke("SetPassword",new object[] {pass_str});
                // Recorded only after SetPassword succeeds, including passwords taken from the
                // section.
                AddPasswordList(DomainPath, param_value, pass_str);
            } catch {
                errLogAdd("setpassword",
                    "パスワード設定に失敗しました(パスワード要件を満たしていない可能性があります)。他パラメータの設定をスキップします", de.Path, "");
                return false;
            }


            bool account_flg = true;
            bool principalUpdate = false;
            TStringList param_list = new TStringList();
            int param_index;

            // Each section line has the form name=value. The split is at the first '=', so values
            // may themselves contain '='.
            param_list.Text = param_ini.ReadSection(edit_pare.param_sec);
            for (param_index = 0; param_index < param_list.Count(); param_index++) {
                param_name = param_list.Strings[param_index].Substring(0,
                            param_list.Strings[param_index].IndexOf("="));
                param_value = param_list.Strings[param_index].Substring(
                            param_list.Strings[param_index].IndexOf("=") + 1);
                param_value = CommonFunc.RemovalQuota(param_value);

                // Both were already applied above.
                if (param_name.ToLower() == "samaccountname") continue;
                if (param_name.ToLower() == "password") continue;
                // The comparison ignores case; a UPN given in the section suppresses the built one
                // below.
                if (param_name.ToLower() == "userprincipalname") 
                    principalUpdate = true;
                if (!editUsr.paramSet(de, param_name, param_value, AdsiEdit.AdwParamValue.user_TypeIndex)) {
                    // After a failed write, de is replaced by a new entry bound to DomainPath with
                    // CommonFunc's credentials, and the remaining entries are applied to that
                    // entry.
                    de = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass,
                        AuthenticationTypes.Secure);
                    account_flg = false;
                }
            }

            // With no UPN in the section, builds sAMAccountName, then "@", then the name
            // CommonFunc.DCtoFQDN derives from the entry path.
            if(!principalUpdate) {
                param_name = "userPrincipalName";
                param_value = param_ini.ReadString(edit_pare.param_sec, "samaccountname", "")
                    + "@" + CommonFunc.DCtoFQDN(de.Path);
                if (!editUsr.paramSet(de, param_name, param_value, AdsiEdit.AdwParamValue.user_TypeIndex)) {
                    de = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass,
                        AuthenticationTypes.Secure);
                    errLogAdd("userPrincipalName", "ログオン名[" + param_value + "]の設定に失敗しました。重複の可能性もあります", de.Path, "");
                    account_flg = false;
                }
            }

            return account_flg;
            
        }

        private void AddPasswordList(string DomainPath,string accountName,string pass) {
            // Example: DomainPath CN=u1,OU=Staff, account u1 and password Ab3kQm7x give
            // "CN=u1,OU=Staff",u1,Ab3kQm7x; the path is quoted because it contains commas.
            this.password_gen_list.Add("\"" + DomainPath + "\"," + accountName + "," + pass);
        }

        /// <summary>
        /// DomainPath is not used; the flag chooses between generation and the fixed password
        /// stored by exec.
        /// </summary>
        private string GetPassword(string DomainPath, bool password_flg) {
            string pass_str = "";

            if (password_flg) {
                pass_str = PasswordGenerate();
            } else {
                pass_str = password_str;
            }

            return pass_str;
        }

        /// <summary>
        /// Random subclass whose Next(int) draws from the system cryptographic generator. Only this
        /// overload is overridden, and PasswordGenerate only calls this one.
        /// </summary>
        private class CryptoRandom : Random {
            private readonly System.Security.Cryptography.RandomNumberGenerator rng =
                System.Security.Cryptography.RandomNumberGenerator.Create();

            public override int Next(int maxValue) {
                // Bounds of zero or less return 0 instead of throwing.
                if (maxValue <= 0) return 0;
                byte[] buf = new byte[4];
                // Rejection sampling: limit is the largest multiple of maxValue not above
                // uint.MaxValue, so v % maxValue is uniform. For maxValue 6, uint.MaxValue % 6 is
                // 3 and limit is 4294967292, so only the four values 4294967292 to 4294967295 are
                // redrawn.
                uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxValue);
                uint v;
                do {
                    rng.GetBytes(buf);
                    v = BitConverter.ToUInt32(buf, 0);
                } while (v >= limit);
                return (int)(v % (uint)maxValue);
            }
        }

        /// <summary>
        /// Builds an 8-character password: a 3-character prefix in one of four fixed class orders,
        /// then five more characters.
        /// </summary>
        private string PasswordGenerate() {
            Random st_rand;
            int chr_flg;
            string pass_value;

            st_rand = new CryptoRandom();
            // Each prefix pattern covers three of the four classes: lower-upper-mark,
            // upper-lower-digit, lower-digit-upper or upper-digit-lower.
            chr_flg = st_rand.Next(4);

            pass_value = "";
            switch (chr_flg) {
                case 0:
                    pass_value = password_chr_Lower.Substring(st_rand.Next(password_chr_Lower.Length), 1);
                    pass_value += password_chr_Upper.Substring(st_rand.Next(password_chr_Upper.Length), 1);
                    pass_value += password_chr_Mark.Substring(st_rand.Next(password_chr_Mark.Length), 1);
                    break;
                case 1:
                    pass_value = password_chr_Upper.Substring(st_rand.Next(password_chr_Upper.Length), 1);
                    pass_value += password_chr_Lower.Substring(st_rand.Next(password_chr_Lower.Length), 1);
                    pass_value += password_chr_number.Substring(st_rand.Next(password_chr_number.Length), 1);
                    break;
                case 2:
                    pass_value = password_chr_Lower.Substring(st_rand.Next(password_chr_Lower.Length), 1);
                    pass_value += password_chr_number.Substring(st_rand.Next(password_chr_number.Length), 1);
                    pass_value += password_chr_Upper.Substring(st_rand.Next(password_chr_Upper.Length), 1);
                    break;
                case 3:
                    pass_value = password_chr_Upper.Substring(st_rand.Next(password_chr_Upper.Length), 1);
                    pass_value += password_chr_number.Substring(st_rand.Next(password_chr_number.Length), 1);
                    pass_value += password_chr_Lower.Substring(st_rand.Next(password_chr_Lower.Length), 1);
                    break;
            }

            // i runs from 4 through 8, so five characters follow the prefix.
            for (int i = 4; i <= 8; i++) {
                chr_flg = st_rand.Next(4);
                // Drawing 2 (mark) triggers up to two redraws. A mark is therefore picked with
                // probability 1/64, and each other class with 21/64 (16+4+1 over 64).
                if (chr_flg == 2) { chr_flg = st_rand.Next(4); }
                if (chr_flg == 2) { chr_flg = st_rand.Next(4); }
                switch (chr_flg) {
                    case 0:
                        pass_value = pass_value + password_chr_Lower.Substring
                                                (st_rand.Next(password_chr_Lower.Length),1);
                        break;
                    case 1:
                        pass_value = pass_value + password_chr_Upper.Substring
                                                (st_rand.Next(password_chr_Upper.Length), 1);
                        break;
                    case 2:
                        pass_value = pass_value + password_chr_Mark.Substring
                                                (st_rand.Next(password_chr_Mark.Length), 1);
                        break;
                    case 3:
                        pass_value = pass_value + password_chr_number.Substring
                                                (st_rand.Next(password_chr_number.Length), 1);
                        break;
                }
            }
            
            return pass_value;
        }

    }
}
