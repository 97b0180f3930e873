/*
 * Holds one channel name with a subscribed flag and gives it value equality. ToString renders both
 * fields as text, and GetHashCode and Equals both work from that text, so two instances with the
 * same name and flag compare equal.
 */
using System;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Polling
{
    public class PollingChannel
    {
        private string channel;
        private bool isSubscribed;

        public PollingChannel(string channel, bool isSubscribed)
        {
            this.channel = channel;
            this.isSubscribed = isSubscribed;
        }

        public string Channel
        {
            get
            {
                return channel;
            }
            set
            {
                channel = value;
            }
        }

        public bool IsSubscribed
        {
            get
            {
                return isSubscribed;
            }
            set
            {
                isSubscribed = value;
            }
        }

        /// <summary>
        /// String used for comparison
        /// </summary>
        /// <returns>Channel and subscription state</returns>
        public override string ToString()
        {
            // For example, Channel "news" with IsSubscribed true gives "news,True", because
            // bool.ToString yields True or False; a null Channel gives ",True".
            return (this.Channel + "," + this.IsSubscribed.ToString());
        }

        /// <summary>
        /// HashCode
        /// </summary>
        /// <returns>HashCode</returns>
        public override int GetHashCode()
        {
            // The hash comes from the current property values, so setting Channel or IsSubscribed
            // after the object is stored in a hashed collection changes its hash.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Compare
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>true or false</returns>
        public override bool Equals(object obj)
        {
            // The comparison is by text, not by type: any object whose ToString matches is equal,
            // and null gives false.
            return (obj != null && this.ToString() == obj.ToString());
        }
    }
}
