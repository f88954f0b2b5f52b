/*
 * Shows the start-up dialog in one of two panels, chosen by Common.IsActivated. When not
 * activated, it shows an email registration panel; otherwise it shows free or trial text with
 * buttons to buy, enter a key or continue. Successful registration and continuing close the dialog
 * with DialogResult true, and cancelling closes it with false.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace uMark_PDF
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.txtEmail.Text))
            {
                System.Windows.MessageBox.Show("Please provide your email", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The email is trimmed and lowercased before both validation and activation, so the
            // same normalized value is checked and sent.
            if (Common.IsValidEmail(this.txtEmail.Text.Trim().ToLower()))
            {
                int i = Common.ActivateEmail(this.txtEmail.Text.Trim().ToLower());
                // A positive result from ActivateEmail closes the dialog as a success, and zero
                // shows a retry message. A negative result matches neither branch and leaves the
                // window open with no message from here.
                if (i > 0)
                {
                    this.DialogResult = true;
                    this.Close();

                }
                else if (i == 0)
                {
                    System.Windows.MessageBox.Show("There was an error registering uMark, please check your email and Internet connection and try again", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Please provide a valid email", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        } 
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Common.IsActivated == true)
            {
                this.pnlFirst.Visibility = System.Windows.Visibility.Collapsed;
                this.pnlFree.Visibility = System.Windows.Visibility.Visible;
                // ProgramMode 0 shows the free text. Any other mode shows the trial text and
                // writes Common.TrialDay into the first inline of TrialDay, which the cast
                // requires to be a Run.
                if (Common.ProgramMode == 0)
                {
                    this.txtTrial.Visibility = System.Windows.Visibility.Collapsed;
                    this.txtFree.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.txtTrial.Visibility = System.Windows.Visibility.Visible;
                    this.txtFree.Visibility = System.Windows.Visibility.Collapsed;
                    ((Run)this.TrialDay.Inlines.FirstInline).Text = Common.TrialDay.ToString();
                }
            }
            else
            {
                this.pnlFirst.Visibility = System.Windows.Visibility.Visible;
                this.pnlFree.Visibility = System.Windows.Visibility.Collapsed;
                this.txtEmail.Focus();
            }
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            // Opens the shop address through the shell, so it goes to the default browser; this
            // dialog stays open.
            System.Diagnostics.Process.Start("http://www.vendor-shop.example/NewCart.aspx");
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btnActivatePro_Click(object sender, RoutedEventArgs e)
        {
            // The key dialog is shown modally and its result is not read, so this dialog stays
            // open afterwards with the panel chosen at load.
            KeyWindow kw = new KeyWindow();
            kw.ShowDialog();
        }
    }
}
