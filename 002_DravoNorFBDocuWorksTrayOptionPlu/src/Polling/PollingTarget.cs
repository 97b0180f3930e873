using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Microsoft.Win32;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Polling
{
    /// <summary>
    /// The polling target chunk.
    /// </summary>
    public class PollingTarget
    {
        #region fields
        private string folderId;

        private string updateTime;
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the FolderId of the polling target chunk.
        /// </summary>
        /// <value>
        /// The unique string within which of workingfolder.
        /// </value>
        public string FolderId
        {
            get
            {
                return this.folderId;
            }

            set
            {
                this.folderId = value;
            }
        }

        /// <summary>
        /// Gets or sets the update time of the polling target chunk.
        /// </summary>
        /// <value>
        /// The update time of the polling target chunk.
        /// </value>
        public string UpdateTime
        {
            get
            {
                return this.updateTime;
            }

            set
            {
                this.updateTime = value;
            }
        }
        #endregion

        #region methods 
        /// <summary>
        /// do login polling request.
        /// </summary>
        /// <param name="authInfo">authentication info.</param>
        /// <param name="pollingAddress">polling address.</param>
        /// <param name="cookieContainer">cookie container.</param>
        /// <param name="statusCode">http statusCode.</param>
        /// <param name="pollingProxyInfo">proxy info.</param>
        /// <param name="pollingLogInfo">log info.</param>
        /// <returns>status code.</returns>
        public string DoLogin(
            AuthInfo authInfo, 
            string pollingAddress, 
            CookieContainer cookieContainer, 
            out string statusCode,
            ProxyInfo pollingProxyInfo,
            LogInfo pollingLogInfo)
        {            
            string message = string.Empty;

            if (Logger.IsDebugMode())
            {
                Logger.Debug(
                    Logger.CreateDebugMessage(
                        message, 
                        Constant.LogCode_Debug[13], 
                        "Begin", 
                        string.Empty), 
                    pollingLogInfo.logPath);
            }

            string requestData = this.CreateRequestDataForLogin(authInfo);

            if (Logger.IsDebugMode())
            {
                Logger.Debug(
                    Logger.CreateDebugMessage(
                        message, 
                        Constant.LogCode_Debug[13], 
                        "End", 
                        string.Empty), 
                    pollingLogInfo.logPath);
            }

            // The return value is the response body; the outcome of the call is reported through
            // statusCode.
            return this.SendRequest(requestData, pollingAddress, cookieContainer, out statusCode, pollingProxyInfo);
        }

        /// <summary>
        /// do subscribe polling request.
        /// </summary>
        /// <param name="targets">targets.</param>
        /// <param name="pollingAddress">pollingAddress.</param>
        /// <param name="cookieContainer">cookie container.</param>
        /// <param name="statusCode">http status code.</param>
        /// <param name="pollingProxyInfo">polling proxy info.</param>
        /// <param name="pollingLogInfo">polling log info.</param>
        /// <returns>request result.</returns>
        public string DoSubscribe(
            Collection<PollingTarget> targets, 
            string pollingAddress, 
            CookieContainer cookieContainer, 
            out string statusCode,
            ProxyInfo pollingProxyInfo,
            LogInfo pollingLogInfo)
        {
            string message = string.Empty;
            if (Logger.IsDebugMode())
            {
                ArrayList beginMessages = new ArrayList();
                for (int i = 0; i < targets.Count; i++)
                {
                    beginMessages.Add("targets" + i.ToString() + "(folderId|updateTime):" + targets[i].FolderId + "|" + targets[i].UpdateTime);
                }

                Logger.Debug(
                    Logger.CreateDebugMessage(
                        message, 
                        Constant.LogCode_Debug[14], 
                        "Begin", 
                        beginMessages), 
                    pollingLogInfo.logPath);
            }

            string requestData = CreateRequestDataForSubscribe(targets);
            if (Logger.IsDebugMode())
            {
                Logger.Debug(
                    Logger.CreateDebugMessage(
                        message, 
                        Constant.LogCode_Debug[14], 
                        "End", 
                        "construct polling subscribe json message:" + requestData), 
                    pollingLogInfo.logPath);
            }

            return this.SendRequest(requestData, pollingAddress, cookieContainer, out statusCode, pollingProxyInfo);
        }

        /// <summary>
        /// do get polling request.
        /// </summary>
        /// <param name="pollingAddress">polling address.</param>
        /// <param name="cookieContainer">cookie container.</param>
        /// <param name="statusCode">http status code.</param>
        /// <param name="pollingProxyInfo">proxy info.</param>
        /// <param name="pollingLogInfo">log info.</param>
        /// <returns>status code.</returns>
        public string DoGet(
            string pollingAddress, 
            CookieContainer cookieContainer, 
            out string statusCode,
            ProxyInfo pollingProxyInfo,
            LogInfo pollingLogInfo)
        {
            string message = string.Empty;

            if (Logger.IsDebugMode())
            {
                Logger.Debug(
                    Logger.CreateDebugMessage(
                        message, 
                        Constant.LogCode_Debug[15], 
                        "Begin", 
                        string.Empty), 
                    pollingLogInfo.logPath);
            }

            string requestData = this.CreateRequestDataForGet();

            if (Logger.IsDebugMode())
            {
                Logger.Debug(
                    Logger.CreateDebugMessage(
                        message, 
                        Constant.LogCode_Debug[15], 
                        "End", 
                        "construct polling get json message:" + requestData), 
                    pollingLogInfo.logPath);
            }

            return this.SendRequest(requestData, pollingAddress, cookieContainer, out statusCode, pollingProxyInfo);
        }

        /// <summary>
        /// do unsubscribe polling request.
        /// </summary>
        /// <param name="targets">targets.</param>
        /// <param name="pollingAddress">polling address.</param>
        /// <param name="cookieContainer">cookie container.</param>
        /// <param name="statusCode">http status code.</param>
        /// <param name="pollingProxyInfo">proxy info.</param>
        /// <param name="pollingLogInfo">log info.</param>
        /// <returns>http status code.</returns>
        public string DoUnsubscribe(
            Collection<PollingTarget> targets, 
            string pollingAddress, 
            CookieContainer cookieContainer, 
            out string statusCode,
            ProxyInfo pollingProxyInfo,
            LogInfo pollingLogInfo)
        {
            string message = string.Empty;

            if (Logger.IsDebugMode())
            {
                ArrayList beginMessages = new ArrayList();
                for (int i = 0; i < targets.Count; i++)
                {
                    beginMessages.Add("targets" + i.ToString() + "(folderId|updateTime):" + targets[i].FolderId + "|" + targets[i].UpdateTime);
                }

                Logger.Debug(
                    Logger.CreateDebugMessage(
                        message, 
                        Constant.LogCode_Debug[16], 
                        "Begin", 
                        beginMessages), 
                    pollingLogInfo.logPath);
            }

            string requestData = this.CreateRequestDataForUnsubscribe(targets);

            if (Logger.IsDebugMode())
            {
                Logger.Debug(
                    Logger.CreateDebugMessage(
                        message, 
                        Constant.LogCode_Debug[16], 
                        "End", 
                        "construct polling unsubscribe message:" + requestData), 
                    pollingLogInfo.logPath);
            }

            return this.SendRequest(requestData, pollingAddress, cookieContainer, out statusCode, pollingProxyInfo);
        }

        /// <summary>
        /// do logout polling request.
        /// </summary>
        /// <param name="pollingAddress">polling address.</param>
        /// <param name="cookieContainer">cookie container.</param>
        /// <param name="statusCode">http status code.</param>
        /// <param name="pollingProxyInfo">proxy info.</param>
        /// <param name="pollingLogInfo">log info.</param>
        /// <returns>status code.</returns>
        public string DoLogout(
            string pollingAddress, 
            CookieContainer cookieContainer, 
            out string statusCode,
            ProxyInfo pollingProxyInfo,
            LogInfo pollingLogInfo)
        {
            string message = string.Empty;

            if (Logger.IsDebugMode())
            {
                Logger.Debug(
                    Logger.CreateDebugMessage(
                        message, 
                        Constant.LogCode_Debug[17], 
                        "Begin", 
                        string.Empty), 
                    pollingLogInfo.logPath);
            }

            string requestData = this.CreateRequestDataForLogout();

            if (Logger.IsDebugMode())
            {
                Logger.Debug(
                    Logger.CreateDebugMessage(
                        message, 
                        Constant.LogCode_Debug[17], 
                        "End", 
                        "construct polling unsubscribe message:" + requestData), 
                    pollingLogInfo.logPath);
            }

            return this.SendRequest(requestData, pollingAddress, cookieContainer, out statusCode, pollingProxyInfo);
        }

        /// <summary>
        /// send request to polling server.
        /// </summary>
        /// <param name="requestData">request data.</param>
        /// <param name="pollingAddress">polling address.</param>
        /// <param name="cookieContainer">cookie container.</param>
        /// <param name="statusCode">http status code.</param>
        /// <param name="pollingProxyInfo">proxy info.</param>
        /// <returns>request result.</returns>
        private string SendRequest(string requestData, string pollingAddress, CookieContainer cookieContainer, out string statusCode, ProxyInfo pollingProxyInfo)
        {            
            // The request body is ASCII, so each non-ASCII character (in a password or folder id,
            // for example) is sent as '?'. With one byte per character, bytes.Length always equals
            // requestData.Length.
            byte[] bytes = new ASCIIEncoding().GetBytes(requestData);
            HttpWebRequest webRequest = null;

            // check if SSL communication
            if (pollingAddress.StartsWith("https", System.StringComparison.OrdinalIgnoreCase))
            {
                // the server certificate is accepted only when it validates
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                // The validation callback set just above is process-wide. It applies to every
                // HTTPS request in the process, not only this one.
                webRequest = (HttpWebRequest)HttpWebRequest.Create(pollingAddress);

                // Every certificate in the current user's personal store is attached as a client
                // certificate. With an empty store, no client certificate is offered.
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                X509Certificate2Collection certificates = store.Certificates;
                store.Close();
                X509Certificate2Enumerator certEnum = certificates.GetEnumerator();
                while (certEnum.MoveNext())
                {
                    X509Certificate2 currCert = certEnum.Current;
                    webRequest.ClientCertificates.Add(currCert);
                }
            }
            else
            {
                webRequest = (HttpWebRequest)HttpWebRequest.Create(pollingAddress);
            }

            // All calls share the same container, so the session cookies received on login are
            // sent again with subscribe, get, unsubscribe and logout.
            webRequest.CookieContainer = cookieContainer;
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            webRequest.ContentLength = bytes.Length;
            // The user agent carries the OS version string from Environment.OSVersion.
            webRequest.UserAgent = string.Format(
                                       CultureInfo.InvariantCulture,
                                       "DocuWorks Tray Option/2.3.1/{0}",
                                       Environment.OSVersion.VersionString);
            WebProxy webProxy = null;

            // set proxy
            HttpWebResponse webResponse = null;
            bool exceptionFlag = false;
            try
            {
                // An explicit proxy endpoint takes precedence over the system proxy. Whenever any
                // proxy is used, the request is downgraded to HTTP/1.0.
                if (!string.IsNullOrEmpty(pollingProxyInfo.endpoint))
                {
                    webProxy = new WebProxy(pollingProxyInfo.endpoint);
                    webRequest.Proxy = webProxy;
                    webRequest.ProtocolVersion = HttpVersion.Version10;
                    string userID = pollingProxyInfo.userName;
                    string password = pollingProxyInfo.password;

                    // if user is authnticated by the proxy, password is needed
                    if (!string.IsNullOrEmpty(userID))
                    {
                        // Credentials are set only when a user name is given. The password may be
                        // empty or null, and it is passed through as is.
                        webRequest.Proxy.Credentials = new NetworkCredential(userID, password);
                    }
                }
                else
                {
                    // use system proxy
                    if (WebRequest.GetSystemWebProxy() != null)
                    {
                        // No credentials are attached when the system proxy is used.
                        webRequest.Proxy = WebRequest.GetSystemWebProxy();
                        webRequest.ProtocolVersion = HttpVersion.Version10;
                    }
                }

                Stream requestStream = webRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                // GetResponse throws a WebException for error status codes. The catch below takes
                // the response from the exception, so the body of an error response is still read
                // and returned.
                webResponse = (HttpWebResponse)webRequest.GetResponse();

                // In KB995766, HTTP status code for successful access is changed from 200 to 207.
                // To resolve this issue, convert status enum type to string.
                statusCode = webResponse.StatusCode.ToString();
            }
            catch (WebException ex)
            {
                // ex.Response is null when no HTTP response arrived, for example on a refused
                // connection, a name lookup failure or a timeout.
                webResponse = (HttpWebResponse)ex.Response;

                // when login request failed.
                if (webResponse == null)
                {
                    exceptionFlag = true;
                    // "NotFound" is also what a real HTTP 404 gives through StatusCode.ToString().
                    // Callers therefore cannot tell an unreachable server from a 404 by statusCode
                    // alone.
                    statusCode = "NotFound";
                }
                else
                {
                    statusCode = webResponse.StatusCode.ToString();
                }
            }
            catch (IOException)
            {
                // the connection was lost while the request was written: the server was not reached.
                exceptionFlag = true;
                // As with a WebException that has no response, an empty body is returned.
                statusCode = "NotFound";
            }

            // On success and on HTTP errors the body is read as UTF-8, even though the request was
            // sent as ASCII. An empty string is returned only when no response was received.
            string responseFromServer = string.Empty;
            if (!exceptionFlag)
            {
                using (StreamReader sr = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                {
                    responseFromServer = sr.ReadToEnd();
                    return responseFromServer;
                }
            }
            else
            {
                return responseFromServer;
            }
        }

        /// <summary>
        /// get the registry value of basic user.
        /// </summary>
        /// <param name="strSubKey">sub key.</param>
        /// <param name="strName">registry name.</param>
        /// <returns>value of registry.</returns>
        private string GetRegistryValue(string strSubKey, string strName)
        {
            if (strSubKey == null)
            {
                return string.Empty;
            }

            RegistryKey keyBaseCurrentUser = Registry.CurrentUser;
            RegistryKey key = keyBaseCurrentUser.OpenSubKey(strSubKey);
            if (key == null)
            {
                return string.Empty;
            }

            Object oValue = key.GetValue(strName);

            if (oValue == null)
            {
                return string.Empty;
            }

            return oValue.ToString();
        }

        /// <summary>
        /// verification of SSL.
        /// </summary>
        /// <param name="sender">object.</param>
        /// <param name="certificate">X509Certificate.</param>
        /// <param name="chain">X509chain.</param>
        /// <param name="errors">SSP Policy error.</param>
        /// <returns>True when there are no name, chain or availability errors.</returns>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // A self-signed or expired certificate, or a host name mismatch, produces a non-None
            // value and the connection is refused.
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// create request date for login.<br />
        /// e.g.  {"method" : "login", "params": { "credentials": {"userId": "...", "password": "..." } } }
        /// </summary>
        /// <param name="authInfo">userId,password.</param>
        /// <returns>request date for login.</returns>
        private string CreateRequestDataForLogin(AuthInfo authInfo)
        {
            JSONDictionary jsonRequestObject = new JSONDictionary();
            JSONDictionary jsonCredentialsObject = new JSONDictionary();

            // object
            // method
            jsonRequestObject.Add("method", "login");

            // userid
            if (!string.IsNullOrEmpty(authInfo.userId))
            {
                // Credentials are filled only when userId is non-empty; otherwise "credentials" is
                // sent as an empty object. Once userId is set, a null password throws here.
                jsonCredentialsObject.Add("userId", authInfo.userId);

                // password is encoded by "\" if password contains "\"
                jsonCredentialsObject.Add("password", authInfo.password.Replace(@"\", @"\\"));
            }

            JSONDictionary paramsObject = new JSONDictionary();
            paramsObject.Add("credentials", jsonCredentialsObject);

            // params
            jsonRequestObject.Add("params", paramsObject);

            return jsonRequestObject.ToString();
        }

        /// <summary>
        /// create request date for subscribe.<br />
        /// e.g.  {"method" : "subscribe", "params" : {"targets": ["id:002@ehqhv25gnqm1&rootPath=150523a3631&stamp=1111", "id:55555@srverif5gng3&rootPath=2323ssss525&stamp=1110"]} }<br />
        /// update time may not be set， in this case, for example, the follow{"id":"002@ehqhv25gnqm1","rootPath":"150523a3631","stamp":""}.
        /// </summary>
        /// <param name="targets">targets.</param>
        /// <returns>request date for subscribe.</returns>
        private string CreateRequestDataForSubscribe(Collection<PollingTarget> targets)
        {
            JSONDictionary jsonRequestObject = new JSONDictionary();

            //method
            jsonRequestObject.Add("method", "subscribe");

            //targets
            JSONCollection targetsList = new JSONCollection();
            // An empty targets collection sends "targets" as an empty array. A null collection
            // throws here, or earlier in debug mode.
            for (int i = 0; i < targets.Count; i++)
            {
                // Only FolderId is sent; UpdateTime is logged but never written into the request.
                // Any stamp shown in the example above must already be part of the FolderId
                // string. Each id also goes through JSONCollection.Add and its string encoding.
                targetsList.Add(targets[i].folderId);
            }

            // params
            JSONDictionary paramsObject = new JSONDictionary();
            paramsObject.Add("targets", targetsList);
            jsonRequestObject.Add("params", paramsObject);

            return jsonRequestObject.ToString();
        }

        /// <summary>
        /// create request date for get.<br />
        /// e.g.  {"method" : "get"}.
        /// </summary>
        /// <returns>request date for get method.</returns>
        private string CreateRequestDataForGet()
        {
            JSONDictionary jsonRequestObject = new JSONDictionary();

            // method
            jsonRequestObject.Add("method", "get");
            // get and logout send only "method", with no "params".
            return jsonRequestObject.ToString();
        }

        /// <summary>
        /// create request date for unsubscribe.<br />
        /// e.g.  {"method" : "unsubscribe", "params" : {"targets": ["id:002@ehqhv25gnqm1&stamp=1111", "id:55555@srverif5gng3&stamp=1110"]} }<br />
        /// update time may not be set， in this case, for example, the follow{"id":"002@ehqhv25gnqm1","stamp":""}.
        /// </summary>
        /// <param name="targets">targets.</param>
        /// <returns>request date for unsubscribe.</returns>
        private string CreateRequestDataForUnsubscribe(Collection<PollingTarget> targets)
        {
            JSONDictionary jsonRequestObject = new JSONDictionary();

            // method
            jsonRequestObject.Add("method", "unsubscribe");

            // targets
            JSONCollection targetsList = new JSONCollection();
            for (int i = 0; i < targets.Count; i++)
            {
                // As in subscribe, only FolderId is sent, encoded by JSONCollection.Add;
                // UpdateTime does not reach the server.
                targetsList.Add(targets[i].folderId);
            }

            // params
            JSONDictionary paramsObject = new JSONDictionary();
            paramsObject.Add("targets", targetsList);
            jsonRequestObject.Add("params", paramsObject);

            return jsonRequestObject.ToString();
        }

        /// <summary>
        /// create request date for logout.
        /// </summary>
        /// <returns>request date for logout.</returns>
        private string CreateRequestDataForLogout()
        {
            JSONDictionary jsonRequestObject = new JSONDictionary();

            // method
            jsonRequestObject.Add("method", "logout");
            return jsonRequestObject.ToString();
        }
        #endregion

        #region Object method override
        /// <summary>
        /// The print chunk to string.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // FolderId and UpdateTime are joined with a comma. Equals and GetHashCode are both
            // built on this string.
            return this.FolderId + "," + this.UpdateTime;
        }

        /// <summary>
        /// Get the hashcode of this chunk.
        /// </summary>
        /// <returns>
        /// The hashcode of this chunk.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash follows the same "FolderId,UpdateTime" string as Equals. Changing either
            // property while the target is a key in a hashed collection moves it to a different
            // bucket.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// equals method.
        /// </summary>
        /// <param name="obj">comparion object.</param>
        /// <returns>true:equal, false:not equal</returns>
        public override bool Equals(object obj)
        {
            // Two targets are equal when their "FolderId,UpdateTime" strings match. FolderId "a,b"
            // with UpdateTime "c" therefore equals FolderId "a" with UpdateTime "b,c". A null
            // field counts the same as "", and any object of another type whose ToString() gives
            // the same text also compares equal.
            return obj != null && this.ToString() == obj.ToString();
        }
        #endregion
    }
}
