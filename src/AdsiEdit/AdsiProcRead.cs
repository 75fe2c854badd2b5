/*
 * Same lookup as AdsiProc, but loaded from paramJudge_r.ini. JudgeParam returns the integer stored
 * for an attribute name, using the section chosen by the object type index.
 */
using ADW;

namespace AdsiEdit{
	class AdsiProcRead{
public AdsiProcRead(string crd){
	gn_Obj_Judge = new MemIniFile(crd + obj_judgeFileName);}

const string obj_judgeFileName = "paramJudge_r.ini";
MemIniFile gn_Obj_Judge;
	
//'////////////////////////////////////////////////
//'/　要素対応可否判定
//'////////////////////////////////////////////////
public int JudgeParam(int objTypeIndex, string ss_nameI){
	switch (objTypeIndex){
        case 0:
            // Indices 0 to 3 match the type indexes in AdwParamValue. An unknown index or a
            // missing key gives 0.
            return gn_Obj_Judge.ReadInteger(AdwParamValue.user_general, ss_nameI, 0);
        case 1:
            return gn_Obj_Judge.ReadInteger(AdwParamValue.group_general, ss_nameI, 0);
        case 2:
            return gn_Obj_Judge.ReadInteger(AdwParamValue.pc_general, ss_nameI, 0);
        case 3:
            return gn_Obj_Judge.ReadInteger(AdwParamValue.ou_general, ss_nameI, 0);
        default:
            return 0;}}//'% case func
}}//'==============================
