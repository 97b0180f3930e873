namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// =============================================================
    /// DWTOTreeNodeKeyType：ノード情報の種別(画面表示用)
    /// --------------------------------------------------------
    /// [説明] 
    ///  ・画面の見栄えおよび操作性の向上に関する情報。
    /// [注意・制限事項]
    ///  ・変更禁止。
    ///  ・表示順にも影響。
    /// [改訂歴]
    ///  1.0.0 2010/10/05 新規作成
    /// =============================================================
    public struct DWTOTreeNodeKeyType
    {
        /// ノード情報なし
        public const string Nothing = "<Nothing>";
        /// ルートサーバー情報
        public const string Root = "<Root>";
        /// キャビネット情報
        public const string Cabinet = "<Cabinet>";
        /// ドロアー情報
        public const string Drawer = "<Drawer>";
        /// ユーザードロアー情報
        public const string UserDrawer = "<UserDrawer>";
        /// 読み取り専用ドロアー情報
        public const string ReadonlyDrawer = "<ReadonlyDrawer>";
        /// フォルダー情報
        public const string Folder = "<Folder>";
        /// 名前検索ドロアー情報
        public const string EfsmDrawer = "<EfsmDrawer>";
    }
}
