using System.Windows.Input;
using System.Windows.Navigation;

namespace WakeOnLanClient
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the wait cursor while a page is loaded: the pages query the system (services,
        /// network adapters) when they are created. Navigated puts the cursor back.
        /// </summary>
        public static void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public static void NavigationService_Navigated(object sender, NavigationEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
    }
}
