/*
 * Specializes the generic object export for users: it supplies the log title, sets the read
 * parameters with the user type index and main key 0, and adds columns to the result view. Results
 * are passed on only when the read returned at least one.
 */
using System;
using System.DirectoryServices;
namespace ADW
{
	
	internal class export_user: export_obj{
//====================================================
	private const string msg_title_str = "エクスポート[ユーザ]";
	protected override string msg_title(){
	    return msg_title_str;}
	
	protected override void SetParam(){
		readUsr.Param.Text = SetParam_Str();
		readUsr.mainKeyIndex = 0;
		readUsr.Get_flg = true;}
	
	protected override void Set_JParam_to_EParam_interface(ref String[] param){
		Set_JParam_to_EParam(AdsiEdit.AdwParamValue.user_TypeIndex, ref param);}
	
	protected override void columnsAdd(){
		int i;
	    // Adds blank columns until there is one more than the number of parameters. Existing
	    // columns are kept.
	    for (i=resultListView.Columns.Count; i<readUsr.Param.Count()+1; i++){
			resultListView.Columns.Add("");}}
	
	protected override void ResultList(){
		if (readUsr.Result.Count() > 0){
			ResultList_ObjResult(AdsiEdit.AdwParamValue.user_TypeIndex, readUsr);}}
}}
