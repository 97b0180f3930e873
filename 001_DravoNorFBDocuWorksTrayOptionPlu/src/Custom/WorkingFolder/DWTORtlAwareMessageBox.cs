namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    using System.Globalization;
    using System.Windows.Forms;

    /// <summary>
    /// Messagebox that supports RTL.
    /// </summary>
    public static class DWTORtlAwareMessageBox
    {
        /// <summary>
        /// Shows a message box with the specified text, caption, buttons, icon, default button, and options.
        /// </summary>
        /// <param name="text">The text to display in the message box.</param>
        /// <param name="caption">The text to display in the title bar of the message box.</param>
        /// <param name="buttons">One of the MessageBoxButtons values that specifies which buttons to display in the message box.</param>
        /// <param name="icon">One of the MessageBoxIcon values that specifies which icon to display in the message box.</param>
        /// <param name="defaultButton">One of the MessageBoxDefaultButton values that specifies the default button for the message box.</param>
        /// <param name="options">One of the MessageBoxOptions values that specifies which display and association options will be used for the message box. You may pass in 0 if you wish to use the defaults.</param>
        /// <returns>A DialogResult value that specifies which button was clicked by the user.</returns>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
        {
            // Right-to-left UI cultures get right alignment and RTL reading added on top of the
            // caller's options.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                options |= MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }

            return MessageBox.Show(text, caption, buttons, icon, defaultButton, options);
        }
    }
}
