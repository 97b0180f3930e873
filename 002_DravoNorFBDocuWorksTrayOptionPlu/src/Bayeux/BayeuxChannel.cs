namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Bayeux
{
    /// <summary>
    /// BayeuxChannel
    /// </summary>
    public class BayeuxChannel
    {
        /// <summary>
        /// SubscribeChannel
        /// </summary>
        private string channel;  //Subscribe Channel

        /// <summary>
        /// Get and set SubscribeChannel
        /// </summary>
        public string Channel 
        { 
            // No validation is done, so null and empty channel names are accepted.
            get { return this.channel; }
            // Changing the channel after the object has been put into a hashed collection changes
            // its hash, and the collection will no longer find it.
            set { this.channel = value; }
        }

        /// <summary>
        /// IsSubscribe
        /// </summary>
        private bool isSubscribed; //subscribe from the plugin or not subscribe

        /// <summary>
        /// Get and set IsSubscribe
        /// </summary>
        public bool IsSubscribed
        {
            // Whether this channel was subscribed from the plugin side.
            get { return this.isSubscribed; }
            // This flag is part of ToString, so it also takes part in equality and hashing.
            // Flipping it changes both.
            set { this.isSubscribed = value; }
        } 

        /// <summary>
        /// BayeuxChannel constructor
        /// </summary>
        /// <param name="channel">channel, </param>
        /// <param name="isSubscribed">is subscribe</param>
        public BayeuxChannel(string channel, bool isSubscribed)
        {
            // Stored as given; a null channel prints as an empty string in ToString.
            this.channel = channel;
            // This is the initial subscription state; it can be changed later through
            // IsSubscribed.
            this.isSubscribed = isSubscribed;
        }

        /// <summary>
        /// Override ToString
        /// </summary>
        /// <returns>BayeuxChannel</returns>
        public override string ToString()
        {
            // Example: channel "/tray@abc" with the flag set gives "/tray@abc,True". Equals and
            // GetHashCode are both built on this text, so any change here changes identity.
            return this.Channel + "," + this.IsSubscribed.ToString();
        }

        /// <summary>
        /// Override GetHashCode
        /// </summary>
        /// <returns>ToString object hash code</returns>
        public override int GetHashCode()
        {
            // The hash comes from the same string Equals compares, which keeps the two consistent.
            // Two channels with the same name but a different subscribed flag hash differently.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Override Equals
        /// </summary>
        /// <param name="obj">object</param>
        /// <returns>equals</returns>
        public override bool Equals(object obj)
        {
            // A null argument is never equal to an instance.
            if (obj == null)
                return false;

            // Any object whose ToString gives the same text counts as equal, even one that is not
            // a BayeuxChannel.
            return this.ToString() == obj.ToString();
        }
    }
}
