using System.Windows.Controls;

namespace Selmedex.Views
{
    /// <summary>
    /// Interaction logic for RetrieveLogsView.xaml; its DataContext is the CombinedViewModel.
    /// </summary>
    public partial class RetrieveLogsView : UserControl
    {
        public RetrieveLogsView()
        {
            InitializeComponent();
        }
    }
}
