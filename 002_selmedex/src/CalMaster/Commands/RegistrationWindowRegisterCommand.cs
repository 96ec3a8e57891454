/*
 * Registers a user from the registration view model's fields once the password and its
 * confirmation match. The request carries the e-mail, names, user name, company, three address
 * lines, country and password. On HTTP 200 OK it sets a success message and closes the window
 * through CloseAction. Otherwise a failure message is set and the window stays open.
 */
using Selmedex.Commands;
using Selmedex.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Selmedex.CalMaster.Commands
{
	public class RegistrationWindowRegisterCommand : RelayCommand<RegistrationWindowViewModel>
	{
		public RegistrationWindowRegisterCommand(RegistrationWindowViewModel model) : base(model)
		{
		}

		public override async void Execute(object parameter)
		{
			// Expects an object array with the password box at index 0 and the confirmation box at
			// index 1.
			object[] values = parameter as object[];

			PasswordBox passwordBox = values[0] as PasswordBox;
			PasswordBox confirmPasswordBox = values[1] as PasswordBox;

			if (passwordBox.Password == confirmPasswordBox.Password)
			{

				DXShieldCalMasterUserRegistration validator = new DXShieldCalMasterUserRegistration();
				await validator.RunAsync(Model.EmailAddress, Model.FirstName, Model.LastName, Model.UserName, Model.Company, Model.AddressLine1, Model.AddressLine2, Model.AddressLine3, Model.Country, passwordBox.Password);

				if ((validator.ResponseMessage != null) && (validator.ResponseMessage.StatusCode == System.Net.HttpStatusCode.OK))
				{
					Model.Message = "Registration Successful." + System.Environment.NewLine +
						"You will receive an e-mail shortly asking you to confirm registration." + System.Environment.NewLine +
						"Please click on the link provided to activate your account.";
					// Requires the window to have set CloseAction, as RegistrationWindow's
					// constructor does.
					Model.CloseAction();
				}
				else
				{
					Model.Message = "Registration failed - Please try again.";
				}
			}
			else
			{
				MessageBox.Show("Passwords do not match. Please try again.");
			}

		}
	}
}
