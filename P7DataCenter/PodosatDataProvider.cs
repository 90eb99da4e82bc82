/*
 * Gathers the database reads and writes of the program as static methods over PostgreSQL. Npgsql
 * provides the connections, and Dapper binds anonymous-object parameters and maps rows onto the
 * entity and view-model classes by column name. Each method opens its own connection inside a
 * using block. The replace-style methods delete and then insert as separate statements, with no
 * transaction around them. Errors reach the caller, except in SavePatient, which returns them as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Dapper;
using Npgsql;
using P7DataCenter.CustomClasses;
using P7DataCenter.Filters;
using P7DataCenter.Models;
using P7DataCenter.ReportDtos;

namespace P7DataCenter
{
    // The data provider of every part: PostgreSQL through Npgsql and Dapper, values always as parameters.
    public static class PodosatDataProvider
    {
        // The columns of table patient written by SavePatient (all but the id).
        private static readonly string[] PatientColumns =
        {
            "Pati_FullName", "Pati_FirstName", "Pati_LastName", "Pati_UsedName", "Pati_BirthPlace", "Pati_BirthDate",
            "Pati_PracticionerID", "Pati_Gender", "Pati_Title", "Pati_CountryCode", "Pati_Address", "Pati_PostCode",
            "Pati_CityID", "Pati_PhoneNumber", "Pati_MobileNumber", "Pati_OfficeNumber", "Pati_Height", "Pati_Weight",
            "Pati_FootSize", "Pati_MailAddress", "Pati_FirstNameIfDiff", "Pati_LastNameIfDiff", "Pati_SecurityNumber",
            "Pati_Various1", "Pati_Various2", "Pati_Various3", "Pati_Various4", "Pati_Profession", "Pati_Sport1",
            "Pati_Sport2", "Pati_Remark", "Pati_Status", "Pati_Reason", "Pati_IMC", "Pati_FamilialCadre", "Pati_LifeLine",
            "Pati_CreatedDate", "Pati_UpdatedDate", "Pati_CreatedBy", "Pati_UpdatedBy", "Pati_AgencyID",
            "Pati_HeadQuarterID", "Pati_SentToFreeStep", "Pati_SentToSigmaRS"
        };

        // A new connection from the host program's connection string "P7DataCenter" (Dapper opens it).
        private static NpgsqlConnection Connection()
        {
            // The connection is created closed, and Npgsql's pooling keeps a new object per call
            // cheap. A missing "P7DataCenter" entry makes the indexer return null, and this line
            // then throws.
            return new NpgsqlConnection(ConfigurationManager.ConnectionStrings["P7DataCenter"].ConnectionString);
        }

        #region Patients

        /// <summary>
        /// Returns null when no patient has that id, since QueryFirstOrDefault yields the default
        /// of a class type.
        /// </summary>
        public static Patient GetPatientByID(string patientId)
        {
            using (var db = Connection())
            {
                return db.QueryFirstOrDefault<Patient>("SELECT * FROM patient WHERE pati_id = @patientId", new { patientId });
            }
        }

        // NorbeTro's patient list, by last name.
        public static List<Patient> GetPatients()
        {
            using (var db = Connection())
            {
                // Reads every patient without limit; patients with the same last name are ordered
                // by first name.
                return db.Query<Patient>("SELECT * FROM patient ORDER BY pati_lastname, pati_firstname").ToList();
            }
        }

        // The other patients living at the same address and post code (none without an address).
        public static List<Patient> GetHousehold(Patient patient)
        {
            using (var db = Connection())
            {
                // The empty-address test keeps patients without an address from all matching one
                // another. A null address matches nothing, since = NULL is never true in SQL.
                // Pati_ID falls back to "", because pati_id <> NULL would exclude every row for an
                // unsaved patient.
                return db.Query<Patient>(
                    "SELECT * FROM patient WHERE pati_address <> '' AND pati_address = @Pati_Address AND pati_postcode = @Pati_PostCode AND pati_id <> @Pati_ID " +
                    "ORDER BY pati_lastname, pati_firstname",
                    new { patient.Pati_Address, patient.Pati_PostCode, Pati_ID = patient.Pati_ID ?? "" }).ToList();
            }
        }

        public static Patient GetPatientBySecurityNumber(string securityNumber)
        {
            using (var db = Connection())
            {
                // With several patients sharing the number, one of them is returned, with no order
                // given; with none, the result is null.
                return db.QueryFirstOrDefault<Patient>("SELECT * FROM patient WHERE pati_securitynumber = @securityNumber", new { securityNumber });
            }
        }

        // Inserts (isNew) and returns "success#<new id>", or updates and returns "success"; any other result is the error text.
        public static string SavePatient(Patient patient, string lang, bool isNew = false)
        {
            try
            {
                using (var db = Connection())
                {
                    if (isNew)
                    {
                        // Builds the column list and one @-parameter per column from
                        // PatientColumns, e.g. "INSERT INTO patient (Pati_FullName, ...) VALUES
                        // (@Pati_FullName, ...)". Dapper binds each parameter to the Patient
                        // property of the same name. pati_id is left to the database and read back
                        // through RETURNING.
                        string sql = "INSERT INTO patient (" + string.Join(", ", PatientColumns) + ") VALUES (" +
                            string.Join(", ", PatientColumns.Select(c => "@" + c)) + ") RETURNING pati_id";
                        // ExecuteScalar reads the single returned id as a string, which becomes
                        // the part after "success#".
                        string id = db.ExecuteScalar<string>(sql, patient);
                        return "success#" + id;
                    }
                    else
                    {
                        // The same list drives the SET clause, so a column added to
                        // PatientColumns, with a matching Patient property, reaches both the
                        // insert and the update. The row is chosen by Pati_ID alone.
                        string sql = "UPDATE patient SET " + string.Join(", ", PatientColumns.Select(c => c + " = @" + c)) +
                            " WHERE pati_id = @Pati_ID";
                        // An id that matches no row updates nothing and still returns "success".
                        db.Execute(sql, patient);
                        return "success";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from opening the connection to running the statement, comes back as
                // its message instead of being thrown.
                return ex.Message;
            }
        }

        public static void UpdatePatientRemark(string patientId, string remark, string pracId)
        {
            using (var db = Connection())
            {
                // Stamps the change with the local time from DateTime.Now and the given
                // practitioner, leaving every other column untouched.
                db.Execute("UPDATE patient SET pati_remark = @remark, pati_updatedby = @pracId, pati_updateddate = @now WHERE pati_id = @patientId",
                    new { remark, pracId, now = DateTime.Now, patientId });
            }
        }

        #endregion

        #region Insoles

        // The patient's insoles, the default row first.
        public static List<Patient_Template> GetAssociatedTemplates(string patientId)
        {
            using (var db = Connection())
            {
                // Rows come back in pate_order, the position that ResetAssociatedTemplates stores,
                // so the list reads back in the order it was saved.
                return db.Query<Patient_Template>(
                    "SELECT * FROM patient_template WHERE pate_patientid = @patientId ORDER BY pate_order",
                    new { patientId }).ToList();
            }
        }

        // Replaces the patient's insole rows by the list, in its order.
        public static void ResetAssociatedTemplates(List<Patient_Template> rows, string patientId)
        {
            using (var db = Connection())
            {
                // Every existing row is removed first, so an empty list leaves the patient with no
                // insoles.
                db.Execute("DELETE FROM patient_template WHERE pate_patientid = @patientId", new { patientId });
                for (int i = 0; i < rows.Count; i++)
                {
                    // The loop index becomes pate_order, e.g. a list of three rows stores 0, 1 and
                    // 2.
                    db.Execute("INSERT INTO patient_template (pate_patientid, pate_templateid, pate_shoesize, pate_default, pate_order) " +
                        "VALUES (@patientId, @Pate_TemplateID, @shoeSize, @Pate_Default, @order)",
                        new { patientId, rows[i].Pate_TemplateID, shoeSize = (short?)rows[i].Pate_ShoeSize, rows[i].Pate_Default, order = i });
                }
            }
        }

        #endregion

        #region Profiles

        public static List<ProfilFieldConfiguration> GetProfilRights(string profilId)
        {
            using (var db = Connection())
            {
                // Only fields that have a row for the profile are returned; a field never
                // configured is simply absent from the list.
                return db.Query<ProfilFieldConfiguration>("SELECT * FROM profilfieldconfiguration WHERE conf_profilid = @profilId",
                    new { profilId }).ToList();
            }
        }

        // Inserts or updates the rights of the field for the profile.
        public static void SaveProfilRight(string profilId, ProfilFieldConfiguration conf)
        {
            using (var db = Connection())
            {
                // ON CONFLICT with this column list needs a unique constraint on (conf_profilid,
                // conf_fieldname). Saving the same field again then overwrites its three flags
                // instead of adding a row.
                db.Execute("INSERT INTO profilfieldconfiguration (conf_profilid, conf_fieldname, conf_view, conf_edit, conf_required) " +
                    "VALUES (@profilId, @Conf_FieldName, @Conf_View, @Conf_Edit, @Conf_Required) " +
                    "ON CONFLICT (conf_profilid, conf_fieldname) DO UPDATE SET conf_view = @Conf_View, conf_edit = @Conf_Edit, conf_required = @Conf_Required",
                    new { profilId, conf.Conf_FieldName, conf.Conf_View, conf.Conf_Edit, conf.Conf_Required });
            }
        }

        // The named parameter of the profile, null when absent.
        public static Parameter GetParameterByProfil(string profilId, string name)
        {
            using (var db = Connection())
            {
                // With several rows for the same profile and name, an unspecified one is returned.
                return db.QueryFirstOrDefault<Parameter>("SELECT * FROM parameter WHERE param_profilid = @profilId AND param_name = @name",
                    new { profilId, name });
            }
        }

        // The practitioner of the session (Tools.CurrentPrat).
        public static Practitioner GetPractitionerByID(string pracId)
        {
            using (var db = Connection())
            {
                // Null when no practitioner has that id.
                return db.QueryFirstOrDefault<Practitioner>("SELECT * FROM practitioner WHERE prac_id = @pracId", new { pracId });
            }
        }

        // The practitioners of the agency, after a first "none" item.
        public static List<CustomItem> GetPractitioners(string agencyId, string lang)
        {
            // The "none" item is always first, even for an agency with no practitioners, so the
            // list always offers that choice.
            List<CustomItem> list = new List<CustomItem>();
            // The label comes from the caption table through a separate connection and is null
            // when lang has no "none" caption.
            list.Add(new CustomItem() { Value = "none", Display = GetCaptionByFamilyAndCode(lang, "messages", "none") });
            using (var db = Connection())
            {
                // The aliases Value and Display map onto CustomItem. In PostgreSQL, || with a NULL
                // first or last name yields NULL, so that practitioner gets a null Display.
                list.AddRange(db.Query<CustomItem>(
                    "SELECT prac_id AS Value, prac_firstname || ' ' || prac_lastname AS Display FROM practitioner " +
                    "WHERE prac_agencyid = @agencyId ORDER BY prac_lastname, prac_firstname", new { agencyId }));
            }
            return list;
        }

        #endregion

        #region Pathologies, reminders, medical team

        public static List<Pathology> GetPathologies()
        {
            using (var db = Connection())
            {
                return db.Query<Pathology>("SELECT * FROM pathology ORDER BY path_name").ToList();
            }
        }

        public static List<Pathology> GetPathologiesOfPatient(string patientId)
        {
            using (var db = Connection())
            {
                // The result has no ORDER BY, and a patient with no links gets an empty list.
                return db.Query<Pathology>("SELECT p.* FROM pathology p JOIN patient_pathology pp ON pp.papa_pathologyid = p.path_id " +
                    "WHERE pp.papa_patientid = @patientId", new { patientId }).ToList();
            }
        }

        // Replaces the patient's pathologies.
        public static void AssociatePathologies(string patientId, List<string> pathIds)
        {
            using (var db = Connection())
            {
                // The new list replaces all links, e.g. passing [A, B] after [B, C] leaves exactly
                // A and B; an empty list clears them all.
                db.Execute("DELETE FROM patient_pathology WHERE papa_patientid = @patientId", new { patientId });
                foreach (string pathId in pathIds)
                {
                    db.Execute("INSERT INTO patient_pathology (papa_patientid, papa_pathologyid) VALUES (@patientId, @pathId)", new { patientId, pathId });
                }
            }
        }

        public static List<Reminder> GetRemindersOfPatient(string patientId)
        {
            using (var db = Connection())
            {
                // Oldest first; reminders with a null date come last, since PostgreSQL sorts NULL
                // after other values in ascending order.
                return db.Query<Reminder>("SELECT * FROM reminder WHERE remi_patientid = @patientId ORDER BY remi_date", new { patientId }).ToList();
            }
        }

        // Replaces the patient's reminders by the ones shown on screen; new ones are written by pracId.
        public static void AssociateReminders(string patientId, List<Reminder> reminders, string pracId)
        {
            using (var db = Connection())
            {
                // Every reminder of the patient is deleted before the list is written back, so a
                // reminder missing from the list is removed for good.
                db.Execute("DELETE FROM reminder WHERE remi_patientid = @patientId", new { patientId });
                foreach (Reminder r in reminders)
                {
                    // COALESCE keeps the id of an existing reminder and has gen_random_uuid() make
                    // one when the id is null. The creator likewise keeps the original author and
                    // only falls back to pracId.
                    db.Execute("INSERT INTO reminder (remi_id, remi_patientid, remi_date, remi_text, remi_createdby) " +
                        "VALUES (COALESCE(@Remi_ID, gen_random_uuid()::text), @patientId, @Remi_Date, @Remi_Text, @createdBy)",
                        new { r.Remi_ID, patientId, r.Remi_Date, r.Remi_Text, createdBy = r.Remi_CreatedBy ?? pracId });
                }
            }
        }

        public static List<VPrescriber> GetPrescribers()
        {
            using (var db = Connection())
            {
                return db.Query<VPrescriber>("SELECT * FROM prescriber ORDER BY pres_fullname").ToList();
            }
        }

        public static List<MedicalTeamVM> GetMedicalTeamOfPatient(string patientId, string lang)
        {
            using (var db = Connection())
            {
                // The aliases map the columns onto MedicalTeamVM's PrescriptorID, TypeCode and
                // MainDoctor; the result has no set order.
                return db.Query<MedicalTeamVM>("SELECT papr_prescriberid AS PrescriptorID, papr_typecode AS TypeCode, papr_maindoctor AS MainDoctor " +
                    "FROM patient_prescriber WHERE papr_patientid = @patientId", new { patientId }).ToList();
            }
        }

        // Replaces the patient's medical team; empty rows (null) are left out, mainDoctorId "" means no main doctor.
        public static void AssociatePrescribers(string patientId, List<VPrescriber> team, string mainDoctorId)
        {
            using (var db = Connection())
            {
                // As with pathologies, the whole team is deleted before the list is written back.
                db.Execute("DELETE FROM patient_prescriber WHERE papr_patientid = @patientId", new { patientId });
                foreach (VPrescriber p in team.Where(p => p != null))
                {
                    // The flag is true only where Pres_ID equals mainDoctorId. For example, with
                    // mainDoctorId "" every flag is false, and a prescriber listed twice gets the
                    // flag on both rows.
                    db.Execute("INSERT INTO patient_prescriber (papr_patientid, papr_prescriberid, papr_typecode, papr_maindoctor) " +
                        "VALUES (@patientId, @Pres_ID, @Pres_TypeCode, @main)",
                        new { patientId, p.Pres_ID, p.Pres_TypeCode, main = p.Pres_ID == mainDoctorId });
                }
            }
        }

        #endregion

        #region Cities

        // The cities as combo items: Value = id, Display = name, CombinedValue = post code and name, Tag = post code.
        private const string CityItems =
            "SELECT city_id AS Value, city_name AS Display, city_postcode || ' ' || city_name AS CombinedValue, city_postcode AS Tag FROM city ";

        // The cities whose post code starts with the text typed.
        public static List<CustomItem> GetCitiesByPostcode(string postCode)
        {
            using (var db = Connection())
            {
                // || '%' makes a prefix match, e.g. "750" finds every post code starting with 750.
                // An empty text matches all cities, a null one matches none, and a typed % or _
                // acts as a wildcard.
                return db.Query<CustomItem>(CityItems + "WHERE city_postcode LIKE @postCode || '%' ORDER BY city_name", new { postCode }).ToList();
            }
        }

        public static List<CustomItem> GetCitiesByName(string name)
        {
            using (var db = Connection())
            {
                // ILIKE makes the name prefix match ignore case; cities that share a name are then
                // ordered by post code.
                return db.Query<CustomItem>(CityItems + "WHERE city_name ILIKE @name || '%' ORDER BY city_name, city_postcode", new { name }).ToList();
            }
        }

        // Writes the new city and sets its City_ID.
        public static void CreateCity(City city)
        {
            using (var db = Connection())
            {
                // The id comes back through RETURNING and is written onto the object passed in, so
                // the caller can use it right after the call.
                city.City_ID = db.ExecuteScalar<string>("INSERT INTO city (city_postcode, city_name, city_countrycode) " +
                    "VALUES (@City_PostCode, @City_Name, @City_CountryCode) RETURNING city_id", city);
            }
        }

        #endregion

        #region Locks

        // Marks the record as open by the practitioner.
        public static void LockRecord(string pracId, string entity, string entityId)
        {
            using (var db = Connection())
            {
                // Removing the practitioner's earlier lock on the same record first keeps a single
                // row per practitioner and record, however often it is reopened.
                db.Execute("DELETE FROM record_lock WHERE lock_pracid = @pracId AND lock_entity = @entity AND lock_entityid = @entityId", new { pracId, entity, entityId });
                db.Execute("INSERT INTO record_lock (lock_pracid, lock_entity, lock_entityid) VALUES (@pracId, @entity, @entityId)", new { pracId, entity, entityId });
            }
        }

        // When another practitioner has the record open, a text that says who; otherwise an empty text.
        public static string LockedBy(string pracId, string entity, string entityId, string lang)
        {
            using (var db = Connection())
            {
                // Looks only at locks held by other practitioners and takes the oldest by
                // lock_date. When no practitioner row joins, the concatenation is NULL, so
                // COALESCE shows the practitioner id instead.
                string name = db.QueryFirstOrDefault<string>(
                    "SELECT COALESCE(p.prac_firstname || ' ' || p.prac_lastname, l.lock_pracid) FROM record_lock l " +
                    "LEFT JOIN practitioner p ON p.prac_id = l.lock_pracid " +
                    "WHERE l.lock_entity = @entity AND l.lock_entityid = @entityId AND l.lock_pracid <> @pracId ORDER BY l.lock_date",
                    new { pracId, entity, entityId });
                // No lock held by anyone else leaves name null, and an empty string is then
                // returned for callers to test.
                if (name == null)
                    return string.Empty;
                // When the caption is missing, the null concatenates as empty, so the text starts
                // with a space before the name.
                return GetCaptionByFamilyAndCode(lang, "messages", "lockedby") + " " + name;
            }
        }

        // Removes all of the practitioner's locks on that entity.
        public static void ClearLockRecordsByEntityName(string pracId, string entity)
        {
            using (var db = Connection())
            {
                // Unlike LockRecord, this ignores the entity id, so it frees every record of that
                // kind that the practitioner has open.
                db.Execute("DELETE FROM record_lock WHERE lock_pracid = @pracId AND lock_entity = @entity", new { pracId, entity });
            }
        }

        #endregion

        #region Captions

        // The caption of the code in that language; null when there is none.
        public static string GetCaptionByFamilyAndCode(string lang, string family, string code)
        {
            using (var db = Connection())
            {
                // The lookup uses language, family and code together, the same triple on which
                // SaveCaption keeps one caption.
                return db.QueryFirstOrDefault<string>("SELECT capt_caption FROM caption WHERE capt_lang = @lang AND capt_family = @family AND capt_code = @code",
                    new { lang, family, code });
            }
        }

        public static List<CaptionVM> GetCaptionsByFamily(string lang, string family)
        {
            using (var db = Connection())
            {
                // Captions with an equal or null capt_order are then sorted by their text.
                return db.Query<CaptionVM>("SELECT capt_code AS Code, capt_caption AS Caption FROM caption WHERE capt_lang = @lang AND capt_family = @family " +
                    "ORDER BY capt_order, capt_caption", new { lang, family }).ToList();
            }
        }

        public static void SaveCaption(string family, string code, string lang, string caption)
        {
            using (var db = Connection())
            {
                // Upserts on (capt_family, capt_code, capt_lang), so saving again replaces the
                // text; this relies on a unique constraint over those columns.
                db.Execute("INSERT INTO caption (capt_family, capt_code, capt_lang, capt_caption) VALUES (@family, @code, @lang, @caption) " +
                    "ON CONFLICT (capt_family, capt_code, capt_lang) DO UPDATE SET capt_caption = @caption", new { family, code, lang, caption });
            }
        }

        #endregion

        #region Workshop and appointments

        public static WorkshopProject GetWorkshopProjectByID(string projectId)
        {
            using (var db = Connection())
            {
                // Null when no project has that id.
                return db.QueryFirstOrDefault<WorkshopProject>("SELECT * FROM workshopproject WHERE proj_id = @projectId", new { projectId });
            }
        }

        // The appointments of the filter's patient.
        public static List<AppointmentVM> GetAppointments(AppointmentFilter filter)
        {
            using (var db = Connection())
            {
                // The LEFT JOIN keeps appointments that have no matching practitioner, with a null
                // Prac_FullName; rows come in order of start date.
                return db.Query<AppointmentVM>(
                    "SELECT a.appo_id, a.appo_startdate, a.appo_subject, p.prac_firstname || ' ' || p.prac_lastname AS Prac_FullName " +
                    "FROM appointment a LEFT JOIN practitioner p ON p.prac_id = a.appo_practicionerid " +
                    "WHERE a.appo_patientid = @PatientId ORDER BY a.appo_startdate", new { filter.PatientId }).ToList();
            }
        }

        #endregion

        #region Reports

        // The default templates (no practitioner) other than the "-compare" ones, without their rows.
        public static List<ZalsatiaReportTemplates> GetDefaultTemplates()
        {
            using (var db = Connection())
            {
                // The NOT LIKE pattern drops every code ending in "-compare"; GetPrintingQueue
                // joins to those templates instead.
                return db.Query<ZalsatiaReportTemplates>("SELECT * FROM zalsatiareporttemplates WHERE temp_practicionerid IS NULL " +
                    "AND temp_modulcode NOT LIKE '%-compare' ORDER BY temp_name").ToList();
            }
        }

        // The practitioner's own templates, without their rows.
        public static List<ZalsatiaReportTemplates> GetCustomTemplates(string pracId)
        {
            using (var db = Connection())
            {
                // Default templates have a NULL practitioner and so never pass this equality test,
                // and neither do other practitioners' templates.
                return db.Query<ZalsatiaReportTemplates>("SELECT * FROM zalsatiareporttemplates WHERE temp_practicionerid = @pracId ORDER BY temp_name",
                    new { pracId }).ToList();
            }
        }

        // The default templates of these module codes, with their rows and contents.
        public static List<ZalsatiaReportTemplates> GetSelectedDefaultTemplates(List<string> modulCodes)
        {
            // Requiring a NULL practitioner keeps out any custom template that reuses one of the
            // module codes.
            return GetTemplatesWithRows("temp_practicionerid IS NULL AND temp_modulcode = ANY(@values)", modulCodes);
        }

        // The custom templates of these ids, with their rows and contents.
        public static List<ZalsatiaReportTemplates> GetSelectedCustomTemplates(List<string> templateIds)
        {
            // Selects by id alone, so any template with a listed id is returned, default or
            // custom.
            return GetTemplatesWithRows("temp_id = ANY(@values)", templateIds);
        }

        private static List<ZalsatiaReportTemplates> GetTemplatesWithRows(string where, List<string> values)
        {
            using (var db = Connection())
            {
                // Npgsql sends the array as a PostgreSQL array for = ANY(@values); an empty list
                // matches no template.
                List<ZalsatiaReportTemplates> templates = db.Query<ZalsatiaReportTemplates>(
                    "SELECT * FROM zalsatiareporttemplates WHERE " + where + " ORDER BY temp_name", new { values = values.ToArray() }).ToList();
                string[] templateIds = templates.Select(t => t.Temp_ID).ToArray();
                // With no templates the id array is empty and ANY matches nothing, so this query
                // and the next return empty lists rather than failing.
                List<ZalsatiaTemplateRows> rows = db.Query<ZalsatiaTemplateRows>(
                    "SELECT * FROM zalsatiatemplaterows WHERE row_templateid = ANY(@templateIds) ORDER BY row_order", new { templateIds }).ToList();
                string[] rowIds = rows.Select(r => r.Row_ID).ToArray();
                // Sorted by column index here because the Where below keeps source order, which
                // gives each row its contents in column order.
                List<ZalsatiaRowContent> contents = db.Query<ZalsatiaRowContent>(
                    "SELECT * FROM zalsatiarowcontent WHERE cont_rowid = ANY(@rowIds) ORDER BY cont_columindex", new { rowIds }).ToList();
                foreach (ZalsatiaTemplateRows row in rows)
                {
                    // Replaces the empty list each row started with; a row with no contents gets
                    // an empty list.
                    row.ZalsatiaRowContent = contents.Where(c => c.Cont_RowID == row.Row_ID).ToList();
                }
                foreach (ZalsatiaReportTemplates template in templates)
                {
                    // Where keeps the query order, so each template's rows stay in row_order.
                    template.ZalsatiaTemplateRows = rows.Where(r => r.Row_TemplateID == template.Temp_ID).ToList();
                }
                return templates;
            }
        }

        // The practitioner's letterhead block of that type, null when he has none.
        public static ZalsatiaReportTemplateStaticContent GetStaticReportContentByType(string type, string pracId)
        {
            using (var db = Connection())
            {
                // If the practitioner has several blocks of that type, an unspecified one is
                // returned.
                return db.QueryFirstOrDefault<ZalsatiaReportTemplateStaticContent>(
                    "SELECT * FROM zalsatiareporttemplatestaticcontent WHERE stco_type = @type AND stco_practicionerid = @pracId", new { type, pracId });
            }
        }

        // The comparison prints queued for the patient, with the name of their "-compare" template.
        public static List<PrintingQueueVM> GetPrintingQueue(string patientId)
        {
            using (var db = Connection())
            {
                // Each queued item takes the name of the default template whose module code is the
                // queue code plus "-compare", e.g. code "abc" joins "abc-compare". The LEFT JOIN
                // keeps items with no such template, leaving their Caption null. An item matching
                // two such templates appears twice.
                return db.Query<PrintingQueueVM>(
                    "SELECT q.prqu_code AS Code, q.prqu_id1 AS ID1, q.prqu_id2 AS ID2, t.temp_name AS Caption FROM printingqueue q " +
                    "LEFT JOIN zalsatiareporttemplates t ON t.temp_modulcode = q.prqu_code || '-compare' AND t.temp_practicionerid IS NULL " +
                    "WHERE q.prqu_patientid = @patientId ORDER BY q.prqu_code", new { patientId }).ToList();
            }
        }

        // The values of an exam, by name.
        public static Dictionary<string, string> GetExamValues(string examId)
        {
            using (var db = Connection())
            {
                // Dapper fills the tuple from the two columns by position. ToDictionary throws if
                // an exam holds the same name twice or a null name.
                return db.Query<(string Name, string Value)>("SELECT exva_name, exva_value FROM examvalue WHERE exva_examid = @examId", new { examId })
                    .ToDictionary(v => v.Name, v => v.Value);
            }
        }

        #endregion
    }
}
