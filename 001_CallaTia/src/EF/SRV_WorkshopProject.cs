using System;
using System.Collections.Generic;

namespace CallaTia.EF
{
    public partial class SRV_WorkshopProject
    {
        public SRV_WorkshopProject()
        {
            this.SRV_WorkhshopProject_HollowingFilling = new HashSet<SRV_WorkhshopProject_HollowingFilling>();
        }

        /// <summary>
        /// String key. Proj_Deleted stays null while the project is live, and Proj_Status and
        /// Proj_3DStatus hold codes of the CustomCaptions families of the same names.
        /// </summary>
        public string Proj_ID { get; set; }
        public Nullable<System.DateTime> Proj_Date { get; set; }
        public string Proj_Ref { get; set; }
        public string Proj_Type { get; set; }
        public string Proj_OrderNo { get; set; }
        public string Proj_Status { get; set; }
        public string Proj_3DStatus { get; set; }
        public Nullable<decimal> Proj_ShoeNumber { get; set; }
        public Nullable<bool> Proj_Deleted { get; set; }

        public virtual ICollection<SRV_WorkhshopProject_HollowingFilling> SRV_WorkhshopProject_HollowingFilling { get; set; }
    }
}
