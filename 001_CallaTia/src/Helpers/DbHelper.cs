/*
 * Reads and writes the workshop database through the Entity Framework context, opening and
 * disposing a fresh context in each call. A Posts row keyed on this PC's machine name stores its
 * manufacturing type and is created on first update. Project listing runs raw SQL filtered by
 * production type and maps the rows to ProjectVM. Every method except GetProjectByID logs
 * exceptions through LogManager and returns normally, or returns null.
 */
using CallaTia.EF;
using CallaTia.UserControls;
using PodosatLogManager;
using System;
using System.Data.Entity;
using System.Linq;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace CallaTia.Helpers
{
    static class DbHelper
    {
        /// <summary>
        /// Adds a row on every call without looking for an existing one. UpdatePoste calls it only
        /// when no row for this machine is found.
        /// </summary>
        internal static void InsertPoste(string manufacturingType)
        {
            try
            {
                using (ZalsatiaServerTestEntities db = new ZalsatiaServerTestEntities())
                {
                    var newPost = new Posts();
                    newPost.Post_ManifacturingType = manufacturingType;
                    newPost.Post_PCName = Environment.MachineName;
                    db.Posts.Add(newPost);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "InsertPoste", false);
            }
        }

        internal static void UpdatePoste(string manufacturingType)
        {
            try
            {
                using (ZalsatiaServerTestEntities db = new ZalsatiaServerTestEntities())
                {
                    // Rows are matched on Environment.MachineName. If several match, the first
                    // returned is updated.
                    var poste = db.Posts.Where(post => post.Post_PCName == Environment.MachineName).FirstOrDefault();
                    if (poste == null)
                    {
                        // The insert uses its own context and saves there, so the SaveChanges
                        // below then has nothing to save.
                        InsertPoste(manufacturingType);
                    }
                    else
                        poste.Post_ManifacturingType = manufacturingType;

                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "UpdatePoste", false);
            }
        }

        internal static Posts GetPoste()
        {
            try
            {
                using (ZalsatiaServerTestEntities db = new ZalsatiaServerTestEntities())
                {
                    // Returns null both when this PC has no row and after a logged error.
                    return db.Posts.Where(post => post.Post_PCName == Environment.MachineName).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "GetPoste", false);
                return null;
            }
        }

        internal static object GetProjectList(string productionType)
        {
            try
            {
                // CF and ISO share the milled and thermo types, and SM selects the printed types.
                // Any other value leaves "none", which is put into the WHERE clause as it stands.
                string typeFilter = "none";

                if (productionType == "CF" || productionType == "ISO")
                {
                    typeFilter = "(Proj_Type = 'CLASSIQUE-MILLED' OR Proj_Type = 'MONO-BLOCK-MILLED' OR Proj_Type = 'THERMO-CUSTOM-SHAPE')";
                }
                else if (productionType == "SM")
                {
                    typeFilter = "(Proj_Type = 'CLASSIQUE-PRINTED' OR Proj_Type = 'MONO-BLOCK-PRINTED')";
                }

                // Projects are joined to order lines and order headers by reference, and captions
                // for status, type and 3D status are looked up in French. A missing 3D status
                // shows as 'En attente'. Only undeleted projects in the two listed statuses are
                // kept, ordered by creation date. Column aliases must match ProjectVM property
                // names.
                string query = string.Format("SELECT Proj_ID, abwebcome.DateCreation AS Proj_Date, DateSouhaiteePlustard AS RequestedDeliveryDate, Proj_Ref, Proj_Type, " +
                      " Proj_OrderNo, abwebcome.CodeClient, ccStatus.Capt_FR AS ProjectStatus, ccType.Capt_FR AS ProjectType, COALESCE (ccTDStatus.Capt_FR,'En attente') AS TDStatus " +
                      " FROM SRV_WorkshopProject " +
                      " INNER JOIN abwebcomc ON ProjectRef = Proj_Ref INNER JOIN abwebcome ON abwebcomc.NoCommande = abwebcome.NoCommande LEFT OUTER JOIN CustomCaptions AS ccStatus " +
                      " ON ccStatus.Capt_Code = Proj_Status AND ccStatus.Capt_Family = 'Proj_Status' LEFT OUTER JOIN CustomCaptions AS ccType ON ccType.Capt_Code = Proj_Type AND ccType.Capt_Family = 'Proj_Type' " +
                      " LEFT OUTER JOIN CustomCaptions AS ccTDStatus ON ccTDStatus.Capt_Code = Proj_3DStatus AND ccTDStatus.Capt_Family = 'Proj_3DStatus' " +
                      " WHERE Proj_Deleted IS NULL AND (Proj_Status = 'senttocapron' OR Proj_Status = 'in-progress-at-capron') AND {0} ", typeFilter) +
                      " ORDER BY Proj_Date";
                using (ZalsatiaServerTestEntities db = new ZalsatiaServerTestEntities())
                {

                    // ToList runs the query while the context is still open. The list is returned
                    // as object.
                    return db.Database.SqlQuery<ProjectVM>(query).ToList<ProjectVM>();
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "GetProjectList", false);
                return null;
            }
        }

        internal static SRV_WorkshopProject GetProjectByID(string id)
        {
            // No try/catch here, so database errors reach the caller. A missing ID gives null.
            using (ZalsatiaServerTestEntities db = new ZalsatiaServerTestEntities())
            {
                return db.SRV_WorkshopProject.Where(project => project.Proj_ID == id).FirstOrDefault();
            }
        }
    }
}
