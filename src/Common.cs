using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Win32;

namespace uMark_PDF
{
    /// <summary>
    /// State shared by the windows: the registration and trial, the output options, the
    /// watermarking that reads them, and the log.
    /// </summary>
    public static class Common
    {
        public enum Mode
        {
            Free,
            Pro
        }

        public static Mode ProgramMode = Mode.Free;
        public static int TrialDay = 0;
        public static bool IsActivated = false;
        public static string RegisteredEmail = "";

        /// <summary>
        /// The activation server, from App.config; ActivateEmail adds the email as the query string.
        /// </summary>
        public static string ActivationUrl = ConfigurationManager.AppSettings["ActivationUrl"];

        public static string OutputPath = "";
        public static bool PreserveFolderStructure = false;
        public static bool Overwrite = false;
        public static string Suffix = "";
        public static bool AddPassword = false;
        public static string Password = "";
        public static bool RemovePassword = false;
        public static bool OpenOutput = false;

        private const string RegistryPath = @"Software\Landaren\uMark-PDF";
        private const string DateFormat = "yyyy-MM-dd";

        private const int AllPermissions = PdfWriter.AllowPrinting | PdfWriter.AllowModifyContents | PdfWriter.AllowCopy | PdfWriter.AllowModifyAnnotations |
                                           PdfWriter.AllowFillIn | PdfWriter.AllowScreenReaders | PdfWriter.AllowAssembly;

        private static bool FontsRegistered = false;

        /// <summary>
        /// The application-data folder that also holds the Settings folder; created when missing.
        /// </summary>
        public static string AppDataFolder
        {
            get
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\uMark-PDF";
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// An order found gives Pro. Registered without an order gives a Pro trial from day 1 to
        /// 15, then Free. Not registered gives Free.
        /// </summary>
        public static void ReadRegistration()
        {
            RegisteredEmail = GetRegValue(Registry.CurrentUser, RegistryPath, "Email");
            IsActivated = RegisteredEmail != "";
            TrialDay = 0;
            ProgramMode = Mode.Free;
            if (IsActivated == false)
            {
                return;
            }
            if (GetRegValue(Registry.CurrentUser, RegistryPath, "OrderFound") == "True")
            {
                ProgramMode = Mode.Pro;
                return;
            }
            DateTime registered;
            if (DateTime.TryParseExact(GetRegValue(Registry.CurrentUser, RegistryPath, "RegistrationDate"), DateFormat,
                                       CultureInfo.InvariantCulture, DateTimeStyles.None, out registered))
            {
                TrialDay = (DateTime.Today - registered).Days + 1;
                if (TrialDay > 0 && TrialDay <= 15)
                {
                    ProgramMode = Mode.Pro;
                }
            }
        }

        /// <summary>
        /// Returns the server's answer: 100 an order was found, another positive number registered
        /// without an order, 0 or less refused. 0 also when the server cannot be reached.
        /// </summary>
        public static int ActivateEmail(string email)
        {
            string answer;
            try
            {
                using (WebClient client = new WebClient())
                {
                    answer = client.DownloadString(ActivationUrl + "?email=" + Uri.EscapeDataString(email));
                }
            }
            catch (WebException ex)
            {
                WriteLog("Activation failed: " + ex.Message);
                return 0;
            }
            int result;
            if (int.TryParse(answer.Trim(), out result) == false)
            {
                WriteLog("Activation failed, the server answered: " + answer);
                return 0;
            }
            if (result > 0)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                {
                    key.SetValue("Email", email);
                    if (key.GetValue("RegistrationDate") == null)
                    {
                        key.SetValue("RegistrationDate", DateTime.Today.ToString(DateFormat, CultureInfo.InvariantCulture));
                    }
                    if (result == 100)
                    {
                        key.SetValue("OrderFound", "True");
                    }
                }
                ReadRegistration();
            }
            return result;
        }

        public static bool IsValidEmail(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static string GetRegValue(RegistryKey root, string subKey, string name)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                if (key == null)
                {
                    return "";
                }
                object value = key.GetValue(name);
                return value == null ? "" : value.ToString();
            }
        }

