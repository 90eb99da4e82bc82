namespace P7DataCenter.Models
{
    // A caption of a family, in one language.
    public class CaptionVM
    {
        public string Code { get; set; }
        public string Caption { get; set; }
    }

    // One member of a patient's medical team.
    public class MedicalTeamVM
    {
        public string PrescriptorID { get; set; }
        public string TypeCode { get; set; }
        public bool MainDoctor { get; set; }
    }
}
