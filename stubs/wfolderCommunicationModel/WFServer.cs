// Stand-in for the document server client library (wfolderCommunicationModel): WFServer, the client
// of the document server's web API. It talks HTTP/JSON to the server stand-in (stubs/DWTOServer) at
// CheckInfo.baseUrl and fails with COMExceptions carrying the HRESULTs the plug-in maps.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace wfolderCommunicationModel
{
	/// <summary>
	/// Client of the document server: sign-in, listing, transfer, move, folder, lock and image calls.
	/// </summary>
	public class WFServer : IWorkingFolderRegister
	{
		private const int E_CANCELED = unchecked((int)0x800704C7);
		private const int E_TIMEOUT = unchecked((int)0x800705B4);
		private const int E_NETWORK_ACCESS_DENIED = unchecked((int)0x80070041);
		private const int E_WEBAPI_UNKNOWN = unchecked((int)0x80082000);
		private const int E_WEBAPI_INVALID_SESSION = unchecked((int)0x80082011);
		private const int TransferBlock = 65536;

		/// <summary>
		/// Session tokens by server, cabinet and user.
		/// </summary>
		private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

		/// <summary>
		/// Requests in progress that SetWFUserCanceled aborts (transfers stop through their progress event).
		/// </summary>
		private readonly List<HttpWebRequest> running = new List<HttpWebRequest>();

		[ThreadStatic]
		private static IProgressEvent progressEvent;

		private string registryRoot;

		public void SetRegistryRoot(string strkey)
		{
			registryRoot = strkey;
		}

		/// <summary>
		/// Registers the progress callback of the next upload or download on this thread.
		/// </summary>
		public void AddProgressEvent(IProgressEvent progress)
		{
			progressEvent = progress;
		}

		/// <summary>
		/// Aborts the calls in progress; they fail with ERROR_CANCELLED.
		/// </summary>
		public void SetWFUserCanceled()
		{
			lock (running)
			{
				foreach (HttpWebRequest request in running)
				{
					request.Abort();
				}
			}
		}

		public void Login(CheckInfo info, CommunicationOptions options)
		{
			HttpWebRequest request = Open(info, options, "POST", Path(info, "login", null), true);
			JObject result = Call<JObject>(request);
			lock (sessions)
			{
				sessions[SessionKey(info)] = (string)result["session"];
			}
		}

		public void Logout(CheckInfo info, CommunicationOptions options)
		{
			string key = SessionKey(info);
			lock (sessions)
			{
				if (!sessions.ContainsKey(key))
				{
					return;
				}
			}
			HttpWebRequest request = Open(info, options, "POST", Path(info, "logout", null), false);
			lock (sessions)
			{
				sessions.Remove(key);
			}
			Call<JObject>(request);
		}

		public void GetCabinetList(CheckInfo info, CommunicationOptions options, out CabinetItem[] cabinets)
		{
			cabinets = Call<CabinetItem[]>(Open(info, options, "GET", "/wf/cabinets", true));
		}

		public void GetObjectList2(CheckInfo info, CommunicationOptions options, string objectId, out ObjectNode[] objects, bool getFolder, bool getFile)
		{
			objects = Call<ObjectNode[]>(Open(info, options, "GET", Path(info, "children",
				"id", objectId, "folders", getFolder ? "1" : "0", "files", getFile ? "1" : "0"), false));
		}

		public void GetFileProperty(CheckInfo info, CommunicationOptions options, string uri, out FileProperty[] properties)
		{
			properties = new FileProperty[] { Call<FileProperty>(Open(info, options, "GET", Path(info, "property", "id", uri), false)) };
		}

		public void GetFolderProperty(CheckInfo info, CommunicationOptions options, string folderId, out FolderProperty[] properties)
		{
			properties = new FolderProperty[] { Call<FolderProperty>(Open(info, options, "GET", Path(info, "property", "id", folderId), false)) };
		}

		/// <summary>
		/// Uploads a local file into a folder; a taken name gets local.mark and a number of local.place digits.
		/// </summary>
		public void UploadFile(CheckInfo info, CommunicationOptions options, string folderId, FileProperty local, string path, bool deleteSource, out string uri)
		{
			IProgressEvent progress = progressEvent;
			string name = FileName(string.IsNullOrEmpty(local.name) ? path : local.name);
			HttpWebRequest request = Open(info, options, "PUT", Path(info, "upload",
				"folder", folderId, "name", name, "mark", local.mark, "place", local.place), false);
			using (FileStream file = File.OpenRead(path))
			{
				request.ContentLength = file.Length;
				request.AllowWriteStreamBuffering = false;
				JObject result = Call<JObject>(request, delegate
				{
					using (Stream body = request.GetRequestStream())
					{
						Copy(request, file, body, progress);
					}
				}, false);
				uri = (string)result["id"];
			}
			if (deleteSource)
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Downloads a file to localPath; with deleteSource the file is then removed from the server.
		/// </summary>
		public void DownloadFile(CheckInfo info, CommunicationOptions options, string fileId, string localPath, bool deleteSource, out string newFileName)
		{
			IProgressEvent progress = progressEvent;
			HttpWebRequest request = Open(info, options, "GET", Path(info, "download", "id", fileId), false);
			try
			{
				Run(request, null, delegate(Stream body)
				{
					using (FileStream file = File.Create(localPath))
					{
						Copy(request, body, file, progress);
					}
				}, false);
			}
			catch (COMException)
			{
				if (File.Exists(localPath))
				{
					File.Delete(localPath);
				}
				throw;
			}
			newFileName = FileName(localPath);
			if (deleteSource)
			{
				Call<JObject>(Open(info, options, "POST", Path(info, "delete", "id", fileId), false));
			}
		}

		public void MoveObject(CheckInfo info, CommunicationOptions options, string objectId, string folderId)
		{
			Call<JObject>(Open(info, options, "POST", Path(info, "move", "id", objectId, "to", folderId), false));
		}

		public void CreateFolder(CheckInfo info, CommunicationOptions options, string parentId, string name, out string folderId)
		{
			JObject result = Call<JObject>(Open(info, options, "POST", Path(info, "createFolder", "parent", parentId, "name", name), false));
			folderId = (string)result["id"];
		}

		public void LockFile(CheckInfo info, CommunicationOptions options, string fileId)
		{
			Call<JObject>(Open(info, options, "POST", Path(info, "lock", "id", fileId), false));
		}

		public void UnLockFile(CheckInfo info, CommunicationOptions options, string fileId)
		{
			Call<JObject>(Open(info, options, "POST", Path(info, "unlock", "id", fileId), false));
		}

		/// <summary>
		/// Thumbnail of a file as a GDI bitmap handle.
		/// </summary>
		public void GetThumbnail(CheckInfo info, CommunicationOptions options, string fileId, string imageType, out IntPtr hBitmap)
		{
			hBitmap = GetImage(Open(info, options, "GET", Path(info, "image", "id", fileId, "kind", "thumbnail", "page", "1"), false));
		}

		/// <summary>
		/// Preview of one page of a file as a GDI bitmap handle.
		/// </summary>
		public void GetPreviewImage(CheckInfo info, CommunicationOptions options, string fileId, string imageType, int page, out IntPtr hBitmap)
		{
			hBitmap = GetImage(Open(info, options, "GET", Path(info, "image", "id", fileId, "kind", "preview", "page", page.ToString()), false));
		}

		#region HTTP

		private static string SessionKey(CheckInfo info)
		{
			return info.baseUrl + "|" + info.cabinetId + "|" + info.userName;
		}

		private static string FileName(string path)
		{
			return path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
		}

		/// <summary>
		/// "/wf/{cabinet}/{operation}?name=value&amp;..." from name/value pairs.
		/// </summary>
		private static string Path(CheckInfo info, string operation, params string[] query)
		{
			StringBuilder path = new StringBuilder("/wf/").Append(Uri.EscapeDataString(info.cabinetId ?? string.Empty)).Append('/').Append(operation);
			for (int i = 0; query != null && i < query.Length; i += 2)
			{
				path.Append(i == 0 ? '?' : '&').Append(query[i]).Append('=').Append(Uri.EscapeDataString(query[i + 1] ?? string.Empty));
			}
			return path.ToString();
		}

		private HttpWebRequest Open(CheckInfo info, CommunicationOptions options, string method, string path, bool signIn)
		{
			HttpWebRequest request;
			try
			{
				request = (HttpWebRequest)WebRequest.Create((info.baseUrl ?? string.Empty).TrimEnd('/') + path);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.Message, E_NETWORK_ACCESS_DENIED);
			}
			request.Method = method;
			if (method == "POST")
			{
				request.ContentLength = 0;
			}
			request.UserAgent = options.userAgent;
			int timeout = signIn ? options.loginTimeOut : options.operationTimeOut;
			request.Timeout = request.ReadWriteTimeout = timeout > 0 ? timeout : 100000;
			request.Proxy = null;
			if (options.proxyUseFlag)
			{
				WebProxy proxy = new WebProxy(options.Host, options.Port);
				if (!string.IsNullOrEmpty(options.userName))
				{
					proxy.Credentials = new NetworkCredential(options.userName, options.password);
				}
				request.Proxy = proxy;
			}
			if (signIn)
			{
				request.Headers[HttpRequestHeader.Authorization] = "Basic " +
					Convert.ToBase64String(Encoding.UTF8.GetBytes(info.userName + ":" + info.password));
			}
			else
			{
				string token;
				lock (sessions)
				{
					if (!sessions.TryGetValue(SessionKey(info), out token))
					{
						throw new COMException("Not signed in to the cabinet.", E_WEBAPI_INVALID_SESSION);
					}
				}
				request.Headers["X-WF-Session"] = token;
			}
			return request;
		}

		private T Call<T>(HttpWebRequest request)
		{
			return Call<T>(request, null, true);
		}

		private T Call<T>(HttpWebRequest request, Action send, bool cancelable)
		{
			T result = default(T);
			Run(request, send, delegate(Stream body)
			{
				using (StreamReader reader = new StreamReader(body, Encoding.UTF8))
				{
					result = JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
				}
			}, cancelable);
			return result;
		}

		/// <summary>
		/// Sends a request and reads its answer; failures become COMExceptions.
		/// </summary>
		private void Run(HttpWebRequest request, Action send, Action<Stream> receive, bool cancelable)
		{
			if (cancelable)
			{
				lock (running)
				{
					running.Add(request);
				}
			}
			try
			{
				if (send != null)
				{
					send();
				}
				using (WebResponse response = request.GetResponse())
				using (Stream body = response.GetResponseStream())
				{
					receive(body);
				}
			}
			catch (WebException ex)
			{
				throw ToComException(ex);
			}
			catch (IOException ex)
			{
				throw new COMException(ex.Message, E_NETWORK_ACCESS_DENIED);
			}
			finally
			{
				lock (running)
				{
					running.Remove(request);
				}
			}
		}

		private static COMException ToComException(WebException ex)
		{
			switch (ex.Status)
			{
				case WebExceptionStatus.RequestCanceled:
					return new COMException("The operation was canceled.", E_CANCELED);
				case WebExceptionStatus.Timeout:
					return new COMException("The server did not answer in time.", E_TIMEOUT);
				case WebExceptionStatus.ProtocolError:
					try
					{
						using (Stream body = ex.Response.GetResponseStream())
						using (StreamReader reader = new StreamReader(body, Encoding.UTF8))
						{
							JObject error = JObject.Parse(reader.ReadToEnd());
							return new COMException((string)error["message"], (int)error["error"]);
						}
					}
					catch (Exception)
					{
						return new COMException(ex.Message, E_WEBAPI_UNKNOWN);
					}
				default:
					return new COMException(ex.Message, E_NETWORK_ACCESS_DENIED);
			}
		}

		/// <summary>
		/// Copies a transfer in blocks, reporting the bytes so far; stops with ERROR_CANCELLED when asked.
		/// </summary>
		private static void Copy(HttpWebRequest request, Stream from, Stream to, IProgressEvent progress)
		{
			byte[] buffer = new byte[TransferBlock];
			long total = 0;
			int count;
			while ((count = from.Read(buffer, 0, buffer.Length)) > 0)
			{
				to.Write(buffer, 0, count);
				total += count;
				bool isContinue = true;
				if (progress != null)
				{
					progress.TransferFile((uint)total, ref isContinue);
				}
				if (!isContinue)
				{
					request.Abort();
					throw new COMException("The transfer was canceled.", E_CANCELED);
				}
			}
		}

		private IntPtr GetImage(HttpWebRequest request)
		{
			IntPtr handle = IntPtr.Zero;
			Run(request, null, delegate(Stream body)
			{
				MemoryStream png = new MemoryStream();
				body.CopyTo(png);
				png.Position = 0;
				using (Bitmap bitmap = new Bitmap(png))
				{
					handle = bitmap.GetHbitmap();
				}
			}, true);
			return handle;
		}

		#endregion
	}
}
