/*
 * End-to-end tests of Form2's create and edit features. Each test writes CSV or text input, runs
 * it through the form, then reads the DC through Dc to check the attributes, flags, group types,
 * ACEs and memberships that were written, and the red error rows in the form's log. xUnit makes a
 * new instance for each test, so ADWWrite is recreated empty before every test and deleted
 * afterwards. Most tests add a row whose target is missing, to check that it is logged or skipped
 * and never created.
 */
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Windows.Forms;
using ADW;
using Xunit;

namespace ADW.Tests
{
    // 作成・編集機能：Form2 の組み立てで実行し、DC の結果を確かめる
    public class WriteFeatureTests : System.IDisposable
    {
        readonly string dir, ou;
        readonly Form2 f;

        public WriteFeatureTests()
        {
            dir = TestEnv.Start();
            ou = Dc.NewOu("ADWWrite");
            f = new Form2();
        }

        public void Dispose()
        {
            Dc.DeleteTree(ou);
        }

        string Csv(string name, params string[] lines)
        {
            // Files are written in Shift_JIS with CRLF line ends and a final CRLF.
            string fn = dir + name;
            File.WriteAllText(fn, string.Join("\r\n", lines) + "\r\n", Encoding.GetEncoding("Shift_JIS"));
            return fn;
        }

        void RunCsv(int kind, string fn)
        {
            // The kinds used here are 0 new users, 1 new groups, 2 new computers, 3 user edit, 4
            // computer edit and 5 group edit.
            f.csvKindCombo.SelectedIndex = kind;
            f.csvOpen(fn);
            f.csvEditRun();
        }

        // そのパスのエラー (赤) のログ行があるか
        bool ErrLogged(string mes, string dn)
        {
            // In each log row, cell 1 is the message and cell 2 the ADsPath, and red text marks an
            // error.
            foreach (ListViewItem i in f.logListView.Items)
                if (i.SubItems[1].Text == mes && i.SubItems[2].Text == "LDAP://" + dn && i.ForeColor == Color.Red) return true;
            return false;
        }

        [Fact]
        public void New_users_get_password_UPN_attributes_and_enabled_account()
        {
            // Columns are named by display label or attribute name. The nc_u3 row points under an
            // OU that does not exist, so it must not be created.
            RunCsv(0, Csv("users.csv",
                "#AdsPath,ユーザログオン名(Win2000以前),パスワード,ログオン名,info,accountdisabled,ﾎｰﾑﾃﾞｨﾚｸﾄﾘ",
                "\"LDAP://CN=nc_u1," + ou + "\",nc_u1,Passw0rd!a,nc_u1@example.local,メモ1,false,\\\\srv\\home\\nc_u1",
                "\"LDAP://CN=nc_u3,OU=NoParent," + ou + "\",nc_u3,Passw0rd!c,,,,"));
            Assert.Equal(new[] { "nc_u1@example.local" }, Dc.Values("CN=nc_u1," + ou, "userPrincipalName"));
            Assert.Equal(new[] { "メモ1" }, Dc.Values("CN=nc_u1," + ou, "info"));
            Assert.Equal(new[] { "\\\\srv\\home\\nc_u1" }, Dc.Values("CN=nc_u1," + ou, "homeDirectory"));
            // Bit 2 of userAccountControl is the disabled flag; it must be clear, meaning the
            // account is enabled.
            Assert.Equal(0, int.Parse(Dc.Values("CN=nc_u1," + ou, "userAccountControl")[0]) & 2);
            // A nonzero pwdLastSet shows that a password was set.
            Assert.NotEqual("0", Dc.Values("CN=nc_u1," + ou, "pwdLastSet")[0]);
            Assert.Null(Dc.Values("CN=nc_u3,OU=NoParent," + ou, "cn"));
        }

