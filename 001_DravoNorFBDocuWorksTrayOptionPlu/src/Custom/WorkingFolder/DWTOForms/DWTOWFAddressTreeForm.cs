/*
 * A modal dialog in which the user picks a destination folder from a tree of cabinets, drawers and
 * folders that loads on demand, and can create new folders in it. The caller fills the tree with
 * FillTree, which hangs the given nodes under one root node. Expanding a node runs
 * addressTree_BeforeExpand, which fetches the node's children through a web API operation with
 * authentication. Selecting a node records it and sets which buttons are enabled from the kind
 * tags in its Name. The same Name carries the keys that GetObjectID, GetCabinetPath and GetUrlInfo
 * split apart to build the location returned by UrlInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOResources;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.CommonResources;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOForms
{
    /// <summary>
    /// アドレスツリーダイアログです。
    /// </summary>
    public class DWTOWFAddressTreeForm : Form
    {
        /// <summary>
        /// ユーザがログインをキャンセルしたときの結果コードです。
        /// </summary>
        private const int LoginUserCancelError = DWTOError.DWTO_E_CANCELED;

        /// <summary>
        /// オブジェクト一覧の取得が許可されなかったときの結果コードです。
        /// </summary>
        private const int FilePermissionError = -2147024664;

        /// <summary>
        /// Icons keyed by node-kind tags such as "&lt;Cabinet&gt;"; a node shows the icon whose key
        /// matches its image key, as the root node does with "&lt;Root&gt;".
        /// </summary>
        private ImageList iconList;
        /// <summary>
        /// Used only to read the branch number and separator that go into a folder-creation
        /// request.
        /// </summary>
        private IDWTOFileOperation fileOperation;
        /// <summary>
        /// True while the folder-name dialog is open, so that addressTree_LostFocus does not pull
        /// focus back from that dialog.
        /// </summary>
        private bool isGetFolderName;
        /// <summary>
        /// Set after a folder is created so that the next BeforeExpand reloads the node's children
        /// even though the node already has some.
        /// </summary>
        private bool isCreateFolder;

        /// <summary>
        /// The node last selected; Mono's TreeView forgets its selection once the dialog's window is gone.
        /// </summary>
        private TreeNode selectedNode;

        /// <summary>
        /// Assigned in the constructor rather than in InitializeComponent; Dispose releases
        /// whatever it holds.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TreeView addressTree;
        private System.Windows.Forms.Button newFolderButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;

        #region コンストラクタ
        /// <summary>
        /// <see cref="DWTOWFAddressTreeForm" /> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="fileOperation">ドラッグ・アンド・ドロップ、コピー操作のファイル。</param>
        public DWTOWFAddressTreeForm(IDWTOFileOperation fileOperation)
            : base()
        {
            // Must come first, because addressTree and the buttons are created here and the event
            // handlers are wired here.
            InitializeComponent();
            this.fileOperation = fileOperation;

            // The list goes into components, so Dispose releases it with the form.
            this.components = new System.ComponentModel.Container();
            iconList = new ImageList(this.components);
            // Matches the icon colour depth to the desktop's colour depth.
            iconList.ColorDepth = NativeMethods.DesktopColorDepth;
            iconList.Images.Add("<Root>", DWTOWFResource.wfroot);
            iconList.Images.Add("<Cabinet>", DWTOWFResource.cabinet);
            iconList.Images.Add("<Drawer>", DWTOWFResource.drawer);
            iconList.Images.Add("<UserDrawer>", DWTOWFResource.userdrawer);
            iconList.Images.Add("<ReadonlyDrawer>", DWTOWFResource.readonlydrawer);
            iconList.Images.Add("<Folder>", DWTOWFResource.folder_c);
            iconList.Images.Add("<EfsmDrawer>", DWTOWFResource.efsmdrawer);

            // Nodes that name one of the keys above as their image key show that icon.
            this.addressTree.ImageList = iconList;
        }
        #endregion

        #region メソッド/アドレスツリーダイアログ
        /// <summary>
        /// ダイアログのアドレスツリーを作成します。
        /// </summary>
        /// <param name="nodeArray">使用するノード コレクションです。</param>
        public void FillTree(TreeNode[] nodeArray)
        {
            // BeginUpdate stops the tree from repainting while it is rebuilt.
            this.addressTree.UseWaitCursor = true;
            this.addressTree.BeginUpdate();
            // Each call replaces the whole tree, including any children loaded or created earlier.
            this.addressTree.Nodes.Clear();

            // Arguments are index, key, text, image key and selected image key; the "<Root>" key
            // makes AfterSelect disable both buttons and makes BeforeExpand skip loading for this
            // node.
            TreeNode nodeRoot = addressTree.Nodes.Insert(0, "<Root>", DWTOWFResource.PluginName, "<Root>", "<Root>");
            nodeRoot.Nodes.AddRange(nodeArray);
            // The root is named "<Root>", so this expansion does not start a fetch.
            nodeRoot.Expand();

            // Raises AfterSelect, which stores the root in selectedNode and disables OK and New
            // Folder until a folder or drawer is chosen.
            this.addressTree.SelectedNode = nodeRoot;

            this.addressTree.EndUpdate();
            this.addressTree.UseWaitCursor = false;
        }

        /// <summary>
        /// 新規フォルダの作成を行います。
        /// </summary>
        /// <param name="sender">イベントの変化源。</param>
        /// <param name="e">イベント関連オブジェクト。</param>
        private void newFolderButton_Click(object sender, EventArgs e)
        {
            uint branchNumber = 0;
            string branchSeparator = string.Empty;
            // Both values are passed unchanged to the folder-creation operation.
            this.fileOperation.GetBranchNumber(out branchNumber, out branchSeparator);

            string name = string.Empty;

            // Set before the name dialog opens and cleared on both exits below.
            this.isGetFolderName = true;

            if (GetFolderName(out name) == false)
            {
                this.isGetFolderName = false;

                return;
            }

            this.isGetFolderName = false;

            // UrlInfo is built from selectedNode, so the new folder is created under the node that
            // is selected now.
            DWTOWebAPIOperation_CreateFolder operation = new DWTOWebAPIOperation_CreateFolder(this.UrlInfo, name, branchSeparator, branchNumber);

            DWTOWebAPIOperation.IsHideLoginCb = false;
            int errorCode = DWTOWebAPIOperation.StartOperationWithAuth(operation, this.Handle);
            // S_OK and the login-cancel code both go on to add the node; any other result leaves
            // the tree unchanged.
            if (errorCode != DWTOCommon.S_OK
                && errorCode != LoginUserCancelError
                )
            {
                return;
            }

            //ツリーに新しくキャッシュへ作成したフォルダを追加する
            TreeNode node = this.addressTree.SelectedNode;
            // The local node has the name as its text and an empty key; it stands in only until
            // the reload below.
            node.Nodes.Add(name);
            // Collapse then Expand makes BeforeExpand run again even if the node was already open,
            // and the flag makes it clear the children and fetch them from the server.
            this.isCreateFolder = true;
            node.Collapse();
            node.Expand();
            this.addressTree.SelectedNode = node;
        }

        /// <summary>
        /// 新規フォルダの名前を取得します。
        /// </summary>
        /// <param name="name">新規フォルダの名前です。</param>
        /// <returns>true ならば 新規フォルダ名取得成功。</returns>
        private bool GetFolderName(out string name)
        {
            name = string.Empty;
            // The dialog receives the currently selected node, which is the parent of the new
            // folder.
            using (DWTOWFFolderNameForm dialog = new DWTOWFFolderNameForm(this.addressTree.SelectedNode))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    name = dialog.FolderName;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// アドレスツリーから離れた場合に発生します。
        /// </summary>
        /// <param name="sender">イベントの変化源。</param>
        /// <param name="e">イベント関連オブジェクト。</param>
        private void addressTree_LostFocus(object sender, EventArgs e)
        {
            // Whenever the tree loses focus, focus goes back to the tree and the form is
            // activated, except while the folder-name dialog is open.
            if (false == this.isGetFolderName)
            {
                this.addressTree.Focus();
                this.Activate();
            }
        }

        /// <summary>
        /// アドレスツリーのノードが選択される直後に発生します。
        /// </summary>
        /// <param name="sender">イベントを生成したオブジェクト。</param>
        /// <param name="e"><see cref="TreeViewEventArgs" /> クラスのインスタンスです。</param>
        private void addressTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.selectedNode = e.Node;
            // The cabinet and root checks come first, so a name that also contains a drawer tag is
            // still treated as a cabinet. Cabinets and the root can be neither chosen nor given
            // new folders.
            if (e.Node.Name.Contains("<Cabinet>") == true
                || e.Node.Name.Contains("<Root>") == true)
            {
                this.okButton.Enabled = false;
                this.newFolderButton.Enabled = false;
            }
            else if (e.Node.Name.Contains("<Drawer>") == true
                     //管理者引き出し、ユーザ引き出し、共有読取専用引き出し許可する
                     || e.Node.Name.Contains("<UserDrawer>") == true
                     || e.Node.Name.Contains("<ReadonlyDrawer>") == true
                     || e.Node.Name.Contains("<EfsmDrawer>") == true
                )
            {
                // Drawers can hold new folders but cannot be chosen as the destination.
                this.okButton.Enabled = false;
                this.newFolderButton.Enabled = true;

                // The "<ReadOnly>" tag in a name turns off folder creation for drawers and for
                // folders alike.
                if (e.Node.Name.Contains("<ReadOnly>") == true)
                {
                    this.newFolderButton.Enabled = false;
                }
            }
            else
            {
                // Every other node, which means a folder, can be chosen with OK.
                this.okButton.Enabled = true;
                this.newFolderButton.Enabled = true;

                if (e.Node.Name.Contains("<ReadOnly>") == true)
                {
                    this.newFolderButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// アドレスツリーのノードが展開される前に発生します。
        /// </summary>
        /// <param name="sender">イベントを生成したオブジェクト。</param>
        /// <param name="e">イベントに関連のあるオブジェクト。</param>
        private void addressTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // A node whose earlier load failed holds only a "<Nothing>" child. Removing it first
            // leaves the node empty, so the check below does not treat it as loaded and the fetch
            // is tried again.
            RemoveNothingKeyNodes(e.Node);
            
            // If we should avoid expanding, we're done.
            if (e.Node.Name.Contains("<Nothing>") == true
                || e.Node.Name.Contains("<Root>") == true
                || (e.Node.Nodes.Count > 0 && false == this.isCreateFolder))
            {
                return;
            }

            this.isCreateFolder = false;
            e.Node.Nodes.Clear();

            // The object ID and location both come from the keys in the expanded node's Name.
            DWTOWebAPIOperation_GetObjectList operation = new DWTOWebAPIOperation_GetObjectList(GetUrlInfo(e.Node), GetObjectID(e.Node.Name));

            DWTOWebAPIOperation.IsHideLoginCb = false;
            int errorCode = DWTOWebAPIOperation.StartOperationWithAuth(operation, this.Handle);
            
            if (errorCode == DWTOCommon.S_OK)
            {
                e.Node.Nodes.AddRange(operation.GetObjectNodes());
            }
            else
            {
                // A failed load cancels the expansion. Any error except a permission error adds an
                // empty "<Nothing>" child, so the node can still be expanded and the load retried.
                // After a permission error the node is left with no children.
                e.Cancel = true;
                if (errorCode != FilePermissionError)
                {
                    e.Node.Nodes.Add("<Nothing>", string.Empty);
                }
            }
        }

        /// <summary>
        /// ノードから不要なnode削除処理を行います。
        /// </summary>
        /// <param name="parentNode"></param>
        private static void RemoveNothingKeyNodes(TreeNode parentNode)
        {
            // With searchAllChildren set to false, only direct children are matched. The matches
            // are collected first, so nodes are not removed from the collection while it is being
            // searched.
            System.Windows.Forms.TreeNode[] nothingNodes = parentNode.Nodes.Find("<Nothing>", false);
            foreach (System.Windows.Forms.TreeNode node in nothingNodes)
            {
                parentNode.Nodes.Remove(node);
            }
        }
        
        /// <summary>
        /// オブジェクトのカラムからIDを取り出します。
        /// </summary>
        /// <param name="objectKey">オブジェクトのカラムです。</param>
        /// <returns>カラムから取り出したオブジェクトののIDです。</returns>
        private static string GetObjectID(string objectKey)
        {
            // Takes the field at IndexID, splits it on SecondSeparator and returns the trimmed
            // second part. If that field contains no SecondSeparator, the [1] index throws.
            return objectKey.Split(new char[] { DWTOTreeNodeKey.FirstSeparator })[DWTOTreeNodeKey.IndexID].Split(new char[] { DWTOTreeNodeKey.SecondSeparator })[1].Trim();
        }

        /// <summary>
        /// ノードからキャビネットのパスを取り出します。
        /// </summary>
        /// <param name="node">ノードです。</param>
        /// <returns>キャビネットのパスです。</returns>
        private static string GetCabinetPath(TreeNode node)
        {
            // Walks up until the node is at level 1, the first level below the root, so every
            // folder under a cabinet resolves to that cabinet's key. A level-0 node is used as it
            // is.
            while (1 < node.Level)
            {
                node = node.Parent;
            }

            string[] cabinetKey = node.Name.Split(new char[] { DWTOTreeNodeKey.FirstSeparator });
            // IndexOf returns -1 when the separator is missing, so index becomes 0 and the whole
            // field is returned. When the separator is at position 4, the text from position 5 on
            // is returned.
            int index = cabinetKey[DWTOTreeNodeKey.IndexURL].IndexOf(DWTOTreeNodeKey.SecondSeparator) + 1;
            return cabinetKey[DWTOTreeNodeKey.IndexURL].Substring(index).Trim();
        }

        /// <summary>
        /// ノードからキャビネットの UrlInfo を取り出します。
        /// </summary>
        /// <param name="node">ノードです。</param>
        /// <returns>キャビネットの UrlInfo です。</returns>
        private static DWTOUrlInfo GetUrlInfo(TreeNode node)
        {
            string[] nodeKey = node.Name.Split(new char[] { DWTOTreeNodeKey.FirstSeparator });
            int index = nodeKey[DWTOTreeNodeKey.IndexURL].IndexOf(DWTOTreeNodeKey.SecondSeparator) + 1;
            string folderPath = nodeKey[DWTOTreeNodeKey.IndexURL].Substring(index).Trim();

            // Combines the path of the level-1 ancestor, the node's own object ID and the node's
            // own URL field.
            return new DWTOUrlInfo(GetCabinetPath(node), GetObjectID(node.Name), folderPath);
        }

        /// <summary>
        /// <see cref="DWTOUrlInfo" />のインスタンスを取得します。
        /// </summary>
        /// <value>DWTOUrlInfo のインスタンスです。</value>
        public DWTOUrlInfo UrlInfo
        {
            // Reads the stored selectedNode rather than addressTree.SelectedNode, so the value can
            // still be read after the dialog has closed.
            get { return DWTOWFAddressTreeForm.GetUrlInfo(this.selectedNode); }
        }
        #endregion

        #region フォームの構成
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            // components holds iconList, so the icons are released here.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// フォームのコントロールを初期化します。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DWTOWFAddressTreeForm));
            this.label1 = new System.Windows.Forms.Label();
            this.addressTree = new System.Windows.Forms.TreeView();
            this.newFolderButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // addressTree
            //
            this.addressTree.AccessibleDescription = null;
            this.addressTree.AccessibleName = null;
            resources.ApplyResources(this.addressTree, "addressTree");
            this.addressTree.BackgroundImage = null;
            this.addressTree.Font = null;
            this.addressTree.HideSelection = false;
            this.addressTree.Name = "addressTree";
            this.addressTree.PathSeparator = "/";
            this.addressTree.ShowRootLines = false;
            this.addressTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.addressTree_BeforeExpand);
            this.addressTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.addressTree_AfterSelect);
            this.addressTree.LostFocus += new System.EventHandler(this.addressTree_LostFocus);
            //
            // newFolderButton
            //
            this.newFolderButton.AccessibleDescription = null;
            this.newFolderButton.AccessibleName = null;
            resources.ApplyResources(this.newFolderButton, "newFolderButton");
            this.newFolderButton.BackgroundImage = null;
            this.newFolderButton.Name = "newFolderButton";
            this.newFolderButton.UseVisualStyleBackColor = true;
            this.newFolderButton.Click += new System.EventHandler(this.newFolderButton_Click);
            //
            // okButton
            //
            this.okButton.AccessibleDescription = null;
            this.okButton.AccessibleName = null;
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.BackgroundImage = null;
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            //
            // cancelButton
            //
            this.cancelButton.AccessibleDescription = null;
            this.cancelButton.AccessibleName = null;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.BackgroundImage = null;
            this.cancelButton.CausesValidation = false;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            //
            // DWTOWFAddressTreeForm
            //
            this.AcceptButton = this.okButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.newFolderButton);
            this.Controls.Add(this.addressTree);
            this.Controls.Add(this.label1);
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DWTOWFAddressTreeForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
