using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Selmedex.DataModels;

namespace Selmedex
{
    /// <summary>
    /// Custom dialogue for initialising firmware upgrades and database updates
    /// </summary>
    public partial class ManagerWindow : System.Windows.Window
    {
        /// <summary>
        /// The dialogue only builds its XAML, and all of its behaviour is defined in that markup.
        /// </summary>
        public ManagerWindow()
        {
            InitializeComponent();
        }
    }
}
