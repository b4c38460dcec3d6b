/*
 * Lets the user pick one database table from a popup list that a button opens; each entry shows
 * the table's icon and keeps the table in its Tag. A filter box above the list shows a grey italic
 * placeholder. The box's Tag holds a bool that is true while the text is the placeholder or not
 * yet typed, and a null Tag counts as true. Typing sets Tag to false, and only then do text
 * changes reach SearchInListBox. GetCheckedClass reads the chosen table's name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Nordalix.Database.Administration.Full;

namespace Nordalix.TemplateManager.Addin
{
    public partial class SourceSelector : UserControl
    {
        /// <summary>
        /// True while the popup was opened by the button. The next click only resets it, and
        /// closing the popup resets it too, unless that click on the button closed it.
        /// </summary>
        private bool _bToggleGroups;

        public SourceSelector()
        {
            InitializeComponent();
            _bToggleGroups = false;
        }

        /// <summary>
        /// Appends one entry per table, so each call adds every table again. The 24x24 bitmap goes
        /// on the entry's own Image content and also on the template element named "classIcon" when
        /// one is found. A null bitmap leaves the image empty.
        /// </summary>
        public void AddClasses()
        {
            foreach (Table table in TemplateProperties.GetLDCAdminTables())
            {
                ListBoxItem listBoxItem = new System.Windows.Controls.ListBoxItem();

                Image image = new Image();
                BitmapImage bitmap = TemplateProperties.GetByteToImage(table, 24, 24);

                if (bitmap != null)
                {
                    image.Source = bitmap;
                }
                listBoxItem.Content = image;
                listBoxItem.Tag = table;

                int iID = groupPopupContainer.Items.Add(listBoxItem);
                ListBoxItem target = this.groupPopupContainer.Items[iID] as ListBoxItem;
                Image im = target.Template.FindName("classIcon", target) as Image;

                if (im != null)
                {
                    BitmapImage btm = TemplateProperties.GetByteToImage(table, 24, 24);
                    if (btm != null)
                    {
                        im.Source = btm;
                    }
                }
            }
        }

        public void SearchInListBox(string sSearchWord)
        {

        }

        public string GetCheckedClass()
        {
            // The item shows the table's icon; its Tag is the table. Null when nothing is selected.
            return ((groupPopupContainer.SelectedItem as ListBoxItem)?.Tag as Table)?.Name;
        }

        #region Events
        /// <summary>
        /// When the popup is not marked as opened by the button, the filter is reset to its
        /// placeholder through the LostFocus handler before the popup opens. StaysOpen false lets a
        /// click elsewhere close the popup.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!this._bToggleGroups)
            {

                // This sets textboxFilter true so the text in the textbox isn't filtered away
                this.textboxFilter.Tag = true;
                SearchInListBox("");
                TextBox_LostFocus(this.textboxFilter, null);
                this.groupPopup.IsOpen = true;
                this.groupPopup.StaysOpen = false;
                this._bToggleGroups = true;
            }
            else
                this._bToggleGroups = false;

        }

        /// <summary>
        /// Any key marks the text as typed, so the TextChanged calls that follow reach
        /// SearchInListBox.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tbx = (TextBox)sender;
            tbx.Tag = false;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Tag == null)
                textBox.Tag = true;
            if (!(bool)textBox.Tag)
                this.SearchInListBox(textBox.Text);
        }

        /// <summary>
        /// The placeholder comes back when the box is empty or still holds untyped text, and Tag is
        /// set to true along with it.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Tag == null)
                textBox.Tag = true;
            if ("" == textBox.Text || (bool)textBox.Tag)
            {
                textBox.FontStyle = FontStyles.Italic;
                textBox.Foreground = new SolidColorBrush(Colors.Gray);
                textBox.Tag = true;
                textBox.Text = "Filtrera grupper";
            }
        }

        /// <summary>
        /// On focus, a placeholder is cleared to empty black text in normal style, and Tag stays
        /// true so this clearing starts no search; typed text is selected instead.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Tag == null)
                textBox.Tag = true;
            if ((bool)textBox.Tag)
            {
                textBox.FontStyle = FontStyles.Normal;
                textBox.Foreground = new SolidColorBrush(Colors.Black);
                textBox.Tag = true;
                textBox.Text = "";
                return;
            }
            textBox.SelectAll();
        }

        private void TextBoxInput_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            textBox.SelectAll();
            textBox.ReleaseMouseCapture();
        }

        private void groupPopup_Closed(object sender, System.EventArgs e)
        {
            // The pointer is tested against the button's rendered rectangle; on a 30 by 20 button,
            // a pointer at (10, 5) is inside, so the flag stays set for Button_Click to clear.
            if (this._bToggleGroups && !new Rect(this.groupButton.RenderSize).Contains(Mouse.GetPosition(this.groupButton)))
                this._bToggleGroups = false;
        }
        #endregion
    }
}
