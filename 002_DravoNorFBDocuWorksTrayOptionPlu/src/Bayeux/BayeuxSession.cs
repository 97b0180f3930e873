using System.Collections.ObjectModel;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Bayeux
{
    /// <summary>
    /// Bayeux current state
    /// </summary>
    public enum BayeuxState : int
    {
        /// <summary>
        /// Invalid=-1,
        /// </summary>
        Invalid = -1,

        /// <summary>
        /// Unconnected=0,
        /// </summary>
        Unconnected = 0,

        /// <summary>
        /// Handshaking=1,
        /// </summary>
        Handshaking = 1,

        /// <summary>
        /// Handshaked=2,
        /// </summary>
        Handshaked = 2,

        /// <summary>
        /// Connecting=3,
        /// </summary>
        Connecting = 3,

        /// <summary>
        /// Connected=4,
        /// </summary>
        Connected = 4,

        /// <summary>
        /// Disconnecting=5,
        /// </summary>
        Disconnecting = 5,

        /// <summary>
        /// Disconnected=6,
        /// </summary>
        Disconnected = 6,

        /// <summary>
        /// Subscribing=7,
        /// </summary>
        Subscribing = 7,

        /// <summary>
        /// Subscribed=8,
        /// </summary>
        Subscribed = 8,

        /// <summary>
        /// Unsubscribing=9,
        /// </summary>
        Unsubscribing = 9,

        /// <summary>
        /// Unsubscribed=10,
        /// </summary>
        Unsubscribed = 10
    }

    /// <summary>
    /// BayeuxSession
    /// </summary>
    public class BayeuxSession
    {
        /// <summary>
        /// BayeuxClientID
        /// </summary>
        private string clientId;

        /// <summary>
        /// BayeuxClientID
        /// </summary>
        public string ClientId 
        {
            // This stays empty until set. The request builders send whatever value it holds.
            get { return clientId; }
            // The setter is not checked against State, so any value is accepted.
            set { clientId = value; }
        }

        /// <summary>
        /// Current Channel
        /// </summary>
        private Collection<BayeuxChannel> channelList;

        /// <summary>
        /// Current Channel
        /// </summary>
        public Collection<BayeuxChannel> ChannelList
        {
            // Read-only reference: callers change the contents, but the collection itself cannot
            // be swapped out.
            get { return channelList; }
        }

        /// <summary>
        /// Timeout
        /// </summary>
        private int timeout;

        /// <summary>
        /// Timeout
        /// </summary>
        public int Timeout
        {
            // Timeout in milliseconds; the default is 2500.
            get { return timeout; }
            // No range check is made, so zero or negative values are stored as given.
            set { timeout = value; } 
        }

        /// <summary>
        /// Polling Interval
        /// </summary>
        private int interval;

        /// <summary>
        /// Polling Interval
        /// </summary>
        public int Interval
        {
            // Polling interval in milliseconds; the default is 5000.
            get { return interval; }
            // No range check is made.
            set { interval = value; } 
        }

        /// <summary>
        /// Current State
        /// </summary>
        private BayeuxState state;

        /// <summary>
        /// Current State
        /// </summary>
        public BayeuxState State
        {
            // State is only stored here; nothing in this class enforces the order of transitions.
            get { return state; }
            // Callers are responsible for moving through the BayeuxState values in a valid order.
            set { state = value; } 
        }

        /// <summary>
        /// Error Message
        /// </summary>
        private string errorInfo;

        /// <summary>
        /// Error Message
        /// </summary>
        public string ErrorInfo 
        {
            // Holds the last error text; it is empty when there is none.
            get { return errorInfo; }
            // A null value is accepted.
            set { errorInfo = value; } 
        }

        /// <summary>
        /// Initializes a new instance of the BayeuxSession class
        /// </summary>
        public BayeuxSession()
        {
            //set init state
            clientId = string.Empty;
            // The session starts with no channels.
            channelList = new Collection<BayeuxChannel>();
            timeout = Constant.TimeoutValue;
            interval = Constant.IntervalValue;
            // A new session starts before the handshake.
            state = BayeuxState.Unconnected;
            // Starts empty so readers never see null unless it is set later.
            errorInfo = string.Empty;
        }
    }
}
