using System.Windows.Controls;
using P7DataCenter;

namespace PodosatControls.SecondaryControls.Patient
{
    /// <summary>
    /// Shows one reminder: its date and its text.
    /// </summary>
    public partial class PatientReminderView : UserControl
    {
        public Reminder CurrentReminder { get; private set; }

        /// <param name="reminder">Reminder</param>
        /// <param name="patientId">Patient of the reminder; a reminder not yet written has none</param>
        public PatientReminderView(Reminder reminder, string patientId = null)
        {
            InitializeComponent();
            if (patientId != null)
                reminder.Remi_PatientID = patientId;
            CurrentReminder = reminder;
            tbDate.Text = reminder.Remi_Date.HasValue ? string.Format(Tools.DateFormat, reminder.Remi_Date.Value) : "";
            tbText.Text = reminder.Remi_Text;
        }
    }
}
