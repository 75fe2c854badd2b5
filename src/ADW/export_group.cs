/*
 * Group variant of export_obj. It supplies the group title and the group type index, configures
 * readGrp, and sizes the result columns.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.DirectoryServices;

namespace ADW
{
    class export_group:export_obj
    {
        private const string msg_title_str = "エクスポート[グループ]";
        protected override string msg_title()
        {
            return msg_title_str;
        }

        protected override void SetParam()
        {
            readGrp.Param.Text = SetParam_Str();
            readGrp.mainKeyIndex = 0;
            readGrp.Get_flg = true;
        }

        protected override void Set_JParam_to_EParam_interface(ref string[] param)
        {
            Set_JParam_to_EParam(AdsiEdit.AdwParamValue.group_TypeIndex,ref param);
        }

        protected override void columnsAdd()
        {
            int ParamAndDnColmun = readGrp.Param.Count();
            // Adds blank columns until there is one more column than parameters; with 5 parameters
            // and 2 existing columns, 4 columns are added.
            while (ParamAndDnColmun + 1 - resultListView.Columns.Count > 0)
            {
                resultListView.Columns.Add("");
            }
        }

        protected override void ResultList()
        {
            // Empty results leave the list untouched.
            if (readGrp.Result.Count() > 0)
            {
                ResultList_ObjResult(AdsiEdit.AdwParamValue.group_TypeIndex,readGrp);
            }
        }
    }
}
