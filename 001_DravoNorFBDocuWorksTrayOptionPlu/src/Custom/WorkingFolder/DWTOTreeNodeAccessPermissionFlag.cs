namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// =============================================================
    /// DWTOTreeNodeAccessPermissionFlag：アクセス権(画面表示用)
    /// --------------------------------------------------------
    /// [説明] 
    ///  ・画面の見栄えおよび操作性の向上に関する情報。
    /// [注意・制限事項]
    ///  ・なし。
    /// [改訂歴]
    ///  1.0.0 2010/10/01 新規作成
    /// =============================================================
    public struct DWTOTreeNodeAccessPermissionFlag
    {
        /// 非表示  UIから操作不可
        public const string Hiding = "<Hiden>";
        /// 読み取り専用  UIから操作不可
        public const string ReadOnly = "<ReadOnly>";
        /// 通常  UIから操作可能
        public const string Normal = "<Normal>";
    }
}
