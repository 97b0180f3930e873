namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.CommonResources
{
	using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;

	/// <summary>
	/// カスタムモジュール共通の定数です。
	/// </summary>
	internal static class DWTOCommon
	{
		/// <summary>成功</summary>
		public const int S_OK = DWTOError.DWTO_S_OK;
	}
}
