/*
 * Holds one email address string for binding, starting empty, and raises PropertyChanged with the
 * name "EmailAddress" on every assignment, even of an unchanged value.
 */
using System.ComponentModel;

namespace Selmedex.ViewModels
{
    public class ForgotDetailsWindowViewModel : INotifyPropertyChanged
    {
        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        private string emailAddress = string.Empty;

        public string EmailAddress
        {
            get { return emailAddress; }
            set
            {
                emailAddress = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("EmailAddress"));
            }
        }

        #endregion Properties

        /// <summary>
        /// Nothing to set up; the field initialiser already gives an empty string.
        /// </summary>
        public ForgotDetailsWindowViewModel()
        {
        }
    }
}
