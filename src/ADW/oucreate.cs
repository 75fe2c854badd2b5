/*
 * Builds organizational units in an Active Directory domain from a tab-indented text list. exec
 * first settles the domain through ouList_Check: the caller's string, the first usable list line,
 * or "." if the user says Yes to a dialog. Only then does ouCreateStart walk the list. There, each
 * line's leading tab count gives its depth, and ou_path holds the chain of OU names from the top
 * down. ou_make_path turns that chain into a distinguished name for ou_create; existing OUs are
 * skipped and failed lines are echoed back through ou_error.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Security.Principal;

namespace ADW
{
	class oucreate : edit_pare
    {
		private const string msg_title = "OU作成";

        private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
        }

        /// <summary>
        /// Converts the domain string with domainStr_Convert and prefixes the LDAP scheme before
        /// the existence check; if conversion fails it returns false without a lookup.
        /// </summary>
        private bool dc_check(string domain, ref string msg)
        {
            string domainSt=domain;
            if (CommonFunc.domainStr_Convert(ref domainSt, ref msg))
            {
                domainSt = "LDAP://" + domainSt;
                CommonFunc.debug_DomainPath(ref domainSt);
                return de_exists(domainSt, ref msg);
            }
            return false;
        }
        /// <summary>
        /// A non-empty domain argument is checked on its own and the list is never read. Otherwise
        /// only the first line that is not empty, not a # comment and not only tabs is examined. A
        /// leading tab there means the list has no domain line, which ends the run; any other text
        /// on that line is tried as the domain.
        /// </summary>
        private bool ouList_Check(TStringList oucreate_list, ref string domain){
			string msg = "";
			if( domain != ""){
				if( dc_check( domain , ref msg) ){
					return true;
				}else{
					errLogAdd(msg_title , msg , domain , "");
                    errLogAdd(msg_title, CommonFunc.EncloseQuota( "FQDN(example.local)もしくはDC=example,DC=local形式で指定してください") , domain, "");
					return false;
				}
			}
			for( int i = 0; i < oucreate_list.Count(); i ++ ){
				string ou_line = oucreate_list.Strings[i];
                if ((ou_line != "") && (ou_line.Substring(0,1) != "#") && (CommonFunc.RemoveTab(ou_line) != ""))
                {
					if(ou_line.Substring(0,1) == "\t"){
						ou_line = CommonFunc.RemoveTab(ou_line);
						errLogAdd(msg_title , "最初にタブが発見されました。有効なドメインの指定が見つかりません。ドメイン指定ボックスへドメインを入力してください" , ou_line , "");
						return false;
					}
					ou_line = CommonFunc.RemoveTab(ou_line);
					if( dc_check( ou_line , ref msg) ){
						return true;
					}else{
						// The dialog defaults to No (Button2), and No ends the run with false.
						DialogResult result = System.Windows.Forms.MessageBox.Show("リスト内にドメイン名が見つかりませんでした。\r\nこのコンピュータが現在参加しているドメイン名を使用しますか？", "警告",System.Windows.Forms.MessageBoxButtons.YesNo,System.Windows.Forms.MessageBoxIcon.Warning,MessageBoxDefaultButton.Button2);
						if( result == DialogResult.Yes ){
							// Through the ref parameter, exec then passes "." on to ouCreateStart.
							domain = ".";
							if( dc_check( domain , ref msg) ){
								return true;
							}else{
								errLogAdd(msg_title , msg , domain , "");
                                errLogAdd(msg_title, CommonFunc.EncloseQuota("FQDN(example.local)もしくはDC=example,DC=local形式で指定してください"), domain, "");
								return false;
							}
						}else{
							return false;
						}
					}
				}
			}
			errLogAdd(msg_title , "ドメインが指定されていないか、認識できませんでした" , "" , "");
            return false;
		}


        public void exec(TStringList oucreate_list, string domain)
        {
            if (!ouList_Check(oucreate_list, ref domain))
            {
                return;
            }
            errEntryAdd("[OU作成]");
            ouCreateStart(oucreate_list, domain);
            LogAdd(msg_title, "OU作成が終了しました", "", "");
        }
        /// <summary>
        /// depth is the tab count a top-level OU needs. It is 0 when domain is given, so an
        /// untabbed line is a top-level OU. It is -1 when domain is empty, so the first untabbed
        /// line is read as the domain and OUs need at least one tab. Example with domain set:
        /// "Sales" gives ou_path [Sales], then "\tTokyo" gives [Sales, Tokyo].
        /// </summary>
        private void ouCreateStart(TStringList oucreate_list, string domain)
        {
			string work_domain = domain;
			int depth = 0;
			if( work_domain == "" ){ depth = -1;
			}else{
				string msg="";
                CommonFunc.domainStr_Convert(ref work_domain, ref msg);
			}
			int depth_pos = depth;

			ArrayList ou_path = new ArrayList();
			for( int i = 0; i < oucreate_list.Count(); i ++ ){
				string ou_line = oucreate_list.Strings[i];
                // Lines of only tabs are not skipped here, but the tab loop never reaches a name
                // on them, so they create nothing.
                if ((ou_line != "") && (ou_line.Substring(0, 1) != "#"))
                {
					if( ou_line.Substring(0,1) != "\t" ){		// ライン最初がTabでない
						if( work_domain == "" ){	// ドメイン指定入力なし
							work_domain = CommonFunc.RemoveTab(ou_line);			// ドメインを登録
                            CommonFunc.domainStr_Convert(ref work_domain, ref ou_line);
							continue;
						}
						// An untabbed line starts a new top-level branch, so the old chain is
						// dropped and slot 0 is reserved for it.
						ou_path.Clear();
						ou_path.Add("");
					}
					// Each leading tab moves one level deeper and grows ou_path so the slot
					// exists; the first other character ends the scan because that branch always
					// breaks or returns.
					for( int j = 0; j < ou_line.Length ; j ++ ){
						if( ou_line.Substring(j,1) == "\t" ){
							depth_pos ++;
							if( depth_pos >= ou_path.Count ){
								ou_path.Add("");
							}
						}else{
							if( depth_pos == -1 ){
								errLogAdd(msg_title , "ドメインと同じ階層に文字列を発見しました。処理を中止します" , CommonFunc.RemoveTab( ou_line ), "" );
								return;
							}
							// Drops deeper levels left by earlier lines, so a sibling or shallower
							// line does not inherit the previous line's children.
							if(ou_path.Count-1 > depth_pos ){
								for( int depthWrk = ou_path.Count-1 ; depthWrk > depth_pos ; depthWrk -- ){
									ou_path.RemoveAt(depthWrk);
								}
							}
							ou_path[depth_pos]=CommonFunc.RemoveTab( ou_line );
							// An empty parent slot means a level was skipped. For example, "\t\tX"
							// under [Sales] gives [Sales, "", X], so X is reported and not
							// created.
							if((depth_pos >= 1) && (ou_path[depth_pos-1].ToString() == "")){
								errLogAdd( msg_title , "連続したタブが見つかりました" , ou_path[depth_pos].ToString() , "" );
								ou_error(ou_path);
								break;
							}
							ou_create(ou_path,work_domain);
							break;
						}
					}
					depth_pos = depth;
                    if (AbortCheck())
                    {
                        abortFunc();
                        break;
                    }
				}
			}
		}

		protected void ou_create(ArrayList ou_path , string domain ){
			string msg="";
	    	string target_dn = "LDAP://" + ou_make_path( ou_path , domain);
            CommonFunc.debug_DomainPath(ref target_dn);
            if (de_exists(target_dn, ref msg))
            {
				LogAdd(msg_title, "存在しています。スキップします", target_dn, "");
			} else{
                if (ou_create_obj(target_dn, ref msg))
                {
					LogAdd(msg_title , msg , target_dn ,"");
				}else{
					errLogAdd(msg_title , msg , target_dn , "");
					ou_error(ou_path);
				}
			}
		}
		/// <summary>
		/// Creates only the last OU component, and its parent must already exist, either from an
		/// earlier list line or from before the run. Any exception from binding or CommitChanges
		/// becomes false with a failure message in msg.
		/// </summary>
		private bool ou_create_obj( string dn , ref string msg ){
			try{
				string parent_dn = "LDAP://" + CommonFunc.GetParentDN( dn );
                CommonFunc.debug_DomainPath(ref parent_dn);
                if (! de_exists(parent_dn, ref msg))
                {
					msg = "親パスが存在しません";
					return false;
				}
				DirectoryEntry parent_de = new	DirectoryEntry( parent_dn , CommonFunc.debug_user , CommonFunc.debug_pass , AuthenticationTypes.Secure );
				string CNStr = "OU=" + CommonFunc.GetLeftCN( dn );
				DirectoryEntry child = parent_de.Children.Add( CNStr ,"OrganizationalUnit");
				child.CommitChanges();
				child.Dispose();
				parent_de.Dispose();
			}catch{
				msg = "作成に失敗しました";	return false;
			}
			msg = "作成しました";	return true;
		}
		
		/// <summary>
		/// Prepends each level so the deepest comes first: [Sales, Tokyo] with domain D gives
		/// "OU=Tokyo,OU=Sales,D", which is then passed through DNPath_comma_to_escComma.
		/// </summary>
		private string ou_make_path( ArrayList ou_path , string domain ){
			string path_wrk = "";
			string temp = "";
			for( int i = 0, count = ou_path.Count ; i < count ; i ++ ){
				temp = ou_path[i].ToString();
				temp = "OU=" + temp;
				path_wrk = temp + ","+ path_wrk ;
			}
			path_wrk +=	domain ;
            path_wrk = CommonFunc.DNPath_comma_to_escComma(path_wrk);
			
			return path_wrk;
		}

		/// <summary>
		/// Writes each non-empty level with one tab per level, so [Sales, Tokyo] yields "Sales" and
		/// "\tTokyo", the same indented form as the input list.
		/// </summary>
		protected virtual void ou_error( ArrayList ou_path_array ){
			string logStr = "";
			for(int i = 0 , x = ou_path_array.Count ; i < x ; i ++ ){
				if( ou_path_array[i].ToString() == "" ){
					logStr = logStr + "\t";
				}else{
					errEntryAdd( logStr +ou_path_array[i].ToString() );
					logStr = logStr + "\t";
				}
			}
		}
	}
}
