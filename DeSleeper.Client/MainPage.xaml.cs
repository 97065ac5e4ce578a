/*
 * Code-behind for the main page: the tabs drive a navigation frame, and a flag records whether the
 * service host executable sits in the current working directory.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace DeSleeper.Client
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page
    {
        public MainPage()
        {
            // Set before InitializeComponent so that bindings created by the markup read the final
            // value; the path is relative, so the result depends on the process's working
            // directory.
            if (File.Exists("DeSleeper.ServiceHost.exe"))
            {
                ServiceExecutableAvailable = true;
            }

            InitializeComponent();
            Loaded += loaded;
        }

        public static readonly DependencyProperty ServiceExecutableAvailableProperty = DependencyProperty.Register("ServiceExecutableAvailable", typeof (bool), typeof (MainPage));

        public bool ServiceExecutableAvailable
        {
            get { return (bool) GetValue(ServiceExecutableAvailableProperty); }
            set { SetValue(ServiceExecutableAvailableProperty, value); }
        }

        void loaded(object sender, RoutedEventArgs e)
        {
            // Forwards the frame's navigation events to static handlers on MainWindow.
            frame.NavigationService.Navigating += MainWindow.NavigationServiceNavigating;
            frame.NavigationService.Navigated += MainWindow.NavigationServiceNavigated;
        }

        void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem selectedTabItem = tabControl.SelectedItem as TabItem;
            // Each tab stores its target page Uri in Tag, and selecting a tab navigates the frame
            // to it.
            frame.Navigate(selectedTabItem.Tag as Uri);
        }
    }
}
