using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    /// <summary>
    /// Asks for a new name for a template. Hosts the WPF SaveAsControl in a Windows Forms dialog,
    /// so it can be shown modal to an Office window.
    /// </summary>
    internal class SaveAsDlg : Form
    {
        private readonly SaveAsControl _saveAsControl;

        public SaveAsDlg()
        {
            _saveAsControl = new SaveAsControl();
            _saveAsControl.btnOK.Content = Language.Bundle.GetString("SaveAsDlg.OK");
            _saveAsControl.btnCancel.Content = Language.Bundle.GetString("SaveAsDlg.Cancel");
            _saveAsControl.btnOK.Click += btnOK_Click;
            _saveAsControl.btnCancel.Click += btnCancel_Click;

            // The host and the dialog take the size the control asks for.
            ElementHost host = new ElementHost();
            host.AutoSize = true;
            host.Child = _saveAsControl;

            Text = Language.Bundle.GetString("SaveAsDlg.Title");
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Controls.Add(host);
        }

        /// <summary>
        /// Tells the user which extension the new name gets, for example ".docx".
        /// </summary>
        public void SetFileExtension(string sFileExtension)
        {
            _saveAsControl.headerLbl.Text = Language.Bundle.GetString("SaveAsDlg.Header", "." + sFileExtension);
        }

        /// <summary>
        /// Fills in the current name, without extension, as the starting point.
        /// </summary>
        public void SetOldFileName(string sFileName)
        {
            _saveAsControl.fileNameTbox.Text = sFileName;
        }

        /// <summary>
        /// The name typed by the user, without extension.
        /// </summary>
        public string GetNewFileName()
        {
            return _saveAsControl.fileNameTbox.Text;
        }

        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}
