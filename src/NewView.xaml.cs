/*
 * Runs a settings dialog that lists SettingComboBox controls in one panel. An optional toggle
 * appends a second list and animates the settings area's background, border and height. The
 * parameterless constructor fills both lists with fixed sample settings; the other constructor
 * either keeps the caller's split or merges everything into the initial list and hides the toggle.
 * More flips _bShowsMore and adds or removes the extra controls, which must follow the initial
 * ones in the panel. After OK, GetSetting reads a selection by setting name from either list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Interaction logic for NewDlg.xaml
    /// </summary>
    public partial class NewDlg : System.Windows.Window
    {
        /// <summary>
        /// Shared duration for the background, border and height animations, so all three finish
        /// together.
        /// </summary>
        const int _N_ANIMATION_MILLIS = 500;
        /// <summary>
        /// Height the settings area grows to when expanded.
        /// </summary>
        const double _N_MAX_SETTINGS_HEIGHT = 154.0;
        /// <summary>
        /// Height of the settings area before expanding; it is captured when expanding and used as
        /// the target when collapsing.
        /// </summary>
        private double _nSettingsHeight = 75.0;
        private List<SettingComboBox> _lsetInitial;
        private List<SettingComboBox> _lsetMore;
        /// <summary>
        /// True while the extra settings are shown; More toggles it.
        /// </summary>
        private bool _bShowsMore = false;
        public NewDlg()
        {
            InitializeComponent();
            MockInitialSettings();
            MockMoreSettings();
            ShowInitialSettings();
        }

        public NewDlg(string[] ssFileFormats, List<SettingComboBox> lsetInitial, List<SettingComboBox> lsetMore)
        {
            InitializeComponent();
            // The split is kept only for at most four initial settings and at least two extra
            // ones. For example, 3 initial and 2 extra keep the toggle, while 3 and 1, or 5 and 3,
            // are merged into one list.
            if ((lsetInitial.Count <= 4) && (lsetMore.Count > 1))
            {
                _lsetInitial = lsetInitial;
                _lsetMore = lsetMore;
            }
            else
            {
                // _lsetInitial refers to the caller's list itself, so the extra settings are
                // appended to the list that was passed in, and none are left for "More".
                _lsetInitial = lsetInitial;
                _lsetMore = new List<SettingComboBox>();
                foreach (SettingComboBox setting in lsetMore)
                {
                    _lsetInitial.Add(setting);
                }
                // Hidden, not Collapsed, so the toggle's panel keeps its layout space.
                this.Panel_More.Visibility = System.Windows.Visibility.Hidden;
                // lsetInitial is the same list as _lsetInitial, so this counts after the merge.
                // For example, 5 initial plus 1 extra gives 6, and the area gets the expanded look
                // (margin, white background, dark gray border) without animation.
                if (5 < lsetInitial.Count)
                {
                    Panel_Settings.Margin = new Thickness(3, 0, 4, 4);
                    ScrollViewer_Settings.Background = Brushes.White;
                    Border_Settings.BorderBrush = Brushes.DarkGray;
                }
            }
            ShowInitialSettings();
        }

        private void ClearSettings() { Panel_Settings.Children.Clear(); }

        private void ShowInitialSettings()
        {
            // Clears first so the panel holds exactly the initial settings, in list order.
            ClearSettings();
            foreach (UIElement uiElem in _lsetInitial)
            {
                Panel_Settings.Children.Add(uiElem);
            }
        }

        private void ShowMoreSettings()
        {
            // Appended after the initial settings, which ClearMoreSettings relies on.
            foreach (SettingComboBox setting in _lsetMore)
            {
                Panel_Settings.Children.Add(setting);
            }
        }

        private void ClearMoreSettings()
        {
            // Removes everything after the first _lsetInitial.Count children: with 2 initial and 4
            // extra the panel holds 6, and RemoveRange(2, 4) leaves the initial two.
            Panel_Settings.Children.RemoveRange(_lsetInitial.Count, Panel_Settings.Children.Count - _lsetInitial.Count);
        }

        /// <summary>
        /// Key and mouse handlers both route to the same toggle.
        /// </summary>
        void More(object sender, KeyEventArgs e) { More(); }

        void More(object sender, MouseButtonEventArgs e) { More(); }

        void More()
        {
            // Collapsing animates back to the stored height and removes the extra controls; the
            // margin returns to no right or bottom gap as the border fades out.
            if (_bShowsMore)
            {
                _bShowsMore = false;
                AnimateWhiteBackground(false);
                AnimateGrayBorder(false);
                AnimateExpansion(false);
                Label_More.Text = "Mer";
                Image_LessArrow.Visibility = Visibility.Hidden;
                Image_MoreArrow.Visibility = Visibility.Visible;
                ClearMoreSettings();
                Panel_Settings.Margin = new Thickness(3, 0, 0, 0);
            }
            else
            {
                _bShowsMore = true;
                AnimateWhiteBackground(true);
                AnimateGrayBorder(true);
                // AnimateExpansion runs before ShowMoreSettings adds the extra controls, so the
                // height it stores is the collapsed one.
                AnimateExpansion(true);
                Label_More.Text = "Mindre";
                Image_MoreArrow.Visibility = Visibility.Hidden;
                Image_LessArrow.Visibility = Visibility.Visible;
                ShowMoreSettings();
                // The right and bottom margin keeps the settings clear of the border that fades
                // in.
                Panel_Settings.Margin = new Thickness(3, 0, 4, 4);
            }
        }

        private void AnimateWhiteBackground(bool bMore)
        {
            // A new brush is animated directly and then assigned, so each toggle replaces the
            // previous brush instead of reanimating it.
            SolidColorBrush scb = new SolidColorBrush();
            ColorAnimation ca = new ColorAnimation();
            if (bMore)
            {
                ca.From = Colors.Transparent;
                ca.To = Colors.White;
            }
            else
            {
                ca.From = Colors.White;
                ca.To = Colors.Transparent;
            }
            ca.Duration = TimeSpan.FromMilliseconds(_N_ANIMATION_MILLIS);
            ca.AutoReverse = false;
            scb.BeginAnimation(SolidColorBrush.ColorProperty, ca);
            ScrollViewer_Settings.Background = scb;
        }

        private void AnimateGrayBorder(bool bMore)
        {
            SolidColorBrush scb = new SolidColorBrush();
            ColorAnimation ca = new ColorAnimation();
            if (bMore)
            {
                ca.From = Colors.Transparent;
                ca.To = Colors.DarkGray;
            }
            else
            {
                ca.From = Colors.DarkGray;
                ca.To = Colors.Transparent;
            }
            ca.Duration = TimeSpan.FromMilliseconds(_N_ANIMATION_MILLIS);
            ca.AutoReverse = false;
            scb.BeginAnimation(SolidColorBrush.ColorProperty, ca);
            // Same fade as the background, applied to the border brush.
            Border_Settings.BorderBrush = scb;
        }

        private void AnimateExpansion(bool bMore)
        {
            DoubleAnimation da = new DoubleAnimation();
            if (bMore)
            {
                // The current actual height is stored and used as the start value, so collapsing
                // later returns to exactly this height.
                da.From = _nSettingsHeight = ScrollViewer_Settings.ActualHeight;
                da.To = _N_MAX_SETTINGS_HEIGHT;
            }
            else
            {
                da.To = _nSettingsHeight;
                da.From = _N_MAX_SETTINGS_HEIGHT;
            }

            da.Duration = TimeSpan.FromMilliseconds(_N_ANIMATION_MILLIS);
            // The storyboard finds the scroll viewer by name in the window's name scope, which is
            // why Begin is given this window. Once the animation finishes, the height keeps its
            // end value.
            Storyboard.SetTargetName(da, ScrollViewer_Settings.Name);
            Storyboard.SetTargetProperty(da, new PropertyPath(HeightProperty));
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(da);
            storyboard.Begin(this);
        }
        /// <summary>
        /// Sample settings used only by the parameterless constructor.
        /// </summary>
        private void MockInitialSettings()
        {
            _lsetInitial = new List<SettingComboBox>();

            SettingComboBox setting = new SettingComboBox("Kategori (mock)");
            setting.AddOption("Konsult/Licens");
            setting.AddOption("Konsult/Utbildning");
            setting.AddOption("Säljare");
            setting.SetSelectionIndex(2);
            _lsetInitial.Add(setting);

            setting = new SettingComboBox("Synlig för (mock)");
            setting.AddOption("Alla");
            setting.AddOption("Ingen");
            setting.AddOption("Admin");
            setting.SetSelectionString("Admin");
            _lsetInitial.Add(setting);
        }

        private void MockMoreSettings()
        {
            _lsetMore = new List<SettingComboBox>();

            SettingComboBox setting = new SettingComboBox("Nämen kolla");
            setting.AddOption("Konsult/Licens");
            setting.AddOption("Konsult/Utbildning");
            setting.AddOption("Säljare");
            setting.SetSelectionIndex(2);
            _lsetMore.Add(setting);

            setting = new SettingComboBox("Mera");
            setting.AddOption("Konsult/Licens");
            setting.AddOption("Konsult/Utbildning");
            setting.AddOption("Säljare");
            setting.SetSelectionIndex(2);
            _lsetMore.Add(setting);

            setting = new SettingComboBox("inställningar.");
            setting.AddOption("Alla");
            setting.AddOption("Ingen");
            setting.AddOption("Admin");
            setting.SetSelectionString("Admin");
            _lsetMore.Add(setting);

            setting = new SettingComboBox("Många ord i inställningen och alla får vara med!");
            setting.AddOption("Alla");
            setting.AddOption("Ingen");
            setting.AddOption("Admin");
            setting.SetSelectionString("Admin");
            _lsetMore.Add(setting);
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        internal object GetSetting(string sName)
        {
            // Initial settings are searched first, then the extra ones, and the first name match
            // wins; an unknown name returns an empty string, not null.
            foreach (SettingComboBox setting in _lsetInitial)
            {
                if (setting.GetName() == sName)
                    return setting.GetSelectionObject();
            }
            foreach (SettingComboBox setting in _lsetMore)
            {
                if (setting.GetName() == sName)
                    return setting.GetSelectionObject();
            }
            return string.Empty;
        }
    }
 }
