/*
 * Static helpers that read user properties from a DirectoryEntry as strings and turn WinNT account
 * paths into short display names. The flag getters each test one bit of the UserFlags integer and
 * return "True" or "False". GetSID rebuilds the S-1-... text form from the binary objectSid.
 * TranslateWinNTAccount tries the local-user, NT AUTHORITY and slash-free rules in that order and
 * otherwise swaps / for \.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ADW
{
	//基礎情報取得
	static class winntdumpProc
	{
		public static string GetDescription(DirectoryEntry ChildObj)
		{
            return ChildObj.InvokeGet("Description").ToString();
		}

        //SID取得
        public static string GetSID(DirectoryEntry ChildObj)
        {
            // byte array to SID string            
            byte[] byteSID = (byte[])ChildObj.Properties["objectSid"][0];
            // Binary layout: byte 0 revision, byte 1 sub-authority count, bytes 2 to 7 a
            // big-endian 48-bit authority, then one 4-byte value per sub-authority. E.g. 01 02 00
            // 00 00 00 00 05 20 00 00 00 20 02 00 00 gives S-1-5-32-544.
            ulong revision = byteSID[0];
            ulong idAuthorities = 0;

            for (uint count = 2; count <= 7; count++)
                idAuthorities = idAuthorities * 256 + byteSID[count];


            string strSID = "S-" + revision.ToString() + "-" + idAuthorities.ToString();
            ulong subauthCount = byteSID[1];
            ulong index1;
            ulong Rid;

            // index1 runs 8, 12, ... up to 4 * count + 4, one step per sub-authority; with count 2
            // it reads offsets 8 and 12.
            for (index1 = 8; index1 <= 4 * subauthCount + 4; index1 = index1 + 4)
            {
                Rid = 0;

                // Bytes are combined from index1 + 3 down to index1 because each sub-authority is
                // stored little-endian.
                Rid = Rid * 256 + byteSID[index1 + 3];
                Rid = Rid * 256 + byteSID[index1 + 2];
                Rid = Rid * 256 + byteSID[index1 + 1];
                Rid = Rid * 256 + byteSID[index1 + 0];

                strSID = strSID + "-" + Rid.ToString();

            }

            return strSID;
        }
        /*
         * ユーザオブジェクト内の共通プロパティ取得
         */
		public static string GetFullname(DirectoryEntry ChildObj)
		{
			return ChildObj.InvokeGet("FullName").ToString();
		}

        //ユーザオブジェクト内の特殊プロパティ取得
        public static string GetPASSWORD_EXPIRED(DirectoryEntry ChildObj)
        {
            int flag = 0;
            // UserFlags must hold a boxed int or the cast throws; any nonzero masked result counts
            // as set.
            flag = (int)ChildObj.Properties["UserFlags"].Value & 0x800000;
            if (flag == 0)
            {
                return "False";
            }
            return "True";
        }

        public static string GetPASSWD_CANT_CHANGE(DirectoryEntry ChildObj)
        {
            int flag = 0;
            flag = (int)ChildObj.Properties["UserFlags"].Value & 64;
            if (flag == 0)
            {
                return "False";
            }
            return "True";
        }

        public static string GetDONT_EXPIRE_PASSWD(DirectoryEntry ChildObj)
        {
            int flag = 0;
            // Same pattern as the getters above, with the mask taken from AdsiEdit.UFValue.
            flag = (int)ChildObj.Properties["UserFlags"].Value & (int)AdsiEdit.UFValue.uf_dont_expire_passwd;
            if (flag == 0)
            {
                return "False";
            }
            return "True";
        }

        public static string GetACCOUNTDISABLE(DirectoryEntry ChildObj)
        {
            int flag = 0;
            flag = (int)ChildObj.Properties["UserFlags"].Value & (int)AdsiEdit.UFValue.uf_account_disable;
            if (flag == 0)
            {
                return "False";
            }
            return "True";
        }

        public static string GetLOCKOUTE(DirectoryEntry ChildObj)
        {
            int flag = 0;
            flag = (int)ChildObj.Properties["UserFlags"].Value & (int)AdsiEdit.UFValue.uf_lockout;
            if (flag == 0)
            {
                return "False";
            }
            return "True";
        }

        #region // WinNTアカウントのバス変換を行う。
        public static string TranslateWinNTAccount(string NTPath, string l_servername)
        {
            string ret_name = "";
            // After DeleteLDAP, with l_servername SERVER1: SERVER1/taro gives taro, NT
            // AUTHORITY/SYSTEM gives SYSTEM, a slash-free string returns unchanged, and CORP/jiro
            // falls through to CORP\jiro.
            string tmp_str = CommonFunc.DeleteLDAP(NTPath);
            if (WinNT_isLocalUser(tmp_str, l_servername, out ret_name))
                return ret_name;

            if (WinNT_isNTAuthority(tmp_str, out ret_name))
                return ret_name;

            if (WinNT_isSID(tmp_str, out ret_name))
                return ret_name;

            return tmp_str.Replace('/', '\\');
        }

        /*
         「//ネットワーク名//ユーザ名」
          となっており、ネットワーク名がl_servernameと同じならNTPath文字列を
          加工し返す
         */
        private static bool WinNT_isLocalUser(string NTPath, string l_servername, out string value)
        {
            // The appended / makes the match end at a whole name segment, so SRV does not match
            // SRV2/x.
            l_servername = l_servername.ToLower() + "/";
            string tmp_str = NTPath.ToLower();

            //ローカルユーザは「ネットワーク名/ユーザ名」
            if (tmp_str.IndexOf(l_servername, 0) == 0)
            {
                value = NTPath.Remove(0, l_servername.Length);
                return true;
            }

            //グローバルユーザは「Builtin/ネットワーク名/ユーザ名」
            if (CommonFunc_R.CountChar(tmp_str, '/') == 2)
            {
                // With exactly two slashes, e.g. DOMAIN/SERVER1/taro, /server1/ is found at 6 and
                // 6 + 8 + 1 = 15 characters are removed, leaving taro.
                int idx = tmp_str.IndexOf("/" + l_servername);
                if (idx >= 0)
                {
                    value = NTPath.Remove(0, idx + l_servername.Length + 1);
                    return true;
                }
            }

            value = null;
            return false;
        }

        private static bool WinNT_isNTAuthority(string NTPath, out string value)
        {
            string wntLocalUser = "nt authority/";
            string tmp_str = NTPath.ToLower();

            // Prefix match ignores case, but the rest keeps its original casing.
            if (tmp_str.IndexOf(wntLocalUser, 0) == 0)
            {
                value = NTPath.Remove(0, wntLocalUser.Length);
                return true;
            }

            value = null;
            return false;
        }

        private static bool WinNT_isSID(string NTPath, out string value)
        {
            string wntLocalUser = "/";

            // Any string without a slash qualifies, whatever its form, and is returned unchanged.
            if (NTPath.IndexOf(wntLocalUser) == -1)
            {
                value = NTPath;
                return true;
            }

            value = null;
            return false;
        }
        #endregion
	}
}
