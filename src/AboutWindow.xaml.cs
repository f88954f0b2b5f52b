/*
 * Shows the about dialog, setting its labels and panels on load from the program mode, trial day
 * and registered email held in Common. Its buttons open product and purchase web pages in the
 * default browser or show the key window modally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace uMark_PDF
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            lblVersion.Content = "Version: 1.2";

            lblMode.Content = Common.ProgramMode.ToString() + " Mode";

            // Free mode shows the free-mode panel and hides both the trial label and the
            // registration details.
            if (Common.ProgramMode == Common.Mode.Free)
            {
                lblTrial.Visibility = Visibility.Collapsed;
                spFreeMode.Visibility = Visibility.Visible;
                pnlRegInfo.Visibility = Visibility.Collapsed;
            }
            else if (Common.ProgramMode == Common.Mode.Pro)
            {
                // Only trial days 1 to 15 count as an active trial; day 0, a negative day or any
                // day past 15 falls to the registered branch, so day 16 shows the registered
                // email.
                if (Common.TrialDay > 0 && Common.TrialDay <= 15)
                {
                    lblTrial.Visibility = Visibility.Visible;
                    lblTrial.Content = string.Format("Day {0}/15 of trial period", Common.TrialDay.ToString());
                    spFreeMode.Visibility = Visibility.Visible;
                }
                else
                {
                    lblTrial.Visibility = Visibility.Collapsed;
                    spFreeMode.Visibility = Visibility.Collapsed;
                    
                    pnlRegInfo.Visibility = Visibility.Visible;
                    txtRegEmail.Text = "Registered to: " + Common.RegisteredEmail;
                }
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/Products/uMark-PDF/Default.aspx");
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/NewCart.aspx");
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            KeyWindow kw = new KeyWindow();
            // ShowDialog blocks until the key window closes; this dialog's labels are not
            // refreshed afterwards, and the key window tells the user a restart is needed.
            kw.ShowDialog();
        }
    }
}
