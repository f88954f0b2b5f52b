/*
 * Gathers PDF files and watermark settings, then stamps each file through Common. Each listed file
 * is kept twice: as a row in lbFiles and as a key in AddedFrom, which maps it to the folder it
 * came from so GetOutputFile can rebuild subfolders. The form moves to and from a Watermark object
 * through GetWatermark and FillControls, and that same object is saved to and loaded from XML
 * files. Start checks the list and the text or image, shows OutputOptions, and only after OK runs
 * WatermarkFiles, which asks for passwords as files need them and reports the counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Xml.Serialization;
using iTextSharp.text.pdf;

namespace uMark_PDF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// For each listed file, the folder it was added from; null for files added alone.
        /// </summary>
        private Dictionary<string, string> AddedFrom = new Dictionary<string, string>();

        /// <summary>
        /// The chosen colours live here because the buttons only show them as brushes; GetWatermark
        /// reads these fields, and PickColor and FillControls set them.
        /// </summary>
        private Color TextColor;
        private Color ShadowColor;

        private string SettingsFolder = Common.AppDataFolder + @"\Settings";

        public MainWindow()
        {
            InitializeComponent();
            this.cbFontName.ItemsSource = Fonts.SystemFontFamilies.Select(f => f.Source).OrderBy(s => s);
            this.cbPlacement.ItemsSource = Enum.GetValues(typeof(Watermark.PredefinedPosition));
            this.cbResizeSide.ItemsSource = Enum.GetValues(typeof(Watermark.ResizeDimension));
            // The three ItemsSource assignments come first so that FillControls can select
            // "Arial", Center and the resize side among items already present.
            this.FillControls(new Watermark
            {
                Type = Watermark.WatermarkType.Text,
                FontName = "Arial",
                FontSize = 48,
                TextColor = Colors.Black,
                ShadowColor = Colors.Gray,
                Position = Watermark.WatermarkPosition.Predefined,
                Placement = Watermark.PredefinedPosition.Center,
                Transparency = 50
            });
        }

        /// <summary>
        /// The splash is skipped only for Pro with no trial running; closing it without true closes
        /// the program.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A Pro mode with TrialDay 0 comes only from a stored order: the trial branch of
            // ReadRegistration gives Pro just for days 1 to 15. Registered users on trial, expired
            // users and unregistered users all see the splash.
            Common.ReadRegistration();
            if (Common.ProgramMode == Common.Mode.Pro && Common.TrialDay == 0)
            {
                return;
            }
            SplashWindow splash = new SplashWindow();
            splash.Owner = this;
            if (splash.ShowDialog() != true)
            {
                this.Close();
            }
        }

        private void AddFile(string file, string folder)
        {
            // A file already listed is ignored, so its first folder stays. For example, a file
            // added alone and then again through its folder keeps null and gets no rebuilt
            // subfolder.
            if (this.AddedFrom.ContainsKey(file) == false)
            {
                this.AddedFrom.Add(file, folder);
                this.lbFiles.Items.Add(file);
            }
        }

        private void btnAddFiles_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "PDF files (*.pdf)|*.pdf";
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == true)
            {
                foreach (string file in dialog.FileNames)
                {
                    this.AddFile(file, null);
                }
            }
        }

        private void btnAddFolder_Click(object sender, RoutedEventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // AllDirectories takes PDFs from every subfolder. The chosen folder is stored
                    // as their root, so a preserved structure can put "root\a\b.pdf" under "a" in
                    // the output folder.
                    foreach (string file in Directory.GetFiles(dialog.SelectedPath, "*.pdf", SearchOption.AllDirectories))
                    {
                        this.AddFile(file, dialog.SelectedPath);
                    }
                }
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbFiles.SelectedIndex > -1)
            {
                // The dictionary entry is removed by the selected text before the row goes, which
                // keeps the two collections matching. Only the single selected row is removed.
                this.AddedFrom.Remove((string)this.lbFiles.SelectedItem);
                this.lbFiles.Items.RemoveAt(this.lbFiles.SelectedIndex);
            }
        }

        private void btnBrowseImage_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Images|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.tif;*.tiff";
            if (dialog.ShowDialog() == true)
            {
                this.txtWatermarkImage.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// The Windows Forms colour dialog; the colour stays as it was when the dialog is cancelled.
        /// </summary>
        private Color PickColor(Color color)
        {
            using (ColorDialog dialog = new ColorDialog())
            {
                // The colour is converted both ways between WPF and Windows Forms with all four
                // channels, so alpha survives the round trip.
                dialog.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
                }
            }
            return color;
        }

        private void btnTextColor_Click(object sender, RoutedEventArgs e)
        {
            this.TextColor = this.PickColor(this.TextColor);
            this.btnTextColor.Background = new SolidColorBrush(this.TextColor);
        }

        private void btnShadowColor_Click(object sender, RoutedEventArgs e)
        {
            this.ShadowColor = this.PickColor(this.ShadowColor);
            this.btnShadowColor.Background = new SolidColorBrush(this.ShadowColor);
        }

        /// <summary>
        /// A number box that holds no number throws here, and App's handler reports it.
        /// </summary>
        private Watermark GetWatermark()
        {
            // Every part of the form is read, including the fields that do not apply to the chosen
            // type, so a saved settings file keeps both the text and the image settings.
            return new Watermark
            {
                Type = this.rbImage.IsChecked.Value ? Watermark.WatermarkType.Image : Watermark.WatermarkType.Text,
                WatermarkText = this.txtWatermarkText.Text,
                WatermarkImage = this.txtWatermarkImage.Text.Trim(),
                FontName = (string)this.cbFontName.SelectedItem,
                FontSize = int.Parse(this.txtFontSize.Text),
                Bold = this.chkBold.IsChecked.Value,
                Italic = this.chkItalic.IsChecked.Value,
                Underline = this.chkUnderline.IsChecked.Value,
                TextColor = this.TextColor,
                Shadow = this.chkShadow.IsChecked.Value,
                ShadowColor = this.ShadowColor,
                Position = this.rbCustom.IsChecked.Value ? Watermark.WatermarkPosition.Custom : Watermark.WatermarkPosition.Predefined,
                Placement = (Watermark.PredefinedPosition)this.cbPlacement.SelectedItem,
                CustomTop = int.Parse(this.txtCustomTop.Text),
                CustomLeft = int.Parse(this.txtCustomLeft.Text),
                Transparency = int.Parse(this.txtTransparency.Text),
                Rotation = int.Parse(this.txtRotation.Text),
                ResizeImage = this.chkResizeImage.IsChecked.Value,
                ImageSize = int.Parse(this.txtImageSize.Text),
                ResizeSide = (Watermark.ResizeDimension)this.cbResizeSide.SelectedItem
            };
        }

        private void FillControls(Watermark watermark)
        {
            // This mirrors GetWatermark field by field. Both the TextColor and ShadowColor fields
            // and the button brushes are set, because a loaded watermark must show its colours and
            // also be read back by GetWatermark.
            this.rbText.IsChecked = watermark.Type == Watermark.WatermarkType.Text;
            this.rbImage.IsChecked = watermark.Type == Watermark.WatermarkType.Image;
            this.txtWatermarkText.Text = watermark.WatermarkText;
            this.txtWatermarkImage.Text = watermark.WatermarkImage;
            this.cbFontName.SelectedItem = watermark.FontName;
            this.txtFontSize.Text = watermark.FontSize.ToString();
            this.chkBold.IsChecked = watermark.Bold;
            this.chkItalic.IsChecked = watermark.Italic;
            this.chkUnderline.IsChecked = watermark.Underline;
            this.TextColor = watermark.TextColor;
            this.btnTextColor.Background = new SolidColorBrush(watermark.TextColor);
            this.chkShadow.IsChecked = watermark.Shadow;
            this.ShadowColor = watermark.ShadowColor;
            this.btnShadowColor.Background = new SolidColorBrush(watermark.ShadowColor);
            this.rbPredefined.IsChecked = watermark.Position == Watermark.WatermarkPosition.Predefined;
            this.rbCustom.IsChecked = watermark.Position == Watermark.WatermarkPosition.Custom;
            this.cbPlacement.SelectedItem = watermark.Placement;
            this.txtCustomTop.Text = watermark.CustomTop.ToString();
            this.txtCustomLeft.Text = watermark.CustomLeft.ToString();
            this.txtTransparency.Text = watermark.Transparency.ToString();
            this.txtRotation.Text = watermark.Rotation.ToString();
            this.chkResizeImage.IsChecked = watermark.ResizeImage;
            this.txtImageSize.Text = watermark.ImageSize.ToString();
            this.cbResizeSide.SelectedItem = watermark.ResizeSide;
        }

        private void btnSaveWatermark_Click(object sender, RoutedEventArgs e)
        {
            SaveWatermark save = new SaveWatermark();
            save.Owner = this;
            if (save.ShowDialog() == true)
            {
                // The settings name becomes the file name, "<name>.settings" in the Settings
                // folder. false means an existing file with that name is replaced.
                Directory.CreateDirectory(this.SettingsFolder);
                using (StreamWriter sw = new StreamWriter(this.SettingsFolder + @"\" + save.SettingsName + ".settings", false))
                {
                    new XmlSerializer(typeof(Watermark)).Serialize(sw, this.GetWatermark());
                }
            }
        }

        private void btnSavedWatermarks_Click(object sender, RoutedEventArgs e)
        {
            SavedWatermarks saved = new SavedWatermarks();
            saved.Owner = this;
            if (saved.ShowDialog() == true)
            {
                // The file is read from the name SavedWatermarks returns. Deserialising gives a
                // Watermark that FillControls puts back into every control.
                using (StreamReader sr = new StreamReader(this.SettingsFolder + @"\" + saved.SettingsToLoad + ".settings"))
                {
                    this.FillControls((Watermark)new XmlSerializer(typeof(Watermark)).Deserialize(sr));
                }
            }
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow about = new AboutWindow();
            about.Owner = this;
            about.ShowDialog();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in this order, so that GetWatermark is only called when there are
            // files, and OutputOptions only opens once the text or image is present. Only the
            // image path is trimmed, so text made of spaces still counts as given.
            if (this.lbFiles.Items.Count == 0)
            {
                System.Windows.MessageBox.Show("Please add the PDF files to watermark", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            Watermark watermark = this.GetWatermark();
            if (watermark.Type == Watermark.WatermarkType.Text && String.IsNullOrEmpty(watermark.WatermarkText))
            {
                System.Windows.MessageBox.Show("Please provide the watermark text", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (watermark.Type == Watermark.WatermarkType.Image && String.IsNullOrEmpty(watermark.WatermarkImage))
            {
                System.Windows.MessageBox.Show("Please select the watermark image", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            OutputOptions options = new OutputOptions();
            options.Owner = this;
            if (options.ShowDialog() == true)
            {
                this.WatermarkFiles(watermark);
            }
        }

        /// <summary>
        /// Each file is opened without a password first, then with the one kept for all files,
        /// then with what the Password window gives until it is closed without OK, which skips
        /// the file. A file that fails is logged and skipped.
        /// </summary>
        private void WatermarkFiles(Watermark watermark)
        {
            int watermarked = 0;
            string passwordForAll = null;
            foreach (string file in this.lbFiles.Items)
            {
                try
                {
                    // Every listed file has a key, because AddFile fills both collections. The
                    // output path is built inside the outer try, so a folder that cannot be
                    // created is logged and the file is skipped.
                    string outputFile = Common.GetOutputFile(file, this.AddedFrom[file]);
                    // Each file starts with null, so unencrypted files never prompt and a kept
                    // password is only tried after the first attempt fails.
                    string password = null;
                    while (true)
                    {
                        try
                        {
                            Common.WatermarkPdf(file, outputFile, watermark, password);
                            watermarked++;
                            break;
                        }
                        catch (BadPasswordException)
                        {
                            // The kept password is tried once, only while password is still null.
                            // For example, with passwordForAll "x" and a file that needs "y": null
                            // fails, "x" fails, and since password is no longer null the dialog
                            // opens next.
                            if (password == null && passwordForAll != null)
                            {
                                password = passwordForAll;
                                continue;
                            }
                            Password dialog = new Password();
                            dialog.Owner = this;
                            if (dialog.ShowDialog() != true)
                            {
                                // Closing the dialog without OK leaves the loop without counting
                                // the file and without logging it, so it appears in the "skipped"
                                // total.
                                break;
                            }
                            password = dialog.EnteredPassword;
                            if (dialog.UseForAll)
                            {
                                // Ticking UseForAll replaces the kept password, and the next files
                                // try the new one.
                                passwordForAll = password;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.WriteLog("Could not watermark " + file + ": " + ex.ToString());
                }
            }
            // Everything not watermarked is counted as failed or skipped. For example, 5 listed
            // files with 3 stamped gives "3 file(s) watermarked, 2 failed or skipped."
            System.Windows.MessageBox.Show(String.Format("{0} file(s) watermarked, {1} failed or skipped.", watermarked, this.lbFiles.Items.Count - watermarked),
                "uMark", MessageBoxButton.OK, MessageBoxImage.Information);
            if (Common.OpenOutput)
            {
                // With the original-folder option, only the first listed file's folder is opened,
                // even when the files came from several folders.
                Process.Start(Common.OutputPath == "OriginalFolder" ? Path.GetDirectoryName((string)this.lbFiles.Items[0]) : Common.OutputPath);
            }
        }
    }
}
