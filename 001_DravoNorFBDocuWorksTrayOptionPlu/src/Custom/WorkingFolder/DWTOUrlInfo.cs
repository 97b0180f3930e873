namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    using System;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Class of URL Infomation
    /// </summary>
    public class DWTOUrlInfo
    {
        /// <summary>
        /// webserver
        /// </summary>
        private string server;

        /// <summary>
        /// Cabinet ID
        /// </summary>
        private string cabinetID;

        /// <summary>
        /// Folder ID
        /// </summary>
        private string folderID;

        /// <summary>
        /// Web address
        /// </summary>
        private string webAddress;

        /// <summary>
        /// Constructor of DWTOUrlInfo
        /// </summary>
        /// <param name="server">Server</param>
        /// <param name="cabinetID">Cabinet ID</param>
        /// <param name="folderID">Folder ID</param>
        /// <param name="webAddress">Web URL address</param>
        public DWTOUrlInfo(string server, string cabinetID, string folderID, string webAddress)
        {
            this.server = server;
            this.cabinetID = cabinetID;
            this.folderID = folderID;
            this.webAddress = webAddress;
        }

        /// <summary>
        /// Constructor of DWTOUrlInfo
        /// </summary>
        /// <param name="cabinetPath">Cabinet Path</param>
        /// <param name="folder">Folder ID</param>
        /// <param name="webAddress">Folder URL address</param>
        public DWTOUrlInfo(string cabinetPath, string folder, string webAddress)
        {
            if (cabinetPath.EndsWith("/", true, CultureInfo.InvariantCulture))
            {
                cabinetPath = cabinetPath.Substring(0, cabinetPath.Length - 1);
            }

            int pos = cabinetPath.LastIndexOf('/');
            // With no slash, or one only at index 0, the server and cabinet stay null.
            if (pos > 0)
            {
                this.server = cabinetPath.Substring(0, pos);
                this.cabinetID = cabinetPath.Substring(pos + 1);
            }

            this.folderID = folder;
            this.webAddress = webAddress;
        }

        /// <summary>
        /// Server property
        /// </summary>
        public string Server
        {
            get { return this.server; }
        }

        /// <summary>
        /// Cabinet ID property
        /// </summary>
        public string CabinetID
        {
            get { return this.cabinetID; }
        }

        /// <summary>
        /// Folder ID property
        /// </summary>
        public string FolderID
        {
            get { return this.folderID; }
        }

        /// <summary>
        /// Web address property
        /// </summary>
        public string WebAddress
        {
            get { return this.webAddress; }
        }
    }
}
