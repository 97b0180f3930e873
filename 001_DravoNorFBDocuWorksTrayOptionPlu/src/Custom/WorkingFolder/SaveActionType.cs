/*
 * Lists three string codes for how an active document is saved: save, error and version. The
 * values are lowercase, so an ordinal comparison matches only lowercase input.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// =============================================================
    /// SaveActionType：アクティブドキュメントの保存条件。
    /// --------------------------------------------------------
    /// [注意・制限事項]
    ///  ・変更禁止
    /// [改訂歴]
    ///  1.0.0 2010/06/08 新規作成
    /// =============================================================
    internal struct SaveActionType
    {
        public const string Save = "save";
        public const string Error = "error";
        public const string Version = "version";
    }
}
