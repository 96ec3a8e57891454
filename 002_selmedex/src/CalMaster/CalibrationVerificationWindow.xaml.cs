using System.Windows;
using System.Windows.Controls;

namespace Selmedex.CalMaster
{
	/// <summary>
	/// Interaction logic for CalibrationVerificationWindow.xaml
	/// </summary>
	public partial class CalibrationVerificationWindow : Window
	{
		/// <summary>
		/// Window holding only an empty grid; it has no logic of its own.
		/// </summary>
		public CalibrationVerificationWindow()
		{
			InitializeComponent();
		}
	}
}
