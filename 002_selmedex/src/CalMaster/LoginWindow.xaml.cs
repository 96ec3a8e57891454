using Selmedex.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Selmedex.CalMaster
{
	/// <summary>
	/// Interaction logic for LoginWindow.xaml
	/// </summary>

	public partial class LoginWindow : Window
	{
		CalMasterTabViewModel model;

		public LoginWindow(CalMasterTabViewModel m)
		{
			// Keeps the tab view model that is passed to the constructor.
			this.model = m;

			InitializeComponent();
		}
	}
}
