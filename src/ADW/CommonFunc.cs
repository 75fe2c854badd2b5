/*
 * Static string and settings helpers shared across the program: reading settings from adw.ini,
 * parsing and escaping LDAP distinguished names, splitting CSV-like records, converting between
 * dotted domain names and DC= components, and mapping schema class names to TADTypes. The DN and
 * CSV scanners read one character at a time and track backslash escapes, and for CSV also
 * double-quote state, so separators inside escapes or quotes are skipped. The shared field crd is
 * the base directory for adw.ini and for relative save paths, so it must be set before
 * mainIniReadString or cmdLine_SaveFile_check is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ADW
{
    static class CommonFunc
    {
        public static string adwiniFilename = "adw.ini";
        /// <summary>
        /// Base directory prefix. It is concatenated directly with file names and no separator is
        /// added, so it is expected to end with one.
        /// </summary>
        public static string crd;

        /// <summary>
        /// Opens a new IniFile on crd + "adw.ini" on every call and returns defaultStr when the key
        /// is absent.
        /// </summary>
        public static string mainIniReadString(string section, string key, string defaultStr)
        {
            IniFile adwIni = new IniFile(crd + adwiniFilename);
            return adwIni.ReadString(section, key, defaultStr);
        }

        // コントローラがFQDN記載でテストドメインとして利用しない
        private static bool DomainPathFlg = false;
        // もしくはコントローラ直接ログオン以外ではDC名だけではバインド失敗する
        private static string DCip = "";
        public static string debug_user = null;
        public static string debug_pass = null;
        public static string debug_DomainPath(ref string dp)
        {
            if (DomainPathFlg)
            {
                dp = dp.Replace("//", "//" + DCip + "/");
            }
            return dp;
        }
        public static string debug_DeleteDomainPath(string dp)
        {
            if ( ! DomainPathFlg ) return dp;
            int ipos = dp.IndexOf("://") + 3;
            int dpos = dp.IndexOf("/", ipos);
            if ( dpos == -1 ) return dp;
            dp = dp.Remove(ipos, dpos - ipos + 1);
            return dp;
        }
		// DN区切り(sepaChr)位置を返す(見付からねば-1を返す)
        public static int Get_DNCommaPos(char sepaChr, string DNPath)
        {
            if (DNPath == "") return -1;
            int len = DNPath.Length;
            bool antiEscFlg = false;
            for (int i=0; i<len; i++)
            {
                if (DNPath[i] == sepaChr && !antiEscFlg)
                {
                    return i;
                }
                antiEscFlg = (DNPath[i] == '\\') ? !antiEscFlg : false;
            }
            return -1;
        }

        /// <summary>
        /// Strips unescaped trailing commas one at a time, using Get_DNLastCommaPos to decide
        /// whether the last comma is escaped: "OU=a,," becomes "OU=a", while "a\," is left as it
        /// is.
        /// </summary>
        public static string Remove_LastCommmas(string s)
        {
            while (s != "" && CommonFunc.Get_DNLastCommaPos(',', s) == s.Length-1)
                s = s.Remove(s.Length-1);
            return s;
        }

        /// <summary>
        /// Drops at most one leading and one trailing double quote. A lone "\"" becomes an empty
        /// string.
        /// </summary>
        public static string RemovalQuota(string s)
        {
            if (s != "")
            {
                if (s.Substring(0, 1) == "\"")
                    s = s.Remove(0, 1);
                if (s != "" && s.Substring(s.Length - 1, 1) == "\"")
                    s = s.Remove(s.Length - 1, 1);
            }
            return s;
        }

        /// <summary>
        /// Adds a double quote only on the side that lacks one: "abc" becomes "\"abc\"", a value
        /// already in quotes is unchanged, and an empty string stays empty.
        /// </summary>
        public static string EncloseQuota(string s)
        {
            if (s != "")
            {
                if (s.Substring(0, 1) != "\"")
                    s = "\"" + s;
                if (s.Substring(s.Length - 1, 1) != "\"")
                    s = s + "\"";
            }
            return s;
        }

        /// <summary>
        /// Strips leading and trailing tabs. rec must be non-empty and contain at least one non-tab
        /// character, because Substring on an empty string throws.
        /// </summary>
        public static string RemoveTab(string rec)
        {
            while (rec.Substring(0, 1) == "\t")
                rec = rec.Remove(0, 1);
            while (rec.Substring(rec.Length - 1, 1) == "\t")
                rec = rec.Remove(rec.Length - 1, 1);
            return rec;
        }

		// DNの最後にある区切りの位置を返す(見付からねば-1を返す)
        public static int Get_DNLastCommaPos(char sepaChr, string DNPath)
		// 区切りは後尾から前後2文字が\でない
        {
            if (DNPath == "") return -1;
            int i;
            int len = DNPath.Length;
            for ( i=len-1; i>=0; i--)
            {
                if (DNPath[i]==sepaChr)
                {
                    if (i==0)
                    {
                        return 0;
                    }
                    else if (DNPath[i - 1] != '\\')
                    {
                        return i;
                    }
                    else if (i-1 !=0 && DNPath[i - 2] == '\\')
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of the character just before the first comma that is outside double
        /// quotes and not after a backslash. p grows by one for each earlier character, so "ab,c"
        /// gives 1. Returns -1 when there is no such comma, and also when the comma is at index 0.
        /// The search looks for ',' itself.
        /// </summary>
        public static int Get_CsvFitstCommaPos(char sepaChr, string csv)
        {
            bool flg = false;
            bool antiEscFlg = false;
            string chr = "";
            int p = -1;

            for (int i = 0; i < csv.Length; i++)
            {
                chr = csv.Substring(i, 1);
                if ( chr == "\"") flg = !flg;

                if ((chr != ",") || flg || antiEscFlg)
                {
                    p++;
                }
                else
                {
                    return p;
                }
                if (chr == "\\")
                    antiEscFlg = !antiEscFlg;
                else
                    antiEscFlg = false;
            }
            return -1;
        }

        /// <summary>
        /// Returns the first CSV field with its quotes kept: "ab,c" gives "ab". A string with no
        /// separating comma is returned whole.
        /// </summary>
        public static string Get_CsvFitstStr(char sepaChr, string csv)
        {
            if (csv == "") return "";
            int p = Get_CsvFitstCommaPos(sepaChr, csv);
            if (p == -1) return csv;
            return csv.Substring(0, p+1);
        }

        /// <summary>
        /// Strips the scheme and "://" from an ADsPath, keeping any server segment. The &gt; 0 test
        /// means a string that starts with "://" is left untouched.
        /// </summary>
        public static string DeleteLDAP(string DNPath)
		// LDAPを取り除く
        {
            if (DNPath.IndexOf("://") > 0) DNPath = DNPath.Remove(0, DNPath.IndexOf("://") + 3);
            return DNPath;
        }

        /// <summary>
        /// Splits on commas that are outside double quotes and not after a backslash. Quotes and
        /// backslashes stay inside the pieces. The last piece is always added, so "a," yields "a"
        /// and "", while an empty input yields an empty list. Always returns true.
        /// </summary>
        public static bool DivCommna(string sec, ref TStringList divSt)
        {
            divSt.Clear();
            if (sec == "")
            {
                return true;
            }

            bool flg = false;
            bool antiEscFlg = false;
            string chr = "";
            string chrs = "";
            for (int i=0; i < sec.Length; i++)
            {
                chr = sec.Substring(i,1);
                if ( chr=="\"") flg = !flg;
                if ((!flg) && (chr == ",") && (!antiEscFlg))
                {
                    divSt.Add(chrs);
                    chrs = "";
                    continue;
                }
                if (chr == "\\")
                    antiEscFlg = !antiEscFlg;
                else
                    antiEscFlg = false;
                chrs = chrs + chr;
            }
            divSt.Add(chrs);
            return true;
        }

        /// <summary>
        /// Normalises a domain argument in place. "." is resolved through GetRootDSE, a dotted name
        /// such as "example.com" becomes "DC=example,DC=com", and any other value must already
        /// contain "dc=" (case-insensitive) and is left as it is. On failure, msg holds the reason
        /// and false is returned.
        /// </summary>
        public static bool domainStr_Convert(ref string dc, ref string msg)
        {
            msg = "";
            if ( dc == "." )
            {
                dc = CommonFunc_Directory.GetRootDSE();
                if (dc == "")
                {
                    msg = "ドメインコントローラが見付かりません";
                    return false;
                }
                return true;
            }

            int pos = CommonFunc.Get_DNCommaPos('.', dc);
            if (pos >= 0)
            {
                dc = "DC=" + dc.Replace(".", ",DC=");
                return true;
            }

            string dcu = dc.ToLower();
            if (dcu.IndexOf("dc=")==-1)
            {
                msg = "ドメイン指定文字列が不正です。\"DC=example,DC=com\"か\"example.com\"という形式で指定してください";
                return false;
            }
            return true;
        }

        public static string DCtoFQDN(string DNPath)
        {
            string rec = DNPath.ToLower();
            rec = rec.Remove(0, rec.IndexOf("dc=") + 3);
            rec = rec.Replace(",dc=", ".");
            while (rec.IndexOf('\"')>0)
                rec = rec.Remove(rec.IndexOf('\"'),1);
            return rec;
        }

        public static string DCtoDCDN(string DNPath)
        {
            string dp = DNPath.ToLower();
            if (dp.IndexOf("dc=") == - 1)
            {
                return "";
            }
            dp = "LDAP://" + dp.Substring(dp.IndexOf("dc="));
            return dp;
        }

        public static string MakeSectionNameFromLdap(string dn)
        // ドメイン名を取得
        {
            dn = CommonFunc.DeleteLDAP(dn);
            int j = dn.ToLower().IndexOf("dc=");
            string DomainStr;
            if (j == 0) // "DC="　から始まる場合
            {
                DomainStr = dn;
                dn = "";
            }
            else
            {
                DomainStr = dn.Substring(j);
                dn = dn.Remove(j - 1);
            }

            TStringList wstl = new TStringList();
            string wstr;
            if (dn != "")
            {
                CommonFunc.DivCommna(dn, ref wstl);
                for (int i = 0; i < wstl.Count(); i++)
                {
                    wstr = wstl.Strings[i];   // ここからOU,CNを取る
                    wstr = wstr.Remove(0, 3);
                    wstl.Strings[i] = wstr;
                }
                wstr = "";
                for (int i = wstl.Count() - 1; i >= 0; i--)
                {
                    wstr = wstr + wstl.Strings[i] + ",";
                }
                wstr = wstr.Remove(wstr.Length - 1, 1); // 終端「,」を削除
                // OU=AAA,OU=BBB,CN=CCC (OU=AAA,OU=BBB,CN=CCC内に存在するドメイン名：DCではない)
            }
            else
            {
                wstr = CommonFunc.DCtoFQDN(DomainStr);
            }
            // ドメイン名生成終了
            return wstr;
        }

        /// <summary>
        /// Case-insensitive match of a schema class name to TADTypes. Any unlisted name gives
        /// TADTypes.unknown.
        /// </summary>
        public static TADTypes ADTypejudge(string l_ad_type)
        {
            string lat = l_ad_type.ToLower();
            switch (lat)
            {
                case "domaindns":
                    return TADTypes.domaindns;
                case "organizationalunit":
                    return TADTypes.organizationalunit;
                case "user":
                    return TADTypes.user;
                case "builtindomain":
                    return TADTypes.builtindomain;
                case "container":
                    return TADTypes.container;
                case "computer":
                    return TADTypes.computer;
                case "foreignsecurityprincipal":
                    return TADTypes.foreignsecurityprincipal;
                case "infrastructureupdate":
                    return TADTypes.infrastructureupdate;
                case "lostandfound":
                    return TADTypes.lostandfound;
                case "domainpolicy":
                    return TADTypes.domainpolicy;
                case "dfsconfiguration":
                    return TADTypes.dfsconfiguration;
                case "ntfrssettings":
                    return TADTypes.ntfrssettings;
                case "filelinktracking":
                    return TADTypes.filelinktracking;
                case "serviceconnectionpoint":
                    return TADTypes.serviceconnectionpoint;
                case "grouppolicycontainer":
                    return TADTypes.grouppolicycontainer;
                case "ridmanager":
                    return TADTypes.ridmanager;
                case "rpccontainer":
                    return TADTypes.rpccontainer;
                case "samserver":
                    return TADTypes.samserver;
                case "group":
                    return TADTypes.group;
                case "volume":
                    return TADTypes.volume;
                case "printqueue":
                    return TADTypes.printqueue;
            }
            return TADTypes.unknown;
        }


        /// <summary>
        /// DNPath gets three spaces appended so the DNPath[i + 3] lookahead after a comma stays in
        /// range. Only the first len characters are copied. A comma counts as a DN separator only
        /// when the character three places later is '=', as in ",OU=". Any other comma is escaped,
        /// so "CN=a,b,OU=x" becomes "CN=a\,b,OU=x".
        /// </summary>
        public static string DNPath_comma_to_escComma(string DNPath)
        // DN文字列の「"」「+」「,」を「\\」でエスケープ
        {
            if (DNPath=="") return "";
            int len;
            len = DNPath.Length;
            DNPath = DNPath + "   ";
            bool antiEscFlg = false;
            bool eqFlg = false;

            string rec = "";
            for (int i = 0; i < len; i++)
            {
                switch (DNPath[i])
                {
                    case '"':
                    case '#':
                    case '+':
                    case ';':
                    case '<':
                    case '>':
                        if (!antiEscFlg) rec = rec + "\\";
                        break;
                    case '=':
                        // The first '=' of each RDN is the attribute separator. eqFlg records that
                        // it has been seen, so any later '=' in the same RDN is escaped until a
                        // separator comma resets eqFlg.
                        if (eqFlg)
                        {
                            if (!antiEscFlg) rec = rec + "\\";
                        }
                        else
                            eqFlg = true;
                        break;
                    case ',':		// DN構文区切りのみ後方2文字'='不可
                        if (DNPath[i + 3] == '=')
                            eqFlg = false;
                        else
                        {
                            if (!antiEscFlg) rec = rec + "\\";
                        }
                        break;
                    case '\\':	//複数のエスケープは行わない||エスケープが行われていない
                        if (i < (len - 1))
                        {
                            // A backslash that already precedes a character that can be escaped is
                            // kept as it is. Any other backslash is doubled, unless it is itself
                            // escaped.
                            if ((@"\,#;=+<>""".IndexOf(DNPath[i + 1]) == -1) && (!antiEscFlg))
                                rec = rec + "\\";
                        }
                        else	// "AA\"コードと判別がつかないので回避
                        {
                            if (!antiEscFlg) rec = rec + "\\";
                        }
                        break;
                    default:
                        break;
                }
                rec = rec + DNPath[i];
                antiEscFlg = ((DNPath[i] == '\\') ? !antiEscFlg : false);
            }
            return rec;
        }

        // 文字単位転換（インデックスを使用してパラメータ文字列のパーツを転換）
        public static string ParamTableRev(int TypeIndex, string paramStr, IniFile paramTable)
        {
            string rowStr = "";
            switch (TypeIndex)
            {
                case 0:
                    rowStr = paramTable.ReadString(AdsiEdit.AdwParamValue.user_Sec, paramStr, "");
                    break;
                case 1:
                    rowStr = paramTable.ReadString(AdsiEdit.AdwParamValue.group_Sec, paramStr, "");
                    break;
                case 2:
                    rowStr = paramTable.ReadString(AdsiEdit.AdwParamValue.pc_Sec, paramStr, "");
                    break;
                case 3:
                    rowStr = paramTable.ReadString(AdsiEdit.AdwParamValue.ou_Sec, paramStr, "");
                    break;
            }
            return rowStr;
        }

        /// <summary>
        /// Uses the same TypeIndex mapping as ParamTableRev, but passes the matching *_general
        /// section to ReadValueKey. Any other index gives "".
        /// </summary>
        public static string ParamTablePtr(int TypeIndex, string paramStr, IniFile paramTable)
        {
            string rowStr = "";
            switch (TypeIndex)
            {
                case 0:
                    rowStr = paramTable.ReadValueKey(AdsiEdit.AdwParamValue.user_general, paramStr, false);
                    break;
                case 1:
                    rowStr = paramTable.ReadValueKey(AdsiEdit.AdwParamValue.group_general, paramStr, false);
                    break;
                case 2:
                    rowStr = paramTable.ReadValueKey(AdsiEdit.AdwParamValue.pc_general, paramStr, false);
                    break;
                case 3:
                    rowStr = paramTable.ReadValueKey(AdsiEdit.AdwParamValue.ou_general, paramStr, false);
                    break;
            }
            return rowStr;
        }

        /// <summary>
        /// Strips surrounding quotes, then treats any name without ":\" as relative and prefixes
        /// crd: "out.csv" becomes crd + "out.csv", while "C:\x.csv" is kept.
        /// </summary>
        public static string cmdLine_SaveFile_check(string filename)
        {
            filename = CommonFunc.RemovalQuota(filename);
            if (filename.IndexOf(":\\")==-1)
            {
                     filename = crd + filename;

            }
            return filename;
        }

        /// <summary>
        /// True only if the directory part of filename already exists.
        /// </summary>
        public static bool cmdLine_SaveFileDir_check(string filename)
        {
            filename = System.IO.Path.GetDirectoryName(filename);
            return System.IO.Directory.Exists(filename);
        }

        public static string GetParentDN(string DNPath)
        {
            return DNPath.Substring(CommonFunc.Get_DNCommaPos(',', DNPath) + 1);
        }

        public static string GetLeftCN(string DNPath)
        {
            int pos;
            pos = CommonFunc.Get_DNCommaPos(',', DNPath);
            if (pos > 0) DNPath = DNPath.Substring(0, pos);
            pos = CommonFunc.Get_DNCommaPos('=', DNPath);
            if (pos > 0) DNPath = DNPath.Substring(pos + 1);
            return DNPath;
        }

        /// <summary>
        /// Cuts from two characters before the first '=' up to the first unescaped comma: "x
        /// CN=u,OU=a" gives "CN=u". The input needs an '=' at index 2 or later and a later comma,
        /// since a -1 position makes Remove throw.
        /// </summary>
        public static string get_LeftCNUser(string userStr)
        // ユーザログオンデータ（文字列）から左戦闘のDN構文までを切り出し（CNを取り出して戻す）
        {
            string cnDn = userStr.Remove(0, userStr.IndexOf('=') - 2);
            cnDn = cnDn.Remove((CommonFunc.Get_DNCommaPos(',', cnDn)));
            return cnDn;
        }

        /// <summary>
        /// Returns the two characters before the first '=', such as "CN" or "OU". Returns "" when
        /// there is no '=' or it sits before index 2.
        /// </summary>
        public static string Get_LeftDIT_cn_or_ou(string dn)
        // 左端がCN=ならCN、OU=ならOU
        {
            string dnw = CommonFunc.DeleteLDAP(dn);
            int pos = dnw.IndexOf('=');
            if (pos < 2) return "";
            return dnw.Substring(dnw.IndexOf('=') - 2,2);
        }

        /// <summary>
        /// Maps a dial-in choice index to its label: 0 to "NPS", 1 to "拒否", 2 to "許可". Any other
        /// index gives "".
        /// </summary>
        public static string AllowDialin_TrueFalseNPS(int index)
        {
            if (index == 0)
                return "NPS";
            else if (index == 1)
                return "拒否";
            else if (index == 2)
                return "許可";
            return "";
        }
        
        /// <summary>
        /// Inverse of the int overload: returns 0, 1 or 2 for the same labels, and -1 for anything
        /// else.
        /// </summary>
        public static int AllowDialin_TrueFalseNPS(string param)
        {
            if (param == "NPS")
                return 0;
            else if (param == "拒否")
                return 1;
            else if (param == "許可")
                return 2;
            return -1;
        }
    }
}
