// Stand-in for Kenny Kerr's credential library (Kerr): the members this product calls.
using System;
using System.Security;
using System.Windows.Forms;

namespace Kerr
{
    /// <summary>A small dialog asking for a user name and password; it returns what the user typed.</summary>
    public class PromptForCredential : IDisposable
    {
        #region Properties

        public string Title { get; set; }
        public string Message { get; set; }
        public string TargetName { get; set; }
        public bool GenericCredentials { get; set; }
        public bool ExpectConfirmation { get; set; }
        public bool DoNotPersist { get; set; }
        public bool ShowSaveCheckBox { get; set; }
        public bool ExcludeCertificates { get; set; }
        public bool RequireCertificate { get; set; }
        public bool RequireSmartCard { get; set; }

        public string UserName { get; private set; }
        public SecureString Password { get; private set; }
        public bool SaveChecked { get; private set; }

        #endregion

        #region Public Methods

        public DialogResult ShowDialog()
        {
            using (var form = new Form())
            {
                var message = new Label { Text = Message, AutoSize = true, MaximumSize = new System.Drawing.Size(320, 0) };
                var user = new TextBox { Text = UserName ?? string.Empty, Width = 320 };
                var password = new TextBox { UseSystemPasswordChar = true, Width = 320 };
                var save = new CheckBox { Text = "Remember my credentials", AutoSize = true, Visible = ShowSaveCheckBox };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Width = 320 };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
                layout.Controls.AddRange(new Control[]
                {
                    message, new Label { Text = "User name:", AutoSize = true }, user,
                    new Label { Text = "Password:", AutoSize = true }, password, save, buttons
                });

                form.Text = Title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.Add(layout);

                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    UserName = user.Text;
                    SetPassword(password.Text);
                    SaveChecked = save.Checked;
                }
                return result;
            }
        }

        /// <summary>Keeps the target in this session's credential set (unless DoNotPersist), as confirmed good.</summary>
        public void ConfirmCredentials()
        {
            if (!DoNotPersist && !string.IsNullOrEmpty(TargetName))
            {
                CredentialSet.Add(new Credential(TargetName));
            }
        }

        public void Dispose()
        {
            SetPassword(null);
        }

        #endregion

        #region Private Methods

        private void SetPassword(string text)
        {
            if (Password != null)
            {
                Password.Dispose();
            }
            Password = null;
            if (text != null)
            {
                Password = new SecureString();
                foreach (char c in text)
                {
                    Password.AppendChar(c);
                }
                Password.MakeReadOnly();
            }
        }

        #endregion
    }
}
