using System.Windows;

namespace DSMS_UI {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
    {
	}
}
