/*
 * Exports directory objects found under selected paths to a Shift_JIS comma-separated file. exec
 * walks every entry of read_selectList, descends into containers and passes user, group and
 * computer entries to the readers whose Get_flg is set. A subclass then turns reader results into
 * ListView rows, which are written out. Subclasses choose the reader and its parameters through
 * the virtual SetParam, columnsAdd, ResultList and Set_JParam_to_EParam_interface hooks; the base
 * SetParam, columnsAdd and ResultList do nothing. Log calls go through wrappers that forward to
 * the host delegates, echo to the panel and count errors; exec returns that count, or -1 after an
 * abort.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ADW
{
    /// <summary>
    /// このクラスとADW_dir_import、ADW_dir_hand系で、ADW用のエクスポート・インポートの機能を作っています。
    /// </summary>
  class export_obj : readOnAD
  {
    const string msg_title_str = "エクスポート[アカウント]";
    public PanelLogAdd_dele PanelLogAdd;
    public dele_LogAdd LogAdd_exp;
    public dele_LogAdd errLogAdd_exp;

    protected infoReadGrpObj readGrp;
    protected infoReadUserObj readUsr;
    protected infoReadPcObj readPc;

    /// <summary>
    /// Must be set by the caller before an error is logged, since every error line is added to it.
    /// </summary>
    public TStringList logBuff;
    public IniFile paramTable;

    public ListView resultListView;
    //ユーザと tab splitの文字列
    public TStringList export_param;

    /// <summary>
    /// Incremented once for each error logged through errLogAdd, and set to -1 by abortFunc.
    /// </summary>
    int err;
    public export_obj()
    {
      export_param = new TStringList();

      // Replaces the LogAdd and errLogAdd delegates with this class's wrappers, so log calls made
      // through those fields are routed and counted here.
      LogAdd = new dele_LogAdd(LogAdd_internal);
      errLogAdd = new dele_LogAdd(errLogAdd_internal);
    }

    virtual protected string msg_title()
    {
      return msg_title_str;
    }

    private void LogAdd_internal(string sec,string mes, string dn, string opt_mes)
    {
      LogAdd_exp(msg_title(), mes, dn, opt_mes);
      // When a DN is given, a tab and the regularized DN are added to the panel text only; the
      // host delegate receives the original message.
      if (dn != "")
      {
        mes = mes + "\t" + CommonFunc_R.DNtoRegularization(dn);
      }
      PanelLogAdd(mes);
    }

    private void errLogAdd_internal(string sec, string mes, string dn, string opt_mes)
    {
      errLogAdd_exp(msg_title(), mes, dn, opt_mes);
      if (dn != "")
      {
        mes = mes + "\t" + CommonFunc_R.DNtoRegularization(dn);
      }
      PanelLogAdd(mes);
      warningLogAdd(mes);
    }

    private void warningLogAdd(string mes)
    {
      logBuff.Add(mes);
      err++;
    }

    private void abortFunc()
    {
      LogAdd(msg_title(), "中止されました","","");
      err = -1;
    }

    public int exec(string fn)
    {
      // A fresh ListView each run, so rows do not build up over repeated exec calls; it only
      // serves as a row container.
      resultListView = new ListView();

      exportObj();
      SaveToFile(fn, resultListView);
      return err;
    }

    void exportObj()
    {
      readGrp = new infoReadGrpObj();
			readUsr = new infoReadUserObj();
			readPc = new infoReadPcObj();

      // The order matters: the readers must exist before SetParam enables one, and columnsAdd
      // reads the parameter count that SetParam sets.
      SetParam();

      columnsAdd();

			for (int j = 0; j < read_selectList.Count; j++)
			{
        LogAdd(msg_title(), "アクセスします", read_selectList[j].ToString(), "");
        infoReadProc(read_selectList[j].ToString());

				// Abort is checked after each selected path here and before each child inside
				// containers.
				if (AbortCheck())
				{
					abortFunc();
					break;
				}
			}
			StatusPanelUpdate(g_cnt.ToString() + " 個取得");
			LogAdd(msg_title(), g_cnt.ToString() + "件取得しました","","");

      ResultList();
    }

    virtual protected void SetParam()
    {

    }
    
    virtual protected void columnsAdd()
    {

    }

    virtual protected void ResultList()
    {

    }

    /// <summary>
    /// Copies the entries to an array, converts each through the virtual hook, writes them back
    /// into export_param and returns the joined text.
    /// </summary>
    protected string SetParam_Str()
    {
      string[] param_str_temp = new string[export_param.Count()];
      for (int i = 0; i < export_param.Count(); i++)
      {
        param_str_temp[i] = export_param.Strings[i];
      }

      Set_JParam_to_EParam_interface(ref param_str_temp);

      for (int i = 0; i < export_param.Count(); i++)
      {
        export_param.Strings[i] = param_str_temp[i];
      }

      return export_param.Text;
    }

    virtual protected void Set_JParam_to_EParam_interface(ref string[] param)
    {
      Set_JParam_to_EParam(AdsiEdit.AdwParamValue.user_TypeIndex, ref param);
    }
    
    protected void Set_JParam_to_EParam(int type_i,ref string[] param)
    {
      for (int i = 0; i < param.Length; i++)
      {
        // Each entry is replaced by the ParamTableRev result for the given type index.
        param[i] = CommonFunc.ParamTableRev(type_i, param[i], paramTable);
      }
    }
    
    private void Get_ParamPtr(int typeIndex, ref TStringList l_param)
    {
      for (int i = 0; i < l_param.Count(); i++)
      {
        l_param.Strings[i] = CommonFunc.ParamTablePtr(typeIndex, l_param.Strings[i], paramTable);
      }
    }

    /// <summary>
    /// The first row is "#" plus the main key name, followed by the parameter names as a header;
    /// each Result line is then split by DivCommna into a first cell and sub-items.
    /// </summary>
    protected void ResultList_ObjResult(int typeIndex,infoReadObj infoObj)
    {
      string MainKeyName="";
      MainKeyName = infoObj.Get_mainKeyName(infoObj.mainKeyIndex);
      ListViewItem resultListViewItem = resultListView.Items.Add("#" +  MainKeyName);
      
      int i;
      // Rewrites infoObj.Param in place before it is used as the header.
      Get_ParamPtr(typeIndex, ref infoObj.Param);
      for (i = 0; i < infoObj.Param.Count(); i++)
      {
        resultListViewItem.SubItems.Add(infoObj.Param.Strings[i]);
      }

      resultListView.BeginUpdate();
      TStringList temp = new TStringList();
      for (int j = 0; j < infoObj.Result.Count(); j++)
      {
        CommonFunc.DivCommna(infoObj.Result.Strings[j], ref temp);
        resultListViewItem = resultListView.Items.Add(temp.Strings[0]);
        for (int k = 1; k < temp.Count(); k++)
        {
          resultListViewItem.SubItems.Add(temp.Strings[k]);
        }
      }
      resultListView.EndUpdate();
    }

    private void infoReadProc(string DomainPath)
		{
      // An excluded path is skipped entirely, including everything below it.
      if (SerchExclude(DomainPath, msg_title()))
      {
        return;
      }
      
      CommonFunc.debug_DomainPath(ref DomainPath);

      string s = "";
			// A missing entry is logged as an error, which counts toward err, and is skipped.
			if (!de_exists(DomainPath, ref s))
			{
				errLogAdd(msg_title(), s, DomainPath,"");
				return;
			}

      DirectoryEntry DomainPathde = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
			string DomainPathdeclass = DomainPathde.SchemaClassName.ToLower();

      TADTypes type;

      type = CommonFunc.ADTypejudge(DomainPathdeclass);
			// The starting path can be a container or a single object; any other type is ignored.
			switch (type)
			{
        case TADTypes.domaindns:
        case TADTypes.organizationalunit:
        case TADTypes.builtindomain:
        case TADTypes.container:
          {
            infoReadProcContainer(DomainPathde);
            break;
          }
				case TADTypes.user://user
          {
					  if (readUsr.Get_flg)
					  {
						  cntUp();
						  readUsr.GetInfo(DomainPathde);
					  }
          }
			    break;
        case TADTypes.group://group
          {
				    if (readGrp.Get_flg)
				    {
					    cntUp();
					    readGrp.GetInfo(DomainPathde);
				    }
          }
				  break;
        case TADTypes.computer://computer
          {
				    if (readPc.Get_flg)
				    {
					    cntUp();
					    readPc.GetInfo(DomainPathde);
				    }
          }
				  break;
			}
			DomainPathde.Dispose();
		}

    private void infoReadProcContainer(DirectoryEntry ContainerObj)
    {
      string path;
      string classType;

			// Each child is disposed in every branch, including the early return on abort.
			foreach (DirectoryEntry ListBuff in ContainerObj.Children)
			{
        if (AbortCheck())
        {
          ListBuff.Dispose();
          return;
        }
        path = ListBuff.Path;
        if (SerchExclude(path,msg_title()))
        {
          ListBuff.Dispose();
          continue;
        }

        classType = ListBuff.SchemaClassName.ToLower();
        TADTypes type;

        type = CommonFunc.ADTypejudge(classType);
        switch (type)
        {
          // Volumes, print queues and unknown types are skipped without logging.
          case TADTypes.volume:
          case TADTypes.printqueue:
            {
              ListBuff.Dispose();
              continue;
            }
          case TADTypes.unknown:
            {
              ListBuff.Dispose();
              continue;
            }
          case TADTypes.domaindns:
          case TADTypes.organizationalunit:
          case TADTypes.builtindomain:
          case TADTypes.container:
            {
              infoReadProcContainer(ListBuff);
              break;
            }
				  case TADTypes.user://user
            {
					    if (readUsr.Get_flg)
					    {
						    cntUp();
						    readUsr.GetInfo(ListBuff);
					    }
              break;
            }
          case TADTypes.group://group
            {
				      if (readGrp.Get_flg)
				      {
					      cntUp();
					      readGrp.GetInfo(ListBuff);
				      }
              break;
            }
				  case TADTypes.computer://computer
            {
					    if (readPc.Get_flg)
					    {
						    cntUp();
						    readPc.GetInfo(ListBuff);
					    }
              break;
            }
			  }
			  ListBuff.Dispose();
			}
		}

    #region エクスポートメソッド

    /// <summary>
    /// Overwrites the file; each row's cells are joined with commas exactly as they stand.
    /// </summary>
    static public void SaveToFile(string fn, ListView infoReadListResult)
    {
    StreamWriter sw = new StreamWriter(fn, false, System.Text.Encoding.GetEncoding("Shift_Jis"));
			for (int i = 0; i < infoReadListResult.Items.Count; i++)
			{
				string s1 = infoReadListResult.Items[i].SubItems[0].Text;
				for (int k = 1; k < infoReadListResult.Items[i].SubItems.Count; k++)
				{
					s1 = s1  + "," + infoReadListResult.Items[i].SubItems[k].Text;
				}
        sw.WriteLine(s1);
			}
			
      sw.Close();
    }


    #endregion
  }
}
