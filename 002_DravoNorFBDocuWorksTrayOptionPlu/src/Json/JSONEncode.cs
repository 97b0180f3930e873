namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Json
{
    using System.Runtime.InteropServices;
    using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;

    /// <summary>
    /// Swaps the JSON punctuation inside a string value for the '@' markers of Constant and back.
    /// </summary>
    [ComVisible(false)]
    public static class JSONEncode
    {
        /// <summary>
        /// Each character and its marker.
        /// </summary>
        private static readonly string[,] Markers = new string[,]
        {
            { Constant.Colon, Constant.SEMICOLON },
            { Constant.Comma, Constant.COMMA },
            { Constant.LeftBraces, Constant.LEFTBRACES },
            { Constant.RightBraces, Constant.RIGHTBRACES },
            { Constant.LeftBrackets, Constant.LEFTBRACKETS },
            { Constant.RightBrackets, Constant.RIGHTBRACKETS },
            { Constant.DoubleQuotationMarks, Constant.DOUBLEQUOTATIONMARKS }
        };

        /// <summary>
        /// Replaces the JSON punctuation of a string with its markers.
        /// </summary>
        /// <param name="str">string.</param>
        /// <returns>encoded string.</returns>
        public static string StrEncodeForDeserialize(string str)
        {
            for (int i = 0; i < Markers.GetLength(0); i++)
            {
                str = str.Replace(Markers[i, 0], Markers[i, 1]);
            }

            return str;
        }

        /// <summary>
        /// Turns the markers of a string back into JSON punctuation.
        /// </summary>
        /// <param name="str">encoded string.</param>
        /// <returns>string.</returns>
        internal static string StrDecode(string str)
        {
            for (int i = 0; i < Markers.GetLength(0); i++)
            {
                str = str.Replace(Markers[i, 1], Markers[i, 0]);
            }

            return str;
        }
    }
}
