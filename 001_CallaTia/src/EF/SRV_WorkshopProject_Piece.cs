namespace CallaTia.EF
{
    public partial class SRV_WorkshopProject_Piece
    {
        /// <summary>
        /// One piece of a workshop project.
        /// </summary>
        public string PrPi_ID { get; set; }
    }
}
