/*
 * Names the keys under which the server URL, cabinet ID and folder ID are stored, so saved values
 * can be looked up by these names. Constants are compiled into their callers, so changing a value
 * changes the key every caller uses.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// =============================================================
    /// DWTOPersistDataItem：永続化データ
    /// --------------------------------------------------------
    /// [説明] 
    ///  ・保存した情報を識別子からだけではなく物理的な名称でもアクセスする。
    /// [注意・制限事項]
    ///  ・変更禁止。
    /// [改訂歴]
    ///  1.0.0 2010/11/05 新規作成
    /// =============================================================
    public struct DWTOPersistDataItem
    {
        public const string ServerURL = "ServerURL";
        public const string CabinetID = "CabinetID";
        public const string FolderID = "FolderID";
    }
}
