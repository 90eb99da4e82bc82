using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using P7DataCenter;
using PodosatControls.Podosat7WebService;
using PodosatLogManager;

namespace PodosatControls
{
    /// <summary>
    /// Session state of the programs (set by the host program) and the helpers the screens share.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Logged-in practitioner.
        /// </summary>
        public static Practitioner CurrentPrat { get; set; }
        /// <summary>
        /// Patient selected in the main window.
        /// </summary>
        public static Patient CurrentPatient { get; set; }
        /// <summary>
        /// Appointment (consultation) in focus.
        /// </summary>
        public static Appointment CurrentAppointment { get; set; }
        /// <summary>
        /// Language code of the user interface.
        /// </summary>
        public static string CurrentLanguage { get; set; } = "fr";
        // Held as object: a static field of a WPF type would make loading Tools need WPF, even for
        // its helpers that use none (RemoveAccents, tested under Mono).
        private static object mainWindow;

        /// <summary>
        /// Main window of the program.
        /// </summary>
        public static Window MainWindow
        {
            get { return (Window)mainWindow; }
            set { mainWindow = value; }
        }
        /// <summary>
        /// Profile holding the settings shared by every user (the custom labels).
        /// </summary>
        public static string AdminProfilID { get; set; }
        /// <summary>
        /// Remembered visibility of the patient remark.
        /// </summary>
        public static bool ShowRemark { get; set; } = true;
        /// <summary>
        /// Profile configuration mode: the screens show the field configuration icons.
        /// </summary>
        public static bool ProfilEditMode { get; set; }

        /// <summary>
        /// Root folder of the appointment folders (appSettings AppointmentRoot).
        /// </summary>
        public static string AppointmentRoot { get; set; } = ConfigurationManager.AppSettings["AppointmentRoot"];
        /// <summary>
        /// Root folder of the patient folders (appSettings PatientsRoot), ending with a separator.
        /// </summary>
        public static string PatientsRoot { get; set; } = EndWithSeparator(ConfigurationManager.AppSettings["PatientsRoot"]);
        /// <summary>
        /// Composite format of a date (appSettings DateFormat).
        /// </summary>
        public static string DateFormat { get; set; } = ConfigurationManager.AppSettings["DateFormat"] ?? "{0:dd/MM/yyyy}";
        /// <summary>
        /// Composite format of a date and time (appSettings DateTimeFormat).
        /// </summary>
        public static string DateTimeFormat { get; set; } = ConfigurationManager.AppSettings["DateTimeFormat"] ?? "{0:dd/MM/yyyy HH:mm}";

        public static string ProductName { get; set; } = "Podosat";
        /// <summary>
        /// Text shown where an option of the licence is missing.
        /// </summary>
        public static string VersionMessage { get; set; } = "Cette fonctionnalité n'est pas disponible dans votre version.";
        public static string FillRequiredFieldsMessage { get; set; } = "Veuillez remplir les champs obligatoires.";

        /// <summary>
        /// Border of an empty required field.
        /// </summary>
        public static Brush BorderActiveBrush
        {
            get { return Brushes.Red; }
        }

        /// <summary>
        /// Usual border of a field.
        /// </summary>
        public static Brush ControlBorderBrush
        {
            get { return new SolidColorBrush(Color.FromRgb(0xAB, 0xAD, 0xB3)); }
        }

        /// <summary>
        /// The program's licence check: tells whether the licence holds the option. No licence
        /// ships with the program, so no option is available.
        /// </summary>
        public static bool OptionAvailable(int option)
        {
            return false;
        }

        public static bool OptionAvailable(Option option)
        {
            return OptionAvailable((int)option);
        }

        /// <summary>
        /// Tells the user that the function is not in his version.
        /// </summary>
        public static void ShowVersionMessageBox()
        {
            LogManager.TorravexMessageBox(VersionMessage, ProductName, false);
        }

        /// <summary>
        /// Removes the diacritics: "Hélène" gives "Helene".
        /// </summary>
        public static string RemoveAccents(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Formats a date (dd/MM/yyyy) as its digits are typed in a date picker or a text box:
        /// "12" gives "12/", "1205" gives "12/05/".
        /// </summary>
        public static void SetDateFormat(object sender, KeyEventArgs e)
        {
            // Only a typed digit adds the separators, so erasing keys leave the text as it is.
            if (!(e.Key >= Key.D0 && e.Key <= Key.D9) && !(e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                return;

            TextBox box = sender as TextBox;
            if (box == null && sender is Control ctrl && ctrl.Template != null)
                box = ctrl.Template.FindName("PART_TextBox", ctrl) as TextBox;
            if (box == null)
                return;

            string digits = new string(box.Text.Where(char.IsDigit).ToArray());
            if (digits.Length > 8)
                digits = digits.Substring(0, 8);
            string text = digits;
            if (digits.Length >= 2)
                text = digits.Substring(0, 2) + "/" + digits.Substring(2);
            if (digits.Length >= 4)
                text = text.Substring(0, 5) + "/" + text.Substring(5);

            box.Text = text;
            box.CaretIndex = text.Length;
        }

        /// <summary>
        /// Colours the BMI indicator from the BMI text (current culture): under 18.5 blue, under
        /// 25 green, under 30 orange, then red. No colour when the text is not a number.
        /// </summary>
        public static void SetImcColor(Border indicator, string imc)
        {
            double value;
            if (!double.TryParse(imc, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
                indicator.Background = Brushes.Transparent;
            else if (value < 18.5)
                indicator.Background = Brushes.DodgerBlue;
            else if (value < 25)
                indicator.Background = Brushes.Green;
            else if (value < 30)
                indicator.Background = Brushes.Orange;
            else
                indicator.Background = Brushes.Red;
        }

        /// <summary>
        /// Client of the Podosat7 web service (appSettings Podosat7ServiceAddress).
        /// </summary>
        public static ServiceClient GenerateServiceReference()
        {
            return new ServiceClient(new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max },
                new EndpointAddress(ConfigurationManager.AppSettings["Podosat7ServiceAddress"]));
        }

        private static string EndWithSeparator(string folder)
        {
            if (string.IsNullOrEmpty(folder) || folder.EndsWith("\\") || folder.EndsWith("/"))
                return folder;
            return folder + Path.DirectorySeparatorChar;
        }
    }

    /// <summary>
    /// Options of the licence, as Tools.OptionAvailable takes them.
    /// </summary>
    public enum Option
    {
        PatientDivers = 6,
        PatientVarious = 7
    }
}
