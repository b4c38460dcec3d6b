using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static Nordalix.TemplateManager.Addin.Language;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Interaction logic for ExplorerItem.xaml. One template or folder icon in the ExplorerView.
    /// The mouse events are handled by TemplateControl through its implicit ExplorerItem style, so
    /// the item itself is the event source seen there.
    /// </summary>
    public partial class ExplorerItem : UserControl
    {
        /// <summary>
        /// Used by OfficeApplication.FindAndSaveDocument to rename the item on its own thread
        /// through the Dispatcher.
        /// </summary>
        public delegate void SetFileNameDelagate(string name, string extension);

        #region Fields

        /// <summary>
        /// The name without extension. A folder keeps its whole name here.
        /// </summary>
        public string _sFileName;
        /// <summary>
        /// The extension without dot, for example "docx". Empty for folders.
        /// </summary>
        public string _sFileExtension;
        /// <summary>
        /// A template's category is the folder it lies in. A folder's category is its own path,
        /// for example "Documents/Offers", which is also the key of the pool holding its contents.
        /// </summary>
        public string _sCategory;
        /// <summary>
        /// The template's ID in the database. Folders have -1.
        /// </summary>
        public int _nID;
        public string _sMadeFor;
        public string _sCreatedBy;
        public string _sCreated;
        public string _sLastApplied;
        public string _sLastAppliedBy;
        public string _sDescription;

        /// <summary>
        /// Folders and templates share the pools and the view and are told apart by this.
        /// </summary>
        public bool IsFolder { get; private set; }

        /// <summary>
        /// While set, characters that TemplateControl.IsNotValid rejects cannot be typed or pasted
        /// into the name.
        /// </summary>
        private bool _bValidateInput;

        #endregion

        #region Constructors

        /// <summary>
        /// The policy and sLastAccessUser are part of the callers' argument list; the item does
        /// not keep them. A folder passes its name without extension, id -1 and its own path as
        /// category.
        /// </summary>
        public ExplorerItem(string sNameWithExtension, string sMadeFor, string sPolicy, string sCreatedBy, string sLastAccessUser,
            string sCreated, string sLastApplied, string sLastAppliedBy, string sCategory, string sDescription,
            bool bIsFolder, int nID)
        {
            InitializeComponent();

            IsFolder = bIsFolder;
            _sMadeFor = sMadeFor;
            _sCreatedBy = sCreatedBy;
            _sCreated = sCreated;
            _sLastApplied = sLastApplied;
            _sLastAppliedBy = sLastAppliedBy;
            _sCategory = sCategory;
            _sDescription = sDescription;
            _nID = nID;
            _sFileExtension = string.Empty;
            _bValidateInput = false;

            SetFileName(sNameWithExtension);
            ImageIcon.Source = GetIconSource();
        }

        #endregion

        #region Public Methods

        public void Select()
        {
            SelectionBorder.BorderBrush = Brushes.LightBlue;
            SelectionBorder.Background = new SolidColorBrush(Color.FromRgb(226, 240, 252));
        }

        public void Unselect()
        {
            SelectionBorder.BorderBrush = Brushes.Transparent;
            SelectionBorder.Background = Brushes.Transparent;
        }

        public void SetIcon(ImageSource imageSource)
        {
            ImageIcon.Source = imageSource;
        }

        /// <summary>
        /// A template gets the image of its type, for example "docx.png". A folder gets the icon
        /// registered for its path in IconStore, such as a table's icon, or else the folder icon.
        /// </summary>
        public ImageSource GetIconSource()
        {
            if (IsFolder)
            {
                return IconStore.GetCategoryIconLarge(_sCategory);
            }

            return new BitmapImage(new Uri(IconStore.IconPath + _sFileExtension + ".png", UriKind.Relative));
        }

        /// <summary>
        /// The lower-case text that every search word must occur in: the name with extension and
        /// the description.
        /// </summary>
        public string GetSearchString()
        {
            return (GetFileName() + " " + _sDescription).ToLower();
        }

        /// <summary>
        /// Returns "name.extension" for a template and the plain name for a folder.
        /// </summary>
        public string GetFileName()
        {
            if (IsFolder)
            {
                return _sFileName;
            }

            return _sFileName + "." + _sFileExtension;
        }

        /// <summary>
        /// A template's name is split at its last '.', so "a.b.docx" gives name "a.b" and extension
        /// "docx". A name without '.' keeps the current extension. A folder keeps the whole text.
        /// </summary>
        public void SetFileName(string sNameWithExtension)
        {
            int index = sNameWithExtension.LastIndexOf('.');
            if (IsFolder || index < 0)
            {
                SetFileName(sNameWithExtension, _sFileExtension);
            }
            else
            {
                SetFileName(sNameWithExtension.Substring(0, index), sNameWithExtension.Substring(index + 1));
            }
        }

        public void SetFileName(string sName, string sExtension)
        {
            _sFileName = sName;
            _sFileExtension = sExtension;
            LabelFileName.Text = GetFileName();
        }

        /// <summary>
        /// System folders are the two top nodes and the table folders, which Delete and F2 leave
        /// alone.
        /// </summary>
        public bool IsSystemFolder()
        {
            return IsFolder && TemplateProperties.IsSystemCategory(_sCategory);
        }

        #endregion

        #region Name editing

        public void MakeNameEditable()
        {
            LabelFileName.IsReadOnly = false;
            LabelFileName.IsHitTestVisible = true;
            LabelFileName.Focusable = true;
            LabelFileName.Background = Brushes.White;
            LabelFileName.BorderThickness = new Thickness(1);
            LabelFileName.Focus();
            // Only the name is selected, so typing keeps the extension.
            LabelFileName.Select(0, _sFileName.Length);
        }

        /// <summary>
        /// Ends editing and shows the stored name again. TemplateControl restores _sFileName
        /// before calling this.
        /// </summary>
        public void CancelNameEditing()
        {
            EndNameEditing();
            LabelFileName.Text = GetFileName();
        }

        /// <summary>
        /// Ends editing and stores the given name. A renamed folder's path ends with the new name,
        /// for example "Documents/Old" becomes "Documents/New".
        /// </summary>
        public void ConfirmNameChange(string sNameWithExtension)
        {
            EndNameEditing();
            SetFileName(sNameWithExtension);

            if (IsFolder && _sCategory.LastIndexOf('/') > 0)
            {
                _sCategory = _sCategory.Substring(0, _sCategory.LastIndexOf('/')) + "/" + _sFileName;
            }
        }

        public void ValidateInput()
        {
            _bValidateInput = true;
        }

        public void StopValidation()
        {
            _bValidateInput = false;
        }

        /// <summary>
        /// Making the name box unfocusable moves keyboard focus up to the view, so the keys go on
        /// reaching TemplateControl.
        /// </summary>
        private void EndNameEditing()
        {
            LabelFileName.IsReadOnly = true;
            LabelFileName.IsHitTestVisible = false;
            LabelFileName.Focusable = false;
            LabelFileName.Background = Brushes.Transparent;
            LabelFileName.BorderThickness = new Thickness(0);
        }

        #endregion

        #region Event handlers

        private void LabelFileName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (_bValidateInput && TemplateControl.IsNotValid(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pasted text does not pass through PreviewTextInput, so a paste holding a rejected
        /// character is refused whole.
        /// </summary>
        private void LabelFileName_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!_bValidateInput)
            {
                return;
            }

            string sPasted = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (sPasted != null && TemplateControl.IsNotValid(sPasted))
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// The details are read when the tooltip opens, so a changed name or description shows at
        /// once. A folder shows its name only.
        /// </summary>
        private void LayoutRoot_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            ToolTipName.Text = GetFileName();

            Visibility fileInfoVisibility = IsFolder ? Visibility.Collapsed : Visibility.Visible;
            ToolTipCreated.Visibility = fileInfoVisibility;
            ToolTipLastApplied.Visibility = fileInfoVisibility;
            ToolTipDescription.Visibility = string.IsNullOrEmpty(_sDescription) ? Visibility.Collapsed : Visibility.Visible;
            ToolTipDescription.Text = _sDescription;

            if (!IsFolder)
            {
                ToolTipCreated.Text = GetInfoLine("ExplorerItem.Created", _sCreated, _sCreatedBy);
                ToolTipLastApplied.Text = GetInfoLine("ExplorerItem.LastApplied", _sLastApplied, _sLastAppliedBy);
            }
        }

        /// <summary>
        /// For example "Created: 2024-01-31 by Anna"; the user part is left out when no user is
        /// known.
        /// </summary>
        private static string GetInfoLine(string sLabelKey, string sWhen, string sWho)
        {
            string sLine = Bundle.GetString(sLabelKey) + " " + sWhen;
            if (!string.IsNullOrEmpty(sWho))
            {
                sLine += " " + Bundle.GetString("ExplorerItem.By") + " " + sWho;
            }
            return sLine;
        }

        #endregion
    }
}
