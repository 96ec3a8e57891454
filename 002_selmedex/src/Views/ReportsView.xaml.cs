using System.Windows.Controls;

namespace Selmedex.Views
{
    /// <summary>
    /// Interaction logic for ReportsView.xaml; its DataContext is the CombinedViewModel.
    /// </summary>
    public partial class ReportsView : UserControl
    {
        public ReportsView()
        {
            InitializeComponent();
        }
    }
}
