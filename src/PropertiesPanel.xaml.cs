/*
 * Shows the details of one selected tree entry in this side panel. SetExplorerItem is the entry
 * point: it ignores null and sends folders to SetFolder and templates to SetTemplateFile. A folder
 * gets its name, large category icon and a description chosen by where its slash-separated path
 * sits, and the file-only panels are hidden. A template also gets its type, created and
 * last-applied lines, and those panels are shown. Every text comes from the language bundle
 * through getString.
 */
using Nordalix.Database.Administration.Full;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Interaction logic for PropertiesPanel.xaml
    /// </summary>
    public partial class PropertiesPanel : UserControl
    {
        private TemplateTreeControl treeControl;
        
        public PropertiesPanel()
        {
            InitializeComponent();
            setStaticTexts();
        }

        public void setTreeControl(TemplateTreeControl templateTreeControl)
        {
            treeControl = templateTreeControl;
        }

        #region Methods
        public void SetExplorerItem(ExplorerItem ti)
        {
            if(ti != null)
            {
                if(ti.IsFolder)
                {
                    // For a folder the category path, not a file name, identifies the entry.
                    SetFolder(ti._sCategory);
                }
                else
                {
                    SetTemplateFile(ti);
                }
            }
        }

        public void SetFolder(string sPath)
        {
            // The shown name is the last path segment, so "A/B" displays as "B".
            setName(sPath.Split('/').Last());
            setIcon(IconStore.GetCategoryIconLarge(sPath));
            setDescription(GetFolderDescription(sPath));

            // Hidden rather than Collapsed keeps the panel's layout size when a folder is shown.
            showFileInfo(false);
        }

        private void SetTemplateFile(ExplorerItem ti)
        {
            setName(ti._sFileName);
            setIcon(ti.GetIconSource());
            setDescription(ti._sDescription);
            setExtension(ti._sFileExtension);

            setCreatedInfo(getFileCreatedString(ti));
            setAppliedInfo(getFiledApplied(ti));
            showFileInfo(true);
        }

        private string getFiledApplied(ExplorerItem ti)
        {
            string appliedByString = ti._sLastApplied;

            // The " By <name>" part is added only for a non-empty name; otherwise the applied text
            // stands alone.
            if (ti._sLastAppliedBy != "")
            {
                appliedByString += " " + getString("By") + " " + ti._sLastAppliedBy;
            }
            return appliedByString;
        }

        private string getFileCreatedString(ExplorerItem ti)
        {
            string createdString = ti._sCreated;

            // Same pattern as getFiledApplied, for the creation line.
            if (ti._sCreatedBy != "")
            {
                createdString += " " + getString("By") + " "+ti._sCreatedBy;
            }

            return createdString;
        }

        private string GetFolderDescription(string sPath)
        {
            string folderName = sPath.Split('/').Last();
            // Order matters: exact top-node paths are matched before the table checks. With a
            // single document table, a path equal to the document top node has no '/' and would
            // also satisfy isDocTable, but it gets DocTopNodeFolderInfo because that check runs
            // first.
            if (isEmailTopNode(sPath))
            {
                return getString("EmailTopNodeFolderInfo");
            }
            else if (isEmailTable(sPath))
            {
                // The folder name fills the placeholder in the table description text.
                return getString("EmailTableFolderInfo", folderName);
            }
            else if (isDocTopNode(sPath))
            {
                return getString("DocTopNodeFolderInfo");
            }
            else if (isDocTable(sPath))
            {
                return getString("DocTableFolderInfo", folderName);
            }
            // Any path matching none of the cases gets the generic folder text.
            return getString("Folder");
        }

        private static bool isDocTopNode(string sPath)
        {
            return sPath.CompareTo(TemplateProperties.docTopNodeName) == 0;
        }

        private bool isEmailTopNode(string sPath)
        {
            return sPath.CompareTo(TemplateProperties.emailTopNodeName) == 0;
        }

        private static bool isDocTable(string sPath)
        {
            string folderName = sPath.Split('/').Last();
            if (sPath.StartsWith(TemplateProperties.docTopNodeName))
            {
                // A table is the top node itself when there is one table (no '/') or one level
                // below it (one '/') when there are several. The name is checked against the table
                // list from GetDocTables.
                if (sPath.Count(c => c == '/') == (TemplateProperties.HasMultipleDocTables ? 1 : 0))
                {
                    return TemplateProperties.GetDocTables().Exists(docTable => docTable.Name.CompareTo(folderName) == 0);
                }
            }
            return false;
        }

        private static bool isEmailTable(string sPath)
        {
            string folderName = sPath.Split('/').Last();

            if (sPath.StartsWith(TemplateProperties.emailTopNodeName))
            {
                // Email tables sit exactly one level below the email top node, e.g. "<email top
                // node>/X" has one '/'. The last segment "X" must match an entry from
                // GetEmailTables.
                if (sPath.Count(c => c == '/') == 1)
                {
                    return TemplateProperties.GetEmailTables().Exists(emailTable => emailTable.Name.CompareTo(folderName) == 0);
                }
            }
            return false;
        }
        
        private void setStaticTexts()
        {
            LabelType.Content = getString("Type");
            LabelCreated.Content = getString("Created");
            LabelUsed.Content = getString("Used");
        }

        #region Setters for Info
        private void setName(String name)
        {
            InfoName.Text = name;
        }

        private void setIcon(System.Windows.Media.ImageSource imageSource)
        {
            panelImage.Source = imageSource;
        }

        private void setDescription(String description)
        {
            InfoDesc.Text = description;
        }

        private void setExtension(String extension)
        {
            InfoType.Content = extension;
        }

        private void setAppliedInfo(String appliedInfo)
        {
            InfoLastApplied.Content = appliedInfo;
        }

        private void setCreatedInfo(String createdInfo)
        {
            InfoCreated.Content = createdInfo;
        }

        private void showFileInfo(bool show = true)
        {
            // Called without an argument, the file-only panels are shown.
            Visibility visibility = show ? Visibility.Visible : Visibility.Hidden;

            panelExtraLabels.Visibility = visibility;
            panelExtraData.Visibility = visibility;
        }

        #endregion
        #endregion

        #region GetLanguage
        private string getString(string subkey, params string[] values)
        {
            // Keys are prefixed with the control's runtime type name, so "By" looks up
            // "PropertiesPanel.By". Any values fill placeholders in the bundle text.
            return Nordalix.TemplateManager.Addin.Language.Bundle.GetString(this.GetType().Name + "." + subkey, values);
        }
        #endregion
    }
}
