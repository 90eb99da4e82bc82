/*
 * Entity for the CustomCaptions set: a text identified by family and code, with an optional
 * deleted flag and an optional sort order.
 */
using System;

namespace CallaTia.EF
{
    public partial class CustomCaptions
    {
        public int Capt_ID { get; set; }
        public string Capt_Family { get; set; }
        public string Capt_Code { get; set; }
        public string Capt_FR { get; set; }
        public Nullable<bool> Capt_Deleted { get; set; }
        public Nullable<int> Capt_Order { get; set; }
    }
}
