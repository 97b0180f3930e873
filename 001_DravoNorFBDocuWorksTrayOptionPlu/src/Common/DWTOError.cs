using System.Runtime.InteropServices;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
	/// <summary>
	/// エラー番号定義
	/// </summary>
	[ComVisible(false)]
	public class DWTOError
    {
		//------------------------------------------
		//	リザルトコード
		//	※[S_OK,S_FALSE]は成功、他は失敗
		//------------------------------------------
		/// <summary>
		/// 成功
		/// </summary>
		public const int DWTO_S_OK = 0x00000000;
		/// <summary>
		/// 成功（値無し）
		/// </summary>
		public const int DWTO_S_FALSE = 0x00000001;
		/// <summary>
		/// ファイルが見つからない
		/// </summary>
		public const int DWTO_E_FILE_NOT_FOUND = unchecked((int)0x80070002);
		/// <summary>
		/// 共有に対しての違反
		/// </summary>
		public const int DWTO_E_SHARING_VIOLATION = unchecked((int)0x80070020);
		/// <summary>
		/// アクセスが拒否された
		/// </summary>
		public const int DWTO_E_ACCESSDENIED = unchecked((int)0x80070005);
		/// <summary>
		/// ファイルの形式が不正
		/// </summary>
		public const int DWTO_E_BAD_FORMAT = unchecked((int)0x8007000B);
		/// <summary>
		/// 予期しないエラー
		/// </summary>
		public const int DWTO_E_UNEXPECTED = unchecked((int)0x8000FFFF);
		/// <summary>
		/// 無効な引数
		/// </summary>
		public const int DWTO_E_INVALIDARG = unchecked((int)0x80070057);
		/// <summary>
		/// メモリ不足
		/// </summary>
		public const int DWTO_E_OUTOFMEMORY = unchecked((int)0x8007000E);
		/// <summary>
		/// ファイルが既に存在している
		/// </summary>
		public const int DWTO_E_FILE_EXISTS = unchecked((int)0x80070050);
		/// <summary>
		/// ファイルの書込みに失敗
		/// </summary>
		public const int DWTO_E_WRITE_FAULT = unchecked((int)0x8007001D);
		/// <summary>
		/// 指定したパスが見つからない
		/// </summary>
		public const int DWTO_E_PATH_NOT_FOUND = unchecked((int)0x80070003);
		/// <summary>
		/// 操作が取り消された
		/// </summary>
		public const int DWTO_E_CANCELED = unchecked((int)0x800704C7);
		/// <summary>
		/// 呼び出し元は存在するが、呼び出し時にアプリケーションにデータがない場合に発行されます。
		/// </summary>
		public const int DWTO_E_NO_DATA = unchecked((int)0x800700E8);
		/// <summary>
		/// プログラムの実行準備ができていない
		/// </summary>
		public const int DWTO_E_NOT_READY = unchecked((int)0x80070015);
		/// <summary>
		/// サポートされていない
		/// </summary>
		public const int DWTO_E_NOTIMPL = unchecked((int)0x80004001);
		/// <summary>
		/// 操作がサポートされていない
		/// </summary>
		public const int DWTO_E_NOT_SUPPORTED = unchecked((int)0x80070032);
		/// <summary>
		/// ファイルサイズオーバー
		/// </summary>
		public const int DWTO_E_FILE_EXCEEDS_MAXSIZE = unchecked((int)0x80040402);
		/// <summary>
		/// ファイル数オーバー
		/// </summary>
		public const int DWTO_E_TOO_MANY_STOREDFILES = unchecked((int)0x80040403);
		/// <summary>
		/// ウェブサーバー呼び出しでタイムアウトが発生した
		/// </summary>
		public const int DWTO_E_TIMEOUT = unchecked((int)0x800705B4);
		/// <summary>
		/// ディスクの容量が足りない
		/// </summary>
		public const int DWTO_E_DISK_FULL = unchecked((int)0x80070070);
		/// <summary>
		/// 要求された操作は許容されない
		/// </summary>
		public const int DWTO_E_INVALID_OPERATION = unchecked((int)0x800710DD);
		/// <summary>
		/// 致命的なエラー
		/// </summary>
		public const int DWTO_E_FATAL = unchecked((int)0x80093012);
		/// <summary>
		/// バッファ不足
		/// </summary>
		public const int DWTO_E_BUFFER_OVERFLOW = unchecked((int)0x8007006F);
		/// <summary>
		/// 無効なアクセス指定
		/// </summary>
		public const int DWTO_E_INVALID_ACCESS = unchecked((int)0x8007000C);
		/// <summary>
		/// ユーザー名またはパスワードが不正です
		/// </summary>
		public const int DWTO_E_LOGON_FAILURE = unchecked((int)0x8007052E);
		/// <summary>
		/// ローカル セキュリティ機関 (LSA) に登録されていないセキュリティ ID (SID) を持つアカウントのユーザーでログオンしようとしました。
		/// </summary>
		public const int DWTO_E_NO_SUCH_LOGON_SESSION = unchecked((int)0x80070520);
		/// <summary>
		/// ネットワーク アクセスが拒否されました
		/// </summary>
		public const int DWTO_E_NETWORK_ACCESS_DENIED = unchecked((int)0x80070041);
		/// <summary>
		/// アクセス権がありません 権限が不足しています
		/// </summary>
		public const int DWTO_E_NOPERMISSION = unchecked((int)0x80070047);
		/// <summary>
		/// 既に他の前提条件に割り当てられた接続ポイントは割り当てをサポートしません。
		/// </summary>
		public const int DWTO_E_ALREADY_ASSIGNED = unchecked((int)0x80070055);
		/// <summary>
		/// インターフェースがサポートされていない
		/// </summary>
		public const int DWTO_E_NOINTERFACE = unchecked((int)0x80004002);
		//<<<関数間での受渡し
		/// <summary>
		/// ※関数間での受渡し
		/// WebAPIから認証エラー(errorCode=4200xx)が返却された。
		/// </summary>
		public const int DWTO_E_JSON_RESULT_AUTH = unchecked((int)0x80060007);
		/// <summary>
		/// ※関数間での受渡し
		/// 受け渡し名前のフォーマットが不正(DW呼び出し用)
		/// </summary>
		public const int DWTO_E_NAME_FORMAT = unchecked((int)0x80060004);
		//<<<モジュール共通
		/// <summary>
		/// メッセージを抑制し、モジュールへ送る。FJC内部用。
		/// </summary>
		public const int DWTO_E_MODULE_MESSAGE = unchecked((int)0x80040404);
		/// <summary>
		/// FJC。内部リミット超。
		/// </summary>
		public const int DWTO_E_GUARDED_LIMIT = unchecked((int)0x80040406);
		/// <summary>
		/// 契約が必要なサーバーに対する操作
		/// </summary>
		public const int DWTO_E_NEED_EFSM_CONTRACT = unchecked((int)0x80040407);
		/// <summary>
		/// FJC使用中断操作失敗
		/// </summary>
		public const int DWTO_E_GUARDED_LIMIT_END_USING = unchecked((int)0x80040408);
		/// <summary>
		/// WSE 2.0 ビルド 1960 以降にアップグレードしてください。
		/// </summary>
		public const int DWTO_E_WSE_NOT_INSTALLED = unchecked((int)0x80060011);
		//>>>モジュール共通
		//-----------
		//WebApi用定義
		//-----------
		/// <summary>
		/// 状態異常・処理中断想定外エラー 
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_UNKNOWN = unchecked((int)0x80082000);
		//==============
		//WebAPI共通
		//==============
		public const int DWTO_WEBAPI_ERRCOD_INVALID_URL = unchecked((int)0x80082001);
		public const int DWTO_WEBAPI_ERRCOD_NO_CABINET = unchecked((int)0x80082002);
		public const int DWTO_WEBAPI_ERRCOD_NO_OBJ = unchecked((int)0x80082003);
		public const int DWTO_WEBAPI_ERRCOD_UNSUPRT_PARA = unchecked((int)0x80082004);
		public const int DWTO_WEBAPI_ERRCOD_INVALID_PARA = unchecked((int)0x80082005);
		public const int DWTO_WEBAPI_ERRCOD_INVALID_AGENT = unchecked((int)0x80082006);
		/// <summary>
		/// All of these are negative when read as int, so a caller's "less than zero means failure"
		/// test treats every one of them as an error.
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_PARSE_JSON = unchecked((int)0x80082007);
		/// <summary>
		/// JSON 指定パラメータが不正（例：JSON配列が0件の場合等）
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_INVALID_JSON_PARA = unchecked((int)0x80082008);
		/// <summary>
		/// The common group runs from 0x80082000 to 0x80082009; extending it past 9 would collide
		/// with the authentication group that starts at 0x80082010.
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_REQ_JSON_PARA = unchecked((int)0x80082009);
		//==============
		//WebAPI認証制御
		//==============
		public const int DWTO_WEBAPI_ERRCOD_NO_SESSION = unchecked((int)0x80082010);
		/// <summary>
		/// ログインセッションIDが不正（履歴DBにセッションIDが存在しない場合に該当するが、この時点ではセッションの活性・有効の判定を行っていないため発生しない）
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_INVALID_SESSION = unchecked((int)0x80082011);
		/// <summary>
		/// Authentication codes run consecutively from 0x80082010 to 0x80082019 with no gaps, so
		/// inserting one means renumbering or taking a value outside this block.
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_NO_CONCURRENT = unchecked((int)0x80082012);
		public const int DWTO_WEBAPI_ERRCOD_NO_PERMISSION = unchecked((int)0x80082013);
		public const int DWTO_WEBAPI_ERRCOD_LOCKED = unchecked((int)0x80082014);
		public const int DWTO_WEBAPI_ERRCOD_SERVER_ERROR = unchecked((int)0x80082015);
		public const int DWTO_WEBAPI_ERRCOD_SERVER_BUSY = unchecked((int)0x80082016);
		/// <summary>
		/// ユーザー認証エラー
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_USER_ATH = unchecked((int)0x80082017);
		/// <summary>
		/// クライアント認証エラー
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_CLIENT_ATH = unchecked((int)0x80082018);
		/// <summary>
		/// 同時ログイン数オーバー
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_MAX_SESSION = unchecked((int)0x80082019);
		//==============
		//WebAPI文書操作
		//==============
		public const int DWTO_WEBAPI_ERRCOD_UNREG_USER = unchecked((int)0x80082020);
		/// <summary>
		/// Document-operation codes start at 0x80082020 and count upward in hex-looking decimal
		/// steps, so 0x80082029 is followed by 0x80082030, skipping 0x8008202A to 0x8008202F.
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_INVALID_TARGET = unchecked((int)0x80082021);
		public const int DWTO_WEBAPI_ERRCOD_GUARDED_LIMIT = unchecked((int)0x80082022);
		public const int DWTO_WEBAPI_ERRCOD_FILESIZE_LIMIT = unchecked((int)0x80082023);
		/// <summary>
		/// キャビネット登録数オーバー
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_MAX_CABINET = unchecked((int)0x80082024);
		/// <summary>
		/// These limits sit next to the cabinet limit and differ from it only in the last digit, so
		/// a switch over them must list each value explicitly.
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_MAX_DRAWER = unchecked((int)0x80082025);
		public const int DWTO_WEBAPI_ERRCOD_MAX_PARENT = unchecked((int)0x80082026);
		public const int DWTO_WEBAPI_ERRCOD_INVALID_ATTRIBUTE = unchecked((int)0x80082027);
		public const int DWTO_WEBAPI_ERRCOD_INVALID_EXTNAME = unchecked((int)0x80082028);
		/// <summary>
		/// Keep this distinct from DWTO_E_FILE_EXISTS, which is the Win32-style code; this one
		/// reports the same condition as returned by the Web API.
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_EXIST = unchecked((int)0x80082029);
		public const int DWTO_WEBAPI_ERRCOD_REQ_SEARCH_PARA = unchecked((int)0x80082030);
		public const int DWTO_WEBAPI_ERRCOD_ALREADY_LOCKED = unchecked((int)0x80082031);
		public const int DWTO_WEBAPI_ERRCOD_NOT_LOCKED = unchecked((int)0x80082032);
		/// <summary>
		/// ドキュメント有効期限が不正（ドキュメント有効期限日より前の日付が指定された場合等）
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_INVALID_EXPIRATION_DATE = unchecked((int)0x80082033);
		/// <summary>
		/// Json配列数のオーバー
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_JSON_ARRAY_SIZE_EXCEEDED = unchecked((int)0x80082034);
		//==============
		//WebAPIオブジェクト制御
		//==============
		public const int DWTO_WEBAPI_ERRCOD_INVALID_MD5 = unchecked((int)0x80082040);

		/// <summary>
		/// 大量アップロード用ファイルバイナリ取得APIにはFJCの契約が必要
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_NEED_EFSM_CONTRACT = unchecked((int)0x80082045);
		/// <summary>
		/// 対象とするドロワーはDWTO共通ボックスもしくは再利用ボックスであるてめ、指定できない
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_EXCLUSION_TARGET_DRAWER = unchecked((int)0x80082046);
		/// <summary>
		/// FJC使用中断操作失敗
		/// </summary>
		public const int DWTO_WEBAPI_ERRCOD_GUARDED_LIMIT_END_USING = unchecked((int)0x80082047);
	}
}
