/*
 * Reads group objects. GetInfo builds one comma-joined record per group, starting with the main
 * key and adding one field per configured attribute, and appends it to Result. The reader for each
 * attribute is chosen by the code that JudgeParam returns. GetInfo_StrExF works out values for
 * grouptype, groupscope, objectsid, info and object_name, and gives an empty string for any other
 * name or on any exception.
 */
using System;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ADW
{
    class infoReadGrpObj : infoReadObj
    {
        protected override string Get_mainKey(DirectoryEntry AdObj, int index)
        {
            return base.Get_mainKey(AdObj, index);
        }

        public override string Get_mainKeyName(int index)
        {
            return base.Get_mainKeyName(index);
        }

        public void GetInfo(DirectoryEntry de)
        {
            // Every field, the main key included, is passed through
            // CommonFunc_R.IncludeCommmaAddDblQrt before being joined.
            result_record = CommonFunc_R.IncludeCommmaAddDblQrt(Get_mainKey(de, mainKeyIndex));

            string param;
            string read_data = "";
            for (int i = 0; i < Param.Count(); i++)
            {
                // Lower-cased so that both the JudgeParam lookup and the property name match the
                // lower-case keys.
                param = Param.Strings[i].ToLower();
                switch (JudgeParam(group_TypeIndex, param))
                {
                    // Code 0 gives "#n/a". An unrecognised code gives an empty field, so each
                    // record still has one field per attribute.
                    case 0: read_data = "#n/a"; break;
                    case 1: read_data = GetInfo_Str(de, param); break;
                    case 2: read_data = GetInfo_StrEx(de, param); break;
                    case 3: read_data = GetInfo_StrExF(de, param); break;
                    case 4: read_data = GetInfo_Bool(de, param); break;
                    case 5: read_data = GetInfo_BoolEx(de, param); break;
                    case 15: read_data = GetInfo_DateTime(de, param); break;
                    case 16: read_data = GetInfo_DateTimeEx(de, param); break;
                    default: read_data = ""; break;
                }

                result_record = result_record + "," + CommonFunc_R.IncludeCommmaAddDblQrt(read_data);
            }
            Result.Add(result_record);
        }

        protected override string GetInfo_StrExF(DirectoryEntry AdObj, string param)
        {
            try
            {
                string ret = "";

                // Tests the security-enabled flag bit of groupType.
                if (param == "grouptype")
                {
                    // Bit 0x80000000 of groupType set means grpType_s, clear means grpType_m.
                    if (((int)AdObj.Properties[param].Value & (int)ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_SECURITY_ENABLED) != 0)
                        ret = AdsiEdit.AdwParamValue.grpType_s;
                    else
                        ret = AdsiEdit.AdwParamValue.grpType_m;
                }

                // Flags are tested in the order global, domain local, universal, and a later match
                // overwrites an earlier one. If more than one bit were set, universal would win
                // over domain local, and domain local over global.
                if (param == "groupscope")
                {
                    int grpType = (int)AdObj.Properties["grouptype"].Value;
                    if ((grpType & (int)ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_GLOBAL_GROUP) != 0)
                        ret = AdsiEdit.AdwParamValue.grpScope_g;
                    if ((grpType & (int)ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP) != 0)
                        ret = AdsiEdit.AdwParamValue.grpScope_l;
                    if ((grpType & (int)ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_UNIVERSAL_GROUP) != 0)
                        ret = AdsiEdit.AdwParamValue.grpScope_u;
                }

                if (param == "objectsid")
                    ret = infoReadObjProc.GetAccountToSID(AdObj);

                if (param == "info")
                {
                    // The text goes through two infoReadProc helpers, return_to_NN and then
                    // dblQuort_to_singleQuort.
                    ret = AdObj.Properties[param].Value.ToString();
                    ret = infoReadProc.return_to_NN(ret);
                    ret = infoReadProc.dblQuort_to_singleQuort(ret);
                }

                if (param == "object_name")
                {
                    // For example, "CN=Sales" becomes "Sales". A name that is exactly "CN=", or
                    // that does not start with it, is kept as it is.
                    string tmp = AdObj.Name; //CN=　を取り除く
                    if (tmp.Length > 3 && tmp.IndexOf("CN=") == 0)
                        tmp = tmp.Remove(0, 3);

                    ret = tmp;
                }

                return ret;
            }
            catch
            {
                // Any failure, such as a missing property whose null value cannot be cast or
                // converted, gives an empty field instead of ending the read.
                return "";
            }
        }
    }
}
