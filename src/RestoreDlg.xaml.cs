using Nordalix.Addin;
using static Nordalix.TemplateManager.Addin.Language;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Interaction logic for RestoreDlg.xaml
    /// </summary>
    public partial class RestoreDlg : System.Windows.Window
    {

        /// <summary>
        /// Localized add-in name, passed to LimeLog as the source of every error entry from this
        /// dialog.
        /// </summary>
        string addinName = Bundle.GetString("MainControl.AddinName");

        #region Constructors

        public RestoreDlg()
        {
            this.InitializeComponent();
            this.SetTexts();
            // The recovery files are the list's items; IsEmpty reads their count.
            this.ListBoxValues.ItemsSource = new FileInfoData();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// True when nothing was added to the list, so a caller can skip showing a dialog that has
        /// nothing to restore.
        /// </summary>
        public bool IsEmpty()
        {
            if(this.ListBoxValues.Items.Count < 1)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets all the texts in the dialog.
        /// </summary>
        private void SetTexts()
        {
            this.Headline.Text = Bundle.GetString("RestoreDlg.Headline");
            this.InfoText.Text = Bundle.GetString("RestoreDlg.Information");
            this.SelectAllBtn.Content = Bundle.GetString("RestoreDlg.SelectAll");
            this.UnselectAllBtn.Content = Bundle.GetString("RestoreDlg.UnselectAll");
            this.OkBtn.Content = Bundle.GetString("RestoreDlg.OkButton");
        }

        /// <summary>
        /// Checks all boxes
        /// </summary>
        private void SelectAllClick(object sender, RoutedEventArgs e)
        {
            this.SelectAll();
        }

        /// <summary>
        /// Checks all boxes
        /// </summary>
        private void SelectAll()
        {
            try
            {
                // Checkboxes exist only inside generated item containers, so each one is found by
                // walking the visual tree of its ListBoxItem rather than through the data item. The
                // list does not virtualize, so every item has its container and keeps its check.
                for(int i = 0; i < this.ListBoxValues.Items.Count; i++)
                {
                    ListBoxItem myListBoxItem = (ListBoxItem)(this.ListBoxValues.ItemContainerGenerator.ContainerFromIndex(i));
                    ContentPresenter myContentPresenter = FindVisualChild<ContentPresenter>(myListBoxItem);
                    CheckBox itemCheckbox = (CheckBox)myContentPresenter.ContentTemplate.FindName("ToRemoveCheckbox", myContentPresenter);
                    itemCheckbox.IsChecked = true;
                }
            }
            catch(Exception ex)
            {
                // One failure stops the loop for the remaining items; the dialog stays usable and
                // the rest keep their current state.
                LimeLog.AddErrorLog(this.addinName, "Failed to select all in ResoreDlg.", ex);
            }
        }

        /// <summary>
        /// Clicked on the unselect button. Unchecks all boxes.
        /// </summary>
        private void UnSelectAllClick(object sender, RoutedEventArgs e)
        {
            for(int i = 0; i < this.ListBoxValues.Items.Count; i++)
            {
                ListBoxItem myListBoxItem = (ListBoxItem)(this.ListBoxValues.ItemContainerGenerator.ContainerFromIndex(i));
                ContentPresenter myContentPresenter = FindVisualChild<ContentPresenter>(myListBoxItem);
                // Unlike SelectAll, an item without a generated container is skipped here instead
                // of throwing.
                if(myContentPresenter != null)
                {
                    CheckBox itemCheckbox = (CheckBox)myContentPresenter.ContentTemplate.FindName("ToRemoveCheckbox", myContentPresenter);
                    itemCheckbox.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// A helper method to find the first descendant of a given type for a dependency object
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
                    where childItem : DependencyObject
        {
            // Depth-first search: a match at a shallower level of an earlier branch wins over
            // deeper ones; returns null for a null root or no match.
            if(obj != null)
            {
                for(int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);

                    if(child != null && child is childItem)
                    {
                        return (childItem)child;
                    }
                    else
                    {
                        childItem childOfChild = FindVisualChild<childItem>(child);

                        if(childOfChild != null)
                        {
                            return childOfChild;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Handles what happens when the ok button is pressed in the dialog. Closes the dialog with a positive result.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this.CloseHandler();
        }

        /// <summary>
        /// Runs on every close, whatever the DialogResult, so closing by any means applies the
        /// choices: checked files are restored and unchecked files are deleted from disk.
        /// </summary>
        private void CloseHandler()
        {
            for(int ii = 0; ii < this.ListBoxValues.Items.Count; ii++)
            {
                // Every item has its container, since the list does not virtualize.
                ListBoxItem myListBoxItem = (ListBoxItem)(this.ListBoxValues.ItemContainerGenerator.ContainerFromIndex(ii));
                ContentPresenter myContentPresenter = FindVisualChild<ContentPresenter>(myListBoxItem);
                CheckBox itemCheckbox = (CheckBox)myContentPresenter.ContentTemplate.FindName("ToRemoveCheckbox", myContentPresenter);

                // Row ii of the items matches checkbox ii, since both come from the same index.
                FileInfo file = ((InfoData)this.ListBoxValues.Items[ii]).GetFileInfo;

                if(itemCheckbox.IsChecked.Value)
                {
                    // For ".xml" this gives "xml"; a file with no extension has an empty Extension
                    // and Substring(1) throws.
                    string extension = file.Extension.Substring(1); // ext is .xml for example, we want xml
                    // The keys sFileName, sFileExtension and sCategory must be present, or the
                    // indexer throws KeyNotFoundException.
                    Dictionary<string, string> nameParts = TemplateProperties.GetFileNameFromFileNameAndExt(file.Name);
                    TemplateProperties.SetTemplateFile(nameParts["sFileName"], nameParts["sFileExtension"], nameParts["sCategory"]);
                }
                else
                {
                    // Deletion is permanent; a failure here throws and leaves later items
                    // unprocessed.
                    file.Delete();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Every file starts checked, so the default action restores everything and nothing is
            // deleted unless the user unchecks it.
            this.SelectAll();
        }

        #endregion
    }
}
