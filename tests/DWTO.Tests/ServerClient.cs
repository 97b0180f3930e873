using System.Collections.Generic;
using System.IO;
using wfolderCommunicationModel;

namespace DWTO.Tests
{
	/// <summary>A user signed in to cabinet1 of the server stand-in through its client library.</summary>
	internal class ServerClient
	{
		private readonly WFServer server = new WFServer();
		private readonly CheckInfo info;
		private readonly CommunicationOptions options = new CommunicationOptions { loginTimeOut = 10000, operationTimeOut = 10000 };

		/// <summary>The ids of the cabinet's drawers by name.</summary>
		public readonly Dictionary<string, string> Drawers = new Dictionary<string, string>();

		public ServerClient(string baseUrl, string user, string password)
		{
			info = new CheckInfo { baseUrl = baseUrl, cabinetId = "cabinet1", userName = user, password = password };
			server.Login(info, options);
			ObjectNode[] drawers;
			server.GetObjectList2(info, options, info.cabinetId, out drawers, true, false);
			foreach (ObjectNode drawer in drawers)
			{
				Drawers[drawer.name] = drawer.uri;
			}
		}

		/// <summary>Uploads a.txt from the local folder to the drawer "Drawer" and downloads it as b.txt, so the drawer's log holds an upload and a download; gives the drawer's id.</summary>
		public string UploadAndDownload(string localFolder)
		{
			string folderId = Drawers["Drawer"];
			string local = Path.Combine(localFolder, "a.txt");
			File.WriteAllText(local, "content");
			string fileId, downloaded;
			server.UploadFile(info, options, folderId, new FileProperty(), local, false, out fileId);
			server.DownloadFile(info, options, fileId, Path.Combine(localFolder, "b.txt"), false, out downloaded);
			return folderId;
		}
	}
}
