namespace P7DataCenter.Filters
{
    // Filter of GetAppointments.
    public class AppointmentFilter
    {
        public string PatientId { get; set; }
    }
}
