// Stand-in for the document server client library (wfolderCommunicationModel): the data structures,
// object kinds and callback interfaces that the tray plug-in exchanges with WFServer.
namespace wfolderCommunicationModel
{
	/// <summary>
	/// Sign-in data of one call: user, password, cabinet and server base URL.
	/// </summary>
	public struct CheckInfo
	{
		public string userName;
		public string password;
		public string cabinetId;
		public string baseUrl;
	}

	/// <summary>
	/// Connection options: timeouts (ms), log, user agent and proxy.
	/// </summary>
	public struct CommunicationOptions
	{
		public int loginTimeOut;
		public int operationTimeOut;
		public bool logFlag;
		public string logPath;
		public string userAgent;
		public bool proxyUseFlag;
		public string Host;
		public int Port;
		public string userName;
		public string password;
	}

	/// <summary>
	/// Kind of a server object (ObjectNode.objectType).
	/// </summary>
	public enum ObjectType
	{
		File = 1,
		Folder = 2,
		Drawer = 3,
		UserDrawer = 4,
		EfsmDrawer = 5
	}

	/// <summary>
	/// One child object of a cabinet, drawer or folder.
	/// </summary>
	public struct ObjectNode
	{
		public string name;
		public string uri;
		public int objectType;
		public uint fileSize;
		public string webURL;
		public bool readable;
		public bool writable;
		public int pageCount;
		public string creator;
		public string createTime;
		public string modifiedDate;
	}

	/// <summary>
	/// Properties of a file (also the local file's properties handed to UploadFile).
	/// </summary>
	public struct FileProperty
	{
		public string name;
		public string uri;
		public uint fileSize;
		public string fileType;
		public string webURL;
		public bool readable;
		public bool writable;
		public int pageCount;
		public string creator;
		public string creatorID;
		public string createTime;
		public string modifiedDate;
		public string modifiedUser;
		public string modifiedUserID;
		public string lockedById;
		public string lockedByName;
		public string mark;
		public string place;
		public string saveBehavior;
	}

	/// <summary>
	/// Properties of a folder.
	/// </summary>
	public struct FolderProperty
	{
		public string drawerID;
	}

	/// <summary>
	/// One cabinet the user may open.
	/// </summary>
	public struct CabinetItem
	{
		public string cabinetId;
		public string cabinetName;
		public string cabinetURL;
	}

	/// <summary>
	/// Progress of an upload or download: the implementer sets isContinue to false to stop the transfer.
	/// </summary>
	public interface IProgressEvent
	{
		void TransferFile(uint transferredSize, ref bool isContinue);
	}

	/// <summary>
	/// Registry root of the caller's settings.
	/// </summary>
	public interface IWorkingFolderRegister
	{
		void SetRegistryRoot(string strkey);
	}
}
