using System.IO;
using System.Text;
using System.Windows.Forms;
using ADW;
using Xunit;

namespace ADW.Tests
{
    // ドメインエクスポートとインポート：OU ツリーを書き出し、消して、読み戻す
    public class ExportImportTests
    {
        [Fact]
        public void Exported_OU_tree_comes_back_with_users_groups_computers_and_memberships()
        {
            // dir ends with a separator, so dir + "exp0" is a folder inside it.
            string dir = TestEnv.Start();
            string ou = Dc.NewOu("ADWExp");
            try
            {
                Dc.Add("OU=Sub," + ou, "organizationalUnit");
                Dc.Add("CN=ex_u1," + ou, "user", "sAMAccountName", "ex_u1", "homeDirectory", "\\\\srv\\home\\ex_u1",
                    "description", "営業部員", "displayName", "輸出 一郎");
                Dc.Add("CN=ex_u2,OU=Sub," + ou, "user", "sAMAccountName", "ex_u2");
                Dc.Add("CN=ex_pc1,OU=Sub," + ou, "computer", "sAMAccountName", "EX_PC1$", "description", "受付PC");
                Dc.Add("CN=ex_g1," + ou, "group", "sAMAccountName", "ex_g1", "description", "営業グループ",
                    "member", "CN=ex_u1," + ou);
                // -2147483644 is 4 with the top bit set. A non-default scope checks that groupType
                // survives the round trip.
                Dc.Add("CN=ex_g2,OU=Sub," + ou, "group", "sAMAccountName", "ex_g2", "groupType", "-2147483644",
                    "member", "CN=ex_u2,OU=Sub," + ou);
                // 親の開けない CN だけを書き出しても、警告で続行すれば空の ou.dat が残る
                Form2 f0 = new Form2();
                // The parent OU of this CN does not exist.
                f0.exportSelectList.Items.Add("LDAP://CN=ex_none,OU=ADWExpNone," + Dc.Domain);
                // Only the OU list is exported, so ou.dat is the only file checked.
                f0.exportUserCheck.Checked = f0.exportGroupCheck.Checked = f0.exportPcCheck.Checked = f0.exportMemberCheck.Checked = false;
                f0.exportFolderText.Text = dir + "exp0";
                Directory.CreateDirectory(dir + "exp0");
                // exportRun shows the warning modally. Polling every 100 ms, the timer finds that
                // dialog and closes it with OK so the run goes on.
                Timer ok = new Timer();
                ok.Interval = 100;
                ok.Tick += delegate { foreach (Form w in Application.OpenForms) if (w is exp_imp_warningDlg) { ok.Stop(); w.DialogResult = DialogResult.OK; return; } };
                ok.Start();
                f0.exportRun();
                ok.Stop();
                Assert.Equal(0, new FileInfo(Path.Combine(dir + "exp0", "ou.dat")).Length);

                Form2 f = new Form2();
                string folder = dir + "exp";
                Directory.CreateDirectory(folder);
                f.exportSelectList.Items.Add("LDAP://" + ou);
                f.exportFolderText.Text = folder;
                f.exportRun();
                // The second argument names the missing file in the failure message.
                foreach (string dat in new[] { "ou.dat", "user.dat", "group.dat", "computer.dat", "groupmember.dat" })
                    Assert.True(File.Exists(Path.Combine(folder, dat)), dat);

                // 見出しより列の多い行も取り込める
                Encoding sjis = Encoding.GetEncoding("Shift_JIS");
                string[] users = File.ReadAllLines(Path.Combine(folder, "user.dat"), sjis);
                // Adds one cell beyond the header to the last row.
                users[users.Length - 1] += ",余分";
                File.WriteAllLines(Path.Combine(folder, "user.dat"), users, sjis);

                // The tree is removed so the import has to recreate every object.
                Dc.DeleteTree(ou);
                // Opening adw.exp ticks every section it lists.
                f.importOpen(Path.Combine(folder, "adw.exp"));
                Assert.True(f.importOuCheck.Checked && f.importUserCheck.Checked && f.importGroupCheck.Checked
                    && f.importPcCheck.Checked && f.importMemberCheck.Checked);
                // Keeps going past errors so one failure does not hide the rest.
                f.importContinueCheck.Checked = true;
                f.importRun();

                Assert.NotNull(Dc.Values("OU=Sub," + ou, "ou"));
                Assert.Equal(new[] { "ex_u2" }, Dc.Values("CN=ex_u2,OU=Sub," + ou, "sAMAccountName"));
                Assert.Equal(new[] { "\\\\srv\\home\\ex_u1" }, Dc.Values("CN=ex_u1," + ou, "homeDirectory"));
                Assert.Equal(new[] { "営業部員" }, Dc.Values("CN=ex_u1," + ou, "description"));
                Assert.Equal(new[] { "輸出 一郎" }, Dc.Values("CN=ex_u1," + ou, "displayName"));
                Assert.Equal(new[] { "受付PC" }, Dc.Values("CN=ex_pc1,OU=Sub," + ou, "description"));
                Assert.Equal(new[] { "営業グループ" }, Dc.Values("CN=ex_g1," + ou, "description"));
                Assert.Equal(new[] { "EX_PC1$" }, Dc.Values("CN=ex_pc1,OU=Sub," + ou, "sAMAccountName"));
                Assert.Equal(new[] { "-2147483644" }, Dc.Values("CN=ex_g2,OU=Sub," + ou, "groupType"));
                Assert.Equal(new[] { "CN=ex_u1," + ou }, Dc.Values("CN=ex_g1," + ou, "member"));
                Assert.Equal(new[] { "CN=ex_u2,OU=Sub," + ou }, Dc.Values("CN=ex_g2,OU=Sub," + ou, "member"));
                // Imported users are listed here with a password column. Only the header, path and
                // account name are checked, not the password.
                string pw = File.ReadAllText(Path.Combine(folder, "import_user_password1.csv"), sjis);
                Assert.StartsWith("#AdsPath,ユーザログオン名(Win2000以前),パスワード", pw);
                Assert.Contains("\"LDAP://CN=ex_u1," + ou + "\",ex_u1,", pw);
            }
            finally
            {
                Dc.DeleteTree(ou);
            }
        }

        [Fact]
        public void OU_import_reports_a_skipped_level_as_an_error()
        {
            string dir = TestEnv.Start();
            string folder = dir + "bad";
            Directory.CreateDirectory(folder);
            // The level is the count of leading tabs, and "Skip" jumps from one tab to three.
            File.WriteAllText(Path.Combine(folder, "adw.exp"), "[general]\r\ndomain=example.local\r\n[ou]\r\n1=ou.dat\r\n");
            File.WriteAllText(Path.Combine(folder, "ou.dat"), "example.local\r\n\tADWImpBad\r\n\t\t\tSkip\r\n");
            try
            {
                Form2 f = new Form2();
                f.importOpen(Path.Combine(folder, "adw.exp"));
                f.importContinueCheck.Checked = true;
                f.importRun();
                // With continue ticked, the valid OU before the bad line is still created.
                Assert.NotNull(Dc.Values("OU=ADWImpBad," + Dc.Domain, "ou"));
                System.Windows.Forms.ListViewItem e = null;
                foreach (System.Windows.Forms.ListViewItem i in f.logListView.Items)
                    if (i.SubItems[1].Text == "連続したタブが見つかりました") e = i;
                // e stays null if the message never appears, and the test then fails here.
                Assert.Equal(System.Drawing.Color.Red, e.ForeColor);
            }
            finally
            {
                Dc.DeleteTree("OU=ADWImpBad," + Dc.Domain);
            }
        }
    }
}
