/*
 * Runs an import of directory data described by an INI-style export manifest. Each section of the
 * manifest (ou, user, group, computer, group_membership) lists data files that sit in the
 * manifest's own folder. open_exportFile checks a manifest before import: it builds a bit mask of
 * the sections present and collects messages for missing files. exec then reads the manifest,
 * resolves the target domain and runs the enabled sections in a fixed order, stopping once a stage
 * returns false. Each stage passes every listed file to a per-type importer that carries this
 * class's logging and abort delegates, adds up the warning counts, and may ask the user whether to
 * continue.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace ADW
{
  /// <summary>
  /// Holds the manifest section and key names, plus the host's logging, abort and status callbacks
  /// that the import code hands on to its per-type importers.
  /// </summary>
  class exp_imp_domain
  {
    protected const string export_ini_name = "adw.exp";

    protected const string export_ini_passwordfile = "import_user_password";

    public const string ini_sec_ou = "ou";
    public const string ini_sec_user = "user";
    public const string ini_sec_group = "group";
    public const string ini_sec_computer = "computer";
    public const string ini_sec_groupmembershp = "group_membership";
    //一般
    public const string ini_sec_general = "general";
    protected const string ini_sec_general_domain = "domain";
    protected const string ini_sec_general_password = "password";
    public const string ini_sec_general_password_word = "random";

    protected const string export_filename_ou = "ou.dat";
    protected const string export_filename_user = "user.dat";
    protected const string export_filename_group = "group.dat";
    protected const string export_filename_pc = "computer.dat";
    protected const string export_filename_groupmembership = "groupmember.dat";

    public dele_LogAdd LogAdd;
    public dele_LogAdd errLogAdd; 
    public dele_AbortCheck AbortCheck;
    public dele_StatusPanelUpdate StatusPanelUpdate;
    public TextBox exp_imp_LogTextBox;
    /// <summary>
    /// Handed to the user, group and computer importers through import_obj_setParam.
    /// </summary>
    public IniFile paramTable;
    
    /// <summary>
    /// Set by read_ini; every import stage reads its file lists and general settings from it, so
    /// read_ini has to run first.
    /// </summary>
    protected IniFile export_ini;

    /// <summary>
    /// Shows the collected warning lines in a modal dialog and returns the dialog's answer, so true
    /// means the user chose to go on; the dialog is disposed before returning.
    /// </summary>
    protected bool ShowWarning(string title,int err,TStringList warningLog_l)
    {
      exp_imp_warningDlg warningdlg = new exp_imp_warningDlg();
      bool ContinueFlg = false;
      if (warningdlg.ShowDlg(title, warningLog_l.Text))
      {
        ContinueFlg = true;
      }
      else
      {
        ContinueFlg = false;
      }
      warningdlg.Dispose();
      return ContinueFlg;
    }

    

  }


  class import_domain : exp_imp_domain
	{
    /// <summary>
    /// Passed as the section argument of every LogAdd and errLogAdd call made directly by this
    /// class.
    /// </summary>
    private const string msg_title = "インポート";

    /// <summary>
    /// Set by the caller; each flag turns one stage of startImport on or off.
    /// </summary>
    public bool import_flg_ou;
    public bool import_flg_user;
    public bool import_flg_group;
    public bool import_flg_pc;
    public bool import_flg_group_membership;
    
    /// <summary>
    /// When true, stages that collected warnings return true without showing the warning dialog.
    /// </summary>
    public bool warning_ContinueFlg;

    /// <summary>
    /// The manifest's folder with a trailing backslash, set by read_ini; it prefixes the data file
    /// paths and the password CSV names.
    /// </summary>
    string imp_crd;

    
    //impoer.ini上のセクション名と日本語の文字列のリンク
    public static string import_j_str_ou = "OU";
    public static string import_j_str_user = "ユーザ";
    public static string import_j_str_group = "グループ";
    public static string import_j_str_computer = "コンピュータ";
    public static string import_j_str_groupmenbership = "グループメンバシップ";

    
    //ファイルを開く
    public static string open_exportFile(string fn, ref int sec_flg, ref TStringList msg)
    {
      //フォルダ名
      string fn_directory = Path.GetDirectoryName(fn);

      // A separate, local IniFile; the inherited export_ini field is not touched here.
      IniFile export_ini = new IniFile(fn);
      

      // sec_flg is a bit mask: ou=1, user=2, group=4, computer=8, group_membership=16; a manifest
      // with ou and group sections gives 1+4=5.
      sec_flg = 0;
      if (export_ini.ExistsSection(ini_sec_ou))
      {
        sec_flg = 1;
        fileExistsCheck(export_ini, ini_sec_ou, fn_directory, ref msg);
      }
      
      if (export_ini.ExistsSection(ini_sec_user))
      {
        sec_flg = sec_flg + 2;
        fileExistsCheck(export_ini, ini_sec_user, fn_directory, ref msg);
      }
      
      if (export_ini.ExistsSection(ini_sec_group))
      {
        sec_flg = sec_flg + 4;
        fileExistsCheck(export_ini, ini_sec_group, fn_directory, ref msg);
      }

      if (export_ini.ExistsSection(ini_sec_computer))
      {
        sec_flg = sec_flg + 8;
        fileExistsCheck(export_ini, ini_sec_computer, fn_directory, ref msg);
      }
      
      if (export_ini.ExistsSection(ini_sec_groupmembershp))
      {
        sec_flg = sec_flg + 16;
        fileExistsCheck(export_ini, ini_sec_groupmembershp, fn_directory, ref msg);
      }

      // The result is two lines, the source domain from the general section and a password note;
      // the second line stays empty when the password key is missing or empty.
      string domain_str = export_ini.ReadString(ini_sec_general, ini_sec_general_domain, "") + "ドメインのデータです";

      string password_str = export_ini.ReadString(ini_sec_general, ini_sec_general_password, "");
      if(password_str != ""){
        // The value "random" means passwords are random; any other value is shown as the password
        // itself.
        if (password_str == ini_sec_general_password_word)
        {
          password_str = "ユーザパスワードはランダムです";
        }
        else
        {
          password_str = "ユーザパスワードは" + password_str  +  "です";
        }
      }
      
      return domain_str + "\r\n" + password_str;
 
    }

    /// <summary>
    /// Each key in the section has a file name as its value, relative to the manifest folder; one
    /// message is added to msg for every file not found, and nothing is returned.
    /// </summary>
    static private void fileExistsCheck(IniFile exp_ini, string exp_sec, string exp_crd,ref TStringList msg)
    {
      TStringList fn_list = new TStringList();
      fn_list.Text = exp_ini.ReadKeys(exp_sec);

      for (int i = 0; i < fn_list.Count(); i++)
      {
        string fn = exp_ini.ReadString(exp_sec, fn_list.Strings[i], "");
        if (!File.Exists(exp_crd + "\\" + fn))
        { 
          msg.Add("インポートファイルが見つかりません　" + exp_crd + "\\" + fn );
        }

      }
    }

    //パネルloglistの更新
    void PanelLogAdd(string msg)
    {
      // Also handed to the importers as their PanelLogAdd delegate, so their panel output lands in
      // the same text box.
      exp_imp_LogTextBox.AppendText(msg + "\r\n");
    }

    /// <summary>
    /// Handed only to the group membership importer as its errEntryAdd callback; the body does
    /// nothing with what it receives.
    /// </summary>
    void errEntryAdd(string mes)
    {
    }

    //インポート実行
    public void exec(string fn)
    {
      // Must come before the stages so that export_ini and imp_crd are set.
      read_ini(fn);

      // "." is passed in and domainStr_Convert resolves it into the target domain; if it fails, msg
      // holds the error text.
      string new_domain = ".";
      string msg = "";
      // If the domain cannot be resolved, both error lines are logged and no stage runs.
      if (!CommonFunc.domainStr_Convert(ref new_domain, ref msg))
      {
        errLogAdd(msg_title, msg, "", "");
        errLogAdd(msg_title, "ドメインへアクセスできません。中止します", "", "");
        return;
      }
      
      PanelLogAdd("インポートを開始します\r\n");
      LogAdd(msg_title, "インポートを開始します", "", "");
      startImport(new_domain);
      PanelLogAdd("インポートが終了しました\r\n");
      LogAdd(msg_title, "インポートが終了しました","","");

    }

    void read_ini(string fn)
    {
      // The trailing backslash is needed because read_section joins this prefix and the file name
      // directly.
      imp_crd = Path.GetDirectoryName(fn) + "\\";
      export_ini = new IniFile(fn);

    }

    /// <summary>
    /// Later stages run only while flg is still true; a disabled stage leaves flg unchanged, so
    /// with ou off and user failing, the group, computer and membership stages are all skipped.
    /// </summary>
    void startImport(string new_domain)
    {
      //カウンタはこのメソッドではリセットしない

      bool flg = true;
      //ou
      if (import_flg_ou)
      {
        flg = import_ou(new_domain);
      }
      //user
      if (import_flg_user)
      {
        if (flg)
        {
          flg = import_user(new_domain);
        }
      }
      //group
      if (import_flg_group)
      {
        if (flg)
        {
          flg = import_group(new_domain);
        }
      }

      //pc
      if (import_flg_pc)
      {
        if (flg)
        {
          flg = import_pc(new_domain);
        }
      }

      //groupmembership
      if (import_flg_group_membership)
      {
        if (flg)
        {
          flg = import_groupmembership(new_domain);
        }
      }

    }

    /// <summary>
    /// Replaces fn_list with the section's key names, then overwrites each entry in place with
    /// imp_crd plus that key's value, giving full data file paths in key order.
    /// </summary>
    void read_section(string sec, ref TStringList fn_list)
    {
      fn_list.Clear();
      fn_list.Text = export_ini.ReadKeys(sec);

      for (int i = 0; i < fn_list.Count() ; i++)
      {
        fn_list.Strings[i] = imp_crd + export_ini.ReadString(sec, fn_list.Strings[i], "");
      }

    }

    /// <summary>
    /// Returns false on cancellation so startImport skips every later stage.
    /// </summary>
    bool import_ou(string to_domain)
    {
      TStringList fn_list = new TStringList();

      PanelLogAdd("OU構造をインポートします");
      LogAdd(msg_title, "OU構造をインポートします","","");
      read_section(ini_sec_ou, ref fn_list);

      if (import_ou_exec(to_domain, fn_list))
      {
        PanelLogAdd("OUインポートが終了しました\r\n");
        LogAdd(msg_title, "OUインポートが終了しました","","");
        return true;
      }
      else
      {
        PanelLogAdd("キャンセルされました\r\n");
        LogAdd(msg_title, "キャンセルされました","","");
        return false;
      }
    }
    
    //OUインポートした
    bool import_ou_exec(string to_domain, TStringList fn_list)
    {
      // Collects the warning lines the importer reports; it becomes the text of the warning
      // dialog.
      TStringList logBuff = new TStringList();

      // The OU importer gets its delegates field by field instead of through import_obj_setParam,
      // and no paramTable.
      import_ou import_ou_obj = new import_ou();

      import_ou_obj.LogAdd_imp = LogAdd;
      import_ou_obj.errLogAdd_imp = errLogAdd;
      import_ou_obj.AbortCheck = AbortCheck;
      import_ou_obj.logBuff = logBuff;
      import_ou_obj.PanelLogAdd = PanelLogAdd;
      
      int err = 0;
      int iret = 0;

      string fn_path;
      
      // The source domain recorded in the manifest, passed to the importer together with the
      // target domain.
      string fn_domain = export_ini.ReadString(ini_sec_general, ini_sec_general_domain, "");

      TStringList buff = new TStringList();
      for (int i = 0; i < fn_list.Count() ; i++)
      {
        fn_path = fn_list.Strings[i];
        buff.LoadFromFile(fn_path);
        iret = import_ou_obj.exec(buff, to_domain, fn_domain);
        // -1 from an importer means the stage was aborted: it stops at that file with no warning
        // dialog and reports cancellation; any other value is a warning count added to err.
        if (iret == -1)
        {
          return false;
        }
        err += iret;
        
      }

      // The dialog appears only when some warnings were counted and they were not approved in
      // advance; its answer becomes the stage's result.
      if (err !=0 && !warning_ContinueFlg)
      {
        PanelLogAdd(err.ToString() + "件の警告があります\r\n続行しますか？");
        logBuff.Add(err.ToString() + "件の警告があります\r\n続行しますか？");
        return ShowWarning("OUインポートエラー",err,logBuff);
      }
      return true;
    }

    /// <summary>
    /// Copies the shared delegates and paramTable onto an importer and returns the same object,
    /// which is why callers cast the result back to the concrete type; logBuff is set by each
    /// caller separately.
    /// </summary>
    import_obj import_obj_setParam(import_obj import_obj_obj)
    {
      import_obj_obj.LogAdd_imp = LogAdd;
      import_obj_obj.errLogAdd_imp = errLogAdd;
      import_obj_obj.PanelLogAdd = PanelLogAdd;
      import_obj_obj.AbortCheck = AbortCheck;
      import_obj_obj.paramTable = paramTable;

      return import_obj_obj;
    }

    //在ユーザすべてをインポートして埋める
    bool import_user(string to_domain)
    {
      TStringList fn_list = new TStringList();

      PanelLogAdd("ユーザアカウントをインポートします");
      LogAdd(msg_title, "ユーザアカウントをインポートします","","");
      
      read_section(ini_sec_user, ref fn_list);

       if (import_user_exec(to_domain, fn_list))
      {
        PanelLogAdd("ユーザインポートが終了しました\r\n");
        LogAdd(msg_title, "ユーザインポートが終了しました","","");
        return true;
      }
      else
      {
        PanelLogAdd("キャンセルされました\r\n");
        LogAdd(msg_title, "キャンセルされました","","");
        return false;
      }
    }
   

    //インポートした
    bool import_user_exec(string to_domain, TStringList fn_list)
    {
      TStringList logBuff = new TStringList();

      import_user import_user_obj = new import_user();

      // The password setting from the general section; if the key is missing, the default "random"
      // is passed on.
      string random_password = export_ini.ReadString(ini_sec_general, ini_sec_general_password, ini_sec_general_password_word);

      import_user_obj = (import_user)import_obj_setParam(import_user_obj);
      import_user_obj.logBuff = logBuff;

      int err = 0;
      int iret = 0;


			string fn_path;
      TStringList buff = new TStringList();
      TStringList password_list = new TStringList();
      password_list.Clear();

      for (int i = 0; i < fn_list.Count() ; i++)
      {
        fn_path = fn_list.Strings[i];
        buff.LoadFromFile(fn_path);
        
        // The importer adds entries for the passwords it sets to password_list, which is passed by
        // ref.
        iret = import_user_obj.exec(buff, to_domain, random_password, ref password_list);
        if (iret == -1)
        {
          return false;
        }
        err += iret;

        // After each data file that produced passwords, they are written to a new CSV in the
        // manifest folder under the first free number; if import_user_password1.csv and 2.csv
        // exist, the file is 3.csv. A header line goes first, and the list is cleared so the next
        // data file starts a new CSV.
        if (password_list.Count() >0)
        {
          int password_list_num = 1;
          while (File.Exists(imp_crd + export_ini_passwordfile + password_list_num.ToString()+ ".csv"))
          {
            password_list_num ++;
          }

          password_list.Insert(0, "#AdsPath,ユーザログオン名(Win2000以前),パスワード");
          password_list.SaveToFile(imp_crd + export_ini_passwordfile + password_list_num.ToString() + ".csv");
          password_list.Clear();

          LogAdd(msg_title, "パスワードファイルを出力しました", "", imp_crd + export_ini_passwordfile + password_list_num.ToString() + ".csv");
          PanelLogAdd("パスワードファイルを出力しました[" + imp_crd + export_ini_passwordfile + password_list_num.ToString() + ".csv]");

        }

      }
      // Same warning rule as the other stages.
      if (err != 0 && !warning_ContinueFlg)
      {
        PanelLogAdd(err.ToString() + "件の警告があります\r\n続行しますか？");

        logBuff.Add(err.ToString() + "件の警告があります\r\n続行しますか？");
        return ShowWarning("ユーザインポートエラー", err, logBuff);
      }

      return true;
    }

    //グループインポート
    bool import_group(string to_domain)
    {
      TStringList fn_list = new TStringList();

      PanelLogAdd("グループアカウントをインポートします");
      LogAdd(msg_title, "グループアカウントをインポートします","","");

      
      read_section(ini_sec_group, ref fn_list);
      if (import_group_exec(to_domain, fn_list))
      {
        PanelLogAdd("グループインポートが終了しました\r\n");
        LogAdd(msg_title, "グループインポートが終了しました","","");
        return true;
      }
      else
      {
        PanelLogAdd("キャンセルされました\r\n");
        LogAdd(msg_title, "キャンセルされました","","");
        return false;
      }
    }

    //グループインポート
    bool import_group_exec(string to_domain, TStringList fn_list)
    {
      TStringList logBuff = new TStringList();

      import_group import_group_obj = new import_group();

      // Wired through the shared helper, so this importer also receives paramTable.
      import_group_obj = (import_group)import_obj_setParam(import_group_obj);
      import_group_obj.logBuff = logBuff;

      int err = 0;
      int iret = 0;


			string fn_path;
			TStringList buff = new TStringList();
			for (int i = 0; i < fn_list.Count() ; i++)
      {
        fn_path = fn_list.Strings[i];
        buff.LoadFromFile(fn_path);

        // The group importer takes only the file contents and the target domain.
        iret = import_group_obj.exec(buff, to_domain);
        if (iret == -1)
        {
          return false;
        }

        err += iret;
      }

      if (err != 0 && !warning_ContinueFlg)
      {
        PanelLogAdd(err.ToString() + "件の警告があります\r\n続行しますか？");
        logBuff.Add(err.ToString() + "件の警告があります\r\n続行しますか？");
        return ShowWarning("グループインポートエラー", err, logBuff);
      }

      return true;
    }

    bool import_pc(string to_domain)
    {
      TStringList fn_list = new TStringList();

      PanelLogAdd("コンピュータアカウントをインポートします");
      LogAdd(msg_title, "コンピュータアカウントをインポートします","","");

      read_section(ini_sec_computer, ref fn_list);
      if (import_pc_exec(to_domain, fn_list))
      {
        PanelLogAdd("コンピュータインポートが終了しました\r\n");
        LogAdd(msg_title , "コンピュータインポートが終了しました","","");
        return true;
      }
      else
      {
        PanelLogAdd("キャンセルされました\r\n");
        LogAdd(msg_title, "キャンセルされました","","");
        return false;
      }
    }

    bool import_pc_exec(string to_domain, TStringList fn_list)
    {
      TStringList logBuff = new TStringList();

      import_pc import_pc_obj = new import_pc();

      import_pc_obj = (import_pc)import_obj_setParam(import_pc_obj);
      import_pc_obj.logBuff = logBuff;

      int err = 0;
      int iret = 0;

			string fn_path;
			TStringList buff = new TStringList();
			for (int i = 0; i < fn_list.Count() ; i++)
      {
        fn_path = fn_list.Strings[i];
        buff.LoadFromFile(fn_path);

        iret = import_pc_obj.exec(buff, to_domain);
        if (iret == -1)
        {
          return false;
        }

        err += iret;
      }

      if (err != 0 && !warning_ContinueFlg)
      {
        PanelLogAdd(err.ToString() + "件の警告があります\r\n続行しますか？");
        logBuff.Add(err.ToString() + "件の警告があります\r\n続行しますか？");
        return ShowWarning("コンピュータインポートエラー", err, logBuff);
      }

      return true;
    }

    bool import_groupmembership(string to_domain)
    {
      TStringList fn_list = new TStringList();

      PanelLogAdd("グループメンバシップをインポートします");
      LogAdd(msg_title, "グループメンバシップをインポートします","","");

      read_section(ini_sec_groupmembershp, ref fn_list);
      // This is the last stage, so its result is not used by anything after it in startImport.
      if (import_groupmembership_exec(to_domain, fn_list))
      {
        PanelLogAdd("グループメンバシップインポートが終了しました\r\n");
        LogAdd(msg_title, "グループメンバシップインポートが終了しました","","");
        return true;
      }
      else
      {
        PanelLogAdd("グループメンバシップインポートが終了しました\r\n");
        LogAdd(msg_title, "グループメンバシップインポートが終了しました","","");
        return false;
      }

    }

    private bool import_groupmembership_exec(string to_domain, TStringList fn_list)
    {
      TStringList logBuff = new TStringList();

      import_grpmembership import_grpmembership_obj = new import_grpmembership();

      import_grpmembership_obj.LogAdd_imp = LogAdd;
      import_grpmembership_obj.errLogAdd_imp = errLogAdd;
      import_grpmembership_obj.AbortCheck = AbortCheck;
      import_grpmembership_obj.PanelLogAdd = PanelLogAdd;
      import_grpmembership_obj.logBuff = logBuff;

      // Only the membership importer receives errEntryAdd.
      import_grpmembership_obj.errEntryAdd = errEntryAdd;
      
      int err = 0;
      int iret = 0;

			string fn_path;
			TStringList buff = new TStringList();
			for (int i = 0; i < fn_list.Count() ; i++)
      {
        fn_path = fn_list.Strings[i];
        buff.LoadFromFile(fn_path);

        iret = import_grpmembership_obj.exec(buff, to_domain);
        if (iret == -1)
        {
          return false;
        }

        err += iret;
      }

      if (err != 0 && !warning_ContinueFlg)
      {
        // Unlike the other stages, this warning text has no continue-question suffix.
        PanelLogAdd(err.ToString() + "件の警告があります");
        logBuff.Add(err.ToString() + "件の警告があります");
        return ShowWarning("グループメンバシップインポートエラー", err, logBuff);
      }
      return true;
    }



  }
}
