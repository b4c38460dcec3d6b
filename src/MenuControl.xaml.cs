using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Nordalix.TemplateManager.Addin.Language;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Interaction logic for MenuControl.xaml. The bar above the icon view: the new-template menu,
    /// the edit, remove and separate-window buttons and the search box. The button clicks and the
    /// search text reach TemplateControl through the styles it puts in this control's Resources,
    /// so this control must not define Resources of its own.
    /// </summary>
    public partial class MenuControl : UserControl
    {
        #region Type names

        /// <summary>
        /// The headers of the new-template entries. TemplateControl.GetAssociatedExtention maps a
        /// clicked header back to its extension by comparing with these.
        /// </summary>
        public static string sWord = Bundle.GetString("MenuControl.Word");
        public static string sExcel = Bundle.GetString("MenuControl.Excel");
        public static string sPPT = Bundle.GetString("MenuControl.PowerPoint");
        public static string sEmail = Bundle.GetString("MenuControl.Email");
        public static string sPDF = Bundle.GetString("MenuControl.PDF");

        #endregion

        #region Constructors

        public MenuControl()
        {
            InitializeComponent();
            SetTexts();
            SetTearOffMode(false);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns each type's header with the URI of its icon. PDF is listed too, but it cannot be
        /// created empty, so TemplateControl hides it under both top nodes.
        /// </summary>
        public Dictionary<string, string> GetSupportedTypes()
        {
            var types = new Dictionary<string, string>();
            types.Add(sWord, IconStore.IconPath + "docx.png");
            types.Add(sExcel, IconStore.IconPath + "xlsx.png");
            types.Add(sPPT, IconStore.IconPath + "pptx.png");
            types.Add(sEmail, IconStore.IconPath + "msg.png");
            types.Add(sPDF, IconStore.IconPath + "pdf.png");
            return types;
        }

        public void AddType(MenuItem type)
        {
            NewMenuItem.Items.Add(type);
        }

        public void AddSeparator()
        {
            NewMenuItem.Items.Add(new Separator());
        }

        public void ShowAllMenuOptions()
        {
            foreach (MenuItem item in NewMenuItem.Items.OfType<MenuItem>())
            {
                item.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Collapses the entries whose header is in the list; the others keep their visibility.
        /// </summary>
        public void HideMenuOptions(List<string> headers)
        {
            foreach (MenuItem item in NewMenuItem.Items.OfType<MenuItem>())
            {
                if (headers.Contains(item.Header as string))
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }
        }

        public void SetRemoveButtonStatus(bool bEnabled)
        {
            RemoveTemplateBtn.IsEnabled = bEnabled;
        }

        public void SetEditTemplateButtonStatus(bool bEnabled)
        {
            EditTemplateBtn.IsEnabled = bEnabled;
        }

        /// <summary>
        /// In the separate window the same button closes that window, so its text says so.
        /// </summary>
        public void SetTearOffMode(bool bTearedOff)
        {
            if (bTearedOff)
            {
                FullScreenBtn.Content = Bundle.GetString("MenuControl.CloseWindow");
                FullScreenBtn.ToolTip = Bundle.GetString("MenuControl.CloseWindow_tooltip");
            }
            else
            {
                FullScreenBtn.Content = Bundle.GetString("MenuControl.OpenWindow");
                FullScreenBtn.ToolTip = Bundle.GetString("MenuControl.OpenWindow_tooltip");
            }
        }

        public void SetSearchBoxWidth(int width)
        {
            SearchCtrl.Width = width;
        }

        #endregion

        #region Private methods

        private void SetTexts()
        {
            NewMenuItem.Header = Bundle.GetString("MenuControl.Menu_New");
            EditTemplateBtn.Content = Bundle.GetString("MenuControl.Edit");
            EditTemplateBtn.ToolTip = Bundle.GetString("MenuControl.Edit_tooltip");
            RemoveTemplateBtn.Content = Bundle.GetString("MenuControl.Remove");
            RemoveTemplateBtn.ToolTip = Bundle.GetString("MenuControl.Remove_tooltip");
        }

        #endregion
    }
}
