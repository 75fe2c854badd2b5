/*
 * End-to-end tests of Form2's read features. Each test fills the form's inputs as a user would,
 * runs the feature and checks the ListView rows, and in some cases also the saved file or
 * param.ini. xUnit makes a new instance for each test, so the constructor rebuilds the ADWRead
 * tree on the DC and a fresh Form2 every time, and Dispose deletes the tree.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ADW;
using Xunit;

namespace ADW.Tests
{
    // 読み取り機能：Form2 の実行と同じ組み立てで、テストが DC に作ったオブジェクトを読む
    public class ReadFeatureTests : System.IDisposable
    {
        readonly string dir, ou;
        readonly Form2 f;
        // 下位32ビットの最上位ビットが立った時刻 (2024/01/18 6:20 JST)
        const long Logon = 133500000000000000;

        public ReadFeatureTests()
        {
            dir = TestEnv.Start();
            ou = Dc.NewOu("ADWRead");
            Dc.Add("OU=A," + ou, "organizationalUnit");
            Dc.Add("OU=B," + ou, "organizationalUnit");
            Dc.Add("OU=Tokyo,OU=A," + ou, "organizationalUnit");
            Dc.Add("OU=Tokyo,OU=B," + ou, "organizationalUnit");
            // Attributes are passed as name/value pairs. lastLogon and lastLogonTimestamp both get
            // the raw Logon number as text.
            Dc.Add("CN=read_u1,OU=A," + ou, "user", "sAMAccountName", "read_u1", "description", "説明1",
                "lastLogon", Logon.ToString(), "lastLogonTimestamp", Logon.ToString());
            Dc.Add("CN=read_u2,OU=B," + ou, "user", "sAMAccountName", "read_u2");
            Dc.Add("CN=read_pc1,OU=A," + ou, "computer", "sAMAccountName", "read_pc1$");
            // The group's account name read_g1 differs from its CN read_grp, so the asserts show
            // which of the two names a feature prints.
            Dc.Add("CN=read_grp," + ou, "group", "sAMAccountName", "read_g1",
                "member", "CN=read_u1,OU=A," + ou);
            f = new Form2();
        }

        public void Dispose()
        {
            Dc.DeleteTree(ou);
        }

        /// <summary>
        /// Every cell is followed by '|', so an item with cells "a" and "b" becomes "a|b|".
        /// </summary>
        static List<string> Rows(ListView lv)
        {
            List<string> l = new List<string>();
            foreach (ListViewItem i in lv.Items)
            {
                StringBuilder b = new StringBuilder();
                foreach (ListViewItem.ListViewSubItem s in i.SubItems) b.Append(s.Text).Append('|');
                l.Add(b.ToString());
            }
            return l;
        }

        [Fact]
        public void List_output_in_DN_mode_lists_the_included_types_and_saves_Shift_JIS()
        {
            f.dumpSelectList.Items.Add("LDAP://" + ou);
            // Mode 0 is the DN mode. With group, computer and OU unticked, only the two users
            // remain.
            f.dumpModeCombo.SelectedIndex = 0;
            f.dumpGroupCheck.Checked = f.dumpPcCheck.Checked = f.dumpOuCheck.Checked = false;
            f.addumpRun();
            List<string> users = Rows(f.dumpListView).FindAll(r => r.StartsWith("user"));
            users.Sort();
            Assert.Equal(new[] { "user|LDAP://CN=read_u1,OU=A," + ou + "|read_u1|", "user|LDAP://CN=read_u2,OU=B," + ou + "|read_u2|" }, users);
            Assert.DoesNotContain(Rows(f.dumpListView), r => r.StartsWith("group") || r.StartsWith("computer"));

            // The saved CSV is Shift_JIS with a '#' header line, and the ADsPath is quoted because
            // it contains commas.
            addump.SaveToFile(dir + "dump.csv", f.dumpListView);
            string text = File.ReadAllText(dir + "dump.csv", Encoding.GetEncoding("Shift_JIS"));
            Assert.StartsWith("#タイプ,ADsPath,アカウント名", text);
            Assert.Contains("\"LDAP://CN=read_u1,OU=A," + ou + "\",read_u1", text);
        }

        [Fact]
        public void List_output_in_tree_mode_keeps_same_named_OUs_under_each_parent()
        {
            f.dumpSelectList.Items.Add("LDAP://OU=Tokyo,OU=A," + ou);
            f.dumpSelectList.Items.Add("LDAP://OU=Tokyo,OU=B," + ou);
            // Mode 3 is the tree mode with the type column off. Depth is shown by empty leading
            // cells, so A is at "||A|" and each Tokyo row sits one cell deeper right after its own
            // parent.
            f.dumpModeCombo.SelectedIndex = 3;
            f.dumpTypeCheck.Checked = false;
            f.addumpRun();
            List<string> rows = Rows(f.dumpListView);
            int a = rows.FindIndex(r => r.StartsWith("||A|"));
            int b = rows.FindIndex(r => r.StartsWith("||B|"));
            Assert.True(a >= 0 && b > a);
            Assert.StartsWith("|||Tokyo|", rows[a + 1]);
            Assert.StartsWith("|||Tokyo|", rows[b + 1]);
        }

        [Fact]
        public void Information_collection_writes_ticked_attributes_per_type_and_keeps_ticks_in_param_ini()
        {
            f.infoSelectList.Items.Add("LDAP://OU=A," + ou);
            TabPage userPage = f.infoReadMenuTab.TabPages[0];
            // In the first tab (user attributes), each checkbox in the group boxes is ticked only
            // when its text is one of these four names.
            foreach (Control g in userPage.Controls)
                if (g is GroupBox)
                    foreach (Control c in g.Controls)
                        ((CheckBox)c).Checked = c.Text == "ユーザログオン名(Win2000以前)" || c.Text == "accountdisabled"
                            || c.Text == "lastlogin" || c.Text == "lastLogonTimestamp";
            ((ComboBox)userPage.Controls[0]).SelectedIndex = 2;
            // Choice 2 in the page's first combo box is expected back in param.ini as
            // user_option/mainkey.
            f.infoReadRun();
            List<string> rows = Rows(f.infoReadListView);
            Assert.Equal("#ユーザ|", rows[0].Substring(0, 5));
            Assert.Contains(rows, r => r.StartsWith("#アカウント名|"));
            // The expected time is FromFileTime of the full 64-bit Logon, formatted by
            // DateTime.ToString. Both logon columns must show it.
            string logon = System.DateTime.FromFileTime(Logon).ToString();
            Assert.Contains(rows, r => r.StartsWith("read_u1|") && r.Contains("True|") && r.Contains("|" + logon + "|" + logon + "|"));
            IniFile param = new IniFile(dir + "param.ini");
            // Each tick is kept as "1" under user_general, keyed by the lower-cased attribute
            // name.
            Assert.Equal("1", param.ReadString("user_general", "samaccountname", ""));
            Assert.Equal(2, param.ReadInteger("user_option", "mainkey", 0));
        }

        [Fact]
        public void Group_information_lists_groups_of_an_account_and_members_of_a_group()
        {
            f.grpSelectList.Items.Add("LDAP://OU=A," + ou);
            // Join mode lists the groups of each account. CSV puts them on one row, so read_u1's
            // row holds its primary group Domain Users and then read_g1.
            f.grpJoinRadio.Checked = true;
            f.grpCsvRadio.Checked = true;
            f.grpInfoReadRun();
            List<string> rows = Rows(f.grpInfoListView);
            Assert.Equal("#オブジェクト(AdsPath)|所属グループ(アカウント名)|", rows[0]);
            Assert.Contains("LDAP://CN=read_u1,OU=A," + ou + "|Domain Users|read_g1|", rows);

            f.grpSelectList.Items.Clear();
            f.grpSelectList.Items.Add("LDAP://CN=read_grp," + ou);
            f.grpMemberRadio.Checked = true;
            f.grpCsvRadio.Checked = true;
            // Member mode with key 1 names each member by its container name, so the member shows
            // as read_u1.
            f.grpElementKeyCombo.SelectedIndex = 1;
            f.grpInfoReadRun();
            rows = Rows(f.grpInfoListView);
            Assert.Equal("#グループ(AdsPath)|メンバ(コンテナ名)|", rows[0]);
            Assert.Contains("LDAP://CN=read_grp," + ou + "|read_u1|", rows);
        }

        [Fact]
        public void Existence_check_leaves_only_missing_paths()
        {
            // There are three lines: an existing unquoted path, a missing quoted path and a
            // comment line. Only the line that found its object is removed, and the other lines
            // keep their quotes and order.
            f.existsTextBox.Text = "LDAP://CN=read_u1,OU=A," + ou + "\r\n\"LDAP://CN=nobody,OU=A," + ou + "\"\r\n#comment";
            f.existsCheckRun();
            Assert.Equal("\"LDAP://CN=nobody,OU=A," + ou + "\"\r\n#comment", f.existsTextBox.Text);
        }

        [Fact]
        public void Server_local_dump_lists_users_with_flags_and_needs_a_server_name()
        {
            // With no server name nothing runs, so no columns are added.
            f.ntServerText.Text = "";
            f.winNTDumpRun();
            Assert.Empty(f.winNTdumpListView.Columns);

            f.ntServerText.Text = "localhost";
            f.winNTDumpRun();
            List<string> rows = Rows(f.winNTdumpListView);
            Assert.Equal("#localhostダンプ|", rows[0]);
            // The dump shows a user row with name, description and a domain SID that starts with
            // S-1-5-21-.
            Assert.Contains(rows, r => r.StartsWith("User|read_u1|説明1|S-1-5-21-"));
            Assert.Contains(rows, r => r.StartsWith("Group|read_g1|"));

            // Mode 1 lists each group followed by its members, with the member written as
            // DOMAIN\name in the third cell.
            f.ntModeCombo.SelectedIndex = 1;
            f.winNTDumpRun();
            rows = Rows(f.winNTdumpListView);
            int g = rows.IndexOf("Group|read_g1|");
            Assert.True(g > 0);
            Assert.Equal("User||EXAMPLE\\read_u1|", rows[g + 1]);
        }
    }
}
