/*
 * Defines a fixed-layout record of process, upload, file and server-login state that is marshalled
 * to unmanaged memory as one block. Integer status fields come first, then strings held inline as
 * fixed-length character buffers, so the marshalled size never depends on the string contents.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sequential layout keeps the fields in declaration order, so reordering, inserting or
    /// resizing any field shifts the offset of every later field in the marshalled block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct PIPEDATA
    {
        public uint uSize;          // データサイズ
        public uint fMask;          // 有効パラメータを示すフラグ byte
        public uint uStatus;        // 結果ステータス
        public uint hProcess;       // 操作したプロセスハンドル
        public uint uProcessId;     // 操作したプロセスID
        public int nUploadTask;     // アップロード状態状況 0:失敗 1:成功 2:アップロード中
        public int nDeleteSrc;      // ファイル削除状態状況 0:失敗 1:成功
        public uint uFileState;     // ファイル状態 0：削除された 1:新規追加 2:名称変更
        public int nLastFile;       // 最後のファイルかどうか 0:最後のファイルではない 1:最後のファイルである
        /// <summary>
        /// ByValTStr copies the string into an inline buffer of SizeConst characters that includes
        /// the terminating null, so at most 259 characters survive and longer paths are cut off.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string localFile;    // 編集対象ファイル名(フルパス)
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string objectId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string folderId;
        /// <summary>
        /// Holds up to 2083 characters, far more than the 260-character buffers used for the other
        /// strings.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2084)]
        public string fileWebUrl;   // WebURL
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string folderName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string baseUrl;      // サーバーのURL
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string userName;     // ログインユーザ
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string password;     // ログインパスワード
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cabinetId;    // キャビネットのID
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cabinetName;  // キャビネットの名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string lastModified; // 最終更新日時 2006/02/14 10:10:10
        public int nIrmUpload;     // IRM対応フラグ 0:IRM対応外, 1:IRM対応
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string tempDocId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string reservedDocId;	// 各予約済みのDocument ID
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string secuInfos;    // Work Together ユーザIDリスト
    };
}
