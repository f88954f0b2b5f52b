/*
 * Collects an email, normalises it and passes it to Common.ActivateEmail. A result of 100 counts
 * as success and closes the dialog with a true result, while any other value keeps it open with an
 * error. On load the box is filled from a value under the current user's registry key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace uMark_PDF
{
    /// <summary>
    /// Interaction logic for KeyWindow.xaml
    /// </summary>
    public partial class KeyWindow : Window
    {
        public KeyWindow()
        {
            InitializeComponent();
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtEmail.Text))
            { 
                MessageBox.Show("Please provide your email", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (Common.ActivateEmail(txtEmail.Text.Trim().ToLower()) == 100)
            {
                MessageBox.Show("Thank you for activating Pro mode. Please restart uMark for changes to take effect.", "uMark",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
                this.Close();
            }
            else
            {
                MessageBox.Show("We could not find any order with the given email.\nPlease enter the email you had used to purchase uMark PDF Watermarker", "uMark",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = Common.GetRegValue(Registry.CurrentUser, @"Software\Landaren\uMark-PDF", "Email");
        }
    }
}
