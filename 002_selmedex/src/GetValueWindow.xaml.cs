/*
 * A modal prompt for one text value. The caller sets WindowTitle, Description and Value before
 * showing it, and on load these fill the controls. OK copies the text back into Value and sets
 * DialogResult to true.
 */
using System.Windows;

namespace Selmedex
{
    /// <summary>
    /// Interaction logic for GetValueWindow.xaml
    /// </summary>
    public partial class GetValueWindow : Window
    {
        public GetValueWindow()
        {
            InitializeComponent();
        }

        #region Coding logic


        public string WindowTitle { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = WindowTitle;
            lblDescription.Content = Description;
            txtValue.Text = Value;
            txtValue.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Value = txtValue.Text;
            // Closing any other way leaves Value holding its initial contents.
            DialogResult = true;
            this.Close();
        }

        #endregion


    }
}
