/*
 * Registration window that keeps its view model and starts with Continue set to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selmedex.ViewModels;

namespace Selmedex.CalMaster
{
	/// <summary>
	/// Interaction logic for RegistrationWindow.xaml
	/// </summary>

	public partial class RegistrationWindow : Window
	{
		RegistrationWindowViewModel model;

		public RegistrationWindow(RegistrationWindowViewModel m)
		{
			this.model = m;

			InitializeComponent();

			Continue = false;

			// Commands close this window through CloseAction, so it must be set before any of them
			// run.
			model.CloseAction = new Action(() => this.Close());
		}

		public bool Continue { get; set; }
	}
}
