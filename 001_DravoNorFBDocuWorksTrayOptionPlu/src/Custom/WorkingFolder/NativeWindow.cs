namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Native window class with window handle.
    /// </summary>
    internal class NativeWindow : IWin32Window
    {
        /// <summary>
        /// The window handle.
        /// </summary>
        private IntPtr handle;

        /// <summary>
        /// Initializes a new instance of the NativeWindow class with a window handle.
        /// </summary>
        /// <param name="pParent">The window handle.</param>
        public NativeWindow(IntPtr pParent)
        {
            // Only the raw handle is stored; the window is neither owned nor released.
            this.handle = pParent;
        }

        /// <summary>
        /// Gets the window handle.
        /// </summary>
        public IntPtr Handle
        {
            get { return this.handle; }
        }
    }
}
