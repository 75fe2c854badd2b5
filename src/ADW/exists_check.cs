/*
 * Checks whether each directory path in a list exists and removes the ones found, so afterwards
 * the list holds only missing entries and skipped lines. Success and error counts, abort checks
 * and logging come from the inherited edit_pare members.
 */
using System;
using System.Linq;
using System.DirectoryServices;

namespace ADW
{
    class exists_check : edit_pare
    {
        string msg_title = "存在確認";

        private void abortFunc()
        {
            LogAdd(msg_title, "中止されました", "", "");
        }

        public void exec(ref TStringList check_list)
        {
            // Iterates backwards so that Delete(i) never shifts an index that has yet to be
            // visited.
            for (int i = check_list.Count() - 1 ; i > -1; i--)
            {
                string target = check_list.Strings[i];

                target = CommonFunc.RemovalQuota(target);

                // Blank lines and lines starting with "#" or a tab are counted neither way and
                // stay in the list.
                if (target != "" && target.Substring(0, 1) != "#" && target.Substring(0, 1) != "\t")
                {

                    CommonFunc.debug_DomainPath(ref target);

                    if (exists_check_exec(target))
                    {
                        check_list.Delete(i);
                        sucCountUp();//suc
                    }
                    else
                    {
                        errCountUp();//err
                    }
                }

                // Abort is checked after every line, skipped ones included; the lines not yet
                // visited at lower indexes stay in the list.
                if (AbortCheck())
                {
                    abortFunc();
                    break;
                }
            }

            // The total is successes plus errors, so skipped lines are excluded.
            LogAdd(msg_title, "全" + (sucCount() + errCount()) + "件中、" + sucCount() + "件のアカウントが見つかりました", "", errCount() + "件のアカウントが存在しません");
        }

        private bool exists_check_exec(string dn)
        {
            string msg = "";

            if (de_exists(dn, ref msg))
            {
                return true;
            }
            else
            {
                errLogAdd(msg_title, msg, dn, "");
                return false;
            }
        }
    }
}
