/*
 * Computer export: enables only the computer reader, converts its parameters with the computer
 * type index, uses parameter 0 as the main key, ensures the ListView has one column more than
 * there are parameters, and adds rows only when some computer was read.
 */
using System;
using System.DirectoryServices;


namespace ADW
{
  class export_pc : export_obj
  {
    const string msg_title_str = "エクスポート[コンピュータ]";

    protected override string msg_title()
    {
      return msg_title_str;
    }

    protected override void SetParam()
    {
      readPc.Param.Text = SetParam_Str();
      readPc.mainKeyIndex = 0;
      readPc.Get_flg = true;
    }

    protected override  void Set_JParam_to_EParam_interface(ref string[] param)
    {
      Set_JParam_to_EParam(AdsiEdit.AdwParamValue.pc_TypeIndex, ref param);
    }

    protected override void columnsAdd()
    {
      int param_count = readPc.Param.Count();
      while (param_count + 1 > resultListView.Columns.Count)
      {
        resultListView.Columns.Add("");
      }
    }

    protected override void ResultList()
    {
      if (readPc.Result.Count() > 0)
      {
        ResultList_ObjResult(AdsiEdit.AdwParamValue.pc_TypeIndex, readPc);
      }
    }
	}
}
