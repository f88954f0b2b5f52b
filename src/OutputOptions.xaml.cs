/*
 * Runs the output-options dialog. When shown, it restores the last saved defaults into its
 * controls, and it keeps the location, overwrite, suffix and password checkboxes consistent with
 * each other. On Start it validates the choices, copies them into static fields on Common and can
 * save them as defaults. Defaults live in Output.settings.txt under Common.AppDataFolder as one
 * key|value line per setting, with the password protected for the current Windows user. The caller
 * learns that the user confirmed when DialogResult is true; every validation failure returns early
 * and leaves the dialog open.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace uMark_PDF
{
    /// <summary>
    /// Interaction logic for OutputOptions.xaml
    /// </summary>
    public partial class OutputOptions : Window
    {
        public OutputOptions()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Cancelling the folder dialog leaves the path text as it was.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.txtOutputPath.Text = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Stays false until Window_Loaded, so the checkbox handlers ignore events raised before
        /// then. It is set before ReadOutputDefaults, so restored values do run those handlers: for
        /// example, a saved OriginalFolder disables the path box.
        /// </summary>
        bool HasWindowLoaded = false;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.HasWindowLoaded = true;

            this.txtOutputPath.Focus();
            ReadOutputDefaults();
        }

        /// <summary>
        /// Validates first, then publishes to Common in a fixed order; only reaching the end closes
        /// the dialog with DialogResult true.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            //Check for errors

            if (String.IsNullOrEmpty(this.txtOutputPath.Text) == true)
            {
                // An empty path is an error only when files go to a separate folder; the
                // same-directory option needs no path.
                if (this.chkSameDirectory.IsChecked.Value == false)
                {
                    System.Windows.MessageBox.Show("Please select a folder to save watermarked PDFs to", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return; 
                }
            }
            if (this.chkSameDirectory.IsChecked.Value == true)
            {
                // Writing into the original folder without a suffix would reuse the original file
                // names, so that combination is allowed only when Overwrite is explicitly ticked.
                if (this.chkOverwrite.IsChecked.Value == false)
                {
                    if (this.chkAddSuffix.IsChecked.Value == false)
                    {
                        System.Windows.MessageBox.Show("You have chosen to save PDFs in the original folders but you have not selected a prefix. This will OVERWRITE your original PDFs.\n\nYou need to select the overwrite option.", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return; 
                    }
                }
            }
            if (this.chkSameDirectory.IsChecked.Value == true)
            {
                if (this.chkOverwrite.IsChecked.Value == true)
                {
                    // Overwriting is destructive, so answering No returns before any Common field
                    // is touched.
                    MessageBoxResult WarningResult = System.Windows.MessageBox.Show("You have chosen to OVERWRITE your original files. This will replace your original files with watermarked files and you will not be able to remove the watermarks.\n\nAre you absolutely sure you want to proceed?", "uMark", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (WarningResult == MessageBoxResult.No)
                    {
                        return;
                    }
                }
            }

            if (this.chkSameDirectory.IsChecked.Value == true)
            {
                // OriginalFolder is a sentinel path value that ReadOutputDefaults matches to
                // restore the same-directory checkbox.
                Common.OutputPath = "OriginalFolder";
                Common.Overwrite = this.chkOverwrite.IsChecked.Value;
            }
            else
            {
                Common.OutputPath = this.txtOutputPath.Text.Trim();
                // A separate output folder never overwrites, whatever the Overwrite box shows.
                Common.Overwrite = false;
            }
            Common.PreserveFolderStructure = this.chkPreserveFolderStructure.IsChecked.Value;
            if (this.chkAddSuffix.IsChecked.Value == true)
            {
                // A suffix made only of spaces is rejected here, because it would trim to nothing.
                if (String.IsNullOrWhiteSpace(this.txtSuffix.Text))
                {
                    System.Windows.MessageBox.Show("Please provide a suffix", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                Common.Suffix = this.txtSuffix.Text.Trim();
            }
            else
            {
                Common.Suffix = "";
            }
            if (this.chkAddPassword.IsChecked.Value == true)
            {
                if (String.IsNullOrEmpty(this.txtPassword.Password))
                {
                    System.Windows.MessageBox.Show("Please provide a password", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                Common.AddPassword = true;
                Common.Password = this.txtPassword.Password.Trim();
            }
            else
            {
                Common.AddPassword = false;
                Common.Password = "";
            }
            // RemovePassword is read on its own; chkAddPassword_Checked already unticks it in the
            // UI whenever AddPassword is ticked.
            Common.RemovePassword = this.chkRemovePassword.IsChecked.Value;
            Common.OpenOutput = this.chkOpenOutput.IsChecked.Value;

            // Settings are saved only when the default box is ticked, and the whole file is
            // replaced (append is false). Booleans are written with ToString as True or False,
            // which is the form ReadOutputDefaults compares against.
            if (this.chkDefault.IsChecked.Value == true)
            {
                using (StreamWriter sw = new StreamWriter(Common.AppDataFolder + @"\Output.settings.txt", false))
                {
                    sw.WriteLine("OutputPath|" + Common.OutputPath);
                    sw.WriteLine("PreserveFolderStructure|" + Common.PreserveFolderStructure.ToString());
                    sw.WriteLine("Overwrite|" + Common.Overwrite.ToString());
                    sw.WriteLine("Suffix|" + Common.Suffix);
                    sw.WriteLine("AddPassword|" + Common.AddPassword.ToString());
                    // The saved password is the protected Base64 form, never the typed text.
                    sw.WriteLine("Password|" + ProtectPassword(Common.Password));
                    sw.WriteLine("RemovePassword|" + Common.RemovePassword.ToString());
                    sw.WriteLine("OpenOutput|" + Common.OpenOutput.ToString());
                    sw.Close();
                }
            }
            this.DialogResult = true;
            this.Close();
        }

        #region ReadOutputDefaults

        /// <summary>
        /// Applies each line on its own by key, so the order of lines matters where handlers
        /// interact. AddPassword comes before RemovePassword, so the saved RemovePassword value
        /// replaces the untick done by chkAddPassword_Checked. Unknown keys are ignored, and a
        /// missing file leaves the XAML defaults.
        /// </summary>
        private void ReadOutputDefaults()
        {
            string SettingsPath = Common.AppDataFolder + @"\Output.settings.txt";
            if (File.Exists(SettingsPath))
            {
                foreach (string s in File.ReadAllLines(SettingsPath))
                {
                    string[] KeyValue = s.Split(new char[] { '|' });
                    if (KeyValue[0] == "OutputPath")
                    {
                        if (KeyValue[1] == "OriginalFolder")
                        {
                            this.chkSameDirectory.IsChecked = true;
                        }
                        else
                        {
                            this.txtOutputPath.Text = KeyValue[1];
                        }
                    }
                    if (KeyValue[0] == "PreserveFolderStructure")
                    {
                        // PreserveFolderStructure and Overwrite can only tick their boxes here; a
                        // saved False leaves the XAML state, unlike the keys read through
                        // ParseTrueFalse, which set both ways.
                        if (KeyValue[1] == "True")
                        {
                            this.chkPreserveFolderStructure.IsChecked = true;
                        }
                    }
                    if (KeyValue[0] == "Overwrite")
                    {
                        if (KeyValue[1] == "True")
                        {
                            // Ticking Overwrite runs chkOverwrite_Checked, which disables and
                            // unticks the suffix box.
                            this.chkOverwrite.IsChecked = true;
                        }
                    }
                    if (KeyValue[0] == "Suffix")
                    {
                        // An empty saved suffix, written when no suffix was chosen, leaves the
                        // suffix box unticked.
                        if (String.IsNullOrEmpty(KeyValue[1]) == false)
                        {
                            this.chkAddSuffix.IsChecked = true;
                            this.txtSuffix.Text = KeyValue[1];
                        }
                    }
                    if (KeyValue[0] == "AddPassword")
                    {
                        this.chkAddPassword.IsChecked = ParseTrueFalse(KeyValue[1]);
                    }
                    if (KeyValue[0] == "Password")
                    {
                        this.txtPassword.Password = UnprotectPassword(KeyValue[1]);
                    }
                    if (KeyValue[0] == "RemovePassword")
                    {
                        this.chkRemovePassword.IsChecked = ParseTrueFalse(KeyValue[1]);
                    }
                    if (KeyValue[0] == "OpenOutput")
                    {
                        this.chkOpenOutput.IsChecked = ParseTrueFalse(KeyValue[1]);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The same-directory and overwrite handlers keep dependent controls in step; each does
        /// nothing before the window has loaded.
        /// </summary>
        private void chkSameDirectory_Checked(object sender, RoutedEventArgs e)
        {
            if (this.HasWindowLoaded == false)
            {
                return;
            }
            this.txtOutputPath.IsEnabled = false;
        }

        private void chkSameDirectory_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.HasWindowLoaded == false)
            {
                return;
            }
            this.txtOutputPath.IsEnabled = true;
            // Leaving same-directory mode drops Overwrite, since overwriting only applies to
            // original folders; if Overwrite was ticked, this fires chkOverwrite_Unchecked, which
            // re-enables the suffix box.
            this.chkOverwrite.IsChecked = false;
        }

        private void chkOverwrite_Checked(object sender, RoutedEventArgs e)
        {
            if (this.HasWindowLoaded == false)
            {
                return;
            }
            // Overwrite replaces the originals in place, so the suffix option is disabled and
            // cleared.
            this.chkAddSuffix.IsEnabled = false;
            this.chkAddSuffix.IsChecked = false;
        }

        private void chkOverwrite_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.HasWindowLoaded == false)
            {
                return;
            }
            this.chkAddSuffix.IsEnabled = true;
        }
        /// <summary>
        /// Encrypts with Windows DPAPI scoped to the current user, then Base64-encodes the result
        /// so it fits on one text line and holds no | to break the key|value split. An empty
        /// password is stored as an empty string without encryption.
        /// </summary>
        private static string ProtectPassword(string password)
        {
            if (String.IsNullOrEmpty(password))
            {
                return "";
            }
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses ProtectPassword. If the value is not Base64, or cannot be decrypted for this
        /// user (for example, a file from another account), the stored text is returned as it is,
        /// so loading the dialog does not fail.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            if (String.IsNullOrEmpty(stored))
            {
                return "";
            }
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }

        /// <summary>
        /// Case-insensitive: True, true and TRUE give true, and anything else, including False,
        /// gives false.
        /// </summary>
        private bool ParseTrueFalse(string s)
        {
            if (s.ToUpper() == "TRUE")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Ticking AddPassword unticks RemovePassword so the two options are not both ticked, then
        /// puts focus in the password box.
        /// </summary>
        private void chkAddPassword_Checked(object sender, RoutedEventArgs e)
        {
            if (this.HasWindowLoaded == false)
            {
                return;
            }
            this.chkRemovePassword.IsChecked = false;
            this.txtPassword.Focus();
        }
    }
}
