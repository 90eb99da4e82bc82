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
        /// <param name="patientId">Patient of the reminder; not kept, as the reminders are written by patient id</param>
        public PatientReminderView(Reminder reminder, string patientId = null)
        {
            InitializeComponent();
            CurrentReminder = reminder;
            tbDate.Text = reminder.Remi_Date.HasValue ? string.Format(Tools.DateFormat, reminder.Remi_Date.Value) : "";
            tbText.Text = reminder.Remi_Text;
        }
    }
}
