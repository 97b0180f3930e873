using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib;
using DWTOServer;
using Xunit;

namespace DWTO.Tests.PushNotifyLib
{
    /// <summary>
    /// Job 18: the push-notification library against the server stand-in.
    /// </summary>
    public class SubscribeTests : IPushNotify
    {
        private readonly ManualResetEvent notified = new ManualResetEvent(false);

        private PUSHNOTIFY_DATA first;

        public void PushNotify(ref PUSHNOTIFY_DATA data)
        {
            if (!this.notified.WaitOne(0))
            {
                this.first = data;
                this.notified.Set();
            }
        }

        [Fact]
        public void Subscribe_FileAddedToFolder_NotifiesModified()
        {
            string dataFolder = Path.Combine(Path.GetTempPath(), "dwto-push-" + Guid.NewGuid().ToString("N"));
            ServerHost host = ServerHost.Start(0, dataFolder, new Dictionary<string, string> { { "alice", "secret" } });
            try
            {
                Store.Client client = new Store.Client { Address = "127.0.0.1", Type = "test" };
                string cabinet = host.Store.Cabinets()[0].Key;
                StoreObject drawer = host.Store.Children("alice", cabinet, true, false).First(o => o.Kind == StoreObject.Drawer && !o.ReadOnly);
                StoreObject folder = host.Store.CreateFolder("alice", drawer.Id, "Shared", client);
                string channel = "tray1@/tray@" + cabinet + "@" + folder.Id;
                PushNotifyClient4Net push = new PushNotifyClient4Net();
                push.Initialize(host.BaseUrl + "/", new LogInfo(), new ProxyInfo());
                push.Open(new AuthInfo { userId = "alice", password = "secret", cabinetId = cabinet });
                push.Subscribe(channel, this, 60000);

                string upload = Path.Combine(dataFolder, "new.txt");
                File.WriteAllText(upload, "hello");
                host.Store.Upload("alice", folder.Id, "new.txt", null, 0, upload, 1, client);

                // The first poll runs at once; a change it misses comes with the next poll, a minute later.
                Assert.True(this.notified.WaitOne(TimeSpan.FromSeconds(90)));
                Assert.Equal(StatusCode.SUCCESS, this.first.statusCode);
                Assert.Equal(channel, this.first.channel);
                Assert.Equal("{\"modified\":\"true\"}", this.first.data);
                push.Unsubscribe(channel);
                push.Close();
            }
            finally
            {
                host.Stop();
                Directory.Delete(dataFolder, true);
            }
        }
    }
}
