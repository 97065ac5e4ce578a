#region

using System.Windows.Input;
using System.Windows.Navigation;

#endregion

namespace DeSleeper.Client
{
	public partial class MainWindow : NavigationWindow
	{
		public MainWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the wait cursor while a page is loaded: the pages read the system (the service,
		/// the network adapters, the power scheme) when they are created. Navigated puts it back.
		/// </summary>
		public static void NavigationServiceNavigating(object sender, NavigatingCancelEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
		}

		public static void NavigationServiceNavigated(object sender, NavigationEventArgs e)
		{
			Mouse.OverrideCursor = null;
		}
	}
}
