/*
 * Window for the forgot-details step. Continue starts false and becomes true only when
 * Button_Click runs and closes the window, so callers can read it afterwards.
 */
using System.Windows;
using System.Windows.Controls;

using Selmedex.ViewModels;

namespace Selmedex.CalMaster
{
	/// <summary>
	/// Interaction logic for ForgotDetailsWindow.xaml
	/// </summary>
	public partial class ForgotDetailsWindow : Window
	{
		ForgotDetailsWindowViewModel model;

		public ForgotDetailsWindow(ForgotDetailsWindowViewModel model)
		{
			this.model = model;
			InitializeComponent();

			Continue = false;
		}

		public bool Continue { get; set; }

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Continue = true;
			Close();
		}
	}
}
