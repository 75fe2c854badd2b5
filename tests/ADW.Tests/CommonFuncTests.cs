/*
 * Unit tests for the CSV and DN string rules in CommonFunc and for MemIniFile; none of these tests
 * touches the directory. The DN cases trace how a backslash escapes the next character, so that
 * only unescaped commas split a path.
 */
using System.IO;
using System.Text;
using ADW;
using Xunit;

namespace ADW.Tests
{
    // CSV と DN の規則
    public class CommonFuncTests
    {
        [Fact]
        public void DivCommna_splits_outside_quotes_and_escapes()
        {
            TStringList l = new TStringList();
            // Splitting happens only at commas that are outside double quotes and not escaped. The
            // quoted ADsPath stays one item with its quotes, "b\,c" keeps its backslash, and the
            // empty field and the trailing comma each give "", so the result has five items.
            CommonFunc.DivCommna("\"LDAP://OU=a,DC=x\",b\\,c,,d,", ref l);
            Assert.Equal(new[] { "\"LDAP://OU=a,DC=x\"", "b\\,c", "", "d", "" }, l.Strings.ToArray());
        }

        [Fact]
        public void DN_comma_positions_skip_escaped_commas()
        {
            Assert.Equal(7, CommonFunc.Get_DNCommaPos(',', "OU=a\\,b,OU=c"));
            // The text here is OU=a\\\,,OU=c. The first two backslashes pair up and the third
            // escapes the comma at index 7, so the first real comma is at index 8.
            Assert.Equal(8, CommonFunc.Get_DNCommaPos(',', "OU=a\\\\\\,,OU=c"));
            Assert.Equal(-1, CommonFunc.Get_DNCommaPos(',', ""));
            // In OU=a,OU=b\,c the comma at index 10 is escaped, so the last real comma is the one
            // at index 4.
            Assert.Equal(4, CommonFunc.Get_DNLastCommaPos(',', "OU=a,OU=b\\,c"));
            // In OU=a\\,OU=b the double backslash is an escaped backslash, so the comma at index 6
            // still counts.
            Assert.Equal(6, CommonFunc.Get_DNLastCommaPos(',', "OU=a\\\\,OU=b"));
            Assert.Equal(-1, CommonFunc.Get_DNLastCommaPos(',', "OU=a\\,b"));
        }

        [Fact]
        public void DNPath_comma_to_escComma_escapes_value_commas_only()
        {
            // Commas inside a value (the "b" here has no "=") are escaped, and so is '+'. A comma
            // that is already escaped is left as it is.
            Assert.Equal("OU=a\\,b,OU=c,DC=x", CommonFunc.DNPath_comma_to_escComma("OU=a,b,OU=c,DC=x"));
            Assert.Equal("CN=a\\+b,DC=x", CommonFunc.DNPath_comma_to_escComma("CN=a+b,DC=x"));
            Assert.Equal("OU=a\\,b,DC=x", CommonFunc.DNPath_comma_to_escComma("OU=a\\,b,DC=x"));
        }

        [Fact]
        public void MakeSectionNameFromLdap_gives_fqdn_or_rdn_values_from_the_top()
        {
            // A domain-only path gives its DC values joined by dots and lower-cased. An OU path
            // gives its OU values from the top down, and the DC parts are dropped.
            Assert.Equal("example.local", CommonFunc.MakeSectionNameFromLdap("LDAP://DC=Example,DC=local"));
            Assert.Equal("Sales,Tokyo", CommonFunc.MakeSectionNameFromLdap("LDAP://OU=Tokyo,OU=Sales,DC=example,DC=local"));
        }

        [Fact]
        public void domainStr_Convert_accepts_fqdn_and_dn_and_rejects_others()
        {
            string dc = "example.local", msg = null;
            // The string is rewritten in place through ref. A dotted FQDN becomes DC components, a
            // DN passes unchanged, and a single label fails with a message in msg.
            Assert.True(CommonFunc.domainStr_Convert(ref dc, ref msg));
            Assert.Equal("DC=example,DC=local", dc);
            dc = "DC=example,DC=local";
            Assert.True(CommonFunc.domainStr_Convert(ref dc, ref msg));
            Assert.Equal("DC=example,DC=local", dc);
            dc = "example";
            Assert.False(CommonFunc.domainStr_Convert(ref dc, ref msg));
            Assert.StartsWith("ドメイン指定文字列が不正です", msg);
        }

        [Fact]
        public void MemIniFile_round_trips_japanese_in_Shift_JIS()
        {
            string fn = Path.Combine(Path.GetTempPath(), "adw_memini_test.ini");
            // The file is deleted first so that the constructor starts from no file.
            File.Delete(fn);
            MemIniFile ini = new MemIniFile(fn);
            ini.WriteString("user_general", "表示名", "displayName");
            ini.UpdateFile();
            // The file is read back as Shift_JIS to prove that the Japanese key was stored in that
            // encoding.
            Assert.Contains("表示名=displayName", File.ReadAllText(fn, Encoding.GetEncoding("Shift_JIS")));

            MemIniFile back = new MemIniFile(fn);
            // Section names match without regard to case: the value was written under user_general
            // and is read under USER_GENERAL.
            Assert.Equal("displayName", back.ReadString("USER_GENERAL", "表示名", ""));
            File.Delete(fn);
        }
    }
}
