/*
 * Checks two argument and state errors of the push client, an empty polling address in Initialize
 * and Open called before Initialize; each surfaces as a COM error whose code comes from the
 * client-error table.
 */
using System.Runtime.InteropServices;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.WorkingFolder.PushNotifyLib.Common;
using Xunit;

namespace DWTO.Tests.PushNotifyLib
{
    public class PushNotifyClientTests
    {
        [Fact]
        public void Initialize_EmptyPollingAddress_FailsWithInvalidParamPath()
        {
            PushNotifyClient4Net client = new PushNotifyClient4Net();

            COMException e = Assert.Throws<COMException>(() => client.Initialize(string.Empty, new LogInfo(), new ProxyInfo()));

            Assert.Equal(Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.INVALID_PARAM_PATH], e.ErrorCode);
        }

        [Fact]
        public void Open_BeforeInitialize_FailsWithOpenMultiple()
        {
            PushNotifyClient4Net client = new PushNotifyClient4Net();

            // Open on a client never initialized reports the open-multiple code, not a separate
            // not-initialized one.
            COMException e = Assert.Throws<COMException>(() => client.Open(new AuthInfo { userId = "user", password = "secret" }));

            Assert.Equal(Constant.CLIENTERROR_HRESULT_INFOS[(int)HResult_Client.OPEN_MULTIPLE], e.ErrorCode);
        }
    }
}
