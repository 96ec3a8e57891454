using Selmedex.Commands;
using Selmedex.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Selmedex.CalMaster.Commands
{
	public class RegistrationWindowForgotDetailsCommand : RelayCommand<RegistrationWindowViewModel>
	{
		public RegistrationWindowForgotDetailsCommand(RegistrationWindowViewModel model) : base(model)
		{
		}

		/// <summary>
		/// Despite its name this sends the same registration request as the register command, but
		/// leaves the window open.
		/// </summary>
		public override async void Execute(object parameter)
		{
			// The parameter must be an array from the multi-element converter: password first,
			// confirmation second.
			object[] values = parameter as object[];

			PasswordBox passwordBox = values[0] as PasswordBox;
			PasswordBox confirmPasswordBox = values[1] as PasswordBox;

			// Both boxes must match exactly; on a mismatch no request is sent and a message box is
			// shown instead.
			if (passwordBox.Password == confirmPasswordBox.Password)
			{
				DXShieldCalMasterUserRegistration validator = new DXShieldCalMasterUserRegistration();
				await validator.RunAsync(Model.EmailAddress, Model.FirstName, Model.LastName, Model.UserName, Model.Company, Model.AddressLine1, Model.AddressLine2, Model.AddressLine3, Model.Country, passwordBox.Password);

				// Success needs a response with status 200; a null response or any other status
				// counts as failure.
				if ((validator.ResponseMessage != null) && (validator.ResponseMessage.StatusCode == System.Net.HttpStatusCode.OK))
				{
					Model.Message = "Registration Successful." + System.Environment.NewLine +
						"You will receive an e-mail shortly asking you to confirm registration." + System.Environment.NewLine +
						"Please click on the link provided to activate your account.";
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
