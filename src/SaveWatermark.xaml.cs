/*
 * Asks for a name under which to save the current watermark settings and exposes it through
 * SettingsName once the dialog returns DialogResult true. A name already used by a file in the
 * per-user uMark-PDF Settings folder needs confirmation before it is replaced.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace uMark_PDF
{
    public partial class SaveWatermark : Window
    {
        public string SettingsName;
        public SaveWatermark()
        {
            InitializeComponent();
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.SettingsName = txtName.Text.Trim();
            //Already exists?
            string ExistsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\uMark-PDF\Settings\" + this.SettingsName + ".settings";
            if (File.Exists(ExistsPath))
            {
                MessageBoxResult Result = System.Windows.MessageBox.Show("Another watermark by that name already exists. Do you want to replace that watermark?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Answering No keeps the dialog open so another name can be typed; until then,
                // SettingsName holds the rejected name.
                if (Result == MessageBoxResult.Yes)
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
            else
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtName.Focus();
        }
    }
}
