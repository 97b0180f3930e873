/*
 * Runs the working-folder client library against an in-process document server to check sign-in
 * failure, a round trip of upload, listing and download, and double locking. The test class
 * doubles as the progress listener: TransferFile stores the last reported size and always lets the
 * transfer go on. SignInAndFindDrawer must run before uploads or listings, because it fills in the
 * cabinet ID of the shared CheckInfo and signs in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DWTOServer;
using wfolderCommunicationModel;
using Xunit;

namespace DWTO.Tests.Server
{
    /// <summary>
    /// The client library stand-in against the document server stand-in, run in-process on a free
    /// loopback port with a fresh data folder per test.
    /// </summary>
    public class DocumentServerTests : IDisposable, IProgressEvent
    {
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "dwto-server-" + Guid.NewGuid().ToString("N"));
        private readonly ServerHost host;
        private readonly WFServer client = new WFServer();
        private readonly CommunicationOptions options = new CommunicationOptions();
        /// <summary>
        /// Shared sign-in data; tests change its cabinet and password in place.
        /// </summary>
        private CheckInfo info;
        private uint transferred;

        public DocumentServerTests()
        {
            host = ServerHost.Start(0, dataFolder, new Dictionary<string, string> { { "alice", "secret" } });
            info = new CheckInfo { userName = "alice", password = "secret", baseUrl = host.BaseUrl };
        }

        public void Dispose()
        {
            host.Stop();
            Directory.Delete(dataFolder, true);
        }

        public void TransferFile(uint transferredSize, ref bool isContinue)
        {
            // Only the latest size is kept, which the round-trip test expects to equal the full
            // file length.
            transferred = transferredSize;
            isContinue = true;
        }

        /// <summary>
        /// Signs in to the first cabinet and returns the drawer of that name.
        /// </summary>
        private ObjectNode SignInAndFindDrawer(string name)
        {
            CabinetItem[] cabinets;
            client.GetCabinetList(info, options, out cabinets);
            // The first cabinet listed is chosen, and Login uses the cabinet ID set here.
            info.cabinetId = cabinets[0].cabinetId;
            client.Login(info, options);
            ObjectNode[] drawers;
            // The two flags ask for folders but not files here; the round-trip test passes them
            // the other way round to list the uploaded file.
            client.GetObjectList2(info, options, info.cabinetId, out drawers, true, false);
            return drawers.Single(d => d.name == name);
        }

        private string Upload(string folderId, byte[] content)
        {
            string path = Path.Combine(dataFolder, "local-" + Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(path, content);
            string uri;
            client.AddProgressEvent(this);
            // Each upload goes through a unique local file name, while the server-side name is
            // always doc.bin.
            client.UploadFile(info, options, folderId, new FileProperty { name = "doc.bin", mark = "_", place = "2" }, path, false, out uri);
            return uri;
        }

        [Fact]
        public void Login_WrongPassword_FailsWithLogonFailure()
        {
            // No cabinet listing precedes this login; the cabinet ID is set directly.
            info.cabinetId = "cabinet1";
            info.password = "wrong";

            COMException e = Assert.Throws<COMException>(() => client.Login(info, options));

            Assert.Equal(unchecked((int)0x8007052E), e.ErrorCode);
        }

        [Fact]
        public void UploadListDownload_GiveBackTheSameBytes()
        {
            ObjectNode drawer = SignInAndFindDrawer("Drawer");
            // 200,000 bytes of the pattern i*7 wrapping at 256, so the comparison checks content
            // and not just length.
            byte[] content = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();

            string uri = Upload(drawer.uri, content);
            ObjectNode[] files;
            client.GetObjectList2(info, options, drawer.uri, out files, false, true);
            string local = Path.Combine(dataFolder, "downloaded.bin");
            string newName;
            // The returned new name is just the local file name.
            client.DownloadFile(info, options, uri, local, false, out newName);

            Assert.Equal(new[] { uri }, files.Select(f => f.uri));
            Assert.Equal((uint)content.Length, files[0].fileSize);
            Assert.Equal(content, File.ReadAllBytes(local));
            Assert.Equal((uint)content.Length, transferred);
            Assert.Equal("downloaded.bin", newName);
        }

        [Fact]
        public void LockFile_Twice_FailsWithAlreadyLocked()
        {
            string uri = Upload(SignInAndFindDrawer("Drawer").uri, new byte[] { 1, 2, 3 });
            client.LockFile(info, options, uri);

            // A second lock by the same user is refused, and the property still shows that user as
            // the lock holder.
            COMException e = Assert.Throws<COMException>(() => client.LockFile(info, options, uri));

            FileProperty[] property;
            client.GetFileProperty(info, options, uri, out property);
            Assert.Equal(unchecked((int)0x80082031), e.ErrorCode);
            Assert.Equal("alice", property[0].lockedById);
        }
    }
}
