// Stand-in for the document server's web API: an HttpListener on 127.0.0.1 that answers the client
// library stand-in (stubs/wfolderCommunicationModel, routes under /wf/) and, through PushApi, the
// notification and events requests of part 002 (routes under /api/).
namespace DWTOServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The running server: Start it on a port (0: a free one) with a data folder and users, Stop it.
    /// </summary>
    public sealed class ServerHost
    {
        private readonly HttpListener listener = new HttpListener();

        private ServerHost(Store store, int port)
        {
            this.Store = store;
            this.Port = port;
        }

        public Store Store { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// The base URL clients use (the SERVER and POLLING_SERVER settings).
        /// </summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + this.Port; }
        }

        /// <summary>
        /// Opens the data folder and listens on http://127.0.0.1:port/.
        /// </summary>
        /// <param name="port">The port, or 0 for a free one.</param>
        /// <param name="dataFolder">The data folder.</param>
        /// <param name="users">User names and passwords.</param>
        public static ServerHost Start(int port, string dataFolder, IDictionary<string, string> users)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            ServerHost host = new ServerHost(new Store(dataFolder, users), port);
            host.listener.Prefixes.Add(host.BaseUrl + "/");
            host.listener.Start();
            new Thread(host.Listen) { IsBackground = true }.Start();
            return host;
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private void Listen()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(delegate { this.Handle(context); });
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                if (PushApi.TryHandle(context, this.Store))
                {
                    return;
                }

                this.Route(context);
            }
            catch (StoreException ex)
            {
                Answer(context, 400, new JObject { { "error", ex.Code }, { "message", ex.Message } });
            }
            catch (Exception ex)
            {
                try
                {
                    Answer(context, 500, new JObject { { "error", unchecked((int)0x80082000) }, { "message", ex.Message } });
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// /wf/cabinets, and /wf/{cabinet}/{operation}?... for login and the session's operations.
        /// </summary>
        private void Route(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string baseUrl = request.Url.GetLeftPart(UriPartial.Authority);
            if (parts.Length == 2 && parts[0] == "wf" && parts[1] == "cabinets")
            {
                this.SignIn(request);
                Answer(context, 200, new JArray(this.Store.Cabinets().Select(c => new JObject { { "cabinetId", c.Key }, { "cabinetName", c.Value }, { "cabinetURL", baseUrl + "/" + c.Key } })));
                return;
            }

            if (parts.Length != 3 || parts[0] != "wf")
            {
                throw new StoreException(StoreException.InvalidUrl, "Unknown request.");
            }

            if (!this.Store.CabinetExists(parts[1]))
            {
                throw new StoreException(StoreException.NoCabinet, "The cabinet does not exist.");
            }

            if (parts[2] == "login")
            {
                Answer(context, 200, new JObject { { "session", this.Store.OpenSession(this.SignIn(request)) } });
                return;
            }

            string token = request.Headers["X-WF-Session"];
            string user = this.Store.SessionUser(token);
            if (user == null)
            {
                throw new StoreException(StoreException.InvalidSession, "The session is invalid.");
            }

            Store.Client client = new Store.Client { Address = request.RemoteEndPoint.Address.ToString(), Type = request.UserAgent ?? string.Empty };
            System.Collections.Specialized.NameValueCollection query = request.QueryString;
            JToken answer = new JObject();
            switch (parts[2])
            {
                case "logout":
                    this.Store.CloseSession(token);
                    break;
                case "children":
                    answer = new JArray(this.Store.Children(user, query["id"], query["folders"] == "1", query["files"] == "1").Select(o => this.Describe(user, o, baseUrl)));
                    break;
                case "property":
                    answer = this.Describe(user, this.Store.Get(user, query["id"]), baseUrl);
                    break;
                case "upload":
                    answer = new JObject { { "id", this.Upload(request, user, client).Id } };
                    break;
                case "download":
                    StoreObject file = this.Store.Download(user, query["id"], client);
                    context.Response.ContentType = "application/octet-stream";
                    using (FileStream content = File.OpenRead(this.Store.ContentPath(file)))
                    {
                        context.Response.ContentLength64 = content.Length;
                        content.CopyTo(context.Response.OutputStream);
                    }

                    context.Response.Close();
                    return;
                case "delete":
                    this.Store.Delete(user, query["id"]);
                    break;
                case "move":
                    this.Store.Move(user, query["id"], query["to"], client);
                    break;
                case "createFolder":
                    answer = new JObject { { "id", this.Store.CreateFolder(user, query["parent"], query["name"], client).Id } };
                    break;
                case "lock":
                    this.Store.Lock(user, query["id"], client);
                    break;
                case "unlock":
                    this.Store.Unlock(user, query["id"], client);
                    break;
                case "image":
                    StoreObject image = this.Store.Get(user, query["id"]);
                    int page;
                    if (image.Kind != StoreObject.File || !int.TryParse(query["page"], out page))
                    {
                        throw new StoreException(StoreException.InvalidParameter, "No page of a file is named.");
                    }

                    byte[] png = Pages.Render(this.Store.ContentPath(image), image.Name, query["kind"] != "preview", page);
                    context.Response.ContentType = "image/png";
                    context.Response.ContentLength64 = png.Length;
                    context.Response.OutputStream.Write(png, 0, png.Length);
                    context.Response.Close();
                    return;
                default:
                    throw new StoreException(StoreException.InvalidUrl, "Unknown request.");
            }

            Answer(context, 200, answer);
        }

        /// <summary>
        /// The user of a request's Basic authorization, when the password is right.
        /// </summary>
        private string SignIn(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"] ?? string.Empty;
            string[] credentials = header.StartsWith("Basic ", StringComparison.Ordinal)
                ? Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new char[] { ':' }, 2)
                : new string[0];
            if (credentials.Length != 2 || !this.Store.CheckUser(credentials[0], credentials[1]))
            {
                throw new StoreException(StoreException.LogonFailure, "The user name or password is incorrect.");
            }

            return credentials[0];
        }

        private StoreObject Upload(HttpListenerRequest request, string user, Store.Client client)
        {
            string temp = this.Store.TempPath();
            try
            {
                using (FileStream content = File.Create(temp))
                {
                    request.InputStream.CopyTo(content);
                }

                if (new FileInfo(temp).Length != request.ContentLength64)
                {
                    throw new StoreException(StoreException.InvalidParameter, "The upload is incomplete.");
                }

                int place;
                int.TryParse(request.QueryString["place"], out place);
                return this.Store.Upload(user, request.QueryString["folder"], request.QueryString["name"], request.QueryString["mark"], place, temp, Pages.Count(temp), client);
            }
            finally
            {
                if (File.Exists(temp))
                {
                    File.Delete(temp);
                }
            }
        }

        /// <summary>
        /// An object as the client's ObjectNode, FileProperty and FolderProperty read it.
        /// </summary>
        private JObject Describe(string user, StoreObject target, string baseUrl)
        {
            return new JObject
            {
                { "name", target.Name }, { "uri", target.Id }, { "objectType", target.Kind }, { "fileSize", target.Size },
                { "fileType", target.Kind == StoreObject.File ? Path.GetExtension(target.Name).TrimStart('.') : string.Empty },
                { "webURL", baseUrl + "/view/" + target.Cabinet + "/" + target.Id.Substring(3) },
                { "readable", true }, { "writable", this.Store.CanWrite(user, target) }, { "pageCount", target.Pages },
                { "creator", target.Creator ?? string.Empty }, { "creatorID", target.Creator ?? string.Empty },
                { "createTime", target.Created.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'") }, { "modifiedDate", target.Modified.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'") },
                { "lockedById", target.LockedBy }, { "lockedByName", target.LockedBy }, { "drawerID", this.Store.DrawerOf(target).Id }
            };
        }

        private static void Answer(HttpListenerContext context, int status, JToken json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
