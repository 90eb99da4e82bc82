using System;
using System.Collections.Generic;
using System.Linq;
using P7DataCenter;
using Xunit;

namespace FrontEnd.Tests
{
    // PodosatDataProvider against the local PostgreSQL database made from P7DataCenter/schema.sql
    // (connection string "P7DataCenter" in App.config). Each test writes its own rows.
    public class P7DataCenterTests
    {
        private static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 10);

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
            string result = PodosatDataProvider.SavePatient(p, "fr", true);
            Assert.StartsWith("success#", result);
            p.Pati_ID = result.Split('#')[1];

            Patient read = PodosatDataProvider.GetPatientByID(p.Pati_ID);
            Assert.Equal("JEAN " + p.Pati_LastName, read.FullName);
            Assert.Equal(42m, read.ShoeSize);
            Assert.Equal(180.5m, read.Pati_Height);

            p.Pati_Remark = "Diabétique";
            Assert.Equal("success", PodosatDataProvider.SavePatient(p, "fr"));
            Assert.Equal("Diabétique", PodosatDataProvider.GetPatientByID(p.Pati_ID).Pati_Remark);

            PodosatDataProvider.UpdatePatientRemark(p.Pati_ID, "Suivi", "prac1");
            Assert.Equal("Suivi", PodosatDataProvider.GetPatientByID(p.Pati_ID).Pati_Remark);
        }

        [Fact]
        public void SavePatient_ReturnsTheErrorText()
        {
            // PostgreSQL refuses the NUL character in a text: the error text comes back instead of "success".
            string result = PodosatDataProvider.SavePatient(NewPatient("BAD\0NAME"), "fr", true);
            Assert.False(string.IsNullOrEmpty(result));
            Assert.DoesNotContain("success", result);
        }

        [Fact]
        public void ResetAssociatedTemplates_ReplacesThePatientsRows()
        {
            string patientId = NewId();
            PodosatDataProvider.ResetAssociatedTemplates(new List<Patient_Template>
            {
                new Patient_Template { Pate_PatientID = patientId, Pate_TemplateID = "sport", Pate_ShoeSize = 41, Pate_Default = true },
                new Patient_Template { Pate_PatientID = patientId, Pate_TemplateID = "city", Pate_ShoeSize = 40 }
            }, patientId);
            PodosatDataProvider.ResetAssociatedTemplates(new List<Patient_Template>
            {
                new Patient_Template { Pate_PatientID = patientId, Pate_TemplateID = "city", Pate_ShoeSize = 43, Pate_Default = true },
                new Patient_Template { Pate_PatientID = patientId, Pate_TemplateID = "none", Pate_ShoeSize = 27 }
            }, patientId);

            List<Patient_Template> rows = PodosatDataProvider.GetAssociatedTemplates(patientId);
            Assert.Equal(new[] { "city", "none" }, rows.Select(r => r.Pate_TemplateID));
            Assert.Equal(new byte?[] { 43, 27 }, rows.Select(r => r.Pate_ShoeSize));
            Assert.True(rows[0].Pate_Default);
        }

        [Fact]
        public void Lock_HeldByAnotherPractitioner_UntilCleared()
        {
            string holder = NewId(), other = NewId(), appointmentId = NewId();
            PodosatDataProvider.LockRecord(holder, "consultation", appointmentId);

            string text = PodosatDataProvider.LockedBy(other, "consultation", appointmentId, "fr");
            Assert.StartsWith("Dossier ouvert par", text);
            Assert.True(string.IsNullOrEmpty(PodosatDataProvider.LockedBy(holder, "consultation", appointmentId, "fr")));

            PodosatDataProvider.ClearLockRecordsByEntityName(holder, "consultation");
            Assert.True(string.IsNullOrEmpty(PodosatDataProvider.LockedBy(other, "consultation", appointmentId, "fr")));
        }

        [Fact]
        public void Cities_ByPostCodeAndByName()
        {
            City city = new City { City_PostCode = NewId(), City_Name = "Testville" + NewId(), City_CountryCode = "FR" };
            PodosatDataProvider.CreateCity(city);

            var item = Assert.Single(PodosatDataProvider.GetCitiesByPostcode(city.City_PostCode));
            Assert.Equal(city.City_ID, item.Value);
            Assert.Equal(city.City_Name, item.Display);
            Assert.Equal(city.City_PostCode + " " + city.City_Name, item.CombinedValue);
            Assert.Equal(city.City_PostCode, item.Tag);

            var byName = Assert.Single(PodosatDataProvider.GetCitiesByName(city.City_Name.ToLower().Substring(0, 12)));
            Assert.Equal(city.City_ID, byName.Value);
        }

        [Fact]
        public void Captions_InTheLanguageAsked()
        {
            string family = "test" + NewId();
            PodosatDataProvider.SaveCaption(family, "hello", "fr", "Salut");
            PodosatDataProvider.SaveCaption(family, "hello", "fr", "Bonjour");
            PodosatDataProvider.SaveCaption(family, "hello", "en", "Hello");

            Assert.Equal("Bonjour", PodosatDataProvider.GetCaptionByFamilyAndCode("fr", family, "hello"));
            Assert.Equal("Hello", PodosatDataProvider.GetCaptionByFamilyAndCode("en", family, "hello"));
            Assert.Equal("Hello", Assert.Single(PodosatDataProvider.GetCaptionsByFamily("en", family)).Caption);
        }

        [Fact]
        public void Practitioners_StartWithNone()
        {
            var list = PodosatDataProvider.GetPractitioners("agency1", "en");
            Assert.Equal("none", list[0].Value);
            Assert.Equal("None", list[0].Display);
        }

        [Fact]
        public void SelectedTemplates_WithTheirRowsInOrder()
        {
            List<ZalsatiaReportTemplates> templates = PodosatDataProvider.GetSelectedDefaultTemplates(new List<string> { "sf12", "lefs-compare" });
            Assert.Equal(new[] { "lefs-compare", "sf12" }, templates.Select(t => t.Temp_ModulCode).OrderBy(c => c));

            ZalsatiaReportTemplates sf12 = templates.Single(t => t.Temp_ModulCode == "sf12");
            Assert.Equal(new[] { 0, 1 }, sf12.ZalsatiaTemplateRows.Select(r => r.Row_Order));
            Assert.Equal(new[] { "<p>Questionnaire SF-12</p>", "<p>Date</p>" }, sf12.ZalsatiaTemplateRows[0].ZalsatiaRowContent.Select(c => c.Cont_Content));

            Assert.Null(PodosatDataProvider.GetStaticReportContentByType("header-left", NewId()));
        }
    }
}
