/*
 * Runs one background polling loop per cabinet against a push-notification server and turns its
 * replies into PushNotifyEvent callbacks for subscribed channels. Subscribe and Unsubscribe send
 * one request per folder through PollingTarget and map error replies to COMException HRESULTs.
 * When a reply passes, they update four shared tables: the callback and interval dictionaries
 * keyed by channel, the folder target list, and the session's channel list. The thread started by
 * CreatePollingThreadByCabinet calls DoGet repeatedly, reports lost and regained access and server
 * errors to every callback, compares folder update times to fire "modified" notices, and sleeps
 * for the smallest subscribed interval. Both threads take thisLock around the shared tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Polling;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    /// <summary>
    /// One instance serves one cabinet. Subscribe and Unsubscribe run on the caller's thread and
    /// report failures as COMException carrying a client HRESULT, while the polling loop reports
    /// server errors to listeners through their callbacks rather than by throwing.
    /// </summary>
    public class PollingWorkerForCabinet
    {

        /// <summary>
        /// Base address passed to every DoGet, DoSubscribe and DoUnsubscribe call; set once in the
        /// constructor.
        /// </summary>
        private string pollingAddress = null;

        /// <summary>
        /// Replaced by the constructor's argument; its logFlag and logPath go to every Logger call
        /// and to each PollingTarget request.
        /// </summary>
        private LogInfo pushNotifyLogInfo = new LogInfo();

        /// <summary>
        /// Replaced by the constructor's argument and handed unchanged to each PollingTarget
        /// request.
        /// </summary>
        private ProxyInfo pushNotifyProxyInfo = new ProxyInfo();
        
        /// <summary>
        /// Cabinet identifier written into log lines and used as the middle part of the
        /// "/tray@cabinet@vk:folder" channel text that ParsePollingData builds.
        /// </summary>
        private string cabinetId = string.Empty;

        /// <summary>
        /// The one background thread running WaitingPollingDataForSubscribe; it is replaced only
        /// when it is null or no longer alive.
        /// </summary>
        private Thread pollingThread = null;

        /// <summary>
        /// Loop condition of the polling thread. It is set by DestroyPollingThreadByCabinet and by
        /// DeleteChannel when the last target goes, and it is read without the lock.
        /// </summary>
        private bool stopPollingFlag = false;

        /// <summary>
        /// The same container goes to every request, so subscribe, unsubscribe and get all send the
        /// same session cookies.
        /// </summary>
        private CookieContainer cookieContainer = null;

        /// <summary>
        /// Callback for each full channel string. Every entry is notified on access loss and on
        /// server errors, so this key set decides who hears about them.
        /// </summary>
        private Dictionary<string, PushNotifyEvent> dicPushNotifyEvent = new Dictionary<string, PushNotifyEvent>();

        /// <summary>
        /// Polling interval for each channel, used as milliseconds by Thread.Sleep. Only a first
        /// subscribe adds an entry, and GetMinPollingInterval takes the smallest value.
        /// </summary>
        private Dictionary<string, int> dicPushNotifyInterval = new Dictionary<string, int>();

        /// <summary>
        /// One PollingTarget per successful first subscribe, holding the folder id and the last
        /// update time seen for it. Several targets can share a folder id when channels differ only
        /// in their other parts.
        /// </summary>
        private Collection<PollingTarget> lstSubscriberTarget = new Collection<PollingTarget>();

        /// <summary>
        /// Channel keys that got a NotFound during polling, each mapped to false. An entry means
        /// one SUCCESS "0" notice is still owed once DoGet returns OK again.
        /// </summary>
        private System.Collections.Hashtable errorChannel = new System.Collections.Hashtable();

        /// <summary>
        /// Its ChannelList is what CheckMultiChannel searches to tell a first subscribe from a
        /// repeat.
        /// </summary>
        private PollingSession pollingSession = new PollingSession();

        /// <summary>
        /// Guards the channel tables and targets, which the caller thread changes while the
        /// polling thread reads them.
        /// </summary>
        private Object thisLock = new Object();

        #region Creator Methods
        /// <summary>
        /// Only stores the arguments; no thread or request starts until
        /// CreatePollingThreadByCabinet or Subscribe is called. The cookie container reference is
        /// kept and shared by all later requests.
        /// </summary>
        public PollingWorkerForCabinet(string pollingAdd, LogInfo logInfo, ProxyInfo proxyInfo, string currentCabinetId, CookieContainer cookie)
        {
            pushNotifyLogInfo = logInfo;
            pushNotifyProxyInfo = proxyInfo;
            cabinetId = currentCabinetId;
            pollingAddress = pollingAdd;
            cookieContainer = cookie;
        }

        #endregion
        
        #region Public Methods

        //キャビネット毎にポーリング処理を実施
        public void CreatePollingThreadByCabinet()
        {
            // The flag is cleared before Start, so a new thread never sees a true flag left over
            // from an earlier stop.
            stopPollingFlag = false;
            // A thread that is still running is left alone, so a second call does not start a
            // second loop.
            if (null == pollingThread || (!pollingThread.IsAlive))
            {
                pollingThread = new Thread(new ThreadStart(WaitingPollingDataForSubscribe));
                pollingThread.Start();
            }
        }

        //キャビネット毎のポーリング処理を停止し処理を解除する
        public void DestroyPollingThreadByCabinet()
        {
            // Does nothing when no thread was ever created.
            if (null != pollingThread)
            {
                if (pollingThread.IsAlive)
                {
                    // Abort stops the loop wherever it has reached, which can be inside a DoGet
                    // call or inside a callback invocation.
                    pollingThread.Abort();
                }
                // Set after the abort, so a loop that is still checking its condition leaves on
                // its next pass. CreatePollingThreadByCabinet clears it again.
                stopPollingFlag = true;
            }

        }

        //内部データにポーリング対象及びポーリング情報を追加する
        private void AddChannel(string channel, int pollingInterval,object callback)
        {
            // If callback does not implement IPushNotify, the as-cast gives null and reading
            // PushNotify throws NullReferenceException before any table changes.
            PushNotifyEvent pushNotifyEvent = new PushNotifyEvent((callback as IPushNotify).PushNotify);
            // An existing entry keeps its first callback and interval, so adding the same channel
            // again changes neither.
            if (!dicPushNotifyEvent.ContainsKey(channel))
            {
                dicPushNotifyEvent.Add(channel, pushNotifyEvent);
            }
            if (!dicPushNotifyInterval.ContainsKey(channel))
            {
                dicPushNotifyInterval.Add(channel, pollingInterval);
            }
            // Unlike the two dictionaries, the target list and the session list are appended to
            // without a duplicate check.
            PollingTarget pollingTarget = new PollingTarget();
            // Example: "a@b@c@vk:42" splits into four parts, and the folder id becomes "42". A
            // channel with fewer than four '@'-separated parts throws IndexOutOfRangeException
            // here.
            string[] list = channel.Split('@');
            string folderType = list[2];                                 //0: be used only in the client side, 1: fixed value("/tray"), 2:channel type, 3:folder id
            string folderId = list[3].Replace("vk:", string.Empty);      //folder id
            pollingTarget.FolderId = folderId;
            lstSubscriberTarget.Add(pollingTarget);
            // CheckMultiChannel later matches this entry, so adding it is what sends the next
            // Subscribe of the same channel down the repeat path.
            PollingChannel pollingChannel = new PollingChannel(channel, true);
            pollingSession.ChannelList.Add(pollingChannel);
        }

        //内部データからポーリング対象及びポーリング情報を削除する
        private void DeleteChannel(string channel)
        {
            // Callers hold thisLock, because UnsubscribeResultAnalysis, the only caller, runs
            // inside the lock in Unsubscribe. Targets are matched by folder id alone, so every
            // target of that folder is removed, including one added for another channel with the
            // same folder part.
            string folderId = channel.Split('@')[3].Replace("vk:", string.Empty);
            // The channel is also dropped from the session list, so a later subscribe of it is
            // sent to the server again.
            pollingSession.ChannelList.Remove(new PollingChannel(channel, true));
            dicPushNotifyEvent.Remove(channel);
            dicPushNotifyInterval.Remove(channel);
            // The targets are copied first because removing from lstSubscriberTarget while a
            // foreach runs over it would throw InvalidOperationException.
            Collection<PollingTarget> listSubscriberTarget = new Collection<PollingTarget>();
            for (int i = 0; i < lstSubscriberTarget.Count; i++)
            {
                listSubscriberTarget.Add(lstSubscriberTarget[i]);
            }
            foreach (PollingTarget target in listSubscriberTarget)
            {
                // Only the targets of the channel's own folder are removed.
                if (target.FolderId == folderId)
                {
                    lstSubscriberTarget.Remove(target);
                }
            }

            // When no target is left, the flag ends the polling loop after its current sleep; the
            // thread is not aborted, and a later CreatePollingThreadByCabinet clears the flag
            // again.
            if (null == lstSubscriberTarget || lstSubscriberTarget.Count == 0)
            {
                stopPollingFlag = true;
            }
        }

        //現行データの判定
        public bool IsNullCurrentCabinet()
        {
            // Returns true once every target is gone, which is also when DeleteChannel has asked
            // the loop to stop. It reads the list without taking thisLock.
            if (null == lstSubscriberTarget || lstSubscriberTarget.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parse the error code and message from a polling response
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="errCode"></param>
        /// <param name="errMsg"></param>
        public static void ParsePollingError(string msg, out string errCode, out string errMsg)
        {
            // Starts from BadResponseError, so a body without an "error" object, or one that
            // parses to null, reports BadResponseError with an empty message. Example:
            // {"error":{"code":"X","message":"m"}} gives errCode "X" and errMsg "m"; an error
            // object without "code" keeps BadResponseError.
            errCode = Constant.BadResponseError;
            errMsg = string.Empty;
            JSONDictionary jsonData = JSONDictionary.FromObject(msg);
            if (null != jsonData && jsonData.ContainsKey("error"))
            {
                jsonData = JSONDictionary.FromObject(jsonData["error"].ToString());
                if (jsonData.ContainsKey("code"))
                {
                    errCode = jsonData["code"].ToString();
                }
                if (jsonData.ContainsKey("message"))
                {
                    errMsg = jsonData["message"].ToString();
                }
            }
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Subscribe polling
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="pollingInterval"></param>
        /// <param name="callback"></param>
        public void Subscribe(string channel, int pollingInterval, object callback)
        {
            string statusCode = string.Empty;
            string message = string.Empty;
            // Compares the whole channel string with the session list, and reads that list here
            // without the lock.
            if (!CheckMultiChannel(channel))
            {
                //get current channel
                Collection<PollingTarget> subscriberTargetList = new Collection<PollingTarget>();
                // The request carries only this folder, not the folders already subscribed, so
                // each first subscribe is a separate server call.
                PollingTarget pollingTarget = new PollingTarget();
                string folderId = channel.Split('@')[3].Replace("vk:", string.Empty);
                pollingTarget.FolderId = folderId;
                subscriberTargetList.Add(pollingTarget);

                if (Logger.IsDebugMode())
                {
                    ArrayList arrayList = new ArrayList();
                    for (int i = 0; i < subscriberTargetList.Count; i++)
                    {
                        arrayList.Add("subscribeList" + i + "(cabinetId|folderId|updateTime):" + cabinetId + "|" + subscriberTargetList[i].FolderId + "|" + subscriberTargetList[i].UpdateTime);
                    }
                    arrayList.Add("pushNotifyPollingAddress:" + pollingAddress);
                    arrayList.Add("pushNotifyLogInfo(logFlag|logPath):" + pushNotifyLogInfo.logFlag.ToString() + "|" + pushNotifyLogInfo.logPath);
                    Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[2], "Begin", arrayList), pushNotifyLogInfo.logPath);
                }
                // DoSubscribe returns the response body and gives the status through out. The
                // network call runs outside thisLock, so the polling thread keeps working
                // meanwhile.
                message = pollingTarget.DoSubscribe(subscriberTargetList, pollingAddress, cookieContainer, out statusCode, pushNotifyProxyInfo, pushNotifyLogInfo);
                if (Logger.IsDebugMode())
                {
                    Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[2], "End", "StatusCode:" + statusCode), pushNotifyLogInfo.logPath);
                }
                // SubscribeResultAnalysis throws COMException for each failure it detects, so the
                // channel is added below only after the reply passes; after a throw no table has
                // changed.
                SubscribeResultAnalysis(statusCode, message);
                //Add channel
                lock (thisLock)
                {
                    // The lock is needed because the polling thread enumerates dicPushNotifyEvent
                    // and lstSubscriberTarget, and adding to them during that enumeration would
                    // throw in that thread.
                    AddChannel(channel, pollingInterval, callback);
                }
            }
            else
            {
                // Repeat subscribe. The event is added only if it is missing, and the interval is
                // never set, so GetMinPollingInterval leaves this channel out.
                PushNotifyEvent pushNotifyEvent = new PushNotifyEvent((callback as IPushNotify).PushNotify);
                lock (thisLock)
                {
                    // When the entry exists, the new callback is dropped and the first one keeps
                    // getting notices. The entry can be missing after UnsubscribeSameChannel
                    // removed the callback while the session entry stayed.
                    if (!dicPushNotifyEvent.ContainsKey(channel))
                    {
                        Logger.Error(Logger.CreateLogMessage(channel + ",There is no PushNotifyEvent object in current channel", string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        dicPushNotifyEvent.Add(channel, pushNotifyEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribe polling
        /// </summary>
        /// <param name="channel"></param>
        public void Unsubscribe(string channel)
        {
            string statusCode = string.Empty;
            string message = string.Empty;
            // A channel with no callback entry is ignored silently and no server call is made;
            // this check runs outside the lock.
            if (dicPushNotifyEvent.ContainsKey(channel))
            {
                Collection<PollingTarget> subscriberTargetList = new Collection<PollingTarget>();
                string channelType = string.Empty;
                string folderId = string.Empty;
                string[] list = channel.Split('@');
                channelType = list[2];                                //0: be used only in the client side, 1: fixed value("/tray"), 2:channel type, 3:folder id
                folderId = list[3].Replace("vk:", string.Empty);      //folder id

                PollingTarget pollingTarget = new PollingTarget();
                pollingTarget.FolderId = folderId;
                subscriberTargetList.Add(pollingTarget);
                // When another callback key also matches, only the local callback and interval go
                // and no request is sent. The target, the session entry and the server
                // subscription stay for the remaining listener.
                if (UnsubscribeSameChannel(channel))
                {
                    lock (thisLock)
                    {
                        dicPushNotifyEvent.Remove(channel);
                        if (dicPushNotifyInterval.ContainsKey(channel))
                        {
                            dicPushNotifyInterval.Remove(channel);
                        }
                    }
                }
                else
                {
                    if (Logger.IsDebugMode())
                    {
                        ArrayList arrayList = new ArrayList();
                        for (int i = 0; i < subscriberTargetList.Count; i++)
                        {
                            arrayList.Add("unsubscribeList" + i + "(cabinetId|folderId|updateTime):" + cabinetId + "|" + subscriberTargetList[i].FolderId + "|" + subscriberTargetList[i].UpdateTime);
                        }
                        arrayList.Add("pushNotifyPollingAddress:" + pollingAddress);
                        arrayList.Add("pushNotifyLogInfo(logFlag|logPath):" + pushNotifyLogInfo.logFlag.ToString() + "|" + pushNotifyLogInfo.logPath);
                        Logger.Debug(Logger.CreateDebugMessage(channelType, Constant.LogCode_Debug[9], "Begin", arrayList), pushNotifyLogInfo.logPath);
                    }
                    // DoUnsubscribe's return value is stored in statusCode and its out value in
                    // message; the network call runs outside the lock.
                    statusCode = pollingTarget.DoUnsubscribe(subscriberTargetList, pollingAddress, cookieContainer, out message, pushNotifyProxyInfo, pushNotifyLogInfo);
                    if (Logger.IsDebugMode())
                    {
                        Logger.Debug(Logger.CreateDebugMessage(channelType, Constant.LogCode_Debug[9], "End", "StatusCode:" + message), pushNotifyLogInfo.logPath);
                    }
                    lock (thisLock)
                    {
                        // The arguments go in the order message, statusCode, so the out value of
                        // DoUnsubscribe is compared with "OK" and "NotFound" and the return value
                        // is searched for "accepted" and "error". When a COMException is thrown,
                        // it leaves the lock block and the lock is released.
                        UnsubscribeResultAnalysis(message, statusCode, channel);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribe Same Channel Method.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        private bool UnsubscribeSameChannel(string channel)
        {
            // For each callback key, drops the text up to and including the first '@'. Example:
            // "a@/tray@c@vk:5" becomes "/tray@c@vk:5".
            Collection<string> lstKey = new Collection<string>();
            if (dicPushNotifyEvent != null && dicPushNotifyEvent.Count > 0)
            {
                foreach (KeyValuePair<string, PushNotifyEvent> kvp in dicPushNotifyEvent)
                {
                    string key = kvp.Key;
                    string[] keyParts = key.Split('@');
                    lstKey.Add(key.Substring(keyParts[0].Length + 1));
                }
            }
            // Counts the stripped keys found after index 0 of channel; the channel's own key
            // normally counts once, so a second match means another listener. Example: keys
            // "a@/tray@c@vk:5" and "b@/tray@c@vk:5" both match channel "a@/tray@c@vk:5", so the
            // method returns true. Matching is by substring, so a key for folder 5 also counts
            // toward a channel for folder 55.
            int count = 0;
            for (int i = 0; i < lstKey.Count; i++)
            {
                if (channel.IndexOf(lstKey[i]) > 0)
                {
                    count++;
                    if (count > 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unsubscribe Errors Result Analysis Method.
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="message"></param>
        /// <param name="channel"></param>
        private void UnsubscribeResultAnalysis(string statusCode, string message, string channel)
        {
            int result = 0;
            // string.Compare is exact and case-sensitive here. On this path tables change only
            // when the body contains "accepted"; an OK body with neither "accepted" nor "error"
            // leaves everything as it is and returns normally.
            if (0 == string.Compare(statusCode, "OK") && (!message.Contains("error")))
            {
                if (message.Contains("accepted"))
                {
                    PollingChannel pollingChannel = new PollingChannel(channel, true);
                    pollingSession.ChannelList.Remove(pollingChannel);
                    // DeleteChannel then clears the callback, the interval and every target of the
                    // channel's folder.
                    DeleteChannel(channel);
                }
            }
            else
            {
                // Every failure branch below deletes the channel locally before throwing, so after
                // a COMException the local tables no longer hold the channel, whatever the
                // server's state.
                if (0 == string.Compare(statusCode, "NotFound") && String.IsNullOrEmpty(message))
                {
                    DeleteChannel(channel);
                    // The HRESULT is taken from CLIENTERROR_HRESULT_INFOS at the POLLING_NOT_EXIST
                    // index; the COMException carries it as its error code with an empty message.
                    string errLog = ErrorMessageCreator.GetClientLogCode("Unsubscribe", (int)HResult_Client.POLLING_NOT_EXIST);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    result = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_NOT_EXIST];
                    throw new COMException(string.Empty, result);
                }
                else if (message.Contains("error"))
                {
                    if (Logger.IsDebugMode())
                    {
                        string debugLogMessage = "unsubscribe result from server :" + message;
                        Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[10], "Begin", debugLogMessage), pushNotifyLogInfo.logPath);
                    }
                    // ParsePollingDataForUnsubscribe reads error.code and error.message without
                    // the ContainsKey checks that ParsePollingError makes.
                    string errorCode = ParsePollingDataForUnsubscribe(message);
                    if (Logger.IsDebugMode())
                    {
                        Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[10], "End", "StatusCode:" + errorCode), pushNotifyLogInfo.logPath);
                    }
                    if (errorCode.Equals(Constant.InvalidSessionIdException))
                    {
                        DeleteChannel(channel);
                        string errLog = ErrorMessageCreator.GetClientLogCode("Unsubscribe", Constant.Error_InvalidSessionIdException);
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_InvalidSessionIdException];
                        throw new COMException(string.Empty, result);
                    }
                    else if (errorCode.Equals(Constant.UnspecifiedSessionIdException))
                    {
                        DeleteChannel(channel);
                        string errLog = ErrorMessageCreator.GetClientLogCode("Unsubscribe", Constant.Error_UnspecifiedSessionIdException);
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_UnspecifiedSessionIdException];
                        throw new COMException(string.Empty, result);
                    }
                    else if (errorCode.Equals(Constant.ServerBusy))
                    {
                        DeleteChannel(channel);
                        string errLog = ErrorMessageCreator.GetClientLogCode("Unsubscribe", Constant.Error_ServerBusyException);
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_ServerBusyException];
                        throw new COMException(string.Empty, result);
                    }
                    else
                    {
                        // An unrecognised code also writes the status and the raw body into the
                        // error log.
                        DeleteChannel(channel);
                        string errLog = ErrorMessageCreator.GetClientLogCode("Unsubscribe", Constant.Error_UnknownException);
                        string strLog = Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty);
                        Logger.Error(strLog + "," + statusCode + "," + message, pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_UnknownException];
                        throw new COMException(string.Empty, result);
                    }
                }
                else
                {
                    // Reached when the status is not OK and the body has no "error", for example
                    // an InternalServerError with an empty body, or a NotFound with a non-empty
                    // body.
                    DeleteChannel(channel);
                    string errLog = ErrorMessageCreator.GetClientLogCode("Unsubscribe", Constant.Error_UnknownException);
                    string strLog = Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty);
                    Logger.Error(strLog + "," + statusCode + "," + message, pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_UnknownException];
                    throw new COMException(string.Empty, result);
                }
            }
        }

        /// <summary>
        /// Subscribe Result Analysis by Exception Method.
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="message"></param>
        private void SubscribeResultAnalysis(string statusCode, string message)
        {
            int result = 0;
            // On OK without "error", a body containing "result" is parsed only for the exceptions
            // it can throw, and its return value is ignored. An OK body without "result" passes
            // silently.
            if (0 == string.Compare(statusCode, "OK") && (!message.Contains("error")))
            {
                if (message.Contains("result"))
                {
                    ParsePollingDataForSubscribe(message);
                }
            }
            else
            {
                // An empty NotFound is read as the polling service not existing and maps to
                // POLLING_NOT_EXIST.
                if (0 == string.Compare(statusCode, "NotFound") && String.IsNullOrEmpty(message))
                {
                    string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", (int)HResult_Client.POLLING_NOT_EXIST);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    result = Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.POLLING_NOT_EXIST];
                    throw new COMException(string.Empty, result);
                }
                else if (message.Contains("error"))
                {
                    if (Logger.IsDebugMode())
                    {
                        string debugLogMessage = "subscribe result from server :" + message;
                        Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[2], "Begin", debugLogMessage), pushNotifyLogInfo.logPath);
                    }
                    // ParsePollingDataForSubscribe checks "accepted" first, so a body holding both
                    // words yields no error code here and falls to the generic case unless it
                    // throws.
                    string errorCode = ParsePollingDataForSubscribe(message);
                    if (Logger.IsDebugMode())
                    {
                        Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[2], "End", "StatusCode:" + errorCode), pushNotifyLogInfo.logPath);
                    }
                    // Each known server code maps to its own HRESULT. No table has changed yet,
                    // because Subscribe reaches AddChannel only after this method returns.
                    if (errorCode.Equals(Constant.SubscriptionQuotaExceededException))
                    {
                        string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_SubscriptionQuotaExceededException);
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_SubscriptionQuotaExceededException];
                        throw new COMException(string.Empty, result);
                    }
                    else if (errorCode.Equals(Constant.InvalidSessionIdException))
                    {
                        string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_InvalidSessionIdException);
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_InvalidSessionIdException];
                        throw new COMException(string.Empty, result);
                    }
                    else if (errorCode.Equals(Constant.UnspecifiedSessionIdException))
                    {
                        string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_UnspecifiedSessionIdException);
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_UnspecifiedSessionIdException];
                        throw new COMException(string.Empty, result);
                    }
                    else if (errorCode.Equals(Constant.OperationNotPermittedException))
                    {
                        string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_OperationNotPermittedException);
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_OperationNotPermittedException];
                        throw new COMException(string.Empty, result);
                    }
                    else if (errorCode.Equals(Constant.ServerBusy))
                    {
                        string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_ServerBusyException);
                        Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_ServerBusyException];
                        throw new COMException(string.Empty, result);
                    }
                    else
                    {
                        string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_UnknownException);
                        string strLog = Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty);
                        Logger.Error(strLog + "," + statusCode + "," + message, pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                        result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_UnknownException];
                        throw new COMException(string.Empty, result);
                    }
                }
                else
                {
                    // Covers a status other than OK whose body has no "error", for example an
                    // empty BadGateway reply.
                    string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_UnknownException);
                    string strLog = Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty);
                    Logger.Error(strLog + "," + statusCode + "," + message, pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_UnknownException];
                    throw new COMException(string.Empty, result);
                }
            }
        }

        /// <summary>
        /// Subscribe polling use analysis HttpResponse data
        /// </summary>
        /// <param name="message">the body data from server</param>
        /// <returns></returns>
        private string ParsePollingDataForSubscribe(string message)
        {
            // Every pair of adjacent double quotes becomes null before parsing, so {"code":""} is
            // read as {"code":null}.
            message = message.Replace("\"\"", "null");
            // The search runs on the raw text, so "accepted" anywhere in the body, even inside a
            // value, selects this branch.
            if (message.Contains("accepted"))
            {
                //get "result"
                JSONDictionary jsonParse = JSONDictionary.FromObject(message);
                string respondMsg = jsonParse["result"].ToString();
                //get "accepted" and judge "accepted" or "mixedstatus"
                jsonParse = JSONDictionary.FromObject(respondMsg);
                // Each of these three words throws its own HRESULT, so a mixed reply that names
                // any of them fails the whole subscribe.
                if (respondMsg.Contains("not-supported"))
                {
                    string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_NotSupport);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    int result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_NotSupport];
                    throw new COMException(string.Empty, result);
                }
                else if (respondMsg.Contains("non-existence"))
                {
                    JSONCollection.FromObject(jsonParse["non-existence"].ToString());
                    string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_NonExistenceException);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    int result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_NonExistenceException];
                    throw new COMException(string.Empty, result);
                }
                else if (respondMsg.Contains("no-permissions"))
                {
                    string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_NoPermissionException);
                    Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                    int result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_NoPermissionException];
                    throw new COMException(string.Empty, result);
                }
            }
            else if (message.Contains("error"))
            {
                //get "error"
                JSONDictionary jsonParse = JSONDictionary.FromObject(message);
                string httpStatusCode = string.Empty;
                string strMsg = string.Empty;
                // Returns the server's error code; for example
                // {"error":{"code":"C","message":"m"}} gives "C". Missing keys are not checked
                // here.
                jsonParse = JSONDictionary.FromObject(jsonParse["error"].ToString());
                httpStatusCode = jsonParse["code"].ToString();
                strMsg = jsonParse["message"].ToString();
                return httpStatusCode;
            }
            // An empty result means the body held neither word, or held "accepted" without any of
            // the three failure words.
            return string.Empty;
        }

        /// <summary>
        /// Check whether exit same channel or not
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        private bool CheckMultiChannel(string channel)
        {
            bool result = false;
            // A linear scan using exact string equality that stops at the first match.
            if (null != pollingSession.ChannelList && pollingSession.ChannelList.Count > 0)
            {
                for (int i = 0; i < pollingSession.ChannelList.Count; i++)
                {
                    if (pollingSession.ChannelList[i].Channel == channel)
                    {
                        result = true;
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Waiting polling data for subscribe
        /// </summary>
        private void WaitingPollingDataForSubscribe()
        {
            int result;
            string message = string.Empty;
            string statusCode = string.Empty;
            int pollingInterval = 0;
            // Each pass makes one DoGet, reports access changes, handles the body, then sleeps.
            // The flag is checked only here, so a stop request takes effect after the current
            // sleep.
            while (!stopPollingFlag)
            {
                if (Logger.IsDebugMode())
                {
                    ArrayList arrayList = new ArrayList();
                    arrayList.Add("pushNotifyPollingAddress:" + pollingAddress);
                    arrayList.Add("pushNotifyLogInfo(logFlag|logPath):" + pushNotifyLogInfo.logFlag.ToString() + "|" + pushNotifyLogInfo.logPath);
                    Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[5], "Begin", arrayList), pushNotifyLogInfo.logPath);
                }
                //call polling interface to get polling data
                PollingTarget notifyData = new PollingTarget();
                // DoGet blocks only this thread and runs outside the lock.
                message = notifyData.DoGet(pollingAddress, cookieContainer, out statusCode, pushNotifyProxyInfo, pushNotifyLogInfo);
                lock (thisLock)
                {
                    // NotFound is treated as lost access. Every channel gets an ERROR carrying the
                    // Error_InternetAccessException HRESULT on each NotFound pass, while its
                    // errorChannel entry is added only once.
                    if (string.Compare(statusCode, "NotFound") == 0)
                    {
                        foreach (KeyValuePair<string, PushNotifyEvent> kvp in dicPushNotifyEvent)
                        {
                            PUSHNOTIFY_DATA data = new PUSHNOTIFY_DATA();
                            data.channel = kvp.Key;
                            data.statusCode = StatusCode.ERROR;
                            if (!errorChannel.Contains(data.channel))
                            {
                                errorChannel.Add(data.channel, false);
                            }
                            data.data = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_InternetAccessException].ToString();
                            // Callbacks run on the polling thread inside thisLock, so a Subscribe
                            // or Unsubscribe on another thread waits until they return.
                            dicPushNotifyEvent[data.channel].Invoke(ref data);
                        }
                    }
                    else if (string.Compare(statusCode, "OK") == 0)
                    {
                        // On OK, only channels recorded in errorChannel get a SUCCESS with data
                        // "0", and their entry is removed so the recovery notice is sent once per
                        // outage.
                        foreach (KeyValuePair<string, PushNotifyEvent> kvp in dicPushNotifyEvent)
                        {
                            string key = kvp.Key;
                            if (errorChannel.Contains(key))
                            {
                                errorChannel.Remove(key);
                                PUSHNOTIFY_DATA data = new PUSHNOTIFY_DATA();
                                data.channel = key;
                                data.statusCode = StatusCode.SUCCESS;
                                data.data = "0";
                                dicPushNotifyEvent[data.channel].Invoke(ref data);
                            }

                        }
                    }
                }
                if (Logger.IsDebugMode())
                {
                    Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[5], "End", "StatusCode:" + statusCode), pushNotifyLogInfo.logPath);
                }
                // The update branch needs OK, no "error" and a "result"; every other reply,
                // including OK without "result", goes to the else branch.
                if ((string.Compare(statusCode, "OK") == 0) && (!message.Contains("error")) && (message.Contains("result")))
                {
                    //deal with the message from server
                    if (!string.IsNullOrEmpty(message))
                    {
                        if (Logger.IsDebugMode())
                        {
                            string debugLogMessage = "get result from server :" + message;
                            Logger.Debug(Logger.CreateDebugMessage(string.Empty, Constant.LogCode_Debug[6], "Begin", debugLogMessage), pushNotifyLogInfo.logPath);
                        }
                        lock (thisLock)
                        {
                            ParsePollingDataForGet(message);
                        }
                        if (Logger.IsDebugMode())
                        {
                            Logger.Debug(Logger.CreateDebugMessage(string.Empty, Constant.LogCode_Debug[6], "End", string.Empty), pushNotifyLogInfo.logPath);
                        }
                    }
                }
                else
                {
                    // Empty bodies and BadGateway replies skip error handling, and no callback
                    // fires for them. A NotFound with a body still reaches here, after the access
                    // notice above.
                    if (!string.IsNullOrEmpty(message) && 0 != string.Compare(statusCode, "BadGateway"))
                    {
                        if (Logger.IsDebugMode())
                        {
                            string debugLogMessage = "get result from server :" + message;
                            Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[6], "Begin", debugLogMessage), pushNotifyLogInfo.logPath);
                        }
                        string pollingErrorCode;
                        lock (thisLock)
                        {
                            // For a body with "result" this also fires update callbacks and
                            // returns empty; for one with "error" it returns the code from
                            // ParsePollingError.
                            pollingErrorCode = ParsePollingDataForGet(message);
                        }
                        if (Logger.IsDebugMode())
                        {
                            Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[6], "End", "StatusCode:" + pollingErrorCode), pushNotifyLogInfo.logPath);
                        }
                        // These server codes map to client HRESULTs in the same way as in
                        // subscribe handling. Here they are passed to every listener instead of
                        // being thrown. An empty code, from a body with neither "result" nor
                        // "error", falls into the generic case, Error_UnknownException.
                        if (pollingErrorCode.Equals(Constant.InvalidSessionIdException))
                        {
                            string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_InvalidSessionIdException);
                            Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                            result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_InvalidSessionIdException];
                            // PushErrorInfo takes thisLock itself, so it is called here after the
                            // lock around the parse has been released.
                            PushErrorInfo(result);
                        }
                        else if (pollingErrorCode.Equals(Constant.UnspecifiedSessionIdException))
                        {
                            string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_UnspecifiedSessionIdException);
                            Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                            result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_UnspecifiedSessionIdException];
                            PushErrorInfo(result);
                        }
                        else if (pollingErrorCode.Equals(Constant.InternalServerError))
                        {
                            string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_InternalServerException);
                            Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                            result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_InternalServerException];
                            // InternalServerError is handled only in this polling path; subscribe
                            // and unsubscribe send it to their generic case.
                            PushErrorInfo(result);
                        }
                        else if (pollingErrorCode.Equals(Constant.ServerBusy))
                        {
                            string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_ServerBusyException);
                            Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                            result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_ServerBusyException];
                            PushErrorInfo(result);
                        }
                        else if (pollingErrorCode.Equals(Constant.BadResponseError))
                        {
                            string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_BadResponseException);
                            Logger.Error(Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty), pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                            result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_BadResponseException];
                            // BadResponseError also covers bodies whose "error" part
                            // ParsePollingError could not read a code from.
                            PushErrorInfo(result);
                        }
                        else
                        {
                            string errLog = ErrorMessageCreator.GetClientLogCode("Subscribe", Constant.Error_UnknownException);
                            string strLog = Logger.CreateLogMessage(cabinetId + "," + errLog, string.Empty, string.Empty, string.Empty);
                            Logger.Error(strLog + "," + statusCode + "," + message, pushNotifyLogInfo.logFlag, pushNotifyLogInfo.logPath);
                            result = Constant.CLIENTERROR_HRESULT_INFOS[Constant.Error_UnknownException];
                            PushErrorInfo(result);
                        }
                    }
                }
                //get the smallest polling interval in all channels
                lock (thisLock)
                {
                    // Locked because Subscribe can add intervals from the caller's thread at the
                    // same time.
                    pollingInterval = GetMinPollingInterval();
                }
                // With no interval entries GetMinPollingInterval returns 0, and any value below
                // Constant.MillisecondUnit is raised to it, so the loop always sleeps. Example:
                // intervals 5000 and 3000 give a 3000 sleep.
                if (pollingInterval < Constant.MillisecondUnit)
                {
                    pollingInterval = Constant.MillisecondUnit;

                }
                Thread.Sleep(pollingInterval);
            }
        }
        /// <summary>
        /// special process sames as other plugin developing
        /// </summary>
        /// <param name="errorCode"></param>
        private void PushErrorInfo(int errorCode)
        {
            // Sends the same ERROR notice to every channel that has a callback. errorChannel is
            // not touched, so no SUCCESS recovery notice follows these errors.
            lock (thisLock)
            {
                foreach (KeyValuePair<string, PushNotifyEvent> kvp in dicPushNotifyEvent)
                {
                    PUSHNOTIFY_DATA data = new PUSHNOTIFY_DATA();
                    data.channel = kvp.Key;
                    data.statusCode = StatusCode.ERROR;
                    // The HRESULT is sent as signed decimal text.
                    data.data = errorCode.ToString();
                    dicPushNotifyEvent[data.channel].Invoke(ref data);
                }
            }
        }

        /// <summary>
        /// Unsubscribe polling use analysis HttpResponse data
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private string ParsePollingDataForUnsubscribe(string message)
        {
            //get "error"
            JSONDictionary jsonParse;
            string errorCode = string.Empty;
            string strMsg = string.Empty;
                            
            // Parsed in two levels, first the body and then the text of its "error" object. Unlike
            // ParsePollingError, there is no fallback to BadResponseError when a key is absent.
            jsonParse = JSONDictionary.FromObject(message);
            jsonParse = JSONDictionary.FromObject(jsonParse["error"].ToString());
            errorCode = jsonParse["code"].ToString();
            strMsg = jsonParse["message"].ToString();

            return errorCode;
        }

        /// <summary>
        /// Get the minimum interval in all polling object
        /// </summary>
        /// <returns></returns>
        private int GetMinPollingInterval()
        {
            int pollingInterval = 0;
            int timeInterval = 0;
            bool hasInterval = false;
            // The first value seeds the minimum. Example: {a:5000, b:2000, c:8000} gives 2000; an
            // empty table gives 0.
            foreach (KeyValuePair<string, int> kvp in dicPushNotifyInterval)
            {
                if (!hasInterval)
                {
                    pollingInterval = kvp.Value;
                    hasInterval = true;
                }
                else
                {
                    timeInterval = kvp.Value;
                    if (timeInterval < pollingInterval)
                    {
                        pollingInterval = timeInterval;
                    }
                }
            }
            return pollingInterval;
        }

        /// <summary>
        /// Analysis polling data for current invoke the Get(polling) API
        /// </summary>
        /// <param name="message"></param>
        private string ParsePollingDataForGet(string message)
        {
            // Two rewrites happen before parsing: "" becomes null and {} becomes "NoContent".
            // Example: {"result":{}} becomes {"result":"NoContent"}, so the compare below finds no
            // updates.
            message = message.Replace("\"\"", "null").Replace("{}", "\"NoContent\"");
            if (message.Contains("result"))
            {
                JSONDictionary jsonParse = JSONDictionary.FromObject(message);
                string respondMsg = jsonParse["result"].ToString();
                if (0 != string.Compare(respondMsg, "NoContent"))
                {
                    // Each key of the result object is an encoded folder key, and its value is an
                    // object whose non-null values ParsePollingData treats as update times.
                    Dictionary<string, object> jsonParseGet = JSONDictionary.FromObject(respondMsg);
                    foreach (KeyValuePair<string, object> dic in jsonParseGet)
                    {
                        string updateInfo = dic.Value.ToString();
                        if (!(string.IsNullOrEmpty(updateInfo)))
                        {
                            // A folder whose object was {} was rewritten to "NoContent" above, and
                            // is skipped here.
                            if (updateInfo != "NoContent")
                            {
                                JSONDictionary jsonUpdateInfo = JSONDictionary.FromObject(updateInfo);
                                if (Logger.IsDebugMode())
                                {
                                    ArrayList arrayList = new ArrayList();
                                    arrayList.Add("dic(key|value) :" + dic.Key + "|" + jsonUpdateInfo.ToString());
                                    Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[7], "Begin", arrayList), pushNotifyLogInfo.logPath);
                                }
                                ParsePollingData(jsonUpdateInfo, dic);
                                if (Logger.IsDebugMode())
                                {
                                    Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[7], "End", string.Empty), pushNotifyLogInfo.logPath);
                                }
                            }
                        }
                    }
                }
            }
            else if (message.Contains("error"))
            {
                string errCode;
                string errMsg;
                // The code falls back to BadResponseError when the error object cannot be read.
                ParsePollingError(message, out errCode, out errMsg);
                return errCode;
            }
            // An empty string covers both the update path and a body with neither word; the
            // polling loop then takes its generic case only in the error branch.
            return string.Empty;
        }

        /// <summary>
        /// Parse PollingData data from server and invoke events.
        /// </summary>
        /// <param name="jsonParseGet"></param>
        /// <param name="dic"></param>
        private void ParsePollingData(Dictionary<string, object> jsonParseGet, KeyValuePair<string, object> dic)
        {
            // Each non-empty value other than "null" counts as an update time for folder dic.Key.
            // Example: cabinetId "C" and key "f@comma1" build the channel "/tray@C@vk:f,1", which
            // is then compared with each target.
            foreach (KeyValuePair<string, object> info in jsonParseGet)
            {
                string updateTime = info.Value.ToString();
                if (!string.IsNullOrEmpty(updateTime) && 0 != string.Compare(updateTime, "null"))
                {
                    StringBuilder strChannel = new StringBuilder();
                    strChannel.Append("/tray@");
                    strChannel.Append(cabinetId);
                    strChannel.Append('@');
                    string channelEnd = ReplaceLetter(dic.Key);
                    strChannel.Append("vk:");
                    strChannel.Append(channelEnd);
                    string channel = strChannel.ToString();
                    for (int i = 0; i < lstSubscriberTarget.Count; i++)
                    {
                        if ("/tray@" + cabinetId + "@vk:" + lstSubscriberTarget[i].FolderId == channel)
                        {
                            // A target with no stored time (its first report) is accepted without
                            // parsing. Otherwise the new time must pass both a text comparison and
                            // a parsed DateTime comparison.
                            if (string.IsNullOrEmpty(lstSubscriberTarget[i].UpdateTime) || (string.Compare(updateTime, lstSubscriberTarget[i].UpdateTime) > 0))
                            {
                                if (string.IsNullOrEmpty(lstSubscriberTarget[i].UpdateTime) || IsNewUpdateTime(updateTime, lstSubscriberTarget[i].UpdateTime))
                                {
                                    // The stored time moves forward, so the same time reported in
                                    // the next poll fires nothing.
                                    lstSubscriberTarget[i].UpdateTime = updateTime;
                                    // When two targets hold the same folder, each one passes these
                                    // checks on its own, so the matching callbacks run once for
                                    // each target.
                                    foreach (KeyValuePair<string, PushNotifyEvent> kvp in dicPushNotifyEvent)
                                    {
                                        string key = kvp.Key;
                                        string plainChannel = channel.Replace("vk:", "");
                                        // Matches keys that end with the folder, with or without
                                        // the "vk:" prefix, so folder "1" does not match "12".
                                        if (key.EndsWith(channel) || key.EndsWith(plainChannel))
                                        {
                                            PUSHNOTIFY_DATA data = new PUSHNOTIFY_DATA();
                                            data.channel = key;
                                            data.statusCode = StatusCode.SUCCESS;
                                            if (Logger.IsDebugMode())
                                            {
                                                ArrayList arrayList = new ArrayList();
                                                arrayList.Add("PUSHNOTIFY_DATA(channel|statusCode):" + data.channel + "|" + data.statusCode);
                                                Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[7], "Begin", arrayList), pushNotifyLogInfo.logPath);
                                            }
                                            // The payload is the same "modified" object every
                                            // time; the update time itself is not passed on.
                                            data.data = GetUpdateData();
                                            if (Logger.IsDebugMode())
                                            {
                                                Logger.Debug(Logger.CreateDebugMessage(cabinetId, Constant.LogCode_Debug[8], "End", data.data), pushNotifyLogInfo.logPath);
                                            }
                                            // Invoked by ref; any change the callback makes to
                                            // data is not read afterwards.
                                            dicPushNotifyEvent[key].Invoke(ref data);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compare the update time between new and old updated folder.
        /// </summary>
        /// <param name="newerUpdateTime">new updated time</param>
        /// <param name="olderUpdateTime">old updated time</param>
        /// <returns></returns>
        private bool IsNewUpdateTime(string newerUpdateTime, string olderUpdateTime)
        {
            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read. Nothing on the way up to WaitingPollingDataForSubscribe catches that
            // exception.
            DateTime newTime = DateTime.Parse(newerUpdateTime);
            DateTime oldTime = DateTime.Parse(olderUpdateTime);
            // Compare is greater than zero only when the new time is strictly later, so equal
            // times return false.
            int num = DateTime.Compare(newTime, oldTime);
            if (num > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Get polling data from server, But currently only includes a status with "modified":"true"
        /// </summary>
        /// <returns></returns>
        private string GetUpdateData()
        {
            // The value is the string "true", not a boolean, and it is the same for every notice.
            JSONDictionary jsonDic = new JSONDictionary();
            jsonDic.Add("modified", "true");
            return jsonDic.ToString();
        }

        private string ReplaceLetter(string channel)
        {
            string replaceChannel = string.Empty;
            // Decodes placeholder words in folder keys into characters. Example:
            // "x@leftbracesy@rightbraces" becomes "x{y}". The placeholder words do not overlap, so
            // the order of the chained replacements does not change the result; the Contains check
            // only skips the replacements when nothing matches.
            if (channel.Contains("@semicolon") || channel.Contains("@comma") || channel.Contains("@leftbraces") || channel.Contains("@rightbraces") || channel.Contains("@leftbrackets") || channel.Contains("@rightbrackets") || channel.Contains("@doubleQuotationMarks"))
            {
                replaceChannel = channel.Replace("@semicolon", ":").Replace("@comma", ",").Replace("@leftbraces", "{").Replace("@rightbraces", "}").Replace("@leftbrackets", "[").Replace("@rightbrackets", "]").Replace("@doubleQuotationMarks", "\"");
                return replaceChannel;
            }
            else
            {
                return channel;
            }
        }
        #endregion
    }
}
