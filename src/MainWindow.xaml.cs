/*
 * Main WPF window that loads its XAML layout, then binds a new MainViewModel as its data context.
 */
using System.Windows;
using DalsaNex.ViewModels;

namespace DalsaNex
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }
    }
}
