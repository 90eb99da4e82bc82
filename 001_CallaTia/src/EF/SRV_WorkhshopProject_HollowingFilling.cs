/*
 * Entity for a hollowing or filling entry of a workshop project, with foot, material, thickness,
 * price, type and comment. The virtual navigation property leads to the SRV_WorkshopProject row
 * the entry belongs to, matched through PrHf_ProjectID.
 */
using System;

namespace CallaTia.EF
{
    public partial class SRV_WorkhshopProject_HollowingFilling
    {
        public string PrHf_ID { get; set; }
        public string PrHf_ProjectID { get; set; }
        public int PrHf_MACHollowingID { get; set; }
        public string PrHf_Foot { get; set; }
        public string PrHf_Comment { get; set; }
        public Nullable<int> PrHf_MaterialID { get; set; }
        public Nullable<decimal> PrHf_Thickness { get; set; }
        public Nullable<decimal> PrHf_Price { get; set; }
        public string PrHf_MaterialDescription { get; set; }
        public string PrHf_Type { get; set; }
    
        public virtual SRV_WorkshopProject SRV_WorkshopProject { get; set; }
    }
}
