/*
 * View model for the login window. It holds the entered e-mail address and a status message, and
 * it creates one login command bound to itself on first access.
 */
using System.ComponentModel;

using Selmedex.ViewModels;
using System.Windows;
using Selmedex.CalMaster.Commands;

namespace Selmedex.CalMaster.ViewModel
{
	public class LoginWindowViewModel : INotifyPropertyChanged
	{
		#region [COMMANDS]

		LoginWindowLoginCommand loginButtonCommand;
		#endregion
		#region [PROPERTIES]

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises no change notification; the login command reads it when it executes.
		/// </summary>
		public string EmailAddress { get; set; }
		public string Message
		{
			get
			{
				return message;
			}

			set
			{
				message = value;
				// Only Message notifies, so bound text refreshes when the login command writes a
				// result.
				OnPropertyChanged("Message");
			}
		}
		string message;
		public LoginWindowLoginCommand LoginButtonCommand
		{
			get
			{
				if (loginButtonCommand == null)
				{
					loginButtonCommand = new LoginWindowLoginCommand(this);

				}
				return loginButtonCommand;
			}
		}

		#endregion
		#region [METHODS]

		public void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}




		#endregion

	}
}
