/*
 * Checks that a tray rebuilt from persisted data picks up the server, folder, address and cabinet
 * entries by name, and that the static error mapping turns WebAPI result codes into host codes
 * according to the operation type.
 */
using System.Collections.Generic;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;
using Xunit;

namespace DWTO.Tests.Plugin
{
	/// <summary>Job 9 (tray from persisted data) and the WebAPI-to-host error mapping.</summary>
	public class DWTOTrayTests
	{
		[Fact]
		public void Load_ReadsTheKeysSelectTrayStores()
		{
			var data = new PersistData();
			data.AddData("TRAY_REAL_ADDRESS", "http://wfs.test/web/folder/7");
			// An unknown entry and an order unlike the one SelectTray writes show that Load finds
			// entries by name and skips the rest.
			data.AddData("Other", 12);
			data.AddData("FolderID", "vk:7");
			data.AddData("CabinetID", "cab-load");
			data.AddData("ServerURL", "http://wfs.test");

			var tray = new DWTOTray(null);
			tray.Load(data);

			DWTOUrlInfo info = tray.CustomTray.UrlInfo;
			Assert.Equal("http://wfs.test", info.Server);
			Assert.Equal("vk:7", info.FolderID);
			Assert.Equal("http://wfs.test/web/folder/7", info.WebAddress);
			string cabinet, locator;
			tray.GetCabinetID(out cabinet);
			tray.GetLocator(out locator);
			Assert.Equal("cab-load", cabinet);
			Assert.Equal("http://wfs.test/cab-load/7", locator);
			// Loading also records the cabinet in a static list, which stays filled across tests.
			Assert.Contains("cab-load", DWTOWebAPIOperation.CabinetListFromTrayFiles);
		}

		/// <summary>
		/// One WebAPI code can map differently by type: no-object means file-not-found for download
		/// but invalid-argument for move, and a timeout passes through unchanged.
		/// </summary>
		[Theory]
		[InlineData(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_DOWNLOAD, DWTOError.DWTO_WEBAPI_ERRCOD_NO_OBJ, DWTOError.DWTO_E_FILE_NOT_FOUND)]
		[InlineData(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_MOVE, DWTOError.DWTO_WEBAPI_ERRCOD_NO_OBJ, DWTOError.DWTO_E_INVALIDARG)]
		[InlineData(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_LOCK, DWTOError.DWTO_WEBAPI_ERRCOD_ALREADY_LOCKED, DWTOError.DWTO_E_SHARING_VIOLATION)]
		[InlineData(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_UPLOAD, DWTOError.DWTO_WEBAPI_ERRCOD_EXIST, DWTOError.DWTO_E_FILE_EXISTS)]
		[InlineData(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_COMMON, DWTOError.DWTO_WEBAPI_ERRCOD_SERVER_ERROR, DWTOError.DWTO_E_UNEXPECTED)]
		[InlineData(DWTOTray.DWTOEXT_WEBAPITYPE.DWTOEXT_WEBAPITYPE_COMMON, DWTOError.DWTO_E_TIMEOUT, DWTOError.DWTO_E_TIMEOUT)]
		public void GetSysErrCode_MapsWebAPICodesToSystemCodes(DWTOTray.DWTOEXT_WEBAPITYPE type, int webApiCode, int expected)
		{
			Assert.Equal(expected, DWTOTray.GetSysErrCode(type, webApiCode));
		}
	}
}
