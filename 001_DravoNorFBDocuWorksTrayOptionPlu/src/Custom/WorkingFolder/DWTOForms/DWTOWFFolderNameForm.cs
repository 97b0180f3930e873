/*
 * A dialog that asks for the name of a new folder under the node selected in the address tree. The
 * caller reads FolderName after an OK result. The OK button stays usable only while the trimmed
 * text is non-empty, and AcceptButton and CancelButton map Enter and Esc to the two buttons.
 */
using System;
using System.Windows.Forms;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOForms
{
    /// <summary>
    /// 新規フォルダの名前を入力するダイアログです。
    /// </summary>
    public class DWTOWFFolderNameForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxFolderName;
        private System.Windows.Forms.Label labelLocation;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        #region コンストラクタ
        /// <summary>
        /// <see cref="DWTOWFFolderNameForm" /> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="parentNode">新規フォルダを作成する、アドレスツリーで選択中のノードです。</param>
        public DWTOWFFolderNameForm(TreeNode parentNode)
            : base()
        {
            InitializeComponent();

            // Shows where the folder is created, as the tree path of the selected node.
            this.labelLocation.Text = parentNode.FullPath;
            // OK starts disabled; only textBoxFolderName_TextChanged turns it on, after the text
            // changes to something non-blank.
            this.buttonOK.Enabled = false;
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// 入力された新規フォルダの名前を取得します。
        /// </summary>
        public string FolderName
        {
            // Leading and trailing whitespace is removed, so "  a b " yields "a b" and an
            // all-space entry yields an empty string.
            get { return this.textBoxFolderName.Text.Trim(); }
        }
        #endregion

        #region イベントの処理
        /// <summary>
        /// フォルダ名が変更されたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生元。</param>
        /// <param name="e">イベント データを格納している <see cref="EventArgs" /> 。</param>
        private void textBoxFolderName_TextChanged(object sender, EventArgs e)
        {
            // Because the check uses the trimmed FolderName, whitespace-only input has Length 0
            // and keeps OK disabled.
            this.buttonOK.Enabled = this.FolderName.Length > 0;
        }
        #endregion

        #region フォームの構成
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DWTOWFFolderNameForm));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxFolderName = new System.Windows.Forms.TextBox();
            this.labelLocation = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // textBoxFolderName
            //
            resources.ApplyResources(this.textBoxFolderName, "textBoxFolderName");
            this.textBoxFolderName.Name = "textBoxFolderName";
            this.textBoxFolderName.TextChanged += new System.EventHandler(this.textBoxFolderName_TextChanged);
            //
            // labelLocation
            //
            resources.ApplyResources(this.labelLocation, "labelLocation");
            this.labelLocation.AutoEllipsis = true;
            this.labelLocation.Name = "labelLocation";
            //
            // buttonOK
            //
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            //
            // DWTOWFFolderNameForm
            //
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelLocation);
            this.Controls.Add(this.textBoxFolderName);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DWTOWFFolderNameForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
