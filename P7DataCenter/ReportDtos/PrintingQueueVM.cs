namespace P7DataCenter.ReportDtos
{
    // One comparison print queued for a patient: the report module code and the two exams compared.
    public class PrintingQueueVM
    {
        public string Code { get; set; }
        public string ID1 { get; set; }
        public string ID2 { get; set; }
        public string Caption { get; set; }
    }
}
