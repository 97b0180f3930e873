/*
 * Builds each working-folder dialog with minimal constructor arguments and checks that every one
 * ends up with a non-empty window title, disposing each form after its check.
 */
using System.Windows.Forms;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOForms;
using Xunit;

namespace DWTO.Tests.Forms
{
    public class FormResourcesTests
    {
        [Fact]
        public void EachForm_ConstructedUnderXvfb_TakesItsTitleFromItsResx()
        {
            TreeNode drawer = new TreeView().Nodes.Add("Cabinet").Nodes.Add("Drawer");
            Form[] forms =
            {
                new DWTOWFAddressTreeForm(null),
                new DWTOWFSettingForm(),
                new DWTOWFAuthenticationForm(),
                new DWTOWFFolderNameForm(drawer),
                new DWTOWFCancelForm(),
            };

            foreach (Form form in forms)
            {
                // The form's Name is the assertion message, so a failure says which form has no
                // title.
                Assert.False(string.IsNullOrEmpty(form.Text), form.Name);
                form.Dispose();
            }
        }
    }
}
