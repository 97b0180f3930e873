/*
 * Drives the plug-in's dialogs from test threads against the document server fixture. Each test
 * opens a form through the shared module or a controller, finds it among Application.OpenForms,
 * sets controls and clicks buttons on the form's own thread through Invoke or BeginInvoke, then
 * checks the registry, the server store or the persisted tray data. The class is also the module's
 * file-operation utility, registered on the one static module that every test uses. Every wait
 * polls in 100 ms steps for at most 200 tries.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder;
using DWTO.Tests.Tray;
using DWTOServer;
using Microsoft.Win32;
using wfolderCommunicationModel;
using Xunit;

namespace DWTO.Tests.Forms
{
	/// <summary>Jobs 4 and 5 under Xvfb: the create wizard and the settings dialog, driven from the test; and the cancel dialog of a running operation.</summary>
	public class DialogJobsTests : IClassFixture<GServer>, IDWTOFileOperation
	{
		private readonly GServer server;
		/// <summary>One module, as in the host: a finalized module signs out of every cabinet.</summary>
		private static readonly DWTOModule module = new DWTOModule();

		/// <summary>
		/// xUnit makes a new instance for each test, and each instance registers itself again on
		/// the shared module.
		/// </summary>
		public DialogJobsTests(GServer server)
		{
			this.server = server;
			((IDWTOExtModuleCaps)module).SetUtil((uint)DWTO_UTILTYPE.DWTO_UTIL_FILEOPERATION, this);
		}

		/// <summary>
		/// Fixed answers for the module: branch number 3 with separator "_", and a unique name
		/// equal to the name asked about.
		/// </summary>
		public void GetBranchNumber(out uint pNumber, out string pSeparator) { pNumber = 3; pSeparator = "_"; }
		public void GetUniqFileName(string fileName, out string pUniqFileName) { pUniqFileName = fileName; }

		/// <summary>Waits up to 20 s for the condition, asked on the form's thread.</summary>
		private static void WaitUntil(Form form, Func<bool> condition)
		{
			// Invoke runs the condition on the form's thread and blocks until its bool comes back;
			// after 200 false answers the loop just ends without throwing, so a timeout shows only
			// in the asserts that follow.
			for (int i = 0; i < 200 && !(bool)form.Invoke(condition); i++)
			{
				Thread.Sleep(100);
			}
		}

		/// <summary>The first shown form that matches, waiting up to 20 s.</summary>
		private static Form WaitForForm(Func<Form, bool> match)
		{
			for (int i = 0; i < 200; i++)
			{
				try
				{
					// ToArray copies the open-form list before the search, and only visible forms
					// match; a form opening or closing while the list is read throws
					// InvalidOperationException, which is caught and tried again after the sleep.
					Form form = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.Visible && match(f));
					if (form != null)
					{
						return form;
					}
				}
				catch (InvalidOperationException)
				{
					// the list changed while it was read
				}
				Thread.Sleep(100);
			}
			throw new TimeoutException("no form");
		}

		private static T Find<T>(Form form, string name) where T : Control
		{
			// Searches nested controls too; a name that is not found throws
			// IndexOutOfRangeException instead of giving null.
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>Runs on the form's own thread and waits for it to return.</summary>
		private static void OnFormThread(Form form, Action action)
		{
			form.Invoke(action);
		}

		[Fact]
		public void SettingsDialog_SignOutSignsOut_AndReadOnlyWithOKStoresTheOpenModeThatOpenReads()
		{
			// Creates the key the open mode is read back from at the end; CreateSubKey leaves a
			// key that already exists as it is.
			Registry.CurrentUser.CreateSubKey(DWTOFile.OpenFileRegisterInfo.ASSIGN_APPKEYROOT).Close();
			DWTOWebAPIOperation.AuthInfo = new CheckInfo { baseUrl = server.Host.BaseUrl, userName = "gil", password = "pw", cabinetId = string.Empty };
			DWTOWebAPIOperation.UserIsCredible = true;
			// Signs in to cabinet1 directly, so the dialog opens signed in and its sign-out button
			// has a session to end.
			Assert.Equal(0, new DWTOWebAPIOperation_Login(new DWTOUrlInfo(server.Host.BaseUrl, "cabinet1", string.Empty, string.Empty)).Run());

			module.DoMenu(IntPtr.Zero);
			Form settings = WaitForForm(f => f.Name == "DWTOWFSettingForm");
			// BeginInvoke queues the click without waiting, so the test thread stays free to find
			// and answer the confirmation that follows.
			settings.BeginInvoke((Action)(() => Find<Button>(settings, "buttonLogout").PerformClick()));
			Form confirm = WaitForForm(f => f != settings && f.Controls.OfType<Button>().Any(b => b.Text.Contains("Yes")));
			OnFormThread(confirm, () => confirm.Controls.OfType<Button>().First(b => b.Text.Contains("Yes")).PerformClick());
			// The sign-in button coming back enabled marks the sign-out as finished before
			// read-only is chosen and OK pressed.
			WaitUntil(settings, () => Find<Button>(settings, "buttonLogin").Enabled);
			OnFormThread(settings, () =>
			{
				Find<RadioButton>(settings, "radioButtonReadOnlyOpen").Checked = true;
				Find<Button>(settings, "buttonOK").PerformClick();
			});

			Assert.False(DWTOWebAPIOperation.UserIsCredible);
			Assert.DoesNotContain("cabinet1", DWTOWebAPIOperation.LoginedCabinetList);
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DWTOFile.OpenFileRegisterInfo.ASSIGN_APPKEYROOT))
			{
				Assert.Equal(DWTOFile.OpenFileRegisterInfo.READONLY_VALUE, key.GetValue(DWTOFile.OpenFileRegisterInfo.OPENFILEMODE_KEY));
			}
		}

		[Fact]
		public void CancelDialog_CloseAfterTheDialogEnded_Returns()
		{
			var controller = new DWTOCancelFormController();
			controller.ShowCancelForm();
			Form dialog = WaitForForm(f => f.Name == "DWTOWFCancelForm");
			controller.CloseCancelForm();
			for (int i = 0; i < 200 && !dialog.IsDisposed; i++)
			{
				Thread.Sleep(100);
			}

			// The second close runs on a pool thread, so if it does not return, the test fails on
			// the 10 s wait instead of hanging.
			Task again = Task.Run(() => controller.CloseCancelForm());

			Assert.True(again.Wait(TimeSpan.FromSeconds(10)));
			Assert.False(controller.IsCancel);
			controller.Dispose();
		}

		[Fact]
		public void CreateWizard_SignInNewFolderAndOK_StoresTheFolderInThePersistedData()
		{
			// Empty credentials with UserIsCredible false and the sign-in form not hidden lead the
			// wizard to the sign-in form filled in below.
			DWTOWebAPIOperation.AuthInfo = new CheckInfo { baseUrl = server.Host.BaseUrl, userName = string.Empty, password = string.Empty, cabinetId = string.Empty };
			DWTOWebAPIOperation.UserIsCredible = false;
			DWTOWebAPIOperation.IsHideAuthenticationForm = false;
			var data = new PersistData();
			string address = null;
			Exception failure = null;
			// SelectTray blocks until the wizard ends, so it runs on its own thread; any exception
			// is kept in failure and checked after the join.
			var wizard = new Thread(() =>
			{
				try
				{
					module.SelectTray(IntPtr.Zero, data, out address);
				}
				catch (Exception ex)
				{
					failure = ex;
				}
			});
			wizard.Start();

			Form signIn = WaitForForm(f => f.Name == "DWTOWFAuthenticationForm");
			OnFormThread(signIn, () =>
			{
				Find<TextBox>(signIn, "textBoxUserID").Text = "gil";
				Find<TextBox>(signIn, "textBoxPassword").Text = "pw";
				Find<Button>(signIn, "buttonOK").PerformClick();
			});
			Form tree = WaitForForm(f => f.Name == "DWTOWFAddressTreeForm");
			TreeView addressTree = Find<TreeView>(tree, "addressTree");
			TreeNode drawer = null;
			OnFormThread(tree, () =>
			{
				// The first cabinet under the root node is expanded before its children are
				// searched for Drawer.
				TreeNode cabinet = addressTree.Nodes[0].Nodes[0];
				cabinet.Expand();
				drawer = cabinet.Nodes.Cast<TreeNode>().First(n => n.Text == "Drawer");
				addressTree.SelectedNode = drawer;
			});
			tree.BeginInvoke((Action)(() => Find<Button>(tree, "newFolderButton").PerformClick()));
			Form folderName = WaitForForm(f => f.Name == "DWTOWFFolderNameForm");
			OnFormThread(folderName, () =>
			{
				Find<TextBox>(folderName, "textBoxFolderName").Text = "Wizard";
				Find<Button>(folderName, "buttonOK").PerformClick();
			});
			// Waits for a Wizard node under the drawer whose Name is not empty, not only one with
			// the right text.
			WaitUntil(tree, () => drawer.Nodes.Cast<TreeNode>().Any(n => n.Text == "Wizard" && n.Name.Length > 0));
			OnFormThread(tree, () =>
			{
				addressTree.SelectedNode = drawer.Nodes.Cast<TreeNode>().First(n => n.Text == "Wizard");
				Find<Button>(tree, "okButton").PerformClick();
			});
			Assert.True(wizard.Join(20000));

			Assert.Null(failure);
			// Finds the new folder in the server store: Drawer among cabinet1's children for gil,
			// then Wizard among Drawer's children.
			StoreObject drawerObject = server.Host.Store.Children("gil", "cabinet1", true, false).Single(o => o.Name == "Drawer");
			StoreObject folder = server.Host.Store.Children("gil", drawerObject.Id, true, false).Single(o => o.Name == "Wizard");
			uint count;
			data.GetDataCount(out count);
			string[] names = new string[count];
			object[] values = new object[count];
			for (uint i = 0; i < count; i++)
			{
				data.GetData(i, out names[i], out values[i]);
			}
			// The persisted data must hold exactly these four names in this order, with the server
			// URL, cabinet, the new folder's id and the address SelectTray gave.
			Assert.Equal(new[] { "ServerURL", "CabinetID", "FolderID", "TRAY_REAL_ADDRESS" }, names);
			Assert.Equal(new object[] { server.Host.BaseUrl, "cabinet1", folder.Id, address }, values);
			// The address must contain the part of the folder id after its last ':'; for an id
			// "a:b:7" that is "7".
			Assert.Contains(folder.Id.Substring(folder.Id.LastIndexOf(':') + 1), address);
		}
	}
}