        [Fact]
        public void New_groups_take_scope_and_type_from_attribute_named_columns()
        {
            Dc.Add("CN=nc_dup," + ou, "group", "sAMAccountName", "nc_dup");
            RunCsv(1, Csv("groups.csv",
                "#AdsPath,sAMAccountName,groupscope,grouptype",
                "\"LDAP://CN=nc_local," + ou + "\",nc_local,ドメインローカルグループ,セキュリティグループ",
                "\"LDAP://CN=nc_univ," + ou + "\",nc_univ,ユニバーサルグループ,配布グループ",
                "\"LDAP://CN=nc_glob," + ou + "\",nc_glob2,グローバルグループ,セキュリティグループ",
                "\"LDAP://CN=nc_dup," + ou + "\",nc_dup,ユニバーサルグループ,セキュリティグループ"));
            // -2147483644 is 0x80000004, the security bit plus domain local. 8 is universal
            // without the security bit, which makes it a distribution group. -2147483646 is
            // 0x80000002, global security.
            Assert.Equal(new[] { "-2147483644" }, Dc.Values("CN=nc_local," + ou, "groupType"));
            Assert.Equal(new[] { "8" }, Dc.Values("CN=nc_univ," + ou, "groupType"));
            // The account name comes from its column (nc_glob2), not from the CN.
            Assert.Equal(new[] { "nc_glob2" }, Dc.Values("CN=nc_glob," + ou, "sAMAccountName"));
            Assert.Equal(new[] { "-2147483646" }, Dc.Values("CN=nc_glob," + ou, "groupType"));
            Assert.True(ErrLogged("CNオブジェクトがすでに存在しています", "CN=nc_dup," + ou));
            // The existing group keeps the global security type it got from Dc.Add, so the
            // duplicate row changed nothing.
            Assert.Equal(new[] { "-2147483646" }, Dc.Values("CN=nc_dup," + ou, "groupType"));
        }

        [Fact]
        public void New_computers_get_account_name_and_account_control()
        {
            RunCsv(2, Csv("pcs.csv",
                "#AdsPath,コンピュータ名(Win2000以前),accountdisabled",
                "\"LDAP://CN=nc_pc1," + ou + "\",,false",
                "\"LDAP://CN=nc_pc2," + ou + "\",ncpc2,true"));
            // An empty name column gives the upper-cased CN plus '$'. A name that is given is kept
            // as typed, plus '$'.
            Assert.Equal(new[] { "NC_PC1$" }, Dc.Values("CN=nc_pc1," + ou, "sAMAccountName"));
            // 4128 is 0x1020 (workstation trust 0x1000 plus password-not-required 0x20). 4130 adds
            // the disabled bit 2.
            Assert.Equal(new[] { "4128" }, Dc.Values("CN=nc_pc1," + ou, "userAccountControl"));
            Assert.Equal(new[] { "ncpc2$" }, Dc.Values("CN=nc_pc2," + ou, "sAMAccountName"));
            Assert.Equal(new[] { "4130" }, Dc.Values("CN=nc_pc2," + ou, "userAccountControl"));
        }

        [Fact]
        public void OU_creation_makes_nested_OUs_in_order_and_skips_existing_ones()
        {
            // Tabs give the depth. The existing ADWWrite is skipped, nest1/nest2 and nest3 are
            // made under it, and "deep" is three tabs under the one-tab nest3, so it is not made.
            f.ouListTextBox.Text = "ADWWrite\r\n\tnest1\r\n\t\tnest2\r\n\tnest3\r\n\t\t\tdeep";
            f.ouDomainTextBox.Text = "example.local";
            f.ouCreateRun();
            Assert.NotNull(Dc.Values("OU=nest2,OU=nest1," + ou, "ou"));
            Assert.NotNull(Dc.Values("OU=nest3," + ou, "ou"));
            Assert.Null(Dc.Values("OU=deep,OU=nest3," + ou, "ou"));
        }

