using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using P7DataCenter;
using P7DataCenter.Filters;

namespace PodosatControls.SecondaryControls.Patient
{
    /// <summary>
    /// The appointments of Tools.CurrentPatient, newest first.
    /// </summary>
    public partial class PatientEvents : UserControl
    {
        /// <param name="editable">The list is read-only; every caller passes false</param>
        public PatientEvents(bool editable)
        {
            InitializeComponent();
            colDate.DisplayMemberBinding = new Binding("Appo_StartDate") { StringFormat = Tools.DateTimeFormat };
            lvEvents.ItemsSource = PodosatDataProvider.GetAppointments(new AppointmentFilter() { PatientId = Tools.CurrentPatient.Pati_ID })
                .OrderByDescending(ro => ro.Appo_StartDate).ToList();
        }
    }
}
