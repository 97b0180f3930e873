namespace DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder
{
    using DravoNor.FB.DocuWorks.TrayOption.Plugin.Custom.WorkingFolder.DWTOForms;
    using System;
    using System.Globalization;
    using System.Threading;

    /// <summary>The DWTOCancelFormController is a controller to control canceling form and cancel.</summary>
    public sealed class DWTOCancelFormController : IDisposable
    {
        #region Field declaration

        /// <summary>The flag of dispose process that has been called.</summary>
        private bool isDisposed;

        /// <summary>The value of waiting for cancel form shown.</summary>
        private const int CancelFormShowedWaiting = 1000;

        /// <summary>The thread for show the cancel form.</summary>
        private Thread thread;

        /// <summary>The sender object for lock.</summary>
        private Object lockObj = new Object();

        /// <summary>The flag of cancel or not.</summary>
        private bool cancel;

        /// <summary>The cancel form.</summary>
        private DWTOWFCancelForm form;

        /// <summary>The flag of request for close cancel form.</summary>
        private bool closeRequested;

        /// <summary>The monitor time for determine of changing cancel form to model dialog.</summary>
        private const int CancelFormChange2ModalMonitorTime = 100;

        /// <summary>The flag of cancel form will show.</summary>
        private Boolean cancelFormWillShow;

        #endregion

        #region Indexer

        #region Getter

        /// <summary>Gets the flag of cancel or not.</summary>
        public Boolean IsCancel
        {
            get
            {
                return this.cancel;
            }
        }

        #endregion

        #endregion

        #region Constructor/Destructor

        /// <summary>Finalizes an instance of the DWTOCancelFormController class.</summary>
        ~DWTOCancelFormController()
        {
            this.Dispose(false);
        }

        #endregion

        #region Public method

        /// <summary>Shows the cancel form.</summary>
        public void ShowCancelForm()
        {
            // The dialog gets its own thread so the caller's task keeps running while ShowDialog
            // blocks.
            this.thread = new Thread(this.DoWork);
            this.thread.Start();
        }

        /// <summary>Closes the cancel form.</summary>
        public void CloseCancelForm()
        {
            // If the cancel button is pushed by the user, don't call the form close.
            // The cancel process also invokes the cancel form close.
            if (this.IsCancel)
            {
                return;
            }

            lock (this.lockObj)
            {
                this.closeRequested = true;

                if (!this.cancelFormWillShow)
                {
                    // If the form will not be shown, there is nothing to close.
                    return;
                }

                // ShowDialog has not started its message loop until Modal turns true, so closing
                // earlier could be lost and leave the dialog open. This wait runs while holding
                // the lock, and ends when the dialog's thread has ended (the dialog was closed or
                // could not be shown).
                while (!this.form.Modal && this.thread.IsAlive)
                {
                    // Wait until the form is changed from non modal to modal.
                    Thread.Sleep(CancelFormChange2ModalMonitorTime);
                }
                if (this.form.Modal)
                {
                    this.form.CallFormClose();
                }
            }
        }
        #endregion

        #region IDisposable member

        /// <summary>Disposes this if is not finalizing.</summary>   
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Disposes this object.</summary>   
        /// <param name="disposing">If is not finalizing then true, otherwise false.</param>  
        private void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                // During finalization the form is left alone, since it may already be finalized.
                if (disposing)
                {
                    if (null != this.form)
                    {
                        try
                        {
                            this.form.Dispose();
                        }
                        catch
                        {
                        }
                        finally
                        {
                            this.form = null;
                        }
                    }
                }
            }
            this.isDisposed = true;
        }
        #endregion

        #region Method

        /// <summary>Performs work that will be done by threading..</summary>
        private void DoWork()
        {
            try
            {
                // The delay keeps short tasks from flashing the dialog.
                Thread.Sleep(CancelFormShowedWaiting);
                // The culture must be set on this thread before the form is built, so its
                // resources load in the user's language.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(DWTOModule.LocaleLanguage);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(DWTOModule.LocaleLanguage);
                lock (this.lockObj)
                {
                    // A close requested during the delay means the task finished first, so no form
                    // is ever created.
                    if (this.closeRequested)
                    {
                        return;
                    }
                    this.cancelFormWillShow = false;
                }

                using (this.form = new DWTOWFCancelForm())
                {
                    lock (this.lockObj)
                    {
                        // Checked again after the form is built, because a close request may
                        // arrive during construction. Setting the flag only under the lock means
                        // CloseCancelForm waits on the form only when the dialog will really be
                        // shown.
                        if (this.closeRequested)
                        {
                            return;
                        }
                        this.cancelFormWillShow = true;
                    }

                    this.form.ShowDialog();

                    // ShowDialog returns either through CallFormClose, which sets closeRequested
                    // first, or because the user closed it. Only the second case counts as a
                    // cancel.
                    if (!this.closeRequested)
                    {
                        // If the close is not requested, the form was closed by the user's cancel.
                        this.cancel = true;
                    }
                }
            }
            catch
            {
                if (null != this.form)
                {
                    try
                    {
                        this.form.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion
    }
}
