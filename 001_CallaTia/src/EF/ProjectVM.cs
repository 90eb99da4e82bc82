/*
 * Internal data object with a project's ID, two optional dates, reference, order number, client
 * code and several type and status strings; the context has no DbSet for it.
 */
using System;
namespace CallaTia.EF
{
    class ProjectVM
    {
        public string Proj_ID { get; set; }
        public Nullable<System.DateTime> Proj_Date { get; set; }
        public Nullable<System.DateTime> RequestedDeliveryDate { get; set; }
        public string Proj_Ref { get; set; }
        public string Proj_Type { get; set; }
        public string Proj_OrderNo { get; set; }
        public string CodeClient { get; set; }
        public string ProjectStatus  { get; set; }
        public string TDStatus { get; set; }
        public string ProjectType { get; set; }
    }
}
