/*
 * Shared base code for bulk Active Directory work through System.DirectoryServices. edit_pare
 * holds the per-row parameter ini, a one-slot cache each for the last unreachable and the last
 * reachable domain root, and result counters. import_obj builds on it: it reads CSV text into a
 * ListView, maps the header to attribute names, and for each row rebuilds the parameter set. It
 * then creates the object under its parent through the virtual Create_Account. readOnAD repeats
 * the existence checks for reading from AD and adds exclusion-list matching and progress
 * reporting.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


using System.DirectoryServices;
using ActiveDs;


namespace ADW
{
	//EditItems 親クラス
	//EditGAccountsParam,EditUserParam で共用する定数や
	//関数などを持たせています
	class edit_pare
	{
		public const string param_ini_FileName = "param.ini";
		public static string param_sec = "param_sec";
		public static int max_item = preview.get_max_item_static();
		/// <summary>
		/// Must be assigned before exec, since Set_JParam_to_EParam passes it to
		/// CommonFunc.ParamTableRev for every header name.
		/// </summary>
		public IniFile paramTable;

        public dele_LogAdd LogAdd;
        public dele_LogAdd errLogAdd;
        public dele_errEntryAdd errEntryAdd;
        public dele_AbortCheck AbortCheck;

		/// <summary>
		/// Rebuilt for each CSV row by Make_Param_ini, so while Create_Object and Create_Account
		/// run it holds only the current row's values.
		/// </summary>
		protected MemIniFile param_ini;

		/// <summary>
		/// Normalised domain roots from CommonFunc.DCtoDCDN; each slot holds one domain, and a
		/// newly probed domain overwrites the slot its result belongs to.
		/// </summary>
		protected string error_domain_cache = "";
		protected string success_domain_cache = "";

		private uint errCnt = 0;
		private uint sucCnt = 0;

        /// <summary>
        /// Writes one row into param_ini under param_sec, one key per mapped header name, starting
        /// at column 1 because column 0 is the object path. Once both a homeDrive and a
        /// homeDirectory column have been seen, in either order, the homeDrive value moves to key
        /// homeDrive of section homeDirectory_option, read with default Z:. The flags then reset.
        /// </summary>
        protected void Make_Param_ini(ListViewItem lvitm, string[] param)
        {
            // Cleared first so keys from the previous row do not carry into this one.
            param_ini.Clear();

            string Sec = param_sec;

            bool homeDrive_flag = false;
            bool homeDirectory_flag = false;

            // Fields beyond the header have no attribute name and are not written.
            for (int i = 1; i < lvitm.SubItems.Count && i < param.Length; i++)
			{
                if (param[i] == "-")
					continue;

                param_ini.WriteString(Sec, param[i], lvitm.SubItems[i].Text);

				if (param[i].ToLower() == "homedrive")
					homeDrive_flag = true;

				if (param[i].ToLower() == "homedirectory")
					homeDirectory_flag = true;

				if (homeDrive_flag)
				{
					if (homeDirectory_flag)
					{
						param_ini.WriteString("homeDirectory_option", "homeDrive", param_ini.ReadString(Sec, "homeDrive", "Z:"));
						param_ini.DeleteKey(Sec, "homeDrive");
						homeDrive_flag = false;
						homeDirectory_flag = false;
					}
				}
			}
		}

		//ListViewItemを１つのcsv文字列にして返す
		protected string Rec_to_csv(ListViewItem lvitm)
		{
			string ret = "";
			// Fields are joined as they are, with no quoting or escaping.
			ret = lvitm.Text;
			for (int i = 1; i < lvitm.SubItems.Count; i++)
				ret = ret + "," + lvitm.SubItems[i].Text;
			return ret;
		}

        /// <summary>
        /// Returns true only when DomainPath itself can be bound. If the domain root equals
        /// error_domain_cache the call fails at once; if it differs from success_domain_cache the
        /// root is bound once and the outcome cached. msg tells the cases apart: ドメインへアクセスできません for
        /// the domain, アクセスできません for the object. Create_Object compares against the first string
        /// verbatim.
        /// </summary>
        public bool de_exists(string DomainPath, ref string msg)
        {
            Application.DoEvents();		//キャンセル可能

			//---成功しているドメイン名に対して
			string tmp_DomainPath = CommonFunc.DCtoDCDN(DomainPath);

			if (tmp_DomainPath == error_domain_cache)
			{
				msg = "ドメインへアクセスできません";
				return false;
			}

			if (tmp_DomainPath != success_domain_cache)
			{
				CommonFunc.debug_DomainPath(ref tmp_DomainPath);
				DirectoryEntry de1 = new DirectoryEntry(tmp_DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
				// Reading NativeObject forces the actual bind; constructing a DirectoryEntry alone
				// does not contact the directory.
				try{ object adsObj1 = de1.NativeObject;}
				catch
				{
					msg = "ドメインへアクセスできません";
					error_domain_cache = CommonFunc.DCtoDCDN(DomainPath);
					return false;
				}
				finally{ de1.Dispose();}
				success_domain_cache = CommonFunc.DCtoDCDN(DomainPath);
			}

			//----通常のドメインアクセス
			DirectoryEntry de = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
			try{ object adsObj = de.NativeObject;}
			catch
			{
				msg = "アクセスできません";
				return false;
			}
			finally{ de.Dispose();}

			return true;
		}

        /// <summary>
        /// Same checks as de_exists, but the final path also goes through
        /// CommonFunc.debug_DomainPath and the entry is not disposed. On true the caller receives
        /// the bound entry in de and owns its disposal; on an early domain failure de stays null.
        /// </summary>
        public bool de_exists_getObj(string DomainPath, ref string msg, out DirectoryEntry de)
        {
            Application.DoEvents();		//キャンセル可能

			de = null;

			//---成功しているドメイン名に対して
			string tmp_DomainPath = CommonFunc.DCtoDCDN(DomainPath);

			if (tmp_DomainPath == error_domain_cache)
			{
				msg = "ドメインへアクセスできません";
				return false;
			}

			if (tmp_DomainPath != success_domain_cache)
			{
				CommonFunc.debug_DomainPath(ref tmp_DomainPath);
				DirectoryEntry de1 = new DirectoryEntry(tmp_DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
				try{ object adsObj1 = de1.NativeObject;}
				catch
				{
					msg = "ドメインへアクセスできません";
					error_domain_cache = CommonFunc.DCtoDCDN(DomainPath);
					return false;
				}
				finally{ de1.Dispose();}
				success_domain_cache = CommonFunc.DCtoDCDN(DomainPath);
			}

			//----通常のドメインアクセス
            CommonFunc.debug_DomainPath(ref DomainPath);
            de = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
			try{ object adsObj = de.NativeObject;}
			catch
			{
				msg = "アクセスできません";
				return false;
			}

			return true;
		}

		public void errCountUp()
		{
			errCnt++;
		}
		public uint errCount()
		{
			return errCnt;
		}

		public void sucCountUp()
		{
			sucCnt++;
		}
		public uint sucCount()
		{
			return sucCnt;
		}
	}

	/*-----------------------------------------------*/
	//ユーザを作る へ引数を渡します
	class import_obj : edit_pare
	{
		/// <summary>
		/// exec processes every item in this view, including any already present before the call,
		/// so it must be set first.
		/// </summary>
		protected ListView lv;

        public PanelLogAdd_dele PanelLogAdd;

		/// <summary>
		/// Receives each error line through warningLogAdd and must be assigned before any error is
		/// logged.
		/// </summary>
		public TStringList logBuff;
		public dele_LogAdd LogAdd_imp;
		public dele_LogAdd errLogAdd_imp;

		const string msg_title_str = "インポート[アカウント]";
		/// <summary>
		/// Number of errors logged through errLogAdd since construction, or -1 after abortFunc;
		/// exec returns it.
		/// </summary>
		int err;

		/// <summary>
		/// Routes the inherited LogAdd and errLogAdd through the internal methods, so each log also
		/// reaches LogAdd_imp or errLogAdd_imp and PanelLogAdd, which must be assigned before use.
		/// </summary>
		public import_obj()
		{
            LogAdd = new dele_LogAdd(LogAdd_internal);
            errLogAdd = new dele_LogAdd(errLogAdd_internal);
        }

		//サブクラスで定義してください
		protected virtual string msg_title()
		{
			return msg_title_str;
		}


        private void LogAdd_internal(string sec, string mes, string dn, string opt_mes)
        {
            // The sec argument is ignored and replaced by msg_title(), so a subclass overriding
            // msg_title gets its own heading in the report.
            LogAdd_imp(msg_title(), mes, dn, opt_mes);				//FReport用

            // The panel line gets a tab and the normalised DN appended only when dn is non-empty.
            if (dn != "")
                mes += "\t" + CommonFunc_R.DNtoRegularization(dn);

            PanelLogAdd(mes);			//PanelLog用
		}

        private void errLogAdd_internal(string sec, string mes, string dn, string opt_mes)
        {
            errLogAdd_imp(msg_title(), mes, dn, opt_mes);		//FReport用

			if (dn != "")
				mes += "\t" + CommonFunc_R.DNtoRegularization(dn);

            PanelLogAdd(mes);				//PanelLog用

			// This call is what makes err count errors; plain LogAdd never touches it.
			warningLogAdd(mes);
        }

		private void warningLogAdd(string mes)
		{
			logBuff.Add(mes);					//FWar用
			err++;
		}

		//任意の処理が異常終了した場合の後始末
		protected virtual void abortFunc()
		{
			LogAdd(msg_title(), "中止されました", "", "");

			// Overwrites any error count so exec reports the run as cancelled.
			err = -1;
		}

		
		//ドメイン名の置き換え
		//NEWドメイン名で上書きする
		public static string replaceNewDomain(string dn, string newDomain)
		{
			// Cuts dn at the first dc= in any case and appends newDomain. For example,
			// CN=a,OU=b,DC=old,DC=local with DC=new,DC=com gives CN=a,OU=b,DC=new,DC=com. dn must
			// contain dc=, otherwise IndexOf returns -1 and Remove throws; exec checks DCtoDCDN
			// first.
			string tmp_str = dn.ToLower();
			return dn.Remove(tmp_str.IndexOf("dc=")) + newDomain;
		}

		//glb_user_list:TStringList		TCategory.GetUserList で取得
		//domain:		ドメインデビューだけでなく、よりパス名に近い文字列で
		//				コンテナ名がわかり、ConvertcvsPath か同等処理を行って
		//				あれば、それでパスをつくります
		//				
		//戻り値は正常終了で 0 中断は -1 異常終了は 1 以上の数字で返ります
        public int exec(TStringList user_list, string domain)
        {
            // Returns 0 at once when user_list has at most one line. Otherwise it loads param.ini
            // from CommonFunc.crd, fills lv and maps the header. For each row it rebuilds
            // param_ini, requires a DC= part, moves the path into the target domain and calls
            // Create_Object. The result is 0, the error count, or -1 after a cancel.
            if (user_list.Count() <= 1)
                return 0;

            param_ini = new MemIniFile(CommonFunc.crd + param_ini_FileName);
            Set_msgTitle();

            ReadOnCSV(user_list, lv);

            string[] param = GetHeader(user_list);
            Set_JParam_to_EParam_interface(ref param);

            string DomainPath;
            for (int i = 0; i < lv.Items.Count; i++)
            {
                Make_Param_ini(lv.Items[i], param);

                DomainPath = CommonFunc.RemovalQuota(lv.Items[i].Text);

                if (CommonFunc.DCtoDCDN(DomainPath) == "")
                {
                    errLogAdd(msg_title(), "パスにドメイン名(DC=xxx)が含まれていません", DomainPath, "");
                    // Rows skipped here continue before the abort check below.
                    continue;
                }


                DomainPath = replaceNewDomain(DomainPath, domain);

                if (Create_Object(DomainPath))
                    LogAdd(msg_title(), "作成成功", DomainPath, "");

                // Checked once per processed row, so a cancel takes effect between rows.
                if (AbortCheck.Invoke())
                {			//キャンセルされているかチェック
                    abortFunc();
                    break;
                }
            }

            return err;
        }

		//アカウント作成へのパラメータ引き渡し
		protected virtual void Set_msgTitle()
		{
		}

		//文字列に定義された記号をADに設定する数値へ変換
		//引数へ直接、変数を渡してほしいので intで返すのは行わない      
		protected virtual void Set_JParam_to_EParam_interface(ref string[] param)
		{
			// Maps with the user type index; a subclass can override to pass another index.
			Set_JParam_to_EParam(AdsiEdit.AdwParamValue.user_TypeIndex,ref param);
		}

		//アカウント作成(サブクラスで定義させてください)
		protected virtual bool Create_Account(string DomainPath, DirectoryEntry de_parent)
		{
			// Returns false, so Create_Object reports no success unless a subclass overrides this.
			return false;
		}

		//文字列に定義された記号をADに設定する数値へ変換
		//引数へ直接、変数を渡してほしいので intで返すのは行わない      
		protected void Set_JParam_to_EParam(int type_i, ref string[] param)
		{
			for( int i = 0; i < param.Length; i++ )
			{
                // Columns marked non_use become -, which Make_Param_ini skips; every other name,
                // index 0 included, is translated through ParamTableRev with paramTable.
                if (param[i] == preview.non_use)
                {
                    param[i] = "-";
                    continue;
                }

                param[i] = CommonFunc.ParamTableRev(type_i, param[i], paramTable);
			}
        }

        //------------------------------------------------
        //共通で必要になるのでここに持ってきました
        //------------------------------------------------
        protected void ReadOnCSV(TStringList csv_st, ListView lv)
        {
            TStringList csv_buff = new TStringList();			//それぞれの要素分割に使う
            ListViewItem lvitm;

            for (int i = 0; i < csv_st.Count(); i++)
            {
                // Lines shorter than 2 characters are dropped, which also keeps the Substring(0,
                // 2) below in range.
                if (csv_st.Strings[i].Length < 2)
                    continue;

                // Comment lines starting with # or a quoted # are skipped; this includes the
                // #AdsPath header line, which GetHeader reads separately.
                if (csv_st.Strings[i] == "" || csv_st.Strings[i].Substring(0, 1) == "#" || csv_st.Strings[i].Substring(0, 2) == "\"#")
                    continue;

                CommonFunc.DivCommna(csv_st.Strings[i], ref csv_buff);

                //ヘッダーが足りない場合は足す
                if (csv_buff.Count() > lv.Columns.Count)
                {
                    // colCount is captured first because Columns.Count grows inside the loop; new
                    // columns get blank headers so every field has a column.
                    int colCount = lv.Columns.Count;
                    for (int k = 1; k <= csv_buff.Count() - colCount; k++)
                        lv.Columns.Add("");
                }


                //項目_csvbuff_sが DNと異常なら追加しない
                if (csv_buff.Strings[0] == "")
                    continue;

                //アイテムをリストビューに入れる
                lvitm = lv.Items.Add(csv_buff.Strings[0]);					//AdsPathの項目
                // SubItems already holds the item text at index 0, so field k lands at
                // SubItems[k], matching header index k in Make_Param_ini.
                for (int k = 1; k < csv_buff.Count(); k++)
                    lvitm.SubItems.Add(csv_buff.Strings[k]);
            }

            //サブアイテム記入抜けをなくす
            int fillMaxLines = lv.Columns.Count;
            // Pads every item to the final column count, since rows read before a column was added
            // are shorter.
            for (int k = 0; k < lv.Items.Count; k++)
            {
                int itmCount = lv.Items[k].SubItems.Count;

                for (int j = itmCount; j < fillMaxLines; j++)
                    lv.Items[k].SubItems.Add("");
            }
        }

        protected string[] GetHeader(TStringList csv_st)
        {
            string attr_str = "";
            string tmpstr = "";
            int i;

            for (i = 0; i < csv_st.Count(); i++)
            {
                tmpstr = csv_st.Strings[i];

                if (tmpstr == "" || tmpstr.IndexOf(',') < 0)
                    continue;

                tmpstr = tmpstr.Substring(0, tmpstr.IndexOf(','));

                if (string.Compare("#adspath", tmpstr, true) == 0)
                {
                    attr_str = csv_st.Strings[i];
                    break;
                }

                // The check comes after the match test, so index 10 is still examined before 10 >
                // 9 breaks.
                if (i > 9)
                    break;
            }

            TStringList strls = new TStringList();
            CommonFunc.DivCommna(attr_str, ref strls);

            string[] ret = new string[strls.Count()];
            ret[0] = "AdsPath";
            for (i = 1; i < strls.Count(); i++)
                ret[i] = strls.Strings[i];

            return ret;
        }

		//---------------------------------------------
		//オブジェクトの生成
		//---------------------------------------------
		//EditItems.cs のImportObjで生成したオブジェクトを入力します
        protected bool Create_Object(string DomainPath)
        {
            // Creates nothing itself. It refuses when the path exists or the domain is
            // unreachable, then binds the parent DN. The parent's class must be TADTypes
            // domaindns, organizationalunit, builtindomain or container. It then hands the bound
            // parent to Create_Account.
            CommonFunc.debug_DomainPath(ref DomainPath);
            string msg = "";
            if (de_exists(DomainPath, ref msg))
            {
                errLogAdd(msg_title(), "存在しています", DomainPath, "");
                return false;
            }

            // Only the domain-level string stops here; アクセスできません means the object is absent, which
            // is the case where creation goes ahead.
            if (msg == "ドメインへアクセスできません")
            {
                errLogAdd(msg_title(), msg, DomainPath, "");
                return false;
            }

            //----------------------------
            //親オブジェクトの取得
            //　親オブジェクトがなければ作成できないのでチェック
            //----------------------------
            string ParentPath = "LDAP://" + CommonFunc.GetParentDN(DomainPath);
            CommonFunc.debug_DomainPath(ref ParentPath);
		
            DirectoryEntry de2 = new DirectoryEntry(ParentPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
            try
            {
                object nativeObj = de2.NativeObject;
            }
            catch
            {
                errLogAdd(msg_title(), "親オブジェクトが取得できません", DomainPath, "");
                de2.Dispose();

                return false;
            }
		
			string SchemaName = de2.SchemaClassName;

            //ホスティングならドメインの親がコンテナ以外許可しない
            bool isParentContainer = true;
			// isParentContainer starts true and is cleared for the four accepted kinds, so any
			// other schema class rejects the row.
			switch(CommonFunc.ADTypejudge(SchemaName))
			{
				case TADTypes.domaindns:
					isParentContainer = false;
					break;
				case TADTypes.organizationalunit:
					isParentContainer = false;
					break;
				case TADTypes.builtindomain:
					isParentContainer = false;
					break;
				case TADTypes.container:
					isParentContainer = false;
					break;
			}

			if( isParentContainer )
			{
                errLogAdd(msg_title(), "親オブジェクトがコンテナではありません", DomainPath, "");
				de2.Dispose();
				return false;
			}
		
			// de2 is disposed as soon as Create_Account returns, so an implementation must not
			// keep it.
			bool created = Create_Account(DomainPath, de2);
			de2.Dispose();
			return created;
		}
	}

	//AD上からオブジェクトを取得する
	class readOnAD
	{
		/// <summary>
		/// g_cnt counts all objects read; g_cnt_sub counts since the last status update.
		/// </summary>
		protected int g_cnt = 0;		//全体のカウント
		protected int g_cnt_sub = 0;	//ステータスへの表示用

        public dele_LogAdd LogAdd;
        public dele_LogAdd errLogAdd;
        public dele_errEntryAdd errEntryAdd;
        public dele_AbortCheck AbortCheck;
        public dele_StatusPanelUpdate StatusPanelUpdate;
		/// <summary>
		/// Set by the caller; SerchExclude and ListRemoveBlank read and modify these collections
		/// directly.
		/// </summary>
		public ListBox.ObjectCollection read_selectList;
		public ListBox.ObjectCollection read_excludeList;

		protected string error_domain_cache = "";
		protected string success_domain_cache = "";

		/// <summary>
		/// Same logic and msg strings as edit_pare.de_exists, with caches kept per readOnAD
		/// instance.
		/// </summary>
		public bool de_exists(string DomainPath, ref string msg)
        {
            Application.DoEvents();		//キャンセル可能

			//---成功しているドメイン名に対して
			string tmp_DomainPath = CommonFunc.DCtoDCDN(DomainPath);

			if (tmp_DomainPath == error_domain_cache)
			{
				msg = "ドメインへアクセスできません";
				return false;
			}

			if (tmp_DomainPath != success_domain_cache)
			{
				CommonFunc.debug_DomainPath(ref tmp_DomainPath);
				DirectoryEntry de1 = new DirectoryEntry(tmp_DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
				try{ object adsObj1 = de1.NativeObject;}
				catch
				{
					msg = "ドメインへアクセスできません";
					error_domain_cache = CommonFunc.DCtoDCDN(DomainPath);
					return false;
				}
				finally{ de1.Dispose();}

				success_domain_cache = CommonFunc.DCtoDCDN(DomainPath);
			}

			//----通常のドメインアクセス
			DirectoryEntry de = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
			try{ object adsObj = de.NativeObject;}
			catch
			{
				msg = "アクセスできません";
				return false;
			}
			finally{ de.Dispose();}

			return true;
		}

        /// <summary>
        /// Same as edit_pare.de_exists_getObj: on true the caller owns the returned entry.
        /// </summary>
        public bool de_exists_getObj(string DomainPath, ref string msg, out DirectoryEntry de)
        {
            Application.DoEvents();		//キャンセル可能

			de = null;

			//---成功しているドメイン名に対して
			string tmp_DomainPath = CommonFunc.DCtoDCDN(DomainPath);

			if (tmp_DomainPath == error_domain_cache)
			{
				msg = "ドメインへアクセスできません";
				return false;
			}

			if (tmp_DomainPath != success_domain_cache)
			{
				CommonFunc.debug_DomainPath(ref tmp_DomainPath);
				DirectoryEntry de1 = new DirectoryEntry(tmp_DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
				try{ object adsObj1 = de1.NativeObject;}
				catch
				{
					msg = "ドメインへアクセスできません";
					error_domain_cache = CommonFunc.DCtoDCDN(DomainPath);
					return false;
				}
				finally{ de1.Dispose();}

				success_domain_cache = CommonFunc.DCtoDCDN(DomainPath);
			}

			//----通常のドメインアクセス
            CommonFunc.debug_DomainPath(ref DomainPath);
            de = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
			try{ object adsObj = de.NativeObject;}
			catch
			{
				msg = "アクセスできません";
				return false;
			}

			return true;
		}

		public bool dc_exists(string DomainPath)
		{
			bool ret = false;

			// True when the path contains dc= in any case, e.g. CN=x,DC=corp.
			if( DomainPath.ToLower().IndexOf("dc=") > -1 )
				ret = true;

            return ret;
		}

        protected bool SerchExclude(string ADsPath, string mode)
        {
			// Whole-path match ignoring case; the first match is logged under mode with the list's
			// own spelling.
			ADsPath = ADsPath.ToLower();
            for (int i = 0; i < read_excludeList.Count; i++)
            {
				if (read_excludeList[i].ToString().ToLower() == ADsPath)
				{
					LogAdd(mode, "処理から除外しました", read_excludeList[i].ToString(), "");
					return true;
				}
			}
            return false;
        }

        //リストの余計な項目削除
        protected void ListRemoveBlank()
        {
			// Walks backwards so RemoveAt does not shift items not yet visited.
			for(int i=read_selectList.Count - 1 ; i >= 0 ; i--)
			{
                if (read_selectList[i].ToString() == "")
                    read_selectList.RemoveAt(i);
			}

			for(int i=read_excludeList.Count - 1 ; i >= 0 ; i--)
			{
                if (read_excludeList[i].ToString() == "")
                    read_excludeList.RemoveAt(i);
			}
        }

		protected void cntUp()
		{
			g_cnt ++;
			g_cnt_sub ++;

			// Status text refreshes on every 30th object, e.g. at 30, 60 and 90. DoEvents still
			// runs on every call so a cancel stays responsive.
			if( g_cnt_sub >= 30 )
			{
				g_cnt_sub = 0;
				StatusPanelUpdate(g_cnt.ToString() + " 個取得");
			}

			Application.DoEvents();		//キャンセル可能
		}

	}


}
