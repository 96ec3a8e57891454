/*
 * Holds the registration form's fields for binding and provides Register and Cancel commands, each
 * created on first request and given this view model. Only Message raises PropertyChanged, so
 * Message is the only value that code can change and have the bound view refresh. CloseAction is a
 * settable delegate, so whatever assigns it decides how the window closes.
 */
using System;
using Selmedex.CalMaster;
using Selmedex.CalMaster.Commands;
using System.Windows;
using System.ComponentModel;

namespace Selmedex.ViewModels
{
    public class RegistrationWindowViewModel : INotifyPropertyChanged
    {
        RegistrationWindowRegisterCommand registerButtonCommand;
        RegistrationWindowCancelCommand cancelButtonCommand;

        string message;
        public event PropertyChangedEventHandler PropertyChanged;

        public string EmailAddress { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string UserName { get; set; }

        public string Company { get; set; }

        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string AddressLine3 { get; set; }

        public string Country { get; set; }

        public bool TermsAccepted { get; set; }

        public string Message
        {
            get { return message; }
            // The event is raised with the literal name "Message", which must match the property
            // name for WPF bindings to pick up the new text.
            set { message = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("Message")); } }
        }

        public RegistrationWindowViewModel()
        {
            TermsAccepted = false;
        }

        #region CommandBindingProperties
        /// <summary>
        /// Command for the Register Button
        /// </summary>
        public RegistrationWindowRegisterCommand RegisterButtonCommand
        {
            get
            {
                // Created on first access and then cached, so every binding gets the same command
                // instance, bound to this view model.
                if (registerButtonCommand == null)
                {
                    registerButtonCommand = new RegistrationWindowRegisterCommand(this);
                }
                return registerButtonCommand;
            }
        }

        /// <summary>
        /// Command for the Cancel Button
        /// </summary>
        public RegistrationWindowCancelCommand CancelButtonCommand
        {
            get
            {
                if (cancelButtonCommand == null)
                {
                    cancelButtonCommand = new RegistrationWindowCancelCommand(this);
                }
                return cancelButtonCommand;
            }
        }

        /// <summary>
        /// Action to close window
        /// </summary>
        public Action CloseAction { get; set; }

        #endregion
    }
}
