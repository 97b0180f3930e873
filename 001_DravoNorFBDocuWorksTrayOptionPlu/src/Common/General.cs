/*
 * Declares three COM interfaces with fixed GUIDs. Each derives from IUnknown, so its methods take
 * vtable slots in declaration order. IDWTOCallback is imported with ComImport and implemented on
 * the DWTO side, so the plugin only calls it, while IDWTOEnumSeed and IDWTOExtCreateWizard are
 * exposed for the other side to call. The wizard methods return strings as BSTR out parameters,
 * and SelectTray takes an owner window handle and an IUnknown data object before returning the
 * chosen address.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Common
{
    /// <summary>
    /// DWTO側が実装するコールバック用のインターフェース
    /// </summary>
    /// <remarks>DWTO側で実装</remarks>
    [ComImport]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("CA661A13-57ED-4b62-9D77-8AC8518763D2")]
    public interface IDWTOCallback
    {
        /// <summary>
        /// PreserveSig returns the callee's HRESULT as this Int32 instead of raising an exception,
        /// so the caller must test it: 0 (S_OK) and other non-negative values mean success, and
        /// negative values mean failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.Error)]
        Int32 QueryContinue();
    }

    /// <summary>
    /// キャビネットオープン列挙 インターフェース
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4DE93928-A9F8-4e4f-AA0A-E5E18D444233")]
    public interface IDWTOEnumSeed
    {
        // LinkDemandだが、DWTOインスタンス生成のみの為、
        // 外部アセンブリが利用する事は現状考えられない
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        void Next(out IntPtr ppvObj);
        /// <summary>
        /// Without PreserveSig, an exception thrown by a managed implementation of Next or Reset
        /// reaches the COM caller as a failure HRESULT. Moving or inserting members here shifts the
        /// vtable slots the caller uses.
        /// </summary>
        void Reset();
    }

    /// <summary>
    /// トレイ作成ウィザードを呼び出すインターフェース
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("7C1B9D4A-8505-4de2-B57F-9AA5C5414701")]
    public interface IDWTOExtCreateWizard
    {
        /// <summary>
        /// プラグイン名称と概要文字列取得
        /// </summary>
        /// <param name="pName">プラグイン名称</param>
        /// <param name="pExplanation">プラグイン概要</param>
        void GetPluginName(
            [MarshalAs(UnmanagedType.BStr)]out string pName,
            [MarshalAs(UnmanagedType.BStr)] out string pExplanation);
        
        /// <summary>
        /// プラグインページ情報取得
        /// </summary>
        /// <param name="pOperationInfo">動作説明情報</param>
        /// <param name="pNotes">注意事項</param>
        void GetPluginPageInfo(
            [MarshalAs(UnmanagedType.BStr)]out string pOperationInfo,
            [MarshalAs(UnmanagedType.BStr)]out string pNotes);

        /// <summary>
        /// プラグイン選択画面表示
        /// </summary>
        /// <param name="hwndOwner">親画面ハンドル</param>
        /// <param name="pData">共通管理情報</param>
        /// <param name="pAddress">選択されたトレイのアドレス</param>
        void SelectTray(
            [In]IntPtr hwndOwner,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pData, 
            [MarshalAs(UnmanagedType.BStr)] out string pAddress);

        /// <summary>
        /// ヘルプ表示
        /// </summary>
        /// <param name="hwndOwner">親画面ハンドル</param>
        void ShowHelp([In]IntPtr hwndOwner);
    }
}
