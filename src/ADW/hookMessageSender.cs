/*
 * Declares the directory object type names used to classify entries, with unknown as the fallback.
 * It also declares the callback delegates through which worker code reports status text, log
 * entries, failing DNs and panel messages to the main side, and asks the main side whether to
 * abort.
 */
namespace ADW
{
    public enum TADTypes
    {
        domaindns,
        organizationalunit,
        user,
        builtindomain,
        container,
        computer,
        foreignsecurityprincipal,
        infrastructureupdate,
        lostandfound,
        domainpolicy,
        dfsconfiguration,
        ntfrssettings,
        filelinktracking,
        serviceconnectionpoint,
        grouppolicycontainer,
        ridmanager,
        rpccontainer,
        samserver,
        group,
        volume,
        printqueue,

        /// <summary>
        /// Because it is placed last, unknown takes the value 21, one past the twenty-one named
        /// types.
        /// </summary>
        unknown
    }

    /**
     * メインとのやりとりの際のメッセージデリゲート：画面ステータス更新
     */

    // message用デリゲート
    // コントローラより本体に対してメッセージを通知する
    internal delegate void dele_StatusPanelUpdate(string mes);

    // ログ登録処理
    // 第一パラが種別 --- Info:通常情報(黒で表示),Warning:警告(黄色くハイライト),Error:エラー(赤くハイライト),Fatal:停止レベルエラー(赤ーボード白)
    // DN： top_lineのDN
    // 内容
    internal delegate void dele_LogAdd(string sec, string mes, string dn, string opt_mes);

    // DN エラー発生
    // 引数＝DN
    internal delegate void dele_errEntryAdd(string dn);

    // 中断指示状態をメインと連携
    // 返り値　true：中断
    //         false：継続
    internal delegate bool dele_AbortCheck();

    // パネルログ追加
    internal delegate void PanelLogAdd_dele(string msg);
}