        public static void WriteLog(string message)
        {
            File.AppendAllText(AppDataFolder + @"\uMark.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }

        /// <summary>
        /// The file's own folder for "OriginalFolder", else the chosen folder and, with the folder
        /// structure preserved, below it the file's folder relative to the one it was added from
        /// (null for a file added alone). The name takes the suffix; with Overwrite it is the file.
        /// </summary>
        public static string GetOutputFile(string file, string addedFrom)
        {
            if (Overwrite)
            {
                return file;
            }
            string folder = Path.GetDirectoryName(file);
            if (OutputPath != "OriginalFolder")
            {
                string relative = "";
                if (PreserveFolderStructure && addedFrom != null)
                {
                    relative = folder.Substring(addedFrom.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }
                folder = Path.Combine(OutputPath, relative);
                Directory.CreateDirectory(folder);
            }
            return Path.Combine(folder, Path.GetFileNameWithoutExtension(file) + Suffix + ".pdf");
        }

        /// <summary>
        /// Stamps the watermark over every page. password is null to open the file without one; a
        /// missing or wrong one throws BadPasswordException. The stamper writes unencrypted, so the
        /// file's own password is set again unless it is to be removed; the output keeps the file's
        /// permissions. It is stamped into memory and written after the reader is closed, so it
        /// may replace the file.
        /// </summary>
        public static void WatermarkPdf(string file, string outputFile, Watermark watermark, string password)
        {
            MemoryStream output = new MemoryStream();
            using (PdfReader reader = new PdfReader(file, password))
            {
                PdfStamper stamper = new PdfStamper(reader, output);
                string outputPassword = AddPassword ? Password : (RemovePassword ? null : password);
                if (outputPassword != null)
                {
                    stamper.SetEncryption(PdfWriter.STANDARD_ENCRYPTION_128, outputPassword, outputPassword, reader.IsEncrypted() ? reader.Permissions : AllPermissions);
                }

                // The watermark's box: the text's width and height, with the baseline that centres
                // it, or the image's size.
                Font font = null;
                Font shadowFont = null;
                Image image = null;
                float width;
                float height;
                float baseline = 0;
                if (watermark.Type == Watermark.WatermarkType.Text)
                {
                    font = GetFont(watermark, watermark.TextColor);
                    shadowFont = watermark.Shadow ? GetFont(watermark, watermark.ShadowColor) : null;
                    BaseFont baseFont = font.GetCalculatedBaseFont(false);
                    float ascent = baseFont.GetFontDescriptor(BaseFont.ASCENT, watermark.FontSize);
                    float descent = baseFont.GetFontDescriptor(BaseFont.DESCENT, watermark.FontSize);
                    width = baseFont.GetWidthPoint(watermark.WatermarkText, watermark.FontSize);
                    height = ascent - descent;
                    baseline = -(ascent + descent) / 2;
                }
                else
                {
                    image = Image.GetInstance(watermark.WatermarkImage);
                    width = image.Width;
                    height = image.Height;
                    if (watermark.ResizeImage)
                    {
                        float scale = watermark.ImageSize / (watermark.ResizeSide == Watermark.ResizeDimension.Width ? width : height);
                        width *= scale;
                        height *= scale;
                    }
                }
                float opacity = (100 - watermark.Transparency) / 100f;
                PdfGState state = new PdfGState();
                state.FillOpacity = opacity;
                state.StrokeOpacity = opacity;
                double angle = watermark.Rotation * Math.PI / 180;
                float cos = (float)Math.Cos(angle);
                float sin = (float)Math.Sin(angle);

                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    Rectangle box = reader.GetPageSizeWithRotation(page);
                    float centerX;
                    float centerY;
                    if (watermark.Position == Watermark.WatermarkPosition.Custom)
                    {
                        centerX = box.Left + watermark.CustomLeft + width / 2;
                        centerY = box.Top - watermark.CustomTop - height / 2;
                    }
                    else
                    {
                        int row = (int)watermark.Placement / 3;
                        int column = (int)watermark.Placement % 3;
                        centerX = box.Left + width / 2 + column * (box.Width - width) / 2;
                        centerY = box.Top - height / 2 - row * (box.Height - height) / 2;
                    }

                    // Drawn about the box's centre, turned Rotation degrees anticlockwise.
                    PdfContentByte canvas = stamper.GetOverContent(page);
                    canvas.SaveState();
                    canvas.SetGState(state);
                    canvas.ConcatCtm(cos, sin, -sin, cos, centerX, centerY);
                    if (image != null)
                    {
                        canvas.AddImage(image, width, 0, 0, height, -width / 2, -height / 2);
                    }
                    else
                    {
                        if (watermark.Shadow)
                        {
                            float offset = watermark.FontSize / 20f;
                            ColumnText.ShowTextAligned(canvas, Element.ALIGN_CENTER, new Phrase(watermark.WatermarkText, shadowFont), offset, baseline - offset, 0);
                        }
                        ColumnText.ShowTextAligned(canvas, Element.ALIGN_CENTER, new Phrase(watermark.WatermarkText, font), 0, baseline, 0);
                    }
                    canvas.RestoreState();
                }
                stamper.Close();
            }
            File.WriteAllBytes(outputFile, output.ToArray());
        }

        private static Font GetFont(Watermark watermark, System.Windows.Media.Color color)
        {
            if (FontsRegistered == false)
            {
                FontFactory.RegisterDirectories();
                FontsRegistered = true;
            }
            int style = (watermark.Bold ? Font.BOLD : 0) | (watermark.Italic ? Font.ITALIC : 0) | (watermark.Underline ? Font.UNDERLINE : 0);
            return FontFactory.GetFont(watermark.FontName, BaseFont.IDENTITY_H, BaseFont.EMBEDDED, watermark.FontSize, style, new BaseColor(color.R, color.G, color.B));
        }
    }
}
