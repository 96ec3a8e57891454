/*
 * Code-behind for the About window: it fills in localised text once the XAML has loaded, and
 * closes when the close button is clicked.
 */
using Selmedex.DataModels;
using System.Windows;
using System.Net.Http;
using System.Net.Http.Headers;
using selmedex.StringTables;

namespace Selmedex
{
    /// <summary>
    /// Interaction logic for AboutDialogue.xaml
    /// </summary>
    public partial class AboutDialogue : System.Windows.Window
    {
        public AboutDialogue()
        {
            InitializeComponent();
            // This must come after InitializeComponent, because btnClose exists only once the XAML
            // has been loaded.
            DrawStrings();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DrawStrings()
        {
            this.Title = UiStrings.About;
            btnClose.Content = UiStrings.Close;
        }
    }
}
