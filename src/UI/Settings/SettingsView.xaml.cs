/*
 * Code-behind for the settings view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace DalsaNex.UI.Settings
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
