using Nordalix.Database.Administration.Full;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Interaction logic for GroupSelector.xaml
    /// </summary>
    public partial class GroupSelector : UserControl
    {
        /// <summary>
        /// Remembers whether the popup is open, so a second click on the toggle button only resets
        /// the flag instead of reopening the popup.
        /// </summary>
        private bool _bToggleGroups;
        /// <summary>
        /// Groups to check once the list items exist; set by SetCheckedGroups and applied on the
        /// list's Loaded event, not right away.
        /// </summary>
        private List<Group> _lInitialSetGroups;
        /// <summary>
        /// Becomes true only after the initial groups were checked on every item, so later Loaded
        /// events do not check them again.
        /// </summary>
        private bool _bListBoxIsLoaded;
        private string _sFilterGroups;

        public GroupSelector()
        {
            InitializeComponent();

            this._bToggleGroups = false;
            this._lInitialSetGroups = null;
            this._bListBoxIsLoaded = false;

            SetTexts();
        }

        private void SetTexts()
        {
            GroupTextLabel.Text = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("GroupSelector.BoxLabel");
            _sFilterGroups = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("GroupSelector.FilterGroups");
            PopupTitleBox.Text = Nordalix.TemplateManager.Addin.Language.Bundle.GetString("GroupSelector.PopupTitle");
        }

        /// <summary>
        /// Adds groups to the popup list. Group DisplayName is the shown text for the group in the list.
        /// </summary>
        /// <param name="lGroups">List of all groups wanted for the list.</param>
        public void AddGroups(IEnumerable<Group> lGroups)
        {
            // Every call appends items and nothing clears the list, so adding the same groups
            // twice shows them twice.
            lGroups.ToList().ForEach((group) =>
            {
                ListBoxItem lbItem = new ListBoxItem();
                lbItem.Content = group.DisplayName.GetString();
                lbItem.Tag = group;

                groupPopupContainer.Items.Add(lbItem);
            });
        }

        /// <summary>
        /// Filters the list of groups to only show the Groups with the same starting letters as the search-word.
        /// </summary>
        /// <param name="sSearchWord">The string to check the items with.</param>
        public void SearchInListBox(string sSearchWord)
        {
            var Items = groupPopupContainer.Items.OfType<ListBoxItem>();
            Items.ToList().ForEach(lbItem =>
            {
                // Matches the search word anywhere in the name, ignoring case, not only at the
                // start; an empty search word matches every item.
                if (((string)lbItem.Content).ToLower().Contains(sSearchWord.ToLower()))
                {
                    lbItem.Visibility = Visibility.Visible;
                }
                else
                {
                    lbItem.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Gets a filtered list of all groups that are checked in the list.
        /// </summary>
        /// <returns>List of all groups that are checked in the list.</returns>
        public IEnumerable<Group> GetCheckedGroups()
        {
            // Until the popup has opened and the list has loaded, the check boxes do not exist,
            // so the groups given to SetCheckedGroups still stand.
            if (!_bListBoxIsLoaded)
            {
                return _lInitialSetGroups;
            }
            List<Group> checkedGroupList = new List<Group>();
            IEnumerable<ListBoxItem> lbItems = groupPopupContainer.Items.OfType<ListBoxItem>();
            lbItems.ToList().ForEach(item =>
            {
                // The list has loaded, so every item's template holds its check box.
                var checkbox = item.Template.FindName("cBox", item) as CheckBox;

                if (checkbox != null)
                {
                    // IsChecked.Value throws if the check box is ever set to the indeterminate
                    // (null) state.
                    if (checkbox.IsChecked.Value)
                    {
                        checkedGroupList.Add((Group)item.Tag);
                    }
                }
            });

            return checkedGroupList;
        }

        /// <summary>
        /// Sets all the groups to be checked in the popup list of groups.
        /// </summary>
        /// <param name="lGroups">List of groups to set checked.</param>
        public void SetCheckedGroups(List<Group> lGroups)
        {
            // Only stores the list; the check boxes are set later in groupPopupContainer_Loaded.
            _lInitialSetGroups = lGroups;
        }

        private bool CheckAllInitialGroups()
        {
            // Returns false when any item has no templated check box yet, so the caller can try
            // again on the next Loaded event.
            bool isLoadedCorrect = true;
            var listBoxItems = groupPopupContainer.Items.OfType<ListBoxItem>();
            listBoxItems.ToList().ForEach(item =>
            {
                var checkbox = item.Template.FindName("cBox", item) as CheckBox;

                if (checkbox != null)
                {
                    // Matches groups by Id, not by reference. This throws if SetCheckedGroups was
                    // never called, because the list is then null.
                    if (_lInitialSetGroups.Exists(group => group.Id == ((Group)item.Tag).Id))
                    {
                        checkbox.IsChecked = true;
                    }
                }
                else
                {
                    isLoadedCorrect = false;
                }
            });

            return isLoadedCorrect;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!this._bToggleGroups)
            {
                // Tag true marks the filter box as holding the grey placeholder text, so
                // TextChanged does not filter on it.
                textboxFilter.Tag = true;
                SearchInListBox(""); //Shows all groups when Popup open
                // Passes the box as sender and null event args; the handler only reads the sender.
                TextBox_LostFocus(textboxFilter, null);

                this.groupPopup.IsOpen = true;
                // With StaysOpen false, a click outside closes the popup, and groupPopup_Closed
                // then resets the toggle flag, unless the click was on the button.
                groupPopup.StaysOpen = false;

                this._bToggleGroups = true;
            }
            else
            {
                this._bToggleGroups = false;
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A key press marks the text as user input, so the next TextChanged filters the list.
        /// </summary>
        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ((TextBox)sender).Tag = false;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textboxFilter = (TextBox)sender;

            // A null Tag counts as placeholder state; it is set to true first so the bool casts
            // below never fail.
            if (textboxFilter.Tag == null)
            {
                textboxFilter.Tag = true;
            }

            if (!(bool)textboxFilter.Tag)
            {
                SearchInListBox(textboxFilter.Text);
            }
        }

        //Updates the textbox to show gray text and '<Filter>'.
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textboxFilter = (TextBox)sender;

            if (textboxFilter.Tag == null)
            {
                textboxFilter.Tag = true;
            }

            // Shows the placeholder again when the box is empty or no key was typed since it took
            // focus.
            if (textboxFilter.Text == "" || (bool)textboxFilter.Tag)
            {
                textboxFilter.FontStyle = FontStyles.Italic;
                textboxFilter.Foreground = new SolidColorBrush(Colors.Gray);
                textboxFilter.Tag = true;

                //Add '<Filter>' text.
                textboxFilter.Text = _sFilterGroups;
            }
        }

        //Updates the textbox to show normal black text and remove '<Filter>'.
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textboxFilter = (TextBox)sender;

            if (textboxFilter.Tag == null)
            {
                textboxFilter.Tag = true;
            }
            //If '<Filter>' text + gray colour.
            if ((bool)textboxFilter.Tag)
            {
                //Set normal text style and remove '<Filter>'.
                textboxFilter.FontStyle = FontStyles.Normal;
                textboxFilter.Foreground = new SolidColorBrush(Colors.Black);
                // The Tag stays true until a key is pressed, so clearing the text here does not
                // trigger filtering.
                textboxFilter.Tag = true;
                textboxFilter.Text = "";
            }
            //Selects everything in the TextBox.
            else
            {
                textboxFilter.SelectAll();
            }
        }

        private void TextBoxInput_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            textbox.SelectAll();
            // Releases the mouse capture so the select-all made on mouse-up is not undone by the
            // drag selection.
            textbox.ReleaseMouseCapture();
        }

        private void groupPopup_Closed(object sender, System.EventArgs e)
        {
            // A click on the button closes the popup before its Click runs; the flag is kept
            // then, so that Click only resets it instead of reopening the popup.
            if (_bToggleGroups && !new Rect(groupButton.RenderSize).Contains(Mouse.GetPosition(groupButton)))
            {
                _bToggleGroups = false;
            }
        }

        private void groupPopupContainer_Initialized(object sender, System.EventArgs e)
        {
            // Applies the templates early so the check boxes can be found when Loaded runs.
            ApplyTemplate();
        }

        private void groupPopupContainer_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_bListBoxIsLoaded)
            {
                if (CheckAllInitialGroups())
                {
                    _bListBoxIsLoaded = true;
                    (sender as ListBox).MaxHeight = 600;
                }
            }
        }
    }
};
