using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOResources;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    /// 操作：WebApi、ログアウト。
    /// </summary>
    public class DWTOWebAPIOperation_Logout : DWTOWebAPIOperation
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="info"></param>
        public DWTOWebAPIOperation_Logout(DWTOUrlInfo info)
            : base(info)
        {
        }

        /// <summary>
        /// 処理内容。
        /// </summary>
        protected override void DoWork()
        {
            // ログインされたキャビネットを取り除きます。
            DeleteLoginedCabinet(UrlInfo.CabinetID);


            // ログアウト。
            WebapiServer.Logout(CheckInfo, WebapiOptions);
        }
    }
}
