/*
 * Command that checks the view model's owner, web address, telephone, email and user fields and
 * calls UpdateLocatorInformation only when they all pass. Validation is a chain of checks, and
 * each check receives the result so far. After the first failure the later checks return false
 * without testing or showing anything, so the user sees at most one message box.
 */
using System.Linq;
using Selmedex.ViewModels;
using System;
using System.Windows;

namespace Selmedex.Commands
{
    public class ManageDeviceTabUpdateLocatorInformationCommand : RelayCommand<ManageDeviceTabViewModel>
    {
        public ManageDeviceTabUpdateLocatorInformationCommand(ManageDeviceTabViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            bool informationValid = ValidateUserSettings(Model.Owner, Model.Url, Model.Telephone, Model.EmailAddress, Model.User);

            if (informationValid)
            {
                Model.UpdateLocatorInformation(Model.Owner, Model.Url, Model.Telephone, Model.EmailAddress, Model.User);
            }
        }

        private bool ValidateUserSettings(string owner, string url, string telephone, string emailAddress, string user)
        {
            bool userInfoValid = true;
            // Owner and user may not contain a comma, semicolon, full stop, apostrophe, backslash
            // or forward slash.
            char[] invalidCharacters = { ',', ';', '.', '\'', '\\', '/' };
            userInfoValid = CheckForInvalidCharacters("Owner", userInfoValid, owner, invalidCharacters);
            // Limits are owner 100, user 30, web address 100, email 100 and telephone 20
            // characters. A string exactly at its limit passes.
            userInfoValid = CheckStringLength("Owner", userInfoValid, owner, 100);

            userInfoValid = CheckForInvalidCharacters("User", userInfoValid, user, invalidCharacters);
            userInfoValid = CheckStringLength("User", userInfoValid, user, 30);

            invalidCharacters = new char[] { ',', ';', '\'', '\\', '/' }; // '.' removed for addresses and emails
            userInfoValid = CheckForInvalidCharacters("Web Address", userInfoValid, url, invalidCharacters);
            userInfoValid = CheckStringLength("Web Address", userInfoValid, url, 100);

            userInfoValid = CheckForInvalidCharacters("Email Address", userInfoValid, emailAddress, invalidCharacters);
            userInfoValid = CheckStringLength("Email Address", userInfoValid, emailAddress, 100);

            userInfoValid = CheckForInvalidCharacters("Telephone Number", userInfoValid, telephone, invalidCharacters);
            userInfoValid = CheckStringLength("Telehone Number", userInfoValid, telephone, 20);


            return userInfoValid;
        }

        /// <summary>
        /// Returns false at once when an earlier check has failed. Otherwise the text must be
        /// non-null, because its Length is read.
        /// </summary>
        private bool CheckStringLength(string informationType, bool userInformationValid, string userInformation, int maxLength)
        {
            bool stringValid = true;
            if (userInformationValid == true)
            {
                // Example: a 31-character user checked against 30 fails and shows a message naming
                // the field and the limit.
                if (userInformation.Length > maxLength)
                {
                    stringValid = false;
                    MessageBox.Show(String.Format("{0} cannot longer than {1}", informationType, maxLength));
                }
            }
            else
            {
                stringValid = false;
            }

            return stringValid;
        }

        /// <summary>
        /// Same short-circuit as CheckStringLength: an earlier failure returns false without any
        /// test or message.
        /// </summary>
        private bool CheckForInvalidCharacters(string informationType, bool userInformationValid, string userInformation, char[] invalidCharArray)
        {
            bool CharactersValid = true;

            if (userInformationValid == true)
            {
                // Stops at the first forbidden character in array order, so only that one is
                // reported. For example, owner "A.B" reports the full stop.
                foreach (char invalidChar in invalidCharArray)
                {
                    if (userInformation.Contains(invalidChar.ToString()))
                    {
                        CharactersValid = false;
                        MessageBox.Show(String.Format("{0} cannot contain {1}", informationType, invalidChar));
                        break;
                    }
                }
            }
            else
            {
                CharactersValid = false;
            }

            return CharactersValid;
        }
    }
} // End Namespace.
