/*
 * Edits the grouptype attribute of a group entry, switching it between security and distribution
 * and between local, global and universal scope. SetGrpType checks the requested value and sets or
 * clears the security bit, but does not commit. SetGrpScope maps its value to a scope code from 1
 * to 3 and reads the current scope from the bits. ChangeGroupScope then moves a local or global
 * group to universal first and then on to the target. Each step goes through to_GroupScopeChange,
 * which clears all scope bits, sets one and commits. Failures return false with a message in msg.
 */
using System.DirectoryServices;
using ActiveDs;

namespace AdsiEdit
{
    static class GrpInfoObjEditProc
    {
        // －GroupScope－
        private const int local = 1;                   // ローカル
        /// <summary>
        /// These codes, 1 to 3, are internal scope identifiers passed between the methods below;
        /// they are not the grouptype bit values.
        /// </summary>
        private const int global = 2;					// グローバル
        private const int universal = 3;                // ユニバーサル
        // -----------------------


        // グループタイプのセット処理
        public static bool SetGrpType(DirectoryEntry AdObj, string value)
        {
            string param = "grouptype";
            bool valid = false;

            // Only the two grpType values are accepted. Any other value returns false before the
            // entry is touched.
            if (value == AdwParamValue.grpType_s)
                valid = true;

            if (value == AdwParamValue.grpType_m)
                valid = true;

            if (valid == false)
                return false;            

            bool secure = true;
            if (value == AdwParamValue.grpType_s)
                secure = true;

            if (value == AdwParamValue.grpType_m)
                secure = false;

            // grouptype is read as a signed int, so the security flag is the sign bit. The change
            // is only staged on the entry here and is not committed.
            int secu = (int)AdObj.Properties[param].Value;
            //ad_Group:=32:セキュリティ:=2147483648

            if (secure == true)
            {
                // OR-ing in the security flag turns 2 into 0x80000002, a global security group.
                AdObj.Properties[param].Value = secu | (int)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_SECURITY_ENABLED;
            }
            else
            {
                // Masking with 0x7fffffff clears only the top bit, turning 0x80000002 into 2 and
                // leaving the scope bits intact.
                AdObj.Properties[param].Value = secu & unchecked((int)0x7fffffff);
            }

            return true;
        }


        /// <summary>        
        /// 過去のグループの範囲情報をクリアする
        /// </summary>
        /// <param name="AdObj">  DirectoryEntry AdObj  </param>
        /// <returns></returns>
        private static int grpScopeClear(DirectoryEntry AdObj)
        {

            // ローカル グループ = 4
            // グローバル・グループ = 2
            // ユニバーサル・グループ = 8


            //0x80000002 (グローバル・グループ) - 0x80000004(ローカル ) 
            //0x80000002 (グローバル・グループ) - 0x80000008(ユニバーサル)                




            int secu = (int)AdObj.Properties["grouptype"].Value;

            //グローバルの値を削除
            secu = secu & ~(int)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_GLOBAL_GROUP;

            //次にローカルの値を削除
            secu = secu & ~(int)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP;

            //次にユニバーサルの値を削除
            secu = secu & ~(int)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_UNIVERSAL_GROUP;

            // The cleared value is returned without being written back. For example, 0x80000004
            // becomes 0x80000000, which keeps the security bit.
            return secu;

        }


        /// <summary>
        /// グループの範囲を示す数値を返す
        /// </summary>
        /// <param name="AdObj"></param>
        /// <returns></returns>
        private static int getGrpScope(DirectoryEntry AdObj)
        {
            int ret = 0;
            int grp;

            grp = (int)AdObj.Properties["grouptype"].Value;

            // The checks run in the order local, global, universal, and a later match overwrites
            // an earlier one. If several scope bits are set, universal wins; if none are set, the
            // result is 0. For example, 0x80000002 gives global (2).
            if ((grp & (int)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP) != 0)
                ret = local;
            
            if ((grp & (int)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_GLOBAL_GROUP) != 0)
                ret = global;
            
            if ((grp & (int)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_UNIVERSAL_GROUP) != 0)
                ret = universal;

            return ret;
        }


