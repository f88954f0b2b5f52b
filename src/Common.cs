using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace uMark_PDF
{
    /// <summary>
    /// State shared by the windows: the registration and trial, the output options and the log.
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
    }
}
