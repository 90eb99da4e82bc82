/*
 * Fills the form from the fields that CardReader.Read returns, then on Valider finds the patient
 * with the card's security number or creates one from the card. The card dictionary is shared by
 * both handlers through Field, so Valider works on the last successful read. The Valider button is
 * enabled only when that read holds a non-empty security number. If the read fails, the error goes
 * to LogManager.ParseError before anything is assigned, so the previous card and text boxes stay
 * as they were.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using P7DataCenter;
using PodosatLogManager;

namespace PodosatControls.SecondaryControls
{
    /// <summary>
    /// Reads the patient card. On Valider, Tools.CurrentPatient becomes the patient of the card's
    /// security number, created from the card when there is none, and DialogResult is true.
    /// </summary>
    public partial class CardReaderWindow : Window
    {
        private Dictionary<string, string> card;

        public CardReaderWindow()
        {
            InitializeComponent();
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                card = CardReader.Read();
                tbLastName.Text = Field("LastName");
                tbFirstName.Text = Field("FirstName");
                tbBirthDate.Text = Field("BirthDate");
                tbSecurityNumber.Text = Field("SecurityNumber");
                btnValidate.IsEnabled = Field("SecurityNumber").Length > 0;
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "CardReader", true);
            }
        }

        private void btnValidate_Click(object sender, RoutedEventArgs e)
        {
            P7DataCenter.Patient patient = PodosatDataProvider.GetPatientBySecurityNumber(Field("SecurityNumber"));
            if (patient == null)
            {
                // The new patient is written as the patient screen writes one.
                patient = new P7DataCenter.Patient();
                patient.Pati_LastName = Field("LastName");
                patient.Pati_FirstName = Field("FirstName");
                // Built as first name, a space, then last name: "Jean" and "Dupont" give "Jean
                // Dupont".
                patient.Pati_FullName = patient.Pati_FirstName + " " + patient.Pati_LastName;
                DateTime birthDate;
                // Parsed only in the exact form dd/MM/yyyy, in the invariant culture, so
                // "31/12/1980" gives 31 December 1980. Any other text leaves Pati_BirthDate unset.
                if (DateTime.TryParseExact(Field("BirthDate"), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out birthDate))
                    patient.Pati_BirthDate = birthDate;
                patient.Pati_SecurityNumber = Field("SecurityNumber");
                patient.Pati_Status = "active";
                patient.Pati_CreatedDate = DateTime.Now;
                patient.Pati_CreatedBy = Tools.CurrentPrat.Prac_ID;
                patient.Pati_PracticionerID = Tools.CurrentPrat.Prac_ID;
                patient.Pati_AgencyID = Tools.CurrentPrat.Prac_AgencyID;
                patient.Pati_HeadQuarterID = Tools.CurrentPrat.Prac_HeadQuarterID;

                string result = PodosatDataProvider.SavePatient(patient, Tools.CurrentLanguage, true);
                // On a refusal the message is shown and the window stays open with CurrentPatient
                // unchanged.
                if (!result.StartsWith("success#"))
                {
                    LogManager.TorravexMessageBox(result, Tools.ProductName, true);
                    return;
                }
                // The id is the text after '#': "success#42" gives "42". The patient is then read
                // back, so CurrentPatient is the stored record.
                patient = PodosatDataProvider.GetPatientByID(result.Split('#')[1]);
            }

            Tools.CurrentPatient = patient;
            DialogResult = true;
        }

        private string Field(string name)
        {
            string value;
            // Gives "" before any read or for a missing key, so callers never get null.
            return card != null && card.TryGetValue(name, out value) ? value : "";
        }
    }
}
