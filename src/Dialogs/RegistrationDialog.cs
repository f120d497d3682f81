/*
 * Asks for an unlock code and passes it to LicenseManager.ActivatePro; Enter presses Activate and
 * Escape cancels. A valid code shows a confirmation and closes the dialog with OK. An invalid code
 * shows an error and leaves the dialog open for another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CdgCreator.Helpers;
using CdgCreator.Localization;
using CdgCreator.UI;

namespace CdgCreator.Dialogs
{
    public class RegistrationDialog : Form
    {
        private Label lblCode;
        private TextBox txtCode;
        private Button btnActivate, btnCancel;

        public RegistrationDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Text = LocalizationManager.Get("RegistrationTitle");
            this.Size = new Size(400, 170);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;

            lblCode = new Label { Text = LocalizationManager.Get("EnterUnlockCode"), Location = new Point(12, 15), AutoSize = true };
            txtCode = new TextBox { Location = new Point(12, 40), Width = 360 };

            btnActivate = new Button { Text = LocalizationManager.Get("Activate"), Location = new Point(202, 85), Size = new Size(80, 30) };
            btnActivate.Click += BtnActivate_Click;

            btnCancel = new Button { Text = LocalizationManager.Get("Cancel"), Location = new Point(292, 85), Size = new Size(80, 30), DialogResult = DialogResult.Cancel };

            this.Controls.Add(lblCode);
            this.Controls.Add(txtCode);
            this.Controls.Add(btnActivate);
            this.Controls.Add(btnCancel);

            this.AcceptButton = btnActivate;
            this.CancelButton = btnCancel;

            ModernTheme.ApplyToForm(this);
        }

        private void BtnActivate_Click(object sender, EventArgs e)
        {
            if (LicenseManager.ActivatePro(txtCode.Text))
            {
                MessageBox.Show(LocalizationManager.Get("ActivationSuccess"), LocalizationManager.Get("RegistrationTitle"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Setting DialogResult closes the modal dialog.
                DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show(LocalizationManager.Get("InvalidCode"), LocalizationManager.Get("Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
