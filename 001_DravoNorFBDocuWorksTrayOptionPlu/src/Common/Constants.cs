/*
 * Declares the data layouts and constant values that the plugin and the DWTO process exchange over
 * COM. Every data struct starts with a uint sz field, following the base-structure convention
 * described on DWTOEXT_BASEDATA. The remaining fields are laid out sequentially: strings are
 * marshaled as BSTR, times as FILETIME and image handles as IntPtr. The enums and constant holders
 * supply the codes and bit flags that fill or interpret those fields: capability bits reported to
 * DWTO, data-type selectors, operation states, icon validity bits and registry names.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
    /// <summary>
    /// DWTOインターフェース共通の基本構造体です。
    /// </summary>
    /// <remarks>
    /// 仕様変更時に再利用性を高める為に、派生構造体の先頭に含めます。
    /// C#での実装は、メンバを直接定義し、先頭にszを追加してください。
    /// </remarks>
    [ComVisible(true)]
    public struct DWTOEXT_BASEDATA
    {
        /// <summary>構造体サイズ</summary>
        public uint sz;
    };

    /// <summary>
    /// DWTOで取得・保持するキャビネットのアイコンに関するデータを保持する構造体。
    /// </summary>
    [ComVisible(true)]
    public struct DWTOEXT_FILEICON
    {
        /// <summary>
        /// Kept first, as in DWTOEXT_BASEDATA. The other side reads every struct here by position
        /// across the COM boundary, so reordering, removing or inserting members in any of them
        /// shifts the offsets it expects.
        /// </summary>
        public uint sz;                         // 構造体サイズ   
        /// <summary>
        /// Holds bits from DWTO_FILEATA_ITEM that mark which of the following values are held: 0x1
        /// for iLargeIcon, 0x2 for iSmallIcon and 0x00010000 for typeName. For example, 0x00010003
        /// marks all three, and 0x2 marks only the small icon index.
        /// </summary>
        public uint flags;                      // アイコンインデックスの保有状態
        public int iLargeIcon;                  // 大きいアイコンのインデックス
        public int iSmallIcon;                  // 小さいアイコンのインデックス
        /// <summary>
        /// Marshaled as a COM BSTR, which carries its own length prefix; a null string marshals as
        /// a null BSTR.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string typeName;                 // キャビネットの種類を表す文字列（デフォルトではファイル拡張子）
    };

    /// <summary>
    /// DWTOで取得・保持するファイルに関するデータを保持する構造体。
    /// </summary>
    [ComVisible(true)]
    public struct DWTOEXT_FILEDATA
    {
        public uint sz;
        public uint attr;
        /// <summary>
        /// FILETIME holds a 64-bit count of 100-nanosecond intervals from the Windows file-time
        /// epoch, split into two int halves. Rebuild it as ((long)dwHighDateTime &lt;&lt; 32) |
        /// (uint)dwLowDateTime. Without the uint cast, a low half of 0xFFFFFFFF reads as -1 and
        /// sign-extends over the high half.
        /// </summary>
        public FILETIME tmCreate;
        public FILETIME tmLastAccess;
        public FILETIME tmLastWrite;
        public uint szHigh;
        public uint szLow;
        [MarshalAs(UnmanagedType.BStr)]
        public string name;
        [MarshalAs(UnmanagedType.BStr)]
        public string addr;
        [MarshalAs(UnmanagedType.BStr)]
        public string id;

    };


    /// <summary>
    /// DWTOで取得・保持するファイルに関するユーザ情報データを保持する構造体。
    /// </summary>
    [ComVisible(true)]
    public struct DWTOEXT_FILEUSERINFO
    {
        public uint sz;
        /// <summary>
        /// The only member after sz. Its data-type value is DWTOEXT_DATATYPE_FILEUSERINFO (4),
        /// distinct from DWTOEXT_DATATYPE_FILEDATA (1).
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string createUser;
    };

    /// <summary>
    /// DWTOで取得・保持するキャビネットの操作履歴条件データを保持する構造体。
    /// </summary>
    [ComVisible(true)]
    public struct DWTOEXT_OPERATION_HISTORY_CONDITION
    {
        public uint sz;
        public uint maxCount;
        /// <summary>
        /// The range is given as two FILETIME values in the same 100-nanosecond unit as every other
        /// timestamp here, so once each is rebuilt into a 64-bit integer they can be compared
        /// directly.
        /// </summary>
        public FILETIME tmFromDate;
        public FILETIME tmToDate;
    }

    /// <summary>
    /// DWTOで取得・保持する操作履歴のデータを保持する構造体。
    /// </summary>
    [ComVisible(true)]
    public struct DWTOEXT_OPERATION_HISTORY_DATA
    {
        public uint sz;
        [MarshalAs(UnmanagedType.BStr)]
        public string name;
        /// <summary>
        /// The time is held as FILETIME. The operation field further down is a BSTR string, not a
        /// DWTOEXT_OPERATION value, so no bit tests apply to it.
        /// </summary>
        public FILETIME tmOperate;
        [MarshalAs(UnmanagedType.BStr)]
        public string userName;
        [MarshalAs(UnmanagedType.BStr)]
        public string operation;
        [MarshalAs(UnmanagedType.BStr)]
        public string client;
        [MarshalAs(UnmanagedType.BStr)]
        public string id;
        [MarshalAs(UnmanagedType.BStr)]
        public string userId;
    }

    /// <summary>
    /// DWTOで取得・保持する操作履歴の取得結果を保持する構造体。
    /// </summary>
    [ComVisible(true)]
    public struct DWTOEXT_OPERATION_HISTORY_GET_RESULT
    {
        public uint sz;
        public uint count;
        /// <summary>
        /// UnmanagedType.Bool marshals as a 4-byte Win32 BOOL in which any nonzero value reads as
        /// true. With three 4-byte fields the struct marshals to 12 bytes, the size its sz field
        /// describes.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool exceeded;
    }

    /// <summary>
    /// DWTOで取得・保持する補助情報データを保持する構造体。
    /// </summary>
    [ComVisible(true)]
    public struct DWTOEXT_METADATA
    {
        public uint sz;         // 構造体サイズ
        [MarshalAs(UnmanagedType.BStr)]
        public string dataValue;    // アイテムの値
    }


    /// <summary>
    /// DWTOで取得・保持するプレビュー情報のデータを保持する構造体。
    /// </summary>
    [ComVisible(true)]
    public struct DWTOEXT_PREVIEWIMAGE
    {
        public uint sz;
        public uint nPage;
        /// <summary>
        /// A raw pointer-sized handle, so the marshaler copies only the value. It takes 4 bytes in
        /// a 32-bit process and 8 in a 64-bit one, which makes the struct size depend on bitness,
        /// and nothing in this struct frees the handle.
        /// </summary>
        public IntPtr hDib;
    }

    /// <summary>
    /// DWTOで取得・保持するファイルのサムネイル画像データを保持する構造体。
    /// </summary>
    [ComVisible(true)]
    public struct DWTOEXT_THUMBIMAGE
    {
        public uint sz;
        public int cx;
        public int cy;
        public IntPtr hDib;
    }

    /// <summary>
    /// DWTOで取得・保持するトレイ関連情報のデータを保持する構造体。
    /// </summary>
    [ComVisible(true)]
    public struct DWTOEXT_TRAYDATA
    {
        public uint sz;

        [MarshalAs(UnmanagedType.BStr)]
        public string id;

        [MarshalAs(UnmanagedType.BStr)]
        public string useName;

        [MarshalAs(UnmanagedType.BStr)]
        public string createName;

        [MarshalAs(UnmanagedType.BStr)]
        public string explain;

        public int colorNumber;
        public int pollingTime;

        /// <summary>
        /// Marshaled as a 4-byte BOOL like exceeded, so every field from sz through autoUpdate
        /// occupies 4 bytes before the FILETIME members.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool autoUpdate;

        public FILETIME tmCreate;
        public FILETIME tmUpdate;

        [MarshalAs(UnmanagedType.BStr)]
        public string addr;
    }

    //-----------------------------------------------------------------------
    //  定義情報
    //-----------------------------------------------------------------------

    /// <summary>
    /// DWTOプラグインインターフェースで使用する定数データです。
    /// </summary>
    public struct DWTO_PLG_CONSTANTS
    {
        /// <summary>プラグインのバージョン番号</summary>
        public const uint DWTOEXT_VERSION = 0x00000110;
        /// <summary>プラグインの共通情報のURLキー</summary>
        public const string DWTOPLG_COMMONDATA_URL = "TRAY_REAL_ADDRESS";
    }
    /// <summary>拡張DLLのレジストリ情報に関する定数です。</summary>
    internal struct DWTOEXT_REGISTER    // 内部使用
    {
        /// <summary>モジュール情報を保存するレジストリのキー</summary>
        public const string DWTOEXT_MODULE_REGKEY = @"SOFTWARE\DRAVONOR\DWTO\ExtTray";

        /// <summary>プラグイン名称を保存するレジストリ名</summary>
        public const string DWTOEXT_REGNAME_MODULENAME = "ModuleName";

        /// <summary>モジュールのバージョンを保存するレジストリ名</summary>
        public const string DWTOEXT_REGNAME_VERSION = "Version";

        /// <summary>モジュールの無効化状態を格納するレジストリ名</summary>
        public const string DWTOEXT_REGNAME_DISABLE = "Disable";

    }

    /// <summary>ファイル処理の既定値に関する定数です。</summary>
    internal struct DWTOEXT_FILE_DEFAULT    // 内部使用
    {
        /// <summary>既定のリトライ回数</summary>
        public const uint DWTOEXT_FILE_DEFAULT_RETRY_COUNT = 9;

        /// <summary>既定の待ち時間（ミリ秒）</summary>
        public const uint DWTOEXT_FILE_DEFAULT_WAIT_TIME = 500;
    }

    /// <summary>DWTOで取得するファイルに関するデータ</summary> 
    /// <remarks>
    /// ユーザ情報を取得する場合、
    /// 取得するたびにDWTOプロセスと通信を行うので、
    /// ファイルの情報とまとめて取得する事が望ましいので、
    /// 新規に追加しています。
    /// </remarks>
    [ComVisible(true)]
    [Flags]
    public enum DWTOEXT_DATATYPE : int
    {
        //ファイルデータ
        DWTOEXT_DATATYPE_FILEDATA = 1,
        //サムネイルイメージデータ
        DWTOEXT_DATATYPE_THUMBIMAGE = 2,
        //キャビネットのアイコン情報
        DWTOEXT_DATATYPE_ICON = 3,
        //ファイルのユーザ情報
        DWTOEXT_DATATYPE_FILEUSERINFO = 4,
        //プレビュー情報
        DWTOEXT_DATATYPE_PREVIEWIMAGE = 5,
        //補助情報
        DWTOEXT_DATATYPE_METADATA = 6,
        //最新化日付
        DWTOEXT_DATATYPE_REFRESHTIME = 7,
    }

    /// <summary>DWTOプロセスに返却する機能情報の種別</summary>
    [ComVisible(true)]
    [Flags]
    public enum DWTOEXT_CAPSTYPE : uint
    {
        /// <summary>プラグインの機能情報</summary>
        DWTOEXT_CAPSTYPE_PLUGINCAPS = 0x00000001,

        /// <summary>モジュールの更新間隔</summary>
        DWTOEXT_CAPSTYPE_INTERVALMODULE = 0x00000002,

        /// <summary>最小更新間隔</summary>
        DWTOEXT_CAPSTYPE_MININTERVAL = 0x00000004,
    }

    /// <summary>OnInitでDWTOプロセスに返却するプラグインの機能情報</summary>
    [ComVisible(true)]
    [Flags]
    public enum DWTOEXT_PLUGIN_CAPS : uint
    {
        /// <summary>DWTOEXT_DATATYPE_PREVIEWIMAGEの取得をサポートする</summary>
        DWTOEXT_CAPS_PREVIEWIMAGE = 0x00000001,

        /// <summary>使用済みコールバック</summary>
        /// <remarks>160より前のバージョン互換の為に残しておく</remarks>
        DWTOEXT_CAPS_INTERVALMODULE = 0x00000002,

        /// <summary>
        /// Bit 0x4. Every DWTOEXT_PLUGIN_CAPS member is a distinct single bit from 0x1 to 0x800, so
        /// capabilities combine with OR; for example, DWTOEXT_CAPS_PREVIEWIMAGE |
        /// DWTOEXT_CAPS_FILEUSERINFO gives 0x00000011.
        /// </summary>
        DWTOEXT_CAPS_INTERVALTRAY = 0x00000004,

        /// <summary>使用済みコールバック</summary>
        /// <remarks>160より前のバージョン互換の為に残しておく</remarks>
        DWTOEXT_CAPS_AUTOUPDATE = 0x00000008,

        /// <summary>DWTOEXT_DATATYPE_FILEUSERINFOの取得をサポートする</summary>
        DWTOEXT_CAPS_FILEUSERINFO = 0x00000010,

        /// <summary>公開日時を取得する</summary>
        DWTOEXT_CAPS_PUSHEDDATE = 0x00000020,

        /// <summary>
        /// Tested like the others with (caps &amp; DWTOEXT_CAPS_SHOWMETADATA) != 0. For caps
        /// 0x00000150 this bit is set, along with DWTOEXT_CAPS_REFRESHTIME (0x100) and
        /// DWTOEXT_CAPS_FILEUSERINFO (0x10).
        /// </summary>
        DWTOEXT_CAPS_SHOWMETADATA = 0x00000040,

        /// <summary>多機能機（MFP）運用対応プラグイン</summary>
        DWTOEXT_CAPS_WORKWITH_MULTIFUNCTION_DEVICE = 0x00000080,

        /// <summary>DWTOEXT_DATATYPE_REFRESHTIMEの取得をサポートする</summary>
        DWTOEXT_CAPS_REFRESHTIME = 0x00000100,

        /// <summary>
        /// Bit 0x200. A new capability needs the next free bit, 0x1000, because reusing a value
        /// would make two capabilities indistinguishable.
        /// </summary>
        DWTOEXT_CAPS_DIRECT_TRAY2TRAY_OPERATION = 0x00000200,

        // 操作履歴（追加）
        /// <summary>操作履歴情報の取得をサポートする</summary>
        DWTOEXT_CAPS_OPERATION_HISTORY = 0x00000400,

        // 操作履歴（追加）
        /// <summary>トレイ再オープンをサポートする</summary>
        DWTOEXT_CAPS_OPEN_OPERATION = 0x00000800,
    }


    /// <summary>ファイルの処理状態に関するデータ</summary>
    [ComVisible(true)]
    [Flags]
    public enum DWTOEXT_OPERATION : uint
    {
        /// <summary>不明な状態</summary>
        DWTOEXT_OPERATION_UNKNOWN = 0x00000000,

        /// <summary>移動</summary>
        DWTOEXT_OPERATION_MOVE = 0x00000001,

        /// <summary>コピー</summary>
        DWTOEXT_OPERATION_COPY = 0x00000002,

        /// <summary>取消し</summary>
        DWTOEXT_OPERATION_CANCEL = 0x00000004,

        /// <summary>トレイに取込し</summary>
        /// <remarks>製品内部的に使用</remarks>
        DWTOEXT_OPERATION_TRAYACCESS = 0x00000008,

        // エラー
        /// <summary>エラー</summary>
        DWTOEXT_OPERATION_ERROR = 0x80000000,
    }

    /// <summary>DWTOで取得するファイルのアイコン情報の保有状態を表す定数</summary>
    [ComVisible(true)]
    public struct DWTO_FILEATA_ITEM
    {
        /// <summary>型名</summary>
        public const uint DWTO_FILE_TYPENAME = 0x00010000;

        /// <summary>大アイコンインデックス</summary>
        public const uint DWTO_FILE_LARGE_ICONINDEX = 0x00000001;

        /// <summary>小アイコンインデックス</summary>
        public const uint DWTO_FILE_SMALL_ICONINDEX = 0x00000002;
    };

    /// <summary>イメージリストのアイコンタイプ定義</summary>
    [ComVisible(true)]
    public struct DWTO_IMAGELIST_ICONTYPE
    {
        /// <summary>大きいアイコンを使用</summary>
        public const int DWTO_IMAGELIST_LARGE_ICON = 1;

        /// <summary>小さいアイコンを使用</summary>
        public const int DWTO_IMAGELIST_SMALL_ICON = 2;
    }  

    /// <summary>ユーティリティの利用用途利用区分情報</summary>
    /// <remarks>'Flags付与'</remarks>
    [ComVisible(true)]
    [Flags]
    public enum DWTO_UTILTYPE : uint
    {
        /// <summary>ファイル処理ユーティリティ</summary>
        /// <remarks>トレイオペレーションで使用する</remarks>
        DWTO_UTIL_FILEOPERATION = 0x0001,

        /// <summary>トレイオプション情報変更ユーティリティ</summary>
        /// <remarks>トレイオプション処理で使用する</remarks>
        DWTO_UTIL_TRAYOPTIONINFO = 0x0002,
    }

    /// <summary>補足情報変更 アイテム初期化状態情報</summary>
    /// <remarks>'Flags付与'</remarks>
    [ComVisible(true)]
    [Flags]
    public enum DWTO_TRAYINFOTYPE : uint
    {
        /// <summary>スキャン受取トレイガジェット表示情報</summary>
        /// <remarks>トレイオプション処理で使用する</remarks>
        DWTO_TRAYINFO_TRAYGADGETINFO = 0x0001,
    }


}
