/*
 * Wraps one PushNotifyClientImpl and passes each public call straight to it with unchanged
 * arguments, so all behaviour and call-order rules come from that implementation.
 */
using System;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    public class PushNotifyClient4Net
    {
        /// <summary>
        /// Set once in the constructor and never reassigned, so every call on one wrapper reaches
        /// the same implementation instance.
        /// </summary>
        private PushNotifyClientImpl pushNotifyClientImpl;

        public PushNotifyClient4Net()
        {
            pushNotifyClientImpl = new PushNotifyClientImpl();
        }

        public void Initialize(
            string pollingAddress,
            LogInfo logInfo,
            ProxyInfo proxyInfo)
        {
            pushNotifyClientImpl.Initialize(
                pollingAddress,
                logInfo,
                proxyInfo);
        }

        public void Open(AuthInfo authInfo)
        {
            pushNotifyClientImpl.Open(authInfo);
        }

        /// <summary>
        /// The callback is typed as plain object here; any check on its type happens only inside
        /// the implementation.
        /// </summary>
        public void Subscribe(
            string channel,
            object callback,
            int pollingInterval)
        {
            pushNotifyClientImpl.Subscribe(
                channel,
                callback,
                pollingInterval);
        }

        /// <summary>
        /// An empty or null array is handed over unchecked.
        /// </summary>
        public void Subscribe(SubscribeOperation[] subscribeOpt)
        {
            pushNotifyClientImpl.Subscribe(subscribeOpt);
        }

        public void Unsubscribe(string channel)
        {
            pushNotifyClientImpl.Unsubscribe(channel);
        }

        public void Close()
        {
            pushNotifyClientImpl.Close();
        }
    }
}
