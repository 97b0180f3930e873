// Stand-in for the document server's push notification API (the polling protocol under
// api/{cabinet}/notification/) and its events API (api/{cabinet}/object/{id}/events), in the form
// that the push-notification library (part 002) sends and parses them.
namespace DWTOServer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Answers the notification methods login, subscribe, get, unsubscribe and logout, and the
    /// events request. The session is the cookie set by login.
    /// </summary>
    public static class PushApi
    {
        private const string SessionCookie = "DWTOSESSION";

        /// <summary>
        /// Per session: each subscribed target (as the client sent it) and the last change of its
        /// folder already reported.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, DateTime>> Subscriptions = new Dictionary<string, Dictionary<string, DateTime>>();

        /// <summary>
        /// Answers the request when it is a notification or events request.
        /// </summary>
        /// <param name="context">The request.</param>
        /// <param name="store">The server data.</param>
        /// <returns>true when the request was answered.</returns>
        public static bool TryHandle(HttpListenerContext context, Store store)
        {
            string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            bool notification = parts.Length == 3 && parts[0] == "api" && parts[2] == "notification" && context.Request.HttpMethod == "POST";
            bool events = parts.Length == 5 && parts[0] == "api" && parts[2] == "object" && parts[4] == "events" && context.Request.HttpMethod == "GET";
            if (!notification && !events)
            {
                return false;
            }

            Cookie cookie = context.Request.Cookies[SessionCookie];
            string token = cookie == null ? null : cookie.Value;
            if (!store.CabinetExists(Uri.UnescapeDataString(parts[1])))
            {
                Answer(context, 404, Error(-10051, "The cabinet does not exist."));
            }
            else if (notification)
            {
                Notification(context, store, token);
            }
            else if (CheckSession(context, store, token))
            {
                Events(context, store, Uri.UnescapeDataString(parts[3]));
            }

            return true;
        }

        private static void Notification(HttpListenerContext context, Store store, string token)
        {
            XElement request;
            try
            {
                request = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(context.Request.InputStream, XmlDictionaryReaderQuotas.Max));
            }
            catch (XmlException)
            {
                Answer(context, 400, Error(-10040, "The request is invalid."));
                return;
            }

            string method = (string)request.Element("method");
            XElement parameters = request.Element("params");
            if (method == "login")
            {
                XElement credentials = parameters == null ? null : parameters.Element("credentials");
                string user = credentials == null ? null : (string)credentials.Element("userId");
                string password = credentials == null ? null : (string)credentials.Element("password");
                if (user == null || password == null || !store.CheckUser(user, password.Replace(@"\\", @"\")))
                {
                    Answer(context, 401, Error(-10000, "Authentication failed."));
                }
                else
                {
                    token = store.OpenSession(user);
                    context.Response.AppendHeader("Set-Cookie", SessionCookie + "=" + token + "; Path=/");
                    Answer(context, 200, "{\"result\": {}}");
                }

                return;
            }

            if (!CheckSession(context, store, token))
            {
                return;
            }

            lock (Subscriptions)
            {
                Dictionary<string, DateTime> subscribed;
                if (!Subscriptions.TryGetValue(token, out subscribed))
                {
                    subscribed = new Dictionary<string, DateTime>();
                    Subscriptions.Add(token, subscribed);
                }

                XElement targets = parameters == null ? null : parameters.Element("targets");
                List<string> accepted = new List<string>();
                List<string> missing = new List<string>();
                switch (method)
                {
                    case "subscribe":
                    case "unsubscribe":
                        if (targets == null)
                        {
                            Answer(context, 400, Error(-10040, "The request is invalid."));
                            return;
                        }

                        foreach (string target in targets.Elements().Select(e => e.Value))
                        {
                            string folderId = FindObject(store, target);
                            bool known = method == "subscribe" ? folderId != null : subscribed.Remove(target);
                            if (known && method == "subscribe")
                            {
                                subscribed[target] = store.LastChanged(folderId);
                            }

                            (known ? accepted : missing).Add(Quote(target));
                        }

                        Answer(context, 200, "{\"result\": {\"accepted\": [" + string.Join(", ", accepted) + "]" + (missing.Count == 0 ? string.Empty : ", \"non-existence\": [" + string.Join(", ", missing) + "]") + "}}");
                        return;
                    case "get":
                        foreach (string target in subscribed.Keys.ToList())
                        {
                            string folderId = FindObject(store, target);
                            DateTime changed = folderId == null ? DateTime.MinValue : store.LastChanged(folderId);
                            if (changed > subscribed[target])
                            {
                                subscribed[target] = changed;
                                accepted.Add(Quote(target) + ": {\"updateTime\": " + Quote(changed.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture)) + "}");
                            }
                        }

                        Answer(context, 200, "{\"result\": {" + string.Join(", ", accepted) + "}}");
                        return;
                    case "logout":
                        Subscriptions.Remove(token);
                        store.CloseSession(token);
                        Answer(context, 200, "{\"result\": {}}");
                        return;
                    default:
                        Answer(context, 400, Error(-10040, "The request is invalid."));
                        return;
                }
            }
        }

        /// <summary>
        /// The events of an object in the requested date range, at most limit of them. Items are
        /// written as "}, {" so that the client can cut the list after any item.
        /// </summary>
        private static void Events(HttpListenerContext context, Store store, string objectId)
        {
            objectId = FindObject(store, objectId);
            if (objectId == null)
            {
                Answer(context, 404, Error(-10040, "The object does not exist."));
                return;
            }

            DateTime from = DateTime.MinValue;
            DateTime to = DateTime.MaxValue;
            int limit = int.MaxValue;
            string limitText = context.Request.QueryString["limit"];
            if (!ParseDate(context.Request.QueryString["operatedDateFrom"], ref from)
                || !ParseDate(context.Request.QueryString["operatedDateTo"], ref to)
                || (!string.IsNullOrEmpty(limitText) && (!int.TryParse(limitText, out limit) || limit < 0)))
            {
                Answer(context, 400, Error(-10040, "The request is invalid."));
                return;
            }

            List<ServerEvent> found = store.GetEvents(objectId).Where(e => e.OperatedDate >= from && e.OperatedDate <= to).ToList();
            IEnumerable<string> items = found.Take(limit).Select(e => "{"
                + "\"eventType\": " + Quote(e.EventType)
                + ", \"operatedDate\": " + Quote(e.OperatedDate.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture))
                + ", \"operatorName\": " + Quote(e.OperatorName)
                + ", \"operatorEmailAddress\": " + Quote(e.OperatorEmailAddress)
                + ", \"clientType\": " + Quote(e.ClientType)
                + ", \"clientAddress\": " + Quote(e.ClientAddress)
                + ", \"targetObjectName\": " + Quote(e.TargetObjectName)
                + ", \"parentObjectId\": " + Quote(e.ParentObjectId)
                + ", \"parentObjectName\": " + Quote(e.ParentObjectName)
                + ", \"childObjectId\": " + Quote(e.ChildObjectId)
                + ", \"childObjectName\": " + Quote(e.ChildObjectName) + "}");
            Answer(context, 200, "{\"total\": " + found.Count + ", \"limited\": " + (found.Count > limit ? "true" : "false") + ", \"items\": [" + string.Join(", ", items) + "]}");
        }

        /// <summary>
        /// The object a target names: the client drops "vk:" from folder ids and writes ":" as
        /// "@semicolon" (and other JSON characters likewise).
        /// </summary>
        private static string FindObject(Store store, string target)
        {
            string id = target.Replace("@semicolon", ":").Replace("@comma", ",").Replace("@leftbraces", "{").Replace("@rightbraces", "}").Replace("@leftbrackets", "[").Replace("@rightbrackets", "]").Replace("@doubleQuotationMarks", "\"");
            return store.ObjectExists(id) ? id : store.ObjectExists("vk:" + id) ? "vk:" + id : null;
        }

        /// <summary>
        /// Answers -10011 when the request has no session and -10010 when its session is unknown.
        /// </summary>
        private static bool CheckSession(HttpListenerContext context, Store store, string token)
        {
            if (token == null || store.SessionUser(token) == null)
            {
                Answer(context, 401, token == null ? Error(-10011, "No session is given.") : Error(-10010, "The session is invalid."));
                return false;
            }

            return true;
        }

        private static bool ParseDate(string text, ref DateTime value)
        {
            return string.IsNullOrEmpty(text) || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out value);
        }

        private static string Error(int code, string message)
        {
            return "{\"error\": {\"code\": " + code.ToString(CultureInfo.InvariantCulture) + ", \"message\": " + Quote(message) + "}}";
        }

        private static string Quote(string text)
        {
            StringBuilder quoted = new StringBuilder("\"");
            foreach (char c in text ?? string.Empty)
            {
                if (c == '"' || c == '\\')
                {
                    quoted.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    quoted.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                }
                else
                {
                    quoted.Append(c);
                }
            }

            return quoted.Append('"').ToString();
        }

        private static void Answer(HttpListenerContext context, int status, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
