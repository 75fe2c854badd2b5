/*
 * Lists the local users and groups of one Windows computer into a ListView through the WinNT
 * provider. getMode picks the output: a dump whose extra columns come from the dumpflg bit mask,
 * or a list of group memberships. The caller fills the public fields and calls exec. Each mode
 * first probes the server with WinNT_de_exists, then adds a title row and a header row as ordinary
 * items, because the real column headers stay blank. At the end, column 0's header text is set to
 * the mode name, and SaveToFile reads it back to choose CSV or tab-separated output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.DirectoryServices;
using System.Security.Principal;

namespace ADW
{
	class winNTDump : readOnAD
	{
        private const string msg_title = "ｻｰﾊﾞﾛｰｶﾙﾀﾞﾝﾌﾟ";

		public static int DumpMd= 0;
		public static int GrpInfoMd = 1;

		private static string DumpMd_s = "ダンプ";
		private static string GrpInfo_s = "グループ情報";

		/// <summary>
		/// Bit flags for dumpflg; each set bit adds one column, in this order, to the header row
		/// and to user rows.
		/// </summary>
		public static int dumpflg_Description = 0x00000001;
		public static int dumpflg_SID = 0x00000002;
		public static int dumpflg_Fullname = 0x00000004;
        public static int dumpflg_PASSWORD_EXPIRED = 0x00000008;
        public static int dumpflg_PASSWD_CANT_CHANGE = 0x00000010;
        public static int dumpflg_DONT_EXPIRE_PASSWD = 0x00000020;
        public static int dumpflg_ACCOUNTDISABLE = 0x00000040;
        public static int dumpflg_LOCKOUT = 0x00000080;

		public ListView winNTdumpListView;
		public int getMode;				// 0 ダンプ 1　グループメンバシップ
		/// <summary>
		/// When false, groups with no members are removed from the membership list.
		/// </summary>
		public bool getInvalidMemberGrpFlg;
		public int dumpflg;
		public string serverName;
		public string userName;
		public string passWord;

		/// <summary>
		/// Binds with the given credentials and enumerates at most one child to force the
		/// connection; any exception, from an unreachable host or rejected credentials alike,
		/// yields false.
		/// </summary>
		private bool WinNT_de_exists( string l_servername ,string l_username , string l_pass){
			bool flg;
			try
			{
				using (DirectoryEntry de = new DirectoryEntry( l_servername , l_username , l_pass , AuthenticationTypes.Secure))
				{
					foreach(DirectoryEntry ad in de.Children){
						ad.Dispose();
						break;
					}
				}
				flg = true;
			}
			catch
			{
				flg = false;
			}
			return flg;
		}


        private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
        }

        public void exec()
        {
            errEntryAdd("[ｻｰﾊﾞﾛｰｶﾙﾀﾞﾝﾌﾟ]");
            if (serverName == "")
            {
                errLogAdd(msg_title, "サーバ名が指定されていません。ホスト名もしくはIPアドレスで指定してください", "", "");
                return;
            }
            // Empty credentials become null so DirectoryEntry binds with the current user's
            // security context instead of an empty name.
            if (userName == "")
            {
                userName = null;
            }
            if (passWord == "")
            {
                passWord = null;
            }
            // Any getMode other than DumpMd runs the membership listing.
            if (getMode == DumpMd)
            {
                GetWinNTDump(serverName, userName, passWord, winNTdumpListView);
            }
            else
            {
                GetWinNTGroupMember(serverName, userName, passWord, winNTdumpListView);
            }
        }


		private void GetWinNTDump( string l_servername ,string l_username , string l_pass , ListView resultListView ){

			string curr_path_NT;

			curr_path_NT	 = "WinNT://" + l_servername + ",computer";

			if( ! WinNT_de_exists( curr_path_NT , l_username , l_pass ) ){
                errLogAdd(msg_title, "サーバへアクセスできません。サーバが存在するか、ユーザ/パスワードを確認してください", "", "");
				return;
			}
			// Header cells are added in the same flag order GetWinNTDump_user_detail uses;
			// changing one order without the other puts values under the wrong headings.
			reulstListViewColumns(l_servername, resultListView);

			DirectoryEntry winNTEntry = new DirectoryEntry( curr_path_NT , l_username , l_pass , AuthenticationTypes.Secure);
			resultListView.BeginUpdate();
			
			// Children of other schema classes are disposed without a row; abort is polled after
			// every child, listed or not.
			foreach(DirectoryEntry ChildObj in winNTEntry.Children){
				if(string.Compare(ChildObj.SchemaClassName , "user" , true ) == 0  ){
					GetWinNTDump_user(ChildObj,resultListView);
					cntUp();
				}
				if(string.Compare(ChildObj.SchemaClassName , "group" , true ) == 0  ){
					GetWinNTDump_group(ChildObj,resultListView);
					cntUp();
				}
				ChildObj.Dispose();
                if (AbortCheck())
                {
                    abortFunc();
                    break;
                }
			}
			winNTEntry.Dispose();
			resultListView.EndUpdate();
			// Marks the list as a dump for SaveToFile.
			resultListView.Columns[0].Text = DumpMd_s;
            StatusPanelUpdate(g_cnt.ToString() + " 個取得");
			LogAdd(msg_title, g_cnt.ToString() + "件取得しました" , "","");
		}

		/// <summary>
		/// Group rows only fill the description and SID cells, so when other flags are set they are
		/// shorter than this header row.
		/// </summary>
		private void reulstListViewColumns(string l_servername , ListView resultListView){
            resultListView.Columns.Add("").Width = 100;
            resultListView.Columns.Add("").Width = 200;
			
			resultListView.Items.Add("#" + l_servername + "ダンプ" );
			
			ListViewItem li = resultListView.Items.Add("#オブジェクトタイプ");
			li.SubItems.Add("オブジェクト名");

			if((dumpflg & dumpflg_Description) == dumpflg_Description){
				resultListView.Columns.Add("").Width = 150;
				li.SubItems.Add("説明");
			}

			if((dumpflg & dumpflg_SID) == dumpflg_SID){
				resultListView.Columns.Add("").Width = 150;
				li.SubItems.Add("SID");
			}

			if((dumpflg & dumpflg_Fullname) == dumpflg_Fullname){
				resultListView.Columns.Add("").Width = 150;
				li.SubItems.Add("フルネーム");
			}

			if ((dumpflg & dumpflg_PASSWORD_EXPIRED) == dumpflg_PASSWORD_EXPIRED)
			{
				resultListView.Columns.Add("").Width = 150;
				li.SubItems.Add("次回ログオン時にパスワード変更が必要");
			}

			if ((dumpflg & dumpflg_PASSWD_CANT_CHANGE) == dumpflg_PASSWD_CANT_CHANGE)
			{
				resultListView.Columns.Add("").Width = 150;
				li.SubItems.Add("パスワードを変更できない");
			}

			if ((dumpflg & dumpflg_DONT_EXPIRE_PASSWD) == dumpflg_DONT_EXPIRE_PASSWD)
			{
				resultListView.Columns.Add("").Width = 150;
				li.SubItems.Add("パスワードを無期限にする");
			}

			if ((dumpflg & dumpflg_ACCOUNTDISABLE) == dumpflg_ACCOUNTDISABLE)
			{
				resultListView.Columns.Add("").Width = 150;
				li.SubItems.Add("アカウントは無効");
			}

			if ((dumpflg & dumpflg_LOCKOUT) == dumpflg_LOCKOUT)
			{
				resultListView.Columns.Add("").Width = 150;
				li.SubItems.Add("ロックアウト");
			}
        }
		
		private void GetWinNTDump_user( DirectoryEntry ChildObj , ListView resultListView){
			ListViewItem li;

			li = resultListView.Items.Add(ChildObj.SchemaClassName);
			li.SubItems.Add(ChildObj.Name);
			
			GetWinNTDump_user_detail(ChildObj,li);
		}

		/// <summary>
		/// Each enabled flag appends one cell, so a cell's position depends on which earlier flags
		/// are set, not on a fixed column.
		/// </summary>
		private void GetWinNTDump_user_detail( DirectoryEntry ChildObj , ListViewItem li ){
			if((dumpflg & dumpflg_Description) == dumpflg_Description){
				string wStr = winntdumpProc.GetDescription(ChildObj);
				li.SubItems.Add(wStr);
			}

			if((dumpflg & dumpflg_SID) == dumpflg_SID){
				string wStr = winntdumpProc.GetSID(ChildObj);
				li.SubItems.Add(wStr);
			}

			if((dumpflg & dumpflg_Fullname) == dumpflg_Fullname){
				string wStr = winntdumpProc.GetFullname(ChildObj);
				li.SubItems.Add(wStr);
			}

            if ((dumpflg & dumpflg_PASSWORD_EXPIRED) == dumpflg_PASSWORD_EXPIRED)
            {
					string wStr = winntdumpProc.GetPASSWORD_EXPIRED(ChildObj);
					li.SubItems.Add(wStr);
			}

            if ((dumpflg & dumpflg_PASSWD_CANT_CHANGE) == dumpflg_PASSWD_CANT_CHANGE)
            {
					string wStr = winntdumpProc.GetPASSWD_CANT_CHANGE(ChildObj);
					li.SubItems.Add(wStr);
			}

            if ((dumpflg & dumpflg_DONT_EXPIRE_PASSWD) == dumpflg_DONT_EXPIRE_PASSWD)
            {
					string wStr = winntdumpProc.GetDONT_EXPIRE_PASSWD(ChildObj);
					li.SubItems.Add(wStr);
			}

            if ((dumpflg & dumpflg_ACCOUNTDISABLE) == dumpflg_ACCOUNTDISABLE)
            {
					string wStr = winntdumpProc.GetACCOUNTDISABLE(ChildObj);
					li.SubItems.Add(wStr);
			}

            if ((dumpflg & dumpflg_LOCKOUT) == dumpflg_LOCKOUT)
            {
					string wStr = winntdumpProc.GetLOCKOUTE(ChildObj);
					li.SubItems.Add(wStr);
			}
		}

		private void GetWinNTDump_group( DirectoryEntry ChildObj , ListView resultListView){
			ListViewItem li;

			li = resultListView.Items.Add(ChildObj.SchemaClassName);
			li.SubItems.Add(ChildObj.Name);
			
			GetWinNTDump_group_detail(ChildObj,li);
		}

		private void GetWinNTDump_group_detail( DirectoryEntry ChildObj , ListViewItem li ){
			if((dumpflg & dumpflg_Description) == dumpflg_Description){
				string wStr = winntdumpProc.GetDescription(ChildObj);
				li.SubItems.Add(wStr);
			}

			if((dumpflg & dumpflg_SID) == dumpflg_SID){
				string wStr = winntdumpProc.GetSID(ChildObj);
				li.SubItems.Add(wStr);
			}
		}

        /// <summary>
        /// Writes one group row (type, name), then one row per member (type, blank, account). Only
        /// groups are counted, not members.
        /// </summary>
        private void GetWinNTGroupMember( string l_servername , string l_username , string l_pass , ListView resultListView ){

			string curr_path_NT;
			curr_path_NT	 = "WinNT://" + l_servername + ",computer";

			if( ! WinNT_de_exists( curr_path_NT , l_username , l_pass ) ){
                errLogAdd(msg_title, "サーバへアクセスできません。サーバが存在するか、ユーザ/パスワードを確認してください", "", "");
				return;
			}
            resultListView.Columns.Add("").Width = 100;
            resultListView.Columns.Add("").Width = 100;
            resultListView.Columns.Add("").Width = 150;

            resultListView.Items.Add("#" + l_servername + "グループメンバシップ");

			ListViewItem li = resultListView.Items.Add("#オブジェクトタイプ");
			li.SubItems.Add("グループ");
			li.SubItems.Add("メンバ");

			DirectoryEntry winNTEntry = new DirectoryEntry( curr_path_NT , l_username , l_pass , AuthenticationTypes.Secure);
			resultListView.BeginUpdate();

			foreach(DirectoryEntry ChildObj in winNTEntry.Children){
				if( ChildObj.SchemaClassName.ToLower() == "group" ){
					cntUp();
					li = resultListView.Items.Add( ChildObj.SchemaClassName );
					li.SubItems.Add( ChildObj.Name );
					bool emptyflg = false;
					// Members come from invoking the ADSI members method; each is wrapped in a
					// DirectoryEntry to read its class and Path, and TranslateWinNTAccount's
					// result fills the third cell.
					foreach(object o in (IEnumerable)ChildObj.Invoke("members", new object[]{})){
						DirectoryEntry memberObj=new DirectoryEntry(o);
						li = resultListView.Items.Add(memberObj.SchemaClassName );
						li.SubItems.Add("");
						li.SubItems.Add(winntdumpProc.TranslateWinNTAccount(memberObj.Path ,l_servername));
						memberObj.Dispose();
						emptyflg = true;
					}
					// With no members, li still refers to the group row, so Remove deletes that
					// row and the count is taken back.
					if ((!emptyflg) && (! getInvalidMemberGrpFlg))
					{
						li.Remove();
						g_cnt--;
					}
                    // The entry is disposed here because break skips the Dispose below.
                    if (AbortCheck())
                    {
                        abortFunc();
                        ChildObj.Dispose();
                        break;
                    }
				}
				ChildObj.Dispose();
			}
			winNTEntry.Dispose();
			resultListView.EndUpdate();
			resultListView.Columns[0].Text = GrpInfo_s;
            StatusPanelUpdate(g_cnt.ToString() + " 個取得");
			LogAdd(msg_title, g_cnt.ToString() + "件取得しました", "", "");
		}


		/// <summary>
		/// Maps a header text back to a mode; unknown text falls back to DumpMd, so SaveToFile then
		/// writes CSV.
		/// </summary>
		public static int ListMode(string mode_s){
			if( mode_s == DumpMd_s ){ return DumpMd; }
			if( mode_s == GrpInfo_s ){ return GrpInfoMd; }
			return DumpMd;
		}

		public static void SaveToFile( string fn, ListView ListResult ){
			int mode = ListMode(ListResult.Columns[0].Text);
			if( mode == DumpMd ){
				SaveToCSV( fn ,ListResult );
			}else if( mode == GrpInfoMd ){
				SaveToTab( fn , ListResult );
			}
		}

		/// <summary>
		/// Writes each item's cells in Shift_JIS, joined by commas, with the text as is. Rows keep
		/// their own lengths, so group rows in a dump can have fewer fields than the header.
		/// </summary>
		private static void SaveToCSV( string fn , ListView ListResult ){
			System.IO.StreamWriter sw = new System.IO.StreamWriter(fn, false , Encoding.GetEncoding("Shift_Jis"));

			for(int i=0; i < ListResult.Items.Count; i++){
				string wStr = "";
				for(int j = 0; j < ListResult.Items[i].SubItems.Count; j++){
					wStr = wStr + ListResult.Items[i].SubItems[j].Text + ",";
				}
				// Every item has at least its own text cell, so there is always a trailing comma
				// to remove.
				wStr = wStr.Remove(wStr.Length-1,1);
				sw.WriteLine(wStr);
			}
			sw.Close();
		}

		/// <summary>
		/// Every cell is preceded by a tab, empty or not, and the first tab is removed afterwards.
		/// A member row [User, "", X] becomes "User\t\tX", so the blank group column stays an empty
		/// field.
		/// </summary>
		private static void SaveToTab( string fn , ListView ListResult ){
			System.IO.StreamWriter sw = new System.IO.StreamWriter(fn, false , Encoding.GetEncoding("Shift_Jis"));

			for(int i=0; i < ListResult.Items.Count; i++){
				string wStr = "";
				for(int j = 0; j < ListResult.Items[i].SubItems.Count; j++){
					string cStr = ListResult.Items[i].SubItems[j].Text;
					if( cStr == "" ){
						wStr = wStr + "\t";
					}else{
						wStr = wStr + "\t" + cStr ;
					}
				}
				wStr = wStr.Remove(0,1);
				sw.WriteLine(wStr);
			}
			sw.Close();

		}


	}
}
