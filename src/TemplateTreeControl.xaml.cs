/*
 * Shows template categories as a WPF tree with two top nodes, doc for documents and mail for
 * email, whose items are XmlElements in the XmlDocument behind the TreeViewData XmlDataProvider.
 * At construction an XElement tree is built from the category paths TemplateProperties reports,
 * then parsed into that document. From then on folders are added, renamed and removed by editing
 * the bound XmlElements directly. Each element carries header (the shown name), category (the
 * slash-separated full path) and two visibility attributes that switch its row between a TextBlock
 * and a rename TextBox. The parent TemplateControl, set through ParentControl, receives
 * selections, drops, renames and icon changes. GetTreeViewItem finds rows by path, expanding
 * collapsed items so their containers exist.
 */
using Nordalix.Database.Administration.Full;
using static Nordalix.TemplateManager.Addin.Language;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using TM = Nordalix.TemplateManager.Addin;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Interaction logic for TemplateTreeControl
    /// </summary>
    public partial class TemplateTreeControl : UserControl
    {
        /// <summary>
        /// Backing field for ParentControl. It is null after construction, and most handlers here
        /// dereference it without a check, so the owning TemplateControl has to assign
        /// ParentControl before the tree is used.
        /// </summary>
        TemplateControl parentTemplateControl;

        /// <summary>
        /// last selected TreeItem
        /// </summary>
        Border _selectedTreeItem;
        /// <summary>
        /// Header captured by ChangeNameOnFolder at the start of each commit. textBoxEdit_LostFocus
        /// puts it back when an edit leaves the header empty; while it is still empty no commit has
        /// run yet, and a fresh unique default name is generated instead.
        /// </summary>
        string _sOldFileName;

        /// <summary>
        /// Root &lt;treeviewdata&gt; element that LoadTemplatesInDataProver fills with doc and mail
        /// children and their category descendants. The tree binds to a separate XmlDocument parsed
        /// from it, so renames, additions and removals made later on the bound document are not
        /// reflected here.
        /// </summary>
        XElement _xElem;
        /// <summary>
        /// Set by textBlockEdit_IsVisibleChanged to the TreeViewItem that owns the TextBlock whose
        /// visibility changed.
        /// </summary>
        TreeViewItem _tviCurrentEditedItem;

        /// <summary>
        /// Popup from the control's resources, anchored to the selected row and opened when text
        /// typed or inserted into the rename TextBox fails TemplateControl.IsNotValid; Return,
        /// Escape, Backspace, Space, a valid text change and a committing lost focus close it.
        /// </summary>
        Popup _PopupIllegalChar;

        /// <summary>
        /// Constructor
        /// </summary>
        public TemplateTreeControl()
        {
            // Must run first: LoadTemplatesInDataProver looks up the TreeViewData resource and the
            // popup is fetched from Resources, and both come from the XAML.
            InitializeComponent();
            // The root is in no namespace, so unprefixed XPath steps such as doc, mail and
            // category select its children.
            _xElem = XElement.Parse("<treeviewdata xmlns=\"\"/>");
            // Builds the category tree and hands it to the XmlDataProvider before the remaining
            // fields are set.
            LoadTemplatesInDataProver();

            _sOldFileName = string.Empty;

            parentTemplateControl = null;
            _selectedTreeItem = null;

            _tviCurrentEditedItem = null;
            // SetTexts casts this popup's content without a null check, so the illegalCharPopup
            // resource has to exist and be a Popup.
            _PopupIllegalChar = Resources["illegalCharPopup"] as Popup;

            // Runs after the popup is fetched because it writes the popup's label text.
            SetTexts();
        }

        /// <summary>
        /// Localizes the context menu items and the illegal-character popup through
        /// Bundle.GetString.
        /// </summary>
        private void SetTexts()
        {
            CMNewFolder.Header = Bundle.GetString("TemplateTreeControl.CMNewFolder");
            CMNewFolder.ToolTip = Bundle.GetString("TemplateTreeControl.CMNewFolder_tooltip");
            CMChangeName.Header = Bundle.GetString("TemplateTreeControl.CMChangeName");
            CMChangeName.ToolTip = Bundle.GetString("TemplateTreeControl.CMChangeName_tooltip");
            CMRemove.Header = Bundle.GetString("TemplateTreeControl.CMRemove");
            CMRemove.ToolTip = Bundle.GetString("TemplateTreeControl.CMRemove_tooltip");
            // The label is reached by position: the popup's child is a Grid whose first child is a
            // Canvas whose second child is the Label, so reordering those elements in XAML breaks
            // these casts.
            var grid = (Grid)this._PopupIllegalChar.Child;
    		var canvas = (Canvas)grid.Children[0];
    		var label = (Label)canvas.Children[1];
            // The localized message is followed by a line break and the characters
            // TemplateControl._sIllegalChars holds, with a backslash appended after them.
            label.Content = Bundle.GetString("TemplateTreeControl.IllegalCharPopupText") + "\r\n" + TemplateControl._sIllegalChars + "\\";
        }
        #region external methods

        /// <summary>
        /// Property containing the  parent templatecontrol 
        /// </summary>
        public TemplateControl ParentControl
        {
            get { return parentTemplateControl; }
            set { parentTemplateControl = value; }
        }

        /// <summary>
        /// loads all doc and email categories from the .adc and 
        /// sets this to the embedded data
        /// </summary>
        public void LoadTemplatesInDataProver()
        {
            // Its Document is replaced at the end of this method, which rebinds the whole tree.
            XmlDataProvider xmldp = (XmlDataProvider)FindResource("TreeViewData");

            #region doc block
            // Create top node if not exists
            if (_xElem.XPathSelectElement("doc") == null)
            {
                // The doc top node uses the same name for header and category; the existence check
                // keeps repeated calls from adding a second one.
                _xElem.Add(XElement.Parse("<doc header=\"" + TemplateProperties.docTopNodeName +
                                          "\" category=\"" + TemplateProperties.docTopNodeName + "\"/>"));
            }

            // Get all the paths and checkif they exsist in xml tree
            TemplateProperties.GetDocCategories().ForEach(delegate (string sCatItem)
            {
                // Empty category strings are skipped; every other path is merged by
                // AddCategoryToXml under the doc element, located through its header attribute.
                if (sCatItem != "")
                    AddCategoryToXml(sCatItem, "doc[@header = '" + TemplateProperties.docTopNodeName + "']");
            });
            #endregion

            #region email block
            // When both top nodes are new, mail is added after doc, so doc sits at index 0 and
            // mail at index 1, the positions GetTreeViewItem relies on.
            if (_xElem.XPathSelectElement("mail") == null)
            {
                _xElem.Add(XElement.Parse("<mail header=\"" + TemplateProperties.emailTopNodeName +
                                          "\" category=\"" + TemplateProperties.emailTopNodeName + "\"/>"));
            }
            
            // Get all the categories and check if they exist in xml tree
            TemplateProperties.GetEmailCategories().ForEach(delegate (string sCatItem)
            {
                // Same merge as the doc block, rooted at the mail element.
                if (sCatItem != "")
                    AddCategoryToXml(sCatItem, "mail[@header = '" + TemplateProperties.emailTopNodeName + "']");
            });
            #endregion

            // XmlDataProvider works with the System.Xml DOM, so the XElement tree is serialized
            // and parsed into a new XmlDocument. Each call replaces the provider's document, and
            // changes made only in the previous bound document, such as renames or folders added
            // from the context menu, are not carried over.
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(_xElem.ToString());
            xmldp.Document = xd;
        }

        /// <summary>
        /// Sets the icon of the items without templates to the image of the assigned table
        /// </summary>
        public void SetEmailFolderIcons()
        {
            //for the email catergories
            TemplateProperties.GetEmailTables().ForEach(
                delegate (Table table)
            {
                // Folder paths join the email top node name and the table name with a slash, e.g.
                // top node T and table Orders give T/Orders.
                string category = TemplateProperties.emailTopNodeName + "/" + table.Name;
                // GetTreeViewItem may temporarily expand rows and wait on the dispatcher while it
                // searches.
                TreeViewItem tvi = GetTreeViewItem(category);

                if (tvi != null)
                {
                    // The small icon is the Image named icon inside the row's category data
                    // template; when the row or the image is not found only the icon view is
                    // updated.
                    Image imgIcon = GetHierarchicalDataControl<Image>(new DataTemplateKey("category"), tvi, "icon");

                    if (imgIcon != null)
                    {
                        //set icon for this level
                        imgIcon.Source = IconStore.GetCategoryIconSmall(category);
                    }
                }
                //set the iconview image
                ParentControl.ChangeIconOnFolder(category, IconStore.GetCategoryIconLarge(category));
            });
        }

        /// <summary>
        /// Sets the icon of the items without templates to the image of the assigned tables
        /// </summary>
        public void SetDocumentsFolderIcons()
        {
            // With several document tables each table appears as a folder under the doc top node
            // and is handled like the email tables; with one table the doc top node itself stands
            // for it.
            if (TemplateProperties.HasMultipleDocTables)
            {
                TemplateProperties.GetDocTables().ForEach(
                    delegate (Table table)
                    {
                        // Same path scheme as for email tables: doc top node name, slash, table
                        // name.
                        string category = TemplateProperties.docTopNodeName + "/" + table.Name;
                        TreeViewItem tvi = GetTreeViewItem(category);

                        if (tvi != null)
                        {
                            Image imgIcon = GetHierarchicalDataControl<Image>(new DataTemplateKey("category"), tvi, "icon");

                            if (imgIcon != null)
                            {
                                //set icon for this level
                                imgIcon.Source = IconStore.GetCategoryIconSmall(category);
                            }
                        }
                        // The large icon in the parent's icon view is set for each table, whether
                        // or not its tree row was found.
                        ParentControl.ChangeIconOnFolder(category, IconStore.GetCategoryIconLarge(category));
                    });
            }
            else
            {
                // single table document only one toplevel node
                string category = TemplateProperties.docTopNodeName;
                // GetTreeViewItem resolves the doc top node directly as container index 0.
                TreeViewItem tvi = GetTreeViewItem(category);

                if (tvi != null)
                {
                    // The top node is rendered with the doc data template, so its Image is looked
                    // up through that key rather than category.
                    Image imgIcon = GetHierarchicalDataControl<Image>(new DataTemplateKey("doc"), tvi, "icon");
                    // Check if the document table exists with templates
                    if (TemplateProperties.GetDocTables().Count > 0)

                    {
                        if (imgIcon != null)
                        {
                            //set icon for this level
                            imgIcon.Source = IconStore.GetCategoryIconSmall(category);
                        }
                    }
                    else
                    {
                        // With no document tables at all, the NoDocumentTables message goes
                        // through Oops.LogAndBox and the icon is left unchanged.
                        Oops.LogAndBox("TemplateTreeControl.NoDocumentTables");
                    }

                }
            }
        }

        #endregion external methods

        /// <summary>
        /// compares category names to their topnode name
        /// </summary>
		/// <param name="sCategory">Category to compare</param>
        /// <returns>True if category is topnode</returns>
        private bool IsTopnode(string sCategory)
        {
            // Case-insensitive match against either top node name; AddCategoryToXml uses it to
            // skip path segments that name a top node rather than a folder.
            return String.Compare(sCategory, TemplateProperties.docTopNodeName, true) == 0 ||
                   String.Compare(sCategory, TemplateProperties.emailTopNodeName, true) == 0;
		}

        /// <summary>
        /// Quotes a value as an XPath string literal
        /// </summary>
        /// <param name="sValue">Value to quote</param>
        /// <returns>XPath string literal</returns>
        private static string ToXPathLiteral(string sValue)
        {
            // XPath 1.0 string literals have no escape syntax, so the quote character is chosen by
            // content; a null value becomes ''.
            if (sValue == null)
                sValue = string.Empty;
            // No apostrophe: wrap in apostrophes, e.g. Sales becomes 'Sales'.
            if (!sValue.Contains("'"))
                return "'" + sValue + "'";
            // Apostrophe but no double quote: wrap in double quotes, e.g. Bob's becomes "Bob's".
            if (!sValue.Contains("\""))
                return "\"" + sValue + "\"";
            // Both quote kinds: split at each apostrophe and rejoin with concat, e.g. a'b"c
            // becomes concat('a', "'", 'b"c').
            return "concat('" + sValue.Replace("'", "', \"'\", '") + "')";
        }

		/// <summary>
		/// Creates categories in the treeview's template
		/// </summary>
		/// <param name="sCategory">Category to compare with those in the TemplateUtility</param>
		/// <param name="sXpath">Path to the nested subcategory</param>
        private void AddCategoryToXml(string sCategory, string sXpath)
        {
            // Walks a slash-separated path one segment at a time, ensuring each level exists under
            // the previous one and extending sXpath to the element just ensured. Example:
            // Sales/Offers under the doc XPath first ensures a Sales element with category Sales,
            // then an Offers element with category Sales/Offers inside it.
            Boolean bFirst = true;
            // Path accumulated up to the current segment; it becomes the category attribute of an
            // element created for that segment.
            string sRealCategory = "";  // Used to not create a partial tree, e.g. document/template/category instead of just category

            // Account for sub folders - if this is ever used for categories e.g. in addin lang file template/subtemplate, need to change this and do it "the right way".
            sCategory.Split('/').ToList().ForEach(delegate (string sCat)
            {
                // The first segment starts the path without a leading slash.
                if (bFirst)
                {
                    sRealCategory = sCat;
                    bFirst = false;
                }
                else
                    sRealCategory += '/' + sCat;

                // A segment naming a top node stays in sRealCategory but is neither created nor
                // added to the XPath, e.g. for T/Sales, with T the doc top node, Sales is created
                // with category T/Sales.
                if (!IsTopnode(sCat))
                {
				    CheckIfXmlCategoryExists(sXpath, sCat, sRealCategory);
                    // Descends with the same case-insensitive header test CheckIfXmlCategoryExists
                    // uses: translate lowercases A–Z and the listed accented capitals in header,
                    // and the segment is lowercased before quoting, so Sales and SALES reach the
                    // same element.
                    sXpath += "/category[translate(@header, 'ABCDEFGHIJKLMNOPQRSTUVWXYZÅÄÖÆØŠŽ', 'abcdefghijklmnopqrstuvwxyzåäöæøšž') = " +
                        ToXPathLiteral(sCat.ToLower()) + "]";
                }
            });
        }

		/// <summary>
		/// Checks if all the categories are added to the treeview template
		/// </summary>
		/// <param name="sBaseXpath">The path to the nested subcategory to be checked</param>
		/// <param name="sCategory">The name of the WPF object to be added to the TreeView</param>
		/// <param name="sRealCategory">Unicode escapes the header so that it's name can include sprcial characters in XML</param>
        private void CheckIfXmlCategoryExists(string sBaseXpath, string sCategory, string sRealCategory)
        {
            XElement xElem;
            // Predicate identical to the one AddCategoryToXml appends after this call, so an
            // element created here is the one the next segment descends into.
            string sElemXpath = sBaseXpath + "/category[translate(@header, 'ABCDEFGHIJKLMNOPQRSTUVWXYZÅÄÖÆØŠŽ', 'abcdefghijklmnopqrstuvwxyzåäöæøšž') = " +
                ToXPathLiteral(sCategory.ToLower()) + "]";
            // An existing match in any letter case means nothing is added; the first element
            // created keeps its header and category.
            xElem = _xElem.XPathSelectElement(sElemXpath);
            if (xElem == null)
            {
                // If the parent XPath selects nothing, the segment is silently not created.
                xElem = _xElem.XPathSelectElement(sBaseXpath);
                // Both values are spliced into XML text for XElement.Parse, where a bare ampersand
                // makes the parse fail; after parsing, the attributes hold the plain ampersand
                // again.
                sCategory = sCategory.Replace("&", "&amp;");    // Unicode escape
                sRealCategory = sRealCategory.Replace("&", "&amp;");
                // New folders start in display mode: TextBox collapsed, TextBlock visible.
                if (xElem != null)
                    xElem.Add(XElement.Parse("<category header=\"" + sCategory + "\" category=\"" +
                                             sRealCategory + "\" TBoxVisibility=\"Collapsed\" TBlockVisibility=\"Visible\"/>"));
            }
        }

        /// <summary>
        /// Handler of event when new treeview item is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeViewControl_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Items are XmlElements because the tree is bound to the provider's XmlDocument. A
            // null new value, such as after the selected element is removed, is ignored.
            XmlElement xmlElemOld = (XmlElement)e.OldValue;
            XmlElement xmlElem = (XmlElement)e.NewValue;
            if (xmlElem == null)
                return;

            // Identical markup counts as no change, which also skips the update when two distinct
            // elements serialize to the same text.
            if ((xmlElemOld != null) && (xmlElemOld.OuterXml.Equals(xmlElem.OuterXml, StringComparison.CurrentCulture)))
                return;

            string sCatCurItem = xmlElem.Attributes["category"].Value;

			// The parent learns the selected path before the remove button state is set.
			parentTemplateControl.SelectCategory(sCatCurItem);

            // SetRemoveButtonStatus gets false for the two top node names and for any category in
            // the list GetEmailCategories returns; Contains is an exact, case-sensitive match.
            List<string> categories = TemplateProperties.GetEmailCategories();

            categories.Add(TemplateProperties.docTopNodeName);
            categories.Add(TemplateProperties.emailTopNodeName);

            if (categories.Contains(sCatCurItem))
                parentTemplateControl.menuControl.SetRemoveButtonStatus(false);
            else
                parentTemplateControl.menuControl.SetRemoveButtonStatus(true);
        }

        /// <summary>
        /// Selects the folder in the propertypanel if its torn off
        /// </summary>
        /// <param name="sCategory">category of new folder</param>
        private void SetPropertyPanel(String sCategory)
        {
            // Only a torn-off properties panel is updated; otherwise nothing happens here.
            if (parentTemplateControl.IsTearedOff())
                parentTemplateControl.propertiesPanel.SetFolder(sCategory);
        }

        /// <summary>
        /// Checks for scenario when right-dragging a file directly to an empty folder - at this point it does not exist ( > 4.0 only)
        /// </summary>
        /// <param name="sCategory"></param>
        /// <returns></returns>
        internal List<string> GetDummyCategoriesFromXML(string sCategory)
        {
            // Checks if an item is cached but not yet in the folder due to deferral of db write, and therefore missing in xml data
            List<string> categories = new List<string>();
            // Inspects only the direct children of the given category's row. Children whose
            // containers are not generated are skipped, and a missing row yields an empty list. A
            // child counts when TemplateProperties lists no template files for it.
            TreeViewItem tviCategory = GetTreeViewItem(sCategory);
            if (tviCategory != null)
            {
                for (int i = 0; i < tviCategory.Items.Count; i++)
                {
                    TreeViewItem tviCatItem = tviCategory.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                    if (tviCatItem != null)
                    {
                        XmlElement xElem = tviCatItem.DataContext as XmlElement;
                        string sCatItem = xElem.Attributes["category"].Value;
                        if (IsDummyFolder(sCatItem))
                            categories.Add(sCatItem);
                    }
                }
            }
            // Sorted with the default string comparer before returning.
            categories.Sort();
            return categories;
        }

        private bool IsDummyFolder(string sCategory)
        {
           // The file sequence is fully materialized and counted; zero files means the folder
           // qualifies.
           return TemplateProperties.GetTemplateFiles(sCategory).ToList().Count == 0;
        }

        /// <summary>
        /// Handles a drop on a row, both for files from outside the application and for items
        /// dragged within it.
        /// </summary>
        private void _OnDrop(object sender, DragEventArgs e)
        {
            // OriginalSource is the innermost element hit, whose DataContext is inherited from the
            // row, so a drop on a row's icon or text resolves to that row's category.
            var xmlelement = (e.OriginalSource as FrameworkElement)?.DataContext as XmlElement;
            var catCurItem = xmlelement?.Attributes["category"]?.Value;
            // Feedback is reset and the event marked handled before any check, so the feedback
            // clears even when the drop is ignored, and enclosing elements do not handle the same
            // drop again.
            ParentControl.ResetVisualDragDropFeedback();

            e.Handled = true;

            // A drop on something without a category attribute does nothing.
            if (catCurItem == null)
                return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop)) // External drop
            {
                // Dropped files are passed with the copy flag set to true, so external files are
                // always copied; no ExplorerItem is passed.
                ParentControl.HandleDrop(true, e.Data.GetData(DataFormats.FileDrop, true) as string[], null, catCurItem);
            }
            else // Internal Drop
            {
                // Internal drags are copies only while Ctrl is held, moves otherwise.
                var bIsCopyDrag = (e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey;
                // The payload is stored under ExplorerItem's full type name; any other data yields
                // null and the drop is ignored.
                ExplorerItem explorerItem = (ExplorerItem) e.Data.GetData(typeof(ExplorerItem).FullName);
                if (explorerItem == null)
                    return;
                ParentControl.HandleDrop(bIsCopyDrag, null, explorerItem, catCurItem);
            }
        }

        /// <summary>
        /// Hover highlight for rows other than the selected one, which has its own hover handlers
        /// that only change opacity.
        /// </summary>
        private void _OnMouseEnter(object sender, MouseEventArgs e)
        {
            Border itemBorder = sender as Border;

            // Skipping the selected border keeps hover styling from overwriting its selection
            // gradient.
            if ((itemBorder == null) || (itemBorder == _selectedTreeItem))
                return;

            itemBorder.CornerRadius = new CornerRadius(3, 3, 3, 3);
            itemBorder.BorderBrush = System.Windows.Media.Brushes.LightBlue;
            itemBorder.Background = System.Windows.Media.Brushes.Azure;
        }

        /// <summary>
        /// Restores the plain white look, again leaving the selected row alone.
        /// </summary>
        private void _OnMouseLeave(object sender, MouseEventArgs e)
        {
            Border itemBorder = sender as Border;

            if ((itemBorder == null) || (itemBorder == _selectedTreeItem))
                return;

            itemBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);
            itemBorder.BorderBrush = System.Windows.Media.Brushes.White;
            itemBorder.Background = System.Windows.Media.Brushes.White;
        }

        /// <summary>
        /// Decides on entering a row whether the dragged data may be dropped there and passes that
        /// to the parent's feedback.
        /// </summary>
        private void _OnDragEnter(object sender, DragEventArgs eDrag)
        {
            // Unlike _OnDrop this uses sender, the element the handler is attached to, rather than
            // the innermost element hit.
            var targetElem = (sender as FrameworkElement)?.DataContext as XmlElement;
            var newCategory = targetElem?.Attributes["category"].Value;
            var folderName = targetElem?.Attributes["header"].Value;
            // True only when the target is exactly the email top node (ordinal comparison); both
            // branches below set the error flag in that case.
            var isDropOnEmail = newCategory?.Equals(TM.TemplateProperties.emailTopNodeName, StringComparison.Ordinal) ?? false;

            eDrag.Handled = true;
            parentTemplateControl.EnableVisualDragDropFeedback();

            if (eDrag.Data.GetDataPresent(DataFormats.FileDrop)) // External drop
            {
                var files = eDrag.Data.GetData(DataFormats.FileDrop, true) as string[];
                // Every dropped file must pass IsCorrectExternalFileDrop for the target category;
                // a missing file list counts as incorrect.
                var isCorrectFile = files?.All(file => parentTemplateControl.IsCorrectExternalFileDrop(file, newCategory)) ?? false;
                // Example: valid files over the email top node give isCorrectFile true but still
                // set the error flag, while SetDragFeedback receives true.
                parentTemplateControl.ErrorFeedback = !isCorrectFile || isDropOnEmail;

                parentTemplateControl.SetDragFeedback(isCorrectFile, true, folderName, eDrag);
            }
            else // Internal Drop
            {
                // Anything other than an ExplorerItem payload sets the error flag and ends the
                // check.
                var folder = (ExplorerItem)eDrag.Data.GetData(typeof(ExplorerItem).FullName);

                // Compare toplevel no need to drop in docs for email and vice versa
                parentTemplateControl.ErrorFeedback = folder == null;
                if (folder == null) return;

                var bIsCopyDrag = (eDrag.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey;

                XmlElement xmlElem;
                // The source top node is taken from the selected row's category, or from the first
                // top-level container (the doc top node) when nothing is selected yet.
                if (_selectedTreeItem != null)
                    xmlElem = _selectedTreeItem.DataContext as XmlElement;
                else
                    xmlElem = ((TreeViewItem)treeViewControl.ItemContainerGenerator.ContainerFromIndex(0)).DataContext as XmlElement;

                var selectedTopNode = xmlElem.Attributes["category"].Value;
				var isSameTopnode = TM.TemplateProperties.CheckIfSameTopnode(newCategory, selectedTopNode);
			
                // Example: with a doc folder selected, entering an email folder makes
                // isSameTopnode false and sets the error flag.
                parentTemplateControl.ErrorFeedback = !isSameTopnode || isDropOnEmail; // Both need to be true for succes, thus the negation
                parentTemplateControl.SetDragFeedback(isSameTopnode, bIsCopyDrag, folderName, eDrag);
            }
        }

        private void _OnDragOver(object sender, DragEventArgs eDrag)
        {
            // Any FileDrop payload forces copy, in line with _OnDrop copying external files; for
            // internal drags Ctrl selects copy.
            var isCopyDrag = (eDrag.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey || eDrag.Data.GetData(DataFormats.FileDrop) != null;
            parentTemplateControl.UpdateDragFeedback(isCopyDrag);
            // Effects drive the system drag cursor, keeping it in step with the parent's copy or
            // move feedback.
            eDrag.Effects = isCopyDrag ? DragDropEffects.Copy : DragDropEffects.Move;
            eDrag.Handled = true;
        }

        private void _OnDragLeave(object sender, DragEventArgs eDrag)
        {
            // Type.ToString() gives the same full type name that _OnDragEnter and _OnDrop use as
            // the data key.
            var folder = (ExplorerItem)eDrag.Data.GetData(typeof(ExplorerItem).ToString());

            // Compare toplevel
            parentTemplateControl.ErrorFeedback = folder == null;
            // For an internal drag the error flag ends up false and SetDragFeedback gets false
            // flags and no folder name; for an external drag the flag stays true. Visual feedback
            // is reset in both cases.
            if (folder != null)
            {
                parentTemplateControl.ErrorFeedback = false;
                parentTemplateControl.SetDragFeedback(false, false, null, eDrag);
            }

            ParentControl.ResetVisualDragDropFeedback();
        }

        /// <summary>
        /// Applies the selection look to a row border. Besides the mouse event it is called with a
        /// null event from SelectTreeNode and ChangeNameOnFolder, so e is not read and sender has
        /// to be the row's Border.
        /// </summary>
        private void treeViewControl_IsSelected(object sender, MouseButtonEventArgs e)
        {
            // Only one folder able to be selected
            Border itemBorder = sender as Border;

            // The previous selection returns to an unhighlighted state with no background brush.
            if (_selectedTreeItem != null)
            {
                //last selected is old
                _selectedTreeItem.CornerRadius = new CornerRadius(0, 0, 0, 0);
                _selectedTreeItem.BorderBrush = Brushes.White;
                _selectedTreeItem.Background = null;
            }

            //get graders for background
            itemBorder.CornerRadius = new CornerRadius(3, 3, 3, 3);
            itemBorder.BorderBrush = System.Windows.Media.Brushes.LightGray;
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
            linearGradientBrush.StartPoint = new System.Windows.Point(0.5, 0.0);
            linearGradientBrush.EndPoint = new System.Windows.Point(0.5, 1);
            linearGradientBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(226, 254, 255), 1.0));
            linearGradientBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(241, 255, 255), 0.0));

            itemBorder.Background = linearGradientBrush;
            itemBorder.BorderBrush = System.Windows.Media.Brushes.LightBlue;

            // The property panel is pointed at the parent's _sSelectedCategory, not at this row's
            // own data.
            SetPropertyPanel(parentTemplateControl._sSelectedCategory);
            itemBorder.Background = linearGradientBrush;
            // The opacity hover handlers act on _selectedTreeItem regardless of sender, so they
            // are moved from the old border to the new one; otherwise hovering the old row would
            // dim the new selection.
            if (_selectedTreeItem != null)
            {
                _selectedTreeItem.MouseEnter -= _selectedTreeItem_MouseEnter;
                _selectedTreeItem.MouseLeave -= _selectedTreeItem_MouseLeave;
            }
            _selectedTreeItem = itemBorder;
            // Clears the selection in the parent's icon view so only one of the two views shows a
            // selection.
            parentTemplateControl.iconView.UnSelectSelected();
            _selectedTreeItem.MouseEnter += _selectedTreeItem_MouseEnter;
            _selectedTreeItem.MouseLeave += _selectedTreeItem_MouseLeave;
        }

        /// <summary>
        /// Dims the selected row's background brush to 0.6 opacity while the pointer is outside it;
        /// it acts on _selectedTreeItem, not on sender.
        /// </summary>
        void _selectedTreeItem_MouseLeave(object sender, MouseEventArgs e)
        {
            _selectedTreeItem.Background.Opacity = 0.6;
        }

        /// <summary>
        /// Restores full opacity while the pointer is over the selected row.
        /// </summary>
        void _selectedTreeItem_MouseEnter(object sender, MouseEventArgs e)
        {
            _selectedTreeItem.Background.Opacity = 1;
        }

        /// <summary>
        /// grayscales selected treeitem background
        /// </summary>
        public void SetGreyBackground()
        {
            // Keeps the selected row marked but in grey; the next treeViewControl_IsSelected call
            // replaces this brush with the blue gradient. Nothing happens when no row is selected.
            if (_selectedTreeItem != null)
            {
                LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
                linearGradientBrush.StartPoint = new System.Windows.Point(0.5, 0.0);
                linearGradientBrush.EndPoint = new System.Windows.Point(0.5, 1);
                linearGradientBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(248, 248, 248), 0.0));
                linearGradientBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(229, 229, 229), 1.0));
                _selectedTreeItem.Background = linearGradientBrush;
                _selectedTreeItem.BorderBrush = System.Windows.Media.Brushes.AliceBlue;
            }
        }

        /// <summary>
        /// Search for the specified item in the treeview
        /// </summary>
        /// <param name="sCategory"></param>
        /// <returns></returns>
        public TreeViewItem GetTreeViewItem(string sCategory)
        {
            // Top nodes are resolved by position, doc at index 0 and mail at index 1, matching the
            // order LoadTemplatesInDataProver adds them; these tests are exact and case-sensitive.
            if (sCategory == TemplateProperties.docTopNodeName)
                return treeViewControl.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            if (sCategory == TemplateProperties.emailTopNodeName)
                return treeViewControl.ItemContainerGenerator.ContainerFromIndex(1) as TreeViewItem;

            TreeViewItem tviItem = null;
            // Any other path is searched under each top-level item in turn; the first match wins
            // and null is returned when none has it.
            for (int i = 0; i < treeViewControl.Items.Count; i++)
            {
                TreeViewItem tvDocs = treeViewControl.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                tviItem = IterTreeView(tvDocs, sCategory);
                if (tviItem != null)
                    return tviItem;
            }
            return tviItem;
        }

        /// <summary>
        /// Recursive function to expfand to the searched for item
        /// </summary>
        /// <param name="tViewItem"></param>
        /// <param name="sCategory"></param>
        /// <returns></returns>
        private TreeViewItem IterTreeView(TreeViewItem tViewItem, string sCategory)
        {
            // Depth-first search that prunes branches by path prefix and expands collapsed items
            // on the way so their child containers exist. expand records whether the item was open
            // on entry, so a fruitless search collapses it again while a successful one leaves the
            // path to the target open.
            bool expand = tViewItem.IsExpanded, correctTop = true;

            string[] sSearchedItemSplit = sCategory.Split('/');
            string sCurItem = (tViewItem.DataContext as XmlElement).Attributes["category"].Value;
            string[] sCurItemSplit = sCurItem.Split('/');

            // Compares segments case-insensitively over the shorter of the two paths. Example:
            // searching Sales/Offers, an item Sales matches and is descended into, while
            // Sales2/Offers mismatches at the first segment and is skipped.
            for (int i = 0; i < sCurItemSplit.Length; i++)
            {
                if ((i < sSearchedItemSplit.Length) && (i < sCurItemSplit.Length))
                {
                    if (String.Compare(sCurItemSplit[i], sSearchedItemSplit[i], true) != 0)
                    {
                        correctTop = false;
                        break;
                    }
                }
            }

            TreeViewItem tvFoundItem = null;
            // The final test is exact and case-sensitive, so an item differing only in letter case
            // is descended into but not returned.
            if ((tViewItem.DataContext as XmlElement).Attributes["category"].Value == sCategory) return tViewItem;
            if (correctTop)
            {
                // A collapsed item is expanded and Threading.WaitForPriority is called at
                // Background priority before children are read, since ContainerFromIndex returns
                // only containers that have been generated.
                if (!expand)
                {
                    tViewItem.IsExpanded = true;
                    Threading.WaitForPriority(DispatcherPriority.Background);
                }
                // Each child is first tested for an exact match and otherwise searched
                // recursively.
                for (int i = 0; i < tViewItem.Items.Count; i++)
                {
                    TreeViewItem tviItem = tViewItem.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                    if ((tviItem.DataContext as XmlElement).Attributes["category"].Value == sCategory) return tviItem;
                    tvFoundItem = IterTreeView(tviItem, sCategory);
                    if (tvFoundItem != null) return tvFoundItem;
                }
                // The collapsed state is restored only when nothing was found below and the item
                // was collapsed on entry.
                if (tvFoundItem == null && !expand)
                {
                    tViewItem.IsExpanded = false;
                    Threading.WaitForPriority(DispatcherPriority.Background);
                }
            }

            return tvFoundItem;
        }

        /// <summary>
        /// This functinon select the given category in the treeView
        /// </summary>
        /// <param name="sCategory">category to find and select</param>
        public void SelectTreeNode(string sCategory)
        {
            // Expands the path to the category and sets IsSelected, which raises
            // SelectedItemChanged and so informs the parent, then applies the selection visuals.
            TreeViewItem tvFoundItem = GetTreeViewItem(sCategory);

            if (tvFoundItem != null)
            {
                tvFoundItem.IsSelected = true;
                // Get border item and markd as selected 
                Border item = tvFoundItem.Template.FindName("Bd", tvFoundItem) as Border;
                // The Bd border from the item's control template gets the same styling a click
                // gives, through treeViewControl_IsSelected with a null event.
                if (item != null) // Security to prevent crash if no item found
                    treeViewControl_IsSelected(item, null);
            }
        }

        /// <summary>
        /// Finds the element a context menu item was invoked on. sender is the MenuItem, whose
        /// Parent is the ContextMenu; the menu's top-left corner, translated into tree coordinates,
        /// stands in for the right-click point, which holds while the menu opens at the pointer. A
        /// miss is retried one menu-item width further right.
        /// </summary>
        private DependencyObject GetDependencyObjectFromContextMenuPoint(object sender, Type type)
        {
            ContextMenu cmMenu = (sender as FrameworkElement).Parent as ContextMenu;
            Point wantedPos = cmMenu.TranslatePoint(new Point(0, 0), this.treeViewControl);

            DependencyObject tvElement = this.treeViewControl.InputHitTest(wantedPos) as DependencyObject;
            // Check if not clicked on freespace before TreeViewItem's
            if (tvElement == null)
            {
                wantedPos.X += (sender as FrameworkElement).ActualWidth;
                tvElement = this.treeViewControl.InputHitTest(wantedPos) as DependencyObject;
            }

            // The hit element usually lies deep inside a row, so the upward walk finds the
            // requested ancestor type, or null.
            return GetDependencyObject(tvElement, type);
        }

        /// <summary>
        /// Find the treeviewitem relative to point
        /// </summary>
        /// <param name="p">point to look for</param>
        /// <param name="type">type of dependencyobject to return</param>
        /// <returns>dependencyobject from point</returns>
        private DependencyObject GetDependencyObjectFromPoint(Point p, Type type)
        {
            // Hit-tests the tree at a point in its own coordinates and walks up to the requested
            // type; cmTreeView_ContextMenuOpening uses it with the mouse position.
            DependencyObject item = this.treeViewControl.InputHitTest(p) as DependencyObject;
            return GetDependencyObject(item, type);
        }

        /// <summary>
        /// From a dependencyobject find its parent of a certain type
        /// </summary>
        /// <param name="dObj">dependencyobject</param>
        /// <returns>contentpresenter</returns>
        private ContentPresenter GetContentPresenter(DependencyObject dObj)
        {
            // Returns the nearest ContentPresenter at or above dObj, or null.
            DependencyObject parentContentPresenter = GetDependencyObject(dObj, typeof(ContentPresenter));

            if (parentContentPresenter != null)
                return parentContentPresenter as ContentPresenter;

            return null;
        }

        /// <summary>
        /// return the parent object defind by type
        /// </summary>
        /// <param name="parent">dependencyobject's parent</param>
        /// <param name="type">root element of tree</param>
        /// <returns>dependencyobject of type type</returns>
        private DependencyObject GetDependencyObject(DependencyObject parent, Type type)
        {
            // Starts at the object itself, so an object already of the type is returned unchanged;
            // IsInstanceOfType also accepts subclasses. Null means no visual ancestor matches.
            for (; parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (type.IsInstanceOfType(parent))
                    break;
            }
            return parent;
        }

        /// <summary>
        /// Enters rename mode by flipping the element's TBlockVisibility and TBoxVisibility
        /// attributes, which decide whether the row shows the TextBlock or the edit TextBox. The
        /// doc and mail top nodes cannot be renamed.
        /// </summary>
        private void ChangeFolderNameCMClick(object sender, RoutedEventArgs e)
        {
            DependencyObject dObj = this.GetDependencyObjectFromContextMenuPoint(sender, typeof(StackPanel));

            if (dObj != null)
            {
                StackPanel sp = dObj as StackPanel;
                XmlElement xmlElem = sp.DataContext as XmlElement;

                if (xmlElem.Name != "doc" && xmlElem.Name != "mail")
                {
                    // textBoxEdit is resolved in the StackPanel's name scope, and the switch
                    // happens only when that lookup finds a TextBox.
                    object tboxEdit = sp.FindName("textBoxEdit");
                    if (tboxEdit is TextBox)
                    {
                        xmlElem.Attributes["TBlockVisibility"].Value = "Collapsed";
                        xmlElem.Attributes["TBoxVisibility"].Value = "Visible";
                    }
                }
            }
        }

        /// <summary>
        /// Keyboard handling inside the rename TextBox.
        /// </summary>
        private void textBoxEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // Check the mapped to key press
            TextBox tbTreeCurSel = sender as TextBox;

            if (e.Key == Key.Return)
            {
                XmlElement xmlElem = tbTreeCurSel.DataContext as XmlElement;
                var sOldFolderName = xmlElem.Attributes["header"].Value;
                // The unchanged flag compares the typed text with the current header exactly, so a
                // change only in letter case still counts as a rename.
                ChangeNameOnFolder(tbTreeCurSel, sOldFolderName.Equals(tbTreeCurSel.Text));
				string sNewCategory = xmlElem.Attributes["category"].Value;
                // After the commit the parent selects the element's category, which is the new
                // path when TemplateProperties accepted the rename and the old path when it
                // refused.
                this.ParentControl.SelectCategory(sNewCategory);

                _PopupIllegalChar.IsOpen = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                XmlElement xmlElem = tbTreeCurSel.DataContext as XmlElement;
                string curCat = xmlElem.Attributes["category"].Value;
                // Escape restores the header from the last segment of the category, e.g.
                // Sales/Offers gives Offers; for a path without a slash the header is left as it
                // is.
                if (curCat.LastIndexOf('/') > 0)
                {
                    xmlElem.Attributes["header"].Value = curCat.Substring(curCat.LastIndexOf('/') + 1, curCat.Length - curCat.LastIndexOf('/') - 1);
                }
                // Passing true makes ChangeNameOnFolder only leave edit mode and reapply the
                // selection look, with no rename.
                ChangeNameOnFolder(tbTreeCurSel, true);
                _PopupIllegalChar.IsOpen = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Back || e.Key == Key.Space)
            {
                // Deleting or typing a space closes the popup; other typed characters are checked
                // by the text input handlers.
                this._PopupIllegalChar.IsOpen = false;
            }
        }

        /// <summary>
        /// Lokaliserar ett kontrollelement av en viss typ i listan över etablerade kontroller.
        /// </summary>
        /// <typeparam name="T">Söker efter detta kontrollelementets typ (Förväntat formaliteparameter)</typeparam>
        /// <param name="referenceElement">Måste vara relaterat i eller vara lika med <see cref="T"/></param>
        /// <returns></returns>
        private T GetFrameworkElementByType<T>(FrameworkElement referenceElement) where T : FrameworkElement
        {
            // Depth-first search over the visual descendants of referenceElement, not the element
            // itself, for the first element whose exact runtime type is T; unlike
            // GetDependencyObject, subclasses do not match.
            FrameworkElement child = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(referenceElement); i++)
            {
                child = VisualTreeHelper.GetChild(referenceElement, i) as FrameworkElement;
                if (child != null && child.GetType() == typeof(T))
                    break;
                else if (child != null)
                {
                    child = GetFrameworkElementByType<T>(child);
                    if (child != null && child.GetType() == typeof(T))
                        break;
                }
            }
            // child holds the last element examined, so when that was not a T the cast yields
            // null.
            return child as T;
        }

        /// <summary>
        /// Söker upp, bland etablerade kontrollelement, ett hierarkisk data template.
        /// </summary>
		/// <param name="resource">Sökes efter som resurs</param>
        /// <param name="tvItem">Kontrollelement som innehåller hierarkiskt data template</param>
        /// <param name="sControlName">Namn på kontrollelement i hierarkiskt data template</param>
        /// <returns></returns>
        public T GetHierarchicalDataControl<T>(object resource, TreeViewItem tvItem,
                      string sControlName) where T : FrameworkElement
        {
			// Finds a named element inside an item's hierarchical data template. The first
			// ContentPresenter in the item's visual tree serves as the root for the template's
			// FindName. Null is returned when the resource is not a HierarchicalDataTemplate, no
			// presenter exists, or the named element is not a T.
			T foundControl = default(T);
            // Get the contentpresenter
            ContentPresenter contentPresenter = GetFrameworkElementByType<ContentPresenter>(tvItem);
            // Get the data herarchical data template
            HierarchicalDataTemplate dataTemplate = FindResource(resource) as HierarchicalDataTemplate;

            if (dataTemplate != null && contentPresenter != null)
                foundControl = dataTemplate.FindName(sControlName, contentPresenter) as T;

			return foundControl;
        }

        public void ChangeNameOnFolderExternal(string sOldCategory, string sNewCategory, string sNewFolderName)
        {
			// Updates only the tree's XML: the row found under the old path gets the new category
			// and header, and each category descendant has the old path text replaced by the new
			// one. Nothing is sent to TemplateProperties or the parent here.
			TreeViewItem tviSelected = GetTreeViewItem(sOldCategory);
			if (tviSelected != null)
			{
				XmlElement xmlElem = tviSelected.DataContext as XmlElement;
				if (xmlElem != null)
				{
					xmlElem.Attributes["category"].Value = sNewCategory;
					xmlElem.Attributes["header"].Value = sNewFolderName;
					// Nested folders get their category paths rewritten too, as in ChangeNameOnFolder.
					xmlElem.GetElementsByTagName("category").OfType<XmlElement>().ToList().ForEach(xSubElem =>
						xSubElem.Attributes["category"].Value = xSubElem.Attributes["category"].Value.Replace(sOldCategory, sNewCategory));
				}
			}
        }

		/// <summary>
		/// Retrieve the full path of the selected item
		/// If no selected item return root path
		/// </summary>
		/// <returns></returns>
		public string GetSelectedCategory()
        {
            // With no selection the doc top node is reported; a selected border without an
            // XmlElement context yields the literal N/A.
            if (_selectedTreeItem == null)
                return TemplateProperties.docTopNodeName;
            XmlElement xmlElem = _selectedTreeItem.DataContext as XmlElement;
            if (xmlElem != null)
                return xmlElem.Attributes["category"].Value;

            return "N/A";
        }

        /// <summary>
        /// Retrieve the top node, ie. document or email
        /// </summary>
        /// <returns></returns>
        public string GetSelectedTopNode()
        {
            // Same selection source as GetSelectedCategory; TemplateProperties derives the top
            // node from the path, and the doc top node is the fallback in both missing cases.
            if (_selectedTreeItem == null)
                return TemplateProperties.docTopNodeName;
            XmlElement xmlElem = _selectedTreeItem.DataContext as XmlElement;
            if (xmlElem != null)
                return TemplateProperties.GetTopNodeFromPath(xmlElem.Attributes["category"].Value);

            return TemplateProperties.docTopNodeName;
        }

        /// <summary>
        /// When rename folder textbox focus changes, rename folder name
        /// </summary>
        /// <param name="tbTreeCurSel"></param>
        /// <param name="bFileNameNotChanged"></param>
        private void ChangeNameOnFolder(TextBox tbTreeCurSel, bool bFileNameNotChanged)
        {
            // Commits or cancels a rename. It first leaves edit mode; when the name changed and is
            // not empty, it makes the name unique among siblings, rewrites the element's and
            // descendants' paths, renames the icon and the parent's pools, reapplies the selection
            // look, and asks TemplateProperties.ChangeFolderName to apply the new path.
            XmlElement xmlElem = (XmlElement)tbTreeCurSel.DataContext;

            // The header at entry is kept for textBoxEdit_LostFocus.
            _sOldFileName = xmlElem.Attributes["header"].Value;
            // Edit mode ends first, so a LostFocus raised afterwards sees TBoxVisibility Collapsed
            // and does not commit a second time.
            xmlElem.Attributes["TBlockVisibility"].Value = "Visible";
            xmlElem.Attributes["TBoxVisibility"].Value = "Collapsed";

            // Need not change name on filename since it's not changed
            if (!bFileNameNotChanged && !tbTreeCurSel.Text.Equals(string.Empty))
            {
                // if a category under root is to be changed
                // this is first done here then everything else so that category is the last instead of the first        
                string sOldCategory = xmlElem.Attributes["category"].Value;
                string sNewCategory = "";
                // Sibling headers excluding this element, so keeping the current name does not
                // clash with itself.
                var names = from elem in xmlElem.ParentNode.ChildNodes.OfType<XmlElement>() where !ReferenceEquals(elem, xmlElem) select elem.Attributes["header"].Value;
				// The result of GetNewUniqueName is used for the header, the category and the
				// TextBox text.
				var sNewName = TemplateProperties.GetNewUniqueName(names, tbTreeCurSel.Text);

                tbTreeCurSel.Text = sNewName;
                xmlElem.SetAttribute("header", sNewName);

                // Only the last path segment is replaced: Sales/Offers renamed to Quotes gives
                // Sales/Quotes, and a first-level Offers gives Quotes.
                if (sOldCategory.LastIndexOf('/') > 0)
                    sNewCategory = sOldCategory.Substring(0, sOldCategory.LastIndexOf('/')) + '/' + sNewName;
                else
                    sNewCategory = sNewName;

                xmlElem.Attributes["category"].Value = sNewCategory;
                // GetElementsByTagName returns category elements at every depth below this one, so
                // Sales/Offers/Old becomes Sales/Quotes/Old.
                List<XmlElement> xml_list = xmlElem.GetElementsByTagName("category").OfType<XmlElement>().ToList();
                if (xml_list != null)
                {
                    xml_list.ForEach(delegate (XmlElement xSubElem)
                    {
                        // Plain text replacement of the old path by the new one in each
                        // descendant's category.
                        string sSubCat = xSubElem.Attributes["category"].Value.Replace(sOldCategory, sNewCategory);
                        xSubElem.Attributes["category"].Value = sSubCat;
                    });
                }
                //remove the last folder from the path string
                string sCurlevelCategory = sOldCategory;
                // Parent path for the icon rename: Sales/Offers gives Sales, while a first-level
                // category keeps its own name.
                if (sOldCategory.Contains("/"))
                {
                    sCurlevelCategory = sOldCategory.Substring(0, sOldCategory.LastIndexOf('/'));
                }
                  // The old folder name is the last segment; with no slash LastIndexOf returns -1
                  // and the whole path is taken.
                  string  oldname = sOldCategory.Substring((sOldCategory.LastIndexOf('/') + 1), (sOldCategory.Length - sOldCategory.LastIndexOf('/') - 1));
                //change the icon and also the name in SmallWPFIconList

                ParentControl.RenameIcon(sCurlevelCategory, oldname, sNewName);

                // The nearest Border above the TextBox is restyled only when it is the template's
                // Bd border.
                Border bSelItem = (Border)GetDependencyObject(tbTreeCurSel, typeof(Border));
                if (bSelItem != null) // Security to prevent crash if no item found
                {
                    if (bSelItem.Name == "Bd")
                        treeViewControl_IsSelected(bSelItem, null);
                }

                Threading.WaitForPriority(DispatcherPriority.Background);
                // The pools are renamed before the change is applied, so a failure below can
                // reverse them.
                ParentControl.ChangeNameOnPool(sOldCategory, sNewCategory);
                // On failure the element's category and header, the descendants' categories and the
                // pools are rolled back to the old name.
                if (!TemplateProperties.ChangeFolderName(sNewCategory, sOldCategory))
                {
                    // Check if function returned false that the folder could not be renamed
                    // Then reset values and focus should then end up back on windows explorer
                    xmlElem.Attributes["category"].Value = sOldCategory;
                    // The header goes back to oldname, the last segment of the old category.
                    xmlElem.SetAttribute("header", oldname);
                    // Reverses the replacement on the same descendant list collected above.
                    xml_list.ForEach(xSubElem => xSubElem.Attributes["category"].Value = xSubElem.Attributes["category"].Value.Replace(sNewCategory, sOldCategory));
                    ParentControl.ChangeNameOnPool(sNewCategory, sOldCategory);
                }
            }
            else
            {
                // Unchanged or empty name: the row only regains its selection look.
                Border bSelItem = (Border)GetDependencyObject(tbTreeCurSel, typeof(Border));
                if (bSelItem != null) // Security to prevent crash if no item found
                {
                    if (bSelItem.Name == "Bd")
                        treeViewControl_IsSelected(bSelItem, null);
                }
            }
        }

        private void textBoxEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            // focus lost from changing name on folder, could be either enter, esc or loss of focus
            TextBox tbTreeCurSel = sender as TextBox;
            // Commits a rename when focus leaves the TextBox while still in edit mode; Return and
            // Escape have already ended edit mode through ChangeNameOnFolder, so they are not
            // committed twice.
            XmlElement xmlElem = tbTreeCurSel.DataContext as XmlElement;
            if (xmlElem == null)
                return;

            // An empty header is replaced before committing: with the last committed header, or,
            // when there is none yet, with a unique default name from Bundle among all siblings
            // that have a header, this element included.
            if (xmlElem.Attributes["header"].Value.Equals(string.Empty))
            {
                // Default needs to be unique
                if (_sOldFileName.Equals(string.Empty))
                {
                    var names = from elem in xmlElem.SelectNodes("../*[@header]").OfType<XmlElement>() select elem.Attributes["header"].Value;
                    var uniqueName = TemplateProperties.GetNewUniqueName(names, Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateTreeControl.NewFolder"));
                    xmlElem.Attributes["header"].Value = uniqueName;
                }
                else
                {
                    xmlElem.Attributes["header"].Value = _sOldFileName;
                }
            }



            // Commits with the changed flag set and then selects the resulting category in the
            // parent, as Return does.
            if ("Collapsed" != xmlElem.Attributes["TBoxVisibility"].Value)
            {
                ChangeNameOnFolder(tbTreeCurSel, false);

                string sNewCategory = xmlElem.Attributes["category"].Value;
                this.ParentControl.SelectCategory(sNewCategory);

                _PopupIllegalChar.IsOpen = false;
            }
        }

        /// <summary>
        /// Releases mouse capture so that a single click becomes the default behaviour and will
        /// focus the textBox and select all
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxEdit_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBox tbTreeCurSel = sender as TextBox;
            tbTreeCurSel.ReleaseMouseCapture();
        }

        /// <summary>
        /// Selects all text when the textbox gets focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxEdit_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tbTreeCurSel = sender as TextBox;
            // Select all text at first focus event and you are ready to clear it if you want to
            tbTreeCurSel.SelectAll();
        }

        private void textBoxEdit_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox tbTreeCurSel = sender as TextBox;
            // Fires when rename mode makes the TextBox visible; focusing it raises GotFocus, which
            // selects all its text.
            if (tbTreeCurSel.Visibility == Visibility.Visible)
                tbTreeCurSel.Focus();
        }

        private void textBlockEdit_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each time a row's TextBlock appears or disappears, its enclosing TreeViewItem is
            // recorded.
            _tviCurrentEditedItem = GetDependencyObject(sender as TextBlock, typeof(TreeViewItem)) as TreeViewItem;
        }

        /// <summary>
        /// When initialized, select all the text so that you don't have to press backspace first
        /// also nessecary since you can press F2 with mouse on item rather than pressing the folder again
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxEdit_Initialized(object sender, EventArgs e)
        {
            TextBox tbTreeCurSel = sender as TextBox;
            // Covers a TextBox created already visible, as for a folder added from the context
            // menu, whose TBoxVisibility starts as Visible.
            if (tbTreeCurSel.Visibility == Visibility.Visible)
                tbTreeCurSel.Focus();
        }

        private void RemoveTemplateFolderCMClick(object sender, RoutedEventArgs e)
        {
            // OpenRemoveDlg gets no category; the row under the menu was selected by
            // cmTreeView_ContextMenuOpening when the menu opened. Top nodes are excluded.
            DependencyObject dObj = this.GetDependencyObjectFromContextMenuPoint(sender, typeof(TreeViewItem));

            if (dObj != null)
            {
                TreeViewItem tvi = dObj as TreeViewItem;
                XmlElement xmlElem = tvi.DataContext as XmlElement;
                if (xmlElem.Name != "doc" && xmlElem.Name != "mail")
                    ParentControl.OpenRemoveDlg();
            }
        }

        private void CreateNewFolderCMClick(object sender, RoutedEventArgs e)
        {
            // Adds a child folder under the row the menu was opened on, directly in the bound XML,
            // and puts it in rename mode.
            DependencyObject dObj = this.GetDependencyObjectFromContextMenuPoint(sender, typeof(TreeViewItem));

            if (dObj != null)
            {
                TreeViewItem tvi = dObj as TreeViewItem;
                XmlElement parentElement = tvi.DataContext as XmlElement;
                string sCategory = parentElement.Attributes["category"].Value;

                string sNewFolderName = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("TemplateTreeControl.NewFolder");
                // Headers of the row's bound child items, so the default name from Bundle is made
                // unique among siblings.
                var existingNames = from elem in tvi.Items.OfType<XmlElement>() select elem.Attributes["header"].Value;
                sNewFolderName = TemplateProperties.GetNewUniqueName(existingNames, sNewFolderName);

                XmlNode newChild = parentElement.OwnerDocument.CreateNode(XmlNodeType.Element, "category", null);

                XmlAttribute xAttHeader = parentElement.OwnerDocument.CreateAttribute("header");
                xAttHeader.Value = sNewFolderName;

                XmlAttribute xAttCategory = parentElement.OwnerDocument.CreateAttribute("category");
                // The new path is the parent path plus the name, e.g. parent Sales and name N give
                // Sales/N.
                xAttCategory.Value = sCategory + '/' + sNewFolderName;

                // Created in rename mode so the name can be typed right away; the commit then goes
                // through ChangeNameOnFolder.
                XmlAttribute xAttCatVis = parentElement.OwnerDocument.CreateAttribute("TBoxVisibility");
                xAttCatVis.Value = "Visible";
                XmlAttribute xAttCatBlockVis = parentElement.OwnerDocument.CreateAttribute("TBlockVisibility");
                xAttCatBlockVis.Value = "Collapsed";

                newChild.Attributes.Append(xAttHeader);
                newChild.Attributes.Append(xAttCategory);
                newChild.Attributes.Append(xAttCatVis);
                newChild.Attributes.Append(xAttCatBlockVis);

                // Appended as the last child, which is the item read back below.
                parentElement.AppendChild(newChild);
                // Expanding makes the new child row visible.
                tvi.IsExpanded = true;

                if (tvi.Items.Count > 0)
                {
                    // The visibility attributes are set again on the last bound item, the element
                    // just appended.
                    XmlElement xmlElem = (tvi.Items[tvi.Items.Count - 1]) as XmlElement;
                    xmlElem.Attributes["TBoxVisibility"].Value = "Visible";
                    xmlElem.Attributes["TBlockVisibility"].Value = "Collapsed";
                    ParentControl.AddNewIconPool(xAttCategory.Value);
                    ParentControl.AddDummyFolderToPool(xAttCategory.Value);

                    Threading.WaitForPriority(DispatcherPriority.Background);
                }
            }
        }

        private void StackPanel_Initialized(object sender, EventArgs e)
        {
            // Expands the TreeViewItem hosting this panel as soon as the panel is initialized.
            DependencyObject dObj = GetDependencyObject(sender as StackPanel, typeof(TreeViewItem));
            if (dObj != null)
                (dObj as TreeViewItem).IsExpanded = true;
        }

        /// <summary>
        /// Keeps the hosting item expanded and, for the doc and mail top rows, sets the folder
        /// icons once the row is loaded; those calls search the tree and can expand further rows.
        /// </summary>
        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Make sure that nodes are always expanded on load
            DependencyObject dObj = GetDependencyObject(sender as StackPanel, typeof(TreeViewItem));
            if (dObj != null)
            {
                TreeViewItem tvi = dObj as TreeViewItem;

                XmlElement xmlElem = tvi.DataContext as XmlElement;
                tvi.IsExpanded = true;
                if (xmlElem != null)
                {
                    if (xmlElem.Name == "mail")
                        SetEmailFolderIcons();
                    if (xmlElem.Name == "doc")
                        SetDocumentsFolderIcons();
                }
            }
        }

        private void StackPanel_Initialized_category(object sender, EventArgs e)
        {
            // For category rows, TemplateProperties.GetTreePath names a path to reveal. A row
            // expands when its category occurs in that path as a substring, e.g. path Sales/Offers
            // expands Sales and Sales/Offers, and the row equal to the path ignoring case is
            // selected.
            DependencyObject dObj = GetDependencyObject(sender as StackPanel, typeof(TreeViewItem));
            if (dObj != null)
            {
                XmlElement xmlElem = (dObj as TreeViewItem).DataContext as XmlElement;

                // first fetch path to search for!
                string sSearchForPath = TemplateProperties.GetTreePath();
                if (sSearchForPath != "")
                {
                    string sCurPath = xmlElem.Attributes["category"].Value;
                    if (sSearchForPath.Contains(sCurPath))
                        (dObj as TreeViewItem).IsExpanded = true;
                    if (String.Compare(sSearchForPath, sCurPath, true) == 0)
                        this.SelectTreeNode(sSearchForPath);
                }
            }
        }

        /// <summary>
        /// Shows the tooltip only when the row's panel is wider than the enclosing
        /// ContentPresenter, that is when the folder name is clipped; otherwise marking the event
        /// handled cancels the tooltip.
        /// </summary>
        private void StackPanel_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Show tooltip only when the currentvalue is bigger than space for text
            StackPanel stpDocument = sender as StackPanel;
            // textBlockEdit and ToolTipText are resolved in the panel's name scope.
            TextBlock tbTreeCurSel = stpDocument.FindName("textBlockEdit") as TextBlock;

            // Get the text from the textblock so its possible to see clients name of the folder
            string sText = tbTreeCurSel.Text;
            using System.Drawing.Font curFont = new System.Drawing.Font(tbTreeCurSel.FontFamily.ToString(), (float)tbTreeCurSel.FontSize);
            // Found by walking up from the panel, unlike GetHierarchicalDataControl, which
            // searches down from the item.
            ContentPresenter contentPresenter = GetContentPresenter(stpDocument);

            // Only show if the size is bigger than allowed size for stackpanel where content presenter
            if ((sText != string.Empty) && stpDocument.ActualWidth > contentPresenter.ActualWidth)
            {
                // The tooltip shows the full folder name.
                TextBlock tbTooltip = stpDocument.FindName("ToolTipText") as TextBlock;
                tbTooltip.Text = sText;
            }
            else
                e.Handled = true;
        }

        private void treeViewControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Return is swallowed; Delete and F2 act only on folders IsEditableAndDeletable
            // allows.
            switch (e.Key)
            {
                case Key.Return:
                    e.Handled = true;
                    break;
                // Delete opens the parent's remove dialog.
                case Key.Delete:
                    if (IsEditableAndDeletable())
                    {
                        parentTemplateControl.OpenRemoveDlg();
                        e.Handled = true;
                    }
                    break;
                // F2 switches the selected element to rename mode the same way the change-name
                // menu item does.
                case Key.F2:
                    if (IsEditableAndDeletable())
                    {
                        XmlElement xmlElem = this.treeViewControl.SelectedItem as XmlElement;
                        if (xmlElem != null)
                        {
                            xmlElem.Attributes["TBlockVisibility"].Value = "Collapsed";
                            xmlElem.Attributes["TBoxVisibility"].Value = "Visible";
                            e.Handled = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// A selected folder may be renamed or deleted unless it is a top node, a direct child of
        /// mail, or a direct child of doc while there are several document tables, whose children
        /// stand for tables. Example: with one table a folder directly under doc is allowed; with
        /// several, only folders below the table folders are.
        /// </summary>
        private bool IsEditableAndDeletable()
        {
            XmlElement xmlElem = this.treeViewControl.SelectedItem as XmlElement;
            // The selected element must also have a row GetTreeViewItem can find; that search may
            // expand rows.
            if (xmlElem != null && this.GetTreeViewItem(xmlElem.Attributes["category"].Value) != null)
            {
                XmlNode xmlParent = xmlElem.ParentNode;
                string parentName = "";
                if (xmlParent != null)
                    parentName = xmlParent.Name;

                bool isTopNode = xmlElem.Name == "doc";
                bool isEmailTopNode = xmlElem.Name == "mail";
                bool parentIsEmailTopNode = (parentName == "mail");
                bool parentIsDocTopNode = (parentName == "doc" && TemplateProperties.HasMultipleDocTables);

                bool isSpecialNode = isTopNode || isEmailTopNode || parentIsEmailTopNode || parentIsDocTopNode;
                if (!isSpecialNode)
                    return true;
            }
            return false;
        }

        public void SelectParentTreeNode(string sCategory)
        {
            // Selects the row of the category's parent folder; nothing happens when it cannot be
            // found.
            TreeViewItem tvParentFound = GetParentTreeViewItem(sCategory);

            if (tvParentFound != null)
                tvParentFound.IsSelected = true;
        }

        public TreeViewItem GetParentTreeViewItem(string sCategory)
        {
            // The parent comes from the XML hierarchy, and its row is then looked up again by its
            // category path.
            var xmlElem = GetTreeViewItem(sCategory)?.DataContext as XmlElement;

            if (xmlElem != null)
            {
                var pNode = xmlElem.ParentNode;
                if (pNode != null)
                    return GetTreeViewItem(pNode.Attributes["category"].Value);
            }

            return null;
        }

        public string RemoveNodeVisual(string sCategory)
        {
            // Removes a folder from the bound XML only, which takes its row and every row below it
            // out of the tree. Returns the parent's category, or null when the folder was not
            // found.
            var xmlElem = GetTreeViewItem(sCategory)?.DataContext as XmlElement;
            if (xmlElem != null)
            {
                // Searches the whole document for a category element with exactly this path; doc
                // and mail are not category elements and are never removed here.
                var node = xmlElem.OwnerDocument.SelectSingleNode("//category[@category = " + ToXPathLiteral(sCategory) + "]");
                if (node != null)
                {
                    var pNode = node.ParentNode;

                    if (pNode != null)
                    {
                        pNode.RemoveChild(node);
                        return pNode.Attributes["category"].Value;
                    }
                }
            }
            return null;
        }

        public void AddNodeVisualRecursively(string category, string folderName)
        {
            // Adds the folder row and then repeats for each subcategory TemplateProperties reports
            // under the new path, e.g. Sales plus Offers adds Sales/Offers and then every folder
            // below it.
            AddNodeVisual(category, folderName);
            string workingPath = category + '/' + folderName;
            foreach (var subFolder in TemplateProperties.GetSubCategories(workingPath))
                // Add Subfolder recurisvely
                AddNodeVisualRecursively(workingPath, subFolder.Name);
        }

        public void AddNodeVisual(string category, string newFolderName)
        {
            // Adds one folder row under category, creating missing ancestor rows first. Example:
            // adding N under A/B while A/B has no row calls AddNodeVisual for A and B, which may
            // in turn recurse for A.
            TreeViewItem parent = GetTreeViewItem(category);
            if (parent == null && string.IsNullOrEmpty(category) == false)
            {
                // Create recursively
                string parentCategory = TemplateProperties.GetParentCategory(category);
                AddNodeVisual(parentCategory, TemplateProperties.GetNameFromCategory(category));
                parent = GetTreeViewItem(category);
            }
            // An existing row at the new path means nothing is added, so repeated calls do not
            // duplicate.
            if (GetTreeViewItem(category + '/' + newFolderName) != null) return;

            var xmlOwner = (parent?.DataContext as XmlElement)?.OwnerDocument;
            // Any element with this exact category attribute qualifies, so a top node can be the
            // parent too.
            var node = xmlOwner?.SelectSingleNode("//*[@category = " + ToXPathLiteral(category) + "]");
            if (node == null)
                return; // Something went wrong, node should be found

            var newChild = xmlOwner.CreateNode(XmlNodeType.Element, "category", null);

            var xAttHeader = xmlOwner.CreateAttribute("header");
            xAttHeader.Value = newFolderName;

            var xAttCategory = xmlOwner.CreateAttribute("category");
            xAttCategory.Value = category + '/' + newFolderName;

            var xAttCatVis = xmlOwner.CreateAttribute("TBoxVisibility");
            // The row is added in display mode, not rename mode as in CreateNewFolderCMClick.
            xAttCatVis.Value = "Collapsed";
            var xAttCatBlockVis = xmlOwner.CreateAttribute("TBlockVisibility");
            xAttCatBlockVis.Value = "Visible";

            newChild.Attributes.Append(xAttHeader);
            newChild.Attributes.Append(xAttCategory);
            newChild.Attributes.Append(xAttCatVis);
            newChild.Attributes.Append(xAttCatBlockVis);

            node.AppendChild(newChild);

            // parent is not null here, since xmlOwner was taken from it.
            parent.IsExpanded = true;
        }

        private void cmTreeView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            // Decides which items the tree's context menu offers for the row under the pointer;
            // the menu is made visible first and collapsed when no row is hit.
            this.cmTreeView.Visibility = Visibility.Visible;
            Point curPoint = Mouse.GetPosition(this.treeViewControl);
            DependencyObject dObj = GetDependencyObjectFromPoint(curPoint, typeof(TreeViewItem));

            if (dObj != null)
            {
                XmlElement xmlElem = ((dObj as TreeViewItem).DataContext as XmlElement);

                XmlNode xmlParent = xmlElem.ParentNode;
                string parentName = "";
                if (xmlParent != null)
                    parentName = xmlParent.Name;

                // The row under the pointer is selected before the menu opens, which the menu item
                // handlers depend on.
                this.SelectTreeNode(xmlElem.Attributes["category"].Value);

                bool isTopNode = xmlElem.Name == "doc";
                bool isEmailTopNode = xmlElem.Name == "mail";
                bool parentIsEmailTopNode = (parentName == "mail");
                bool parentIsDocTopNode = (parentName == "doc" && TemplateProperties.HasMultipleDocTables);
                bool isMultipleDocTopNode = isTopNode && TemplateProperties.HasMultipleDocTables;

                // Doc top node: New folder only. Mail top node: no menu. Direct children of mail,
                // or of doc with several tables: New folder only. Any other folder: all items.
                // CMNewFolder is never hidden in this method.
                if (isTopNode)
                {
                    CMChangeName.Visibility = Visibility.Collapsed;
                    CMRemove.Visibility = Visibility.Collapsed;
                    CMNewFolderSeparator.Visibility = Visibility.Collapsed;
                }
                else if (isEmailTopNode)
                    this.cmTreeView.Visibility = Visibility.Collapsed;
                else if (parentIsDocTopNode || parentIsEmailTopNode)
                {
                    if (isMultipleDocTopNode)
                        this.cmTreeView.Visibility = Visibility.Collapsed;
                    else
                    {
                        CMChangeName.Visibility = Visibility.Collapsed;
                        CMRemove.Visibility = Visibility.Collapsed;
                        CMNewFolderSeparator.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    CMChangeName.Visibility = Visibility.Visible;
                    CMRemove.Visibility = Visibility.Visible;
                    CMNewFolderSeparator.Visibility = Visibility.Visible;
                    CMNewFolder.Visibility = Visibility.Visible;
                }
            }
            else
                this.cmTreeView.Visibility = Visibility.Collapsed;
        }

        private void textBoxEdit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text before it reaches the TextBox and shows the popup under the
            // selected row; with StaysOpen false it closes on a click elsewhere.
            if (TemplateControl.IsNotValid(e.Text))
            {
                this._PopupIllegalChar.PlacementTarget = _selectedTreeItem;
                this._PopupIllegalChar.IsOpen = true;
                this._PopupIllegalChar.StaysOpen = false;

                e.Handled = true;
            }
        }

        private void textBoxEdit_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Catches text that arrives without PreviewTextInput, such as a paste: each change's
            // inserted text is tested and removed whole if invalid, with the caret put back at the
            // removal point. Example: pasting text with one illegal character at offset 3 removes
            // the entire pasted text from offset 3.
            var tb = sender as TextBox;

            foreach (TextChange c in e.Changes)
            {
                string str = tb.Text.Substring(c.Offset, c.AddedLength);
                if (TemplateControl.IsNotValid(str))
                {
                    // Assigning Text raises TextChanged again, this time for the removal.
                    tb.Text = tb.Text.Remove(c.Offset, c.AddedLength);
                    tb.SelectionStart = c.Offset;

                    this._PopupIllegalChar.PlacementTarget = this._selectedTreeItem;
                    this._PopupIllegalChar.IsOpen = true;
                    this._PopupIllegalChar.StaysOpen = false;
                    e.Handled = true;
                }
                else
                {
                    this._PopupIllegalChar.IsOpen = false;
                }
            }
        }

        private void treeViewControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Right arrow is swallowed when TemplateProperties reports no subcategories for the
            // selected category, so the key does nothing on a leaf folder.
            if (e.Key == Key.Right)
            {
                if (TemplateProperties.GetSubCategories(parentTemplateControl._sSelectedCategory).Count() < 1)
                    e.Handled = true;
            }
        }
    }
}
