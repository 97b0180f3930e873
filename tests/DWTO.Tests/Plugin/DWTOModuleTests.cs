using System.Runtime.InteropServices;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;
using Microsoft.Win32;
using Xunit;

namespace DWTO.Tests.Plugin
{
	/// <summary>Job 3: the module's capabilities and update interval come from its settings.</summary>
	public class DWTOModuleTests
	{
		private static readonly string SubKey = @"SOFTWARE\DRAVONOR\DWTO\ExtTray\" + typeof(DWTOModule).GUID.ToString("B");

		[Fact]
		public void GetCaps_ReadsCapsAndIntervalFromSettings_AndRejectsUnknownType()
		{
			using (RegistryKey machine = Registry.LocalMachine.CreateSubKey(SubKey))
			using (RegistryKey user = Registry.CurrentUser.CreateSubKey(SubKey))
			{
				machine.SetValue("IntervalModule", 1, RegistryValueKind.DWord);
				user.SetValue("Interval", 5, RegistryValueKind.DWord);
				try
				{
					var module = new DWTOModule();
					uint caps;
					module.GetCaps((uint)DWTOEXT_CAPSTYPE.DWTOEXT_CAPSTYPE_PLUGINCAPS, out caps);
					Assert.Equal((uint)DWTOEXT_PLUGIN_CAPS.DWTOEXT_CAPS_INTERVALMODULE, caps);

					uint interval;
					module.GetCaps((uint)DWTOEXT_CAPSTYPE.DWTOEXT_CAPSTYPE_INTERVALMODULE, out interval);
					Assert.Equal(300u, interval);   // minutes in the setting, seconds to the host

					uint none;
					var ex = Assert.Throws<COMException>(() => module.GetCaps((uint)DWTOEXT_CAPSTYPE.DWTOEXT_CAPSTYPE_MININTERVAL, out none));
					Assert.Equal(DWTOError.DWTO_E_NOTIMPL, ex.ErrorCode);
				}
				finally
				{
					machine.DeleteValue("IntervalModule", false);
					user.DeleteValue("Interval", false);
				}
			}
		}

		[Fact]
		public void GetCaps_WithoutIntervalSetting_UsesThreeMinutes()
		{
			using (RegistryKey user = Registry.CurrentUser.CreateSubKey(SubKey))
			{
				user.DeleteValue("Interval", false);
			}
			uint interval;
			new DWTOModule().GetCaps((uint)DWTOEXT_CAPSTYPE.DWTOEXT_CAPSTYPE_INTERVALMODULE, out interval);
			Assert.Equal(180u, interval);
		}
	}
}
