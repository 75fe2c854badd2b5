/*
 * Static helpers that read and change user account settings on DirectoryEntry objects:
 * deny-change-password access rules for Everyone and Self, the pwdLastSet check, and dial-in
 * permission. Dial-in is written to both msNPAllowDialin and userParameters. userParameters is
 * either replaced whole from one of two byte tables or patched in place. These methods only change
 * the entry's property cache or security object; none of them calls CommitChanges.
 */
using System;
using System.DirectoryServices;

namespace AdsiEdit
{
	internal class UserObjEditProc
	{
        public static void User_Set_Cant_Change_PassWord(DirectoryEntry user, bool flg)
        {
            // The extended right that all four rules cover; User_Cant_Change_Password looks for
            // the same GUID in lowercase.
            Guid u_guid = new Guid("{AB721A53-1E2F-11D0-9819-00AA0040529B}");
            ActiveDirectorySecurity u_sec = user.ObjectSecurity;
            // WorldSid and SelfSid are the well-known Everyone and Self principals; both get
            // matching rules on every call.
            System.Security.Principal.SecurityIdentifier sec_id_everyone = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
            System.Security.Principal.SecurityIdentifier sec_id_self = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.SelfSid, null);
            ActiveDirectoryAccessRule u_acl_set = new ActiveDirectoryAccessRule(sec_id_everyone,
                ActiveDirectoryRights.ExtendedRight,
                System.Security.AccessControl.AccessControlType.Allow,
                u_guid);
            ActiveDirectoryAccessRule u_acl_setDeny = new ActiveDirectoryAccessRule(sec_id_everyone,
                ActiveDirectoryRights.ExtendedRight,
                System.Security.AccessControl.AccessControlType.Deny,
                u_guid);
            ActiveDirectoryAccessRule u_acl_setSelf = new ActiveDirectoryAccessRule(sec_id_self,
                ActiveDirectoryRights.ExtendedRight,
                System.Security.AccessControl.AccessControlType.Allow,
                u_guid);
            ActiveDirectoryAccessRule u_acl_setSelfDeny = new ActiveDirectoryAccessRule(sec_id_self,
                ActiveDirectoryRights.ExtendedRight,
                System.Security.AccessControl.AccessControlType.Deny,
                u_guid);
            // Matching Allow entries are removed before the Deny entries are added, so the object
            // never keeps both for the same trustee. Clearing the setting puts the Allow entries back.
            if (flg == true)
            {
                // RemoveAccessRuleSpecific removes only an exactly matching rule, so other rules
                // for these trustees stay in place.
                u_sec.RemoveAccessRuleSpecific(u_acl_set);
                u_sec.AddAccessRule(u_acl_setDeny);
                u_sec.RemoveAccessRuleSpecific(u_acl_setSelf);
                u_sec.AddAccessRule(u_acl_setSelfDeny);
            }
            else
            {
                u_sec.RemoveAccessRuleSpecific(u_acl_setDeny);
                u_sec.AddAccessRule(u_acl_set);
                u_sec.RemoveAccessRuleSpecific(u_acl_setSelfDeny);
                u_sec.AddAccessRule(u_acl_setSelf);
            }
        }

