using System;

namespace P7DataCenter.CustomClasses
{
    // An item of a combo box: the stored value, the text shown, the text of the open list, and a tag.
    public class CustomItem
    {
        public string Value { get; set; }
        public string Display { get; set; }
        public string CombinedValue { get; set; }
        public string Tag { get; set; }
    }

    // One appointment of the history.
    public class AppointmentVM
    {
        public string Appo_ID { get; set; }
        public DateTime Appo_StartDate { get; set; }
        public string Appo_Subject { get; set; }
        public string Prac_FullName { get; set; }
    }
}
