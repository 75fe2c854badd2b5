/*
 * Writes attribute values onto Active Directory objects through System.DirectoryServices.
 * de_exists_getObj binds an entry for a path, but first probes that path's domain root and
 * remembers the last failed and the last successful root, so repeated calls under one domain skip
 * the probe. paramSet then replaces the {username} placeholder in the value, asks
 * adsiproc.JudgeParam for a type code and hands off to a matching PutInfo_ writer. Each writer
 * commits the change itself and reports failure through errLogAdd, which must be assigned before
 * paramSet runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AdsiEdit
{
    class AdObjEdit
    {
        /// <summary>
        /// Matched case-insensitively inside values and replaced with the target object's
        /// samaccountname.
        /// </summary>
        const string usernameWord = "{username}";

        public ADW.MemIniFile param_ini;

        public ADW.dele_LogAdd LogAdd;
        /// <summary>
        /// Called with the attribute name, a message, the object path and an empty string by
        /// paramSet and by the writers.
        /// </summary>
        public ADW.dele_LogAdd errLogAdd;

        /// <summary>
        /// Built in the constructor from ADW.CommonFunc.crd; only JudgeParam is used here.
        /// </summary>
        AdsiProc adsiproc;

        public AdObjEdit()
        {
            adsiproc = new AdsiProc(ADW.CommonFunc.crd);
        }


        /// <summary>
        /// Domain root of the last failed probe; a later path under the same root fails at once,
        /// without a network call. Only one root is held, so alternating between domains probes
        /// again.
        /// </summary>
        protected string error_domain_cache = "";
        /// <summary>
        /// Domain root of the last successful probe, letting later calls under it go straight to
        /// binding the object.
        /// </summary>
        protected string success_domain_cache = "";

        /// <summary>
        /// Returns true with de bound when both the domain root and the object answer. On false,
        /// msg is set and de is either null (domain failure) or an undisposed entry (object
        /// failure), so the caller owns de in both cases.
        /// </summary>
        public bool de_exists_getObj(string DomainPath, ref string msg, out System.DirectoryServices.DirectoryEntry de)
        {
            // Pumps pending UI messages before binds that may block for a while.
            System.Windows.Forms.Application.DoEvents();

            de = null;



            string DCTop = ADW.CommonFunc.DCtoDCDN(DomainPath);

            if (DCTop == this.error_domain_cache)
            {
                msg = "ドメインへアクセスできません";
                return false;
            }
            if (DCTop != this.success_domain_cache)
            {
                //ドメインアクセス
                string DCck = DCTop;
                // The rewrite is applied to a copy, so the caches keep the unrewritten root they
                // are compared with.
                ADW.CommonFunc.debug_DomainPath(ref DCck);
                System.DirectoryServices.DirectoryEntry de_DC = new System.DirectoryServices.DirectoryEntry(DCck, ADW.CommonFunc.debug_user, ADW.CommonFunc.debug_pass, System.DirectoryServices.AuthenticationTypes.Secure);

                try
                {
                    // Reading NativeObject forces the actual bind; constructing a DirectoryEntry
                    // alone does not contact the server.
                    object nativeDC = de_DC.NativeObject;
                }
                catch
                {
                    //アクセスできなかった場合
                    msg = "ドメインへアクセスできません";

                    this.error_domain_cache = ADW.CommonFunc.DCtoDCDN(DomainPath);

                    return false;
                }
                finally
                {
                    // Runs on both paths, including after the return in the catch block.
                    de_DC.Dispose();
                }

                this.success_domain_cache = ADW.CommonFunc.DCtoDCDN(DomainPath);
            }



            ADW.CommonFunc.debug_DomainPath(ref DomainPath);
            de = new System.DirectoryServices.DirectoryEntry(DomainPath, ADW.CommonFunc.debug_user, ADW.CommonFunc.debug_pass, System.DirectoryServices.AuthenticationTypes.Secure);
            try
            {
                // Forces the bind of the object itself; a failure here does not touch either
                // domain cache.
                object nativeObj = de.NativeObject;
            }
            catch
            {
                msg = "アクセスできません";
                return false;
            }
            return true;
        }


        private string UserNameResolv(string value, System.DirectoryServices.DirectoryEntry UserObj)
        {
            if (value.ToLower().IndexOf(usernameWord) > -1)
            {
                string sam;

                sam = UserObj.Properties["samaccountname"].Value.ToString();

                return Regex.Replace(value, Regex.Escape(usernameWord), m => sam, RegexOptions.IgnoreCase);
            }
            else
            {
                return value;
            }
        }



        /// <summary>
        /// Returns false for code 0, for any code not listed, and for the writers that do nothing;
        /// only code 0 logs.
        /// </summary>
        public bool paramSet(System.DirectoryServices.DirectoryEntry AdObj, string param, string value, int obj_type_mode)
        {
            value = UserNameResolv(value, AdObj);

            // Lowercased before both JudgeParam and the writers, so both see the same attribute
            // name.
            param = param.ToLower();
            bool b = false;

            switch (adsiproc.JudgeParam(obj_type_mode, param))
            {
                case 0: //未実装
                    errLogAdd(param, "処理分岐が実装されていません", AdObj.Path, "");
                    break;
                case 1:
                    b = PutInfo_str(AdObj, param, value);
                    break;
                case 2:
                    b = PutInfo_strEx(AdObj, param, value);
                    break;
                case 3:
                    b = PutInfo_StrExF(AdObj, param, value);
                    break;

                case 4:
                    b = PutInfo_Bool(AdObj, param, value);
                    break;
                case 5:
                    b = PutInfo_BoolEx(AdObj, param, value);
                    break;

                case 15: //DateTime
                    b = PutInfo_DateTime(AdObj, param, value);
                    break;
                case 16: //DateTimeEx未実装
                    b = PutInfo_DateTimeEx(AdObj, param, value);
                    break;

                case 17: //LogonHours
                    b = PutInfo_LogonHours(AdObj, param, value);
                    break;


            }
            return b;
        }

        protected virtual bool PutInfo_str(System.DirectoryServices.DirectoryEntry AdObj, string param, string value)
        {
            bool b = false;

            try
            {
                // An empty value clears the attribute instead of writing an empty string.
                if (value == "")
                {
                    AdObj.Properties[param].Value = null;
                }
                else
                {
                    AdObj.Properties[param].Value = value;
                }
                AdObj.CommitChanges();
                b = true;
            }
            catch
            {
                b = false;
                errLogAdd(param, "設定できませんでした [" + value + "]", AdObj.Path, "");
            }

            return b;
        }

        protected virtual bool PutInfo_strEx(System.DirectoryServices.DirectoryEntry AdObj, string param, string value)
        {
            bool b = false;

            try
            {
                //設定
                if (value == "")
                {
                    AdObj.Properties[param].Value = null;
                }
                else
                {
                    value = ADW.CommonFunc.RemovalQuota(value);


                    ADW.TStringList str = new ADW.TStringList();
                    // Splits the value on commas into str, after RemovalQuota has processed it.
                    ADW.CommonFunc.DivCommna(value, ref str);

                    string[] strstr = new String[str.Strings.Count];
                    // Fills the array in reverse order, so the last element of str becomes the
                    // first attribute value.
                    for (int i = 0; i < str.Count(); i++)
                    {
                        strstr[i] = str.Strings[str.Count() - 1 - i];
                    }

                    // Clear then AddRange replaces every existing value instead of appending to
                    // them.
                    AdObj.Properties[param].Clear();
                    AdObj.Properties[param].AddRange(strstr);


                }
                AdObj.CommitChanges();
                b = true;
            }
            catch
            {
                b = false;
                errLogAdd(param, "設定できませんでした [" + value + "]", AdObj.Path, "");
            }

            return b;
        }

        /// <summary>
        /// Returns false without logging, so paramSet fails silently for this code.
        /// </summary>
        protected virtual bool PutInfo_StrExF(System.DirectoryServices.DirectoryEntry AdObj, string param, string value)
        {
            //対応していない場合は未処理に探す
            return false;
        }

        protected virtual bool PutInfo_Bool(System.DirectoryServices.DirectoryEntry AdObj, string param, string value)
        {
            bool b = false;

            try
            {
                //処理
                bool bo = value.ToLower() == "true";
                AdObj.Properties[param].Value = bo;
                AdObj.CommitChanges();
                b = true;
            }
            catch
            {
                b = false;
                errLogAdd(param, "設定できませんでした [" + value + "]", AdObj.Path, "");
            }

            return b;
        }

        protected virtual bool PutInfo_BoolEx(System.DirectoryServices.DirectoryEntry AdObj, string param, string value)
        {
            //対応していない場合は未処理に探す
            return false;
        }


        protected virtual bool PutInfo_DateTime(System.DirectoryServices.DirectoryEntry AdObj, string param, string value)
        {
            bool b = false;

            try
            {
                if (value == "")
                {
                    AdObj.Properties[param].Value = null;
                }
                else
                {
                    // Parsed with the current culture; text that cannot be parsed throws and is
                    // logged by the catch.
                    AdObj.Properties[param].Value = DateTime.Parse(value);
                }
                AdObj.CommitChanges();
                b = true;
            }
            catch
            {
                b = false;
                errLogAdd(param, "設定できませんでした [" + value + "]", AdObj.Path, "");
            }

            return b;
        }

        protected virtual bool PutInfo_DateTimeEx(System.DirectoryServices.DirectoryEntry AdObj, string param, string value)
        {
            //対応していない場合は未処理に探す
            return false;
        }

        protected virtual bool PutInfo_LogonHours(System.DirectoryServices.DirectoryEntry AdObj, string param, string value)
        {
            //対応していない場合は未処理に探す
            return false;
        }

    }
}