        /// <summary>
        /// Finds an allow or deny ACE for the SID. With Guid.Empty the ACE must be a plain one;
        /// otherwise it must be an object ACE for that object type.
        /// </summary>
        static bool HasAce(string dn, string sid, AceQualifier q, System.Guid objectType)
        {
            foreach (GenericAce a in Dc.Dacl(dn))
            {
                QualifiedAce k = a as QualifiedAce;
                ObjectAce o = a as ObjectAce;
                if (k != null && k.SecurityIdentifier.Value == sid && k.AceQualifier == q
                    && (objectType == System.Guid.Empty ? o == null : o != null && o.ObjectAceType == objectType))
                    return true;
            }
            return false;
        }

        [Fact]
        public void User_list_edit_changes_attributes_flags_ACL_expiry_logon_hours_manager_and_phonetic_name()
        {
            Dc.Add("CN=le_boss," + ou, "user", "sAMAccountName", "le_boss");
            Dc.Add("CN=le_u1," + ou, "user", "sAMAccountName", "le_u1");
            // The row carries info with \N\ for a line break, three flags, an expiry date, a
            // logon-hours spec, the manager DN and the phonetic name. The le_none row targets an
            // object that does not exist.
            RunCsv(3, Csv("edit.csv",
                "#AdsPath,パスワード,info,accountdisabled,パスワードを変更できない,パスワードは無期限,accountexpirationdate,logonHours,manager,msDS-PhoneticDisplayName",
                "\"LDAP://CN=le_u1," + ou + "\",Passw0rd!e,一行目\\N\\二行目,true,true,true,2030/03/31,日0-24/月9-17,\"CN=le_boss," + ou + "\",やまだ",
                "\"LDAP://CN=le_none," + ou + "\",Passw0rd!e,x,,,,,,,"));
            string u = "CN=le_u1," + ou;
            Assert.Equal(new[] { "一行目\r\n二行目" }, Dc.Values(u, "info"));
            int uac = int.Parse(Dc.Values(u, "userAccountControl")[0]);
            Assert.Equal(0x10002, uac & 0x10002);
            // This GUID is the Change Password extended right. "Cannot change password" shows up
            // as an Everyone (S-1-1-0) deny ACE for it.
            System.Guid change = new System.Guid("ab721a53-1e2f-11d0-9819-00aa0040529b");
            Assert.True(HasAce(u, "S-1-1-0", AceQualifier.AccessDenied, change));
            // The expiry 2030/03/31 is stored as the local start of the next day, 2030/04/01, as a
            // FILETIME.
            Assert.Equal(System.DateTime.Parse("2030/04/01").ToFileTime().ToString(), Dc.Values(u, "accountExpires")[0]);
            Assert.NotEmpty(Dc.Values(u, "logonHours"));
            Assert.Equal(new[] { "CN=le_boss," + ou }, Dc.Values(u, "manager"));
            Assert.Equal(new[] { "やまだ" }, Dc.Values(u, "msDS-PhoneticDisplayName"));
            Assert.NotEqual("0", Dc.Values(u, "pwdLastSet")[0]);
            Assert.True(ErrLogged("アクセスできません", "CN=le_none," + ou));
            Assert.Null(Dc.Values("CN=le_none," + ou, "cn"));
            // 対応付けは10列までなので、残りは別の CSV で2人に設定する
            RunCsv(3, Csv("edit2.csv", "#AdsPath,description,displayName,パスワードを変更できない,パスワード",
                "\"LDAP://" + u + "\",営業担当,山田 太郎,false,Passw0rd!f",
                "\"LDAP://CN=le_boss," + ou + "\",部長 {UserName},,,weakpw"));
            // In the second CSV, {UserName} becomes the account name (部長 le_boss), and false for
            // the change-password flag replaces the deny ACE with an allow ACE.
            Assert.Equal(new[] { "営業担当" }, Dc.Values(u, "description"));
            Assert.Equal(new[] { "山田 太郎" }, Dc.Values(u, "displayName"));
            Assert.Equal(new[] { "部長 le_boss" }, Dc.Values("CN=le_boss," + ou, "description"));
            Assert.True(HasAce(u, "S-1-1-0", AceQualifier.AccessAllowed, change));
            Assert.False(HasAce(u, "S-1-1-0", AceQualifier.AccessDenied, change));
            // 要件を満たさないパスワードはエラーになり、ログには出ない
            Assert.True(ErrLogged("設定できませんでした", "CN=le_boss," + ou));
            // The rejected password text must not appear in any log message.
            foreach (ListViewItem i in f.logListView.Items) Assert.DoesNotContain("weakpw", i.SubItems[1].Text);
        }

