using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static Nordalix.TemplateManager.Addin.Language;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Interaction logic for SearchBoxControl.xaml
    /// </summary>
    public partial class SearchBoxControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Milliseconds; FlashBackground fades from its color to white over 1000 ms.
        /// </summary>
        private const double FLASH_DURATION = 1000;

        private bool _bJustGotFocus;
        private System.Windows.Media.Brush _brClearButtonHighlight;
        private System.Windows.Media.Brush _brHitCountHighlight;

        #region Constructors

        /// <summary>
        /// The highlight colors are set in XAML only to be captured into fields below; the grids
        /// then start transparent and take the color back on hover or highlight.
        /// </summary>
        public SearchBoxControl()
        {
            InitializeComponent();

            this.TextBoxInput.ToolTip = Bundle.GetString("SearchBox.ToolTipTextBox");
            this.ClearButtonGrid.ToolTip = Bundle.GetString("SearchBox.ToolTipCancelSearch");
            this.textblockSearchHint.Text = Bundle.GetString("SearchBox.SearchTemplate");

            this.TextBoxInput.Text = string.Empty;

            this.ClearButtonGrid.Visibility = System.Windows.Visibility.Hidden;
            this.HitCountGrid.Visibility = System.Windows.Visibility.Hidden;

            this.InitSearchIcon();
            this.InitClearIcon();
            
            // move the color from xaml to _brClearButtonHighlight
            _brClearButtonHighlight = this.ClearButtonGrid.Background;
            _brHitCountHighlight = this.HitCountGrid.Background;
            this.ClearButtonGrid.Background = System.Windows.Media.Brushes.Transparent;
            this.HitCountGrid.Background = System.Windows.Media.Brushes.Transparent;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// inits the icon on the right side of the searchbox control
        /// </summary>
        private void InitSearchIcon()
        {
            System.Uri iconUri = new Uri("/TemplateManager;component/WPF/SearchBoxControl/res/view.ico", UriKind.Relative);

            try
            {
                IconBitmapDecoder decoder = new IconBitmapDecoder(Application.GetResourceStream(iconUri).Stream,
                BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                // Frame index 4 requires the icon file to hold at least five images; fewer makes
                // the indexer throw a non-IO exception that is not caught here.
                this.ImageSearchIcon.Source = decoder.Frames[4];
                this.ImageSearchIcon.Visibility = Visibility.Visible;
                this.ImageSearchIcon.Opacity = 0.85;
            }
            catch(System.IO.IOException ioe)
            {
                // text sink doesn't support Ico, fallback to png
                try
                {
                    Uri pngIconUri = new Uri("/TemplateManager;component/WPF/SearchBoxControl/res/search.png", UriKind.Relative);
                    this.ImageSearchIcon.Source = new BitmapImage(pngIconUri);
                    this.ImageSearchIcon.Visibility = Visibility.Visible;
                }
                catch(Exception e)
                {
                    //sink not showing any icon at all. No icon is found but the searchbox is useful anyway.
                }
            }
        }

        /// <summary>
        /// initiate the X icon on the left side of the search box control
        /// </summary>
        private void InitClearIcon()
        {
            System.Uri iconUri = new Uri("/TemplateManager;component/WPF/SearchBoxControl/res/navigate_cross.ico", UriKind.Relative);

            try
            {
                IconBitmapDecoder decoder = new IconBitmapDecoder(Application.GetResourceStream(iconUri).Stream,
                BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                // Same five-frame requirement as the search icon; if loading fails with an IO
                // error, the clear button stays hidden and is still clickable.
                this.ImageClearSearch.Source = decoder.Frames[4];
                this.ImageClearSearch.Visibility = Visibility.Visible;
            }
            catch(System.IO.IOException ioe)
            {
                //No icon is found but the searchbox is useful anyway.
            }
        }

        /// <summary>
        /// Occurs when the text in textbox changes. Shows and hides the icons and text
        /// when they are to be shown or hidden.
        /// </summary>
        public void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // TextChanged can fire during InitializeComponent, before the named elements are
            // assigned.
            if((TextBoxInput != null) && (ClearButtonGrid != null))
            {
                //if the textbox is empty, show the search hint
                if(!(TextBoxInput.Text.Equals(string.Empty)))
                {
                    this.SearchButtonGrid.Visibility = Visibility.Hidden;
                    this.ClearButtonGrid.Visibility = System.Windows.Visibility.Visible;
                    this.HitCountGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SearchButtonGrid.Visibility = System.Windows.Visibility.Visible;
                    this.ClearButtonGrid.Visibility = System.Windows.Visibility.Hidden;
                    this.HitCountGrid.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Left empty on purpose so the KeyDown wiring in the XAML still resolves.
        /// </summary>
        private void TextBoxInput_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// When retrieves search results from run search dialog, sets the number of hits
        /// </summary>
        /// <param name="nHits">The number of hits.</param>
        /// <param name="nCapacity">The capacity of the search. 0 means no search done.</param>
        public void SetHitNumber(int nHits, int nCapacity)
        {
            this.HitCountLabel.Content = nHits.ToString() + "/" + nCapacity.ToString();

            //if nCapacity = 0 -> no search done. If lenght of text = 0 -> search is empty. Then we shouldn't show anything.
            if((nCapacity != 0) && (this.TextBoxInput.Text.Length != 0))
            {
                this.HitCountGrid.Visibility = Visibility.Visible;
                if(nHits == 0)
                {
                    this.HitCountGrid.ToolTip = Bundle.GetString("SearchBox.NoHits");
                    this.HitCountGrid.Background = _brHitCountHighlight;
                }
                else
                {
                    this.HitCountGrid.ToolTip = Bundle.GetString("SearchBox.NbrOfHits", nHits.ToString(), nCapacity.ToString());
                    // The count grid is transparent when there are hits; with zero hits it takes
                    // the highlight colour.
                    this.HitCountGrid.Background = System.Windows.Media.Brushes.Transparent;
                    this.HitCountLabel.Foreground = System.Windows.Media.Brushes.DarkGray; //note: background applied to HitCountGrid!
                }
            }
            else
            {
                this.HitCountGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Transfers all the text in the textbox and marks it. Also removes the search hint.
        /// </summary>
        private void TextBoxInput_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Keeps the whole query selected so typing replaces it.
            this.TextBoxInput.SelectAll();
            this.textblockSearchHint.Visibility = Visibility.Hidden;

            //This makes sure the first mouse pointer click don't deselect the mark
            //the mark is lost because the mouse pointer leaves the text box and an mouse-up-event is launched
            //if _bJustGotFocus is true and a mouse-up-event occurs the eventhandler forces the mark back
            _bJustGotFocus = true;
        }

        /// <summary>
        /// Forces the click-on-marked-text to also mark the words.
        /// </summary>
        private void TextBoxInput_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(_bJustGotFocus)
            {
                _bJustGotFocus = false;
                this.TextBoxInput.SelectAll();
                // Releasing capture stops the drag selection from taking over after SelectAll.
                this.TextBoxInput.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Removes or adds highlight around the mouse pointer for the clear search button
        /// </summary>
        private void ClearButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.ClearButtonGrid.Background = this._brClearButtonHighlight;
        }

        /// <summary>
        /// Removes or adds highlight around the mouse pointer for the clear search button
        /// </summary>
        private void ClearButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.ClearButtonGrid.Background = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// Occurs when the clear search button is pressed. Remove all the words in the textbox and hides other icons.
        /// </summary>
        private void ClearButton_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clearing the text also raises TextChanged, which restores the search icon state.
            this.SetNoSearch();
            this.TextBoxInput.Focus();
        }

        /// <summary>
        /// Sets the search string.
        /// </summary>
        public void SetSearchString(string sSearchString)
        {
            this.TextBoxInput.Text = sSearchString;

            //if textbox isn't empty no need to show the search hint text
            if(!(this.TextBoxInput.Text.Equals(string.Empty)))
            {
                this.textblockSearchHint.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Clears text in search box and hides the hit count and the clear button.
        /// </summary>
        public void SetNoSearch()
        {
            this.TextBoxInput.Clear();
            this.HitCountGrid.Visibility = Visibility.Hidden;
            this.ClearButtonGrid.Visibility = System.Windows.Visibility.Hidden;
            this.ImageSearchIcon.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// FlashBackground flashes the background from specified color to no color
        /// </summary>
        /// <param name="colFlashFrom">Color in which to flash from</param>
        public void FlashBackground(System.Windows.Media.Color colFlashFrom)
        {
            // A new brush per call means each flash replaces the previous animation instead of
            // stacking on it.
            SolidColorBrush solidColorBrush = new SolidColorBrush();
            ColorAnimation colorAnimation = new ColorAnimation();

            colorAnimation.From = colFlashFrom;
            // Ends on white to match the panel's XAML background, so the brush stays white after
            // the flash.
            colorAnimation.To = Colors.White;
            colorAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(FLASH_DURATION));
            colorAnimation.AutoReverse = false;
            solidColorBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
            this.DockPanel_LayoutRoot.Background = solidColorBrush;
        }

        private void TextBoxInput_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // The hint is shown again only when focus leaves an empty box; nonempty text keeps it
            // hidden.
            if(this.TextBoxInput.Text.Equals(string.Empty))
            {
                this.SetNoSearch();
                this.textblockSearchHint.Visibility = Visibility.Visible;
            }
        }
    }

    #endregion
}
