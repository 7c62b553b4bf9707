using System.Windows;
namespace ACR.JR2K {
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application {
	public App() {
	}

	/// <summary>
	/// Hands launch arguments to the main window before raising Startup.
	/// </summary>
	protected override void OnStartup(StartupEventArgs e) {
		(Current.MainWindow as MainWindow).CommandLineChecks(e);
		base.OnStartup(e);
	}
}
}
