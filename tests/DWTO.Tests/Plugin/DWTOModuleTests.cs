/*
 * Exercises the tray module's registry-driven behaviour: capability and polling-interval
 * reporting, COM registration and removal of its key, locale switching on the current thread, and
 * opening the help file. Tests write the values they rely on under machine and user keys derived
 * from the module's GUID, then delete values or restore thread cultures so settings do not leak
 * between tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;
using Microsoft.Win32;
using Xunit;

namespace DWTO.Tests.Plugin
{
	/// <summary>Jobs 1-3 and 6: registration, locale, capabilities and update interval, help.</summary>
	public class DWTOModuleTests
	{
		/// <summary>
		/// The module class's GUID in braces, under the tray-extension branch; registration writes
		/// here and the GetCaps test puts its settings here.
		/// </summary>
		private static readonly string SubKey = @"SOFTWARE\DRAVONOR\DWTO\ExtTray\" + typeof(DWTOModule).GUID.ToString("B");

		[Fact]
		public void GetCaps_ReadsCapsAndIntervalFromSettings_AndRejectsUnknownType()
		{
			using (RegistryKey machine = Registry.LocalMachine.CreateSubKey(SubKey))
			using (RegistryKey user = Registry.CurrentUser.CreateSubKey(SubKey))
			{
				// The machine-level value turns on the interval-module capability; the user-level
				// value is the interval in minutes.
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
					// A capability type the module does not answer, such as the minimum interval,
					// raises the not-implemented code.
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
				// Removing the user value forces the default path: 180 seconds, that is three
				// minutes of sixty seconds.
				user.DeleteValue("Interval", false);
			}
			uint interval;
			new DWTOModule().GetCaps((uint)DWTOEXT_CAPSTYPE.DWTOEXT_CAPSTYPE_INTERVALMODULE, out interval);
			Assert.Equal(180u, interval);
		}

		/// <summary>Calls the [ComRegisterFunction] or [ComUnregisterFunction] of DWTOModule, as regasm does.</summary>
		private static void Registration(Type attribute)
		{
			// Only static non-public methods are searched, so a hook declared public or as an
			// instance method would not be found.
			foreach (MethodInfo method in typeof(DWTOModule).GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
			{
				if (method.IsDefined(attribute, false))
				{
					method.Invoke(null, new object[] { typeof(DWTOModule) });
				}
			}
		}

		[Fact]
		public void Register_WritesPathNameVersionAndDisable_AndUnregisterRemovesTheKey()
		{
			Registration(typeof(ComRegisterFunctionAttribute));
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SubKey))
			{
				Assert.Equal(typeof(DWTOModule).Assembly.Location, key.GetValue(null));
				Assert.False(string.IsNullOrEmpty((string)key.GetValue("ModuleName")));
				Assert.Equal("2.3.1", key.GetValue("Version"));
				Assert.Equal(0, key.GetValue("Disable"));
			}

			Registration(typeof(ComUnregisterFunctionAttribute));

			Assert.Null(Registry.LocalMachine.OpenSubKey(SubKey));
		}

		[Fact]
		public void SetLocale_MatchesIgnoringCase_MapsZhChtToZhHK_AndFallsBackToEnglish()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture, uiCulture = Thread.CurrentThread.CurrentUICulture;
			var module = new DWTOModule();
			try
			{
				module.SetLocale("ja-jp");
				Assert.Equal("ja-JP", Thread.CurrentThread.CurrentUICulture.Name);
				// zh-CHT is mapped to Hong Kong Chinese for the format culture, the UI culture and
				// the module's static locale language alike.
				module.SetLocale("zh-CHT");
				Assert.Equal(new[] { "zh-HK", "zh-HK", "zh-HK" }, new[] { Thread.CurrentThread.CurrentCulture.Name, Thread.CurrentThread.CurrentUICulture.Name, DWTOModule.LocaleLanguage });
				// An unsupported locale falls back to US English for the UI culture and locale
				// language, while the tray language keeps the requested name.
				module.SetLocale("fr-FR");
				Assert.Equal(new[] { "en-US", "en-US" }, new[] { Thread.CurrentThread.CurrentUICulture.Name, DWTOModule.LocaleLanguage });
				Assert.Equal("fr-FR", DWTOModule.TrayLanguage);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
				Thread.CurrentThread.CurrentUICulture = uiCulture;
			}
		}

		[Fact]
		public void ShowHelp_OpensTheHelpFileOfTheSettings_AndWithoutItIsNotAccepted()
		{
			string help = Path.GetTempFileName();
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DRAVONOR\DWTO"))
			{
				key.SetValue("HelpFilePath", help);
			}
			var module = new DWTOModule();

			// With the help file present the call returns without error; deleting the file then
			// makes the second call throw.
			module.ShowHelp(IntPtr.Zero);
			File.Delete(help);

			var ex = Assert.Throws<COMException>(() => module.ShowHelp(IntPtr.Zero));
			Assert.Equal(unchecked((int)0x80070047), ex.ErrorCode);
		}
	}
}
