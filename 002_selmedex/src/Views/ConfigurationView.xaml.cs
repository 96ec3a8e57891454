using System.Windows.Controls;

namespace Selmedex.Views
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml; its DataContext is the CombinedViewModel.
    /// </summary>
    public partial class ConfigurationView : UserControl
    {
        public ConfigurationView()
        {
            InitializeComponent();
        }
    }
}
