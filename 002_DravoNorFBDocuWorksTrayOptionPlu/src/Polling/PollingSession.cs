/*
 * Extends Session with a list of polling channels. The list is created once in the constructor and
 * exposed without a setter, so callers add and remove channels on that same instance for the whole
 * life of the session.
 */
using System.Collections.ObjectModel;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.SessionBase;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Polling
{
    public class PollingSession : Session
    {
        private Collection<PollingChannel> channelList;

        /// <summary>
        /// PollingSession Initialize
        /// </summary>
        public PollingSession()
        {
            channelList = new Collection<PollingChannel>();
        }

        /// <summary>
        /// ChannelList
        /// </summary>
        public Collection<PollingChannel> ChannelList
        {
            get
            {
                return channelList;
            }
        }
    }
}
