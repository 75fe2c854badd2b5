/*
 * Builds a ListView tree of Active Directory objects from one object's DN. Tree_MakeTree splits
 * the DN into itself and each ancestor down to the first dc= component, then handles them starting
 * with the shortest. Each one is bound to read its schema class, and Tree_MakeNode walks its RDN
 * levels, reusing rows found by Tree_SearchNode and appending new ones through Tree_Write. With
 * objTypeFlg set, column 0 holds the object type and every name moves one column right, so the
 * search and write methods must be given the same flag. Tree_ResultCleanUp relabels the first
 * column and trims the attribute prefix from the last cell of whatever rows exist when it is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ADW
{
    static class addumpTreeProc
    {

        //treelist
        public static string Tree_MakeTree(string DomainPath, bool objTypeFlg, int mainkey_index, ListView treeListView)
        {
            // Walks the list from its last entry, the shortest DN, back to the full DN, so parent
            // rows exist before their children are searched for.
            TStringList l_st = new TStringList();
            Tree_MakeNodeList_Generate(DomainPath, ref  l_st);
            string objType="";

            for (int i = l_st.Count() - 1; i >= 0; i--)
            {
                string ldapPath = "LDAP://" + l_st.Strings[i];
                CommonFunc.debug_DomainPath(ref ldapPath);
                objType = Tree_GetObjectType(ldapPath);
                // When any level fails to bind, it returns an empty string at once, and rows
                // already added stay in the list.
                if (objType == "")
                    return "";
                Tree_MakeNode(l_st.Strings[i], objType, objTypeFlg, mainkey_index, treeListView);
            }
            // After a full pass this holds the schema class of entry 0, the full DN, because that
            // entry is processed last.
            return objType;
        }

        //あるオブジェクトの階層を生成
        private static void Tree_MakeNodeList_Generate(string DomainPath, ref TStringList l_st)
        {
            // Collects the DN and each parent DN, longest first; each pass drops the text up to
            // and including index pos. The loop stops once the rest starts with dc= in any case,
            // or Get_DNCommaPos returns -1, and that rest is added after the loop. If pos marks
            // the first comma, CN=Bob,OU=Sales,DC=ex,DC=com gives that DN, then
            // OU=Sales,DC=ex,DC=com, then DC=ex,DC=com.
            string t_targetLDAP = CommonFunc.DeleteLDAP(DomainPath);
            for (int pos = CommonFunc.Get_DNCommaPos(',', t_targetLDAP); pos > -1 && t_targetLDAP.ToLower().IndexOf("dc=") != 0; t_targetLDAP = t_targetLDAP.Remove(0, pos + 1), pos = CommonFunc.Get_DNCommaPos(',', t_targetLDAP))
            {
                l_st.Add(t_targetLDAP);
            }
            l_st.Add(t_targetLDAP);
        }

        //directoryentryからobjectclassを取得
        private static string Tree_GetObjectType(string DomainPath)
        {
            // Yields an empty string when binding fails, which Tree_MakeTree treats as a signal to
            // stop; on success the using block disposes the entry that Tree_GetDirectoryObject
            // handed over.
            DirectoryEntry t_mychild;
            if (Tree_GetDirectoryObject(DomainPath, out t_mychild))
            {
                // The entry is already bound, so SchemaClassName can be read.
                using (t_mychild)
                {
                    return t_mychild.SchemaClassName;
                }
            }
            else
            {
                return "";
            }
        }

        //directoryentry取得
        public static bool Tree_GetDirectoryObject(string DomainPath, out DirectoryEntry de)
        {
            // Binds with the CommonFunc.debug_user and debug_pass credentials and Secure
            // authentication. Any exception from construction or binding is swallowed and reported
            // as false with de set to null; on true the caller owns de and must dispose it.
            try
            {
                de = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
                // The constructor does not contact the server; reading NativeObject binds.
                object nativeObj = de.NativeObject;
                return true;
            }
            catch
            {
                de = null;
                return false;
            }
        }

        /// <summary>
        /// Adds one row for each RDN level of DomainPath that is not already in the list, and
        /// writes the caller's objType on every row this call creates.
        /// </summary>
        private static void Tree_MakeNode(string DomainPath, string objType, bool objTypeFlg, int mainkey_index, ListView treeListView)
        {
            string objName;
            int startIndex = 0;
            for (int i = 1, tgtPath_l = CommonFunc_R.GetDNLevel(DomainPath); i <= tgtPath_l; ++i)
            {
                // The RDN for level i comes from Tree_GetMainKey, which takes the same level
                // number that the search and write steps use as a column index.
                objName = Tree_GetMainKey("LDAP://" + DomainPath, mainkey_index, i);
                // An existing row at this level with the same name is reused, so shared parents
                // appear only once. The next level is searched from this row on.
                int sPos=Tree_SearchNode(objName,startIndex,i, objTypeFlg, treeListView);
                if (sPos==-1)
                {
                    Tree_Write(i, objType, objName, objTypeFlg, treeListView);
                    // A new row is appended at the end, so its index is Items.Count - 1 right
                    // after Tree_Write.
                    sPos = treeListView.Items.Count - 1;
                }
                // Carrying the row index forward makes the next, deeper level search start at this
                // row instead of at the top of the list.
                startIndex = sPos;
            }
        }

        //指定したレベルに文字列があるか検索する
        private static int Tree_SearchNode(string rdn, int startIndex, int searchLevel, bool objTypeFlg, ListView treeListView)
        {
            // Matching ignores case. With objTypeFlg, column 0 holds the type, so the name at
            // level n is in SubItems[n]; without it, in SubItems[n - 1]. The SubItems.Count check
            // skips shorter rows, which belong to shallower levels. Rows before startIndex are
            // never checked, and -1 means no match.
            if (objTypeFlg)
            {
                for (int i = startIndex; i <= treeListView.Items.Count - 1; ++i)
                {
                    if (treeListView.Items[i].SubItems.Count >= searchLevel + 1 && treeListView.Items[i].SubItems[searchLevel].Text.ToLower() == rdn.ToLower())
                        return i;
                }
            }
            else
            {
                for (int i = startIndex; i <= treeListView.Items.Count - 1; ++i)
                {
                    if (treeListView.Items[i].SubItems.Count >= searchLevel && treeListView.Items[i].SubItems[searchLevel - 1].Text.ToLower() == rdn.ToLower())
                        return i;
                }
            }
            return -1;
        }

        //調べた結果を書く
        public static void Tree_Write(int writeLevel, string objTypeStr, string objName, bool objTypeFlg, ListView treeListView)
        {
            Tree_WriteMainkey(writeLevel, objTypeStr, objName, objTypeFlg, treeListView);
        }
        /// <summary>
        /// Appends one row whose cell count equals the possibly shifted level, adding blank columns
        /// first so that cell has a column. Example: level 2 with objTypeFlg becomes writeLevel 3,
        /// the columns grow to at least 3, the row gets 3 cells, the type goes in cell 0 and the
        /// name in cell 2. Without the flag the name goes in cell 1, or in cell 0 at level 1.
        /// </summary>
        private static void Tree_WriteMainkey(int writeLevel, string objTypeStr, string objName, bool objTypeFlg, ListView treeListView)
        {
            if (objTypeFlg)
                ++writeLevel;

            //colum増やす
            int columProcessed;
            for (columProcessed= treeListView.Columns.Count; columProcessed < writeLevel; columProcessed++)
                treeListView.Columns.Add("");
            
            ListViewItem lvItem = treeListView.Items.Add("");
            for(int i=1;i<writeLevel;i++)
                lvItem.SubItems.Add("");

            //一番左にタイプ
            if (objTypeFlg)
                lvItem.SubItems[0].Text = objTypeStr;

            //このレベルにオブジェクト名
            lvItem.SubItems[writeLevel - 1].Text = objName;
            
        }





        //mainkeyを取得
        public static string Tree_GetMainKey(string path, int mode_index, int level)
        {
            // Both branches strip the path with DeleteLDAP and take the RDN at the given level
            // through PickRDNLevel, so mode_index does not affect the result.
            if (mode_index == 0)
            {
                path = CommonFunc.DeleteLDAP(path);
                path = CommonFunc_R.PickRDNLevel(path, level);               
                return path;
            }
            path = CommonFunc.DeleteLDAP(path);
            return CommonFunc_R.PickRDNLevel(path, level);
        }

        /// <summary>
        /// Sets the first column's header to TreeDumpMd_s when a column exists, then trims the last
        /// cell of each row, where Tree_WriteMainkey put the name. BeginUpdate and EndUpdate hold
        /// off repainting while the cells change.
        /// </summary>
        public static void Tree_ResultCleanUp(ListView treeListView, string TreeDumpMd_s)
        {
            treeListView.BeginUpdate();
            if(treeListView.Columns.Count>0)
            treeListView.Columns[0].Text = TreeDumpMd_s;

            //LDAP://を含まないnodeから属性名部分を除去
            for (int i = 0; i < treeListView.Items.Count; i++)
            {
                int last_index = treeListView.Items[i].SubItems.Count - 1;
                string item_last = treeListView.Items[i].SubItems[last_index].Text;
                if (item_last.ToLower().IndexOf("ldap://") < 0)
                {
                    item_last = item_last.Remove(0, item_last.IndexOf("=") + 1);
                    treeListView.Items[i].SubItems[last_index].Text = item_last;
                }
            }

            treeListView.EndUpdate();
        }

    }
}
