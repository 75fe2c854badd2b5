/*
 * Shared values: object type indexes 0 to 3, which AdsiProc and AdsiProcRead use to choose
 * judge-ini sections, and display names for group scope and type. The ini section names are given
 * under two sets of field names with the same values.
 */
namespace AdsiEdit{
//'**************************
//'** Adw JudgeIni Value
//'**************************
static class AdwParamValue{
	//'List表　種別
	public static int    user_TypeIndex     = 0;
	/// <summary>
	/// These must stay in step with the switch cases in JudgeParam.
	/// </summary>
	public static int    group_TypeIndex    = 1;
	public static int    pc_TypeIndex       = 2;
	public static int    ou_TypeIndex       = 3;
	//'Group
	public static string grpScope_l   = "ドメインローカルグループ";
	public static string grpScope_g   = "グローバルグループ";
	public static string grpScope_u   = "ユニバーサルグループ";
	public static string grpType_s    = "セキュリティグループ";
	public static string grpType_m    = "配布グループ";
	//`改行
	public static string returnCode   = "\\N\\";

	//% judgeIni Create, Edit
	public static string  user_general    = "user_general";
	public static string  group_general   = "group_general";
	public static string  pc_general      = "pc_general";
	public static string  ou_general      = "ou_general";
	/// <summary>
	/// Same strings as the _general fields above, so either set names the same section.
	/// </summary>
	public static string  user_Sec      = "user_general";
	public static string  group_Sec     = "group_general";
	public static string  pc_Sec        = "pc_general";
	public static string  ou_Sec        = "ou_general";
}}
