/*
 * Sends the JSON requests of a polling client over HttpWebRequest. DoLogin and DoLogout build a
 * login or logout body and post it through SendRequestForPost, while SendRequestForGet reads a
 * polling response as text. Both send methods take a caller-owned CookieContainer, attach every
 * certificate from the current user's personal store on https, and route through
 * SetProxyToHttpRequest. UserCancel is the state shared between the caller and these requests: it
 * is checked before sending, after the response arrives and, for GET, at each RIGHTBRACESCHAR
 * while reading. ParseLogDataFromWFS turns a server error body into a logged COMException.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    public sealed class Utility
    {
        /// <summary>
        /// The caller sets this to request a cancel. Both send methods read it, but only
        /// SendRequestForGet clears it (in its finally block), so after a cancelled POST it stays
        /// set and the next POST returns CancelWithStart at once, until the caller or a GET resets
        /// it.
        /// </summary>
        private bool bUserCancel = false;

        public Utility()
        {
        }

        public bool UserCancel
        {
            get
            {
                return bUserCancel;
            }
            set
            {
                bUserCancel = value;
            }
        }

        /// <summary>
        /// Returns the raw response body from SendRequestForPost and passes its statusCode through.
        /// Errors raised inside SendRequestForPost are logged there and logged again here, and
        /// throw; keeps the original stack trace.
        /// </summary>
        public string DoLogin(PushCheckInfo checkInfo, string pollingAddress, CookieContainer cookieContainer, out string statusCode, ProxyInfo proxyInfo, PushCommunicationOptions options)
        {
            try
            {
                if (Logger.IsDebugMode())
                {
                    Logger.Debug(Logger.CreateDebugMessage(checkInfo.cabinetId, Common.Constant.LogCode_Debug[22], "Begin", string.Empty), options.logPath);
                }

                // Create http request
                string requestData = CreateRequestDataForLogin(checkInfo);
                if (Logger.IsDebugMode())
                {
                    // The End entry carries the masked body from CreateDebugInfoForLogin, so the
                    // real user id and password never reach the debug log.
                    Logger.Debug(Logger.CreateDebugMessage(checkInfo.cabinetId, Common.Constant.LogCode_Debug[22], "End", CreateDebugInfoForLogin()), options.logPath);
                }
                return SendRequestForPost(requestData, pollingAddress, cookieContainer, out statusCode, proxyInfo, options);
            }
            catch (WebException wex)
            {
                Logger.HrError(options.logPath, options.logFlag, "DoLogin", Common.Constant.LogCode[(int)ATCErrorCode.UNKNOWN], checkInfo.cabinetId, wex);
                throw;
            }
            catch (Exception ex)
            {
                Logger.HrError(options.logPath, options.logFlag, "DoLogin", Common.Constant.LogCode[(int)ATCErrorCode.UNKNOWN], checkInfo.cabinetId, ex);
                throw;
            }
        }

        public string DoLogout(string pollingAddress, CookieContainer cookieContainer, out string statusCode, ProxyInfo proxyInfo, PushCommunicationOptions options)
        {
            try
            {
                if (Logger.IsDebugMode())
                {
                    Logger.Debug(Logger.CreateDebugMessage(string.Empty, Common.Constant.LogCode_Debug[23], "Begin", string.Empty), options.logPath);
                }
                // Create http request
                string requestData = CreateRequestDataForLogout();
                if (Logger.IsDebugMode())
                {
                    // The logout body holds only the method name, so the real request text is
                    // logged here.
                    Logger.Debug(Logger.CreateDebugMessage(string.Empty, Common.Constant.LogCode_Debug[23], "End", requestData), options.logPath);
                }
                return SendRequestForPost(requestData, pollingAddress, cookieContainer, out statusCode, proxyInfo, options);
            }   
            catch (Exception ex)
            {
                Logger.HrError(options.logPath, options.logFlag, "DoLogout", Common.Constant.LogCode[(int)ATCErrorCode.UNKNOWN], string.Empty, ex);
                throw;
            }
        }

        /// <summary>
        /// Builds method login with params.credentials. With an empty userName the credentials
        /// object stays empty and the password is never read.
        /// </summary>
        private string CreateRequestDataForLogin(PushCheckInfo checkInfo)
        {
            JSONDictionary jsonRequestObject = new JSONDictionary();
            JSONDictionary jsonCredentialsObject = new JSONDictionary();

            jsonRequestObject.Add("method", "login");
            if (!string.IsNullOrEmpty(checkInfo.userName))
            {
                jsonCredentialsObject.Add("userId", checkInfo.userName);
                // Each backslash in the password is doubled before it is stored; for example, a\b
                // becomes a\\b.
                jsonCredentialsObject.Add("password", checkInfo.password.Replace("\\", "\\\\")); 
            }

            JSONDictionary paramsObject = new JSONDictionary();
            paramsObject.Add("credentials", jsonCredentialsObject);

            jsonRequestObject.Add("params", paramsObject);
            return jsonRequestObject.ToString();
        }

        /// <summary>
        /// Has the same shape as the login body, with "*" in place of both the user id and the
        /// password.
        /// </summary>
        private string CreateDebugInfoForLogin()
        {
            JSONDictionary jsonRequestObject = new JSONDictionary();
            JSONDictionary jsonCredentialsObject = new JSONDictionary();

            jsonRequestObject.Add("method", "login");
            jsonCredentialsObject.Add("userId", "*");
            jsonCredentialsObject.Add("password", "*");

            JSONDictionary paramsObject = new JSONDictionary();
            paramsObject.Add("credentials", jsonCredentialsObject);

            jsonRequestObject.Add("params", paramsObject);
            return jsonRequestObject.ToString();
        }

        /// <summary>
        /// Puts no session id in the body; only the cookies in the container go with the request.
        /// </summary>
        private string CreateRequestDataForLogout()
        {
            JSONDictionary jsonRequestObject = new JSONDictionary();

            jsonRequestObject.Add("method", "logout");

            return jsonRequestObject.ToString();
        }

        ///<summary>
        ///SendRequestForPost
        /// </summary>
        public string SendRequestForPost(string requestData, string pollingAddress, CookieContainer cookieContainer, out string statusCode, ProxyInfo proxyInfo, PushCommunicationOptions options)
        {
            // ASCII encoding turns each non-ASCII character into '?', so the body length in bytes
            // equals its length in characters, and that byte count is sent as ContentLength.
            ASCIIEncoding ascii = new ASCIIEncoding();
            HttpWebRequest request = null;
            Stream stream = null;
            HttpWebResponse response = null;
            string responseText = string.Empty;
            bool isWebException = false;
            // A malformed pollingAddress makes the Uri constructor throw UriFormatException, which
            // the general catch below logs and rethrows.
            try
            {
                statusCode = string.Empty;
                // A cancel raised before sending returns CancelWithStart with an empty statusCode;
                // the finally block then reads nothing because no response exists.
                if (UserCancel)
                {
                    return "CancelWithStart";
                }

                // Encode http data as ASCII
                byte[] requestByte = ascii.GetBytes(requestData);

                // set request url connect to
                Uri requestURL = new Uri(pollingAddress);

                //for https setting specific for client certificate
                if (pollingAddress.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // The callback is set on ServicePointManager, so it applies to every https
                    // request in the process, not just this one. CheckValidationResult accepts a
                    // certificate only when validation reported no SslPolicyErrors.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                    request = (HttpWebRequest)WebRequest.Create(requestURL);

                    // Every certificate in the current user's personal store is attached. The
                    // collection is taken before the store is closed, and its certificates stay
                    // usable afterwards.
                    X509Store store = new X509Store("My", StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadWrite);
                    X509Certificate2Collection certs = store.Certificates;

                    store.Close();

                    foreach (X509Certificate2 x in certs)
                    {
                        request.ClientCertificates.Add(x);
                    }
                }
                else
                {
                    request = (HttpWebRequest)WebRequest.Create(requestURL);
                }

                // Cookies set by the response go into this same container, so passing one
                // container to DoLogin, SendRequestForGet and DoLogout carries the login cookies
                // on to the later calls.
                request.CookieContainer = cookieContainer;
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = requestByte.Length;
                request.UserAgent = options.userAgent;

                // The proxy and the HTTP version must be set before the request stream is opened,
                // because opening it starts the connection.
                SetProxyToHttpRequest(proxyInfo, request);

                // send http request
                stream = request.GetRequestStream();
                stream.Write(requestByte, 0, requestByte.Length);
                stream.Close();

                // A non-success HTTP status makes GetResponse throw a WebException, which is
                // handled below.
                response = (HttpWebResponse)request.GetResponse();
                statusCode = response.StatusCode.ToString();
            }
            catch (WebException ex)
            {
                // Marks this path so the finally block neither reads the body nor closes the
                // request objects.
                isWebException = true;
                Logger.HrError(options.logPath, options.logFlag, "SendRequestForPost", Common.Constant.LogCode[(int)ATCErrorCode.UNKNOWN], string.Empty, ex);
                response = (HttpWebResponse)ex.Response;
                // With no response, as after a DNS or connect failure, statusCode becomes NotFound
                // and the method returns an empty string instead of throwing.
                if (response == null)
                {
                    statusCode = "NotFound";
                }
                else
                {
                    statusCode = response.StatusCode.ToString();
                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        responseText = sr.ReadToEnd();
                    }
                    // With a response, for example HTTP 401, statusCode is Unauthorized and the
                    // server's body becomes the message of a new WebException. The original
                    // exception is not kept as its inner exception.
                    throw new WebException(responseText);
                }
            }
            catch (Exception ex)
            {
                Logger.HrError(options.logPath, options.logFlag, "SendRequestForPost", Common.Constant.LogCode[(int)ATCErrorCode.UNKNOWN], string.Empty, ex);
                throw;
            }
            finally
            {
                // On success the body is read here, after the try block has finished, so the value
                // returned at the end of the method is the text read in this block.
                string cancelFlg = string.Empty;
                if (!isWebException)
                {
                    //処理がクライアントエラーやネットワークエラーで終了した場合は、responseのStreamの読みだしをスキップ
                    if (UserCancel)
                    {
                        cancelFlg = "Cancel";
                    }
                    // On a cancel the body is not read, and the method returns an empty string
                    // even though the request succeeded. Without a response (another exception ended
                    // the request) there is no body, and that exception goes on to the caller.
                    if (string.IsNullOrEmpty(cancelFlg) && response != null)
                    {
                        try
                        {
                            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                            {
                                responseText = sr.ReadToEnd();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed read closes everything before rethrowing, because the
                            // cleanup block below is not reached on that path.
                            Logger.HrError(options.logPath, options.logFlag, "SendRequestForPost", Common.Constant.LogCode[(int)ATCErrorCode.UNKNOWN], string.Empty, ex);

                            if (stream != null)
                            {
                                stream.Close();
                            }
                            if (request != null)
                            {
                                request.Abort();
                            }
                            if (response != null)
                            {
                                response.Close();
                            }
                            throw;
                        }
                    }

                    {
                        // Runs after a success, a cancel or a non-web error. Each object is
                        // checked for null because the failure may have happened before it was
                        // created.
                        if (stream != null)
                        {
                            stream.Close();
                        }
                        if (request != null)
                        {
                            request.Abort();
                        }
                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                }
            }

            return responseText;
        }

        /// <summary>
        /// An explicit endpoint takes precedence over the system proxy. WebProxy accepts a bare
        /// host:port, such as host:8080, as its address.
        /// </summary>
        private void SetProxyToHttpRequest(ProxyInfo proxyInfo, HttpWebRequest request)
        {
            WebProxy explicitUserProxy = null;

            if (!string.IsNullOrEmpty(proxyInfo.endpoint))
            {
                explicitUserProxy = new WebProxy(proxyInfo.endpoint);
                request.Proxy = explicitUserProxy;
                // Whenever either branch sets a proxy, it also drops the request to HTTP/1.0.
                request.ProtocolVersion = HttpVersion.Version10;
                

                string userID = proxyInfo.userName;    // Users specific name
                string userPassword = proxyInfo.password;

                // Credentials are attached only when a user name is present; a password given
                // without a user name is ignored.
                if (!string.IsNullOrEmpty(userID))
                {
                    request.Proxy.Credentials = new NetworkCredential(userID, userPassword);
                }
            }
            else
            {
                // With no endpoint the system proxy settings are used. If GetSystemWebProxy
                // returned null, the request would keep its default proxy and HTTP version.
                if (WebRequest.GetSystemWebProxy() != null)
                {
                    request.Proxy = WebRequest.GetSystemWebProxy();
                    request.ProtocolVersion = HttpVersion.Version10;
                }
            }
        }

        /// <summary>
        /// Returns the response text, which may be cut short at a cancel, or returns Cancel. The
        /// finally block resets UserCancel on every path, including the early returns.
        /// </summary>
        public string SendRequestForGet(string pollingAddress, CookieContainer cookieContainer, out string statusCode, ProxyInfo proxyInfo, PushCommunicationOptions options)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            StringBuilder responseText = new StringBuilder();
            StringBuilder waitRead = new StringBuilder();
            StreamReader sr = null;
            bool force = true;
            try
            {
                statusCode = string.Empty;
                if (UserCancel)
                {
                    // A cancel raised before connecting returns Cancel with an empty statusCode.
                    return "Cancel";
                }
                Uri requestURL = new Uri(pollingAddress);

                //for https setting specific for client certificate
                if (pollingAddress.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                    request = (HttpWebRequest)WebRequest.Create(requestURL);

                    X509Store store = new X509Store("My", StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadWrite);
                    X509Certificate2Collection certs = store.Certificates;

                    store.Close();

                    foreach (X509Certificate2 x in certs)
                    {
                        request.ClientCertificates.Add(x);
                    }
                }
                else
                {
                    request = (HttpWebRequest)WebRequest.Create(requestURL);
                }

                request.CookieContainer = cookieContainer;
                request.UserAgent = options.userAgent;
                request.Method = "GET";

                SetProxyToHttpRequest(proxyInfo, request);

                response = (HttpWebResponse)request.GetResponse();

                // A cancel that arrives while the response is awaited returns Cancel without
                // reading the body, and statusCode stays empty.
                if (UserCancel)
                {
                    return "Cancel";
                }

                sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);

                // The body is read one character at a time so a cancel can be honoured mid-stream.
                // Because the test is i > 0, the loop ends at end of stream (-1) and also at a NUL
                // character.
                int i = sr.Read();
                while (i > 0)
                {
                    // force is reset for each character. It stays true only when the look-ahead
                    // below ends on ELEMENTENDFLAG[3] after ELEMENTENDFLAG[0], [1] and [2] have
                    // all been buffered.
                    force = true;
                    // '}' is the only point where a cancel is checked, so the cut always
                    // follows a closed object.
                    if (i == Common.Constant.RIGHTBRACESCHAR && UserCancel)
                    {
                        responseText.Append((char)i);
                        // The look-ahead keeps reading while every character is one of the
                        // ELEMENTENDFLAG characters. If the next characters are [0], [1], [2] and
                        // then [3], the loop stops with force still true; any character outside
                        // that set clears force and ends the loop.
                        while ((ushort)(i = sr.Read()) != Common.Constant.ELEMENTENDFLAG[3]
                            || (waitRead.ToString().IndexOf(Common.Constant.ELEMENTENDFLAG[0]) < 0)
                            || (waitRead.ToString().IndexOf(Common.Constant.ELEMENTENDFLAG[1]) < 0)
                            || (waitRead.ToString().IndexOf(Common.Constant.ELEMENTENDFLAG[2]) < 0))
                        {
                            //If jsonKey is ending flag, not working
                            string jsonKey = new String(Common.Constant.ELEMENTENDFLAG);
                            if (i < 0)
                            {
                                // The stream ended: the buffered text is kept as it came.
                                force = false;
                                break;
                            }
                            // The character is buffered before it is tested, so a non-flag
                            // character that ends the look-ahead is still kept in waitRead.
                            waitRead.Append((char)i);
                            if (jsonKey.IndexOf((char)i) < 0)
                            {
                                force = false;
                                break;
                            }
                        }
                        if (force)
                        {
                            // On a clean cut, the buffered flag characters are dropped, a ] line
                            // and a } line are appended instead, and reading stops.
                            responseText.AppendLine("]").AppendLine("}");
                            break;
                        }
                        // Otherwise the buffered characters, including any non-flag character that
                        // ended the look-ahead, are emitted unchanged, and reading continues to
                        // the next RIGHTBRACESCHAR.
                        responseText.Append(waitRead.ToString());
                        waitRead = new StringBuilder();
                        i = sr.Read();
                    }
                    else
                    {
                        responseText.Append((char)i);
                        i = sr.Read();
                    }
                }

                // statusCode is set only once reading has finished, which is why the cancelled
                // returns above leave it empty.
                statusCode = response.StatusCode.ToString();

                return responseText.ToString();

            }
            catch (WebException ex)
            {
                string errorResponseText = string.Empty;
                response = (HttpWebResponse)ex.Response;
                if (response == null)
                {
                    // With no response, statusCode becomes NotFound and the WebException thrown
                    // below has an empty message.
                    statusCode = "NotFound";
                }
                else
                {
                    statusCode = response.StatusCode.ToString();

                    using (sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        errorResponseText = sr.ReadToEnd();
                    }
                }

                Logger.HrError(options.logPath, options.logFlag, "SendRequestForPost", Common.Constant.LogCode[(int)ATCErrorCode.UNKNOWN], string.Empty, ex);
                // The original exception is replaced, so callers get only the error body as the
                // message. This throw is not caught by the sibling catch below.
                throw new WebException(errorResponseText);

            }
            catch (Exception ex)
            {
                Logger.HrError(options.logPath, options.logFlag, "SendRequestForPost", Common.Constant.LogCode[(int)ATCErrorCode.UNKNOWN], string.Empty, ex);
                // Any other failure, including URI and stream errors, becomes a COMException with
                // the HRESULT ERROR_JSONPARSEEXCEPTION and an empty message.
                throw new System.Runtime.InteropServices.COMException(string.Empty, Common.Constant.ERROR_JSONPARSEEXCEPTION);
            }
            finally
            {
                // Cleared first, so the next call starts uncancelled even after an early Cancel
                // return.
                UserCancel = false;
                if (sr != null)
                {
                    sr.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Accepts the server certificate only when validation reported no errors of any kind.
        /// </summary>
        private bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        #region Log Data

        /// <summary>
        /// Always throws: each known server error code in the "error" object maps to its own client
        /// log code and HRESULT, and any other code falls back to Error_UnknownException.
        /// </summary>
        public void ParseLogDataFromWFS(PushCheckInfo checkInfo, PushCommunicationOptions options, string message)
        {

            JSONDictionary contentJson;
            JSONDictionary errorJson;
            string dwwfResultErrorCode = string.Empty;
            string logMessage = string.Empty;
            int hResult = 0;
            // message must be a JSON object that holds an error object with a code.
            contentJson = JSONDictionary.FromObject(message);
            // The error value is turned back into text and parsed again as a dictionary of its
            // own.
            errorJson = JSONDictionary.FromObject(contentJson["error"].ToString());
            dwwfResultErrorCode = errorJson["code"].ToString();
            // The code is compared with each constant in turn, and the first match decides the log
            // code and the HRESULT.
            if (dwwfResultErrorCode.Equals(Common.Constant.AuthenticationFailedException))
            {
                // Each branch logs cabinetId, a comma and the client log code, then throws a
                // COMException. Its message is empty, so ErrorCode is the only carrier of the
                // cause.
                logMessage = ErrorMessageCreator.GetClientLogCode("ParseLogDataFromWFS", Common.Constant.Error_AuthenticationFailedException);
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + logMessage,
                    string.Empty, string.Empty, string.Empty), options.logFlag, options.logPath);
                hResult = Common.Constant.CLIENTERROR_HRESULT_INFOS[Common.Constant.Error_AuthenticationFailedException];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hResult);
            }
            else if (dwwfResultErrorCode.Equals(Common.Constant.InvalidSessionIdException))
            {
                logMessage = ErrorMessageCreator.GetClientLogCode("ParseLogDataFromWFS", Common.Constant.Error_InvalidSessionIdException);
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + logMessage,
                    string.Empty, string.Empty, string.Empty), options.logFlag, options.logPath);
                hResult = Common.Constant.CLIENTERROR_HRESULT_INFOS[Common.Constant.Error_InvalidSessionIdException];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hResult);
            }
            else if (dwwfResultErrorCode.Equals(Common.Constant.UnspecifiedSessionIdException))
            {
                logMessage = ErrorMessageCreator.GetClientLogCode("ParseLogDataFromWFS", Common.Constant.Error_UnspecifiedSessionIdException);
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + logMessage,
                    string.Empty, string.Empty, string.Empty), options.logFlag, options.logPath);
                hResult = Common.Constant.CLIENTERROR_HRESULT_INFOS[Common.Constant.Error_UnspecifiedSessionIdException];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hResult);
            }
            else if (dwwfResultErrorCode.Equals(Common.Constant.UnregisteredUserException))
            {
                logMessage = ErrorMessageCreator.GetClientLogCode("ParseLogDataFromWFS", Common.Constant.Error_UnregisteredUserException);
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + logMessage,
                    string.Empty, string.Empty, string.Empty), options.logFlag, options.logPath);
                hResult = Common.Constant.CLIENTERROR_HRESULT_INFOS[Common.Constant.Error_UnregisteredUserException];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hResult);
            }
            else if (dwwfResultErrorCode.Equals(Common.Constant.SessionQuotaExceededException))
            {
                logMessage = ErrorMessageCreator.GetClientLogCode("ParseLogDataFromWFS", Common.Constant.Error_SessionQuotaExceededException);
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + logMessage,
                    string.Empty, string.Empty, string.Empty), options.logFlag, options.logPath);
                hResult = Common.Constant.CLIENTERROR_HRESULT_INFOS[Common.Constant.Error_SessionQuotaExceededException];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hResult);
            }
            else if (dwwfResultErrorCode.Equals(Common.Constant.OperationNotPermittedException))
            {
                logMessage = ErrorMessageCreator.GetClientLogCode("ParseLogDataFromWFS", Common.Constant.Error_OperationNotPermittedException);
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + logMessage,
                    string.Empty, string.Empty, string.Empty), options.logFlag, options.logPath);
                hResult = Common.Constant.CLIENTERROR_HRESULT_INFOS[Common.Constant.Error_OperationNotPermittedException];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hResult);
            }
            else if (dwwfResultErrorCode.Equals(Common.Constant.UnspecifiedCabinetIdException))
            {
                logMessage = ErrorMessageCreator.GetClientLogCode("ParseLogDataFromWFS", Common.Constant.Error_UnspecifiedCabinetIdException);
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + logMessage,
                    string.Empty, string.Empty, string.Empty), options.logFlag, options.logPath);
                hResult = Common.Constant.CLIENTERROR_HRESULT_INFOS[Common.Constant.Error_UnspecifiedCabinetIdException];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hResult);
            }
            else if (dwwfResultErrorCode.Equals(Common.Constant.InternalServerError))
            {
                // The server code InternalServerError maps to the client entry
                // Error_InternalServerException.
                logMessage = ErrorMessageCreator.GetClientLogCode("ParseLogDataFromWFS", Common.Constant.Error_InternalServerException);
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + logMessage,
                    string.Empty, string.Empty, string.Empty), options.logFlag, options.logPath);
                hResult = Common.Constant.CLIENTERROR_HRESULT_INFOS[Common.Constant.Error_InternalServerException];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hResult);
            }
            else if (dwwfResultErrorCode.Equals(Common.Constant.ServerBusy))
            {
                logMessage = ErrorMessageCreator.GetClientLogCode("ParseLogDataFromWFS", Common.Constant.Error_ServerBusyException);
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + logMessage,
                    string.Empty, string.Empty, string.Empty), options.logFlag, options.logPath);
                hResult = Common.Constant.CLIENTERROR_HRESULT_INFOS[Common.Constant.Error_ServerBusyException];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hResult);
            }
            else if (dwwfResultErrorCode.Equals(Common.Constant.BadResponseError))
            {
                logMessage = ErrorMessageCreator.GetClientLogCode("ParseLogDataFromWFS", Common.Constant.Error_BadResponseException);
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + logMessage,
                    string.Empty, string.Empty, string.Empty), options.logFlag, options.logPath);
                hResult = Common.Constant.CLIENTERROR_HRESULT_INFOS[Common.Constant.Error_BadResponseException];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hResult);
            }
            else
            {
                // Any code that matches none of the constants, including a different spelling or
                // case, lands here with Error_UnknownException.
                logMessage = ErrorMessageCreator.GetClientLogCode("ParseLogDataFromWFS", Common.Constant.Error_UnknownException);
                Logger.Error(Logger.CreateLogMessage(checkInfo.cabinetId + "," + logMessage,
                    string.Empty, string.Empty, string.Empty), options.logFlag, options.logPath);
                hResult = Common.Constant.CLIENTERROR_HRESULT_INFOS[Common.Constant.Error_UnknownException];
                throw new System.Runtime.InteropServices.COMException(string.Empty, hResult);
            }
        }

        #endregion

        /// <summary>
        /// Reads a value under HKEY_CURRENT_USER and returns it as text. A null subkey, a missing
        /// key or a missing value each give an empty string, and a non-string value is converted
        /// with ToString, so a DWORD 5 becomes "5".
        /// </summary>
        private string GetRegistryValue(string strSubKey, string strName)
        {
            if (strSubKey == null)
            {
                return string.Empty;
            }

            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(strSubKey);
            if(registryKey == null)
            {
                return string.Empty;
            }
            
            object objValue = registryKey.GetValue(strName);
            if(objValue == null)
            {
                return string.Empty;
            }

            return objValue.ToString();
        }
    }
}