        [Fact]
        public void Computer_edit_sets_manager_disabled_and_the_managing_account_ACE()
        {
            Dc.Add("CN=pe_admin," + ou, "user", "sAMAccountName", "pe_admin");
            // 4096 is the workstation trust flag alone, so the account starts enabled.
            Dc.Add("CN=pe_pc1," + ou, "computer", "sAMAccountName", "pe_pc1$", "userAccountControl", "4096");
            RunCsv(4, Csv("pcedit.csv",
                "#AdsPath,managedBy,accountdisabled,管理アカウント",
                "\"LDAP://CN=pe_pc1," + ou + "\",\"CN=pe_admin," + ou + "\",true,EXAMPLE\\pe_admin",
                "\"LDAP://CN=pe_none," + ou + "\",,true,"));
            string pc = "CN=pe_pc1," + ou;
            Assert.Equal(new[] { "CN=pe_admin," + ou }, Dc.Values(pc, "managedBy"));
            // 4098 is 4096 plus the disabled bit 2.
            Assert.Equal(4098, int.Parse(Dc.Values(pc, "userAccountControl")[0]));
            // The managing account gets an allow ACE with no object type, found by pe_admin's SID
            // as read from the DC.
            Assert.True(HasAce(pc, Dc.Sid("CN=pe_admin," + ou), AceQualifier.AccessAllowed, System.Guid.Empty));
            Assert.True(ErrLogged("アクセスできません", "CN=pe_none," + ou));
            Assert.Null(Dc.Values("CN=pe_none," + ou, "cn"));
        }

        [Fact]
        public void Group_attribute_edit_changes_scope_type_manager_and_info()
        {
            Dc.Add("CN=ge_boss," + ou, "user", "sAMAccountName", "ge_boss");
            Dc.Add("CN=ge_g1," + ou, "group", "sAMAccountName", "ge_g1");
            RunCsv(5, Csv("grpedit.csv",
                "#AdsPath,グループの範囲,グループの種類,managedBy,info",
                "\"LDAP://CN=ge_g1," + ou + "\",ドメインローカルグループ,配布グループ,\"CN=ge_boss," + ou + "\",説明",
                "\"LDAP://CN=ge_none," + ou + "\",不明な範囲,,,"));
            string g = "CN=ge_g1," + ou;
            // Domain local with no security bit gives 4, a distribution group.
            Assert.Equal(new[] { "4" }, Dc.Values(g, "groupType"));
            Assert.Equal(new[] { "CN=ge_boss," + ou }, Dc.Values(g, "managedBy"));
            Assert.Equal(new[] { "説明" }, Dc.Values(g, "info"));
            Assert.True(ErrLogged("アクセスできません", "CN=ge_none," + ou));
            Assert.Null(Dc.Values("CN=ge_none," + ou, "cn"));
        }

