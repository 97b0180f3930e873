/*
 * Refreshes a caller-owned list with the documents in the server folder UrlInfo.FolderID, wrapping
 * each file entry as a DWTOFile tied to the given tray. The constructor asks the web API for files
 * only. DoWork fetches with CheckInfo, clears seedList, and for each File entry builds a
 * DWTOEXT_FILEDATA, a DWTOEXT_FILEUSERINFO and an icon from tray.FindIcon. While building, the try
 * block also updates the shared static DWTOWebAPIOperation.NoPageFileList, adding files that have
 * no pages and no thumbnail extension and removing the others. On an invalid session it logs in,
 * records the cabinet with AddLoginedCabinet and rebuilds the list; other COM errors are mapped
 * through DWTOTray.GetSysErrCode before being passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.InteropServices;

using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using Microsoft.Win32;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    /// <summary>
    /// 操作：WebApi、ドキュメント トレイ状態を取得します。
    /// </summary>
    public class DWTOWebAPIOperation_GetTrayStatus : DWTOWebAPIOperation
    {
        /// <summary>
        /// ファイルの属性定数
        /// </summary>
        private struct FileAttribute
        {
            /// <summary>
            /// These values match the Win32 FILE_ATTRIBUTE_HIDDEN, READONLY and NORMAL values. They
            /// are never combined: GetFileAttribute returns exactly one of them.
            /// </summary>
            public const uint Hidden = 0x00000002;
            public const uint ReadOnly = 0x00000001;
            public const uint Normal = 0x00000080;
        }

        /// <summary>
        /// ドキュメント列挙結果。
        /// </summary>
        private IList<DWTOFile> seedList;

        /// <summary>
        /// ドキュメント トレイ。
        /// </summary>
        private DWTOTray tray;

        /// <summary>
        /// フォルダー情報を取得するかどうか
        /// </summary>
        private bool getFolderFlag;

        /// <summary>
        /// ファイル情報を取得するかどうか
        /// </summary>
        private bool getFileFlag;

        /// <summary>
        /// サムネイルを作成するドキュメント拡張子、レジストリから読み込む
        /// </summary>
        private string ExtensionForThumbnailDoc
        {
            get
            {
                // The registry is read only while the cached field is empty. Once it is set, from
                // the registry or from the default, later reads on this instance reuse it.
                if (string.IsNullOrEmpty(extForThumbnailDoc))
                {
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\DRAVONOR\DWTO\ExtTray\{659F9F83-0C2F-4656-B8DA-D383189E74F7}"))
                    {
                        if (regKey != null)
                        {
                            // A missing value yields string.Empty through the default argument,
                            // which the check below then replaces.
                            extForThumbnailDoc = (string)regKey.GetValue(
                                "ExtForThumbnailDoc", string.Empty);
                            regKey.Close();
                        }
                    }
                }
                if (string.IsNullOrEmpty(extForThumbnailDoc))
                {
                    // Used when the key or the value is absent or empty, so the extension check
                    // always has a list to split.
                    extForThumbnailDoc = "jpg,jpeg,xct";
                }

                return extForThumbnailDoc;
            }
        }

        /// <summary>
        ///  サムネイルを作成するドキュメント拡張子
        /// </summary>
        private string extForThumbnailDoc;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="info">ＵＲＬ情報。</param>
        /// <param name="seedList">ドキュメント リスト。</param>
        public DWTOWebAPIOperation_GetTrayStatus(DWTOUrlInfo info, DWTOTray tray,
            IList<DWTOFile> seedList)
            : base(info)
        {
            this.seedList = seedList;
            this.tray = tray;

            getFolderFlag = false;
            // Files only; any non-File entry that still arrives falls to the default case and is
            // ignored.
            getFileFlag = true;
        }

        /// <summary>
        /// 処理内容。
        /// </summary>
        protected override void DoWork()
        {
            // Only COMException is caught here; any other exception from the fetch or the loop
            // leaves DoWork as thrown.
            try
            {
                // ワークフォルダ下ぶら下がるオブジェクト リスト（オリジナル）を取得する。
                wfolderCommunicationModel.ObjectNode[] objects;
                // The fetch comes before seedList.Clear(), so the caller's list is not emptied
                // until the server has answered.
                WebapiServer.GetObjectList2(CheckInfo, WebapiOptions, UrlInfo.FolderID, out objects,
                    getFolderFlag, getFileFlag);

                // 列挙リストをクリアします。
                seedList.Clear();

                // オブジェクトドキュメント リストを処理する。
                if (objects == null)
                {
                    objects = new wfolderCommunicationModel.ObjectNode[0];
                }
                foreach (wfolderCommunicationModel.ObjectNode obj in objects)
                {
                    switch (obj.objectType)
                    {
                        // オブジェクトはドキュメントの場合
                        case (int)wfolderCommunicationModel.ObjectType.File:
                            // ファイル情報構造体を構築する。
                            DWTOEXT_FILEDATA fileData;
                            fileData.name = obj.name;
                            fileData.id = obj.uri;
                            // The 64-bit size is split into two 32-bit halves. For fileSize
                            // 4294967312 (0x100000010), szHigh is 1 and szLow is 16.
                            fileData.szHigh = (uint)((obj.fileSize & 0xFFFFFFFF00000000) >> 32);
                            fileData.szLow = (uint)(obj.fileSize & 0xFFFFFFFF);
                            fileData.addr = obj.webURL;
                            fileData.attr = GetFileAttribute(
                                obj.readable, obj.writable);
                            fileData.tmCreate = ConvertStringToFileTime(obj.createTime);
                            fileData.tmLastAccess = ConvertStringToFileTime(obj.modifiedDate);
                            fileData.tmLastWrite = ConvertStringToFileTime(obj.modifiedDate);
                            fileData.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_FILEDATA));

                            // サムネイルの取出
                            bool canCreateThumbnail = false;
                            // A document with pages always counts as able to show a thumbnail; the
                            // extension list is checked only when pageCount is zero or less.
                            if (obj.pageCount > 0)
                            {
                                canCreateThumbnail = true;
                            }
                            else
                            {
                                // 取得したページ数が０だが、拡張子をチェック
                                int splitIndex = obj.name.LastIndexOf('.') + 1;
                                int len = obj.name.Length - splitIndex;
                                string extension = obj.name.Substring(splitIndex, len);

                                // The extension must be one whole entry of the comma list.
                                canCreateThumbnail = Array.IndexOf(this.ExtensionForThumbnailDoc.ToLower(
                                    CultureInfo.CurrentCulture).Split(','),
                                    extension.ToLower(CultureInfo.CurrentCulture)) >= 0;
                            }
                            // Only a page count of exactly zero without a listed extension marks
                            // the file. A negative pageCount with an unlisted extension takes the
                            // else branch and is removed from the list.
                            if (obj.pageCount == 0 && (!canCreateThumbnail))
                            {
                                // 取得したページ数が０の場合、リストに保存して、
                                // ドキュメントの上に雲のマークを表示する
                                if (DWTOWebAPIOperation.NoPageFileList.IndexOf(obj.uri) < 0)
                                {
                                    DWTOWebAPIOperation.NoPageFileList.Add(obj.uri);
                                }
                            }
                            else
                            {
                                // リストの中にあったら、リストから削除して、
                                // ドキュメントの上に雲のマークを表示しない
                                foreach (string id in DWTOWebAPIOperation.NoPageFileList)
                                {
                                    // The break right after Remove ends the enumeration at once,
                                    // so the loop never moves on over the changed list.
                                    if (id.Equals(obj.uri))
                                    {
                                        DWTOWebAPIOperation.NoPageFileList.Remove(obj.uri);
                                        break;
                                    }
                                }
                            }

                            // [ドキュメント]のアイコンハンドルを取得します。
                            DWTOEXT_FILEICON icon = tray.FindIcon(fileData.name);

                            // ファイルユーザー情報を構築する。
                            DWTOEXT_FILEUSERINFO user;
                            user.createUser = obj.creator;
                            user.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_FILEUSERINFO));


                            // DocuWorks クラスを構築する。
                            DWTOFile file = new DWTOFile(tray, fileData, icon, user);

                            // リストに加える。
                            seedList.Add(file);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (COMException ex)
            {
                // ログインタイムオーバーの場合
                if (ex.ErrorCode == DWTOError.DWTO_WEBAPI_ERRCOD_INVALID_SESSION)
                {
                    // リトール
                    WebapiServer.Login(CheckInfo, WebapiOptions);

                    // ログインされたドロアを、配置替えで保存する
                    DWTOWebAPIOperation.AddLoginedCabinet(UrlInfo.CabinetID);

                    // ワークフォルダ下ぶら下がるオブジェクト リスト（オリジナル）を取得する。
                    wfolderCommunicationModel.ObjectNode[] objects;
                    // The retry builds the same file data, user info and icon for each File entry
                    // as the try block. A failure here is not caught and leaves DoWork.
                    WebapiServer.GetObjectList2(CheckInfo, WebapiOptions, UrlInfo.FolderID, out objects,
                        getFolderFlag, getFileFlag);

                    // 列挙リストをクリアします。
                    seedList.Clear();

                    // オブジェクトドキュメント リストを処理する。
                    if (objects == null)
                    {
                        objects = new wfolderCommunicationModel.ObjectNode[0];
                    }
                    foreach (wfolderCommunicationModel.ObjectNode obj in objects)
                    {
                        switch (obj.objectType)
                        {
                            // オブジェクトはドキュメントの場合
                            case (int)wfolderCommunicationModel.ObjectType.File:
                                // ファイル情報構造体を構築する。
                                DWTOEXT_FILEDATA fileData;
                                fileData.name = obj.name;
                                fileData.id = obj.uri;
                                fileData.szHigh = (uint)((obj.fileSize & 0xFFFFFFFF00000000) >> 32);
                                fileData.szLow = (uint)(obj.fileSize & 0xFFFFFFFF);
                                fileData.addr = obj.webURL;
                                fileData.attr = GetFileAttribute(
                                    obj.readable, obj.writable);
                                fileData.tmCreate = ConvertStringToFileTime(obj.createTime);
                                fileData.tmLastAccess = ConvertStringToFileTime(obj.modifiedDate);
                                fileData.tmLastWrite = ConvertStringToFileTime(obj.modifiedDate);
                                fileData.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_FILEDATA));

                                // [ドキュメント]のアイコンハンドルを取得します。
                                DWTOEXT_FILEICON icon = tray.FindIcon(fileData.name);

                                // ファイルユーザー情報を構築する。
                                DWTOEXT_FILEUSERINFO user;
                                user.createUser = obj.creator;
                                user.sz = (uint)Marshal.SizeOf(typeof(DWTOEXT_FILEUSERINFO));


                                // DocuWorks クラスを構築する。
                                DWTOFile file = new DWTOFile(tray, fileData, icon, user);

                                // リストに加える。
                                seedList.Add(file);
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // The raw COM code is first mapped by GetSysErrCode for the COMMON web API
                    // type and then reported, whereas the other operations pass ex.ErrorCode
                    // directly.
                    DWTOTray.ThrowExceptionForHResult(DWTOTray.GetSysErrCode(
                    DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_COMMON, ex.ErrorCode));
                }
            }
        }

        /// <summary>
        /// 表示情報から属性情報に変換する。
        /// </summary>
        /// <param name="readable">読み込み権限</param>
        /// <param name="writable">書き込み権限</param>
        /// <returns></returns>
        private static uint GetFileAttribute(bool readable, bool writable)
        {
            // Later checks override earlier ones. (readable, writable) = (true, true) gives Normal
            // 0x80, (true, false) gives ReadOnly 0x1, and readable=false gives Hidden 0x2 whatever
            // writable is.
            uint fileAttr = FileAttribute.Normal;
            if (!writable)
            {
                fileAttr = FileAttribute.ReadOnly;
            }
            if (!readable)
            {
                fileAttr = FileAttribute.Hidden;
            }

            return fileAttr;
        }
    }
}
