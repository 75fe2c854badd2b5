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
    }
}
