using System.Windows;

namespace DalsaNex
{
    public partial class App : Application
    {
    }
}
