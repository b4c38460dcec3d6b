/*
 * Shows and edits the properties of one ExplorerItem: its name, creation and last-use text,
 * extension icon, description and the groups that may use the template. The ExplorerItem
 * constructor fills the fields and locks the group selector for non-administrators. The caller
 * then sets ParentControl and calls SetGroups to load and tick the groups. After the dialog
 * returns true, the caller runs UpdateChanges to write the edits through TemplateProperties and
 * refresh the parent TemplateControl.
 */
using Nordalix.Database.Administration.Full;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Interaction logic for PropertiesDlg.xaml
    /// </summary>
    public partial class PropertiesDlg : Window
    {
        /// <summary>
        /// The item being edited; it stays null after the parameterless constructor, so SetGroups
        /// and UpdateChanges need the other constructor.
        /// </summary>
        private ExplorerItem ti;
        private TemplateControl _tControl;

        public PropertiesDlg()
        {
            InitializeComponent();
            _tControl = null;
        }

        public TemplateControl ParentControl
        {
            get
            {
                return _tControl;
            }
            set { _tControl = value; }
        }

        public PropertiesDlg(ExplorerItem ti)
        {
            this.ti = ti;
            this.InitializeComponent();

            // The window icon comes from an embedded resource, and when that resource is absent
            // the window keeps its default icon.
            Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Nordalix.TemplateManager.Addin.MallC1.ico");
            if (iconStream != null)
            {
                this.Icon = BitmapDecoder.Create(iconStream, BitmapCreateOptions.None, BitmapCacheOption.None).Frames[0];
            }

            SetTexts();

            // Template Name
            this.TemplateName.Text = ti._sFileName;

            // Created
            string createdString = ti._sCreated;
            // The creator is appended after the localized "PropertiesDlg.By" text only when
            // _sCreatedBy is not the empty string.
            if (ti._sCreatedBy != "")
            {
                createdString += " " + Nordalix.TemplateManager.Addin.Language.Bundle.GetString("PropertiesDlg.By") + " " + ti._sCreatedBy;
            }
            this.TemplateCreated.Content = createdString;

            // Latest used
            this.TemplateLatestUsed.Content = ti._sLastApplied;

            // File extension
            this.ExtensionIcon.Source = ti.ImageIcon.Source;
            // _sFileExtension is stored without the dot, so "docx" shows as ".docx".
            this.ExtensionLabel.Content = "." + ti._sFileExtension;

            // Description
            if (TemplateProperties.IsDescriptionSupported())
            {
                TemplateDescr.Text = ti._sDescription;
            }
            else
            {
                // When descriptions are unsupported the box is disabled, and UpdateChanges skips
                // saving it as well.
                TemplateDescr.IsEnabled = false;
            }

            // Admin only features
            if (Nordalix.Addin.LimeInterop.ActiveUser.Administrator)
            {
                this.EnableGroupSelector();
            }
            else
            {
                // Non-administrators see the groups but cannot change them; UpdateChanges still
                // stores the ticked groups.
                this.EnableGroupSelector(false);
            }
        }

        private void EnableGroupSelector(bool doEnable = true)
        {
            this.GroupSelector.IsEnabled = doEnable;
            this.labelGroup.IsEnabled = doEnable;
        }

        private void SetTexts()
        {
            this.labelDescription.Content = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("PropertiesDlg.Description");
            this.labelGroup.Content = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("PropertiesDlg.Groups");
            this.labelUsed.Content = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("PropertiesDlg.Used");
            this.labelCreated.Content = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("PropertiesDlg.Created");
            // The OK button takes its label from the "PropertiesDlg.Btn_Create" key.
            this.BtnOk.Content = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("PropertiesDlg.Btn_Create");
            this.BtnCancel.Content = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("PropertiesDlg.Btn_Cancel");
            this.Lock_Image.ToolTip = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("PropertiesDlg.AdminsOnly");
        }

        /// <summary>
        /// Adds every group, then ticks those that TemplateProperties.GetGroupsByPolicy returns for
        /// this item's ID.
        /// </summary>
        public void SetGroups()
        {
            // GROUPS
            this.GroupSelector.AddGroups(TemplateProperties.GetGroups());
            GroupSelector.SetCheckedGroups(TemplateProperties.GetGroupsByPolicy(ti._nID));
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        /// <summary>
        /// The new file name is the edited name plus the old extension, so "Offer" with "docx"
        /// becomes "Offer.docx". The rename goes to TemplateProperties and, by category and ID, to
        /// the parent control before the icon view is refilled, so ParentControl must be set. The
        /// method returns true in every case.
        /// </summary>
        public bool UpdateChanges()
        {
            // Update Name
            TemplateProperties.ChangeName(ti._sFileName + "." + ti._sFileExtension, this.TemplateName.Text + "." + ti._sFileExtension, ti._sCategory, ti._nID);
            ParentControl.PropertiesRenameIcon(ti._sCategory, ti._nID, this.TemplateName.Text + "." + ti._sFileExtension);
            ParentControl.RefillIconView();

            TemplateProperties.ChangeName(ti._sFileName + "." + ti._sFileExtension, this.TemplateName.Text + "." + ti._sFileExtension, ti._sCategory, ti._nID);

            // Update Policys
            TemplateProperties.ChangePolicy(ti._nID, GroupSelector.GetCheckedGroups());

            // Update Description for tblticket.
            if (TemplateProperties.IsDescriptionSupported())
            {
                TemplateProperties.SetDescription(ti._nID, TemplateDescr.Text);
                ti._sDescription = TemplateDescr.Text;
            }
            return true;
        }
    }
}
