using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms.Integration;
using BelleBex;
using CallaTia.BelteTor;
using CallaTia.ExportPart;
using LanbeTo.ClientPart;
using NorbeTro.PatientTab;
using P7DataCenter;
using P7DataCenter.CustomClasses;
using P7DataCenter.Filters;
using PodosatControls;
using ValteTo;

namespace Examples
{
    // One short example per control made for the host program. The first command-line argument
    // picks it: Examples.exe ReportingMainPage | ucDraw | ucMain | ucDivers | GCodeGenerator | STLExporter | Printer3D
    public static class Program
    {
        // Ids of seed rows of P7DataCenter/schema.sql.
        const string PractitionerID = "prac1";
        const string PatientID = "pati1";
        const string ProjectID = "proj1";

        [STAThread]
        public static void Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "ReportingMainPage":
                    SetSession();
                    Show("Compte rendu", new ReportingMainPage("", "", ""));
                    break;
                case "ucDraw":
                    SetSession();
                    ShowDraw();
                    break;
                case "ucMain":
                    SetSession();
                    Show("Historique des rendez-vous", new ucMain());
                    break;
                case "ucDivers":
                    SetSession();
                    Show("Divers", new ucDivers());
                    break;
                case "GCodeGenerator":
                    // The program that shows the Eyeshot screens unlocks Eyeshot first, as CallaTia's App does.
                    devDept.LicenseManager.Unlock("YOUR-EYESHOT-LICENSE-KEY");
                    SetAppointment();
                    Show("Génération du G-code", new GCodeGenerator(ProjectID));
                    break;
                case "STLExporter":
                    devDept.LicenseManager.Unlock("YOUR-EYESHOT-LICENSE-KEY");
                    SetAppointment();
                    Show("Export STL", new STLExporter(ProjectID));
                    break;
                case "Printer3D":
                    Show("Impression 3D", new Printer3D());
                    break;
                default:
                    MessageBox.Show("Exemples : ReportingMainPage, ucDraw, ucMain, ucDivers, GCodeGenerator, STLExporter, Printer3D", "Exemples");
                    break;
            }
        }

        // The session state the controls read, as the host program sets it: the seed rows of
        // P7DataCenter/schema.sql.
        static void SetSession()
        {
            Tools.CurrentPrat = PodosatDataProvider.GetPractitionerByID(PractitionerID);
            Tools.CurrentPatient = PodosatDataProvider.GetPatientByID(PatientID);
            SetAppointment();
        }

        // All that the export screens read: the language and the appointment.
        static void SetAppointment()
        {
            Tools.CurrentLanguage = PodosatDataProvider.GetPractitionerByID(PractitionerID).Prac_Language;
            AppointmentVM appointment = PodosatDataProvider.GetAppointments(new AppointmentFilter() { PatientId = PatientID }).First();
            Tools.CurrentAppointment = new Appointment
            {
                Appo_ID = appointment.Appo_ID,
                Appo_StartDate = appointment.Appo_StartDate
            };
        }

        static void Show(string title, UIElement control)
        {
            new Application().Run(new Window() { Title = title, Content = control, Width = 1200, Height = 800 });
        }

        // ucDraw is hosted by a Windows Forms form through ElementHost, then loads the drawing
        // Default.xml of a folder the user picks, over the exam image the user picks.
        static void ShowDraw()
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog() { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp" };
            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            ucDraw draw = new ucDraw("fr-FR", Tools.CurrentPatient.FullName);
            ElementHost host = new ElementHost() { Dock = System.Windows.Forms.DockStyle.Fill, Child = draw };
            draw.CurrentHost = host;
            System.Windows.Forms.Form form = new System.Windows.Forms.Form() { Text = "Dessin", Width = 1200, Height = 800 };
            form.Controls.Add(host);
            form.Load += (s, e) => draw.LoadDefaultImage(ofd.FileName, Path.Combine(fbd.SelectedPath, "Default.xml"), Tools.CurrentAppointment.Appo_ID);
            System.Windows.Forms.Application.Run(form);
        }
    }
}
