/*
 * A dialog with a marquee progress bar and a Cancel button, shown while long work runs. The Cancel
 * button is both the form's CancelButton and carries DialogResult.Cancel, so Esc or a click closes
 * the form with a Cancel result. When the work ends, another thread closes it through
 * CallFormClose.
 */
using System.Windows.Forms;

namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOForms
{
    /// <summary>
    /// 時間のかかる処理の間に表示する、キャンセル用のダイアログです。
    /// ユーザがダイアログを閉じると処理のキャンセルになります（<see cref="DWTOCancelFormController" />）。
    /// </summary>
    public class DWTOWFCancelForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button buttonCancel;

        #region コンストラクタ
        /// <summary>
        /// <see cref="DWTOWFCancelForm" /> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DWTOWFCancelForm()
            : base()
        {
            InitializeComponent();
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 処理の終了時に、ほかのスレッドからダイアログを閉じます。
        /// </summary>
        public void CallFormClose()
        {
            // Invoke runs Close on the thread that owns the form's window handle, because WinForms
            // controls may only be touched from that thread. The calling thread blocks until Close
            // has run, and Invoke throws if the handle has not been created yet.
            this.Invoke(new MethodInvoker(this.Close));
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DWTOWFCancelForm));
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // progressBar1
            //
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            //
            // DWTOWFCancelForm
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DWTOWFCancelForm";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
