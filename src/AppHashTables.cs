using System.Collections.Generic;



// <summary>
//  アプリケーションで共通的に利用するハズのハッシュテーブルを集めた場所
// </summary>

class AppHashTables
{
    //  Adoオブジェクト用のHashTableです
    internal static Dictionary<string, int> adObjTypeTable;

    //  操作種別用のHashTableです
    internal static Dictionary<string, int> operationTypeTable;

}
