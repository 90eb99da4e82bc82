/*
 * Plain data classes whose property names follow the database columns, so that Dapper in
 * PodosatDataProvider can map query rows onto them by name, ignoring case. Nullable types mark
 * columns that may hold NULL. Patient adds two computed properties. ZalsatiaReportTemplates and
 * ZalsatiaTemplateRows start with empty child lists, which only GetTemplatesWithRows fills.
 */
using System;
using System.Collections.Generic;

namespace P7DataCenter
{
    // One patient record (table patient).
    public class Patient
    {
        /// <summary>
        /// SavePatient never writes this column: on insert the database supplies it and RETURNING
        /// hands it back. GetHousehold sends "" in its place when it is null.
        /// </summary>
        public string Pati_ID { get; set; }
        /// <summary>
        /// Stored and saved as its own column; the computed FullName is built from the first and
        /// last names and does not read it.
        /// </summary>
        public string Pati_FullName { get; set; }
        public string Pati_FirstName { get; set; }
        public string Pati_LastName { get; set; }
        public string Pati_UsedName { get; set; }
        public string Pati_BirthPlace { get; set; }
        public DateTime? Pati_BirthDate { get; set; }
        public string Pati_PracticionerID { get; set; }
        public string Pati_Gender { get; set; }
        public string Pati_Title { get; set; }
        public string Pati_CountryCode { get; set; }
        public string Pati_Address { get; set; }
        public string Pati_PostCode { get; set; }
        public string Pati_CityID { get; set; }
        public string Pati_PhoneNumber { get; set; }
        public string Pati_MobileNumber { get; set; }
        public string Pati_OfficeNumber { get; set; }
        public decimal? Pati_Height { get; set; }
        public decimal? Pati_Weight { get; set; }
        /// <summary>
        /// ShoeSize reads this value and gives 0 when it is null.
        /// </summary>
        public decimal? Pati_FootSize { get; set; }
        public string Pati_MailAddress { get; set; }
        public string Pati_FirstNameIfDiff { get; set; }
        public string Pati_LastNameIfDiff { get; set; }
        public string Pati_SecurityNumber { get; set; }
        public string Pati_Various1 { get; set; }
        public string Pati_Various2 { get; set; }
        public string Pati_Various3 { get; set; }
        public string Pati_Various4 { get; set; }
        public string Pati_Profession { get; set; }
        public string Pati_Sport1 { get; set; }
        public string Pati_Sport2 { get; set; }
        public string Pati_Remark { get; set; }
        public string Pati_Status { get; set; }
        public string Pati_Reason { get; set; }
        public string Pati_IMC { get; set; }
        public string Pati_FamilialCadre { get; set; }
        public string Pati_LifeLine { get; set; }
        public DateTime? Pati_CreatedDate { get; set; }
        /// <summary>
        /// UpdatePatientRemark stamps this and Pati_UpdatedBy itself. SavePatient writes whatever
        /// values the object holds here and in the creation fields, without setting them.
        /// </summary>
        public DateTime? Pati_UpdatedDate { get; set; }
        public string Pati_CreatedBy { get; set; }
        public string Pati_UpdatedBy { get; set; }
        public string Pati_AgencyID { get; set; }
        public string Pati_HeadQuarterID { get; set; }
        public DateTime? Pati_SentToFreeStep { get; set; }
        public DateTime? Pati_SentToSigmaRS { get; set; }

        // First name and last name, as the screens show the patient.
        public string FullName => (Pati_FirstName + " " + Pati_LastName).Trim();

        // The patient's shoe size (the foot size of the record).
        public decimal ShoeSize => Pati_FootSize ?? 0;
    }

    // One insole associated with a patient (table patient_template); Pate_Default marks the main row.
    public class Patient_Template
    {
        public string Pate_PatientID { get; set; }
        public string Pate_TemplateID { get; set; }
        /// <summary>
        /// A byte holds sizes from 0 to 255; ResetAssociatedTemplates widens it to short? when
        /// writing it.
        /// </summary>
        public byte? Pate_ShoeSize { get; set; }
        public bool? Pate_Default { get; set; }
    }

    // The rights of one field (control name or section key) for a profile.
    public class ProfilFieldConfiguration
    {
        /// <summary>
        /// The key of the right within a profile: SaveProfilRight upserts on profile id plus this
        /// name, so there is one row per field and profile.
        /// </summary>
        public string Conf_FieldName { get; set; }
        /// <summary>
        /// All three flags are nullable and are written as they are, so a right can be unset as
        /// well as granted or denied.
        /// </summary>
        public bool? Conf_View { get; set; }
        public bool? Conf_Edit { get; set; }
        public bool? Conf_Required { get; set; }
    }

    // A named setting of a profile.
    public class Parameter
    {
        /// <summary>
        /// Only the value is mapped. GetParameterByProfil finds the row by profile and name, and
        /// Dapper ignores its other columns.
        /// </summary>
        public string Param_Value { get; set; }
    }

