/*
 * Code-behind for the calibration view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace DalsaNex.UI.Calibration
{
    public partial class CalibrationView : UserControl
    {
        public CalibrationView()
        {
            InitializeComponent();
        }
    }
}
