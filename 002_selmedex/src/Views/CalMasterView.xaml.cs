using Selmedex.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Selmedex.Views
{
    /// <summary>
    /// Interaction logic for CalMasterView.xaml; its DataContext is the CombinedViewModel.
    /// </summary>
    public partial class CalMasterView : UserControl
    {
        public CalMasterView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the CalMaster login window.
        /// </summary>
        private void LoginWindow_Click(object sender, RoutedEventArgs e)
        {
            ((CombinedViewModel)this.DataContext).CalMasterVM.ShowLoginWindow();
        }
    }
}