        [Fact]
        public void Group_membership_edit_joins_adds_removes_and_works_per_OU()
        {
            Dc.Add("CN=gm_u1," + ou, "user", "sAMAccountName", "gm_u1");
            Dc.Add("CN=gm_u2," + ou, "user", "sAMAccountName", "gm_u2");
            Dc.Add("CN=gm_g1," + ou, "group", "sAMAccountName", "gm_g1");
            Dc.Add("CN=gm_g2," + ou, "group", "sAMAccountName", "gm_g2");
            string u1 = "CN=gm_u1," + ou, u2 = "CN=gm_u2," + ou, g1 = "CN=gm_g1," + ou, g2 = "CN=gm_g2," + ou;

            // Mode 0 joins groups. In CSV form the account path comes first and then group names;
            // the unknown nosuchgroup does not stop the other two joins.
            f.grpEditModeCombo.SelectedIndex = 0;
            f.grpEditCsvRadio.Checked = true;
            f.grpEditTextBox.Text = "\"LDAP://" + u1 + "\",gm_g1,gm_g2,nosuchgroup";
            f.grpEditRun();
            Assert.Equal(new[] { u1 }, Dc.Values(g1, "member"));
            Assert.Equal(new[] { u1 }, Dc.Values(g2, "member"));

            // Mode 3 with tab form takes a group line followed by tab-indented account names to
            // add to it.
            f.grpEditModeCombo.SelectedIndex = 3;
            f.grpEditTabRadio.Checked = true;
            f.grpEditTextBox.Text = "\"LDAP://" + g1 + "\"\r\n\tgm_u2";
            f.grpEditRun();
            Assert.Equal(2, Dc.Values(g1, "member").Length);

            // Mode 4 removes the listed members, so gm_u1 leaves and gm_u2 stays.
            f.grpEditModeCombo.SelectedIndex = 4;
            f.grpEditTextBox.Text = "\"LDAP://" + g1 + "\"\r\n\tgm_u1";
            f.grpEditRun();
            Assert.Equal(new[] { u2 }, Dc.Values(g1, "member"));

            f.grpEditModeCombo.SelectedIndex = 0;
            // With the OU box ticked the text is an OU path. After this run gm_g2 holds two
            // members where before it held only gm_u1.
            f.grpEditOuCheck.Checked = true;
            f.grpEditTextBox.Text = "LDAP://" + ou;
            f.grpEditRun();
            Assert.Equal(2, Dc.Values(g2, "member").Length);

            // 上書きでは、アカウント名の無いメンバ (連絡先) は残る
            Dc.Add("CN=gm_c1," + ou, "contact");
            // The contact has no sAMAccountName, so it cannot be named in the input.
            Dc.Add("CN=gm_g3," + ou, "group", "sAMAccountName", "gm_g3", "member", "CN=gm_c1," + ou);
            // Mode 5 overwrites: the members become the listed accounts, but the contact stays.
            f.grpEditModeCombo.SelectedIndex = 5;
            f.grpEditOuCheck.Checked = false;
            f.grpEditCsvRadio.Checked = true;
            f.grpEditTextBox.Text = "\"LDAP://CN=gm_g3," + ou + "\",gm_u2";
            f.grpEditRun();
            string[] g3 = Dc.Values("CN=gm_g3," + ou, "member");
            System.Array.Sort(g3);
            Assert.Equal(new[] { "CN=gm_c1," + ou, u2 }, g3);

            // 最初のレコードの途中で中止すると、次のレコード (gm_g2 を空で上書き) は反映しない
            f.grpEditTabRadio.Checked = true;
            // In this two-record input, each group line is followed by a member to set.
            f.grpEditTextBox.Text = "\"LDAP://" + g1 + "\"\r\n\tgm_u1\r\n\"LDAP://" + g2 + "\"\r\n\tgm_u1";
            // A WinForms timer only ticks while messages are pumped. The Sleep makes it due before
            // the run, so Stop is pressed at the first pump inside grpEditRun.
            Timer stop = new Timer();
            stop.Interval = 1;
            stop.Tick += delegate { stop.Stop(); f.stopButton_Click(null, null); };
            stop.Start();
            System.Threading.Thread.Sleep(20);
            f.grpEditRun();
            Assert.Equal(new[] { u1 }, Dc.Values(g1, "member"));
            // gm_g2 keeps both members, so the second record was never applied.
            Assert.Equal(2, Dc.Values(g2, "member").Length);
        }
    }
}
