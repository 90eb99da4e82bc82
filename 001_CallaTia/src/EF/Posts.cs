/*
 * Entity for the Posts set: an integer key and two text columns.
 */
namespace CallaTia.EF {

    public partial class Posts {
        public int Post_ID { get; set; }
        public string Post_PCName { get; set; }
        public string Post_ManifacturingType { get; set; }
    }
}
