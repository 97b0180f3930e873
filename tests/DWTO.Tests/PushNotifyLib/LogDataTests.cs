using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
using DWTOServer;
using wfolderCommunicationModel;
using Xunit;

namespace DWTO.Tests.PushNotifyLib
{
    public class LogDataTests
    {
        [Fact]
        public void GetLogDataFromWFS_AfterUploadAndDownload_ListsBothInOrderAndLimits()
        {
            string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            ServerHost host = ServerHost.Start(0, data, new Dictionary<string, string> { { "ann", "pw" } });
            try
            {
                CheckInfo info = new CheckInfo { baseUrl = host.BaseUrl, cabinetId = "cabinet1", userName = "ann", password = "pw" };
                CommunicationOptions options = new CommunicationOptions { loginTimeOut = 10000, operationTimeOut = 10000 };
                WFServer server = new WFServer();
                server.Login(info, options);
                ObjectNode[] drawers;
                server.GetObjectList2(info, options, info.cabinetId, out drawers, true, false);
                string folderId = drawers.First(d => d.name == "Drawer").uri;
                string local = Path.Combine(data, "a.txt");
                File.WriteAllText(local, "content");
                string fileId, downloaded;
                server.UploadFile(info, options, folderId, new FileProperty(), local, false, out fileId);
                server.DownloadFile(info, options, fileId, Path.Combine(data, "b.txt"), false, out downloaded);

                WorkingFolderLogData logData = new WorkingFolderLogData();
                logData.Initialize(host.BaseUrl, new PushCommunicationOptions(), new ProxyInfo());
                PushCheckInfo checkInfo = new PushCheckInfo { cabinetId = "cabinet1", userName = "ann", password = "pw" };
                bool limited;
                DataTable all = logData.GetLogDataFromWFS(checkInfo, new PushCommunicationOptions(), folderId, Constant.CHILDDOCUMENT, string.Empty, string.Empty, "10", out limited);

                Assert.Equal(new[] { "upload", "download" }, all.Rows.Cast<DataRow>().Select(r => (string)r["eventType"]));
                Assert.Equal("a.txt", all.Rows[0]["childObjectName"]);
                Assert.False(limited);

                DataTable first = logData.GetLogDataFromWFS(checkInfo, new PushCommunicationOptions(), folderId, Constant.CHILDDOCUMENT, string.Empty, string.Empty, "1", out limited);

                Assert.Equal(1, first.Rows.Count);
                Assert.True(limited);
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
