/*
 * Small window that shows a waiting label while a restore point is created, then closes itself.
 */
using System;
using System.Windows.Forms;
using DoNotSpy78.service;

namespace DoNotSpy78
{
    // makes a restore point through SysRestore and closes
    internal class FrmRestore : Form
    {
        public FrmRestore()
        {
            Text = "DoNotSpy78";
            Width = 320;
            Height = 100;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(new Label { Text = "Creating restore point...", Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter });
            Shown += FrmRestore_Shown;
        }

        private void FrmRestore_Shown(object sender, EventArgs e)
        {
            try
            {
                // Forces the label to paint before the blocking call, which runs on the UI thread
                // inside the Shown event.
                Refresh();
                SysRestore.CreateRestorePoint("DoNotSpy78");
                Close();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                // After logging, the error is rethrown and the form stays open.
                throw;
            }
        }
    }
}
