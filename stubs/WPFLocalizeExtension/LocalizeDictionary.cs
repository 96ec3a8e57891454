// Stand-in for WPFLocalizeExtension's LocalizeDictionary, which is not served here. It holds only the members
// selmedex calls: the single instance, the culture it keeps, and the "Culture" change notice that
// LocalBindingExtension listens to.
using System.ComponentModel;
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    public sealed class LocalizeDictionary : INotifyPropertyChanged
    {
        private static readonly LocalizeDictionary instance = new LocalizeDictionary();

        private CultureInfo culture = CultureInfo.CurrentUICulture;

        private LocalizeDictionary()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static LocalizeDictionary Instance
        {
            get { return instance; }
        }

        public CultureInfo Culture
        {
            get { return culture; }
            set
            {
                culture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Culture"));
            }
        }
    }
}
