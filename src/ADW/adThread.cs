/*
 * Loads the direct children of one directory container on a background thread and feeds the
 * results to the UI. OUs, containers and builtin domains become child nodes under the tree node
 * pre. Users, groups and computers become ListViewItems in vListViewItems, which backs the virtual
 * list cnList once loading finishes. Each tree, list and status-bar update from the worker goes
 * through Invoke on this hidden control, so its handle belongs to the thread that first calls
 * adThreadCall. A name=class line for each object is buffered in membuffSt under a [section]
 * header and, unless Terminate stops the load, written into Form2.dncache.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Collections;
using ADW;

namespace ADW
{
    /// <summary>
    /// Derives from Control to get a window handle that Invoke can marshal calls onto; ouList,
    /// cnList, selectObjBar, pre, filterType and vListViewItems must be set before a load starts.
    /// </summary>
    class adThread : Control
    {
        private delegate bool dele_ChildExists(TreeNode pare,string childname);
        private delegate void dele_addOuList(TreeNode pr, string objName,int imgIndex);
        private delegate void dele_addVItem(string objname, int imgIndex);
        private delegate void dele_cnListCommit();
        private delegate void dele_statusBarMes(string mes);
        private delegate void dele_statusBar(int cnt);

        //画面にアクセスしないグローバル変数にする
        public System.Collections.ArrayList vListViewItems;
        /// <summary>
        /// Staging buffer for one cache section: a [section] header line followed by one name=class
        /// line per object, cleared after each load or failure.
        /// </summary>
        private TStringList membuffSt;
        /// <summary>
        /// When true, the child loop stops at its next pass and the cache write and list commit are
        /// skipped; adThreadStart resets it to false when a new load begins, and a failed load sets
        /// it back to true.
        /// </summary>
        public bool Terminate;
        /// <summary>
        /// True while a worker is inside adThreadStart; together with Terminate it decides whether
        /// a new worker must first stop the previous one.
        /// </summary>
        public bool ThreadRunning;
        /// <summary>
        /// adThreadPrev keeps the thread that was current before the latest start, so the new
        /// worker can abort and join it.
        /// </summary>
        private System.Threading.Thread adThreadProc, adThreadPrev;

        public TreeView ouList { get; set; }
        public ListView cnList { get; set; }
        public StatusStrip selectObjBar { get; set; }

        /// <summary>
        /// Tree node whose children are being loaded; new OU and container nodes are added under
        /// it.
        /// </summary>
        public TreeNode pre { get; set; }
        /// <summary>
        /// 0 lists every user, group and computer; 1, 2 and 3 list only users, groups or computers
        /// respectively.
        /// </summary>
        public int filterType { get; set; }
        private string DomainPath { get; set; }

        public adThread()
        {
            membuffSt = new TStringList();
            membuffSt.Clear();
        }

        /// <summary>
        /// Starts a new worker for DPath. Without a handle Invoke would have no thread to marshal
        /// to, so the else branch creates the handle on the calling thread and calls this method
        /// once more, which then takes the first branch.
        /// </summary>
        public void adThreadCall(string DPath)
        {
                if (this.IsHandleCreated)
                {
                    this.DomainPath = DPath;
                    // The outgoing thread is remembered before it is replaced, so adThreadStart
                    // can stop it.
                    adThreadPrev = adThreadProc;
                    adThreadProc = new System.Threading.Thread(new System.Threading.ThreadStart(adThreadStart));
                    adThreadProc.Start();
                }
                else
                {
                    this.CreateHandle();
                    this.adThreadCall(DPath);
                }
        }

        private void adThreadStart()
        {
            // 前の読み込みが動いていて中断が指示されていれば、それを止めてから始める
            if (Terminate && ThreadRunning)
            {
                // Abort raises ThreadAbortException in the old worker and Join waits for it to
                // end, so the old worker is gone before the shared buffer is cleared and reused.
                adThreadPrev.Abort();
                adThreadPrev.Join();
                membuffSt.Clear();
            }
            ThreadRunning = true;
            Terminate = false;
            // The exception filter below lets ThreadAbortException pass, so an aborted worker does
            // not write an error message over the status bar.
            try
            {
                getObjectsInOu();
            }
            catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
            {
                // 読み込めなかったときは中断扱いにして、理由をステータスバーに出す
                Terminate = true;
                membuffSt.Clear();
                showStateMes(ex.Message);
            }
            ThreadRunning = false;
        }

        /// <summary>
        /// 選択ドメインのドメイン配下のオブジェクトを取得してディレクトリキャッシュに書き込む。
        /// </summary>
        private void getObjectsInOu()
        {
            // cnMakeCnt is the running total shown on the status bar; cnMakeCnt_tmp counts users,
            // groups and computers since the last status update.
            int cnMakeCnt = 0;
            int cnMakeCnt_tmp = 0;
            // Varies the status refresh interval; see the check at the end of the loop.
            System.Random rnd = new System.Random();

            

            string path = DomainPath;
            // path is passed by ref so the helper can replace the path used for binding, while
            // DomainPath stays unchanged for the section name.
            ADW.CommonFunc.debug_DomainPath(ref path);
            System.DirectoryServices.DirectoryEntry obDir = new DirectoryEntry(path, ADW.CommonFunc.debug_user, ADW.CommonFunc.debug_pass, System.DirectoryServices.AuthenticationTypes.Secure);

            string ObjClass;
            string objName;

            // The section name heads the buffer and is also the section that buffCommit erases and
            // rewrites, so both must come from the same string.
            string dns = ADW.CommonFunc.MakeSectionNameFromLdap(DomainPath);

            //先頭はドメインの情報
            membuffSt.Add("[" + dns + "]");


            // Only the direct children of the bound entry are enumerated, not deeper levels.
            foreach (System.DirectoryServices.DirectoryEntry child in obDir.Children)
            {
                //中断時はブレーク
                if (Terminate)
                {
                    break;
                }

                //OU名、CN名を取得。
                //表示名はDirectoryEntr.Name プロパティで取得した文字列の先頭にある "OU=" や "CN=" の部分を削除し。
                //オブジェクトの種類はDirectoryEntr.SchemaClassNameで取得し、画像及び削除画面を出すかの判定に使う。
                objName = child.Name.Substring(3);
                // The lowercased class name drives ADTypejudge and is also stored as the value of
                // the cache line.
                ObjClass = child.SchemaClassName.ToLower();
                // Name and class are already copied, so the child entry is released before the UI
                // calls below.
                child.Dispose();

                //obj種別にてアイコン番号を設定
                //ouList表示および、result画面表示処理を行う。
                switch (CommonFunc.ADTypejudge(ObjClass))
                {
                    // Tree nodes are keyed by their RDN text, such as OU=Sales, so a node already
                    // present from an earlier load is neither added again nor buffered again.
                    case TADTypes.organizationalunit:
                        if (!ChildExists(pre, "OU=" + objName))
                        {
                            buffakakuno(objName, ObjClass);
                            addOuList(pre, "OU=" + objName, 1);
                        }
                        break;

                    // Containers and builtin domains share icon 2 and the CN= prefix.
                    case TADTypes.container:

                        //treeViewにObjectを追加
                        if (!ChildExists(pre, "CN=" + objName))
                        {
                            buffakakuno(objName, ObjClass);
                            addOuList(pre, "CN=" + objName, 2);
                        }
                        break;

                    case TADTypes.builtindomain:
                        //treeViewにObjectを追加
                        if (!ChildExists(pre, "CN=" + objName))
                        {
                            buffakakuno(objName, ObjClass);
                            addOuList(pre, "CN=" + objName, 2);
                        }
                        break;

                    // Leaf objects are buffered even when filterType hides them from the list, and
                    // each one counts toward the status total.
                    case TADTypes.user:
                        addCnList(objName, 3, ObjClass);
                        buffakakuno(objName, ObjClass);
                        cnMakeCnt_tmp++;
                        break;

                    case TADTypes.group:
                        addCnList(objName, 4, ObjClass);
                        buffakakuno(objName, ObjClass);
                        cnMakeCnt_tmp++;
                        break;

                    case TADTypes.computer:
                        addCnList(objName, 5, ObjClass);
                        buffakakuno(objName, ObjClass);
                        cnMakeCnt_tmp++;
                        break;

                    // Volumes, print queues and unknown classes are neither listed nor cached.
                    case TADTypes.volume:
                        break;
                    case TADTypes.printqueue:
                        break;
                    case TADTypes.unknown:
                        break;
                }
                
                
                //リストボックスに入れた数を入力数、vListViewItemsに格納した数を格納数としてステータスバーに表示する。
                //処理数が一定数を超えたら、ステータスバーを更新をる。
                if (cnMakeCnt_tmp >= (rnd.Next(30)+80))
                {
                    // A fresh threshold from 80 to 109 is drawn on every pass. For example, with
                    // 85 counted and 83 drawn, 85 is added to the total and the batch counter
                    // restarts at zero.
                    cnMakeCnt = cnMakeCnt + cnMakeCnt_tmp;
                    cnMakeCnt_tmp = 0;
                    showStateCommit(cnMakeCnt);
                }
            }
            // Also reached when Terminate broke the loop early.
            obDir.Dispose();

            //中断扱いの場合ここで終わり
            if (!Terminate)
            {
                //ディレクトリキャッシュにファイルを書き込む
                buffCommit(dns);

                //作られた仮想リストの数だけ、リストに対象にする。
                cnListCommit();

                //足りない分をここで更新する
                showStateCommit(vListViewItems.Count);
            }

            //バッファをクリアする
            membuffSt.Clear();
        }

        /// <summary>
        /// Appends one cache line in name=class form, for example Sales=organizationalunit.
        /// </summary>
        private void buffakakuno(string objName,string dntype)
        {
            membuffSt.Add(objName + "=" + dntype);
        }
        
        /// <summary>
        /// pareで指定したNodeに已に子供が居るか確認。
        /// </summary>
        /// <param name="pare">Treenode</param>
        /// <param name="childname">子供のNode名OU=testみたいな感じで</param>
        /// <returns></returns>
        private bool ChildExists(System.Windows.Forms.TreeNode pare, string childname)
        {
            // Tree nodes may only be read on the UI thread, so a call from the worker re-enters
            // this method through Invoke and returns its result.
            if (ouList.InvokeRequired)
            {
                dele_ChildExists d = new dele_ChildExists(ChildExists);
                return (bool)this.Invoke(d, new object[] { pare, childname });
            }

            //子供のNodeを探査して、一致するものがあった場合終了
            for (TreeNode oubuf = pare.FirstNode; oubuf != null; oubuf = oubuf.NextNode)
            {
                // The comparison ignores case, so OU=sales matches an existing OU=Sales node.
                if (oubuf.Text.ToLower() == childname.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        private void addOuList(System.Windows.Forms.TreeNode pr, string objName,int imgIndex)
        {
            if (ouList.InvokeRequired)
            {
                dele_addOuList d = new dele_addOuList(addOuList);
                this.Invoke(d, new object[] { pr, objName, imgIndex});
            }
            else
            {
                TreeNode buf;
                // Runs on the UI thread. The same image index is used for the normal and the
                // selected icon.
                buf = pr.Nodes.Add(objName);
                buf.ImageIndex = imgIndex;
                buf.SelectedImageIndex = imgIndex;
            }
        }
        
        /// <summary>
        /// Maps the object class to filter code 1, 2 or 3 and adds the item only when that code
        /// equals filterType; any other class leaves pretype at 0 and is skipped while a filter is
        /// active.
        /// </summary>
        private void addCnList(string objname,int imgIndex,string dntype)
        {
            int pretype = 0;
            if (filterType == 0)
            {
                addVItem(objname, imgIndex);
            }
            else
            {
                switch (CommonFunc.ADTypejudge(dntype))
                {
                    case TADTypes.user: pretype = 1; break;
                    case TADTypes.group: pretype = 2; break;
                    case TADTypes.computer: pretype = 3; break;
                }
                if(pretype == filterType)
                {
                    addVItem(objname, imgIndex);
                }
            }
        }

        private void addVItem(string objname, int imgIndex)
        {
            if (cnList.InvokeRequired)
            {
                dele_addVItem d = new dele_addVItem(addVItem);
                this.Invoke(d, new object[] { objname, imgIndex });
            }
            else
            {
                // cnList is not touched here; its size is set later, in cnListCommit.
                ListViewItem item = new ListViewItem(objname);
                item.ImageIndex = imgIndex;
                vListViewItems.Add(item);
            }
        }

        /// <summary>
        /// Replaces section sec in Form2.dncache. The old section is erased, the buffer (header
        /// plus lines) is appended after the remaining text, and the cache is written back to its
        /// file.
        /// </summary>
        private void buffCommit(string sec)
        {
            TStringList st = new TStringList();

            Form2.dncache.EraseSection(sec);
            st.Text = Form2.dncache.Text;
            st.Add(membuffSt.Text);
            Form2.dncache.Text = st.Text;

            Form2.dncache.UpdateFile();
        }
        
        private void cnListCommit()
        {
            if (cnList.InvokeRequired)
            {
                dele_cnListCommit d = new dele_cnListCommit(cnListCommit);
                this.Invoke(d);
            }
            else
            {
                // A virtual ListView shows as many rows as VirtualListSize, so this one assignment
                // exposes all collected items at once.
                cnList.VirtualListSize = vListViewItems.Count;
            }

        }

        private void cnCountViewCommit()
        {


        }
        
        private void showStateCommit(int cnt)
        {
            if (selectObjBar.InvokeRequired)
            {
                dele_statusBar d = new dele_statusBar(showStateCommit);
                this.Invoke(d, new object[] { cnt });
            }
            else
            {
                // Writes to the second status strip item, so the strip needs at least two items.
                selectObjBar.Items[1].Text = cnt.ToString() + " 個のオブジェクト";
            }
        }

        private void showStateMes(string mes)
        {
            if (selectObjBar.InvokeRequired)
            {
                dele_statusBarMes d = new dele_statusBarMes(showStateMes);
                this.Invoke(d, new object[] { mes });
            }
            else
            {
                // Uses the same status slot as the object count, so an error message replaces the
                // count.
                selectObjBar.Items[1].Text = mes;
            }
        }

    }
}
