/*
 * Base for reading attributes of directory objects as display strings. Get_mainKeyName and
 * Get_mainKey share the index codes 0 to 4 and must stay in step. JudgeParam asks the read-side
 * AdsiEdit object first and falls back to the edit-side one. Each GetInfo helper reads one
 * property and returns a fixed string instead of throwing when it is absent; the Ex and StrExF
 * variants return "" here and are virtual so derived classes can replace them.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace ADW
{
    class infoReadObj
    {
        /// <summary>
        /// Object kind codes passed as typeIndex to JudgeParam.
        /// </summary>
        public const int user_TypeIndex = 0;
        public const int group_TypeIndex = 1;
        public const int pc_TypeIndex = 2;
        public const int ou_TypeIndex = 3;

        /// <summary>
        /// Both helpers are built from CommonFunc.crd when the object is created.
        /// </summary>
        private AdsiEdit.AdsiProcRead adsiprocRead = new AdsiEdit.AdsiProcRead(CommonFunc.crd);
        private AdsiEdit.AdsiProc adsiprocEdit = new AdsiEdit.AdsiProc(CommonFunc.crd);

        protected string result_record = "";

        public bool Get_flg;

        public TStringList Result = new TStringList();
        public TStringList Param = new TStringList();
        public int mainKeyIndex;

        /// <summary>
        /// Index codes must match Get_mainKey; an unknown index yields "".
        /// </summary>
        public virtual string Get_mainKeyName(int index)
        {
            switch (index)
            {
                case 0: 
                    return "AdsPath";
                case 1: 
                    return "オブジェクト名";
                case 2:
                    return "アカウント名";
                case 3:
                    return "場所";
                case 4:
                    return "階層表現";
                default:
                    return "";
            }
        }
        protected virtual string Get_mainKey(DirectoryEntry AdObj, int index)
        {
            // tmp starts as the path, so an index outside 0 to 4 returns the full path, while
            // Get_mainKeyName returns "" for the same index.
            string tmp = AdObj.Path;
            switch (index)
            {
                case 0:
                    tmp = AdObj.Path;
                    break;
                case 1:
                    tmp = CommonFunc.GetLeftCN(AdObj.Path);
                    break;
                case 2:
                    tmp = AdObj.Properties["sAMAccountName"].Value.ToString();
                    break;
                case 3:
                    tmp = CommonFunc.GetParentDN(AdObj.Path);
                    break;
                case 4:
                    tmp = CommonFunc_R.DNtoRegularization(AdObj.Path);
                    break;

            }
            return tmp;
        }
         
        /// <summary>
        /// The name is lowercased first. A positive answer from the read table wins; otherwise the
        /// edit table's answer is returned as is, including zero or negative.
        /// </summary>
        protected int JudgeParam(int typeIndex, string param)
        {
            // パラメータ大文字小文字対策
            param = param.ToLower();

            int ret;
            ret = adsiprocRead.JudgeParam(typeIndex, param);
            if (ret > 0)
            {
                return ret;
            }
            else
            {
                return adsiprocEdit.JudgeParam(typeIndex, param);
            }
        }

        // 情報取得

        //Obj.Properties[param].ValueがNothingだった場合にはEmptyが返されるので、
        //文字列で数字だけが入っている時に対応するためにValueで取得するのではなく、返値で取得する




        protected virtual string GetInfo_Str(DirectoryEntry AdObj, string param)
        {
            // A missing property has a null Value, so ToString throws and the catch returns "".
            try
            {
                return AdObj.Properties[param].Value.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Joins all values with commas: values a and b give "a,b," and the trailing comma is
        /// removed, leaving "a,b". With no values Substring(-1, 1) throws and the catch returns "";
        /// a non-string value fails the foreach cast and also gives "".
        /// </summary>
        protected virtual string GetInfo_StrEx(DirectoryEntry AdObj, string param)
        {
            string ret = "";
            try
            {
                foreach (string str in AdObj.Properties[param])
                {
                    ret = ret + str + ",";
                }
                if (ret.Substring(ret.Length - 1, 1) == ",")
                {
                    ret = ret.Remove(ret.Length - 1, 1);
                }
                return ret;
            }
            catch
            {
                return "";
            }
        }
        protected virtual string GetInfo_StrExF(DirectoryEntry AdObj, string param)
        {
            return "";
        }

        /// <summary>
        /// Compares the text case-insensitively and normalises it to "True" or "False"; a missing
        /// property reads as "False".
        /// </summary>
        protected virtual string GetInfo_Bool(DirectoryEntry AdObj, string param)
        {
            try
            {
                if (AdObj.Properties[param].Value.ToString().ToLower() == "true")
                {
                    return "True";
                }
                else
                {
                    return "False";
                }
            }
            catch
            {
                return "False";
            }
        }
        protected virtual string GetInfo_BoolEx(DirectoryEntry AdObj, string param)
        {
            return "";
        }

        /// <summary>
        /// Returns the value's own ToString text; a missing property gives the fixed message string
        /// instead of "".
        /// </summary>
        protected virtual string GetInfo_DateTime(DirectoryEntry AdObj, string param)
        {
            try
            {
                return AdObj.Properties[param].Value.ToString();
            }
            catch
            {
                return "取得できません";
            }
        }
        protected virtual string GetInfo_DateTimeEx(DirectoryEntry AdObj, string param)
        {
            return "";
        }
    }
}
