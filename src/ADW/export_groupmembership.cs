/*
 * Exports group membership to a file and then revisits the saved file to prune detail lines. The
 * constructor points the base class's LogAdd and errLogAdd at internal handlers. Those handlers
 * forward to the LogAdd_exp, errLogAdd_exp and PanelLogAdd delegates, so these must be assigned
 * before exec is called, as must logBuff when errors are logged. exec builds the list through the
 * base class, saves it as tab-separated text, rewrites the file, and returns the error count held
 * in err.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;

namespace ADW {
    class export_groupmembership: grpInfoRead{//' エクスポートのGroup Membership 起動元
	const string msg_title = "エクスポート[グループ所属]";
	public PanelLogAdd_dele PanelLogAdd;
	public dele_LogAdd LogAdd_exp;
	public dele_LogAdd errLogAdd_exp;
	public TStringList logBuff;//変更履歴の保存
	int err = 0;

	public export_groupmembership(){
		// The base class's logging calls go through these handlers, which swap in this export's
		// title for the section argument.
		LogAdd = new dele_LogAdd(LogAdd_internal);
		errLogAdd = new dele_LogAdd(errLogAdd_internal);}

	void LogAdd_internal(string sec, string mes, string dn, string opt_mes){
		LogAdd_exp.Invoke(msg_title, mes, dn, opt_mes);
		if (dn != ""){
		    // For the panel only, a non-empty DN is appended after a tab in slash-path form.
		    mes = mes + "\t" + CommonFunc_R.DNtoRegularization(dn);}
		PanelLogAdd.Invoke(mes);}

	void errLogAdd_internal(string sec, string mes, string dn, string opt_mes){
		errLogAdd_exp.Invoke(msg_title, mes, dn, opt_mes);
		if (dn != ""){
		    mes = mes + "\t" + CommonFunc_R.DNtoRegularization(dn);}
		PanelLogAdd.Invoke(mes);
		// Each error line is also buffered and counted, and that count is returned by exec.
		warningLogAdd(mes);}

	void warningLogAdd(string mes){
		logBuff.Add(mes);
		err++;}
	void abortFunc(){
	    LogAdd.Invoke(msg_title, "中止されました", "", "");
	    err = -1;}
		//'================================================
	public int exec(string fn){
		// A fresh list view is created on each run, so results from an earlier run are not saved
		// again.
		gprInfoRead_ListView = new ListView();
		exportGrpMember();
		SaveGrpMember(fn);
		return err;}

	void exportGrpMember(){
		ListRemoveBlank();
		TAB_ModeStart();
		StatusPanelUpdate(g_cnt + " 個取得");
		LogAdd.Invoke(msg_title, g_cnt + "件取得しました", "", "");}

	void SaveGrpMember(string fn){
		// With one item or none, nothing is written and the file is left untouched.
		if (gprInfoRead_ListView.Items.Count <= 1) {return;}
		grpInfoRead.SaveToTab(fn, gprInfoRead_ListView);
		deletePrimaryGroup(fn);}

//'******************************
//'** 保存されたファイルの見直し
//'** グループメンバ情報ファイルに[ブランク][プライマリグループ以外][オブジェクト情報]が含まれているか検証する
//'******************************
	void deletePrimaryGroup(string fn){
		// Walks the saved file from the bottom up, skipping blank lines and lines starting with
		// '#' or '"#'. A tab-indented detail line is remembered, and the next object line above it
		// is checked in the directory. If that object is a user or computer, the detail line just
		// below it is deleted. Deleting below the current index leaves the lines still to be
		// scanned in place. An object that cannot be reached is logged, and its detail line is
		// kept.
		TStringList l_st = new TStringList();
		l_st.LoadFromFile(fn);
		string errMsg = "";
		int detail_pos = -1;
		for (int i=l_st.Count()-1; i>=0 ; i--){//後方から比較していく
		    string s = l_st.Strings[i];
		    if (s == ""){//'空白をチェック
		    	continue;}
		    if (s.Substring(0, 1) == "#"){
		    	continue;}
		    if (s.Length > 1){
		    	if (s.Substring(0, 2) == "\"#"){
		    	continue;}}
		    if (s.Substring(0, 1) == "\t" ){//'詳細行（続くオブジェクトのプライマリグループの取得）_を未チェックのみチェック
		    	detail_pos = i;
		    	continue;}//'前カウントを未チェックをチェックポジション
		    if (detail_pos == -1){//'チェック中のプライマリグループが無ければ
		    	continue;}
		    string o_DomainPath = l_st.Strings[i];
		    CommonFunc.debug_DomainPath(ref o_DomainPath);
		    DirectoryEntry userCheck;
		    if (!de_exists_getObj(o_DomainPath, ref errMsg, out userCheck)){
			    errLogAdd.Invoke(msg_title, "再チェックでアクセスできませんでした", o_DomainPath, "");
			    detail_pos = -1;
		    	continue;}
			string o_SchemaClassName = userCheck.SchemaClassName;
		    if (CommonFunc.ADTypejudge(o_SchemaClassName) == TADTypes.user || CommonFunc.ADTypejudge(o_SchemaClassName) == TADTypes.computer){//'上のオブジェクトを削除
		    	l_st.Delete(detail_pos);}
		    // The remembered detail line is cleared after each object, so each detail line is
		    // matched with at most one object.
		    detail_pos = -1;}
		l_st.SaveToFile(fn);}//'========================
}
}
