/*
 * Hosts a tab control and a frame: selecting a tab sends the frame to the Uri held in that tab's
 * Tag, and once the page is loaded the frame's navigation events go to static handlers on
 * MainWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WakeOnLanClient
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page
    {
        public MainPage()
        {
            InitializeComponent();

            Loaded += _loaded;
        }

        private void _loaded(object sender, RoutedEventArgs e)
        {
            frame.NavigationService.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(MainWindow.NavigationService_Navigating);
            frame.NavigationService.Navigated += new System.Windows.Navigation.NavigatedEventHandler(MainWindow.NavigationService_Navigated);
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem selectedTabItem = tabControl.SelectedItem as TabItem;

            // The as cast yields null when the Tag holds something other than a Uri.
            frame.Navigate(selectedTabItem.Tag as System.Uri);
        }
    }
}
