using System;
using System.Runtime.InteropServices;
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>
    /// Interface for Client
    /// </summary>
    [ComVisible(true)]
    [Guid("A1E82A44-8448-450b-AF81-8AF85C770F44"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),]
    public interface IPushNotifyClient4Com
    {
        /// <summary>
        /// Initialize this instance.
        /// </summary>
        /// <param name="pollingAddress">Polling Address.</param>
        /// <param name="logInfo">Log information.</param>
        /// <param name="proxyInfo">Proxy information.</param>
        void Initialize(string pollingAddress, LogInfo logInfo, ProxyInfo proxyInfo);

        /// <summary>
        /// Open the specified authInfo.
        /// </summary>
        /// <param name="authInfo">Auth info.</param>
        void Open(AuthInfo authInfo);

        /// <summary>
        /// Subscribe the specified channel, callback and pollingInterval.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="pollingInterval">Polling interval.</param>
        void Subscribe(String channel, Object callback, int pollingInterval);

        /// <summary>
        /// Subscribe the specified SubscribeOperation array.
        /// </summary>
        /// <param name="subscribeOpt">SubscribeOperation array.</param>
        void Subscribe(SubscribeOperation[] subscribeOpt);

        /// <summary>
        /// Unsubscribe the specified channel.
        /// </summary>
        /// <param name="channel">Channel.</param>
        void Unsubscribe(String channel);

        /// <summary>
        /// Close the client
        /// </summary>
        void Close();
    }
}
