using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Bayeux
{
    /// <summary>
    /// BayeuxMessageUtility
    /// </summary>
    public static class BayeuxMessageUtility
    {
        /// <summary>
        /// Get value from Response
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="key">keyword</param>
        /// <returns>return value</returns>
        public static string GetValueFromResponse(string message, string key)
        {
            // If the key is not found or the message cannot be parsed, the result is an empty
            // string, never null.
            string value = string.Empty;

            //转换成JSONCollection
            // A message is first read as a JSON array.
            var jsonCollection = JSONCollection.FromObject(message);
            // A null result means the message is not an array, so it is retried as a single JSON
            // object.
            if (jsonCollection == null)
            {
                var jsonDict = JSONDictionary.FromObject(message);
                // If the message is neither an array nor an object, or the key is absent, the
                // value stays empty.
                if (jsonDict != null && jsonDict.ContainsKey(key))
                {
                    // The value is returned as text. A JSON true comes back as "True".
                    value = jsonDict[key].ToString();
                }
            }
            else
            {
                // An array reply may hold several messages; every element is scanned.
                foreach (Dictionary<string, object> dict in jsonCollection)
                {
                    // Elements without the key are skipped.
                    if (dict.ContainsKey(key))
                    {
                        // When several elements hold the key, the last one wins because the loop
                        // does not stop early.
                        value = dict[key].ToString();
                    }
                }
            }

            // This is either the text of the found value or string.Empty.
            return value;
        }

        /// <summary>
        /// Get Successful or Error
        /// </summary>
        /// <param name="message">message</param>
        /// <returns>return value</returns>
        public static bool GetSuccessfulOrError(string message)
        {
            // The initial value is always overwritten by one of the branches below.
            bool value = true;

            // A fast substring test keeps replies that never mention "successful" from being
            // parsed. Null or empty input returns false.
            if (!string.IsNullOrEmpty(message) && message.Contains(Constant.Successful))
            {
                // Case is normalized with the invariant culture, so "True", "true" and "TRUE" all
                // match Constant.True.
                if (string.Compare(GetValueFromResponse(message, Constant.Successful).ToUpper(CultureInfo.InvariantCulture), Constant.True) == 0)
                {
                    // The "successful" field is true.
                    value = true;
                }
                else
                {
                    // Covers a false value and the case where the text "successful" appears but
                    // not as a key, which gives an empty value.
                    value = false;
                }
            }
            else
            {
                // A missing or empty message counts as failure.
                value = false;
            }

            // True only when a "successful" field reads true.
            return value;
        }

        /// <summary>
        /// Create handshake  message
        /// </summary>
        /// <returns>handshake message</returns>
        public static string CreateHandshakeRequest()
        {
            // This depends on the order of Constant.BayeuxMessage: index 0 is the handshake
            // channel, 1 the version, 2 the minimum version and 3 the connection types. Reordering
            // that array changes every message built here.
            JSONDictionary json = new JSONDictionary()
            {
                {  Constant.Channel,                Constant.BayeuxMessage[0]},
                {  Constant.Version,                Constant.BayeuxMessage[1]},
                {  Constant.MinimumVersion,         Constant.BayeuxMessage[2]},
                {  Constant.SupportedConnectionTypes,Constant.BayeuxMessage[3]}
            };

            // The handshake carries no clientId, because the server assigns one in its reply.
            return json.ToString();
        }

        /// <summary>
        /// Create connect message
        /// </summary>
        /// <param name="bayeuxSession">bayeux Session</param>
        /// <returns>connect message</returns>
        public static string CreateConnectRequest(BayeuxSession bayeuxSession)
        {
            // Without a session there is no clientId to send, so an empty string is returned
            // instead of a message.
            if (bayeuxSession != null)
            {
                // Index 4 is the connect channel and index 3 the connection type.
                JSONDictionary json = new JSONDictionary()
                {
                    {  Constant.Channel,        Constant.BayeuxMessage[4]},
                    {  Constant.ClientId,       bayeuxSession.ClientId},
                    {  Constant.ConnectionType, Constant.BayeuxMessage[3]}
                };

                // The clientId is taken from the session as it is now, so a handshake must have
                // set it before this is called.
                return json.ToString();
            }

            // Callers should treat an empty result as "nothing to send".
            return string.Empty;
        }

        /// <summary>
        /// Create subscribe message
        /// </summary>
        /// <param name="bayeuxSession">bayeux Session</param>
        /// <param name="channel">channel</param>
        /// <returns>subscribe message</returns>
        public static string CreateSubscribeRequest(BayeuxSession bayeuxSession, string channel)
        {
            // A null session gives an empty string rather than an exception.
            if (bayeuxSession != null)
            {
                // Index 5 is the subscribe channel. The channel argument goes into "subscription"
                // unchecked.
                JSONDictionary json = new JSONDictionary()
                {
                     {  Constant.Channel,       Constant.BayeuxMessage[5]},
                     {  Constant.ClientId,      bayeuxSession.ClientId},
                     {  Constant.Subscription,  channel}
                };

                // This is the serialized subscribe request.
                return json.ToString();
            }

            // The empty result stands for a missing session.
            return string.Empty;
        }

        /// <summary>
        /// Create unsubscribe message
        /// </summary>
        /// <param name="bayeuxSession">bayeux Session</param>
        /// <param name="channel">channel</param>
        /// <returns>unsubscribe message</returns>
        public static string CreateUnsubscribeRequest(BayeuxSession bayeuxSession, string channel)
        {
            // A null session gives an empty string.
            if (bayeuxSession != null)
            {
                // Index 6 is the unsubscribe channel; its shape is the same as a subscribe
                // request.
                JSONDictionary json = new JSONDictionary()
                {
                    {  Constant.Channel,        Constant.BayeuxMessage[6]},
                    {  Constant.ClientId,       bayeuxSession.ClientId},
                    {  Constant.Subscription,   channel}
                };

                // This is the serialized unsubscribe request.
                return json.ToString();
            }
            // The empty result stands for a missing session.
            return string.Empty;
        }

        /// <summary>
        /// Create disconnect message
        /// </summary>
        /// <param name="bayeuxSession">bayeux Session</param>
        /// <returns>disconnect message</returns>
        public static string CreateDisconnectRequest(BayeuxSession bayeuxSession)
        {
            // A null session gives an empty string.
            if (bayeuxSession != null)
            {
                // Index 7 is the disconnect channel. Only the clientId is needed to end the
                // session.
                JSONDictionary json = new JSONDictionary()
               {
                   {  Constant.Channel,  Constant.BayeuxMessage[7]},
                   {  Constant.ClientId, bayeuxSession.ClientId}
               };

                // This is the serialized disconnect request.
                return json.ToString();
            }
            // The empty result stands for a missing session.
            return string.Empty;
        }
    }
}
