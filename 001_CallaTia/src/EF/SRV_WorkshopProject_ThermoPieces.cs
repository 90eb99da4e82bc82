namespace CallaTia.EF
{
    public partial class SRV_WorkshopProject_ThermoPieces
    {
        /// <summary>
        /// One thermoformed piece of a workshop project.
        /// </summary>
        public string PrTp_ID { get; set; }
    }
}
