using System.IO;
using System.Text;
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
            string fn = dir + name;
            File.WriteAllText(fn, string.Join("\r\n", lines) + "\r\n", Encoding.GetEncoding("Shift_JIS"));
            return fn;
        }

        void RunCsv(int kind, string fn)
        {
            f.csvKindCombo.SelectedIndex = kind;
            f.csvOpen(fn);
            f.csvEditRun();
        }

        [Fact]
        public void New_users_get_password_UPN_attributes_and_enabled_account()
        {
            RunCsv(0, Csv("users.csv",
                "#AdsPath,ユーザログオン名(Win2000以前),パスワード,ログオン名,info,accountdisabled,ﾎｰﾑﾃﾞｨﾚｸﾄﾘ",
                "\"LDAP://CN=nc_u1," + ou + "\",nc_u1,Passw0rd!a,nc_u1@example.local,メモ1,false,\\\\srv\\home\\nc_u1",
                "\"LDAP://CN=nc_u2," + ou + "\",nc_u2,Passw0rd!b,,メモ2,false,",
                "\"LDAP://CN=nc_u3,OU=NoParent," + ou + "\",nc_u3,Passw0rd!c,,,,"));
            Assert.Equal(new[] { "nc_u1@example.local" }, Dc.Values("CN=nc_u1," + ou, "userPrincipalName"));
            Assert.Equal(new[] { "メモ2" }, Dc.Values("CN=nc_u2," + ou, "info"));
            Assert.Equal(new[] { "メモ1" }, Dc.Values("CN=nc_u1," + ou, "info"));
            Assert.Equal(new[] { "\\\\srv\\home\\nc_u1" }, Dc.Values("CN=nc_u1," + ou, "homeDirectory"));
            Assert.Equal(0, int.Parse(Dc.Values("CN=nc_u1," + ou, "userAccountControl")[0]) & 2);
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
                "\"LDAP://CN=nc_dup," + ou + "\",nc_dup,グローバルグループ,セキュリティグループ"));
            Assert.Equal(new[] { "-2147483644" }, Dc.Values("CN=nc_local," + ou, "groupType"));
            Assert.Equal(new[] { "8" }, Dc.Values("CN=nc_univ," + ou, "groupType"));
            Assert.Equal(new[] { "nc_glob2" }, Dc.Values("CN=nc_glob," + ou, "sAMAccountName"));
            Assert.Equal(new[] { "-2147483646" }, Dc.Values("CN=nc_glob," + ou, "groupType"));
        }

        [Fact]
        public void New_computers_get_account_name_and_account_control()
        {
            RunCsv(2, Csv("pcs.csv",
                "#AdsPath,コンピュータ名(Win2000以前),accountdisabled",
                "\"LDAP://CN=nc_pc1," + ou + "\",,false",
                "\"LDAP://CN=nc_pc2," + ou + "\",ncpc2,true"));
            Assert.Equal(new[] { "NC_PC1$" }, Dc.Values("CN=nc_pc1," + ou, "sAMAccountName"));
            Assert.Equal(new[] { "4128" }, Dc.Values("CN=nc_pc1," + ou, "userAccountControl"));
            Assert.Equal(new[] { "ncpc2$" }, Dc.Values("CN=nc_pc2," + ou, "sAMAccountName"));
            Assert.Equal(new[] { "4130" }, Dc.Values("CN=nc_pc2," + ou, "userAccountControl"));
        }

        [Fact]
        public void OU_creation_makes_nested_OUs_in_order_and_skips_existing_ones()
        {
            f.ouListTextBox.Text = "ADWWrite\r\n\tnest1\r\n\t\tnest2\r\n\tnest3\r\n\t\t\tdeep";
            f.ouDomainTextBox.Text = "example.local";
            f.ouCreateRun();
            Assert.NotNull(Dc.Values("OU=nest2,OU=nest1," + ou, "ou"));
            Assert.NotNull(Dc.Values("OU=nest3," + ou, "ou"));
            Assert.Null(Dc.Values("OU=deep,OU=nest3," + ou, "ou"));
        }
    }
}
