using System.Windows;

namespace Selmedex
{
    /// <summary>
    /// Interaction logic for App.xaml: the program starts with MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
