/*
 * Helpers for turning LDAP distinguished names (DNs) into other forms, and for sorting and pruning
 * DN lists shown as a pseudo tree. CSV_Reverse flips the order of comma-separated fields.
 * Tree_ListSort uses it so that sorting groups entries by domain first and then by parent
 * container. Tree_DeduplicateList drops entries nested under an earlier entry, and asks
 * Tree_DeduplicateList_excludeList whether an excluded DN lies between the two.
 * DNtoRegularization, GetDNLevel and PickRDNLevel turn a DN into a slash path, a level count or
 * one of its components.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace ADW {
    static class CommonFunc_R{
//'***********************
//'** CSV文字列を逆転
//'***********************
public static string CSV_Reverse(string csv){
	// Splits at the position Get_DNLastCommaPos reports, moves that tail to the output and repeats
	// on what is left. Taking that position as the last comma, "CN=a,OU=b,DC=c" becomes
	// "DC=c,OU=b,CN=a".
	csv = csv.TrimEnd();//改行除去
	string s;
	string s_rev = "";
	//' カンマ終端は除去
	if (CommonFunc.Get_DNLastCommaPos(',', csv) == csv.Length-1){
		// A trailing comma is dropped first, so the result does not start with an empty field.
		csv = csv.Remove(csv.Length-1);}
	s = csv;
	int cc_pos_rev = CommonFunc.Get_DNLastCommaPos(',', s);//'最終カンマの位置取得
	// Each pass appends the text after the comma plus ',' and shortens s to the text before it, so
	// s shrinks to its first field, which is appended last without a comma.
	while (cc_pos_rev != -1){
		s_rev = s_rev + s.Substring(cc_pos_rev+1) + ',';
		s = s.Remove(cc_pos_rev);
		cc_pos_rev = CommonFunc.Get_DNLastCommaPos(',', s);}//'最終カンマの位置取得
	s_rev = s_rev + s;
	return s_rev;}
//'***********************
//'** DNの階層数を数える
//'***********************
public static int GetDNLevel(string dn){
    // Counts one level per unescaped comma before the domain part, plus one for the domain as a
    // whole. For "CN=u1,OU=sales,DC=example,DC=local" the text before the domain is
    // "CN=u1,OU=sales", which has one comma, giving 1+1+1 = 3. A DN with no "dc=" gives 0, and one
    // that starts with it gives 1.
    string s2 = dn;
    s2 = CommonFunc.DeleteLDAP(s2);
    int pos = s2.ToLower().IndexOf("dc=");
    if (pos == -1){
        return 0;}
    if (pos == 0){
        return 1;}
    // Removes from the comma that comes before "dc=" onward, so that comma is not counted.
    s2 = s2.Remove(pos-1);
    Boolean escape_chk = false;
    int ret = 1;
    for (int i=0; i<s2.Length; i++){
        if (s2[i]==','  &&  !escape_chk){
            ret++;}
        // A backslash flips the escape flag and any other character clears it. In "\," the comma
        // is skipped, but in "\\," it is counted.
        if (s2[i]=='\\'){
            escape_chk = !escape_chk;
        }else{
            escape_chk = false;}}
    // Adds one level for the domain part.
    ret++;
    return ret;}
//'***********************
//'** DNから自分と逆側に指定条件の階層表現を作ります
//'** dn:DN level:下から何階層繋いだ文字列を取るか
//'***********************
public static string PickRDNLevel(string dn, int level){
    // Rebuilds the DN as its RDNs followed by "dc=" and the dotted domain name, then walks back
    // over unescaped commas. Level 1 returns the domain segment, and each higher level returns the
    // RDN one step further left. With "CN=u1,OU=sales,dc=example.local", level 2 gives "OU=sales"
    // and level 3 gives "CN=u1", both with their "xx=" prefix kept. A level beyond the count
    // returns "".
    string s_dns = CommonFunc.DCtoFQDN(dn);
    string s = CommonFunc.DeleteLDAP(dn);
    int pos = s.ToLower().IndexOf("dc=");
    s = s.Remove(pos);
    s = s + "dc=" + s_dns;
    int len = s.Length;
    int end = 0;
    int cnt = 0;
    string result;
    // Index 0 is never tested, so the lookback s[i-1] for an escaping backslash stays in range.
    // end and len bracket the segment that lies between the current comma and the one found before
    // it.
    for (int i=s.Length-1; i>0; i--){
        if (s.Substring(i,1) == ","){
            if (s.Substring(i-1,1) != "\\"){//エスケープ文字でなければ
                end = len - 1;
                len = i;
                cnt = cnt + 1;}//階層一つ確保
            if (cnt == level){
                result = s.Substring(len+1, end-len);//指定カウントから後ろの文字を取得
                return DeleteSlashBefore(result);}}}//処理終了
    // With no comma left, the leftmost segment counts as one more level and runs from index 0 up
    // to the last unescaped comma found.
    cnt = cnt + 1;
    if (cnt == level){
        result = s.Substring(0, len);
        return DeleteSlashBefore(result);}
    return "";}

static string DeleteSlashBefore(string str){
    // Drops everything up to and including the first '/'. "a/b/c" becomes "b/c", and text without
    // '/' is returned unchanged.
    int s_pos = str.IndexOf("/");
    if (s_pos == -1){
        return str;}else{
        return str.Remove(0, s_pos+1);}}

public static void SelectAdDumpSampleView(int dumpStyleIndex, bool objTypeFlg, TextBox sampleView){
    // Fills the preview box with sample output for dump styles 1 to 4: ADsPath, slash path, CSV
    // and tab-indented tree. When objTypeFlg is set, each sample gains a leading type column. Any
    // other index leaves the box text as it was.
    switch(dumpStyleIndex){
        case 1:
            if (objTypeFlg){
                sampleView.Text = "#タイプ,ADsPath,アカウント名\r\nou   ,\"LDAP://OU=営業部,DC=example,DC=local\",営業部\r\ngroup,\"LDAP://CN=営業部ｸﾞﾙｰﾌﾟ,OU=営業部,DC=example,DC=local\",SalesGroup\r\nuser ,\"LDAP://CN=ユーザ1,OU=営業部,DC=example,DC=local\",User1\r\nou   ,\"LDAP://OU=商品課,OU=営業部,DC=example,DC=local\",商品課\r\nuser ,\"LDAP://CN=ユーザ2,OU=商品課,OU=営業部,DC=example,DC=local\",User2";
            }else{
                sampleView.Text = "#ADsPath,アカウント名\r\n\"LDAP://OU=営業部,DC=example,DC=local\",営業部\r\n\"LDAP://CN=営業部ｸﾞﾙｰﾌﾟ,OU=営業部,DC=example,DC=local\",SalesGroup\r\n\"LDAP://CN=ユーザ1,OU=営業部,DC=example,DC=local\",User1\r\n\"LDAP://OU=商品課,OU=営業部,DC=example,DC=local\",商品課\r\n\"LDAP://CN=ユーザ2,OU=商品課,OU=営業部,DC=example,DC=local\",User2";}
            break;
        case 2:
            if (objTypeFlg){
                sampleView.Text = "#タイプ,階層表現,アカウント名\r\nou,   example.local/営業部,営業部\r\ngroup,example.local/営業部/営業部ｸﾞﾙｰﾌﾟ,SalesGroup\r\nuser ,example.local/営業部/ユーザ1,User1\r\nou   ,example.local/営業部/商品課,商品課\r\nuser ,example.local/営業部/商品課/ユーザ2,User2";
            }else{
                sampleView.Text = "#階層表現,アカウント名\r\nexample.local/営業部,営業部\r\nexample.local/営業部/営業部ｸﾞﾙｰﾌﾟ,SalesGroup\r\nexample.local/営業部/ユーザ1,User1\r\nexample.local/営業部/商品課,商品課\r\nexample.local/営業部/商品課/ユーザ2,User2";}
            break;
        case 3:
            if (objTypeFlg){
                sampleView.Text = "#タイプ,CSV\r\nou   ,営業部\r\ngroup,営業部,営業部ｸﾞﾙｰﾌﾟ\r\nuser ,営業部,ユーザ1\r\nou   ,営業部,商品課\r\nuser ,営業部,商品課,ユーザ2";
            }else{
                sampleView.Text = "#CSV\r\n営業部\r\n営業部,営業部ｸﾞﾙｰﾌﾟ\r\n営業部,ユーザ1\r\n営業部,商品課\r\n営業部,商品課,ユーザ2";}
            break;
        case 4:
            if (objTypeFlg){
                sampleView.Text = "#タイプ,ツリー\r\nou\t営業部\r\ngroup\t\t営業部ｸﾞﾙｰﾌﾟ\r\nuser\t\tユーザ1\r\nou\t\t商品課\r\nuser\t\t\tユーザ2";
            }else{
                sampleView.Text = "#ツリー\r\n営業部\r\n\t営業部ｸﾞﾙｰﾌﾟ\r\n\tユーザ1\r\n\t商品課\r\n\t\tユーザ2";}
            break;
        default: break;}}
//'** ｶﾝﾏをエクスポート用に " で囲む
public static string IncludeCommmaAddDblQrt(string s){
	// Wraps the value in double quotes only if it contains a comma, so the CSV export reads it as
	// one field.
	if (s.IndexOf(',') >= 0){
		s = "\"" + s + "\"";}
	return s;}

//'***********************
//'** '= から後ろを削除  起動可能クラスプロパティ 階層チェック用(最前階層のみ)
//'***********************
public static void removeValue(ref TStringList l_st){
    // Cuts each entry at its first '=', keeping only the key. Every entry must contain '=',
    // because Remove(-1) throws.
    for (int i=0; i<l_st.Count(); i++){
        int re = l_st.Strings[i].IndexOf('=');
        l_st.Strings[i] = l_st.Strings[i].Remove(re);}}

//'***********************
//'** DNの逆変換　DNからパス表記の文字列を生成。　
//'***********************
public static string DNtoRegularization(string path){
	string s2 = CommonFunc.DCtoFQDN(path);
	path = CommonFunc.DeleteLDAP(path);
	path = path.Remove(path.ToLower().IndexOf(",dc="));
	TStringList l_st = new TStringList();
	CommonFunc.DivCommna(path, ref l_st);
	string s_ret = s2;
	string s3 = "";
	for (int i = l_st.Count()-1; i>=0; i--){
        s3 = l_st.Strings[i];
        s3 = s3.Remove(0, s3.IndexOf("=")+1);
        s_ret = s_ret + "/" + s3;}
	return s_ret;}
//'***********************
//'** 文字数をカウントする
//'***********************
public static int CountChar(string s, char c){
    // Counts occurrences as the drop in length after removing every c. For "a,b,c" with ',' this
    // gives 5 - 3 = 2.
    return s.Length - s.Replace(c.ToString(), "").Length;}
//'***********************
//'** Tree_ListSort　疑似ツリー表示のＤＮリストをソートする
//'***********************
public static void Tree_ListSort(ref TStringList l_st){
    ArrayList result_list = new ArrayList();
    string s;
    for (int i=0; i<l_st.Count(); i++){//最終parentみていく
        s = CommonFunc.DeleteLDAP(l_st.Strings[i]);
        s = CSV_Reverse(s);
        result_list.Add(s);}
    result_list.Sort();
    for (int i=0; i<result_list.Count; i++){
        s = CSV_Reverse(result_list[i].ToString());
        s = "LDAP://" + s;
        l_st.Strings[i] = s;}}
//'***********************
//'** Tree_DeduplicateList　疑似ツリー表示のＤＮリスト重複削除
//'***********************
public static void Tree_DeduplicateList(ref TStringList select_list, ListBox.ObjectCollection exclude_list){
    // Removes an entry when an earlier entry, no longer than it, appears inside it as a substring
    // (compared in lowercase), meaning it sits at or under that earlier DN. The entry is kept when
    // an excluded DN lies between the two. The list should already be sorted by Tree_ListSort, so
    // that parents come before children.
    TStringList excludeDN_l_st = new TStringList();
    for (int i=0; i<=exclude_list.Count-1; i++){
        excludeDN_l_st.Add(CommonFunc.DeleteLDAP(exclude_list[i].ToString()));}//検索除外対象リストをあらかじめリストBOXから作っておく
    string s;
    string s_long;
    // Runs from the end down to index 1. Each entry is compared only with the entries above it.
    for (int i=select_list.Count()-1; i>0; i--){
        s = CommonFunc.DeleteLDAP(select_list.Strings[i].ToLower());
        for (int j=i-1; j>=0; j--){
            s_long = CommonFunc.DeleteLDAP(select_list.Strings[j].ToLower());
            if (s.Length < s_long.Length){continue;}
            if (s.LastIndexOf(s_long) != -1){
                if (Tree_DeduplicateList_excludeList(s, s_long, excludeDN_l_st)){
                    // Deleting index i leaves indices below i unchanged, so the outer loop can
                    // continue downward.
                    select_list.Delete(i);//配列の位置が変わらないので大丈夫とゆー仕様(逆にループで消してください)
                    break;}}}}
}//'======================

//'***********************
//'** Tree_DeduplicateList　疑似ツリー表示のＤＮリスト重複削除　処理(除外DNチェック)
//'***********************
public static Boolean Tree_DeduplicateList_excludeList(string long_rec, string short_rec, TStringList l_st_exclude){
    // Returns false if any excluded DN is at least as long as short_rec, no longer than long_rec,
    // and found inside long_rec, ignoring case. For example, long "cn=u,ou=a,ou=b,dc=x", short
    // "ou=b,dc=x" and excluded "ou=a,ou=b,dc=x" give false, so the nested entry is kept.
    bool ret = true;
    for (int i=0; i<l_st_exclude.Count(); i++){
        string s = l_st_exclude.Strings[i];
        if (short_rec.Length <= s.Length && s.Length <= long_rec.Length
            && long_rec.ToLower().LastIndexOf(s.ToLower()) >= 0){
            ret = false;
            break;}}
    return ret;}
}}
