/*
 * Runs the log-data reader against an in-process server after one upload and one download,
 * checking event order, file name and how the row limit sets the limited flag, and checks that an
 * address without a scheme makes the call throw while forming its URI.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
using DWTOServer;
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
                // The helper client uploads a file into a folder, downloads it and returns that
                // folder's ID, which is then queried for its two child-document events.
                string folderId = new ServerClient(host.BaseUrl, "ann", "pw").UploadAndDownload(data);

                WorkingFolderLogData logData = new WorkingFolderLogData();
                logData.Initialize(host.BaseUrl, new PushCommunicationOptions(), new ProxyInfo());
                PushCheckInfo checkInfo = new PushCheckInfo { cabinetId = "cabinet1", userName = "ann", password = "pw" };
                bool limited;
                // The last argument is the row limit as text; with ten allowed and two events,
                // limited comes back false.
                DataTable all = logData.GetLogDataFromWFS(checkInfo, new PushCommunicationOptions(), folderId, Constant.CHILDDOCUMENT, string.Empty, string.Empty, "10", out limited);

                Assert.Equal(new[] { "upload", "download" }, all.Rows.Cast<DataRow>().Select(r => (string)r["eventType"]));
                Assert.Equal("a.txt", all.Rows[0]["childObjectName"]);
                Assert.False(limited);

                // A limit of one cuts the two events to one row, and limited turns true.
                DataTable first = logData.GetLogDataFromWFS(checkInfo, new PushCommunicationOptions(), folderId, Constant.CHILDDOCUMENT, string.Empty, string.Empty, "1", out limited);

                Assert.Equal(1, first.Rows.Count);
                Assert.True(limited);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void GetLogDataFromWFS_AddressWithoutScheme_FailsWithTheAddressError()
        {
            WorkingFolderLogData logData = new WorkingFolderLogData();
            // Without a scheme the address cannot form an absolute Uri, so the log query throws
            // UriFormatException.
            logData.Initialize("127.0.0.1:8080", new PushCommunicationOptions(), new ProxyInfo());
            PushCheckInfo checkInfo = new PushCheckInfo { cabinetId = "cabinet1", userName = "ann", password = "pw" };
            bool limited;

            Assert.Throws<UriFormatException>(() => logData.GetLogDataFromWFS(checkInfo, new PushCommunicationOptions(), "vk:2", Constant.CHILDDOCUMENT, string.Empty, string.Empty, "10", out limited));
        }
    }
}