        /// <summary>
        /// グループスコープ変更処理
        /// </summary>
        /// <param name="AdObj"></param>
        /// <param name="to_grp">  ローカル =1, グローバル =2, ユニバーサル =3 </param>
        /// <returns></returns>
        private static bool to_GroupScopeChange(DirectoryEntry AdObj, int to_grp)
        {
            try
            {
                // Scope bits are cleared first so that exactly one remains after the OR below. A
                // to_grp outside 1 to 3 leaves the value unchanged but still commits and returns
                // true.
                int secu = grpScopeClear(AdObj);

                switch (to_grp)
                {
                        // ローカル =1
                    case local:
                        AdObj.Properties["grouptype"].Value = secu | (int)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP;
                        break;
                        //グローバル =2
                    case global:
                        AdObj.Properties["grouptype"].Value = secu | (int)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_GLOBAL_GROUP;
                        break;
                        //ユニバーサル =3
                    case universal:
                        AdObj.Properties["grouptype"].Value = secu | (int)ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_UNIVERSAL_GROUP;
                        break;

                }

                // Each scope step is written to the directory separately. When the second step of
                // ChangeGroupScope fails, the universal scope from the first step has already been
                // committed.
                AdObj.CommitChanges();

                return true;
            }
            catch
            {
                // Any exception, including a rejected commit, is reported only as false;
                // ChangeGroupScope supplies the message.
                return false;
            }

        }

        /// <summary>
        /// AD上で有効な方法でグループスコープの変更処理を行う
        /// </summary>
        /// <param name="AdObj"></param>
        /// <param name="nowType">1-3</param>
        /// <param name="nextType">1-3</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static bool ChangeGroupScope(DirectoryEntry AdObj, int nowType, int nextType, ref string msg)
        {
            //変更前と変更後が同じ場合は処理しない
            if (nowType == nextType)
            {
                return true;
            }

                bool ret = false;

                // From local or global, the group is made universal first and then moved to the
                // target if needed. For example, going from global to local runs two commits:
                // universal, then local.
                if ((nowType == local) || (nowType == global))
                {
                    if (to_GroupScopeChange(AdObj, universal) == false)
                    {
                        if (nextType == universal)
                            msg = "ローカルグループがメンバに含まれているためユニバーサルグループへ変更できません";

                        if (nextType == global)
                            msg = "ローカルグループがメンバに含まれているためグローバルグループへ変更できません";

                        if (nextType == local)
                            msg = "ローカルグループ変更のためのユニバーサルグループ化に失敗しました";
                        
                      
                        return false;
                    }

                    if (nextType == universal)
                        ret = true;

                    if (nextType == local)
                        ret = to_GroupScopeChange(AdObj, local);

                    if (nextType == global)
                        ret = to_GroupScopeChange(AdObj, global);

                }

                // From universal a single step suffices. Universal to universal was already
                // handled by the early return.
                if (nowType == universal)
                {
                    if (nextType == local)
                        ret = to_GroupScopeChange(AdObj, local);

                    if (nextType == global)
                        ret = to_GroupScopeChange(AdObj, global);
                }

                // On success msg is emptied, overwriting any earlier text.
                if (ret == true)
                {
                    msg = "";
                }
                else
                {
                    if (nextType == local)
                        msg = "ローカルグループへの変更に失敗しました";

                    if (nextType == global)
                        msg = "グローバルグループへの変更に失敗しました";
                }


                return ret;
        }



        /// <summary>
        ///  //グループの範囲をセットするためのラッパー
        /// </summary>
        /// <param name="AdObj"></param>
        /// <param name="value"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool SetGrpScope(DirectoryEntry AdObj, string value, ref string msg)
        {
            //1-3
            int nextType = 0;
            if (value == AdwParamValue.grpScope_l)
            {
                nextType = local;
            }
            if (value == AdwParamValue.grpScope_g)
            {
                nextType = global;
            }
            if (value == AdwParamValue.grpScope_u)
            {
                nextType = universal;
            }

            // nextType stays 0 when value matches none of the three scope strings, and that case
            // is reported in msg together with the given value.
            if (nextType == 0)
            {
                msg = "「グループの範囲」の指定が正しくありません[" + value + "]";
                return false;
            }

            //1-3
            int nowType = getGrpScope(AdObj);

            // nowType is 0 when the entry has no scope bit set. In that case neither branch in
            // ChangeGroupScope runs, and it returns false.
            return ChangeGroupScope(AdObj, nowType, nextType, ref msg);
        
        }

    }
}
