/*
 * Reads organizational unit information into CSV records. GetInfo opens each record with a key
 * column chosen by mainKeyIndex. It then appends one column for each entry in Param, filled by the
 * getter that matches the type code JudgeParam returns for ou_TypeIndex, and adds the record to
 * Result. This class overrides the base infoReadObj's key values, key header names and street
 * address formatting.
 */
using System;
using System.Linq;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ADW
{
    class infoReadOuObj : infoReadObj
    {
        protected override string Get_mainKey(DirectoryEntry AdObj, int index)
        {
            // Any index other than 0 to 3 falls back to the full ADs path.
            string ret = AdObj.Path;
            switch(index)
            {
                case 0://ADSPath
                    ret = AdObj.Path;
                    break;

                case 1://object名
                    ret = CommonFunc.GetLeftCN(AdObj.Path);
                    break;

                case 2://場所
                    ret = CommonFunc.GetParentDN(AdObj.Path);
                    break;

                case 3://階層表現
                    ret = CommonFunc_R.DNtoRegularization(AdObj.Path);
                    break;
            }
            return ret;
        }

        public override string Get_mainKeyName(int index)
        {
            switch(index)
            {
                case 0: return  "AdsPath";
                case 1: return "オブジェクト名";
                case 2: return "場所";
                case 3: return "階層表現";
            }
            // An unknown index gives an empty header name.
            return "";
        }

        public infoReadOuObj()
        {

        }

        public void GetInfo(DirectoryEntry de)
        {
            // The key goes through the same comma-quoting helper as every other column.
            result_record = CommonFunc_R.IncludeCommmaAddDblQrt(Get_mainKey(de, mainKeyIndex));

            string val;
            string temp_val = "";

            // The iterator clause appends temp_val after each pass, so every parameter adds
            // exactly one column, even an unrecognized one; two parameters yield key,v1,v2.
            for (int i = 0; i < Param.Count(); i++, result_record = result_record + "," + CommonFunc_R.IncludeCommmaAddDblQrt(temp_val))
            {
                // Names are lowercased before matching, which is why the cases in GetInfo_StrExF
                // compare lowercase text.
                val = Param.Strings[i].ToLower();

                switch (JudgeParam(ou_TypeIndex, val))
                {
                    // Code 0 writes the literal "#n/a" and not an empty cell.
                    case 0: temp_val = "#n/a"; break;
                    case 1: temp_val = GetInfo_Str(de, val); break;
                    case 2: temp_val = GetInfo_StrEx(de, val); break;
                    case 3: temp_val = GetInfo_StrExF(de, val); break;
                    case 4: temp_val = GetInfo_Bool(de, val); break;
                    case 5: temp_val = GetInfo_BoolEx(de, val); break;
                    case 15: temp_val = GetInfo_DateTime(de, val); break;
                    case 16: temp_val = GetInfo_DateTimeEx(de, val); break;
                    //認識できないパラメータは無視
                    default: temp_val = ""; break;
                }
            }

            Result.Add(result_record);
        }

        //表示名(単一引用符はJETフィルタで使用するため置換)
        protected override string GetInfo_StrExF(DirectoryEntry AdObj, string param)
        {
            try
            {

                string ret = "";

                // Only streetaddress is handled here; every other parameter returns an empty
                // string.
                switch(param)
                {
                    case "streetaddress":
                        ret = AdObj.Properties[param].Value.ToString();
                        ret = infoReadProc.return_to_NN(ret);
                        ret = infoReadProc.dblQuort_to_singleQuort(ret);
                        break;

                }

                return ret;
            }
            catch
            {
                // An unset attribute makes Value.ToString() throw, and that case ends up here as
                // an empty string.
                return "";
            }
        }
    }
}
