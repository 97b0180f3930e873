/*
 * Reads the cabinet list through the web API using AuthInfo and turns each cabinet into a
 * top-level TreeNode, which callers take from GetCabinetNodes after the operation has run. DoWork
 * has no session-retry path, and a null or empty list is reported as DWTO_E_NO_DATA.
 * GetErrorForHResult maps an HRESULT to a message after asking the base class, falling back to
 * ErrorFolderExpandedIsUnexpected with the code.
 */
using System.Windows.Forms;
using System.Globalization;

using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOResources;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    /// 操作：WebApi、キャビネット リストを取得します。
    /// </summary>
    public class DWTOWebAPIOperation_GetCabinetList : DWTOWebAPIOperation
    {
        /// <summary>
        /// 取得したキャビネットTreeNodeリスト
        /// </summary>
        TreeNode[] cabinetNodes;

        /// <summary>
        /// 取得したキャビネットTreeNodeリストを取得します。
        /// </summary>
        /// <returns>処理の結果。</returns>
        public TreeNode[] GetCabinetNodes()
        {
            // Null until DoWork has built the array, which then holds one node per cabinet in the
            // order the server returned them.
            return cabinetNodes;
        }


        /// <summary>
        /// 処理内容。
        /// </summary>
        protected override void DoWork()
        {
            // ワークフォルダのキャビネット リスト（オリジナル）を取得する。
            wfolderCommunicationModel.CabinetItem[] cabinets;
            WebapiServer.GetCabinetList(AuthInfo, WebapiOptions, out cabinets);

            // nullと0件がエラーとする。
            if (cabinets == null || cabinets.Length == 0)
            {
                DWTOTray.ThrowExceptionForHResult(DWTOError.DWTO_E_NO_DATA);
            }

            // キャビネットTreeNodeに変換を行います。
            cabinetNodes = new TreeNode[cabinets.Length];
            for (int i = 0; i < cabinetNodes.Length; ++i)
            {
                // キャビネットTreeNodeを構築する。
                TreeNode node = new TreeNode();
                // The key uses the same TemplateObjectKey as object nodes: type tag, ID, URL and
                // permission, with the permission slot left empty for cabinets. For a cabinet with
                // ID c1, the first two slots are <Cabinet> and c1.
                node.Name = string.Format(CultureInfo.InvariantCulture,
                    DWTOTreeNodeKey.TemplateObjectKey,
                    "<Cabinet>", cabinets[i].cabinetId,
                    cabinets[i].cabinetURL, string.Empty);

                node.Text = cabinets[i].cabinetName;

                // The image key matches the type tag in the node key, and the selected state uses
                // the same image as the normal state.
                node.ImageKey = "<Cabinet>";
                node.SelectedImageKey = "<Cabinet>";


                // 子ノードに空ノード（プラスを表示するため）を作成する。
                node.Nodes.Add("<Nothing>", string.Empty);


                // キャビネットTreeNodeリストに加える。
                cabinetNodes[i] = node;
            }
        }

        /// <summary>
        /// HRESULT に対応するエラー メッセージを取得します。
        /// </summary>
        /// <param name="hResult">エラーHRESULT。</param>
        /// <returns>エラー メッセージ。</returns>
        protected override string GetErrorForHResult(int hResult)
        {
            // 基底クラスの参照
            string message = base.GetErrorForHResult(hResult);
            if (message.Length > 0)
            {
                return message;
            }

            // エラー コードの取得
            // 認証情報が不正な場合
            if (hResult == DWTOError.DWTO_E_LOGON_FAILURE || hResult == DWTOError.DWTO_E_JSON_RESULT_AUTH)
            {
                return DWTOWFResource.ErrorLoginUnfairUser;
            }
            // キャビネット リストなしの場合
            else if (hResult == DWTOError.DWTO_E_PATH_NOT_FOUND)
            {
                return DWTOWFResource.ErrorNoUseableCabinet;
            }
            // サーバーがビジーの場合
            else if (hResult == DWTOError.DWTO_WEBAPI_ERRCOD_SERVER_BUSY)
            {
                return DWTOWFResource.ErrorServerBusy;
            }
            // 以上意外の場合
            else
            {
                // 不明なエラーが発生した場合
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    DWTOWFResource.ErrorFolderExpandedIsUnexpected, hResult);
            }
        }
    }
}
