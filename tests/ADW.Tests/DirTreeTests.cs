/*
 * UI-level tests of OU browsing. One test loads an OU built on the DC through Form2 and checks the
 * listed objects, the child tree nodes and the dncache entries. The other drives adThread directly
 * on a path that does not exist. Both pump Application.DoEvents, because loading finishes through
 * the form's timer and a worker thread rather than inside the call.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ADW;
using Xunit;

namespace ADW.Tests
{
    // ディレクトリ参照：Form2 と同じ呼び方で OU を読む
    public class DirTreeTests
    {
        static List<string> Listed(Form2 f, TreeNode node, int filter)
        {
            // Filter 0 lists every type and filter 3 lists only computers, as the asserts below
            // show.
            f.filterComboBox.SelectedIndex = filter;
            // dirTreeRun returns before loading is done, so the next line pumps messages until the
            // form's timer switches off.
            f.dirTreeRun(node);
            while (f.dirTreeTimer.Enabled) Application.DoEvents();
            List<string> l = new List<string>();
            foreach (ListViewItem i in f.vListViewItems) l.Add(i.Text);
            l.Sort();
            return l;
        }

        [Fact]
        public void Browsing_an_OU_lists_sub_OUs_in_the_tree_and_filtered_objects_and_writes_the_cache()
        {
            TestEnv.Start();
            string ou = Dc.NewOu("ADWTree");
            try
            {
                Dc.Add("OU=Sub," + ou, "organizationalUnit");
                Dc.Add("CN=tree_u1," + ou, "user", "sAMAccountName", "tree_u1");
                Dc.Add("CN=tree_g1," + ou, "group", "sAMAccountName", "tree_g1");
                Dc.Add("CN=tree_pc1," + ou, "computer", "sAMAccountName", "tree_pc1$");
                Form2 f = new Form2();
                TreeNode node = f.ouTreeView.Nodes[0].Nodes.Add("OU=ADWTree");

                Assert.Equal(new[] { "tree_g1", "tree_pc1", "tree_u1" }, Listed(f, node, 0));
                // Only the sub-OU becomes a tree child; the user, group and computer go to the
                // list.
                Assert.Single(node.Nodes);
                Assert.Equal("OU=Sub", node.Nodes[0].Text);
                // The cache section is the OU's name, each key is an object's name, and each value
                // is its class in lower case.
                Assert.Equal("user", Form2.dncache.ReadString("ADWTree", "tree_u1", ""));
                Assert.Equal("organizationalunit", Form2.dncache.ReadString("ADWTree", "Sub", ""));

                Assert.Equal(new[] { "tree_pc1" }, Listed(f, node, 3));
                // Loading the same node again with another filter leaves one child node, not two.
                Assert.Single(node.Nodes);
            }
            finally
            {
                Dc.DeleteTree(ou);
            }
        }

        [Fact]
        public void A_load_that_cannot_list_its_path_ends_as_aborted_with_the_reason_in_the_status_bar()
        {
            TestEnv.Start();
            TreeView tree = new TreeView();
            StatusStrip bar = new StatusStrip();
            // Two status items are needed because the test reads the reason from the second one.
            bar.Items.Add("");
            bar.Items.Add("");
            adThread t = new adThread();
            t.ouList = tree;
            t.cnList = new ListView();
            t.selectObjBar = bar;
            t.vListViewItems = new System.Collections.ArrayList();
            t.pre = tree.Nodes.Add("OU=ADWNoSuch");
            t.adThreadCall("LDAP://OU=ADWNoSuch," + Dc.Domain);
            // The loop waits until the thread has been told to stop and has stopped. It gives up
            // after 10 seconds, so a hang fails the asserts instead of blocking the run.
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            while ((!t.Terminate || t.ThreadRunning) && sw.ElapsedMilliseconds < 10000) Application.DoEvents();
            Assert.True(t.Terminate);
            Assert.False(t.ThreadRunning);
            Assert.NotEqual("", bar.Items[1].Text);
        }
    }
}
