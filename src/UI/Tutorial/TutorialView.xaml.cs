/*
 * Code-behind for the tutorial view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace DalsaNex.UI.Tutorial
{
    public partial class TutorialView : UserControl
    {
        public TutorialView()
        {
            InitializeComponent();
        }
    }
}
