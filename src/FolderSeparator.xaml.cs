/*
 * Builds one header row for a list of templates, with a folder path, an optional item count in
 * parentheses, an optional quoted search string with its "In" label, an icon and a separator line.
 * Each constructor chooses which of these texts stay visible by collapsing the others.
 * SetSepLineWidht is called afterwards, once the control's Width is set, to size the separator so
 * it fills the space the measured texts leave over.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Nordalix.TemplateManager.Addin
{

    /// <summary>
    /// Interaction logic for FolderSeparator.xaml
    /// </summary>
    public partial class FolderSeparator : UserControl
    {
        /// <summary>
        /// Title only: the count, the search string and the "In" label are collapsed. Slashes gain
        /// spaces, so "Sales/Offers" shows as "Sales / Offers".
        /// </summary>
        public FolderSeparator(string sTitle, ImageSource iconImageSource)
        {
            InitializeComponent();

            this.TextBox_FolderName.Text = sTitle.Replace("/", " / ");
            this.TextBox_Count.Visibility = Visibility.Collapsed;
            this.TextBox_SeachString.Visibility = Visibility.Collapsed;
            this.TextBox_In.Visibility = Visibility.Collapsed;
            this.ImageIcon.Source = iconImageSource;
        }
        /// <summary>
        /// Title and count: a count of "5" shows as "(5)", and only the search string and "In" are
        /// collapsed.
        /// </summary>
        public FolderSeparator(string sTitle, string sCount, ImageSource iconImageSource)
        {
            InitializeComponent();

            this.TextBox_FolderName.Text = sTitle.Replace("/", " / ");
            this.TextBox_Count.Text = "(" + sCount + ")";
            this.TextBox_SeachString.Visibility = Visibility.Collapsed;
            this.TextBox_In.Visibility = Visibility.Collapsed;
            this.ImageIcon.Source = iconImageSource;
        }
        /// <summary>
        /// Every part stays visible, and the search string is wrapped in single quotes, so offer
        /// shows as 'offer'.
        /// </summary>
        public FolderSeparator(string sTitle, string sCount, string sSearchString, ImageSource iconImageSource)
        {
            InitializeComponent();
            this.TextBox_FolderName.Text = sTitle.Replace("/", " / ");
            this.TextBox_Count.Text = "(" + sCount + ")";
            this.TextBox_SeachString.Text = "'" + sSearchString + "'";
            this.ImageIcon.Source = iconImageSource;
        }

        /// <summary>
        /// Measures all four texts with one GDI font built from the folder name's font family and
        /// size, so the widths assume that font for every part. The text widths of all four boxes
        /// are summed, while margins are added only for the boxes that are visible.
        /// </summary>
        public void SetSepLineWidht()
        {
            Font FolderFont = new Font(this.TextBox_FolderName.FontFamily.ToString(), (float)this.TextBox_FolderName.FontSize);
            System.Drawing.Size SearchStringSize = System.Windows.Forms.TextRenderer.MeasureText(this.TextBox_SeachString.Text, FolderFont),
                 InSize = System.Windows.Forms.TextRenderer.MeasureText(this.TextBox_In.Text, FolderFont),
                 FolderNameSize = System.Windows.Forms.TextRenderer.MeasureText(this.TextBox_FolderName.Text, FolderFont),
                 CountSize = System.Windows.Forms.TextRenderer.MeasureText(this.TextBox_Count.Text, FolderFont);
            FolderFont.Dispose();
            int textWidth =
                SearchStringSize.Width + InSize.Width + FolderNameSize.Width + CountSize.Width +
                (this.TextBox_SeachString.Visibility == Visibility.Visible ? (int)this.TextBox_SeachString.Margin.Left + (int)this.TextBox_SeachString.Margin.Right : 0) +
                (this.TextBox_In.Visibility == Visibility.Visible ? (int)this.TextBox_In.Margin.Left + (int)this.TextBox_In.Margin.Right : 0) +
                (this.TextBox_FolderName.Visibility == Visibility.Visible ? (int)this.TextBox_FolderName.Margin.Left + (int)this.TextBox_FolderName.Margin.Right : 0) +
                (this.TextBox_Count.Visibility == Visibility.Visible ? (int)this.TextBox_Count.Margin.Left + (int)this.TextBox_Count.Margin.Right : 0);
            // Example: Width 500 and textWidth 300 give 500 - 270 + 60 = 290. The result never
            // goes below 0.
            SepLine.Width = Math.Max(this.Width - textWidth * 0.9 + 60, 0);
        }
    }
}
