/*
 * Provides unit factors for time arithmetic. For example, 5 minutes is 5 × SecondsPerMinute ×
 * MillisecondsPerSecond = 300000 milliseconds.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// =============================================================
    /// DWTOTime：時刻
    /// --------------------------------------------------------
    /// [説明] 
    ///  ・時刻計算時に活用する値の定義。
    /// [注意・制限事項]
    ///  ・なし。
    /// [改訂歴]
    ///  1.0.0 2010/10/01 新規作成
    /// =============================================================
    public struct DWTOTime
    {
        public const int MillisecondsPerSecond = 1000;
        public const int SecondsPerMinute = 60;
    }
}
