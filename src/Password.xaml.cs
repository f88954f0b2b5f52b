/*
 * A modal password prompt: the user types a password, can toggle between a masked box and a plain
 * text box, and can tick a box to apply it to all. Pressing Return or clicking OK stores the text
 * in EnteredPassword and the checkbox state in UseForAll, then closes with DialogResult true, so
 * the caller reads both fields only after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace uMark_PDF
{
    /// <summary>
    /// Interaction logic for Password.xaml
    /// </summary>
    public partial class Password : Window
    {
        public string EnteredPassword = "";

        /// <summary>
        /// True while the plain text box is shown; it decides which control holds the current text.
        /// </summary>
        private bool PlainTextMode = false;

        public bool UseForAll = false;

        public Password()
        {
            InitializeComponent();
        }

        private void btnShow_Click(object sender, RoutedEventArgs e)
        {
            if (!PlainTextMode)
            {
                PlainTextMode = true;
                // The text is copied across before the swap so the typed value survives the toggle
                // in either direction.
                txtPasswordPlain.Text = txtPassword.Password;
                txtPassword.Visibility = System.Windows.Visibility.Hidden;
                txtPasswordPlain.Visibility = System.Windows.Visibility.Visible;
                btnShow.Content = "Hide";
            }
            else
            {
                PlainTextMode = false;
                txtPassword.Password = txtPasswordPlain.Text;
                txtPassword.Visibility = System.Windows.Visibility.Visible;
                txtPasswordPlain.Visibility = System.Windows.Visibility.Hidden;
                btnShow.Content = "Show";
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            OKClicked();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtPassword.Focus();
        }

        private void txtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OKClicked();
            }
        }

        private void OKClicked()
        {
            // Reads from the visible control, since the hidden one can be stale after edits made
            // while it was hidden.
            if (PlainTextMode)
            {
                EnteredPassword = txtPasswordPlain.Text;
            }
            else
            {
                EnteredPassword = txtPassword.Password;
            }
            UseForAll = chkApplyToAll.IsChecked.Value;
            // Setting DialogResult makes ShowDialog return true, which tells the caller the fields
            // hold an answer.
            DialogResult = true;
            Close();
        }
    }
}
