/*
 * Reads attributes of a computer object from Active Directory and turns them into one comma-joined
 * text row. GetInfo starts the row with the entry's main key. For each requested parameter it asks
 * JudgeParam, under the computer type index, which reader to use, and appends that reader's
 * string. The overridden readers handle the computer-specific cases: the critical-system flag,
 * SID, object name, account and global catalog flags, and logon times, and they hand most lookups
 * to infoReadObjProc. The finished row is added to the inherited Result list, so one call adds one
 * row.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

using ADW;

namespace ADW
{
    class infoReadPcObj : infoReadObj
    {
        /// <summary>
        /// Both key overrides add nothing beyond the base behaviour.
        /// </summary>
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

            // The row starts with the main key chosen by mainKeyIndex. Every field, this one
            // included, passes through CommonFunc_R.IncludeCommmaAddDblQrt before it is joined
            // with commas.
            this.result_record = CommonFunc_R.IncludeCommmaAddDblQrt(Get_mainKey(de, mainKeyIndex));
            string param;
            string result;

            for (int i = 0; i < this.Param.Count(); i++)
            {
                // Parameter names are lowercased so they match the lowercase literals compared in
                // the reader methods below.
                param = this.Param.Strings[i].ToLower();

                // The code from JudgeParam picks the reader. Code 0 yields the literal #n/a, the
                // listed codes call a typed reader, and any other code gives an empty field.
                // Because each parameter adds exactly one field, the row always has Param.Count()
                // plus one columns.
                switch (JudgeParam(pc_TypeIndex, param))
                {
                    case 0:
                        result = "#n/a";
                        break;
                    case 1:
                        result = GetInfo_Str(de, param);
                        break;
                    case 2:
                        result = GetInfo_StrEx(de, param);
                        break;
                    case 3:
                        result = GetInfo_StrExF(de, param);
                        break;
                    case 4:
                        result = GetInfo_Bool(de, param);
                        break;
                    case 5:
                        result = GetInfo_BoolEx(de, param);
                        break;
                    case 15:
                        result = GetInfo_DateTime(de, param);
                        break;
                    case 16:
                        result = GetInfo_DateTimeEx(de, param);
                        break;
                    default:
                        result = "";
                        break;

                }

                this.result_record = this.result_record + "," + CommonFunc_R.IncludeCommmaAddDblQrt(result);
            }


            // Only the completed row is stored, so each call to GetInfo adds exactly one entry to
            // Result.
            this.Result.Add(this.result_record);

        }


        protected override string GetInfo_StrExF(DirectoryEntry AdObj, string param)
        {
            try
            {
                string result = "";
                // For iscriticalsystemobject the stored flag is mapped to a role label: a
                // case-insensitive true means domain controller, and anything else means
                // workstation or server.
                if (param == "iscriticalsystemobject")
                {
                    // A missing value makes ToString throw, and the catch below turns that into an
                    // empty field.
                    if (AdObj.Properties[param].Value.ToString().ToLower() == "true")
                        return "ドメインコントローラ";
                    else
                    {
                        return "ワークステーションまたはサーバー";
                    }
                }
                else if (param == "objectsid")
                {
                    result = infoReadObjProc.GetAccountToSID(AdObj);
                }
                else if (param == "object_name")
                {
                    // A leading CN= is stripped from the relative name, so CN=PC01 becomes PC01.
                    // Names of three characters or fewer are left unchanged.
                    string s = AdObj.Name;
                    if (s.Length > 3)
                    {
                        if (s.IndexOf("CN=") == 0)
                            s = s.Remove(0, 3);
                    }
                    result = s;
                }

                return result;
            }
            catch
            {
                return "";
            }

        
        }

        protected override string GetInfo_BoolEx(DirectoryEntry AdObj, string param)
        {
            bool b = false;
            // Both branches reduce to a boolean rendered as True or False. Parameters other than
            // the two handled here come out as False.
            if (param == "accountdisabled")
            {
                b = infoReadObjProc.Get_AccountDisabled(AdObj);
            }
            else if (param == "isglobalcatalogready")
            {
                try
                {
                    string server = AdObj.Properties["name"].Value.ToString();

                    if (server == "")
                    {
                        b = false;
                    }
                    else
                    {
                     // Only return code 1 from GetGlobalCatalogServer counts as ready. Codes 0, 2,
                     // 3 and any other value leave b false, as do an empty name and any exception.
                     int rc = infoReadObjProc.GetGlobalCatalogServer(server);

                     switch (rc)
                     {
                         case 0:
                             b = false;
                             break;
                         case 1:
                             b = true;
                             break;
                         case 2:
                             b = false;
                             break;
                         case 3:
                             b = false;
                             break;
                         default:
                             break;
                     }
                    
                    }
                    
                    
                }
                catch
                {
                    b = false;
                }

            }

            if (b)
            {
                return "True";
            }

            else
            {
                return "False";
            }

        }

        protected override string GetInfo_DateTimeEx(DirectoryEntry AdObj, string param)
        {
            string result = "";
            // Each logon-time parameter goes to its own infoReadObjProc reader. An unrecognised
            // parameter returns an empty string.
            if (param == "lastlogin")
            {
                result = infoReadObjProc.Get_lastLogon(AdObj);
            }

            else if (param == "lastlogontimestamp")
            {
                 result = infoReadObjProc.Get_lastLogonTimeStamp(AdObj);
            }

            else if (param == "msds-lastsuccessfulinteractivelogontime")
            {
                 result = infoReadObjProc.Get_lastSuccessfulInteractiveLogonTime(AdObj);
            }

            return result;
        }
    }
}
