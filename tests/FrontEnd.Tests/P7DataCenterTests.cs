/*
 * Integration tests that run PodosatDataProvider against a real PostgreSQL database.
 * P7DataCenterRows gives each test short random ids and a new connection for each use, and keeps a
 * list of rows to delete. A test registers a key with Written before or while it creates the rows,
 * and Dispose deletes them; xUnit calls Dispose after each test, also when the test fails.
 * P7DataCenterTests then saves and reads patients, templates, locks, cities, captions,
 * appointments, prescribers, reminders, households and report templates, and asserts the values
 * that come back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Dapper;
using Npgsql;
using P7DataCenter;
using P7DataCenter.Filters;
using P7DataCenter.Models;
using Xunit;

namespace FrontEnd.Tests
{
    // Tests against the local PostgreSQL database made from P7DataCenter/schema.sql (connection string "P7DataCenter"
    // in App.config). Each test writes its own rows, and they are deleted when it ends, also when an assert fails.
    public abstract class P7DataCenterRows : IDisposable
    {
        /// <summary>
        /// Table, column and key of each row to delete; a key registered twice is deleted twice,
        /// and the second delete matches no row.
        /// </summary>
        private readonly List<Tuple<string, string, string>> written = new List<Tuple<string, string, string>>();

        /// <summary>
        /// The "N" format gives 32 hex characters without dashes, cut to the first 10, so ids stay
        /// short and are unlikely to collide between tests.
        /// </summary>
        protected static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// A new connection each call, from the "P7DataCenter" connection string; Dapper opens a
        /// closed connection around each Execute, so callers only dispose it.
        /// </summary>
        protected static NpgsqlConnection Connection() =>
            new NpgsqlConnection(ConfigurationManager.ConnectionStrings["P7DataCenter"].ConnectionString);

        // Deletes the rows of the table whose column holds the key at the end of the test; returns the key.
        protected string Written(string table, string column, string key)
        {
            // Only records the key; nothing is deleted until Dispose, so a key can be registered
            // before its rows exist, as the tests do with ids they insert later.
            written.Add(Tuple.Create(table, column, key));
            return key;
        }

        public void Dispose()
        {
            // Deletes in registration order on one connection; table and column names are
            // concatenated into the SQL, so they come only from the test code, while the key is
            // passed as a parameter. If one delete throws, the later rows are left.
            using (var db = Connection())
                foreach (var row in written)
                    db.Execute("DELETE FROM " + row.Item1 + " WHERE " + row.Item2 + " = @key", new { key = row.Item3 });
        }
    }

    // PodosatDataProvider, and the jobs of 004 and 005 that go through it.
    public class P7DataCenterTests : P7DataCenterRows
    {

        /// <summary>
        /// The last name is given so each patient differs; the other fields are the ones the save
        /// and read tests compare.
        /// </summary>
        private static Patient NewPatient(string lastName) => new Patient
        {
            Pati_FirstName = "JEAN",
            Pati_LastName = lastName,
            Pati_FullName = "JEAN " + lastName,
            Pati_BirthDate = new DateTime(1980, 5, 1),
            Pati_FootSize = 42,
            Pati_Height = 180.5m,
            Pati_CreatedDate = DateTime.Now
        };

        [Fact]
        public void SavePatient_InsertsThenUpdates()
        {
            Patient p = NewPatient("DURAND" + NewId());
            // With true the call is expected to return "success#" followed by the new id, which is
            // registered for deletion; without it, as below, the same call returns just "success".
            string result = PodosatDataProvider.SavePatient(p, "fr", true);
            Assert.StartsWith("success#", result);
            p.Pati_ID = Written("patient", "pati_id", result.Split('#')[1]);

            Patient read = PodosatDataProvider.GetPatientByID(p.Pati_ID);
            Assert.Equal("JEAN " + p.Pati_LastName, read.Pati_FullName);
            // Foot size and height come back as the decimals 42 and 180.5, so they round-trip
            // without loss.
            Assert.Equal(42m, read.Pati_FootSize);
            Assert.Equal(180.5m, read.Pati_Height);

            p.Pati_Remark = "Diabétique";
            Assert.Equal("success", PodosatDataProvider.SavePatient(p, "fr"));
            Assert.Equal("Diabétique", PodosatDataProvider.GetPatientByID(p.Pati_ID).Pati_Remark);

            // UpdatePatientRemark replaces the remark that the full save wrote just before.
            PodosatDataProvider.UpdatePatientRemark(p.Pati_ID, "Suivi", "prac1");
            Assert.Equal("Suivi", PodosatDataProvider.GetPatientByID(p.Pati_ID).Pati_Remark);
        }

        [Fact]
        public void SavePatient_ReturnsTheErrorText()
        {
            // PostgreSQL refuses the NUL character in a text: the error text comes back instead of "success".
            string result = PodosatDataProvider.SavePatient(NewPatient("BAD\0NAME"), "fr", true);
            // Only checks that some text other than success comes back, not its wording.
            Assert.False(string.IsNullOrEmpty(result));
            Assert.DoesNotContain("success", result);
        }

        [Fact]
        public void ResetAssociatedTemplates_ReplacesThePatientsRows()
        {
            // The patient id is registered against patient_template, so all its template rows are
            // deleted whatever ids they get.
            string patientId = Written("patient_template", "pate_patientid", NewId());
            PodosatDataProvider.ResetAssociatedTemplates(new List<Patient_Template>
            {
                new Patient_Template { Pate_PatientID = patientId, Pate_TemplateID = "sport", Pate_ShoeSize = 41, Pate_Default = true },
                new Patient_Template { Pate_PatientID = patientId, Pate_TemplateID = "city", Pate_ShoeSize = 40 }
            }, patientId);
            // The second reset must drop "sport" and replace "city", leaving only this list's rows
            // in its order, with the new shoe size and default flag.
            PodosatDataProvider.ResetAssociatedTemplates(new List<Patient_Template>
            {
                new Patient_Template { Pate_PatientID = patientId, Pate_TemplateID = "city", Pate_ShoeSize = 43, Pate_Default = true },
                new Patient_Template { Pate_PatientID = patientId, Pate_TemplateID = "none", Pate_ShoeSize = 27 }
            }, patientId);

            List<Patient_Template> rows = PodosatDataProvider.GetAssociatedTemplates(patientId);
            Assert.Equal(new[] { "city", "none" }, rows.Select(r => r.Pate_TemplateID));
            // Shoe sizes are nullable bytes, so the expected array is byte? as well.
            Assert.Equal(new byte?[] { 43, 27 }, rows.Select(r => r.Pate_ShoeSize));
            Assert.True(rows[0].Pate_Default);
        }

        [Fact]
        public void Lock_HeldByAnotherPractitioner_UntilCleared()
        {
            // Only the holder's lock rows are registered; other never writes a lock.
            string holder = Written("record_lock", "lock_pracid", NewId()), other = NewId(), appointmentId = NewId();
            PodosatDataProvider.LockRecord(holder, "consultation", appointmentId);

            // Another practitioner gets a French text about who opened the record, while the
            // holder gets null or empty for the same record.
            string text = PodosatDataProvider.LockedBy(other, "consultation", appointmentId, "fr");
            Assert.StartsWith("Dossier ouvert par", text);
            Assert.True(string.IsNullOrEmpty(PodosatDataProvider.LockedBy(holder, "consultation", appointmentId, "fr")));

            // Clearing by entity name removes the holder's consultation locks, so the other
            // practitioner is no longer blocked.
            PodosatDataProvider.ClearLockRecordsByEntityName(holder, "consultation");
            Assert.True(string.IsNullOrEmpty(PodosatDataProvider.LockedBy(other, "consultation", appointmentId, "fr")));
        }

        [Fact]
        public void Cities_ByPostCodeAndByName()
        {
            City city = new City { City_PostCode = NewId(), City_Name = "Testville" + NewId(), City_CountryCode = "FR" };
            PodosatDataProvider.CreateCity(city);
            // City_ID is read after CreateCity, so the row is registered only then.
            Written("city", "city_id", city.City_ID);

            // The random postcode makes exactly one match; the item combines postcode and name as
            // "postcode name".
            var item = Assert.Single(PodosatDataProvider.GetCitiesByPostcode(city.City_PostCode));
            Assert.Equal(city.City_ID, item.Value);
            Assert.Equal(city.City_Name, item.Display);
            Assert.Equal(city.City_PostCode + " " + city.City_Name, item.CombinedValue);
            Assert.Equal(city.City_PostCode, item.Tag);

            // The name is searched in lower case and still found, so the expected match ignores
            // case.
            var byName = Assert.Single(PodosatDataProvider.GetCitiesByName(city.City_Name.ToLower()));
            Assert.Equal(city.City_ID, byName.Value);
        }

        [Fact]
        public void Captions_InTheLanguageAsked()
        {
            string family = Written("caption", "capt_family", "test" + NewId());
            // Saving the same family, code and language again replaces the text: Salut becomes
            // Bonjour, while the en caption stays separate.
            PodosatDataProvider.SaveCaption(family, "hello", "fr", "Salut");
            PodosatDataProvider.SaveCaption(family, "hello", "fr", "Bonjour");
            PodosatDataProvider.SaveCaption(family, "hello", "en", "Hello");

            Assert.Equal("Bonjour", PodosatDataProvider.GetCaptionByFamilyAndCode("fr", family, "hello"));
            Assert.Equal("Hello", PodosatDataProvider.GetCaptionByFamilyAndCode("en", family, "hello"));
            Assert.Equal("Hello", Assert.Single(PodosatDataProvider.GetCaptionsByFamily("en", family)).Caption);
        }

        // 004: the appointment history of a patient.
        [Fact]
        public void Appointments_OnlyThePatientsWithTheirPractitioner()
        {
            // Both patient ids are registered against appointment, so all three rows inserted
            // below are deleted at the end.
            string patientId = Written("appointment", "appo_patientid", NewId()), otherId = Written("appointment", "appo_patientid", NewId());
            // The 'a' row is dated earlier but inserted second; the expected order a, b shows the
            // result sorted by start date, and the other patient's row left out.
            using (var db = Connection())
                db.Execute("INSERT INTO appointment (appo_id, appo_patientid, appo_practicionerid, appo_startdate) VALUES " +
                    "(@patientId || 'b', @patientId, 'prac1', '2024-03-01'), (@patientId || 'a', @patientId, 'prac1', '2024-02-01'), " +
                    "(@otherId, @otherId, 'prac1', '2024-01-01')", new { patientId, otherId });

            var appointments = PodosatDataProvider.GetAppointments(new AppointmentFilter() { PatientId = patientId });
            Assert.Equal(new[] { patientId + "a", patientId + "b" }, appointments.Select(a => a.Appo_ID));
            // prac1 is not written by this test; its name Marie DUPONT must already be in the
            // database.
            Assert.All(appointments, a => Assert.Equal("Marie DUPONT", a.Prac_FullName));
        }

        // 005: what PatientEdit's save writes beside the patient, and the household its tab shows.
        [Fact]
        public void PatientSave_MedicalTeamRemindersAndHousehold()
        {
            // One id is registered for both reminder and patient_prescriber rows, since the inner
            // Written returns the key it was given.
            string patientId = Written("patient_prescriber", "papr_patientid", Written("reminder", "remi_patientid", NewId()));
            // The null entry must be skipped, and "pres1" as the last argument marks the main
            // doctor.
            PodosatDataProvider.AssociatePrescribers(patientId, new List<VPrescriber>
            {
                null, new VPrescriber { Pres_ID = "pres1", Pres_TypeCode = "doctor" }, new VPrescriber { Pres_ID = "pres2", Pres_TypeCode = "kine" }
            }, "pres1");
            List<MedicalTeamVM> team = PodosatDataProvider.GetMedicalTeamOfPatient(patientId, "fr");
            // Sorted here because the order of the team is not asserted.
            Assert.Equal(new[] { "pres1", "pres2" }, team.Select(t => t.PrescriptorID).OrderBy(id => id));
            Assert.Equal("pres1", team.Single(t => t.MainDoctor).PrescriptorID);

            PodosatDataProvider.AssociateReminders(patientId, new List<Reminder> { new Reminder { Remi_Date = new DateTime(2025, 1, 6), Remi_Text = "Contrôle" } }, "prac1");
            Reminder saved = Assert.Single(PodosatDataProvider.GetRemindersOfPatient(patientId));
            saved.Remi_Text = "Contrôle annuel";
            // The saved reminder keeps its Remi_ID, so it is expected to be updated rather than
            // duplicated, and the new one without an id is added: two rows, with the edited
            // January one first.
            PodosatDataProvider.AssociateReminders(patientId, new List<Reminder> { saved, new Reminder { Remi_Date = new DateTime(2025, 6, 2) } }, "prac1");
            List<Reminder> reminders = PodosatDataProvider.GetRemindersOfPatient(patientId);
            Assert.Equal(2, reminders.Count);
            Assert.Equal(saved.Remi_ID, reminders[0].Remi_ID);
            Assert.Equal("Contrôle annuel", reminders[0].Remi_Text);

            // Two patients without an address are no household; at the same address they are.
            Patient first = NewPatient("DURAND" + NewId()), second = NewPatient("DURAND" + NewId());
            foreach (Patient p in new[] { first, second })
            {
                // The same postcode with an empty address must not make a household.
                p.Pati_Address = "";
                p.Pati_PostCode = "75001";
                // The id after "success#" is taken and registered in one step.
                p.Pati_ID = Written("patient", "pati_id", PodosatDataProvider.SavePatient(p, "fr", true).Split('#')[1]);
            }
            Assert.Empty(PodosatDataProvider.GetHousehold(first));
            // Only second is saved again, so first's stored address stays empty while the object
            // passed carries the new one; the single result must be second, never first itself.
            second.Pati_Address = first.Pati_Address = "3 rue des Lilas " + NewId();
            PodosatDataProvider.SavePatient(second, "fr");
            Assert.Equal(second.Pati_ID, Assert.Single(PodosatDataProvider.GetHousehold(first)).Pati_ID);
        }

        [Fact]
        public void Practitioners_StartWithNone()
        {
            // The list starts with an entry valued "none", shown as "None" in English, before any
            // practitioner of the agency.
            var list = PodosatDataProvider.GetPractitioners("agency1", "en");
            Assert.Equal("none", list[0].Value);
            Assert.Equal("None", list[0].Display);
        }

        [Fact]
        public void SelectedTemplates_WithTheirRowsInOrder()
        {
            // Only the asked module codes come back; sorted because their order is not asserted.
            List<ZalsatiaReportTemplates> templates = PodosatDataProvider.GetSelectedDefaultTemplates(new List<string> { "sf12", "lefs-compare" });
            Assert.Equal(new[] { "lefs-compare", "sf12" }, templates.Select(t => t.Temp_ModulCode).OrderBy(c => c));

            ZalsatiaReportTemplates sf12 = templates.Single(t => t.Temp_ModulCode == "sf12");
            // Rows come in Row_Order from 0, and each row's content list holds HTML fragments in
            // order.
            Assert.Equal(new[] { 0, 1 }, sf12.ZalsatiaTemplateRows.Select(r => r.Row_Order));
            Assert.Equal(new[] { "<p>Questionnaire SF-12</p>", "<p>Date</p>" }, sf12.ZalsatiaTemplateRows[0].ZalsatiaRowContent.Select(c => c.Cont_Content));

            // A fresh random id matches nothing, and the expected result is null rather than empty
            // content.
            Assert.Null(PodosatDataProvider.GetStaticReportContentByType("header-left", NewId()));
        }
    }
}
