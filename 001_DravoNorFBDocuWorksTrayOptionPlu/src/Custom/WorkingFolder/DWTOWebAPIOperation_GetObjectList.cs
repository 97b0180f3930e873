/*
 * Lists the children of one server object, given by ID, as TreeNodes for a folder tree, which
 * callers read afterwards through GetObjectNodes. The constructor limits the request to folders.
 * DoWork fetches the list with CheckInfo, and on an invalid session logs in and repeats the fetch
 * once. It then hands the raw entries to GetNodeList, which skips files and picks an image key,
 * display name and permission tag for each remaining entry. A null result becomes an empty array,
 * so an object with no children yields zero nodes rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.InteropServices;

using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOResources;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    /// 操作：WebApi、オブジェクト リストを取得します。
    /// </summary>
    public class DWTOWebAPIOperation_GetObjectList : DWTOWebAPIOperation
    {
        /// <summary>
        /// 取得したオブジェクトTreeNodeリスト
        /// </summary>
        TreeNode[] objectNodes;

        /// <summary>
        /// 取得したオブジェクトTreeNodeリストを取得します。
        /// </summary>
        /// <returns>処理の結果。</returns>
        public TreeNode[] GetObjectNodes()
        {
            // Null until DoWork has run; after DoWork completes it is a non-null array, possibly
            // of length zero.
            return objectNodes;
        }
        
        /// <summary>
        /// オブジェクトID
        /// </summary>
        private string objectID;

        /// <summary>
        /// フォルダー情報を取得するかどうか
        /// </summary>
        private bool getFolderFlag;
        
        /// <summary>
        /// ファイル情報を取得するかどうか
        /// </summary>
        private bool getFileFlag;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="info">ＵＲＬ情報。</param>
        /// <param name="id">オブジェクトＩＤ。</param>
        public DWTOWebAPIOperation_GetObjectList(DWTOUrlInfo info, string id)
            : base(info)
        {
            objectID = id;
            // Folders are requested and files are not, and GetNodeList also skips any File entry,
            // so file objects never become nodes.
            getFolderFlag = true;
            getFileFlag = false;
        }

        /// <summary>
        /// 処理内容。
        /// </summary>
        protected override void DoWork()
        {
            // ワークフォルダ下ぶら下がるオブジェクト リスト（オリジナル）を取得する。
            wfolderCommunicationModel.ObjectNode[] objects = null;

            // A second failure inside the COMException block is not caught by the later catch
            // (Exception) clause and leaves DoWork unchanged.
            try
            {
                WebapiServer.GetObjectList2(CheckInfo, WebapiOptions, objectID, out objects,
                    getFolderFlag, getFileFlag);
            }
            catch (COMException ex)
            {
                // ログインタイムオーバーの場合
                if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
                {
                    // リトール
                    WebapiServer.Login(CheckInfo, WebapiOptions);
                    WebapiServer.GetObjectList2(CheckInfo, WebapiOptions, objectID, out objects,
                        getFolderFlag, getFileFlag);
                }
                else
                {
                    DWTOTray.ThrowExceptionForHResult(ex.ErrorCode);
                }
            }
            catch (Exception ex)
            {
                DWTOTray.ThrowExceptionForHResult(System.Runtime.InteropServices.Marshal.GetHRForException(ex));
            }

            // A null list is not an error here, unlike in the cabinet list: it becomes an empty
            // array and DoWork ends with a zero-length objectNodes.
            if (objects == null)
            {
                objects = new wfolderCommunicationModel.ObjectNode[0];
            }

            // オブジェクトTreeNodeリストに変換を行います。
            List<TreeNode> nodes;
            GetNodeList(objects, out nodes);

            // 取得した結果をコピーします。
            objectNodes = new TreeNode[nodes.Count];
            nodes.CopyTo(objectNodes);
        }

        /// <summary>
        /// TreeViewが表示するノードリストを作成します。
        /// </summary>
        /// <param name="objects">ドキュメント トレイが表示するファイルリストを取得する。</param>
        /// <param name="list">オブジェクト ノード リスト。</param>
        private static void GetNodeList(wfolderCommunicationModel.ObjectNode[] objects,
            out List<TreeNode> list)
        {
            // The list starts empty and gains at most one node per input entry, in input order.
            list = new List<TreeNode>();

            // オブジェクトドキュメント リストを処理する。
            for (int i = 0; i < objects.Length; ++i)
            {
                // An entry whose type matches no case below keeps this empty image key and its raw
                // name, and is still added as a node.
                string imageName = string.Empty;
                string objectName = objects[i].name;

                // オブジェクトドキュメント属性によって、イメージキーの名前とオブジェクトドキュメント名前を取得する
                switch (objects[i].objectType)
                {
                    case (int)wfolderCommunicationModel.ObjectType.File:
                        continue;

                    case (int)wfolderCommunicationModel.ObjectType.Folder:
                        imageName = "<Folder>";
                        break;

                    case (int)wfolderCommunicationModel.ObjectType.EfsmDrawer:
                        imageName = "<EfsmDrawer>";
                        break;

                    case (int)wfolderCommunicationModel.ObjectType.UserDrawer:
                        imageName = "<UserDrawer>";
                        // A user drawer's name is placed into the PersonalDrawer resource format;
                        // every other type keeps the server name.
                        objectName = string.Format(CultureInfo.InvariantCulture,
                            DWTOWFResource.PersonalDrawer, objects[i].name);
                        break;

                    case (int)wfolderCommunicationModel.ObjectType.Drawer:
                        imageName = "<Drawer>";
                        // A drawer that can be read but not written gets the read-only image,
                        // while a drawer with neither right keeps <Drawer>.
                        if (objects[i].readable && !objects[i].writable)
                        {
                            imageName = "<ReadonlyDrawer>";
                        }
                        break;
                }


                // The later check wins. Writable gives <Normal> whatever readable says, readable
                // alone gives <ReadOnly>, and neither gives <Hiden>. For example, readable=false
                // with writable=true gives <Normal>.
                string permission = "<Hiden>";
                if (objects[i].readable)
                {
                    permission = "<ReadOnly>";
                }
                if (objects[i].writable)
                {
                    permission = "<Normal>";
                }

                // オブジェクトTreeNodeを構築する。
                TreeNode node = new TreeNode();
                // The slots are filled in the same order as cabinet keys: type tag, uri, webURL,
                // permission tag.
                node.Name = string.Format(CultureInfo.InvariantCulture,
                    DWTOTreeNodeKey.TemplateObjectKey,
                    imageName, objects[i].uri, objects[i].webURL, permission);
                node.Text = objectName;

                node.ImageKey = imageName;
                node.SelectedImageKey = imageName;


                // 子ノードに空ノード（プラスを表示するため）を作成する。
                node.Nodes.Add("<Nothing>", string.Empty);


                // オブジェクトTreeNodeリストに加える。
                list.Add(node);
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
            // A non-empty base message wins. After that, the authentication and busy codes get
            // their own messages, and every other code shows ErrorFolderExpandedIsUnexpected with
            // the code.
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
