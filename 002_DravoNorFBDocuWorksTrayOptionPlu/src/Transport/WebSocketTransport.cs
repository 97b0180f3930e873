/*
 * Takes a server address with optional proxy and authentication data, rejects a null or empty
 * address, and records an origin string made of the user id and cabinet id. When a proxy endpoint
 * in host:port form is given, its host is first tried as an IP address and otherwise resolved
 * through DNS, so a bad port or an unresolvable host ends construction with an exception. Loading
 * the type widens the TLS protocols for the whole process, and the two listener methods store into
 * one shared callback field.
 */
using System;
using System.Linq;
using System.Net;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Transport
{
    public class WebSocketTransport
    {
        private ICallback m_cltCallback;
        private string origin;

        /// <summary>
        /// Runs once before the type is first used. The OR keeps whatever protocols are already
        /// enabled and adds TLS 1.1 and 1.2 for every ServicePointManager connection in the
        /// process.
        /// </summary>
        static WebSocketTransport()
        {
            //TLS1.2の接続を可能にする
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        public WebSocketTransport(string address)
        {
        }

        /// <summary>
        /// Unlike the two AuthInfo overloads, this one never assigns origin, so it stays null.
        /// </summary>
        public WebSocketTransport(string address, ProxyInfo proxy)
        {
            
            if (string.IsNullOrEmpty(address))
            {
                throw new ArgumentException("Parameter Type  Check Exception");
            }
            string[] iptemp = new string[2];
            string hostEntryStr = string.Empty;
            // Only an endpoint containing ':' is parsed: "host:8080" splits into host "host" and
            // port 8080, and a non-numeric port makes Convert.ToInt32 throw FormatException.
            if (!string.IsNullOrEmpty(proxy.endpoint) && proxy.endpoint.Contains(":"))
            {
                iptemp = proxy.endpoint.Split(':');
                Int32 portnum = Convert.ToInt32(iptemp[1]);
                IPAddress ipAddress;
                IPHostEntry ipEntry = null;
                //IPアドレスと判断できなければ
                if (!IPAddress.TryParse(iptemp[0], out ipAddress))
                {
                    try
                    {
                        // When the SocketException carries a message, it is replaced by a plain
                        // Exception with the text DNS Resolve Is Failed, and the original is not
                        // kept as its inner exception.
                        ipEntry = Dns.GetHostEntry(iptemp[0]);
                    }catch(System.Net.Sockets.SocketException se)
                    {
                        if(!string.IsNullOrEmpty(se.Message))
                        {
                            throw new Exception("DNS Resolve Is Failed");
                        }
                    }
                    // The first address returned by the resolver is the one taken.
                    ipAddress = ipEntry.AddressList[0];
                    hostEntryStr = ipAddress.ToString();
                    return;
                }
                hostEntryStr = ipAddress.ToString();

                
            }
        }

        public WebSocketTransport(string address, AuthInfo authInfo)
        {
            if (string.IsNullOrEmpty(address))
            {
                throw new ArgumentException("Parameter Type  Check Exception");
            }
            // origin is userId and cabinetId joined by a comma; for example, "u1" and "c9" give
            // "u1,c9".
            this.origin = authInfo.userId + "," + authInfo.cabinetId;
        }

        public WebSocketTransport(string address, ProxyInfo proxy, AuthInfo authInfo)
        {
            if (string.IsNullOrEmpty(address))
            {
                throw new ArgumentException("Parameter Type  Check Exception");
            }

            // Without a proxy endpoint the DNS step is skipped entirely, and only origin is set.
            if (string.IsNullOrEmpty(proxy.endpoint))
            {
                this.origin = authInfo.userId + "," + authInfo.cabinetId;
                return;
            }

            string[] iptemp = new string[2];
            string hostEntryStr = string.Empty;
            // This parses the endpoint the same way as the proxy-only constructor, but it has no
            // early return, so origin is also set after a successful lookup.
            if (!string.IsNullOrEmpty(proxy.endpoint) && proxy.endpoint.Contains(":"))
            {
                iptemp = proxy.endpoint.Split(':');
                Int32 portnum = Convert.ToInt32(iptemp[1]);
                IPAddress ipAddress;
                IPHostEntry ipEntry = null;
                //IPアドレスと判断できなければ
                if (!IPAddress.TryParse(iptemp[0], out ipAddress))
                {
                    try
                    {
                        ipEntry = Dns.GetHostEntry(iptemp[0]);
                    }
                    catch (System.Net.Sockets.SocketException se)
                    {
                        if (!string.IsNullOrEmpty(se.Message))
                        {
                            throw new Exception("DNS Resolve Is Failed");
                        }
                    }
                    ipAddress = ipEntry.AddressList[0];
                    hostEntryStr = ipAddress.ToString();
                }
                else
                {
                    hostEntryStr = ipAddress.ToString();
                }
            }
            this.origin = authInfo.userId + "," + authInfo.cabinetId;
        }

        public void Open()
        {
            
        }

        public void Send(string message)
        {
           
        }

        public void Close()
        {
            
        }

        public void AddMessageListener(object callback)
        {
            // Shares m_cltCallback with AddErrorListener, so whichever listener is registered last
            // replaces the other. A non-null object that does not implement ICallback makes the
            // cast throw InvalidCastException.
            this.m_cltCallback = (ICallback)callback;
        }

        public void AddErrorListener(object callback)
        {
            this.m_cltCallback = (ICallback)callback;
        }

    }
}
