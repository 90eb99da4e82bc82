using System.Windows.Controls;
using System.Windows.Input;
using P7DataCenter.CustomClasses;

namespace PodosatControls.SecondaryControls.AppointmentHistory
{
    /// <summary>
    /// One appointment of the history: its date, subject and practitioner. A click raises Click.
    /// </summary>
    public partial class HistoryPresenter : UserControl
    {
        public AppointmentVM CurrentAppointment { get; private set; }

        /// <summary>
        /// Occurs when the entry is clicked; the sender is the presenter.
        /// </summary>
        public event ClickEventHandler Click;

        public HistoryPresenter(AppointmentVM appointment)
        {
            InitializeComponent();
            CurrentAppointment = appointment;
            tbDate.Text = string.Format(Tools.DateTimeFormat, appointment.Appo_StartDate);
            tbSubject.Text = appointment.Appo_Subject;
            tbPractitioner.Text = appointment.Prac_FullName;
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Click?.Invoke(this);
        }

        /// <summary>
        /// Handler of Click.
        /// </summary>
        public delegate void ClickEventHandler(object sender);
    }
}
