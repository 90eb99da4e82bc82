/*
 * Shows and edits a patient's miscellaneous data: height and weight with a derived body-mass
 * index, shoe size with associated templates, lifestyle and status lists, four free text fields, a
 * remark and a reminders subcontrol. On load it reloads the patient, fills the lists, sets each
 * control's value while its change handler is off, then attaches the handlers. Each handler writes
 * its value into the shared CurrentPatient and saves the whole patient at once. Templates are
 * saved as one rebuilt list that replaces the stored set. A lock held on the consultation turns
 * the controls read-only.
 */
using P7DataCenter;
using PodosatControls;
using PodosatControls.SecondaryControls.Patient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorbeTro.PatientTab
{
    /// <summary>
    /// Interaction logic for ucDivers.xaml
    /// </summary>
    public partial class ucDivers : UserControl
    {
        /// <summary>
        /// Copy reloaded from the data provider on each load; every handler edits and saves this
        /// same object, so each save also carries every field changed before it.
        /// Tools.CurrentPatient is used only for its ID and as a shoe size fallback.
        /// </summary>
        Patient CurrentPatient;
        private bool initialised = false;
        public ucDivers()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-empty name means the consultation is locked; the same value is handed to the
            // reminders control below so it can apply the lock itself.
            string lockedBy = P7DataCenter.PodosatDataProvider.LockedBy(Tools.CurrentPrat.Prac_ID, "consultation", Tools.CurrentAppointment.Appo_ID, Tools.CurrentLanguage);
            if (!String.IsNullOrEmpty(lockedBy))
                MakeReadonly();
            CurrentPatient = P7DataCenter.PodosatDataProvider.GetPatientByID(Tools.CurrentPatient.Pati_ID);
            MultiLanguageHelper.InitialiseUserInterface(Layoutroot, "Divers");          
            //Detach eventhandler
            nuHeight1.ValueChanged -= new PodosatNumericUpDown.ValueChangedEventHandler(nuHeight1_ValueChanged);
            nuWeight1.ValueChanged -= new PodosatNumericUpDown.ValueChangedEventHandler(nuWeight1_ValueChanged);
            txtIMC.TextChanged -= new TextChangedEventHandler(txtIMC_TextChanged);
            cmbAssociatedTemplate.SelectionChanged -= new SelectionChangedEventHandler(cmbAssociatedTemplate_SelectionChanged);
            nuShoeSize.ValueChanged -= new PodosatNumericUpDown.ValueChangedEventHandler(nuShoeSize_ValueChanged);
            // The lists are filled before the patient's values are selected further down, since
            // SelectedValue can only pick an item that is already present.
            MultiLanguageHelper.FillCombobox(cmbPatientStatus, "Pati_Status", "", true, false);
            MultiLanguageHelper.FillCombobox(cmbReason, "Pati_Reason", "", true, false);
            MultiLanguageHelper.FillCombobox(cmbAssociatedTemplate, "Template", "", true, false);
            MultiLanguageHelper.FillCombobox(cmbProfession, "Pati_Profession", "", true, false);
            MultiLanguageHelper.FillCombobox(cmbSport1, "Pati_Sport", "", true, false);
            MultiLanguageHelper.FillCombobox(cmbSport2, "Pati_Sport", "", true, false);
            // A fresh reminders control is built for each load, and any earlier one is removed
            // first so only one stays in the grid.
            ucPatientReminders ucReminders = new ucPatientReminders(Tools.CurrentPatient.Pati_ID);
            ucReminders.LockedBy = lockedBy;
            foreach (ucPatientReminders old in grdReminder.Children.OfType<ucPatientReminders>().ToList())
                grdReminder.Children.Remove(old);
            grdReminder.Children.Add(ucReminders);
            txtRemark.Text = CurrentPatient.Pati_Remark;
            // Attached only after the text is set, so showing the stored remark does not write it
            // back.
            txtRemark.TextChanged += new TextChangedEventHandler(TxtRemark_TextChanged);
            List<Patient_Template> listTemplates = PodosatDataProvider.GetAssociatedTemplates(CurrentPatient.Pati_ID);
            // The row flagged as default drives the main template list and shoe size; without one,
            // the shoe size comes from the global current patient instead.
            Patient_Template def = listTemplates.FirstOrDefault(template => template.Pate_Default == true);
            if (def != null)
            {
                if (def.Pate_ShoeSize != null)
                    nuShoeSize.Value = (double)def.Pate_ShoeSize;
                if (def.Pate_TemplateID != null)
                    cmbAssociatedTemplate.SelectedValue = def.Pate_TemplateID;
            }
            else
                nuShoeSize.Value = (double)Tools.CurrentPatient.ShoeSize;
            // Each non-default row becomes its own editable row under the main one, in place of
            // the rows of an earlier load.
            spAssociatedTemplates.Children.Clear();
            // A test of != true also takes rows whose default flag is null, so only rows flagged
            // true stay out of this list.
            foreach (Patient_Template pt in listTemplates.Where(template => template.Pate_Default != true))
            {
                // A missing shoe size is passed on as null, so the row shows no size.
                ucAssociatedTemplates uct = new ucAssociatedTemplates(pt.Pate_TemplateID, pt.Pate_ShoeSize == null ? (double?)null : (double?)pt.Pate_ShoeSize);
                uct.NeedsRefresh += Row_NeedsRefresh;
                spAssociatedTemplates.Children.Add(uct);
            }
            // Height and weight are set while their handlers are off, so CalculateIMC does not run
            // here; the stored index text below is shown as it was saved.
            if (CurrentPatient.Pati_Height.HasValue)
                nuHeight1.Value = Convert.ToDouble(CurrentPatient.Pati_Height);

            if (CurrentPatient.Pati_Weight.HasValue)
                nuWeight1.Value = Convert.ToDouble(CurrentPatient.Pati_Weight);

            if (CurrentPatient.Pati_IMC != null)
            {
                txtIMC.Text = CurrentPatient.Pati_IMC;
                UpdateIMCColor();
            }

            // Tools.ShowRemark holds the remark toggle across loads; when it is off, the box is
            // emptied and disabled and the toggle is shown off.
            if (!Tools.ShowRemark)
            {
                ShowHideRemark(false);
                phRemark.On = false;
            }

            txtFamilyEnvironment.Text = CurrentPatient.Pati_FamilialCadre;
            txtLifeEnvironment.Text = CurrentPatient.Pati_LifeLine;
            if (!string.IsNullOrEmpty(CurrentPatient.Pati_Sport1))
                cmbSport1.SelectedValue = CurrentPatient.Pati_Sport1;
            if (!string.IsNullOrEmpty(CurrentPatient.Pati_Sport2))
                cmbSport2.SelectedValue = CurrentPatient.Pati_Sport2;
            if (!string.IsNullOrEmpty(CurrentPatient.Pati_Status))
                cmbPatientStatus.SelectedValue = CurrentPatient.Pati_Status;
            // The reason list is shown only for the "inactive" status, the same rule
            // CmbPatientStatus_SelectionChanged applies when the status changes.
            if (CurrentPatient.Pati_Status == "inactive")
                cmbReason.Visibility = Visibility.Visible;
            else
                cmbReason.Visibility = Visibility.Collapsed;
            if (!string.IsNullOrEmpty(CurrentPatient.Pati_Reason))
                cmbReason.SelectedValue = CurrentPatient.Pati_Reason;
            if (!string.IsNullOrEmpty(CurrentPatient.Pati_Profession))
                cmbProfession.SelectedValue = CurrentPatient.Pati_Profession;
            
            txtDivers1.Text = CurrentPatient.Pati_Various1;
            txtDivers2.Text = CurrentPatient.Pati_Various2;
            txtDivers3.Text = CurrentPatient.Pati_Various3;
            txtDivers4.Text = CurrentPatient.Pati_Various4;

            //Attache eventhandler
            nuHeight1.ValueChanged += new PodosatNumericUpDown.ValueChangedEventHandler(nuHeight1_ValueChanged);
            nuWeight1.ValueChanged += new PodosatNumericUpDown.ValueChangedEventHandler(nuWeight1_ValueChanged);
            txtIMC.TextChanged += new TextChangedEventHandler(txtIMC_TextChanged);
            cmbAssociatedTemplate.SelectionChanged += new SelectionChangedEventHandler(cmbAssociatedTemplate_SelectionChanged);
            nuShoeSize.ValueChanged += new PodosatNumericUpDown.ValueChangedEventHandler(nuShoeSize_ValueChanged);
            txtLifeEnvironment.TextChanged += new TextChangedEventHandler(TxtLifeEnvironment_TextChanged);
            txtFamilyEnvironment.TextChanged += new TextChangedEventHandler(TxtFamilyEnvironment_TextChanged);
            cmbSport1.SelectionChanged += new SelectionChangedEventHandler(CmbSport1_SelectionChanged);
            cmbSport2.SelectionChanged += new SelectionChangedEventHandler(CmbSport2_SelectionChanged);
            cmbPatientStatus.SelectionChanged += new SelectionChangedEventHandler(CmbPatientStatus_SelectionChanged);
            cmbReason.SelectionChanged += new SelectionChangedEventHandler(CmbReason_SelectionChanged);
            cmbProfession.SelectionChanged += new SelectionChangedEventHandler(CmbProfession_SelectionChanged);
            txtDivers1.TextChanged += new TextChangedEventHandler(TxtDivers_TextChanged);
            txtDivers2.TextChanged += new TextChangedEventHandler(TxtDivers_TextChanged);
            txtDivers3.TextChanged += new TextChangedEventHandler(TxtDivers_TextChanged);
            txtDivers4.TextChanged += new TextChangedEventHandler(TxtDivers_TextChanged);
            initialised = true;
            // Each option hides its own section, and the frame around both is hidden only when
            // both are hidden; with only PatientVarious missing, grdLife and the frame stay
            // visible.
            if (!Tools.OptionAvailable(Option.PatientDivers))
                grdLife.Visibility = Visibility.Collapsed;
            if (!Tools.OptionAvailable(Option.PatientVarious))
                grdDiversInfo.Visibility = Visibility.Collapsed;
            if (grdLife.Visibility == Visibility.Collapsed && grdDiversInfo.Visibility == Visibility.Collapsed)
                brdLifeFrame.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Applied when another user holds the consultation lock: the number fields and text boxes
        /// become read-only, the lists and the extra template rows are disabled, and the add-row
        /// image is hidden so no template row can be added.
        /// </summary>
        private void MakeReadonly()
        {                 
            nuHeight1.Readonly = true;
            nuWeight1.Readonly = true;
            nuShoeSize.Readonly = true;
            imgAddAssociatedTemplate.Visibility = Visibility.Collapsed;
            txtFamilyEnvironment.IsReadOnly = true;
            txtLifeEnvironment.IsReadOnly = true;
            txtDivers1.IsReadOnly = true;
            txtDivers2.IsReadOnly = true;
            txtDivers3.IsReadOnly = true;
            txtDivers4.IsReadOnly = true;
            cmbProfession.IsEditable = true;
            cmbProfession.IsEnabled = false;
            cmbSport1.IsEnabled = false;
            cmbSport1.IsEditable = true;
            cmbSport2.IsEditable = true;
            cmbSport2.IsEnabled = false;
            cmbPatientStatus.IsEnabled = false;
            cmbPatientStatus.IsEditable = true;
            cmbReason.IsEnabled = false;
            cmbAssociatedTemplate.IsEnabled = false;
            spAssociatedTemplates.IsEnabled = false;
            txtRemark.IsReadOnly = true;
            
        }

        /// <summary>
        /// Applies the practitioner profile's field rights to the children of three grids by
        /// control name, then to the reminders and remark sections. It then resizes the layout:
        /// with the remark hidden and reminders shown, the reminders span two rows; with the remark
        /// shown and reminders hidden, the remark moves to row 0 and spans two.
        /// </summary>
        private void LoadProfilRights()
        {
            List<ProfilFieldConfiguration> rights = PodosatDataProvider.GetProfilRights(Tools.CurrentPrat.Prac_ProfilID);
            foreach (var item in grdMeasure.Children)
                CheckFieldRights(item, rights);
            foreach (var item in grdShoeSize.Children)
                CheckFieldRights(item, rights);
            foreach (var item in grdLifeTime.Children)
                CheckFieldRights(item, rights);
            CheckRappelRights(rights);
            CheckRemarkRights(rights);
            if (brdRemark.Visibility == Visibility.Collapsed)
            {
                if (brdReminders.Visibility == Visibility.Visible)
                    Grid.SetRowSpan(brdReminders, 2);
            }
            else if (brdReminders.Visibility == Visibility.Collapsed)
            {
                Grid.SetRowSpan(brdRemark, 2);
                Grid.SetRow(brdRemark, 0);
            }
        }

        private void CheckRemarkRights(List<ProfilFieldConfiguration> rights)
        {
            // The stored name is lower-cased before the match, so any casing of "txtremark"
            // matches, unlike the exact match in CheckFieldRights.
            var fieldRight = rights.FirstOrDefault(right => right.Conf_FieldName.ToLower() == "txtremark");
            if (fieldRight != null)
            {
                // A view right of false hides the whole remark border and returns early, so the
                // edit and required settings are not looked at.
                if (fieldRight.Conf_View == false)
                {
                    brdRemark.Visibility = Visibility.Collapsed;
                    return;
                }
                else if (fieldRight.Conf_Edit == false)
                {
                    txtRemark.IsEnabled = false;
                }
                if (fieldRight.Conf_Required == true)
                {
                    txtRemark.Uid = txtRemark.Uid + " *";
                    txtRemark.IsEnabled = false;
                }
            }
        }

        private void CheckRappelRights(List<ProfilFieldConfiguration> rights)
        {
            // Only the view right is read for the reminders section; with no matching entry it
            // stays as it is.
            var fieldRight = rights.FirstOrDefault(right => right.Conf_FieldName.ToLower() == "rappels_section");
            if (fieldRight != null)
            {
                if (fieldRight.Conf_View == false)
                    brdReminders.Visibility = Visibility.Collapsed;
            }

        }

        

        /// <summary>
        /// Children that are not Controls are skipped. For a matched name only one right applies,
        /// in this order: no view hides it, else no edit disables it, else required marks its Uid
        /// with " *".
        /// </summary>
        private void CheckFieldRights(object item, List<ProfilFieldConfiguration> rights)
        {
            if (item is Control)
            {
                Control ctrl = (Control)item;
                ProfilFieldConfiguration fieldRight = rights.FirstOrDefault(right => right.Conf_FieldName == ctrl.Name);
                if (fieldRight != null)
                {
                    if (fieldRight.Conf_View == false)
                        ctrl.Visibility = Visibility.Collapsed;
                    else if (fieldRight.Conf_Edit == false)
                    {
                        ctrl.IsEnabled = false;
                    }
                    else if (fieldRight.Conf_Required == true)
                    {
                        ctrl.Uid = ctrl.Uid + " *";
                        ctrl.IsEnabled = false;
                        if (ctrl is ComboBox)
                            (ctrl as ComboBox).IsEditable = true;
                    }
                }
            }
        }

       

        /// <summary>
        /// TextChanged fires on every change to the text, so the whole patient is saved after each
        /// keystroke.
        /// </summary>
        void TxtFamilyEnvironment_TextChanged(object sender, TextChangedEventArgs e)
        {
            CurrentPatient.Pati_FamilialCadre = txtFamilyEnvironment.Text;
            PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage);
        }

        void TxtLifeEnvironment_TextChanged(object sender, TextChangedEventArgs e)
        {
            CurrentPatient.Pati_LifeLine = txtLifeEnvironment.Text;
            PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage);
        }

        void CmbProfession_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CurrentPatient.Pati_Profession = cmbProfession.SelectedValue.ToString();
            PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage);
        }

        void CmbReason_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CurrentPatient.Pati_Reason = cmbReason.SelectedValue.ToString();
            PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage);
        }

        void CmbPatientStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching away from "inactive" hides the reason list but leaves the stored reason in
            // place.
            CurrentPatient.Pati_Status = cmbPatientStatus.SelectedValue.ToString();
            if (CurrentPatient.Pati_Status == "inactive")
                cmbReason.Visibility = Visibility.Visible;
            else
                cmbReason.Visibility = Visibility.Collapsed;
            PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage);
        }

        void CmbSport2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CurrentPatient.Pati_Sport2 = cmbSport2.SelectedValue.ToString();
            PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage);
        }

        void CmbSport1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CurrentPatient.Pati_Sport1 = cmbSport1.SelectedValue.ToString();
            PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage);
        }

        /// <summary>
        /// The four text boxes share this handler, which copies all four each time, so a change in
        /// any one saves the full set.
        /// </summary>
        void TxtDivers_TextChanged(object sender, TextChangedEventArgs e)
        {
            CurrentPatient.Pati_Various1 = txtDivers1.Text;
            CurrentPatient.Pati_Various2 = txtDivers2.Text;
            CurrentPatient.Pati_Various3 = txtDivers3.Text;
            CurrentPatient.Pati_Various4 = txtDivers4.Text;
            PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage);
        }

        void TxtRemark_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The remark goes through its own call with the practitioner's ID, not through
            // SavePatient, so CurrentPatient.Pati_Remark keeps the value it had at load.
            PodosatDataProvider.UpdatePatientRemark(Tools.CurrentPatient.Pati_ID, txtRemark.Text, Tools.CurrentPrat.Prac_ID);
        }

        void phRemark_Click(object sender)
        {
            // The toggle's state is also kept in Tools.ShowRemark, which the next load reads.
            ShowHideRemark((sender as PodosatShowHide).On);
            Tools.ShowRemark = (sender as PodosatShowHide).On;
        }

        /// <summary>
        /// Turning on reloads the patient so the box shows the stored remark rather than the copy
        /// from load. In both branches the handler is off while the text is set, so emptying the
        /// box on hide does not erase the stored remark.
        /// </summary>
        private void ShowHideRemark(bool on)
        {
            if (on)
            {
                Patient pat = PodosatDataProvider.GetPatientByID(Tools.CurrentPatient.Pati_ID);
                txtRemark.TextChanged -= new TextChangedEventHandler(TxtRemark_TextChanged); 
                txtRemark.Text = pat.Pati_Remark;
                txtRemark.TextChanged += new TextChangedEventHandler(TxtRemark_TextChanged);
                txtRemark.IsEnabled = true;
            }
            else
            {
                txtRemark.IsEnabled = false;
                txtRemark.TextChanged -= new TextChangedEventHandler(TxtRemark_TextChanged);
                txtRemark.Text = "";
                txtRemark.TextChanged += new TextChangedEventHandler(TxtRemark_TextChanged);
            }
        }

        private void imgAddAssociatedTemplate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A new row starts with the "none" code and the patient's foot size, or 27 when none
            // is stored; nothing is saved until the row raises NeedsRefresh.
            ucAssociatedTemplates uc = new ucAssociatedTemplates("none", CurrentPatient.Pati_FootSize.HasValue ? Convert.ToDouble(CurrentPatient.Pati_FootSize.Value) : 27);
            uc.NeedsRefresh += Row_NeedsRefresh;
            spAssociatedTemplates.Children.Add(uc);
        }

        /// <summary>
        /// Any change in a row rebuilds and saves the whole template list, not just that row.
        /// </summary>
        private void Row_NeedsRefresh(object sender)
        {
            SaveTemplates();
        }

        private void nuHeight1_ValueChanged()
        {
            CalculateIMC();
        }

        private void nuWeight1_ValueChanged()
        {
            CalculateIMC();
        }

        /// <summary>
        /// Copies both values to the patient, with an empty field clearing the stored value, then
        /// recomputes the index when it can and saves.
        /// </summary>
        private void CalculateIMC()
        {
            if (CurrentPatient != null)
            {
                if (nuHeight1.Value.HasValue)
                    CurrentPatient.Pati_Height = Convert.ToDecimal(nuHeight1.Value);
                else
                    CurrentPatient.Pati_Height = null;

                if (nuWeight1.Value.HasValue)
                    CurrentPatient.Pati_Weight = Convert.ToDecimal(nuWeight1.Value);
                else
                    CurrentPatient.Pati_Weight = null;

                // The index is only computed when both values are present and positive, which
                // keeps a zero height out of the divisor. The height and weight assigned above
                // are saved in both cases.
                if (nuHeight1 != null && nuWeight1 != null
                    && nuHeight1.Value.HasValue && nuWeight1.Value.HasValue && nuWeight1.Value > 0 && nuHeight1.Value > 0)
                {
                    // Height is divided by 100 before squaring: height 175 and weight 70 give 70 /
                    // 1.75² ≈ 22.86, shown as "22.9".
                    double IMC = nuWeight1.Value.Value / Math.Pow(nuHeight1.Value.Value / 100, 2);
                    // Setting the text raises txtIMC_TextChanged, which stores it as the patient's
                    // index and saves, unless the shown index is the same.
                    txtIMC.Text = string.Format("{0:N1}", IMC);
                }
                PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage);
            }
        }

        void txtIMC_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fires both for a computed index and for text typed into the box; either way the text
            // itself is stored, and the color indicator is updated from it.
            CurrentPatient.Pati_IMC = txtIMC.Text;
            PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage);
            UpdateIMCColor();
        }

        private void UpdateIMCColor()
        {
            Tools.SetImcColor(brdIndicator, CurrentPatient.Pati_IMC);
        }

        /// <summary>
        /// A shoe size change saves the patient's foot size and the template list, whose default
        /// row carries it.
        /// </summary>
        private void nuShoeSize_ValueChanged()
        {
            if (CurrentPatient != null)
            {
                if (nuShoeSize.Value.HasValue)
                    CurrentPatient.Pati_FootSize= Convert.ToDecimal(nuShoeSize.Value);
                else
                    CurrentPatient.Pati_FootSize = null;
                PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage);
                // SaveTemplates reads nuShoeSize itself, so the rebuilt default row carries the
                // new size.
                SaveTemplates();
            }
        }

        void cmbAssociatedTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveTemplates();
        }

        /// <summary>
        /// Rebuilds the full template list from the screen and hands it to
        /// ResetAssociatedTemplates, which takes the patient's ID alongside the list. A default row
        /// is added when the main list has an item past the first selected or the shoe size is
        /// positive. Example: first item selected, size 42, and two extra rows, one of them empty,
        /// give a default row with size 42 and no template plus one extra row.
        /// </summary>
        void SaveTemplates()
        {
            List<Patient_Template> templates = new List<Patient_Template>();
            if ((cmbAssociatedTemplate.SelectedIndex > 0) || (nuShoeSize.Value.HasValue && nuShoeSize.Value.Value > 0))
            {
                Patient_Template t = new Patient_Template();
                t.Pate_PatientID = CurrentPatient.Pati_ID;
                if (cmbAssociatedTemplate.SelectedIndex > 0)
                    t.Pate_TemplateID = cmbAssociatedTemplate.SelectedValue.ToString();
                if (nuShoeSize.Value.HasValue && nuShoeSize.Value.Value > 0)
                    t.Pate_ShoeSize = Convert.ToByte(nuShoeSize.Value);
                t.Pate_Default = true;
                templates.Add(t);
            }
            // Each child is cast to ucAssociatedTemplates; in this code the panel is only ever
            // filled with such rows.
            foreach (ucAssociatedTemplates uc in spAssociatedTemplates.Children)
            {
                // A row with neither a template code nor a shoe number is left out of the saved
                // list.
                if (uc.TemplateCode == null && !uc.ShoeNumber.HasValue) continue;
                Patient_Template t = new Patient_Template();
                t.Pate_PatientID = CurrentPatient.Pati_ID;
                t.Pate_ShoeSize = Convert.ToByte(uc.ShoeNumber);
                t.Pate_TemplateID = uc.TemplateCode;
                templates.Add(t);
            }
            // Called with the whole list each time, even when it is empty.
            PodosatDataProvider.ResetAssociatedTemplates(templates, CurrentPatient.Pati_ID);
        }

    }
}
