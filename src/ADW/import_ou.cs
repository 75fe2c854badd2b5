/*
 * Creates an OU tree in the directory from a tab-indented list, where each leading tab means one
 * level deeper. exec keeps the path from the top down to the current line in csv_list. For each
 * line it hands that path to the base class's ou_create, or to ou_error when a level is skipped.
 * Log calls from the base class are redirected here, so each message reaches the global log and
 * the panel, and error messages also reach logBuff. exec returns the error count, or -1 when
 * aborted.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using System.DirectoryServices;

namespace ADW
{
    class import_ou : oucreate
    {
        /// <summary>
        /// Hides the base member of the same name, so the handlers below write through this class's
        /// own panel delegate.
        /// </summary>
        public new PanelLogAdd_dele PanelLogAdd;
 
        /// <summary>
        /// LogAdd_imp, errLogAdd_imp, PanelLogAdd and logBuff are called without null checks, so
        /// all of them must be assigned before exec runs.
        /// </summary>
        public dele_LogAdd LogAdd_imp;
        public dele_LogAdd errLogAdd_imp;
        public TStringList logBuff;
    
        /// <summary>
        /// Value returned by exec. It rises with each error log line and each ou_error call, and is
        /// set to -1 on abort.
        /// </summary>
        private int errcount;
        private const string msg_title = "インポート[OU]";

        public import_ou()
            : base()
        {
            // 親関数をデリゲートで使用できなくしているため
            // ここで再実装する
            base.LogAdd = LogAdd_internal;
            base.errLogAdd = errLogAdd_internal;
        }

        /// <summary>
        /// The sec argument is ignored in favour of msg_title. A non-empty DN is appended in
        /// regularized form after a tab, for the panel only.
        /// </summary>
        private void LogAdd_internal(string sec, string mes, string dn, string opt_mes)
        {
            LogAdd_imp(msg_title, mes, dn, opt_mes);//グローバル
            if (dn != "")
            {
                mes = mes + "\t" + CommonFunc_R.DNtoRegularization(dn);
            }
            PanelLogAdd(mes);//パネル
        }

        private void errLogAdd_internal(string sec, string mes, string dn, string opt_mes)
        {
                errLogAdd_imp(msg_title, mes, dn, opt_mes);//グローバル
                if (dn != "")
                {
                    mes = mes + "\t" + CommonFunc_R.DNtoRegularization(dn);
                }
                PanelLogAdd(mes);//パネル

                warningLogAdd(mes);//レポート
        }

        private void warningLogAdd(string mes)
        {
            logBuff.Add(mes);
            errcount++;
        }
        
        private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
            errcount = -1;
        }
        
        
        public int exec(TStringList oucreate_list, string domain,string ini_domain)
        {
            // -1 means the first top-level line names the export domain and is skipped, so the
            // first tab level becomes level 0. 0 means that line is itself treated as an OU at
            // level 0.
            int chglevel = -1;
            //リスト上のドメインと初期ドメインが一致するかチェック
            //一致しない場合は、変更分を0とする
            for (int j = 0; j < oucreate_list.Count(); j++)
            {
                string tmp = oucreate_list.Strings[j];
                // Blank, comment and indented lines are passed over; only the first top-level line
                // is compared, ignoring case.
                if ((tmp == "")||(tmp.Substring(0,1)=="#")||(tmp.Substring(0,1)=="\t") )
                {
                    //だめー
                }
                else
                {
                    string first_element;
                    first_element = CommonFunc.RemoveTab(tmp);
                    if(String.Compare(first_element,ini_domain,true) == 0)
                    {
                        chglevel = -1;
                        break;
                    }else{
                        base.LogAdd(msg_title,CommonFunc.EncloseQuota("リスト上のルート["+first_element+"]とエクスポート元ドメイン名["+ini_domain+"]が一致しません"),"",CommonFunc.EncloseQuota(first_element+"をOU名とみなします"));
                        chglevel = 0;
                        break;
                    }
                }
            }
            
            
            
            
            
            
            errcount = 0;
            
            string DomainPath = domain;

            int cro_level = chglevel;
            ArrayList csv_list = new ArrayList();

            for (int i = 0; i < oucreate_list.Count(); i++)
            {
                string strVal = oucreate_list.Strings[i];

                if (strVal == "" || strVal.Substring(0, 1) == "#")
                {
                }
                else
                {
                    // A top-level line starts a new tree: the path resets to one empty slot, and
                    // with chglevel -1 the line itself, the domain name, creates nothing.
                    if (strVal.Substring(0, 1) != "\t")
                    {
                        //レベル１以降読み込み中にﾚﾍﾞﾙ0が来たら初期化
                        csv_list.Clear();
                        csv_list.Add("");
                        if (chglevel==-1)
                        {
                            continue;
                        }
                    }

                    // Each leading tab raises cro_level by one and grows csv_list when needed, and
                    // the first non-tab character ends the scan. Example with chglevel -1: \tSales
                    // gives [Sales], then \t\tEast gives [Sales, East].
                    for (int j = 0; j < strVal.Length; j++)
                    {
                        if (strVal.Substring(j, 1) == "\t")
                        {
                            cro_level++;
                            //Add可能な大きさじゃないときに追加
                            if (cro_level >= csv_list.Count)
                            {
                                csv_list.Add("");
                            }
                        }
                        else
                        {
                            //レベルを下げるときにからの要素を消す
                            if (csv_list.Count - 1 > cro_level)
                            {
                                // Returning to a shallower level drops the deeper entries. After
                                // [Sales, East], the line \tHR trims the list to one entry and
                                // then stores HR there, giving [HR].
                                for (int k = (csv_list.Count - 1); k > cro_level; k--)
                                {
                                    csv_list.RemoveAt(k);
                                }
                            }
                            //文字列の修正
                            string dn_obj_name = CommonFunc.RemoveTab(strVal);
                            csv_list[cro_level] = dn_obj_name;


                            //レベル読むのが飛ばされている
                            if (cro_level >= 1 && (csv_list[cro_level - 1]).ToString() == "")
                            {
                                // An empty parent slot means the line is indented more than one
                                // level past its parent. For example, \t\t\t\tX under [Sales,
                                // East] yields [Sales, East, "", X], which is reported and not
                                // created.
                                errLogAdd(msg_title, "連続したタブが見つかりました", "", CommonFunc.EncloseQuota(csv_list[cro_level].ToString()));
                                ou_error(csv_list);
                                break;
                            }

                            // Only lines whose parent levels are all filled reach this call.
                            ou_create(csv_list, DomainPath);
                            break;
                        }
                    }

                    // Resets the depth for the next line. The abort check runs once per processed
                    // line.
                    cro_level = chglevel;
                    if (AbortCheck())
                    {
                        abortFunc();
                        break;
                    }
                }
            }//end for i
            return errcount;
        }


        /// <summary>
        /// Reports the broken path with one tab per depth, skipping empty slots: [Sales, East, "",
        /// X] logs Sales, then a tab plus East, then three tabs plus X. Each logged element also
        /// passes through errLogAdd_internal, so errcount rises once per element on top of the
        /// increment here.
        /// </summary>
        protected override void ou_error(ArrayList ou_path_array)
        {
            errcount++;

            string tablevel = "";
            for (int i = 0; i < ou_path_array.Count; i++)
            {
                if (ou_path_array[i].ToString() == "")
                {
                    tablevel = tablevel + "\t";
                }
                else
                {
                    base.errLogAdd.Invoke(msg_title, tablevel + ou_path_array[i].ToString(), "", "");
                    logBuff.Add(tablevel + ou_path_array[i].ToString());
                    tablevel = tablevel + "\t";
                }
            }

        }
        
        
        
        
        
        
    }//End class

}//End NameSpace
