/*
 * Shows a message with a link to the .NET 4.5 download page: the constructor puts the given text
 * into MessageLabel, OK closes the window, and clicking the link opens it in the default browser.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Controls;
using System.Diagnostics;

namespace AppUpdater
{
    /// <summary>
    /// Interaction logic for FrameworkMessageBox.xaml
    /// </summary>
    public partial class FrameworkMessageBox : Window
    {

        public FrameworkMessageBox(string message)
        {
            InitializeComponent();
            MessageLabel.Text = message;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Process.Start on a URL hands it to the shell's default browser; marking the event
            // handled stops WPF from also trying to navigate.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
