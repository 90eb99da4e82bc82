/*
 * Entity Framework context over seven DbSets: captions, reservations, workshop projects with their
 * pieces, thermo pieces and hollowing/filling entries, and posts. Its model is not built from
 * these classes, so it depends on the mapping metadata carried by the connection string the
 * constructor names.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.ComponentModel.DataAnnotations.Schema;

namespace CallaTia.EF
{
    public partial class ZalsatiaServerTestEntities : DbContext
    {
        /// <summary>
        /// The connection string is read from the config entry named ZalsatiaServerTestEntities.
        /// </summary>
        public ZalsatiaServerTestEntities()
            : base("name=ZalsatiaServerTestEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from inferring a model from the classes; if the
            // configured connection string carries no model metadata, the first use of the context
            // fails with this exception.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<CustomCaptions> CustomCaptions { get; set; }
        public virtual DbSet<ReservedProjects> ReservedProjects { get; set; }
        public virtual DbSet<SRV_WorkhshopProject_HollowingFilling> SRV_WorkhshopProject_HollowingFilling { get; set; }
        public virtual DbSet<SRV_WorkshopProject> SRV_WorkshopProject { get; set; }
        public virtual DbSet<SRV_WorkshopProject_Piece> SRV_WorkshopProject_Piece { get; set; }
        public virtual DbSet<SRV_WorkshopProject_ThermoPieces> SRV_WorkshopProject_ThermoPieces { get; set; }
        public virtual DbSet<Posts> Posts { get; set; }
    }
}
