/*
 * Builds one labelled setting row: a name followed by ":" and then either a combo box of string
 * options or, with the combo box collapsed, an embedded GroupSelector or SourceSelector.
 * Constructors set the name, the options and an optional first selection. GetSelectionObject uses
 * the combo box's visibility to decide between the combo box text and the checked groups of the
 * embedded GroupSelector. The combo box tooltip shows the full selected text only when it is wider
 * than the box, and it is recomputed on every selection and size change.
 */
using System.Linq;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using Nordalix.Database.Administration.Full;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Interaction logic for a Setting (a Combobox with a name and options).
    /// </summary>
    public partial class SettingComboBox : UserControl
    {
        private string _sName;

        /// <summary>
        /// _sName stays null here, so GetName returns null for rows built this way.
        /// </summary>
        public SettingComboBox()
        {
            InitializeComponent();
            this.TextBox_Name.Text = "<Settingname>:";
        }
        public SettingComboBox(string sName)
        {
            InitializeComponent();
            this._sName = sName;
            this.TextBox_Name.Text = sName + ":";
        }
        public SettingComboBox(string sName, List<string> slOptions)
        {
            InitializeComponent();
            this._sName = sName;
            this.TextBox_Name.Text = this._sName + ":";
            this.SetOptionsItems(slOptions);
        }
        public SettingComboBox(string sName, List<string> slOptions, int iSelected)
        {
            InitializeComponent();
            this._sName = sName;
            this.TextBox_Name.Text = this._sName + ":";
            this.SetOptionsItems(slOptions);
            // Options are added first; otherwise the index check in SetSelectionIndex would reject
            // any index above -1.
            this.SetSelectionIndex(iSelected);
        }
        public SettingComboBox(string sName, List<string> slOptions, string sSelected)
        {
            InitializeComponent();
            this._sName = sName;
            this.TextBox_Name.Text = this._sName + ":";
            this.SetOptionsItems(slOptions);
            // If no option matches, nothing is selected.
            this.SetSelectionString(sSelected);
        }
        public SettingComboBox(string sName, GroupSelector gSelector)
        {
            InitializeComponent();
            this._sName = sName;
            this.TextBox_Name.Text = this._sName + ":";
            // Collapsing the combo box is what makes GetSelectionObject return the group
            // selector's result instead of combo box text.
            this.ComboBox_Options.Visibility = Visibility.Collapsed;
            this.layoutPanel.Children.Add(gSelector);
        }
        public SettingComboBox(string sName, SourceSelector sSelector)
        {
            InitializeComponent();
            this._sName = sName;
            this.TextBox_Name.Text = this._sName + ":";
            this.ComboBox_Options.Visibility = Visibility.Collapsed;
            this.layoutPanel.Children.Add(sSelector);
        }

        private void SetOptionsItems(List<string> slOptions)
        {
            // Existing items are cleared first, so a repeated call replaces the options rather
            // than appending to them.
            ComboBox_Options.Items.Clear();
            foreach (var sOption in slOptions)
            {
                AddOption(sOption);
            }
        }
        public void AddOption(string sOption)
        {
            ComboBoxItem cItem = new ComboBoxItem();
            cItem.Content = sOption;
            ComboBox_Options.Items.Add(cItem);
        }
        public string GetName()
        {
            return this._sName;
        }
        public void SetSelectionIndex(int i)
        {
            // Accepts -1 (no selection) up to Count-1 and silently ignores anything else. With 3
            // items, i = 3 fails 3 >= 4 and i = -2 fails i >= -1.
            if (ComboBox_Options.Items.Count >= i + 1 && i >= -1)
            {
                ComboBox_Options.SelectedIndex = i;
            }
        }
        public int GetSelectionIndex()
        {
            return ComboBox_Options.SelectedIndex;
        }
        public void SetSelectionString(string s)
        {
            foreach (ComboBoxItem cItem in ComboBox_Options.Items)
            {
                // The comparison is exact and case-sensitive, and the first matching item wins.
                if (((string)cItem.Content) == s)
                {
                    ComboBox_Options.SelectedItem = cItem;
                    return;
                }
            }
        }
        public object GetSelectionObject()
        {
            if (ComboBox_Options.Visibility != Visibility.Collapsed)
            {
                // Text is the shown content of the selected item.
                return ComboBox_Options.Text;
            }
            else
            {
                // When the row holds a SourceSelector instead, this returns null.
                return GetGroupSelectorResult();
            }
        }
        #region GroupSelector
        private IEnumerable<Group> GetGroupSelectorResult()
        {
            // Only the first GroupSelector in the panel is consulted.
            List<GroupSelector> lGroup = layoutPanel.Children.OfType<GroupSelector>().ToList();
            if (lGroup != null && lGroup.Count > 0)
            {
                return lGroup[0].GetCheckedGroups();
            }
            return null;
        }
        #endregion
        #region "Tooltip"
        /// <summary>
        /// Sets the ComboboxBox ToolTip to the chosen text if the text don't fit inside the combobox.
        /// </summary>
        private void SetTooltip()
        {
            // With no items or no selection, any old tooltip is cleared.
            if (ComboBox_Options.Items.Count > 0 && ComboBox_Options.SelectedIndex > -1)
            {
                string chosenValue = (ComboBox_Options.Items.GetItemAt(ComboBox_Options.SelectedIndex) as ComboBoxItem).Content as string;
                // Measures with WinForms TextRenderer using a GDI+ font built from the combo box's
                // font family and size; the font is disposed right after measuring.
                System.Drawing.Font font = new System.Drawing.Font(ComboBox_Options.FontFamily.ToString(),
                    (float)(ComboBox_Options.FontSize));
                var textSize = System.Windows.Forms.TextRenderer.MeasureText(chosenValue, font);
                font.Dispose();
                // An empty choice never gets a tooltip, even if the measured width is larger.
                if (string.Empty != chosenValue && textSize.Width > ComboBox_Options.ActualWidth)
                {
                    ComboBox_Options.ToolTip = chosenValue;
                }
                else
                {
                    ComboBox_Options.ToolTip = null;
                }
            }
            else
            {
                ComboBox_Options.ToolTip = null;
            }
        }
        /// <summary>
        /// The selected text changed, so its measured width must be compared again.
        /// </summary>
        private void ComboBox_Options_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetTooltip();
        }

        private void ComboBox_Options_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A width change can make the same text fit or overflow.
            SetTooltip();
        }
        #endregion
    }
}
