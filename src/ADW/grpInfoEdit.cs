/*
 * Applies group edits row by row from a list view. exec maps the first max_item parameter names
 * back through ParamTableRev, with unused ones set to "-". Get_Object then opens each group and
 * applies every key=value from the ini section through GrpInfoObjEdit. Success and error counts,
 * and the rows that failed, are reported through the shared logging delegates.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.DirectoryServices;
using AdsiEdit;

namespace ADW {
    class grpInfoEdit: edit_pare{
	AdsiEdit.GrpInfoObjEdit editGrp;
	private string msg_title = "グループ情報編集";
	/// <summary>
	/// Taken from the group-edit preview's item count, so param must hold at least that many
	/// entries.
	/// </summary>
	public static int max_item = grpinfoedit_preview.get_max_item_static();
	
	void abortFunc(){
	    LogAdd.Invoke(msg_title, "中止されました", "", "");}

	public void exec(ListView lv, string[] param){
		errEntryAdd.Invoke("[" + msg_title + "]");
		param_ini = new MemIniFile(CommonFunc.crd + param_ini_FileName);
		for (int i=0; i < max_item; i++){//'--2013-02-12
        	//'パラメータ-1 の項目はエクセルへの No_Paste(/S) フラゲをたてた処理のため、それを展開
			if (param[i] == preview.non_use){
				param[i] = "-";
			}else{
				param[i] = CommonFunc.ParamTableRev(AdsiEdit.AdwParamValue.group_TypeIndex, param[i], paramTable);}} 
//'ユーザー毎に属性をセットする
		editGrp = new GrpInfoObjEdit();
		editGrp.param_ini = param_ini;
		editGrp.LogAdd = LogAdd;//'呼出先のログ処理を呼び出し側に引き渡し
		editGrp.errLogAdd = errLogAdd; 
		for (int i=0; i<lv.Items.Count; i++){
			Make_Param_ini(lv.Items[i], param);//'--2013-02-12--
			// The first column holds the object path, and quotes are removed before use.
			string Path = CommonFunc.RemovalQuota(lv.Items[i].Text);
			if (CommonFunc.DCtoDCDN(Path) == ""){
		    	errLogAdd.Invoke(msg_title, "パスにドメイン名(DC=xxx)が含まれていません", Path, "");
		    	errCountUp();
		    	errEntryAdd.Invoke(Rec_to_csv(lv.Items[i]));
			}else{
				if (Get_Object(Path)){
				    LogAdd.Invoke(msg_title, "編集成功", Path, "");
				    sucCountUp();
				}else{
				    errCountUp();
				    errEntryAdd.Invoke(Rec_to_csv(lv.Items[i]));
				}
				// The abort check runs only after rows that have a domain part.
				if (AbortCheck.Invoke()){abortFunc(); break;}
			}
		}
		LogAdd.Invoke(msg_title, sucCount() + "件の変更に成功しました", "", "");
		if (errCount() > 0){
		    errLogAdd.Invoke(msg_title, errCount() + "件の変更が不完全です", "", "");}
	} //'==================

	bool Get_Object(string DomainPath){
		CommonFunc.debug_DomainPath(ref DomainPath);
		var obj_msg = "";
		if (!de_exists(DomainPath, ref obj_msg)){
		    errLogAdd.Invoke(msg_title, obj_msg, DomainPath, "");
		    return false;}
		var AdObj = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
		TStringList l_st = new TStringList();
		l_st.Text = param_ini.ReadSection(param_sec);
		string s1, s2;
		bool ret = true;
		for (int i=0; i < l_st.Count(); i++){
		    // Each line is split at its first '=' into attribute name and value, so every line
		    // must contain '='.
		    s1 = l_st.Strings[i].Substring(0, l_st.Strings[i].IndexOf("="));
		    s2 = l_st.Strings[i].Substring(l_st.Strings[i].IndexOf("=") + 1);
		    s2 = CommonFunc.RemovalQuota(s2);
		    // After a failed set, the entry is reopened so that the following attributes are
		    // applied to a fresh object. The result still reports the failure.
		    if (!editGrp.paramSet(AdObj, s1, s2, AdsiEdit.AdwParamValue.group_TypeIndex)){//'要素別のセット処理を呼び出し、失敗したらオブジェクトを取り直す
		    	AdObj.Dispose();
		    	AdObj = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
		    	ret = false;}}
		AdObj.Dispose();
		return ret;}
} //'=====
}
