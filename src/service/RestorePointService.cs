/*
 * Asks the user whether to create a system restore point before changes, at most once per session
 * unless the call is manual, and reports whether the caller may go on. Two session flags remember
 * whether a restore point was created or declined.
 */
using System;
using System.Windows.Forms;

namespace DoNotSpy78.service
{
    internal class RestorePointService
    {
        #region public methodes

        /// <summary>
        /// These are instance fields, so the once-per-session rule holds only while the same
        /// service object is reused.
        /// </summary>
        private bool _restorePointalreadyDeniedThisSession;
        private bool _restorePointCreatedThisSession;

        /// <summary>
        /// Returns false only when the user cancels the enable prompt, enabling restore fails, or
        /// the nested call below returns false; every other path returns true.
        /// </summary>
        public bool RestorePoint(bool manuallyTriggered)
        {
            try
            {
                var registryItemsChanged = false;

                if ((!_restorePointCreatedThisSession && !_restorePointalreadyDeniedThisSession) || manuallyTriggered)
                {
                    if (!SysRestore.SystemRestoreIsEnabled())
                    {
                        switch (MessageBox.Show(
                            LocalizationService.GetTranslation("Msg_Text_RestoreDisabled")
                                .Replace("(newline)", Environment.NewLine),
                            LocalizationService.GetTranslation("Msg_Title_RestoreDisabled"),
                            MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning))
                        {
                            case DialogResult.Cancel: break;
                            // After enabling succeeds, the method calls itself as a non-manual
                            // call, which normally reaches the restore-point question. If a manual
                            // call comes after a point was already created or declined, the nested
                            // call returns true without asking.
                            case DialogResult.Yes:
                                if (SysRestore.EnableSystemRestore() == 0)
                                    registryItemsChanged = RestorePoint(false);
                                break;
                            case DialogResult.No:
                                registryItemsChanged = true;
                                _restorePointalreadyDeniedThisSession = true;
                                break;
                        }
                    }
                    else
                    {
                        // Set before asking, so declining the restore point still lets the changes
                        // proceed.
                        registryItemsChanged = true;
                        switch (MessageBox.Show(
                            LocalizationService.GetTranslation("Msg_Text_RestoreQuestion"),
                            LocalizationService.GetTranslation("Msg_Title_RestoreQuestion"), MessageBoxButtons.YesNo))
                        {
                            case DialogResult.Yes:
                                // ShowDialog blocks until the restore form closes, and the flag is
                                // set no matter what that form did.
                                var restoreForm = new FrmRestore();
                                restoreForm.ShowDialog();
                                _restorePointCreatedThisSession = true;
                                break;
                            case DialogResult.No:
                                _restorePointalreadyDeniedThisSession = true;
                                break;
                        }
                    }
                }
                else
                {
                    registryItemsChanged = true;
                }

                return registryItemsChanged;
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        #endregion
    }
}
