/*
 * Drives the push-notification library against an in-process document server: a full client that
 * signs in and subscribes to a folder channel, and per-cabinet polling workers signed in directly
 * with their own cookie container. The test class is itself the callback; PushNotify records each
 * notification under a lock and sets an event the tests wait on. Each test gets a fresh server on
 * a free port and a fresh data folder, both removed in Dispose. Channels join window handle,
 * '/tray', cabinet and folder ID with '@', and notifications are matched by that full string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Polling;
using DWTOServer;
using Xunit;

namespace DWTO.Tests.PushNotifyLib
{
    /// <summary>
    /// Job 18: the push-notification library against the server stand-in.
    /// </summary>
    public class SubscribeTests : IPushNotify, IDisposable
    {
        /// <summary>
        /// Shared credential map, so a server restarted within a test is given the same users.
        /// </summary>
        private static readonly Dictionary<string, string> Users = new Dictionary<string, string> { { "alice", "secret" } };

        /// <summary>
        /// Starts unset and is only ever set, so a wait returns on the first notification; later
        /// ones only add to the list.
        /// </summary>
        private readonly ManualResetEvent notified = new ManualResetEvent(false);

        private readonly List<PUSHNOTIFY_DATA> received = new List<PUSHNOTIFY_DATA>();

        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "dwto-push-" + Guid.NewGuid().ToString("N"));

        private readonly Store.Client client = new Store.Client { Address = "127.0.0.1", Type = "test" };

        private ServerHost host;

        private string cabinet;

        private StoreObject drawer;

        public SubscribeTests()
        {
            this.host = ServerHost.Start(0, this.dataFolder, Users);
            this.cabinet = this.host.Store.Cabinets()[0].Key;
            // The first drawer that is not read-only, so folders can be created in it.
            this.drawer = this.host.Store.Children("alice", this.cabinet, true, false).First(o => o.Kind == StoreObject.Drawer && !o.ReadOnly);
        }

        public void PushNotify(ref PUSHNOTIFY_DATA data)
        {
            lock (this.received)
            {
                // The callback may come from another thread than the test, so the list is locked.
                this.received.Add(data);
            }

            this.notified.Set();
        }

        public void Dispose()
        {
            this.host.Stop();
            Directory.Delete(this.dataFolder, true);
        }

        [Fact]
        public void Subscribe_FileAddedToFolder_NotifiesModified()
        {
            StoreObject folder = this.host.Store.CreateFolder("alice", this.drawer.Id, "Shared", this.client);
            string channel = "tray1@/tray@" + this.cabinet + "@" + folder.Id;
            PushNotifyClient4Net push = this.OpenedClient(channel);

            this.Upload(folder);

            // The first poll runs at once; a change it misses comes with the next poll, a minute later.
            Assert.True(this.notified.WaitOne(TimeSpan.FromSeconds(90)));
            Assert.Equal(StatusCode.SUCCESS, this.received[0].statusCode);
            Assert.Equal(channel, this.received[0].channel);
            // A change in the folder arrives as this JSON payload with success status.
            Assert.Equal("{\"modified\":\"true\"}", this.received[0].data);
            push.Unsubscribe(channel);
            push.Close();
        }

        [Fact]
        public void Close_LogoutFails_ClientStaysInPollingMode()
        {
            StoreObject folder = this.host.Store.CreateFolder("alice", this.drawer.Id, "Shared", this.client);
            string channel = "tray1@/tray@" + this.cabinet + "@" + folder.Id;
            PushNotifyClient4Net push = this.OpenedClient(channel);
            // Stopping the server before Close makes its logout fail.
            this.host.Stop();

            COMException closeFailed = Assert.Throws<COMException>(() => push.Close());

            // The failed logout is reported as polling-not-exist, and the client keeps its polling
            // state.
            Assert.Equal(Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_NOT_EXIST], closeFailed.ErrorCode);

            // The server is back, without the old session: the unsubscribe still goes to it as a
            // polling request, and its refusal stops the cabinet's worker.
            this.host = ServerHost.Start(this.host.Port, this.dataFolder, Users);
            COMException unsubscribeFailed = Assert.Throws<COMException>(() => push.Unsubscribe(channel));

            Assert.Equal(Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_CABINET_AUTHENTIC_FAIL], unsubscribeFailed.ErrorCode);
        }

        [Fact]
        public void Unsubscribe_KeepsOtherFolders_AndAFailedOneCanBeSubscribedAgain()
        {
            StoreObject first = this.host.Store.CreateFolder("alice", this.drawer.Id, "First", this.client);
            StoreObject second = this.host.Store.CreateFolder("alice", this.drawer.Id, "Second", this.client);
            CookieContainer cookies;
            // The worker signs in through its own cookie container, which the test keeps in order
            // to tamper with the session later.
            PollingWorkerForCabinet worker = this.SignedInWorker(out cookies);
            string firstChannel = "200@/tray@" + this.cabinet + "@" + first.Id;

            // The window handle of the second tray holds the first folder's number.
            string secondChannel = "30" + first.Id.Replace("vk:", string.Empty) + "@/tray@" + this.cabinet + "@" + second.Id;
            worker.Subscribe(firstChannel, 60000, this);
            worker.Subscribe(secondChannel, 60000, this);

            // Removing the second channel must not drop the cabinet: the first channel still keeps
            // it current.
            worker.Unsubscribe(secondChannel);

            Assert.False(worker.IsNullCurrentCabinet());

            // The server refuses the unsubscribe (its session is not known); once the session is
            // valid again, subscribing the channel watches its folder again.
            Cookie session = cookies.GetCookies(new Uri(this.host.BaseUrl))[0];
            // A cookie with the same name, path and domain replaces the session value, so the
            // server no longer knows the session.
            cookies.Add(new Cookie(session.Name, "unknown", session.Path, session.Domain));
            Assert.Throws<COMException>(() => worker.Unsubscribe(firstChannel));
            // A refused unsubscribe clears the worker's current cabinet.
            Assert.True(worker.IsNullCurrentCabinet());
            // Putting the original value back restores the session for the next subscribe.
            cookies.Add(new Cookie(session.Name, session.Value, session.Path, session.Domain));

            worker.Subscribe(firstChannel, 60000, this);

            Assert.False(worker.IsNullCurrentCabinet());
        }

        [Fact]
        public void Poll_FolderChanged_NotifiesOnlyItsOwnChannels()
        {
            StoreObject folder = this.host.Store.CreateFolder("alice", this.drawer.Id, "Shared", this.client);
            StoreObject longer;
            int count = 0;
            // Folders are created until one ID begins with the first folder's ID, for example vk:2
            // and vk:20, so the test can tell an exact folder match from a prefix match.
            do
            {
                longer = this.host.Store.CreateFolder("alice", this.drawer.Id, "Other" + count++, this.client);
            }
            while (!longer.Id.StartsWith(folder.Id, StringComparison.Ordinal));
            CookieContainer cookies;
            PollingWorkerForCabinet worker = this.SignedInWorker(out cookies);
            string longerChannel = "300@/tray@" + this.cabinet + "@" + longer.Id;
            string channel = "200@/tray@" + this.cabinet + "@" + folder.Id;
            worker.Subscribe(longerChannel, 60000, this);
            worker.Subscribe(channel, 60000, this);
            this.Upload(folder);
            try
            {
                // Polling starts only after both subscriptions and the upload, so the change is
                // already there when polling begins.
                worker.CreatePollingThreadByCabinet();

                Assert.True(this.notified.WaitOne(TimeSpan.FromSeconds(30)));
                // Only the exact folder's channel may be notified; the channel of the longer ID
                // must stay silent.
                Assert.Equal(new[] { channel }, this.received.Select(d => d.channel));
            }
            finally
            {
                // The thread is stopped even on failure, so it does not outlive the server.
                worker.DestroyPollingThreadByCabinet();
            }
        }

        /// <summary>
        /// A client of the library, opened for alice and subscribed to the channel.
        /// </summary>
        private PushNotifyClient4Net OpenedClient(string channel)
        {
            PushNotifyClient4Net push = new PushNotifyClient4Net();
            push.Initialize(this.host.BaseUrl + "/", new LogInfo(), new ProxyInfo());
            push.Open(new AuthInfo { userId = "alice", password = "secret", cabinetId = this.cabinet });
            push.Subscribe(channel, this, 60000);
            return push;
        }

        /// <summary>
        /// A worker for the cabinet with a session of its own, as PushNotifyClientImpl makes one.
        /// </summary>
        private PollingWorkerForCabinet SignedInWorker(out CookieContainer cookies)
        {
            // The worker's address is the cabinet's notification endpoint under /api/.
            string address = this.host.BaseUrl + "/api/" + this.cabinet + "/notification/";
            string statusCode;
            cookies = new CookieContainer();
            // Sign-in must report OK before the worker is built, since the worker reuses these
            // cookies.
            new PollingTarget().DoLogin(new AuthInfo { userId = "alice", password = "secret" }, address, cookies, out statusCode, new ProxyInfo(), new LogInfo());
            Assert.Equal("OK", statusCode);
            return new PollingWorkerForCabinet(address, new LogInfo(), new ProxyInfo(), this.cabinet, cookies);
        }

        private void Upload(StoreObject folder)
        {
            // Each upload writes the same local file name, so repeated uploads overwrite it.
            string upload = Path.Combine(this.dataFolder, "new.txt");
            File.WriteAllText(upload, "hello");
            this.host.Store.Upload("alice", folder.Id, "new.txt", null, 0, upload, 1, this.client);
        }
    }
}
