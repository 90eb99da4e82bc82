using System;
using System.Configuration;
using System.IO;
using System.Windows;

namespace PodosatLogManager
{
    /// <summary>
    /// Error log and message boxes shared by the programs.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Appends the error to the day's log file in the folder of the LogFolder setting (the
        /// program's folder when it is not set), and shows it to the user when asked.
        /// </summary>
        /// <param name="ex">Error</param>
        /// <param name="where">Name of the method where it occurred</param>
        /// <param name="show">Shows the error in a message box</param>
        public static void ParseError(Exception ex, string where, bool show = false)
        {
            string folder = ConfigurationManager.AppSettings["LogFolder"];
            if (string.IsNullOrEmpty(folder))
                folder = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + where + "] " + ex + Environment.NewLine);

            if (show)
                TorravexMessageBox("Une erreur est survenue (" + where + ") : " + ex.Message, "Erreur", true);
        }

        /// <summary>
        /// Message box of the programs.
        /// </summary>
        /// <param name="message">Text</param>
        /// <param name="caption">Title</param>
        /// <param name="isError">Shows the error icon instead of the information icon</param>
        public static void TorravexMessageBox(string message, string caption, bool isError)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, isError ? MessageBoxImage.Error : MessageBoxImage.Information);
        }
    }
}
