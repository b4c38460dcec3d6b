/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    /// <summary>
    /// Interaction logic for SaveAsControl.xaml
    /// </summary>
    public partial class SaveAsControl : System.Windows.Controls.UserControl
    {
        public SaveAsControl()
        {
            InitializeComponent();
        }
    }
}
