/*
 * Checks against the DC that GetRootDSE gives the test domain, and that autoSelectListBox lists
 * top-level OUs as LDAP paths, including a Japanese name and a name with an escaped comma, while
 * leaving out Domain Controllers.
 */
using ADW;
using Xunit;

namespace ADW.Tests
{
    // ドメインの取得と最上位 OU の自動選択 (DC に対して)
    public class DirectoryTests
    {
        [Fact]
        public void GetRootDSE_and_autoSelectListBox_list_top_OUs_without_Domain_Controllers()
        {
            Assert.Equal(Dc.Domain, CommonFunc_Directory.GetRootDSE());
            string a = Dc.NewOu("ADWAuto営業");
            string b = Dc.NewOu("ADWAuto\\,Sub");
            try
            {
                TStringList l = new TStringList();
                Assert.True(CommonFunc_Directory.autoSelectListBox(ref l));
                Assert.Contains("LDAP://" + a, l.Strings);
                Assert.Contains("LDAP://" + b, l.Strings);
                Assert.DoesNotContain(l.Strings, s => s.ToLower().Contains("domain controllers"));
            }
            finally
            {
                Dc.DeleteTree(a);
                Dc.DeleteTree(b);
            }
        }
    }
}
