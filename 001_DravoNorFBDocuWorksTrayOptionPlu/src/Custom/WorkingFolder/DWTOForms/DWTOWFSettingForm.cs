/*
 * The settings dialog of the working-folder tray module. It shows the login state and user ID and
 * can log in to cabinets, log out of all logged-in cabinets, clear the remembered user ID, open
 * the server in the default browser and open help. It also sets whether DocuWorks files open by
 * checkout or read-only. Login state lives in static members of DWTOWebAPIOperation that are
 * shared with the rest of the plugin. The constructor reads that state, the button handlers change
 * it at once, and a timer keeps the Login and Logout buttons in step with it. The open mode is
 * read from the per-user registry key at construction and written back only from the OK handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Common;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.CommonResources;
using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOResources;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOForms
{
    /// <summary>
    /// 作業フォルダトレイカスタムモジュール用の設定フォームです。
    /// </summary>
    public class DWTOWFSettingForm : Form
    {
        #region 定数
        /// <summary>
        /// 設定フォームの[ヘルプ]ボタンに割り当てるヘルプIDです。
        /// </summary>
        private const int SettingFormHelpID = 511;

        /// <summary>
        /// ユーザごとのモジュール設定を保存するレジストリキーのパスです。
        /// </summary>
        private const string UserModuleKeyPath = @"Software\DRAVONOR\DWTO\ExtTray\{659f9f83-0c2f-4656-b8da-d383189e74f7}";

        /// <summary>
        /// マシン共通のモジュール設定を保存するレジストリキーのパスです。
        /// </summary>
        private const string MachineModuleKeyPath = @"SOFTWARE\DRAVONOR\DWTO\ExtTray\{659F9F83-0C2F-4656-B8DA-D383189E74F7}";
        #endregion

        /// <summary>
        /// 操作履歴フォームが開かれていたかどうかを示すフラグです。
        /// なお、デフォルトは‘<see langword="false" />’とします。
        /// </summary>
        private bool operationHistoryFormHasOpened = false;

        /// <summary>
        /// バックアップ - 現在の[ログアウト]ボタンの状態です。
        /// </summary>
        private bool originButtonLogoutEnabled;

        /// <summary>
        /// Holds the timer, so Dispose stops and releases it with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonLogout;
        private System.Windows.Forms.Button buttonLogin;
        private System.Windows.Forms.Button buttonUserIDMemory;
        private System.Windows.Forms.CheckBox checkBoxShowLoginForm;
        private System.Windows.Forms.Button buttonOpenWFInBrowse;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonHelp;
        /// <summary>
        /// Each tick runs MonitorExternalFactorsForCurrentForm; the timer is started at the end of
        /// the constructor's login-state setup.
        /// </summary>
        private System.Windows.Forms.Timer timerOperationHistoryMonitor;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButtonReadOnlyOpen;
        private System.Windows.Forms.RadioButton radioButtonCheckoutOpen;
        /// <summary>
        /// Read-only; it shows a name only and is filled from AuthInfo.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxUserID;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// 作業フォルダトレイカスタムモジュール用の設定フォームを初期化するコンストラクタです。
        /// </summary>
        public DWTOWFSettingForm()
            : base()
        {
            // Creates the controls and wires the handlers and the timer's Tick handler.
            InitializeComponent();

            // メモリ上にユーザIDを保存するチェックを外さずに切断したユーザIDを表示する。
            if (DWTOWebAPIOperation.IsUserInfoCleared == false)
            {
                // When the user info has not been cleared, the name from the last authentication
                // stays shown even while logged out.
                this.textBoxUserID.Text = DWTOWebAPIOperation.AuthInfo.userName;
            }

            // The logged-in state is set first, then replaced below when the user is not credible,
            // so exactly one of Login and Logout ends up enabled.
            this.buttonLogin.Enabled = false;
            this.buttonLogout.Enabled = true;
            this.labelStatus.Text = DWTOWFResource.SettingFormStatusLogin;
            this.buttonLogout.Select();

            if (DWTOWebAPIOperation.UserIsCredible == false)
            {
                this.buttonLogin.Enabled = true;
                this.buttonLogout.Enabled = false;
                this.labelStatus.Text = DWTOWFResource.SettingFormStatusLogout;
                this.buttonLogin.Select();
            }

            // The starting value that the monitor restores after the operation history form
            // closes.
            this.originButtonLogoutEnabled = this.buttonLogout.Enabled;
            this.timerOperationHistoryMonitor.Start();

            // レジストリからファイルを開く方法を取得する（CHECKOUT/READONLY）
            try
            {
                // Opened read-only. OpenSubKey returns null when the key is absent, and then the
                // checkout default below applies.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UserModuleKeyPath, false))
                {
                    if (key != null)
                    {
                        string openFileMode = (string)key.GetValue("OPEN_DOCUWORKSFILE_MODE", string.Empty);
                        key.Close();

                        // Only the exact value "READONLY" selects read-only. An empty or other
                        // value, a missing key or any exception falls through to checkout.
                        if (string.IsNullOrEmpty(openFileMode) == false && openFileMode == "READONLY")
                        {
                            this.radioButtonReadOnlyOpen.Checked = true;
                            // Returning here skips the checkout default at the end of the
                            // constructor.
                            return;
                        }
                    }
                }
            }
            catch
            {
            }

            this.radioButtonCheckoutOpen.Checked = true;
        }

        #region メソッド/設定フォーム
        /// <summary>
        /// このフォームに外部要素が影響していることをモニターします。
        /// </summary>
        /// <param name="sender">インスタンス。</param>
        /// <param name="e">イベント参考資料。</param>
        private void MonitorExternalFactorsForCurrentForm(object sender, EventArgs e)
        {
            // The Login button follows the shared credibility flag on every tick, so logins and
            // logouts made elsewhere in the plugin show up here.
            if (DWTOWebAPIOperation.UserIsCredible)
            {
                this.buttonLogin.Enabled = false;
            }
            else
            {
                this.buttonLogin.Enabled = true;
            }

            // 操作履歴フォームが開いている間は[ログアウト]ボタンを無効にする。
            if (DWTOTrayCustomWF.OperationHistoryHandle == IntPtr.Zero)
            {
                // The flag is true only on the first tick after the history form has closed. On
                // that tick the saved state is restored. On later ticks Logout's current state is
                // saved as the value to restore next time.
                if (this.operationHistoryFormHasOpened == true)
                {
                    this.buttonLogout.Enabled = this.originButtonLogoutEnabled;
                }
                else
                {
                    this.originButtonLogoutEnabled = this.buttonLogout.Enabled;
                }

                this.operationHistoryFormHasOpened = false;
            }
            else
            {
                // Trace: a tick while the history form is open disables Logout and sets the flag.
                // The next tick after it closes restores the saved state and clears the flag. The
                // tick after that saves the current state again.
                this.buttonLogout.Enabled = false;
                this.operationHistoryFormHasOpened = true;
            }
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// ログインフォームを表示するフラグを取得または設定します。
        /// </summary>
        /// <value><see langword="true" />ならば 開始時にログインフォームを表示します。それ以外は 開始時にログインフォームを表示しません。</value>
        public bool StartLoginFlag
        {
            // The checkbox state, read by the caller of this dialog.
            get
            {
                return this.checkBoxShowLoginForm.Checked;
            }
            set
            {
                this.checkBoxShowLoginForm.Checked = value;
            }
        }
        #endregion

        #region イベントの処理
        /// <summary>
        /// [ユーザーIDを保存する]ボタンがクリックされたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生元。</param>
        /// <param name="e">イベント データを格納している <see cref="EventArgs" /> 。</param>
        private void buttonUserIDMemory_Click(object sender, EventArgs e)
        {
            // Nothing changes unless the user answers Yes.
            DialogResult buttonResult = DWTORtlAwareMessageBox.Show(DWTOWFResource.PromptUserIDMemory, DWTOWFResource.PluginName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0);
            if (buttonResult == DialogResult.Yes)
            {
                DWTOWebAPIOperation.ClearAuthInfoForRegister();

                // The password and ID are removed from memory only while logged out. While logged
                // in, the name stays shown until logout, which empties the box because
                // IsUserInfoCleared is set below.
                if (DWTOWebAPIOperation.UserIsCredible == false)
                {
                    DWTOWebAPIOperation.ClearPassword();
                    DWTOWebAPIOperation.ClearUserId();
                    this.textBoxUserID.Text = string.Empty;
                }

                // These flags mark the stored information as cleared: the password is no longer
                // saved, and the authentication form is no longer hidden.
                DWTOWebAPIOperation.IsUserInfoCleared = true;
                DWTOWebAPIOperation.SavePasswordFlag = false;
                DWTOWebAPIOperation.IsHideAuthenticationForm = false;
            }
        }

        /// <summary>
        /// [ログイン]ボタンがクリックされたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生元。</param>
        /// <param name="e">イベント データを格納している <see cref="EventArgs" /> 。</param>
        private void buttonLogin_Click(object sender, EventArgs e)
        {
            DWTOWebAPIOperation.IsHideLoginCb = true;

            // With no cabinets listed from the tray files, fetching the cabinet list with
            // authentication serves as the login. Otherwise each listed cabinet is logged in one
            // by one.
            if (DWTOWebAPIOperation.CabinetListFromTrayFiles.Count <= 0)
            {
                if (DWTOWebAPIOperation.StartOperationWithAuth(new DWTOWebAPIOperation_GetCabinetList(), Handle) != DWTOCommon.S_OK)
                {
                    // On failure the buttons, status and user ID are left as they were.
                    return;
                }
            }
            else
            {
                foreach (string cabinet in DWTOWebAPIOperation.CabinetListFromTrayFiles)
                {
                    // Stops at the first cabinet that fails. Cabinets logged in before it stay
                    // logged in, but the form's state is not changed.
                    if (DWTOWebAPIOperation.StartOperationWithAuth(new DWTOWebAPIOperation_Login(new DWTOUrlInfo(string.Empty, cabinet, string.Empty, string.Empty)), Handle) != DWTOCommon.S_OK)
                    {
                        return;
                    }
                }
            }

            // Copies the shared start-login setting into the checkbox after a successful login.
            this.StartLoginFlag = DWTOWebAPIOperation.StartLoginFlag;

            this.buttonLogin.Enabled = false;
            this.buttonLogout.Enabled = true;
            this.labelStatus.Text = DWTOWFResource.SettingFormStatusLogin;

            // 最新のログインユーザ名を表示する
            this.textBoxUserID.Text = DWTOWebAPIOperation.AuthInfo.userName;

            // ログイン情報表示を行うためにユーザ情報がクリアされていないことを示す
            DWTOWebAPIOperation.IsUserInfoCleared = false;
        }

        /// <summary>
        /// [ログアウト]ボタンがクリックされたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生元。</param>
        /// <param name="e">イベント データを格納している <see cref="EventArgs" /> 。</param>
        private void buttonLogout_Click(object sender, EventArgs e)
        {
            DialogResult dialogResult = DWTORtlAwareMessageBox.Show(DWTOWFResource.SettingFormLogoutConfirm, DWTOWFResource.PluginName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0);
            // Answering No leaves every login in place.
            if (dialogResult == DialogResult.No)
            {
                return;
            }

            // ログイン中の全キャビネットからログアウトするために、キャビネットリストをコピーする
            List<string> loginedCabinetsTemp = new List<string>();
            // The copy is taken before the transfer check below, and the logout loop runs over
            // this copy.
            loginedCabinetsTemp.AddRange(DWTOWebAPIOperation.LoginedCabinetList);
            // While any upload or download is counted as running, the user only gets a message and
            // nothing is logged out.
            if (DWTOModuleCustom.CountUploadOrDownload > 0)
            {
                DWTORtlAwareMessageBox.Show(DWTOWFResource.SettingFormStatusLogoutMessage, DWTOWFResource.PluginName, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0);
                return;
            }

            try
            {
                // ユーザーがログアウトすると、ユーザーが取得した登録されたファイルが通知されなくなります。
                DWTOPushOperation instance = DWTOPushOperation.GetInstance();
                // Push subscriptions are closed before the cabinets are logged out. A COMException
                // is passed on by its HRESULT, and any other exception is ignored.
                instance.PushAllUnsubscribeClose();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                DWTOTray.ThrowExceptionForHResult(ex.ErrorCode);
            }
            catch (Exception)
            {
                // do nothing.
            }

            // キャビネットの数だけログアウトを実行する
            foreach (string cabinet in loginedCabinetsTemp)
            {
                DWTOWebAPIOperation_Logout operation = new DWTOWebAPIOperation_Logout(new DWTOUrlInfo(string.Empty, cabinet, string.Empty, string.Empty));
                // Run is called directly rather than through StartOperationWithAuth, so no login
                // prompt is shown, and each result is ignored.
                operation.Run();
            }

            // Cleared after every cabinet has been tried, so the next monitor tick keeps Login
            // enabled.
            DWTOWebAPIOperation.UserIsCredible = false;

            // パスワードを保存しない場合は、メモリからのクリアを行う
            if (DWTOWebAPIOperation.SavePasswordFlag == false)
            {
                DWTOWebAPIOperation.ClearPassword();
            }

            this.buttonLogin.Enabled = true;
            this.buttonLogout.Enabled = false;
            this.labelStatus.Text = DWTOWFResource.SettingFormStatusLogout;
            // The user ID stays shown after logout unless the remembered user info was cleared
            // with the user-ID button.
            if (DWTOWebAPIOperation.IsUserInfoCleared == true)
            {
                this.textBoxUserID.Text = string.Empty;
            }
        }

        /// <summary>
        /// [ブラウザでWFを開く]ボタンがクリックされたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生元。</param>
        /// <param name="e">イベント データを格納している <see cref="EventArgs" /> 。</param>
        private void buttonOpenWFInBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                // The server address comes from the per-machine key. If that key is missing,
                // GetValue is called on null and the exception is caught, so nothing opens.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MachineModuleKeyPath, false))
                {
                    string cabinetFullUrl = (string)key.GetValue("SERVER", string.Empty);

                    // 既定のブラウザでサーバを開く。
                    key.Close();
                    // Process.Start opens the stored address with its default handler. An empty
                    // value throws, and the catch ignores it.
                    Process.Start(cabinetFullUrl);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// [ヘルプ]ボタンがクリックされたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生元。</param>
        /// <param name="e">イベント データを格納している <see cref="EventArgs" /> 。</param>
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            try
            {
                ExcuteDWTOWinHelp execute = new ExcuteDWTOWinHelp();
                // Opens help with SettingFormHelpID. Any failure is ignored.
                execute.ExCuteDLL(SettingFormHelpID);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// [OK]ボタンがクリックされたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生元。</param>
        /// <param name="e">イベント データを格納している <see cref="EventArgs" /> 。</param>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Opened for writing. If the key does not exist, the call on null throws, the
                // catch ignores it and the mode is not saved, but the dialog still closes with OK.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UserModuleKeyPath, true))
                {
                    // Writes the two values that the constructor reads back. Only "READONLY"
                    // changes how the constructor sets the choice.
                    if (this.radioButtonCheckoutOpen.Checked == true)
                    {
                        key.SetValue("OPEN_DOCUWORKSFILE_MODE", "CHECKOUT", RegistryValueKind.String);
                    }
                    else
                    {
                        key.SetValue("OPEN_DOCUWORKSFILE_MODE", "READONLY", RegistryValueKind.String);
                    }

                    key.Close();
                }
            }
            catch
            {
                // do nothing.
            }
        }
        #endregion

        #region フォームの構成
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes the monitor timer, so no more ticks reach the
            // released form.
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DWTOWFSettingForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxShowLoginForm = new System.Windows.Forms.CheckBox();
            this.buttonUserIDMemory = new System.Windows.Forms.Button();
            this.buttonLogout = new System.Windows.Forms.Button();
            this.buttonLogin = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonOpenWFInBrowse = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.timerOperationHistoryMonitor = new System.Windows.Forms.Timer(this.components);
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioButtonReadOnlyOpen = new System.Windows.Forms.RadioButton();
            this.radioButtonCheckoutOpen = new System.Windows.Forms.RadioButton();
            this.textBoxUserID = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.checkBoxShowLoginForm);
            this.groupBox1.Controls.Add(this.buttonUserIDMemory);
            this.groupBox1.Controls.Add(this.buttonLogout);
            this.groupBox1.Controls.Add(this.buttonLogin);
            this.groupBox1.Controls.Add(this.labelStatus);
            this.groupBox1.Controls.Add(this.label2);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            //
            // checkBoxShowLoginForm
            //
            resources.ApplyResources(this.checkBoxShowLoginForm, "checkBoxShowLoginForm");
            this.checkBoxShowLoginForm.Name = "checkBoxShowLoginForm";
            this.checkBoxShowLoginForm.UseVisualStyleBackColor = true;
            //
            // buttonUserIDMemory
            //
            resources.ApplyResources(this.buttonUserIDMemory, "buttonUserIDMemory");
            this.buttonUserIDMemory.Name = "buttonUserIDMemory";
            this.buttonUserIDMemory.UseVisualStyleBackColor = true;
            this.buttonUserIDMemory.Click += new System.EventHandler(this.buttonUserIDMemory_Click);
            //
            // buttonLogout
            //
            resources.ApplyResources(this.buttonLogout, "buttonLogout");
            this.buttonLogout.Name = "buttonLogout";
            this.buttonLogout.UseVisualStyleBackColor = true;
            this.buttonLogout.Click += new System.EventHandler(this.buttonLogout_Click);
            //
            // buttonLogin
            //
            resources.ApplyResources(this.buttonLogin, "buttonLogin");
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.UseVisualStyleBackColor = true;
            this.buttonLogin.Click += new System.EventHandler(this.buttonLogin_Click);
            //
            // labelStatus
            //
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            //
            // label2
            //
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            //
            // buttonOpenWFInBrowse
            //
            resources.ApplyResources(this.buttonOpenWFInBrowse, "buttonOpenWFInBrowse");
            this.buttonOpenWFInBrowse.Name = "buttonOpenWFInBrowse";
            this.buttonOpenWFInBrowse.UseVisualStyleBackColor = true;
            this.buttonOpenWFInBrowse.Click += new System.EventHandler(this.buttonOpenWFInBrowse_Click);
            //
            // buttonOK
            //
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            //
            // buttonHelp
            //
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            //
            // timerOperationHistoryMonitor
            //
            this.timerOperationHistoryMonitor.Tick += new System.EventHandler(this.MonitorExternalFactorsForCurrentForm);
            //
            // groupBox2
            //
            this.groupBox2.Controls.Add(this.radioButtonReadOnlyOpen);
            this.groupBox2.Controls.Add(this.radioButtonCheckoutOpen);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            //
            // radioButtonReadOnlyOpen
            //
            resources.ApplyResources(this.radioButtonReadOnlyOpen, "radioButtonReadOnlyOpen");
            this.radioButtonReadOnlyOpen.Name = "radioButtonReadOnlyOpen";
            this.radioButtonReadOnlyOpen.TabStop = true;
            this.radioButtonReadOnlyOpen.UseVisualStyleBackColor = true;
            //
            // radioButtonCheckoutOpen
            //
            resources.ApplyResources(this.radioButtonCheckoutOpen, "radioButtonCheckoutOpen");
            this.radioButtonCheckoutOpen.Name = "radioButtonCheckoutOpen";
            this.radioButtonCheckoutOpen.TabStop = true;
            this.radioButtonCheckoutOpen.UseVisualStyleBackColor = true;
            //
            // textBoxUserID
            //
            resources.ApplyResources(this.textBoxUserID, "textBoxUserID");
            this.textBoxUserID.Name = "textBoxUserID";
            this.textBoxUserID.ReadOnly = true;
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // DWTOWFSettingForm
            //
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxUserID);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonOpenWFInBrowse);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DWTOWFSettingForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
