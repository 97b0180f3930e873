namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Register information for DocuWorks Trays Option.
    /// </summary>
    internal struct DWTORegisterInfo
    {
        /// <summary>
        /// It is the value name of the help file path.
        /// </summary>
        public const string DWTOEXT_REGNAME_HELPFILEPATH = "HelpFilePath";

        /// <summary>
        /// The registry key to use as the root of the registry information for this Plug-in.
        /// </summary>
        public static readonly string subKey = "SOFTWARE\\DRAVONOR\\DWTO\\ExtTray\\" + typeof(DWTOModule).GUID.ToString("B");

        /// <summary>
        /// The registry key to use as the root of the registry information for DocuWorks Trays Option.
        /// </summary>
        public static readonly string subKey_dwto = "SOFTWARE\\DRAVONOR\\DWTO";

        /// <summary>
        /// The key for value of  the minimum interval.
        /// </summary>
        public const string MinIntervalItem = "MinInterval";

        /// <summary>
        /// The key for value of  the autoupdate.
        /// </summary>
        public const string AutoUpdate = "AutoUpdate";

        /// <summary>
        /// The key for value of  the autoupdate interval.
        /// </summary>
        public const string AutoUpdateInterval = "Interval";

        /// <summary>
        /// The key for value of  the multifunction device.
        /// </summary>
        public const string WorkwithMultifunctionDevice = "WorkwithMultifunctionDevice";

        /// <summary>
        /// The key for value of  the ext interval.
        /// </summary>
        public const string IntervalModule = "IntervalModule";

        /// <summary>
        /// The key for value of  the tray interval.
        /// </summary>
        public const string IntervalTray = "IntervalTray";

        /// <summary>
        /// The key for value of  the max upload file size.
        /// </summary>
        public const string MaxSizeOfFileUpload = "MaxSizeOfFileUpload";

        /// <summary>
        /// The key for registry of Web API Key
        /// </summary>
        public const string WebAPIKey = @"SOFTWARE\DRAVONOR\DWTO\ExtTray\{659F9F83-0C2F-4656-B8DA-D383189E74F7}";

        /// <summary>
        /// The key for server value name.
        /// </summary>
        public const string Server = "SERVER";

        /// <summary>
        /// The key for specifies the extension of the file type to be filtered on.
        /// </summary>
        public const string ExtForThumbnailDoc = "ExtForThumbnailDoc";

        /// <summary>
        /// The key for OIC User Info.
        /// </summary>
        public const string WfsUserInfoKey = "SOFTWARE\\DRAVONOR\\DocuWorks\\Settings\\WFS";

        /// <summary>
        /// Account Information Change datetime.
        /// </summary>
        private const string FF_CHANGE_TIME = "2022/11/01 00:00:00 +09:00";

        /// <summary>
        /// Account Information Change datetime format.
        /// </summary>
        private const string FF_CHANGE_TIME_FMT = "yyyy/MM/dd HH:mm:ss zzz";

        /// <summary>
        /// Chooses the value to use depending on whether the account information change datetime has passed.
        /// </summary>
        public static string ChoiceStringFF(String urlOrKey, String urlOrKeyFF)
        {
            // The parsed moment includes its +09:00 offset, and DateTime.Now is then compared
            // against its local-time value.
            DateTime change_time = DateTime.ParseExact(FF_CHANGE_TIME, FF_CHANGE_TIME_FMT, CultureInfo.InvariantCulture);
            
            // From the switch moment onward the second argument is returned, and before it the
            // first.
            if (DateTime.Now >= change_time)
            {
                return urlOrKeyFF;
            }
            else
            {
                return urlOrKey;
            }
        }
    }
}
