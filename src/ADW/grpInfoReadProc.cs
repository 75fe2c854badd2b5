/*
 * Reads values from directory entries for group-membership listings and sorts the result lists.
 * Get_elementKeyObj, Get_elementKey and Get_mainKeyObj choose how an object is shown from an
 * index: account name, CN, slash path or LDAP path. The Sort_ methods order the object list and
 * keep a parallel list of object types aligned with it. Sort_ResultList_incPrimaryGroup keeps the
 * first entry fixed.
 */
using System;
using System.DirectoryServices;
using System.Collections;
using System.Security.Principal;

namespace ADW {
    static class grpInfoReadProc{
public static string Get_PrimaryGroupID(DirectoryEntry AdObj){
    // Keeps the object's SID up to and including its last '-' and appends primaryGroupId.
    // "S-1-5-21-1-2-3-1105" with a primaryGroupId of 513 gives "S-1-5-21-1-2-3-513". Any exception
    // yields "".
    try{
        string ret;
        ret = GetAccountToSID(AdObj);
        ret = ret.Remove(ret.LastIndexOf('-')+1);
        return ret + AdObj.Properties["primaryGroupId"].Value.ToString();
    }catch{
        return "";}
}

public static string GetAccountToSID(DirectoryEntry AdObj){
    // Converts the binary objectSid value into its "S-…" string form.
    SecurityIdentifier sid = new SecurityIdentifier(AdObj.Properties["objectSid"][0] as byte[], 0);
    return sid.Value;}

public static string Get_SIDtoObjName(string sid_str, int elementKeyIndex){
    // Binds to the object by SID instead of by DN.
    string path = "LDAP://<SID=" + sid_str + ">";
    CommonFunc.debug_DomainPath(ref path);
    using (DirectoryEntry AdObj = new DirectoryEntry(path, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure))
        return Get_elementKeyObj(AdObj, elementKeyIndex);}

public static void Sort_ResultList_incPrimaryGroup(int elementkeyIndex, bool objTypeFlg, ref ArrayList result_list, ref ArrayList result_list_objType){
    // The first entry is removed, the rest are sorted, and it is then put back at position 0,
    // together with its type when types are tracked.
    if (result_list.Count <= 1){
        return;}
    string ret_obj = result_list[0].ToString();
    result_list.RemoveAt(0);
    string tmp_objType = "";
    if(objTypeFlg){
        tmp_objType = result_list_objType[0].ToString();
        result_list_objType.RemoveAt(0);}
    Sort_ResultList(elementkeyIndex, objTypeFlg, ref result_list, ref result_list_objType);
    result_list.Insert(0, ret_obj);
    if(objTypeFlg){
        result_list_objType.Insert(0, tmp_objType);}}

public static void Sort_ResultList(int elementkeyIndex, bool objTypeFlg, ref ArrayList result_list, ref ArrayList result_list_objType){
    if (result_list.Count <= 1){
        return;}
    // Index 0 to 2 sort alphabetically and 3 sorts by hierarchy. Any other index leaves the order
    // unchanged.
    switch(elementkeyIndex){
        case 0:
        case 1:
        case 2:
            ABC_Sort(objTypeFlg, ref result_list, ref result_list_objType);
            break;
        case 3:
            LDAP_Sort(objTypeFlg, ref result_list, ref result_list_objType);
            break;
        default:
            break;}}

static void ABC_Sort(bool objTypeFlg, ref ArrayList result_list, ref ArrayList result_list_objType){
    char cc = ',';
    // Each type is appended after a comma so that it moves with its entry during the sort, then
    // split off again at the last comma.
    if(objTypeFlg){
        for (int i=0; i<result_list.Count; i++){
            result_list[i] = result_list[i].ToString() + cc + result_list_objType[i].ToString();}
        result_list.Sort();
        for (int i=0; i<result_list.Count; i++){
            string tmp = result_list[i].ToString();
            int cc_pos_rev = CommonFunc.Get_DNLastCommaPos(cc, tmp);
            result_list_objType[i] = tmp.Substring(cc_pos_rev+1);
            result_list[i] = tmp.Substring(0,cc_pos_rev);}
    }else{
        result_list.Sort();}}

static void LDAP_Sort(bool objTypeFlg, ref ArrayList result_list, ref ArrayList result_list_objType){
    char cc = ',';
    // Each entry is replaced by its slash path plus "," and its original index, and then sorted.
    // The index is parsed back to restore the original strings and their types in the new order.
    // For example, "example.local/a/u,1" sorting first puts original entry 1 at position 0.
    string[] result_list_string = new string[result_list.Count];
    string[] result_list_objType_s = new string[result_list_objType.Count];
    for (int i=0; i<result_list.Count; i++){
        result_list_string[i] = result_list[i].ToString();
        result_list[i] = CommonFunc_R.DNtoRegularization(result_list[i].ToString())+cc+i;}
    result_list.Sort();
    result_list_objType.CopyTo(result_list_objType_s);
    for (int i=0; i<result_list.Count; i++){
        string iS = result_list[i].ToString();
        iS = iS.Substring(CommonFunc.Get_DNLastCommaPos(cc, iS)+1);//'位置取得
        int idx = Int32.Parse(iS);
        result_list[i] = result_list_string[idx];
        if(objTypeFlg){
            result_list_objType[i] = result_list_objType_s[idx];}}}

public static string Get_elementKeyObj(DirectoryEntry AdObj, int elementKeyIndex){
    switch(elementKeyIndex){
        case 0:
            // 0 gives the account name, 1 the leftmost CN, 2 the slash path and 3 the LDAP path.
            // Any other index falls back to the account name.
            return AdObj.Properties["sAMAccountName"].Value.ToString();
        case 1:
            return CommonFunc.GetLeftCN(AdObj.Properties["distinguishedName"].Value.ToString());
        case 2:
            return CommonFunc_R.DNtoRegularization(AdObj.Properties["distinguishedName"].Value.ToString());
        case 3:
            return "LDAP://" + AdObj.Properties["distinguishedName"].Value.ToString();
        default:
            return AdObj.Properties["sAMAccountName"].Value.ToString();}}

public static string Get_elementKey(string dn, int elementkeyIndex, ref string objType){
    dn = "LDAP://" + dn;
    CommonFunc.debug_DomainPath(ref dn);
    using (DirectoryEntry AdObj = new DirectoryEntry(dn, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure)){
        objType = AdObj.SchemaClassName;
        switch(elementkeyIndex){
            case 0:
                return AdObj.Properties["sAMAccountName"].Value.ToString();
            case 1:
                return CommonFunc.GetLeftCN(dn);
            case 2:
                return CommonFunc_R.DNtoRegularization(dn);
            case 3:
                return "LDAP://"+AdObj.Properties["distinguishedName"].Value.ToString();
            default:
                return CommonFunc.GetLeftCN(dn);}}}

public static string Get_mainKeyObj(DirectoryEntry AdObj, int mainkeyIndex){
    switch(mainkeyIndex){
        case 0:
            return "LDAP://" + AdObj.Properties["distinguishedName"].Value.ToString();
        case 1:
            return CommonFunc.GetLeftCN(AdObj.Properties["distinguishedName"].Value.ToString());
        case 2:
            return CommonFunc_R.DNtoRegularization(AdObj.Properties["distinguishedName"].Value.ToString());
        case 3:
            // Joins the parent's LDAP path and the CN with a quote, comma, quote sequence, so that
            // wrapping the result in outer quotes yields two quoted CSV fields.
            return "LDAP://" + CommonFunc.GetParentDN(AdObj.Properties["distinguishedName"].Value.ToString()) + "\",\"" + CommonFunc.GetLeftCN(AdObj.Properties["distinguishedName"].Value.ToString());
        default:
            return CommonFunc.GetLeftCN(AdObj.Properties["distinguishedName"].Value.ToString());}}}}
