/*
 * Login dialog for a server. Setting AuthInfo preloads the user name and password boxes; reading
 * it returns the stored CheckInfo with those two fields taken from the boxes' current text. Two
 * check boxes control whether the password is saved and whether the login is shown at start, and
 * the latter can be hidden. OK and Cancel close the dialog with matching DialogResult values, and
 * Enter and Escape act as those buttons.
 */
using System.Windows.Forms;
using wfolderCommunicationModel;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOForms
{
    /// <summary>
    /// サーバへのログイン情報を入力する認証ダイアログです。
    /// </summary>
    public class DWTOWFAuthenticationForm : Form
    {
        /// <summary>
        /// ダイアログに渡された認証情報です。ユーザ名とパスワード以外はそのまま返します。
        /// </summary>
        private CheckInfo authInfo;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelUserID;
        private System.Windows.Forms.TextBox textBoxUserID;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.CheckBox checkBoxSavePassword;
        private System.Windows.Forms.CheckBox checkBoxStartLogin;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        #region コンストラクタ
        /// <summary>
        /// <see cref="DWTOWFAuthenticationForm" /> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DWTOWFAuthenticationForm()
            : base()
        {
            InitializeComponent();
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// 認証情報を取得または設定します。
        /// </summary>
        /// <value>ユーザ名とパスワードは入力欄の値です。</value>
        public CheckInfo AuthInfo
        {
            get
            {
                // Every other field of the stored info comes back exactly as it was set. Only
                // userName and password follow the text boxes, so the user's edits are picked up.
                CheckInfo info = this.authInfo;
                info.userName = this.textBoxUserID.Text;
                info.password = this.textBoxPassword.Text;
                return info;
            }
            set
            {
                // The setter writes into the text boxes, so it relies on InitializeComponent
                // having already run in the constructor.
                this.authInfo = value;
                this.textBoxUserID.Text = value.userName;
                this.textBoxPassword.Text = value.password;
            }
        }

        /// <summary>
        /// 開始時にログインフォームを表示するフラグを取得または設定します。
        /// </summary>
        public bool IsStartLogin
        {
            get { return this.checkBoxStartLogin.Checked; }
            set { this.checkBoxStartLogin.Checked = value; }
        }

        /// <summary>
        /// パスワードを保存するフラグを取得または設定します。
        /// </summary>
        public bool IsSavePassword
        {
            get { return this.checkBoxSavePassword.Checked; }
            set { this.checkBoxSavePassword.Checked = value; }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 開始時にログインフォームを表示するチェックボックスを隠します。
        /// </summary>
        public void HideLoginCheckBox()
        {
            // Hiding the check box still leaves its value readable and settable through
            // IsStartLogin.
            this.checkBoxStartLogin.Visible = false;
        }
        #endregion

        #region フォームの構成
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the child controls are released by the
            // base Form through its Controls collection.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DWTOWFAuthenticationForm));
            this.labelUserID = new System.Windows.Forms.Label();
            this.textBoxUserID = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.checkBoxSavePassword = new System.Windows.Forms.CheckBox();
            this.checkBoxStartLogin = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // labelUserID
            //
            resources.ApplyResources(this.labelUserID, "labelUserID");
            this.labelUserID.Name = "labelUserID";
            //
            // textBoxUserID
            //
            resources.ApplyResources(this.textBoxUserID, "textBoxUserID");
            this.textBoxUserID.Name = "textBoxUserID";
            //
            // labelPassword
            //
            resources.ApplyResources(this.labelPassword, "labelPassword");
            this.labelPassword.Name = "labelPassword";
            //
            // textBoxPassword
            //
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.UseSystemPasswordChar = true;
            //
            // checkBoxSavePassword
            //
            resources.ApplyResources(this.checkBoxSavePassword, "checkBoxSavePassword");
            this.checkBoxSavePassword.Name = "checkBoxSavePassword";
            this.checkBoxSavePassword.UseVisualStyleBackColor = true;
            //
            // checkBoxStartLogin
            //
            resources.ApplyResources(this.checkBoxStartLogin, "checkBoxStartLogin");
            this.checkBoxStartLogin.Name = "checkBoxStartLogin";
            this.checkBoxStartLogin.UseVisualStyleBackColor = true;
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
            // DWTOWFAuthenticationForm
            //
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.checkBoxStartLogin);
            this.Controls.Add(this.checkBoxSavePassword);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxUserID);
            this.Controls.Add(this.labelUserID);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DWTOWFAuthenticationForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
