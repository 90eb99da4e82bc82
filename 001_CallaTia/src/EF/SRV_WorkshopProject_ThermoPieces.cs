namespace CallaTia.EF
{
    public partial class SRV_WorkshopProject_ThermoPieces
    {
        /// <summary>
        /// One thermoformed piece of a workshop project, by PrTp_ProjectID.
        /// </summary>
        public string PrTp_ID { get; set; }
        public string PrTp_ProjectID { get; set; }
    }
}
