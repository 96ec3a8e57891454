/*
 * Handles the login button by sending the view model's e-mail address and the password from the
 * PasswordBox given as the command parameter to a validator. The outcome is written to Message.
 */
using Selmedex.CalMaster.ViewModel;
using Selmedex.Commands;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Selmedex.CalMaster.Commands
{
	public class LoginWindowLoginCommand : RelayCommand<LoginWindowViewModel>
	{
		public LoginWindowLoginCommand(LoginWindowViewModel model) : base(model)
		{
		}

		public override async void Execute(object parameter)
		{

			PasswordBox passwordBox = parameter as PasswordBox;

			DXShieldCalMasterUserValidator validator = new DXShieldCalMasterUserValidator();
			await validator.RunAsync(Model.EmailAddress, passwordBox.Password);

			// A missing response counts as a failure, and so does any status other than 200 OK.
			if ((validator.ResponseMessage != null) && (validator.ResponseMessage.StatusCode == System.Net.HttpStatusCode.OK))
			{
				Model.Message = "Login Successful";
			}
			else
			{
				Model.Message = "Login failed - Please try again.";
			}
		}
	}
}
