/*
 * Base session state holding a client id, which starts as an empty string rather than null;
 * callers may overwrite it through ClientId with any value, including null.
 */
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.SessionBase
{
    public class Session
    {
        string clientId;

        /// <summary>
        /// Session Initialize
        /// </summary>
        public Session()
        {
            clientId = string.Empty;
        }

        /// <summary>
        /// ClientId 
        /// </summary>
        public string ClientId
        {
            get
            {
                return clientId;
            }
            set
            {
                clientId = value;
            }
        }
    }
}
