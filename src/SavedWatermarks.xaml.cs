/*
 * Lists the saved watermark settings files found in a per-user application data folder, and lets
 * the user delete one after a Yes/No confirmation or choose one to load. The list shows file names
 * without the ".settings" extension, so deleting rebuilds the full path from the folder, the name
 * and the extension. Choosing by the Load button or by double-click stores the bare name in
 * SettingsToLoad and closes with DialogResult true, leaving the caller to rebuild the path.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace uMark_PDF
{
    /// <summary>
    /// Interaction logic for SavedWatermarks.xaml
    /// </summary>
    public partial class SavedWatermarks : Window
    {
        /// <summary>
        /// Listing and deleting both build file paths from this folder.
        /// </summary>
        private string SettingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\uMark-PDF\Settings";

        /// <summary>
        /// Bare name, without folder or extension; set only when the dialog closes with a true
        /// result.
        /// </summary>
        public string SettingsToLoad;

        public SavedWatermarks()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing folder leaves the list empty rather than raising an error.
            if (Directory.Exists(SettingsFolder))
            {
                DirectoryInfo di = new DirectoryInfo(SettingsFolder);
                foreach (FileInfo f in di.GetFiles("*.settings"))
                {
                    lbWatermarks.Items.Add(Path.GetFileNameWithoutExtension(f.FullName));
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbWatermarks.SelectedIndex > -1)
            {
                string sItem = lbWatermarks.SelectedItem.ToString();
                MessageBoxResult result = MessageBox.Show("Are you sure you want to delete the saved watermark " + sItem + "?", "Confirm",
                                                          MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // For example, the item "Draft" becomes the Draft.settings file inside
                    // SettingsFolder.
                    sItem = SettingsFolder + @"\" + sItem + ".settings";
                    File.Delete(sItem);
                    // The item is removed only after File.Delete has returned, so the list keeps
                    // matching the folder.
                    lbWatermarks.Items.RemoveAt(lbWatermarks.SelectedIndex);
                }
            }
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (lbWatermarks.SelectedIndex > -1)
            {
                SettingsToLoad = lbWatermarks.SelectedItem.ToString();
                DialogResult = true;
                Close();
            }
        }

        private void lbWatermarks_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Does the same as Load; a double-click with nothing selected does nothing.
            if (lbWatermarks.SelectedIndex > -1)
            {
                SettingsToLoad = lbWatermarks.SelectedItem.ToString();
                DialogResult = true;
                Close();
            }
        }
    }
}
