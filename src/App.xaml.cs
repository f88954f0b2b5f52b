/*
 * Catches any exception that escapes a UI-thread handler, logs its full text, shows its message
 * and marks it handled so the application keeps running.
 */
using System;
using System.Windows;

namespace uMark_PDF
{
    public partial class App : System.Windows.Application
    {
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Common.WriteLog("Exception:" + e.Exception.ToString());
            System.Windows.MessageBox.Show("There was an error - " + e.Exception.Message, "uMark", MessageBoxButton.OK, MessageBoxImage.Hand);
            e.Handled = true; 
        }
    }
}
