/*
 * Reads account attributes from a directory entry and turns them into codes, flags or display
 * strings. Each public method takes a DirectoryEntry already bound by the caller and reads one
 * attribute, either directly or through ADSI's InvokeGet. Absent or sentinel values become fixed
 * Japanese texts, and every method that returns a date or time string turns any exception into
 * that same text. Logon hours take three steps: LogonHoursParamGet unpacks the 21-byte bitmap into
 * a 7x24 grid through LogonHoursFlgSet, and LogonHourStrMake renders the grid as hour ranges per
 * day. The userParameters blob is parsed by GetUserParameters, which uses GetPropValueValue and
 * HexToInt to turn hex text into raw bytes; no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.DirectoryServices;
using ActiveDs;

using System.IO;

namespace ADW
{
    static class infoReadObjProc
    {
        /// <summary>
        /// Bit values of the CtxCfgFlags1 entry inside userParameters. GetUserParameters casts the
        /// decoded 32-bit number straight to this type, so bits with no named member are kept in
        /// the value.
        /// </summary>
        enum CtxCfgFlags1 : uint
        {
            Undefined1 = 0x0000000,
            Undefined2 = 0x0000001,
            Undefined3 = 0x0000002,
            DisableCam = 0x0000004,
            WallpaperDisabled = 0x0000008,
            DisableExe = 0x0000010,
            DisableClip = 0x0000020,
            DisableLpt = 0x0000040,
            DisableCcm = 0x0000080,
            DisableCdm = 0x0000100,
            DisableCpm = 0x0000200,
            UseDefaultGina = 0x0000400,
            HomeDirectoryMapRoot = 0x0000800,
            DisableEncryption = 0x0001000,
            ForceClientLptDef = 0x0002000,
            AutoClientLpts = 0x0004000,
            AutoClientDrives = 0x0008000,
            LogonDisabled = 0x0010000,
            ReconnectSame = 0x0020000,
            ResetBroken = 0x0040000,
            PromptForPassword = 0x0080000,
            InheritSecurity = 0x0100000,
            InheritAutoClient = 0x0200000,
            InheritMaxIdleTime = 0x0400000,
            InheritMaxdisconnectionTime = 0x0800000,
            InheritMaxsessionTime = 0x1000000,
            InheritShadow = 0x2000000,
            InheritCallbackNumber = 0x4000000,
            InheritCallback = 0x8000000,
            Undefined4 = 0x10000000,
            Undefined5 = 0x20000000,
            Undefined6 = 0x40000000,
            Undefined7 = 0x80000000,
        }

        /// <summary>
        /// Values of the CtxShadow entry: a single setting from 0 to 4, not combinable bits. A
        /// decoded number outside that range is still stored unchanged by the cast.
        /// </summary>
        enum CtxShadow : uint
        {
            Disable = 0x00000000,
            EnableInputNotify = 0x000000001,
            EnableInputNoNotify = 0x000000002,
            EnableNoInputNotify = 0x000000003,
            EnableNoInputNoNotify = 0x000000004,
        }

        /// <summary>
        /// Holds the entries decoded from userParameters. Every number field is nullable and every
        /// string starts null, so an entry missing from the blob stays null instead of reading as
        /// zero or empty text.
        /// </summary>
        class UserParameters
        {
            public uint? CtxCfgPresent { get; set; }
            public CtxCfgFlags1? CtxCfgFlags1 { get; set; }
            public uint? CtxCallBack { get; set; }
            public uint? CtxKeyboardLayout { get; set; }
            public byte? CtxMinEncryptionLevel { get; set; }
            public uint? CtxNwLogonServer { get; set; }
            public string CtxWfHomeDir { get; set; }
            public string CtxWfHomeDirDrive { get; set; }
            public string CtxInitialProgram { get; set; }
            public uint? CtxMaxConnectionTime { get; set; }
            public uint? CtxMaxDisconnectionTime { get; set; }
            public uint? CtxMaxIdleTime { get; set; }
            public string CtxWfProfilePath { get; set; }
            public CtxShadow? CtxShadow { get; set; }
            public string CtxWorkDirectory { get; set; }
            public string CtxCallbackNumber { get; set; }
        }

        /// <summary>
        /// Treats two values as "never set": a date that formats as 1970/01/01, and a date-time
        /// that formats as 1601/01/01 9:00:00. Both tests compare formatted strings, so they match
        /// only when the current culture writes dates as year/month/day with slashes and times as
        /// H:mm:ss.
        /// </summary>
        private static Boolean NonExpireDateFlg ( DateTime expire_date )
        {
            if ( ( expire_date.ToShortDateString() == "1970/01/01" ) || ( expire_date.ToString() == "1601/01/01 9:00:00" ) )
                return true;
            return false;
        }

        /// <summary>
        /// Converts the first binary value of objectSid into its S-1-... string form. A missing
        /// attribute makes the index throw, and nothing here catches it.
        /// </summary>
        public static string GetAccountToSID(DirectoryEntry AdObj)
        {
            System.Security.Principal.SecurityIdentifier sid = new System.Security.Principal.SecurityIdentifier(
     AdObj.Properties["objectSid"][0] as byte[], 0);

            return sid.Value;
        }

        /// <summary>
        /// Maps msNPAllowDialin to a three-way code: 0 when the attribute is absent, 2 when it
        /// equals true, and 1 for any other value, such as false.
        /// </summary>
        public static int Get_AllowDialin_Propertie(DirectoryEntry AdObj)
        {
            int bAllow = -1;    ///    ＤＩＡＬ＿ＩＮ権限
            if (AdObj.Properties["msNPAllowDialin"].Value == null)
            {
                bAllow = 0;
            }
            else if (AdObj.Properties["msNPAllowDialin"].Value.Equals(true))
            {
                bAllow = 2;
            }
            else
            {
                bAllow = 1;
            }
            return bAllow;
        }

        /// <summary>
        /// Masks userAccountControl with the disable bit from AdsiEdit.UFValue; any nonzero result
        /// means disabled. The unboxing cast to int throws if the attribute is absent (Value is
        /// null) or holds another type.
        /// </summary>
        public static bool Get_AccountDisabled(DirectoryEntry AdObj)
        {
            int flags = ( int )AdObj.Properties["userAccountControl"].Value & ( int )AdsiEdit.UFValue.uf_account_disable;
            if ( flags == 0 )
                return false;
            return true;
        }

        /// <summary>
        /// Asks the ADSI provider for IsAccountLocked through InvokeGet, so the answer comes from
        /// the provider and not from a stored attribute. COM failures propagate to the caller.
        /// </summary>
        public static bool Get_isAccountLock(DirectoryEntry AdObj)
        {
            return Convert.ToBoolean(AdObj.InvokeGet("IsAccountLocked"));
        }

        /// <summary>
        /// Same mask test as Get_AccountDisabled, using the password-never-expires bit instead.
        /// </summary>
        public static bool Get_ads_uf_dont_expire_passwd(DirectoryEntry AdObj)
        {
            int flags = ( int )AdObj.Properties["userAccountControl"].Value & ( int )AdsiEdit.UFValue.uf_dont_expire_passwd;
            if ( flags == 0 )
                return false;
            return true;
        }

        /// <summary>
        /// Answers true when the object's DACL holds an access-denied object ACE for the GUID below
        /// whose trustee is either everyone or nt authority\self. One such ACE is enough; allow
        /// ACEs for the same GUID are not weighed against it.
        /// </summary>
        public static bool Get_User_Cant_Change_Password(DirectoryEntry AdObj)
        {
            ActiveDs.IADsSecurityDescriptor SecurDesctipt =
                ( ActiveDs.IADsSecurityDescriptor )AdObj.Properties["ntSecurityDescriptor"].Value;
            ActiveDs.IADsAccessControlList DACL = ( ActiveDs.IADsAccessControlList )SecurDesctipt.DiscretionaryAcl;

            Boolean guid_flg_E = false;
            Boolean guid_flg_S = false;


            foreach ( ActiveDs.IADsAccessControlEntry ace in DACL )
            {

                // ObjectType is null on ACEs that are not object-specific, hence the null check
                // before ToLower. The GUID and trustee are both lowered so stored casing does not
                // matter, but the trustee must match these exact English names.
                if ( ace.ObjectType != null && ( ace.ObjectType.ToLower() == @"{ab721a53-1e2f-11d0-9819-00aa0040529b}" ) )
                {
                    if ( ( ace.Trustee.ToLower() == @"everyone" ) && ( ace.AceType == ( int )ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED_OBJECT ) )
                        guid_flg_E = true;

                    if ( ( ace.Trustee.ToLower() == @"nt authority\self" ) && ( ace.AceType == ( int )ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED_OBJECT ) )
                        guid_flg_S = true;
                }
            }

            if ( guid_flg_E || guid_flg_S )
                return true;

            return false;
        }


        /// <summary>
        /// Returns a status code, not a bool: 1 when the server hosts a global catalog, 0 when it
        /// does not, 2 when rootDSE cannot be read, and 3 when the NTDS settings object or its
        /// options cannot be read. Both binds pass null user and password with secure
        /// authentication, so the caller's current credentials are used.
        /// </summary>
        public static int GetGlobalCatalogServer(string serverName)
        {
            DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + serverName +
                "/rootDSE", null, null,
                AuthenticationTypes.Secure);

            string dsServiceDN;
            try
            {
                // dsServiceName is the DN of the server's NTDS settings object, which holds the
                // options attribute read below. If this read throws, the catch returns before
                // dsServiceDN is ever used.
                dsServiceDN = rootDSE.Properties[
                    "dsServiceName"].Value.ToString();


            }
            catch
            {
                //IADsOpenDSObjectでエラーが発生
                return 2;
            }
            finally
            {
                // Runs even on the early return from the catch, so the rootDSE binding is released
                // on every path.
                rootDSE.Dispose();
            }

            DirectoryEntry dseNtds = null;
            string option;
            try
            {
                // Verify if the directory server hosts the global catalog.
                dseNtds = new DirectoryEntry("LDAP://" +
                    serverName + "/" + dsServiceDN, null, null,
                    AuthenticationTypes.Secure);

                // A null options value throws on ToString and lands in the catch as code 3.
                // Example: options "4" gives 4 & 1 = 0, so code 0.
                option = dseNtds.Properties["options"].Value.ToString();
                // Bit 1 (IS_GC) marks a global catalog, whatever other bits are set.
                if ((Convert.ToInt32(option) & 1) == 1)
                {
                    // Return true if the server
                    // is hosting the global catalog.
                    return 1;
                }
                else
                {
                    // Return false if the server isn't hosting
                    // the global catalog.
                    return 0;
                }
            }
            catch
            {
                return 3;
            }
            finally
            {
                // dseNtds is still null if building the entry threw, hence the check before
                // Dispose.
                if (dseNtds != null) dseNtds.Dispose();
            }
        }


        /// <summary>
        /// Returns the account expiry as a short date. It returns なし when the value is a sentinel
        /// from NonExpireDateFlg, or when any step throws, such as InvokeGet failing or the value
        /// not converting to DateTime.
        /// </summary>
        public static string Get_Account_ExpiresDate(DirectoryEntry AdObj)
        {
            try
            {
                DateTime account_ex = Convert.ToDateTime(AdObj.InvokeGet("AccountExpirationDate"));
                if (NonExpireDateFlg(account_ex))
                    return "なし";

                // The one-day shift comes after the sentinel test, so sentinel values are never
                // shifted into ordinary dates.
                account_ex = account_ex.AddDays(-1);    //ADのデータは１日後の翌日戻ってきてしまう。
                return account_ex.ToShortDateString();
            }
            catch
            {
                return "なし";
            }
        }

        /// <summary>
        /// Applies the same two formatted-string tests as NonExpireDateFlg, written inline. A
        /// sentinel or any exception gives 未変更; otherwise the result is the full date and time in
        /// the current culture's format.
        /// </summary>
        public static string Get_PasswordLastChangeDate(DirectoryEntry AdObj)
        {
            try
            {
                DateTime password_change = Convert.ToDateTime(AdObj.InvokeGet("PasswordLastChanged"));
                if (( password_change.ToShortDateString() == "1970/01/01" ) || ( password_change.ToString() == "1601/01/01 9:00:00" ))
                    return "未変更";

                return password_change.ToString();
            }
            catch
            {
                return "未変更";
            }

        }

        public static Boolean User_PasswordChange_NextLogonBool(DirectoryEntry AdObj)
        {
            long pwdLastSet_int = 0;
            // True only when pwdLastSet is exactly zero. HighPart is multiplied by 2^32 and the
            // signed LowPart is added; LowPart lies within ±2^31, so the sum is zero only when
            // both halves are zero. There is no catch: a missing attribute makes the cast yield
            // null, and reading HighPart then throws.
            ActiveDs.IADsLargeInteger pwdLastSet = (ActiveDs.IADsLargeInteger)AdObj.Properties["pwdLastSet"].Value;

            // 64 bit need to be converted into computer real number
            pwdLastSet_int = pwdLastSet.HighPart * ( ( long )0x00000001 << 32 ) + pwdLastSet.LowPart;
            if (pwdLastSet_int == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Reads lastLogon, which each domain controller keeps on its own without replication, so
        /// the result reflects only the controller this entry is bound to. An absent attribute, a
        /// sentinel date or any exception all give 未ログオン.
        /// </summary>
        public static string Get_lastLogon(DirectoryEntry AdObj)
        {
            try
            {
                // DCに格納されている最終ログオン情報はadminsdholderのような--<LastLogonUnavailable>--
                if ( !AdObj.Properties.Contains( "lastLogon" ) )
                    return "未ログオン";

                DateTime LastLogon;

                ActiveDs.IADsLargeInteger lastlogon = ( ActiveDs.IADsLargeInteger )AdObj.Properties[ "lastlogon" ].Value;

                // LowPart is cast to uint below so a low half with its top bit set is added as a
                // positive number. Example: HighPart 1 and LowPart -1 give 0x1FFFFFFFF, not
                // 0xFFFFFFFF.
                long value = 0;

                // 64 bit need to be converted into computer real number
                value = (((long)lastlogon.HighPart) << 32) + (uint)lastlogon.LowPart;

                // FromFileTime reads the value as 100-nanosecond file-time ticks and returns local
                // time. NonExpireDateFlg then tests that local rendering.
                LastLogon = DateTime.FromFileTime( value );

                if ( NonExpireDateFlg( LastLogon ) )
                    return "未ログオン";

                return LastLogon.ToString();

            }
            catch
            {
                return "未ログオン";
            }
        }

        /// <summary>
        /// Same steps as Get_lastLogon, applied to lastLogonTimeStamp. That attribute replicates
        /// between controllers but is updated only periodically, so it can lag the latest logon.
        /// </summary>
        public static string Get_lastLogonTimeStamp(DirectoryEntry AdObj)
        {
            try
            {
                if ( !AdObj.Properties.Contains( "lastLogonTimeStamp" ) )
                    return "未ログオン";

                DateTime LastLogon;

                ActiveDs.IADsLargeInteger lastlogon = ( ActiveDs.IADsLargeInteger )AdObj.Properties[ "lastLogonTimeStamp" ].Value;

                long value = 0;

                // 64 bit need to be converted into computer real number
                value = ((( long )lastlogon.HighPart) << 32) + (uint)lastlogon.LowPart;

                LastLogon = DateTime.FromFileTime( value );

                if ( NonExpireDateFlg( LastLogon ) )
                    return "未ログオン";

                return LastLogon.ToString();

            }
            catch
            {
                return "未ログオン";
            }
        }

        /// <summary>
        /// Same steps again, applied to msDS-LastSuccessfulInteractiveLogonTime. An absent
        /// attribute gives 未ログオン like the other two.
        /// </summary>
        public static string Get_lastSuccessfulInteractiveLogonTime(DirectoryEntry AdObj)
        {
            try
            {
                if ( !AdObj.Properties.Contains( "msDS-LastSuccessfulInteractiveLogonTime" ) )
                    return "未ログオン";

                DateTime LastLogon;

                ActiveDs.IADsLargeInteger lastlogon =
                    ( ActiveDs.IADsLargeInteger )AdObj.Properties[ "msDS-LastSuccessfulInteractiveLogonTime" ].Value;

                long value = 0;

                // 64 bit need to be converted into computer real number
                value = (((long)lastlogon.HighPart) << 32) + (uint)lastlogon.LowPart;

                LastLogon = DateTime.FromFileTime( value );

                if ( NonExpireDateFlg( LastLogon ) )
                    return "未ログオン";

                return LastLogon.ToString();

            }
            catch
            {
                return "未ログオン";
            }
        }


        /// <summary>
        /// Sets one day's 24 hour flags from a four-byte window. Bit 0x80 of byte 0 is hour 0, bits
        /// 0x01 to 0x80 of bytes 1 and 2 are hours 1 to 16, and bits 0x01 to 0x40 of byte 3 are
        /// hours 17 to 23. It only sets flags to true and never clears them, so the caller must
        /// clear the grid first.
        /// </summary>
        private static void LogonHoursFlgSet(int week, byte[] day_flg, ref bool[,] hoursFlg)
        {

            if ((day_flg[0] & 0x80) > 0)
                hoursFlg[week, 0] = true;

            if ((day_flg[1] & 0x01) > 0)
                hoursFlg[week, 1] = true;

            if ((day_flg[1] & 0x02) > 0)
                hoursFlg[week, 2] = true;

            if ((day_flg[1] & 0x04) > 0)
                hoursFlg[week, 3] = true;

            if ((day_flg[1] & 0x08) > 0)
                hoursFlg[week, 4] = true;

            if ((day_flg[1] & 0x10) > 0)
                hoursFlg[week, 5] = true;

            if ((day_flg[1] & 0x20) > 0)
                hoursFlg[week, 6] = true;

            if ((day_flg[1] & 0x40) > 0)
                hoursFlg[week, 7] = true;

            if ((day_flg[1] & 0x80) > 0)
                hoursFlg[week, 8] = true;

            if ((day_flg[2] & 0x01) > 0)
                hoursFlg[week, 9] = true;

            if ((day_flg[2] & 0x02) > 0)
                hoursFlg[week, 10] = true;

            if ((day_flg[2] & 0x04) > 0)
                hoursFlg[week, 11] = true;

            if ((day_flg[2] & 0x08) > 0)
                hoursFlg[week, 12] = true;

            if ((day_flg[2] & 0x10) > 0)
                hoursFlg[week, 13] = true;

            if ((day_flg[2] & 0x20) > 0)
                hoursFlg[week, 14] = true;

            if ((day_flg[2] & 0x40) > 0)
                hoursFlg[week, 15] = true;

            if ((day_flg[2] & 0x80) > 0)
                hoursFlg[week, 16] = true;

            if ((day_flg[3] & 0x01) > 0)
                hoursFlg[week, 17] = true;

            if ((day_flg[3] & 0x02) > 0)
                hoursFlg[week, 18] = true;

            if ((day_flg[3] & 0x04) > 0)
                hoursFlg[week, 19] = true;

            if ((day_flg[3] & 0x08) > 0)
                hoursFlg[week, 20] = true;

            if ((day_flg[3] & 0x10) > 0)
                hoursFlg[week, 21] = true;

            if ((day_flg[3] & 0x20) > 0)
                hoursFlg[week, 22] = true;

            if ((day_flg[3] & 0x40) > 0)
                hoursFlg[week, 23] = true;

        }

        /// <summary>
        /// Fills the 7x24 grid from the 21-byte logonHours bitmap, 168 bits counted from bit 0x01
        /// of byte 0. Each day's window starts at bit 0x80 of the byte before its own three-byte
        /// block. So day d, hour h reads stored bit (24d + h - 9) mod 168. Example: day 1 hour 0 is
        /// bit 0x80 of byte 1, stored bit 15. The same array passed by ref is also returned.
        /// </summary>
        private static bool[,] LogonHoursParamGet(DirectoryEntry AdObj,ref bool[,] hoursFlg)
        {


            //日曜日0-24/月曜日0-24/火曜日0-24/水曜日0-24/木曜日0-24/金曜日0-24/土曜日0-24
            //見た場合、日曜が０、月曜が１、土曜が６(１週間は７日)
            //１バイト８ビット：０、１、２、3　4、5　、6　7
            //ビットの立ち方確認：０１　０２　０４　０８　１０　２０　４０　８０  になる。

            int i, j;

            // LogonHoursFlgSet only sets bits, so the grid is cleared first; a reused array would
            // otherwise keep hours from an earlier read.
            for (i = 0; i <= 6; i++)
            {
                for (j = 0; j <= 23; j++)
                {
                    hoursFlg[i, j] = false;
                }
            }
            //一度変数に入れないとADフィルタ経由でエスケープが入ってしまい、
            //この関数の読みだしはアクセス違反となるため、一時変数に逃す

            byte[] logonHours_get = new byte[21];
            // The attribute must hold at least 21 bytes, or the indexing below throws; nothing in
            // this method or in Get_LogonHours catches that.
            logonHours_get = (byte[])AdObj.Properties["logonHours"].Value;

            byte[] logonHours = new byte[4];

            // Day 0 takes the last two bytes and the first two, wrapping around the end of the
            // bitmap.
            logonHours[0] = logonHours_get[19];
            logonHours[1] = logonHours_get[20];
            logonHours[2] = logonHours_get[0];
            logonHours[3] = logonHours_get[1];

            // Keeps only the bits LogonHoursFlgSet reads from the outer bytes: the top bit of the
            // first and the low seven bits of the last.
            logonHours[0] = ( byte )( logonHours[0] & 0x80 );
            logonHours[3] = ( byte )( logonHours[3] & 0x7F );

            int count = 0;

            LogonHoursFlgSet(count, logonHours, ref hoursFlg);

            for (count = 1; count <= 6; count++)
            {
                // Day count reads bytes 3(count-1)+1 through 3(count-1)+4. For count 6 that is
                // bytes 16 to 19, just before the bytes day 0 wraps into.
                logonHours[0] = logonHours_get[(count - 1) * 3 + 1];
                logonHours[1] = logonHours_get[(count - 1) * 3 + 2];
                logonHours[2] = logonHours_get[(count - 1) * 3 + 3];
                logonHours[3] = logonHours_get[(count - 1) * 3 + 4];

                logonHours[0] = (byte)(logonHours[0] & 0x80);
                logonHours[3] = (byte)(logonHours[3] & 0x7F);

                LogonHoursFlgSet(count, logonHours, ref hoursFlg);
            }
            return hoursFlg;

        }


        /// <summary>
        /// Returns text such as 日0-24/月8-18 for all seven days. An entry without logonHours is
        /// shown as every hour of every day allowed.
        /// </summary>
        public static string Get_LogonHours(DirectoryEntry AdObj)
        {

            if (!AdObj.Properties.Contains("logonHours"))
                return "日0-24/月0-24/火0-24/水0-24/木0-24/金0-24/土0-24";
                

            bool[,] hoursFlg = new bool[7, 24];

            LogonHoursParamGet(AdObj, ref hoursFlg);

            return LogonHourStrMake(hoursFlg);
        }

        /// <summary>
        /// Renders each day as its name followed by the hours where its flag changes: a rise at
        /// hour h writes "h-" and a fall writes "h,". Example: hours 8 to 17 set write 8- at hour 8
        /// and 18, at hour 18, and the trailing comma is then cut, giving 月8-18. All hours set give
        /// 0- plus a closing 24, so 0-24. No hours set leave just the day name.
        /// </summary>
        private static string LogonHourStrMake(bool[,] hoursFlg)
        {
            Boolean baseFlg;
            string retMsgStr = "";
            for (int wDays = 0; wDays <= 6; wDays++)
            {

                baseFlg = false;

                // Day 0 assigns instead of appending, which starts the string fresh; later days
                // are joined with /.
                switch (wDays)
                {
                    case 0:
                        retMsgStr = "日";
                        break;
                    case 1:
                        retMsgStr = retMsgStr + "/月";
                        break;
                    case 2:
                        retMsgStr = retMsgStr + "/火";
                        break;
                    case 3:
                        retMsgStr = retMsgStr + "/水";
                        break;
                    case 4:
                        retMsgStr = retMsgStr + "/木";
                        break;
                    case 5:
                        retMsgStr = retMsgStr + "/金";
                        break;
                    case 6:
                        retMsgStr = retMsgStr + "/土";
                        break;
                }
                for (int hour = 0; hour <= 23; hour++)
                {
                    // baseFlg holds the previous hour's flag and starts false for each day, so
                    // only transitions are written.
                    if (baseFlg != hoursFlg[wDays, hour])
                    {
                        if (hoursFlg[wDays, hour] == true)
                            retMsgStr = retMsgStr + hour.ToString() + "-";
                        else
                            retMsgStr = retMsgStr + hour.ToString() + ",";
                        baseFlg = hoursFlg[wDays, hour];
                    }
                }

                //最後にカンマで終わるスペースなら", 削除"
                //最後が０ー２３なら２４を入れる
                if (retMsgStr.Substring( retMsgStr.Length - 1, 1 ) == ",")
                    retMsgStr = retMsgStr.Remove( retMsgStr.Length - 1, 1 );
                // A range still open at hour 23 is closed with 24, so a day allowed only at hour
                // 23 reads 23-24.
                if (hoursFlg[wDays, 23] == true)
                    retMsgStr = retMsgStr + "24";
            }
            return retMsgStr;
        }

        /// <summary>
        /// Returns the profile path from userParameters. It gives empty text when the attribute is
        /// absent, and null when the blob parses but holds no CtxWfProfilePath entry. Parse errors
        /// from GetUserParameters are not caught.
        /// </summary>
        public static string Get_usrParam_RemoteDesktopProfilePath(DirectoryEntry AdObj)
        {
            if ( AdObj.Properties[ "userParameters" ].Value == null )
                return "";

            PropertyValueCollection values = AdObj.Properties[ "userParameters" ];
            // Only the first value is used, and the cast requires the attribute to come back as a
            // string.
            String userParametersValue = ( String )values[ 0 ];
            UserParameters userParameters = GetUserParameters( userParametersValue );

            return userParameters.CtxWfProfilePath;
        }

        /// <summary>
        /// Walks the blob as a list of entries after a fixed header. Each entry has a two-byte name
        /// length, a two-byte value length and a two-byte field that is read but not used, then the
        /// UTF-16 name and the hex-text value. Names are matched without regard to case, unknown
        /// names are skipped, and a repeated name keeps its last value.
        /// </summary>
        private static UserParameters GetUserParameters(string attributeValue)
        {
            UserParameters userParameters = new UserParameters();

            // Build a new Unicode string from the attribute.
            // The string acquired from the directory services contains an initial byte (length of string),
            // a final byte (null), and extra bytes  between each character of the string.Creating a new
            // Unicode string removes the extra bytes and allows you to index correctly into the string.
            byte[] unicodeBytes = Encoding.Unicode.GetBytes(attributeValue);

            // Skip the reserved bytes.
            MemoryStream stream = new MemoryStream(unicodeBytes);
            BinaryReader binaryReader = new BinaryReader(stream, Encoding.Unicode);
            // The header is a fixed 96 bytes. Text shorter than that leaves the reads below short,
            // and BitConverter then throws on fewer than two bytes.
            binaryReader.ReadBytes(96);

            // Get the next two bytes - these indicate the property signature.
            byte[] signatureNibble = binaryReader.ReadBytes(2);
            byte[] pCount = binaryReader.ReadBytes(2);

            // BitConverter reads the entry count in the platform's byte order. A count of zero
            // returns an object with every field null.
            ushort propCount = BitConverter.ToUInt16(pCount, 0);

            for (int propIndex = 0; propIndex < propCount; propIndex++)
            {
                byte[] propNameLength = binaryReader.ReadBytes(2);
                byte[] propValueLength = binaryReader.ReadBytes(2);
                byte[] pNull = binaryReader.ReadBytes(2);

                ushort propNameLengthWord = BitConverter.ToUInt16(propNameLength, 0);
                ushort propValueLengthWord = BitConverter.ToUInt16(propValueLength, 0);

                // Both lengths count bytes, so a name of n UTF-16 characters has length 2n.
                // ReadBytes returns fewer bytes if the stream ends early, which shortens the last
                // entry instead of throwing here.
                byte[] propName = binaryReader.ReadBytes(propNameLengthWord);
                byte[] propValue = binaryReader.ReadBytes(propValueLengthWord);

                // Numeric entries take the first four decoded bytes as a little-endian uint,
                // CtxMinEncryptionLevel takes only the first byte, and string entries are read as
                // ASCII without their last byte, the terminator. Example: value text 0A000000
                // decodes to 0A 00 00 00 and reads as 10. A string value that decodes to zero
                // bytes gives length -1, and GetString throws.
                string utf16AsciiPropName = Encoding.Unicode.GetString(propName);
                // Every value is hex-decoded before its name is checked, so a malformed value
                // throws even for an entry that is never stored.
                byte[] propValueValue = GetPropValueValue(propValue);

                //プロファイルパスは最後に現れるとは限らない。
                //したがって、やむを得ないので１要素ずつ取得
                if (String.Equals(utf16AsciiPropName, "CtxCfgPresent", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxCfgPresent = BitConverter.ToUInt32(propValueValue, 0);
                else if (String.Equals(utf16AsciiPropName, "CtxCfgFlags1", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxCfgFlags1 = (CtxCfgFlags1)BitConverter.ToUInt32(propValueValue, 0);
                else if (String.Equals(utf16AsciiPropName, "CtxCallBack", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxCallBack = BitConverter.ToUInt32(propValueValue, 0);
                else if (String.Equals(utf16AsciiPropName, "CtxKeyboardLayout", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxKeyboardLayout = BitConverter.ToUInt32(propValueValue, 0);
                else if (String.Equals(utf16AsciiPropName, "CtxNwLogonServer", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxNwLogonServer = BitConverter.ToUInt32(propValueValue, 0);
                else if (String.Equals(utf16AsciiPropName, "CtxMaxConnectionTime", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxMaxConnectionTime = BitConverter.ToUInt32(propValueValue, 0);
                else if (String.Equals(utf16AsciiPropName, "CtxMaxDisconnectionTime", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxMaxDisconnectionTime = BitConverter.ToUInt32(propValueValue, 0);
                else if (String.Equals(utf16AsciiPropName, "CtxMaxIdleTime", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxMaxIdleTime = BitConverter.ToUInt32(propValueValue, 0);
                else if (String.Equals(utf16AsciiPropName, "CtxShadow", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxShadow = (CtxShadow)BitConverter.ToUInt32(propValueValue, 0);
                else if (String.Equals(utf16AsciiPropName, "CtxMinEncryptionLevel", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxMinEncryptionLevel = propValueValue[0];
                else if (String.Equals(utf16AsciiPropName, "CtxWfHomeDir", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxWfHomeDir = Encoding.ASCII.GetString(propValueValue, 0, propValueValue.Length - 1);
                else if (String.Equals(utf16AsciiPropName, "CtxWfHomeDirDrive", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxWfHomeDirDrive = Encoding.ASCII.GetString(propValueValue, 0, propValueValue.Length - 1);
                else if (String.Equals(utf16AsciiPropName, "CtxInitialProgram", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxInitialProgram = Encoding.ASCII.GetString(propValueValue, 0, propValueValue.Length - 1);
                else if (String.Equals(utf16AsciiPropName, "CtxWfProfilePath", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxWfProfilePath = Encoding.ASCII.GetString(propValueValue, 0, propValueValue.Length - 1);
                else if (String.Equals(utf16AsciiPropName, "CtxWorkDirectory", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxWorkDirectory = Encoding.ASCII.GetString(propValueValue, 0, propValueValue.Length - 1);
                else if (String.Equals(utf16AsciiPropName, "CtxCallbackNumber", StringComparison.OrdinalIgnoreCase))
                    userParameters.CtxCallbackNumber = Encoding.ASCII.GetString(propValueValue, 0, propValueValue.Length - 1);

            }

            // Return the user parameters.
            return userParameters;
        }
        /// <summary>
        /// Turns hex text into bytes two characters at a time, so the output has half the input's
        /// length. Example: the characters 1A give high 1 and low 10, so 0x1A. An odd input length
        /// makes the last pair read past the end and throw.
        /// </summary>
        private static byte[] GetPropValueValue(byte[] propValue)
        {
            // The property value read from the stream looks like 0x30 0x43 0x20 0x00, which is "0C " - it contains hex value in ascii plus a null terminator.
            // The stuct contains binary representation instead -- 0xC2 0x?? -- we need to convert it from hex strings.

            byte[] propValueValue = new byte[propValue.Length / 2];
            for (int idx = 0; idx < propValue.Length; idx += 2)
            {
                int high = HexToInt(propValue[idx]);
                int low = HexToInt(propValue[idx + 1]);
                propValueValue[idx / 2] = (byte)(high << 4 | low);
            }

            return propValueValue;
        }

        /// <summary>
        /// Maps one ASCII hex digit, upper or lower case, to 0 through 15; any other byte throws.
        /// </summary>
        private static int HexToInt(byte value)
        {
            if ('0' <= value && value <= '9')
            {
                return value - '0';
            }
            if ('a' <= value && value <= 'f')
            {
                return value - 'a' + 10;
            }
            if ('A' <= value && value <= 'F')
            {
                return value - 'A' + 10;
            }

            throw new Exception("Invalid character.");
        }
    }
}
