namespace CallaTia.EF
{
    public partial class SRV_WorkshopProject_Piece
    {
        /// <summary>
        /// One piece of a workshop project, by PrPi_ProjectID.
        /// </summary>
        public string PrPi_ID { get; set; }
        public string PrPi_ProjectID { get; set; }
    }
}
