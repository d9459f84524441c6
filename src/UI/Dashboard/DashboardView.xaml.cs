/*
 * Code-behind for the dashboard view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace DalsaNex.UI.Dashboard
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
