namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    ///<para>Interface for receiving push notifications</para>
    /// </summary>
    [ComVisible(true),
    GuidAttribute("C657312E-94FE-4637-ABD3-C4C416C25104"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPushNotify
    {
        /// <summary>
        /// Method for transferring polling data via event object.
        /// </summary>
        /// <param name="data">pushnotifydata</param>
        void PushNotify(ref PUSHNOTIFY_DATA data);

    }
}
