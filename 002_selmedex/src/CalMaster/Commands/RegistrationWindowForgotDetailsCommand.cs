/*
 * Sends a forgot-details request for the view model's e-mail address from the registration window.
 * It does so only when the two password boxes passed as the command parameter hold the same text.
 * The server's answer goes to Message, and a mismatch is shown in a message box.
 */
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
		/// Sends the forgot-details request for the entered e-mail address and leaves the window
		/// open.
		/// </summary>
		public override async void Execute(object parameter)
		{
			// Expects an object array with the password box at index 0 and the confirmation box at
			// index 1.
			object[] values = parameter as object[];

			PasswordBox passwordBox = values[0] as PasswordBox;
			PasswordBox confirmPasswordBox = values[1] as PasswordBox;

			if (passwordBox.Password == confirmPasswordBox.Password)
			{
				DXShieldCalMasterForgotDetails forgotDetailsRequest = new DXShieldCalMasterForgotDetails();
				await forgotDetailsRequest.RunAsync(Model.EmailAddress);

				// A missing response counts as not found, and so does any status other than 200
				// OK.
				if ((forgotDetailsRequest.ResponseMessage != null) && (forgotDetailsRequest.ResponseMessage.StatusCode == System.Net.HttpStatusCode.OK))
				{
					Model.Message = "A link has been sent to your email address." + System.Environment.NewLine +
						"Please click on this link to change your password.";
				}
				else
				{
					Model.Message = "Could not find your details - Please try again.";
				}
			}
			else
			{
				MessageBox.Show("Passwords do not match. Please try again.");
			}

		}
	}
}
