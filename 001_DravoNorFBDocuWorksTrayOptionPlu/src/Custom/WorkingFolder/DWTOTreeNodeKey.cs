namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// =============================================================
    /// DWTOTreeNodeKey：画面の表示名称とアクセス権のセット(画面表示用)
    /// --------------------------------------------------------
    /// [説明] 
    ///  ・画面の見栄えおよび操作性の向上に関する情報。
    /// [注意・制限事項]
    ///  ・なし。
    /// [改訂歴]
    ///  1.0.0 2010/10/01 新規作成
    /// =============================================================
    public struct DWTOTreeNodeKey
    {
        /// キャビネット情報セット(画面表示と権限確認用)
        public const string TemplateObjectKey = "DWTOTreeNodeKeyType|{0} * ID|{1} * URL|{2} * Permission|{3}";
        /// 第一のセパレータ
        public const char FirstSeparator = '*';
        /// 第二のセパレータ
        public const char SecondSeparator = '|';
        /// 順序指定ID：ノード情報の種別
        public const int IndexDWTOTreeNodeKeyType = 0;
        /// 順序指定ID：キャビネット情報のID
        public const int IndexID = 1;
        /// 順序指定ID：キャビネット情報のURL
        public const int IndexURL = 2;
    }
}