    /// <summary>
    /// A pathology of table pathology; patients are linked to it by its id through table
    /// patient_pathology.
    /// </summary>
    public class Pathology
    {
        public string Path_ID { get; set; }
        public string Path_Name { get; set; }
    }

    // A reminder about a patient.
    public class Reminder
    {
        /// <summary>
        /// Null for a reminder not yet saved. AssociateReminders then has the database generate a
        /// UUID text for it.
        /// </summary>
        public string Remi_ID { get; set; }
        public DateTime? Remi_Date { get; set; }
        public string Remi_Text { get; set; }
        /// <summary>
        /// AssociateReminders keeps this author when it is set and otherwise writes the
        /// practitioner passed to it.
        /// </summary>
        public string Remi_CreatedBy { get; set; }
    }

    /// <summary>
    /// A city of table city; CreateCity fills City_ID with the id that the insert returns.
    /// </summary>
    public class City
    {
        public string City_ID { get; set; }
        public string City_PostCode { get; set; }
        public string City_Name { get; set; }
        public string City_CountryCode { get; set; }
    }

    // A prescriber (doctor, physiotherapist...) as the medical team lists him.
    public class VPrescriber
    {
        /// <summary>
        /// AssociatePrescribers compares this id with mainDoctorId to set the main-doctor flag of
        /// each row.
        /// </summary>
        public string Pres_ID { get; set; }
        public string Pres_FullName { get; set; }
        public string Pres_TypeCode { get; set; }
    }

    /// <summary>
    /// Only these practitioner columns are mapped; the first and last names that other queries
    /// concatenate have no properties here.
    /// </summary>
    public class Practitioner
    {
        public string Prac_ID { get; set; }
        public string Prac_AgencyID { get; set; }
        public string Prac_HeadQuarterID { get; set; }
        public string Prac_Country { get; set; }
        public string Prac_ProfilID { get; set; }
        public string Prac_Language { get; set; }
    }

    /// <summary>
    /// Maps only an appointment's id and start; the appointment lists are read as AppointmentVM
    /// instead.
    /// </summary>
    public class Appointment
    {
        public string Appo_ID { get; set; }
        public DateTime? Appo_StartDate { get; set; }
    }

    // An insole project of the workshop.
    public class WorkshopProject
    {
        public string Proj_ID { get; set; }
        public string Proj_PatientID { get; set; }
        public string Proj_Type { get; set; }
        public decimal? Proj_TemplateThickness { get; set; }
    }

    // A report template, with its layout rows.
    public class ZalsatiaReportTemplates
    {
        /// <summary>
        /// ContentList uses Temp_ModulCode as the item value and CustomReportTemplates uses this
        /// id. These match what GetSelectedDefaultTemplates and GetSelectedCustomTemplates take.
        /// </summary>
        public string Temp_ID { get; set; }
        public string Temp_Name { get; set; }
        /// <summary>
        /// A code ending in "-compare" marks a comparison template: GetDefaultTemplates leaves
        /// those out, and GetPrintingQueue joins to them.
        /// </summary>
        public string Temp_ModulCode { get; set; }
        public bool? Temp_HasHeader { get; set; }
        public bool? Temp_HasFooter { get; set; }
        /// <summary>
        /// Starts empty so that it is never null; the plain template lists leave it empty, and
        /// GetTemplatesWithRows replaces it.
        /// </summary>
        public List<ZalsatiaTemplateRows> ZalsatiaTemplateRows { get; set; } = new List<ZalsatiaTemplateRows>();
    }

    // One row (1 to 3 columns) of a report template.
    public class ZalsatiaTemplateRows
    {
        public string Row_ID { get; set; }
        public string Row_TemplateID { get; set; }
        /// <summary>
        /// Rows are read sorted by this value, so it sets their order within a template.
        /// </summary>
        public int Row_Order { get; set; }
        public int Row_ColumnCount { get; set; }
        /// <summary>
        /// Starts empty and is replaced for each row by GetTemplatesWithRows with that row's
        /// contents.
        /// </summary>
        public List<ZalsatiaRowContent> ZalsatiaRowContent { get; set; } = new List<ZalsatiaRowContent>();
    }

    // The HTML content of one column of a template row.
    public class ZalsatiaRowContent
    {
        public string Cont_RowID { get; set; }
        /// <summary>
        /// Contents are read sorted by this index, so each row's list comes in column order.
        /// </summary>
        public int Cont_ColumIndex { get; set; }
        public string Cont_Content { get; set; }
    }

    // A letterhead block (header-left, footer-entire-line...) of a practitioner.
    public class ZalsatiaReportTemplateStaticContent
    {
        /// <summary>
        /// Only the content column is mapped; the type and practitioner serve only as the lookup
        /// key in GetStaticReportContentByType.
        /// </summary>
        public string Stco_Content { get; set; }
    }
}
