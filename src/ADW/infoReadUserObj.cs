/*
 * Reads a user object's attributes into one comma-separated export record per call. GetInfo starts
 * the record with the main key, then asks JudgeParam for each requested parameter's category and
 * calls the matching reader. The StrExF, BoolEx and DateTimeEx overrides handle user-specific
 * attributes by exact lowercase name, and logon hours are read through infoReadObjProc. Every
 * field passes through CommonFunc_R.IncludeCommmaAddDblQrt before joining, and the finished record
 * is added to Result.
 */
using System;
using System.Collections.Generic;

namespace ADW {
    class infoReadUserObj : infoReadObj {

        /// <summary>
        /// Both key overrides pass straight to the base class.
        /// </summary>
        protected override string Get_mainKey(System.DirectoryServices.DirectoryEntry AdObj, int index) {
            return base.Get_mainKey(AdObj, index);
        }
        public override string Get_mainKeyName(int index) {
            return base.Get_mainKeyName(index);
        }

        /// <summary>
        /// The record has 1 + Param.Count fields, in Param order. Category 0 writes the literal
        /// "#n/a", and any code not listed in the switch writes an empty field.
        /// </summary>
        public void GetInfo(System.DirectoryServices.DirectoryEntry de) {
            result_record = CommonFunc_R.IncludeCommmaAddDblQrt(
                            Get_mainKey(de, mainKeyIndex)
                            );
            string key, value="";
            for (int i = 0; i < Param.Count(); i++) {
                // Lowercased here; the overrides below depend on this because they compare names
                // exactly.
                key = Param.Strings[i].ToLower();
                switch (JudgeParam(user_TypeIndex, key)) {
                    case 0:
                        value = "#n/a";
                        break;
                    case 1:
                        value = GetInfo_Str(de, key) ;
                        break;
                    case 2:
                        value = GetInfo_StrEx(de, key);
                        break;
                    case 3:
                        value = GetInfo_StrExF(de, key);
                        break;
                    case 4:
                        value = GetInfo_Bool(de, key);
                        break;
                    case 5:
                        value = GetInfo_BoolEx(de, key);
                        break;
                    case 15:
                        value = GetInfo_DateTime(de, key);
                        break;
                    case 16:
                        value = GetInfo_DateTimeEx(de, key);
                        break;
                    case 17:
                        value = GetInfo_LogonHours(de);
                        break;
                    default:
                        value = "";
                        break;
                }

                result_record = result_record + "," + CommonFunc_R.IncludeCommmaAddDblQrt(value);
            }
            Result.Add(result_record);
        }

        /// <summary>
        /// Handles special string attributes by exact name, and unknown names give "". Any
        /// exception, such as a missing property whose Value is null, makes the result "".
        /// </summary>
        protected override string GetInfo_StrExF(System.DirectoryServices.DirectoryEntry AdObj,string param) {
            string retValue,director;
            int k;
            string str1, str2;

            try {

                retValue = "";

                if (param == 
                    "fullname") {
                    retValue = AdObj.InvokeGet(param).ToString();
                }
                if (param == "directreports") {
                    // Joins the leftmost CN of each direct report with commas and drops the
                    // trailing comma. With no reports, Substring gets a negative start and throws,
                    // so the catch returns "".
                    foreach (string s in AdObj.Properties[param]) {
                        director = CommonFunc.GetLeftCN(s);
                        retValue = retValue + director + ",";
                    }
                    if (retValue.Substring(retValue.Length - 1, 1) == ",") {
                        retValue = retValue.Remove(retValue.Length - 1, 1);
                    }
                }
                if (param == "objectsid") {
                    retValue = infoReadObjProc.GetAccountToSID(AdObj);
                }
                if(param== "info" 
                    || param == "streetaddress") {

                    // Line breaks become AdwParamValue.returnCode and double quotes become '', so
                    // multi-line text stays in one field.
                    retValue = AdObj.Properties[param].Value.ToString();
                    retValue = infoReadProc.return_to_NN(retValue);
                    retValue = infoReadProc.dblQuort_to_singleQuort(retValue);
                }
                if (param == "msnpallowdialin") {
                    k = infoReadObjProc.Get_AllowDialin_Propertie(AdObj);
                    if (k == -1) retValue = "";
                    retValue = CommonFunc.AllowDialin_TrueFalseNPS(k);
                }
                if(param == "ctxwfprofilepath") {
                    retValue = infoReadObjProc.Get_usrParam_RemoteDesktopProfilePath(AdObj);
                }
                if (param == "object_name") {
                    // Strips a leading "CN=" only when the name is longer than three characters.
                    str1 = AdObj.Name;

                    if (str1.Length > 3 && str1.IndexOf("CN=") == 0) {
                        str1 = str1.Remove(0, 3);
                    }
                    retValue = str1;
                }
                str2 = retValue;
            } catch {
                str2 = "";
            }
            return str2;
        }

        /// <summary>
        /// Maps each known flag name to an infoReadObjProc reader. Unknown names give "False", so
        /// the result is always the text "True" or "False".
        /// </summary>
        protected override string GetInfo_BoolEx(System.DirectoryServices.DirectoryEntry AdObj, string param) {
            bool b = false;
            if (param == 
                "accountdisabled") {
                b = infoReadObjProc.Get_AccountDisabled(AdObj);
            }
            if (param ==
                "isaccountlocked") {
                b = infoReadObjProc.Get_isAccountLock(AdObj);
            }
            if (param ==
                "ads_uf_dont_expire_passwd") {
                b = infoReadObjProc.Get_ads_uf_dont_expire_passwd(AdObj);
            }
            if (param ==
                "ads_uf_passwd_cant_change") {
                b= infoReadObjProc.Get_User_Cant_Change_Password(AdObj);
            }
            if (param ==
                "ads_uf_password_expired") {
                b = infoReadObjProc.User_PasswordChange_NextLogonBool(AdObj);
            }
            if (b) return "True";
                return "False";
        }

        /// <summary>
        /// Returns the text from the matching infoReadObjProc reader; any name not listed gives "".
        /// </summary>
        protected override string GetInfo_DateTimeEx(System.DirectoryServices.DirectoryEntry AdObj, string param) {

            string AdValue="";

            if (param == "accountexpirationdate") {
                AdValue = infoReadObjProc.Get_Account_ExpiresDate(AdObj);
            }
            if (param == "passwordlastchanged") {
                AdValue = infoReadObjProc.Get_PasswordLastChangeDate(AdObj);
            }
            if (param == "lastlogin") {
                AdValue =infoReadObjProc.Get_lastLogon(AdObj);
            }
            if (param == "lastlogontimestamp") {
                AdValue = infoReadObjProc.Get_lastLogonTimeStamp(AdObj);
            }
            if (param == "msds-lastsuccessfulinteractivelogontime") {
                AdValue = infoReadObjProc.Get_lastSuccessfulInteractiveLogonTime(AdObj);
            }

            return AdValue;
        }

        /// <summary>
        /// Used for category 17 in GetInfo; passes the entry to infoReadObjProc.Get_LogonHours
        /// unchanged.
        /// </summary>
        protected string GetInfo_LogonHours(System.DirectoryServices.DirectoryEntry AdObj) {
            return infoReadObjProc.Get_LogonHours(AdObj);
        }

    }
}