        /// <summary>
        /// Reads the descriptor through the ActiveDs COM interfaces and returns true if Everyone or
        /// NT AUTHORITY\SELF has an access-denied object ACE for the GUID. Allow entries are
        /// ignored, and trustees are matched by those names, ignoring case.
        /// </summary>
        public static bool User_Cant_Change_Password( DirectoryEntry AdUser ){
			ActiveDs.IADsSecurityDescriptor ntsec = (ActiveDs.IADsSecurityDescriptor)AdUser.Properties["ntSecurityDescriptor"].Value;
			ActiveDs.IADsAccessControlList nt_dacl = (ActiveDs.IADsAccessControlList)ntsec.DiscretionaryAcl;
			bool pwflg = false;
			bool pwflgSelf = false;
			foreach (ActiveDs.IADsAccessControlEntry ace in nt_dacl) {
				// ACEs not tied to an object type have no ObjectType and are skipped.
				if (ace.ObjectType != null) {
					if(ace.ObjectType.ToLower()=="{ab721a53-1e2f-11d0-9819-00aa0040529b}") {
						if((ace.Trustee.ToLower() == "everyone") && ( ace.AceType == (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED_OBJECT )){
							pwflg = true;
						}
						if((ace.Trustee.ToLower() == @"nt authority\self") && ( ace.AceType == (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED_OBJECT )){
							pwflgSelf = true;
						}
					}
				}
				
			}
			if( pwflg || pwflgSelf ){
				return true;
			}else{
				return false;
			}
		}

		/// <summary>
		/// pwdLastSet arrives as two 32-bit halves; HighPart times 2^32 plus LowPart rebuilds it,
		/// e.g. high 1 and low 5 give 4294967301. Only an exact 0 returns true.
		/// </summary>
		public static bool User_PasswordChange_NextLogonBool( DirectoryEntry AdUser){
			Int64 pwdlastset=0;
			ActiveDs.IADsLargeInteger pwdlastsetObj = (ActiveDs.IADsLargeInteger)AdUser.Properties["pwdLastSet"].Value;
			pwdlastset = (long)pwdlastsetObj.HighPart * 4294967296 + pwdlastsetObj.LowPart;
			return pwdlastset == 0;
		}

		/// <summary>
		/// set_flg 0, 1 and 2 set msNPAllowDialin to cleared, false and true. If the current value
		/// already equals set_flg, nothing is written. Any other value still writes userParameters
		/// in the not-allowed form but leaves msNPAllowDialin alone. Any exception returns false.
		/// </summary>
		public static bool Set_AllowDialin_Propertie( DirectoryEntry AdObj , int set_flg ){
			try{
				int old_flg = ADW.infoReadObjProc.Get_AllowDialin_Propertie( AdObj);
				if( old_flg == set_flg ){
					return true;
				}
				// userParameters is written first, so if it throws, msNPAllowDialin is left
				// unchanged too.
				Set_userParameters_AllowDialin( ref AdObj , set_flg );
				if( set_flg == 0 ){
					AdObj.Properties["msNPAllowDialin"].Value = null;
				}
				if( set_flg == 1 ){
					AdObj.Properties["msNPAllowDialin"].Value = false;
				}
				if( set_flg == 2 ){
					AdObj.Properties["msNPAllowDialin"].Value = true;
				}
			}catch{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Whole replacement values for userParameters; the two tables differ in one byte, 1 in
		/// DialInFalse and 9 in DialInTrue, the same values the in-place patch writes.
		/// </summary>
		private static readonly byte[] DialInFalse = new byte[]{109, 0, 58, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 100, 0, 1, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0};
		private static readonly byte[] DialInTrue = new byte[]{109, 0, 58, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 100, 0, 9, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0, 32, 0};
		/// <summary>
		/// Only flg 2 allows dial-in; 0 and 1 both write the not-allowed form. A missing
		/// userParameters is written whole from a table, while an existing one is patched so the
		/// rest of its content is kept.
		/// </summary>
		private static void Set_userParameters_AllowDialin( ref DirectoryEntry de , int flg ){
			bool NoParameters = false;
			bool DialFlg = false;
			if( flg == 2 ){
				DialFlg = true;
			}
			if( ( flg == 1 ) ||
				( flg == 0 ) ){
				DialFlg = false;
			}
			if( de.Properties["userParameters"].Value == null ){	// new 
				NoParameters = true;
			}
			if( NoParameters ){			// userParameters プロパティがサポートしてない場合（Win2KサーバAD)
				Set_userParameters_AllowDialin_overWrite( ref de , DialFlg );
			}else{
				Set_userParameters_AllowDialin_Replace( ref de , DialFlg );
			}
		}
		private static void Set_userParameters_AllowDialin_overWrite( ref DirectoryEntry de , bool flg ){
			if( flg ){
				de.Properties["userParameters"].Value = System.Text.Encoding.Unicode.GetString( DialInTrue );
			}else{
				de.Properties["userParameters"].Value = System.Text.Encoding.Unicode.GetString( DialInFalse );
			}
		}
		/// <summary>
		/// Edits the value as UTF-16 bytes: byte 0 is set to 109 if it differs, and byte 46 gets 9
		/// or 1. A value shorter than 47 bytes throws IndexOutOfRangeException, which
		/// Set_AllowDialin_Propertie's catch turns into false.
		/// </summary>
		private static void Set_userParameters_AllowDialin_Replace( ref DirectoryEntry de , bool flg ){
			string w_userParameters = de.Properties["userParameters"].Value.ToString();
			byte[] b_userParameters = System.Text.Encoding.Unicode.GetBytes( w_userParameters);
			bool newflg = false;
			if (b_userParameters[0] != 109){
				newflg = true;
			}
			if( newflg ){	// new 
				b_userParameters[ 0 ] = 109;
			}
			if( flg ){
				b_userParameters[ 46 ] = 9;
			}else{
				b_userParameters[ 46 ] = 1;
			}
			de.Properties["userParameters"].Value = System.Text.Encoding.Unicode.GetString( b_userParameters );
		}
	}
}
