/*
 * Entity for the ReservedProjects set, linking an optional user ID to an optional project ID.
 */
using System;

namespace CallaTia.EF
{
    public partial class ReservedProjects
    {
        public int Rese_ID { get; set; }
        public Nullable<int> Rese_UserID { get; set; }
        public Nullable<int> Rese_ProjectID { get; set; }
    }
}
