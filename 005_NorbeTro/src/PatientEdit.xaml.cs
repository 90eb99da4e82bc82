/*
 * Runs a WPF screen that creates a new patient or edits an existing one. On load it locks the
 * patient record, fills the lookup combo boxes, applies the profile's field rights, adds
 * configuration icons in profile edit mode, and copies the patient and its pathologies, reminders,
 * medical team and insole templates into the controls. Saving first checks every control whose Uid
 * carries a " *" marker, then copies the controls back into CurrentPatient and saves it. After
 * that, ManageSubEntities stores the child lists under the patient id, and the screen either
 * raises NewPatientCreated or refreshes the main patient window. Several handlers share state
 * through fields: the key-down handlers store the previous text so the text-changed filters can
 * restore it, and a 500 ms timer delays city lookups typed into the city box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using P7DataCenter;
using P7DataCenter.CustomClasses;
using P7DataCenter.Models;
using PodosatControls;
using PodosatControls.SecondaryControls;
using PodosatControls.SecondaryControls.ContentManager;
using PodosatControls.SecondaryControls.Patient;
using PodosatControls.SecondaryControls.Prescriber;
using PodosatControls.SecondaryControls.ProfilConfiguration;
using PodosatLogManager;
using NorbeTro.PatientTab;
using static PodosatControls.Tools;

namespace NorbeTro
{
    /// <summary>
    /// Patient creation and edition screen.
    /// </summary>
    public partial class PatientEdit : UserControl
    {
        /// <summary>
        /// Chooses the source of the delayed city lookup in TmrSearch_Elapsed: the postcode text
        /// when true, the typed city text when false.
        /// </summary>
        private bool searchFromPostCode = false;
        /// <summary>
        /// Loaded can fire more than once for the same control, so this flag makes the foyer,
        /// events and documents panels get built only on the first load.
        /// </summary>
        private bool initialised = false;
        public Patient CurrentPatient { get; set; }
        public bool FromAgenda { get; set; }
        /// <summary>
        /// Tab indices (0 for main information, 1 for other information) that hold an empty
        /// required control; CheckTabControls adds to it and SavePatient clears it before each
        /// check, so old results never block a later save.
        /// </summary>
        List<int> requiredEmptyTabs = new List<int>();
        /// <summary>
        /// Restarted on each key in the city box, so a city-name lookup runs only after 500 ms
        /// without typing.
        /// </summary>
        Timer tmrSearch = new Timer(500);
        /// <summary>
        /// Phone text as it was before the current key press; txtPhone_TextChanged puts it back
        /// when the new text holds a character not in allowedChars.
        /// </summary>
        string lastModifiedPhone = "";
        /// <summary>
        /// Characters accepted in phone fields: digits, parentheses, space, hyphen and plus; each
        /// entry is compared as a one-character string.
        /// </summary>
        string[] allowedChars = new[] { "0","1","2","3","4","5","6","7","8","9","0","(",")"," ","-","+"};
        /// <summary>
        /// Characters accepted in name fields after accents are removed; the check is
        /// case-sensitive, so among plain letters only upper-case A to Z pass.
        /// </summary>
        string[] allowedNameChars = new[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N",
            "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z", "'","-", "é","à", "è", "ç"
        };
        /// <summary>
        /// Name-field text as it was before the current key press, restored by
        /// TxtWithoutAccent_TextChanged when a forbidden character appears.
        /// </summary>
        string lastModifiedNameField = "";
        /// <summary>
        /// Occurs when a new patient has been saved.
        /// </summary>
        public event NewPatientCreatedEventHandler NewPatientCreated;
        /// <summary>
        /// Patient creation.
        /// </summary>
        /// <param name="_patient">Current patient</param>
        /// <param name="tabIndex">Selected tab index. -1 by default</param>
        /// <param name="fromAgenda">Is call from agenda screen. false by default</param>
        public PatientEdit(Patient _patient, int tabIndex = -1, bool fromAgenda = false)
        {
            // Named XAML elements exist only after this call, so every later line of the
            // constructor depends on it.
            InitializeComponent();
            FromAgenda = fromAgenda;
            if (fromAgenda)
            {
                // The card-reader button is hidden when the screen is opened from the agenda.
                imgCarte.Visibility = Visibility.Collapsed;
            }

            // A null patient means creation mode; Layoutroot_Loaded and SavePatient both branch on
            // this value.
            CurrentPatient = _patient;

            // The default of -1 leaves the tab control's own selection in place.
            if (tabIndex > -1)
                tcTabs.SelectedIndex = tabIndex;

        }

        /// <summary>
        /// Loaded event of the layout root.
        /// Used to initialize some datas.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">Routedeventlargs</param>
        private void Layoutroot_Loaded(object sender, RoutedEventArgs e)
        {
            if (CurrentPatient != null)
            {
                // Locks the record for the current practitioner; UserControl_Unloaded clears this
                // practitioner's patient locks when the screen goes away.
                P7DataCenter.PodosatDataProvider.LockRecord(Tools.CurrentPrat.Prac_ID, "patient", CurrentPatient.Pati_ID);
            }
            // The remark box stays hidden and empty unless the ShowRemark setting is on;
            // phRemark_Click saves the user's choice back into that setting.
            if (!ShowRemark)
            {
                ShowHideRemark(false);
                phRemark.On = false;
            }

            // In profile edit mode, configuration icons are attached to the fields before the
            // rights and captions below are applied.
            if (ProfilEditMode)
            {
                LoadEditMode();
            }

            tmrSearch.Elapsed += TmrSearch_Elapsed;
            MultiLanguageHelper.InitialiseUserInterface(Layoutroot, "PatientEdit");
            // Custom captions are written into the Uid of the four free-text fields before the
            // rights pass, so a required marker added by LoadProfilRights is appended to the
            // custom caption instead of being overwritten by it.
            LoadDiversTexts();
            LoadProfilRights();            
            MultiLanguageHelper.FillCombobox(cmbGender, "Pati_Gender", "", true, false);
            MultiLanguageHelper.FillCombobox(cmbTitle, "Pati_Title", "", true, false);
            // The third argument is the code selected by default; a new patient starts with the
            // status "active".
            MultiLanguageHelper.FillCombobox(cmbPatientStatus, "Pati_Status", "active", true, false);
            MultiLanguageHelper.FillCombobox(cmbReason, "Pati_Reason", "", true, false);
            MultiLanguageHelper.FillCombobox(cmbAssociatedTemplate, "Template", "", true, false);
            MultiLanguageHelper.FillCombobox(cmbProfession, "Pati_Profession", "", true, false);
            MultiLanguageHelper.FillCombobox(cmbSport1, "Pati_Sport", "", true, false);
            MultiLanguageHelper.FillCombobox(cmbSport2, "Pati_Sport", "", true, false);
            // A new patient's country defaults to the practitioner's own country.
            MultiLanguageHelper.FillCombobox(cmbCountry, "Country", Tools.CurrentPrat.Prac_Country, true, false);
            // The linked-practitioner list is limited to the practitioners of the current
            // practitioner's agency.
            cmbLinkedPractitioner.ItemsSource = PodosatDataProvider.GetPractitioners(Tools.CurrentPrat.Prac_AgencyID, Tools.CurrentLanguage);
            if (!initialised)
            {
                // Uses the application-wide current patient, not the CurrentPatient property, to
                // decide whether the household, events and documents panels are built; with none,
                // the household tab header is hidden.
                if (PodosatControls.Tools.CurrentPatient != null)
                {
                    // The household panel is added only when empty, while events and documents are
                    // cleared and rebuilt, so each grid holds exactly one panel.
                    if (grdFoyer.Children.Count == 0)
                        grdFoyer.Children.Add(new ucFoyar(false));
                    grdEvents.Children.Clear();
                    grdEvents.Children.Add(new PatientEvents(false));
                    grdDocuments.Children.Clear();
                    grdDocuments.Children.Add(new PatientDocuments(false));
                }
                else
                    tbFoyerUpper.Visibility = Visibility.Collapsed;
                initialised = true;
            }

            if (CurrentPatient != null)
            {
                // Detaching both handlers keeps the loaded height and weight from starting
                // CalculateIMC, so txtIMC ends up with the stored Pati_IMC text that LoadPatient
                // writes afterwards.
                nuWeight1.ValueChanged -= nuWeight1_ValueChanged;
                nuHeight1.ValueChanged -= nuHeight1_ValueChanged;
                LoadPatient();
                nuWeight1.ValueChanged += nuWeight1_ValueChanged;
                nuHeight1.ValueChanged += nuHeight1_ValueChanged;
            }
            else
            {
                // For a new patient the current practitioner is preselected, cancelling is hidden,
                // and a single empty pathology row is placed first in the pathology panel.
                cmbLinkedPractitioner.SelectedValue = Tools.CurrentPrat.Prac_ID;
                btnCancelEdit.Visibility = Visibility.Collapsed;
                PathologieCombobox firstPathologyRow = new PathologieCombobox(true);
                firstPathologyRow.TabIndex = 1001;
                firstPathologyRow.IsTabStop = false;
                firstPathologyRow.TabIndex = -1;
                wpPathologies.Children.Insert(0, firstPathologyRow);
            }

            // Option 6 controls the life-environment tab, option 7 the other-information sections
            // and the remark, and option 8 shows the licence notice with the version message
            // instead of hiding anything.
            if (!Tools.OptionAvailable(6))
            {
                tbLifeEnvironment.Visibility = Visibility.Collapsed;
                grdLifeTime.Visibility = Visibility.Collapsed;
            }
            if (!Tools.OptionAvailable(7))
            {
                tbOtherInformations.Visibility = Visibility.Collapsed;
                grdProfession.Visibility = Visibility.Collapsed;
                grdSport.Visibility = Visibility.Collapsed;
                grdStatus.Visibility = Visibility.Collapsed;
                grdDivers12.Visibility = Visibility.Collapsed;
                grdDivers45.Visibility = Visibility.Collapsed;
            }
            if (!Tools.OptionAvailable(8))
            {
                brdLicenseInfo.Visibility = Visibility.Visible;
                tbLicenseInfo1.Text = Tools.VersionMessage;
            }
            if (!Tools.OptionAvailable(7))
            {
                grdRemarque.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loads the customizable texts.
        /// </summary>
        private void LoadDiversTexts()
        {
            try
            {
                // Each missing parameter leaves that field's Uid unchanged; any exception is
                // logged and stops the remaining lookups.
                Parameter param = PodosatDataProvider.GetParameterByProfil(Tools.AdminProfilID, "Divers_Text_1");

                if (param != null)
                    txtDivers1.Uid = param.Param_Value;

                Parameter param2 = PodosatDataProvider.GetParameterByProfil(Tools.AdminProfilID, "Divers_Text_2");

                if (param2 != null)
                    txtDivers2.Uid = param2.Param_Value;

                Parameter param3 = PodosatDataProvider.GetParameterByProfil(Tools.AdminProfilID, "Divers_Text_3");

                if (param3 != null)
                    txtDivers3.Uid = param3.Param_Value;

                Parameter param4 = PodosatDataProvider.GetParameterByProfil(Tools.AdminProfilID, "Divers_Text_4");

                if (param4 != null)
                    txtDivers4.Uid = param4.Param_Value;
            }
            catch(Exception ex)
            {
                LogManager.ParseError(ex, "LoadDiversTextsPatientEdit", false);
            }
        }

        /// <summary>
        /// Loads the rights of the current user
        /// </summary>
        private void LoadProfilRights()
        {
            // Only the direct children of these grids are checked, so a control nested inside
            // another panel of a grid is not matched against the rights.
            List<ProfilFieldConfiguration> rights =
                PodosatDataProvider.GetProfilRights(Tools.CurrentPrat.Prac_ProfilID);
            foreach (object ctrl in grdBasicInfos.Children)
                CheckFieldRights(ctrl, rights);
            foreach (object ctrl in grdFollowing.Children)
                CheckFieldRights(ctrl, rights);
            foreach (object ctrl in grdMeasurements.Children)
                CheckFieldRights(ctrl, rights);
            foreach (object ctrl in grdMeasures.Children)
                CheckFieldRights(ctrl, rights);
            foreach (object ctrl in grdLifeTime.Children)
                CheckFieldRights(ctrl, rights);
            foreach (object ctrl in grdProfession.Children)
                CheckFieldRights(ctrl, rights);
            foreach (object ctrl in grdSport.Children)
                CheckFieldRights(ctrl, rights);
            foreach (object ctrl in grdStatus.Children)
                CheckFieldRights(ctrl, rights);
            foreach (object ctrl in grdDivers12.Children)
                CheckFieldRights(ctrl, rights);
            foreach (object ctrl in grdDivers45.Children)
                CheckFieldRights(ctrl, rights);
            foreach (object ctrl in grdRemarque.Children)
                CheckFieldRights(ctrl, rights);

            // The pathology, reminder and medical-team sections are matched by fixed section names
            // instead of control names.
            CheckPathologyRights(rights);
            CheckRappelRights(rights);
            CheckMedicalTeam(rights);
        }

        /// <summary>
        /// Applies the first right whose Conf_FieldName equals the control's Name exactly; controls
        /// without a matching right, and items that are not Controls, stay as they are.
        /// </summary>
        private void CheckFieldRights(object item, List<ProfilFieldConfiguration> rights)
        {
            if (item is Control ctrl)
            {
                ProfilFieldConfiguration curr = rights.FirstOrDefault(right => right.Conf_FieldName == ctrl.Name);
                if (curr != null)
                {
                    // The checks end at the first one that applies: a hidden control is not also
                    // disabled, and a read-only control never gets the required marker.
                    if (curr.Conf_View == false)
                    {
                        ctrl.Visibility = Visibility.Collapsed;
                        return;
                    }

                    if (curr.Conf_Edit == false)
                    {
                        ctrl.IsEnabled = false;
                        return;
                    }

                    if (curr.Conf_Required == true)
                    {
                        // The " *" suffix on the Uid is what CheckTabControls later looks for to
                        // decide that the field must be filled.
                        ctrl.Uid = ctrl.Uid + " *";
                    }
                }
            }
        }

        /// <summary>
        /// Matches the section name without regard to case; a hidden section returns before the
        /// edit check, and a read-only section only disables the add button, not the existing
        /// members.
        /// </summary>
        private void CheckMedicalTeam(List<ProfilFieldConfiguration> rights)
        {
            ProfilFieldConfiguration curr= rights.FirstOrDefault(right => right.Conf_FieldName.ToLower() == "mt_section");
            if (curr != null)
            {
                if (curr.Conf_View == false)
                {
                    tb_MedicalTeam.Visibility = Visibility.Collapsed;
                    return;
                }

                if (curr.Conf_Edit == false)
                    btnNewMedicalMember.IsEnabled = false;
            }
        }

        /// <summary>
        /// Hiding removes both the reminder list and its tab header; read-only disables the list
        /// and the add button.
        /// </summary>
        private void CheckRappelRights(List<ProfilFieldConfiguration> rights)
        {
            ProfilFieldConfiguration curr= rights.FirstOrDefault(right => right.Conf_FieldName.ToLower() == "rappels_section");
            if (curr != null)
            {
                if (curr.Conf_View == false)
                {
                    svRappels.Visibility = Visibility.Collapsed;
                    tbReminders.Visibility = Visibility.Collapsed;
                    return;
                }

                if (curr.Conf_Edit == false)
                {
                    svRappels.IsEnabled = false;
                    btnNewReminder.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Hiding collapses the whole pathology border; read-only disables the wrap panel and every
        /// row in it.
        /// </summary>
        private void CheckPathologyRights(List<ProfilFieldConfiguration> rights)
        {
            ProfilFieldConfiguration curr= rights.FirstOrDefault(right => right.Conf_FieldName.ToLower() == "pathologie_section");
            if (curr != null)
            {
                if (curr.Conf_View == false)
                {
                    brdPathologies.Visibility = Visibility.Collapsed;
                    return;
                }

                if (curr.Conf_Edit == false)
                    wpPathologies.IsEnabled = false;
            }
        }

       
        /// <summary>
        /// Active edit mode
        /// </summary>
        private void LoadEditMode()
        {
            // Shows the three section configuration icons, then hooks MouseEnter on every direct
            // Control child of the same grids LoadProfilRights checks.
            imgPathologyConfiguration.Visibility = imgRappelConfig.Visibility = imgEquipeMedicalConfig.Visibility = Visibility.Visible;

            foreach (object child in grdBasicInfos.Children)
            {
                CheckControlType(child);
            }
            foreach (object child in grdFollowing.Children)
            {
                CheckControlType(child);
            }
            foreach (object child in grdMeasurements.Children)
            {
                CheckControlType(child);
            }
            foreach (object child in grdMeasures.Children)
            {
                CheckControlType(child);
            }
            foreach (object child in grdLifeTime.Children)
            {
                CheckControlType(child);
            }
            foreach (object child in grdProfession.Children)
            {
                CheckControlType(child);
            }
            foreach (object child in grdSport.Children)
            {
                CheckControlType(child);
            }
            foreach (object child in grdStatus.Children)
            {
                CheckControlType(child);
            }
            foreach (object child in grdDivers12.Children)
            {
                CheckControlType(child);
            }
            foreach (object child in grdDivers45.Children)
            {
                CheckControlType(child);
            }
            foreach (object child in grdRemarque.Children)
            {
                CheckControlType(child);
            }


        }

        /// <summary>
        /// Hooking happens only once per call; each hovered control then gets its own icon in
        /// PatientEdit_MouseEnter.
        /// </summary>
        private void CheckControlType(object item)
        {
            if (item is Control)
            {
                (item as Control).MouseEnter += PatientEdit_MouseEnter;
            }
        }

        /// <summary>
        /// Places a single configuration icon next to the hovered control; controls tagged
        /// "required" get none and leave any current icon in place.
        /// </summary>
        private void PatientEdit_MouseEnter(object item, MouseEventArgs e)
        {
            if ((item as Control).Tag != null && (item as Control).Tag.ToString() == "required")
                return;

            // Removes the icon left by an earlier hover in the same panel; the loop stops right
            // after the removal, so the collection is not enumerated after it changes.
            foreach (UIElement child in ((item as Control).Parent as Panel).Children)
            {
                if ((child is Image) && (child as Image).Tag != null && (child as Image).Tag.ToString() == "config_image")
                {
                    ((item as Control).Parent as Panel).Children.Remove(child);
                    break;
                }
            }

            // The icon keeps the control's Name in its Uid so a click opens the configuration
            // window for that field, and it copies image and size from the pathology configuration
            // icon.
            Image imageToAdd = new Image();
            imageToAdd.Uid = (item as Control).Name;
            imageToAdd.MouseLeftButtonUp += NewImage_MouseLeftButtonUp;
            Grid.SetColumn(imageToAdd, Grid.GetColumn((item as Control)));
            imageToAdd.Source = imgPathologyConfiguration.Source;
            imageToAdd.Width = imgPathologyConfiguration.Width;
            imageToAdd.Height = imgPathologyConfiguration.Height;
            imageToAdd.Tag = "config_image";
            imageToAdd.Cursor = Cursors.Hand;
            imageToAdd.VerticalAlignment = VerticalAlignment.Top;
            imageToAdd.HorizontalAlignment = HorizontalAlignment.Left;
            // Position depends on the control kind: controls spanning several columns get the icon
            // at their left edge 20 units higher, numeric boxes at their right edge minus 20 and
            // 10 higher, and the rest at right edge minus 20 with the top shifted up by their
            // height minus 18. For example, Margin 100,40 with a size of 150 by 30 gives an icon
            // at 230,28.
            if (Grid.GetColumnSpan((item as Control)) > 1)
            {
                imageToAdd.Margin = new Thickness((item as Control).Margin.Left, (item as Control).Margin.Top - 20, 0, 0);
            }
            else if (item is PodosatNumericUpDown)
            {
                imageToAdd.Margin = new Thickness((item as Control).Margin.Left + (item as Control).ActualWidth - 20, (item as Control).Margin.Top - 10, 0, 0);
            }
            else
                imageToAdd.Margin = new Thickness((item as Control).Margin.Left + (item as Control).ActualWidth - 20, (item as Control).Margin.Top - (item as Control).ActualHeight + 18, 0, 0);

            ((item as Control).Parent as Grid).Children.Add(imageToAdd);

        }

        /// <summary>
        /// Opens the profile field configuration window for the field whose name is stored in the
        /// clicked icon's Uid, without waiting for it to close.
        /// </summary>
        private void NewImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            wndProfilFieldConfiguration wpc = new wndProfilFieldConfiguration((sender as Image).Uid);
            wpc.Show();
        }

        /// <summary>
        /// Loads the patient.
        /// </summary>
        private void LoadPatient()
        {
            // Copies the stored patient into the controls; each combo search below selects the
            // first item whose code matches and leaves the selection as it was when none matches.
            txt_new_patient.Text = CurrentPatient.Pati_FullName;
            Pati_FirstName.Text = CurrentPatient.Pati_FirstName;
            Pati_LastName.Text = CurrentPatient.Pati_LastName;
            Pati_UsedName.Text = CurrentPatient.Pati_UsedName;
            Pati_BirthPlace.Text = CurrentPatient.Pati_BirthPlace;
            dtBirthDate.SelectedDate = CurrentPatient.Pati_BirthDate;
            // Without a linked practitioner the first list entry is selected.
            if (CurrentPatient.Pati_PracticionerID != null)
                cmbLinkedPractitioner.SelectedValue = CurrentPatient.Pati_PracticionerID;
            else
                cmbLinkedPractitioner.SelectedIndex = 0;
            foreach (CaptionVM combo in cmbGender.Items)
            {
                if (combo.Code == CurrentPatient.Pati_Gender)
                {
                    cmbGender.SelectedItem = combo;
                    break;
                }
            }
            foreach (CaptionVM combo in cmbTitle.Items)
            {
                if (combo.Code == CurrentPatient.Pati_Title)
                {
                    cmbTitle.SelectedItem = combo;
                    break;
                }
            }
            txtAddress.Text = CurrentPatient.Pati_Address;
            // Setting the postcode runs txtPostCode_TextChanged, which fills cmbCity for codes
            // longer than two characters, so the city search below finds matching items and the
            // drop-down that handler opened is closed again.
            txtPostCode.Text = CurrentPatient.Pati_PostCode;
            foreach (CustomItem combo in cmbCity.Items)
            {
                if (combo.Value == CurrentPatient.Pati_CityID)
                {
                    cmbCity.SelectedItem = combo;
                    break;
                }
            }
            cmbCity.IsDropDownOpen = false;
            txtPhone.Text = CurrentPatient.Pati_PhoneNumber;
            txtMobile.Text = CurrentPatient.Pati_MobileNumber;
            txtPhonePro.Text = CurrentPatient.Pati_OfficeNumber;
            // Height and weight are set only when stored, so empty values leave the numeric boxes
            // as they were.
            if (CurrentPatient.Pati_Height != null)
                nuHeight1.Value = Convert.ToDouble(CurrentPatient.Pati_Height);
            if (CurrentPatient.Pati_Weight != null)
                nuWeight1.Value = Convert.ToDouble(CurrentPatient.Pati_Weight);
            foreach (CaptionVM combo in cmbCountry.Items)
            {
                if (combo.Code == CurrentPatient.Pati_CountryCode)
                {
                    cmbCountry.SelectedItem = combo;
                    break;
                }
            }
            txtMail.Text = CurrentPatient.Pati_MailAddress;
            txtInsuranceFirstName.Text = CurrentPatient.Pati_FirstNameIfDiff;
            txtInsuranceLastName.Text = CurrentPatient.Pati_LastNameIfDiff;
            txtSecurityNumber.Text = CurrentPatient.Pati_SecurityNumber;
            txtDivers1.Text = CurrentPatient.Pati_Various1;
            txtDivers2.Text = CurrentPatient.Pati_Various2;
            txtDivers3.Text = CurrentPatient.Pati_Various3;
            txtDivers4.Text = CurrentPatient.Pati_Various4;
            foreach (CaptionVM combo in cmbProfession.Items)
            {
                if (combo.Code == CurrentPatient.Pati_Profession)
                {
                    cmbProfession.SelectedItem = combo;
                    break;
                }
            }
            foreach (CaptionVM combo in cmbSport1.Items)
            {
                if (combo.Code == CurrentPatient.Pati_Sport1)
                {
                    cmbSport1.SelectedItem = combo;
                    break;
                }
            }
            foreach (CaptionVM combo in cmbSport2.Items)
            {
                if (combo.Code == CurrentPatient.Pati_Sport2)
                {
                    cmbSport2.SelectedItem = combo;
                    break;
                }
            }
            txtRemark.Text = CurrentPatient.Pati_Remark;
            // Status and reason are selected by value, unlike the other combos, which are matched
            // item by item on their code.
            if (CurrentPatient.Pati_Status != null)
                cmbPatientStatus.SelectedValue = CurrentPatient.Pati_Status;
            if (CurrentPatient.Pati_Reason != null)
                cmbReason.SelectedValue = CurrentPatient.Pati_Reason;
            txtIMC.Text = CurrentPatient.Pati_IMC;
            txtFamilyEnvironment.Text = CurrentPatient.Pati_FamilialCadre;
            txtLifeEnvironment.Text = CurrentPatient.Pati_LifeLine;
            List<Pathology> pathologies = PodosatDataProvider.GetPathologiesOfPatient(CurrentPatient.Pati_ID);
            // Each stored pathology is inserted at position 0, so they appear in reverse order of
            // the list. With none, one empty row is shown. Rows of an earlier load go first.
            foreach (PathologieCombobox old in wpPathologies.Children.OfType<PathologieCombobox>().ToList())
                wpPathologies.Children.Remove(old);
            if (pathologies.Count > 0)
            {
                foreach (Pathology mp in pathologies)
                {
                    wpPathologies.Children.Insert(0, new PathologieCombobox(false) { Path_ID = mp.Path_ID });
                }
            }
            else
            {
                wpPathologies.Children.Insert(0, new PathologieCombobox(true));
            }

            // Stored reminders replace the whole list and are shown as read-only views tied to
            // this patient id.
            List<Reminder> reminders = PodosatDataProvider.GetRemindersOfPatient(CurrentPatient.Pati_ID);
            spReminders.Children.Clear();
            foreach (Reminder rem in reminders)
            {
                spReminders.Children.Add(new PatientReminderView(rem, CurrentPatient.Pati_ID));
            }

            List<MedicalTeamVM> medTeam =
                PodosatDataProvider.GetMedicalTeamOfPatient(CurrentPatient.Pati_ID,
                    Tools.CurrentPrat.Prac_Language);
            // Only the prescriber rows are removed, so any other child of the panel stays in
            // place; btnNewMedicalMember_Click inserts at index 1 for the same reason.
            foreach (AddPrescriber old in spMedicalMember.Children.OfType<AddPrescriber>().ToList())
                spMedicalMember.Children.Remove(old);
            foreach (MedicalTeamVM mt in medTeam)
            {
                spMedicalMember.Children.Add(new AddPrescriber(mt.PrescriptorID, mt.TypeCode, mt.MainDoctor));
            }

            List<Patient_Template> assTem = PodosatDataProvider.GetAssociatedTemplates(CurrentPatient.Pati_ID);

            // The template marked as default fills the shoe-size and template controls on the main
            // tab; the other templates become extra rows below.
            Patient_Template main = assTem.FirstOrDefault(template => template.Pate_Default == true);

            if (main != null)
            {
                if (main.Pate_ShoeSize != null)
                {
                    nuShoeSize.Value = Convert.ToDouble((byte)main.Pate_ShoeSize);
                }
                if (main.Pate_TemplateID != null)
                {
                    cmbAssociatedTemplate.SelectedValue = main.Pate_TemplateID;
                }
            }
            else
            {
                // Without a default template, the shoe size falls back to the application-wide
                // current patient's shoe size when it is positive.
                if (Tools.CurrentPatient.ShoeSize > 0)
                {
                    nuShoeSize.Value = Convert.ToDouble(Tools.CurrentPatient.ShoeSize);
                }
            }
            spAssociatedTemplates.Children.Clear();
            foreach (Patient_Template pat in assTem.Where(template => template.Pate_Default != true))
            {
                // Rebuilds the extra template rows from the non-default templates only, each with
                // its template id and shoe size.
                spAssociatedTemplates.Children.Add(new ucAssociatedTemplates(pat.Pate_TemplateID, (double?)pat.Pate_ShoeSize));
            }
        }

        private void tcTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Moves one tab forward and stops at the last tab.
        /// </summary>
        private void btnNextTab_Click(object sender, RoutedEventArgs e)
        {
            if (tcTabs.SelectedIndex < tcTabs.Items.Count - 1)
            {
                tcTabs.SelectedIndex += 1;
            }
        }

        /// <summary>
        /// Moves one tab back and stops at the first tab.
        /// </summary>
        private void btnPreviousTab_Click(object sender, RoutedEventArgs e)
        {
            if (tcTabs.SelectedIndex > 0)
            {
                tcTabs.SelectedIndex -= 1;
            }
        }

        /// <summary>
        /// Applies the toggle and stores its state in ShowRemark, which Layoutroot_Loaded reads on
        /// later loads.
        /// </summary>
        private void phRemark_Click(object sender)
        {
            ShowHideRemark((sender as PodosatShowHide).On);
            ShowRemark = (sender as PodosatShowHide).On;
        }

        private void ShowHideRemark(bool on)
        {
            if (on)
            {
                // Showing the remark reloads it from the database for the edited patient (a new
                // patient has none yet). Hiding it empties the box, and saving while hidden stores
                // an empty remark.
                Patient curr = CurrentPatient?.Pati_ID == null ? null : PodosatDataProvider.GetPatientByID(CurrentPatient.Pati_ID);
                txtRemark.Text = curr?.Pati_Remark;
                txtRemark.IsEnabled = true;
            }
            else
            {
                // The box is emptied, not just disabled, so SavePatient then writes an empty
                // remark.
                txtRemark.IsEnabled = false;
                txtRemark.Text = "";
            }
        }

        /// <summary>
        /// Option 5 is needed to add reminders; without it the version message is shown and nothing
        /// is added.
        /// </summary>
        private void btnNewReminder_Click(object sender, RoutedEventArgs e)
        {
            if(!OptionAvailable(5))
            {
                ShowVersionMessageBox();
                return;
            }
            // The editor is stacked on top of grdNewReminder; btnValidate_Click and
            // btnCancel_Click both act on the last child of that grid.
            grdNewReminder.Visibility = Visibility.Visible;
            grdNewReminder.Children.Add(new PatientReminderEdit());
        }

        private void btnValidate_Click(object sender, RoutedEventArgs e)
        {
            // Reads the editor added last by btnNewReminder_Click.
            PatientReminderEdit pre = (grdNewReminder.Children[grdNewReminder.Children.Count - 1]) as PatientReminderEdit;

            // A valid reminder is moved into the visible list as a view; it reaches the database
            // only through ManageSubEntities when the patient is saved.
            if (pre.CanSaveReminder())
            {
                var curr = pre.CurrentReminder;
                grdNewReminder.Visibility = Visibility.Collapsed;
                grdNewReminder.Children.Remove(pre);
                spReminders.Children.Add(new PatientReminderView(curr));
            }
        }

        /// <summary>
        /// Discards the editor added last without keeping its reminder.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            grdNewReminder.Visibility = Visibility.Collapsed;
            grdNewReminder.Children.Remove(grdNewReminder.Children[grdNewReminder.Children.Count - 1]);
        }
        
        private void btnNewEvent_Click(object sender, RoutedEventArgs e)
        {
            if(!OptionAvailable(10))
            {
                ShowVersionMessageBox();
                return;
            }
        }

        private void grdAnamnesis_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Option 8 is needed to add a medical-team member; the new empty row goes at index 1, just
        /// after the panel's first child.
        /// </summary>
        private void btnNewMedicalMember_Click(object sender, RoutedEventArgs e)
        {
            if (!OptionAvailable(8))
            {
                ShowVersionMessageBox();
                return;
            }
            spMedicalMember.Children.Insert(1, new AddPrescriber());
        }

        private void btnSaveScreen_Click(object sender, RoutedEventArgs e)
        {
            SavePatient(false);
        }

        /// <summary>
        /// Saves the patient and then its child lists; the startConsultation argument is not read
        /// here.
        /// </summary>
        private void SavePatient(bool startConsultation)
        {
            // The "error" tag is set by txtMail_TextChanged when the address cannot be parsed;
            // saving stops with a message before any other check.
            if ((string)txtMail.Tag == "error")
            {
                LogManager.TorravexMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "wrongemailformat"), ProductName, false);
                return;
            }
            // CheckTabControls only adds to the list, so it is emptied before each check.
            requiredEmptyTabs.Clear();
            if (CanSavePatient())
            {

                // A new patient is stamped with creation data and tied to the current
                // practitioner, agency and head office; an existing one gets update data.
                if (CurrentPatient == null)
                {
                    this.CurrentPatient = new Patient();
                    CurrentPatient.Pati_CreatedDate = DateTime.Now;
                    CurrentPatient.Pati_CreatedBy = Tools.CurrentPrat.Prac_ID;
                    CurrentPatient.Pati_PracticionerID = Tools.CurrentPrat.Prac_ID;
                    CurrentPatient.Pati_AgencyID = Tools.CurrentPrat.Prac_AgencyID;
                    CurrentPatient.Pati_HeadQuarterID = Tools.CurrentPrat.Prac_HeadQuarterID;
                }
                else
                {
                    CurrentPatient.Pati_UpdatedBy = Tools.CurrentPrat.Prac_ID;
                    CurrentPatient.Pati_UpdatedDate = DateTime.Now;
                    // Both sent markers are reset to null on every update of an existing patient.
                    CurrentPatient.Pati_SentToFreeStep = null;
                    CurrentPatient.Pati_SentToSigmaRS = null;
                }
                CurrentPatient.Pati_LastName = Pati_LastName.Text;
                CurrentPatient.Pati_FirstName = Pati_FirstName.Text;
                // The full name is always rebuilt from the two fields, for example "Anne" and
                // "Martin" give "Anne Martin".
                CurrentPatient.Pati_FullName = Pati_FirstName.Text + " " + Pati_LastName.Text;
                CurrentPatient.Pati_UsedName = Pati_UsedName.Text;
                CurrentPatient.Pati_BirthPlace = Pati_BirthPlace.Text;
                // The "none" entry of the practitioner list is stored as no linked practitioner.
                if (cmbLinkedPractitioner.SelectedItem != null && cmbLinkedPractitioner.SelectedValue.ToString() != "none")
                    CurrentPatient.Pati_PracticionerID = cmbLinkedPractitioner.SelectedValue.ToString();
                else
                    CurrentPatient.Pati_PracticionerID = null;

                // The casts below rely on the birth date and the gender, title, profession and
                // sport combos all having a selection.
                CurrentPatient.Pati_BirthDate = (DateTime)dtBirthDate.SelectedDate;
                CurrentPatient.Pati_Gender = (cmbGender.SelectedItem as CaptionVM).Code;
                CurrentPatient.Pati_Title = (cmbTitle.SelectedItem as CaptionVM).Code;
                CurrentPatient.Pati_BirthPlace = Pati_BirthPlace.Text;
                CurrentPatient.Pati_Address = txtAddress.Text;
                CurrentPatient.Pati_PostCode = txtPostCode.Text;
                if (cmbCity.SelectedItem != null)
                {
                    CurrentPatient.Pati_CityID = (cmbCity.SelectedItem as P7DataCenter.CustomClasses.CustomItem).Value;
                }
                else
                {
                    CurrentPatient.Pati_CityID = null;
                }
                CurrentPatient.Pati_PhoneNumber = txtPhone.Text;
                CurrentPatient.Pati_MobileNumber = txtMobile.Text;
                CurrentPatient.Pati_OfficeNumber = txtPhonePro.Text;
                CurrentPatient.Pati_FirstNameIfDiff = txtInsuranceFirstName.Text;
                CurrentPatient.Pati_LastNameIfDiff = txtInsuranceLastName.Text;
                CurrentPatient.Pati_SecurityNumber = txtSecurityNumber.Text;
                if (cmbCountry.SelectedItem != null)
                {
                    CurrentPatient.Pati_CountryCode = (cmbCountry.SelectedItem as CaptionVM).Code;
                }
                else
                {
                    CurrentPatient.Pati_CountryCode = null;
                }
                
                CurrentPatient.Pati_MailAddress = txtMail.Text;
                CurrentPatient.Pati_Various1 = txtDivers1.Text;
                CurrentPatient.Pati_Various2 = txtDivers2.Text;
                CurrentPatient.Pati_Various3 = txtDivers3.Text;
                CurrentPatient.Pati_Various4 = txtDivers4.Text;
                CurrentPatient.Pati_Profession = (cmbProfession.SelectedItem as CaptionVM).Code;
                CurrentPatient.Pati_Sport1 = (cmbSport1.SelectedItem as CaptionVM).Code;
                CurrentPatient.Pati_Sport2 = (cmbSport2.SelectedItem as CaptionVM).Code;
                CurrentPatient.Pati_Remark = txtRemark.Text;
                if (cmbPatientStatus.SelectedValue != null)
                    CurrentPatient.Pati_Status = cmbPatientStatus.SelectedValue.ToString();
                else
                    CurrentPatient.Pati_Status = null;
                if (cmbReason.SelectedValue != null)
                    CurrentPatient.Pati_Reason = cmbReason.SelectedValue.ToString();
                else
                    CurrentPatient.Pati_Reason = null;

                CurrentPatient.Pati_IMC = txtIMC.Text;
                CurrentPatient.Pati_FamilialCadre = txtFamilyEnvironment.Text;
                CurrentPatient.Pati_LifeLine = txtLifeEnvironment.Text;
                if (nuHeight1.Value != null)
                    CurrentPatient.Pati_Height = Convert.ToDecimal(nuHeight1.Value);
                else
                    CurrentPatient.Pati_Height = null;
                if (nuWeight1.Value != null)
                    CurrentPatient.Pati_Weight = Convert.ToDecimal((double)nuWeight1.Value);
                else
                    CurrentPatient.Pati_Weight = null;
                if (nuShoeSize.Value != null)
                    CurrentPatient.Pati_FootSize = Convert.ToDecimal(nuShoeSize.Value);
                else
                    CurrentPatient.Pati_FootSize = null;

                // The last argument is true only for a new patient, whose Pati_ID is still null.
                string result = PodosatDataProvider.SavePatient(CurrentPatient, Tools.CurrentLanguage, CurrentPatient.Pati_ID == null);
                // A new patient comes back as "success#" followed by its id, so "success#42" sets
                // Pati_ID to "42"; plain "success" means an update; any other text is shown to the
                // user as an error.
                if (result.StartsWith("success#"))
                {
                    CurrentPatient.Pati_ID = result.Split('#')[1];
                    // Child lists are saved only after the patient has an id, since every list is
                    // stored under that id.
                    ManageSubEntities();
                    // From the agenda, the caller gets the new id through NewPatientCreated and
                    // the main patient window is not touched.
                    if(FromAgenda)
                    {
                        NewPatientCreated?.Invoke(CurrentPatient.Pati_ID);
                        return;
                    }
                    ((Tools.MainWindow) as PatientsMain).LoadPatients();
                    ((Tools.MainWindow) as PatientsMain).SelectPatient(CurrentPatient.Pati_ID);
                }
                else if (result == "success")
                {
                    ManageSubEntities();
                    if (FromAgenda)
                    {
                        NewPatientCreated?.Invoke(CurrentPatient.Pati_ID);
                        return;
                    }
                    // After an update the main window reloads the list, selects the patient,
                    // switches to edit mode and keeps the current tab.
                    if (Tools.MainWindow != null)
                    {
                        ((Tools.MainWindow)as PatientsMain)?.LoadPatients();
                        ((Tools.MainWindow)as PatientsMain)?.SelectPatient(CurrentPatient.Pati_ID);
                        ((Tools.MainWindow)as PatientsMain).CurrentMode = PatientsMain.Mode.Edit;
                        ((Tools.MainWindow)as PatientsMain).SetSelectedTabOfPatientView(tcTabs.SelectedIndex);
                    }
                }
                else
                {
                    LogManager.TorravexMessageBox(result, "Gartelin", true);
                    return;
                }
            }
            else
            {
                // The birth date gets the error border here too, since CheckTabControls checks it
                // only while visiting a required control of the first tab.
                if (dtBirthDate.SelectedDate == null)
                {
                    dtBirthDate.BorderBrush = Tools.BorderActiveBrush;
                }

                LogManager.TorravexMessageBox(Tools.FillRequiredFieldsMessage, ProductName, false);
            }
        }

        /// <summary>
        /// Looks for missing required fields
        /// </summary>
        /// <returns></returns>
        private bool CanSavePatient()
        {
            // Checks the first tab's panel as tab 0 and the other-information panel as tab 1, then
            // selects the first tab with a missing required value so the user sees it.
            bool canSave = true;
            CheckTabControls(spInformations, 0);
            CheckTabControls(spDivers, 1);

            bool TabMainInfosReady = !requiredEmptyTabs.Any(tab => tab == 0);
            bool TabSpecificsReady = !requiredEmptyTabs.Any(tab => tab == 1);
            // The medical-team tab is always treated as ready, so only the first two tabs can
            // block saving.
            bool TabProfilTargetedReady = true;

            if (!TabMainInfosReady || !TabSpecificsReady || !TabProfilTargetedReady)
            {
                canSave = false;

                if (TabMainInfosReady == false)
                {
                    tcTabs.SelectedIndex = 0;
                }
                else if (TabSpecificsReady == false)
                {
                    tcTabs.SelectedItem = tb_OtherInformations;
                }
                else if (TabProfilTargetedReady == false)
                {
                    tcTabs.SelectedItem = tb_MedicalTeam;
                }
            }

            return canSave;
        }

        /// <summary>
        /// Walks a panel and its nested panels; every Control whose Uid holds "*" gets its border
        /// reset and then the error border when it is empty, and the tab index is added once per
        /// empty control.
        /// </summary>
        private void CheckTabControls(Panel panel, int tabIndex)
        {
            foreach (object child in panel.Children)
            {
                if (child is Control)
                {
                    // A Control is not searched further, so required fields inside a Control that
                    // is not a Panel are not checked.
                    if ((child as Control).Uid.Contains("*"))
                    {
                        (child as Control).BorderBrush = Tools.ControlBorderBrush;
                        if (child is TextBox && (child as TextBox).Text.Length == 0)
                        {
                            (child as Control).BorderBrush = Tools.BorderActiveBrush;
                            requiredEmptyTabs.Add(tabIndex);
                        }
                        else if (child is ComboBox)
                        {
                            // A combo counts as empty with no selection or with a selected value
                            // of "none" or "".
                            if ((child as ComboBox).SelectedItem == null
                                || (child as ComboBox).SelectedValue.ToString() == "none"
                                || (child as ComboBox).SelectedValue.ToString() == "")
                            {
                                (child as Control).BorderBrush = Tools.BorderActiveBrush;
                                requiredEmptyTabs.Add(tabIndex);
                            }
                        }
                        else if (child is PodosatNumericUpDown)
                        {
                            // A numeric box counts as empty when it has no value or its value is
                            // 0.
                            if ((child as PodosatNumericUpDown).Value == null || (child as PodosatNumericUpDown).Value == 0)
                            {
                                (child as Control).BorderBrush = Tools.BorderActiveBrush;
                                requiredEmptyTabs.Add(tabIndex);
                            }
                        }

                        // Runs on every required control of the first tab, so a missing birth date
                        // can add index 0 several times; the duplicates are harmless because only
                        // Any is used on the list.
                        if (tabIndex == 0)
                        {
                            if (dtBirthDate.SelectedDate == null)
                            {
                                dtBirthDate.BorderBrush = Tools.BorderActiveBrush;
                                requiredEmptyTabs.Add(tabIndex);
                            }
                        }
                    }
                }
                else if (child is Panel)
                {
                    CheckTabControls(child as Panel, tabIndex);
                }
            }
        }

        /// <summary>
        /// after the saving of the entity we can save the sub entities
        /// </summary>
        private void ManageSubEntities()
        {
            // The pathologies, reminders, prescribers and insoles are saved in that order. An
            // exception stops the remaining steps and is logged and shown; the patient record
            // itself has already been saved.
            try
            {
                // Stores only pathology rows with a real id, skipping empty rows and the "none"
                // choice.
                List<string> selectedPathologies = new List<string>();
                foreach (object child in wpPathologies.Children)
                {
                    if (child is PathologieCombobox && !string.IsNullOrEmpty((child as PathologieCombobox).Path_ID) &&
                        (child as PathologieCombobox).Path_ID != "none")
                    {
                        selectedPathologies.Add((child as PathologieCombobox).Path_ID);
                    }
                }

                PodosatDataProvider.AssociatePathologies(CurrentPatient.Pati_ID, selectedPathologies);

                List<P7DataCenter.Reminder> reminders = new List<P7DataCenter.Reminder>();
                // Both saved reminder views and open editors that hold a reminder are sent.
                foreach (object child in spReminders.Children)
                {
                    if (child is PatientReminderView)
                        reminders.Add((child as PatientReminderView).CurrentReminder);
                    else if (child is PatientReminderEdit && ((child as PatientReminderEdit).CurrentReminder != null))
                        reminders.Add((child as PatientReminderEdit).CurrentReminder);
                }

                PodosatDataProvider.AssociateReminders(CurrentPatient.Pati_ID, reminders, Tools.CurrentPrat.Prac_ID);

                List<VPrescriber> medTeam = new List<VPrescriber>();
                string mainDoctorId = string.Empty;
                // Every prescriber row is sent; if several are marked as main doctor, the last one
                // wins, and with none the main doctor id stays empty.
                foreach (object child in spMedicalMember.Children)
                {
                    if (child is AddPrescriber)
                    {
                        VPrescriber vp = (child as AddPrescriber).CurrentPrescriber;
                        if ((child as AddPrescriber).MainDoctor)
                            mainDoctorId = (child as AddPrescriber).CurrentPrescriber.Pres_ID;
                        medTeam.Add(vp);
                    }
                }

                PodosatDataProvider.AssociatePrescribers(CurrentPatient.Pati_ID, medTeam, mainDoctorId);
                List<Patient_Template> assTem = new List<Patient_Template>();
                // A default template entry is built only when a template other than the first list
                // item is chosen or the shoe size is positive; a null shoe size makes the
                // comparison false.
                if (cmbAssociatedTemplate.SelectedIndex > 0 || nuShoeSize.Value > 0)
                {
                    Patient_Template first = new Patient_Template();
                    first.Pate_PatientID = CurrentPatient.Pati_ID;
                    if (cmbAssociatedTemplate.SelectedIndex > 0)
                    {
                        first.Pate_TemplateID = cmbAssociatedTemplate.SelectedValue.ToString();
                    }

                    if (nuShoeSize.Value != null && nuShoeSize.Value > 0)
                    {
                        // Convert.ToByte rounds to the nearest whole number, so 42.6 is stored as
                        // 43, and a value above 255 throws, which the catch below logs.
                        first.Pate_ShoeSize = Convert.ToByte(nuShoeSize.Value);
                    }

                    first.Pate_Default = true;
                    assTem.Add(first);
                }

                // Extra rows with neither a template nor a shoe size are skipped; the others are
                // added without the default flag.
                foreach (ucAssociatedTemplates p in spAssociatedTemplates.Children)
                {
                    if (p.TemplateCode == null && p.ShoeNumber == null)
                        continue;
                    Patient_Template other = new Patient_Template();
                    other.Pate_PatientID = CurrentPatient.Pati_ID;
                    other.Pate_ShoeSize = Convert.ToByte(p.ShoeNumber);
                    other.Pate_TemplateID = p.TemplateCode;
                    assTem.Add(other);
                }

                // The full list of default and extra templates is passed in one call for this
                // patient.
                P7DataCenter.PodosatDataProvider.ResetAssociatedTemplates(assTem, CurrentPatient.Pati_ID);
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "ManageSubEntities", true);
            }
        }

        /// <summary>
        /// The new row goes just before the last child of the panel, so that child stays at the
        /// end.
        /// </summary>
        private void imgNewPathologie_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            wpPathologies.Children.Insert(wpPathologies.Children.Count - 1, new PathologieCombobox(false));
        }

        /// <summary>
        /// Leaves edit mode without saving: the main window reloads the list, selects this patient
        /// again, switches to list mode and keeps the current tab. The button is hidden for new
        /// patients, which have no id yet.
        /// </summary>
        private void btnCancelEdit_Click(object sender, RoutedEventArgs e)
        {
            ((Tools.MainWindow) as PatientsMain)?.LoadPatients();
            ((Tools.MainWindow) as PatientsMain)?.SelectPatient(CurrentPatient.Pati_ID);
            ((Tools.MainWindow) as PatientsMain).CurrentMode = PatientsMain.Mode.List;
            ((Tools.MainWindow) as PatientsMain).SetSelectedTabOfPatientView(tcTabs.SelectedIndex);
        }

        /// <summary>
        /// The clicked image's Tag holds the caption family that the content manager edits for this
        /// combo; the dialog is modal.
        /// </summary>
        private void editProfessions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Window wn = new wndContentManager((sender as Image).Tag.ToString(), cmbProfession);
            wn.Closed += Cm_Closed;
            wn.ShowDialog();
        }

        /// <summary>
        /// Refills the combo the content manager worked on and keeps its current value selected;
        /// the combo must have a selection here, since its value is read.
        /// </summary>
        private void Cm_Closed(object sender, EventArgs e)
        {
            ComboBox cur = (sender as wndContentManager).CurrentCombobox;
            MultiLanguageHelper.FillCombobox(cur, (sender as wndContentManager).CurrentFamily, cur.SelectedValue.ToString(), true, false);
        }

        private void editSport1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Window wn = new wndContentManager((sender as Image).Tag.ToString(), cmbSport1);
            wn.Closed += Cm_Closed;
            wn.ShowDialog();
        }

        private void editSport2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Window wn = new wndContentManager((sender as Image).Tag.ToString(), cmbSport2);
            wn.Closed += Cm_Closed;
            wn.ShowDialog();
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
        /// Computes the body mass index as weight divided by the square of the height in metres,
        /// with the height divided by 100 first. For example, 70 and 175 give 70 / 1.75² ≈ 22.86,
        /// shown as "22.9" or "22,9" depending on the current culture. When either value is missing
        /// or not positive, the previous text stays.
        /// </summary>
        private void CalculateIMC()
        {
            if (nuHeight1 != null && nuWeight1 != null)
            {
                if (nuHeight1.Value != null && nuWeight1.Value != null)
                {
                    if (nuWeight1.Value > 0 && nuHeight1.Value > 0)
                    {
                        double imc = (double)nuWeight1.Value / Math.Pow((double)nuHeight1.Value / 100, 2);
                        txtIMC.Text = $"{imc:N1}";
                    }
                }


            }
        }

        /// <summary>
        /// Adds an empty template row ("none") that starts with the current shoe size, or 0 when
        /// none is set.
        /// </summary>
        private void imgAddAssociatedTemplate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (nuShoeSize.Value != null)
                spAssociatedTemplates.Children.Add(new ucAssociatedTemplates("none", nuShoeSize.Value));
            else
                spAssociatedTemplates.Children.Add(new ucAssociatedTemplates("none", 0));
        }

        private void imgEditCaption_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            wndCaptionEditor wc = new wndCaptionEditor((sender as Image).Tag.ToString());
            wc.Closed += Ce_Closed;
            wc.ShowDialog();
        }

        /// <summary>
        /// Refills the combos of the edited caption family; the empty third argument leaves no code
        /// preselected, so the current choice in those combos is reset.
        /// </summary>
        private void Ce_Closed(object sender, EventArgs e)
        {
            string family = (sender as wndCaptionEditor).Family;
            switch (family)
            {
                case "Pati_Sport":
                    MultiLanguageHelper.FillCombobox(cmbSport1, "Pati_Sport", "", true, false);
                    MultiLanguageHelper.FillCombobox(cmbSport2, "Pati_Sport", "", true, false);
                    break;
                case "Pati_Title":
                    MultiLanguageHelper.FillCombobox(cmbTitle, "Pati_Title", "", true, false);
                    break;
                case "Pati_Reason":
                    MultiLanguageHelper.FillCombobox(cmbReason, "Pati_Reason", "", true, false);
                    break;
                case "Pati_Profession":
                    MultiLanguageHelper.FillCombobox(cmbProfession, "Pati_Profession", "", true, false);
                    break;
            }

        }

        private void SetDateFormat(object sender, KeyEventArgs e)
        {
            Tools.SetDateFormat(sender, e);
        }

        /// <summary>
        /// Tab inside the pathology panel sends focus straight to the gender combo.
        /// </summary>
        private void wpPathologies_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
                cmbGender.Focus();
        }

        /// <summary>
        /// The reason combo is shown only while the status code is "inactive"; SavePatient still
        /// stores whatever reason is selected, even when the combo is hidden.
        /// </summary>
        private void cmbPatientStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbPatientStatus.SelectedItem != null && (cmbPatientStatus.SelectedItem as CaptionVM).Code == "inactive")
            {
                cmbReason.Visibility = Visibility.Visible;
            }
            else
                cmbReason.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Option 39 is needed for the card reader; the dialog is modal and its result is handled
        /// in Crw_Closed.
        /// </summary>
        private void imgCarte_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!OptionAvailable(39))
            {
                ShowVersionMessageBox();
                return;
            }
            CardReaderWindow crw = new CardReaderWindow();
            crw.Closed += Crw_Closed;
            crw.ShowDialog();
        }

        /// <summary>
        /// Only a positive dialog result refreshes the main window, which selects the
        /// application-wide current patient and switches to edit mode on the current tab.
        /// </summary>
        private void Crw_Closed(object sender, EventArgs e)
        {
            if ((sender as Window).DialogResult == true)
            {
                if (Tools.MainWindow != null)
                {
                    ((Tools.MainWindow as PatientsMain)).LoadPatients();
                    ((Tools.MainWindow as PatientsMain)).SelectPatient(PodosatControls.Tools.CurrentPatient.Pati_ID);
                    ((Tools.MainWindow as PatientsMain)).CurrentMode = PatientsMain.Mode.Edit;
                    (Tools.MainWindow as PatientsMain)?.SetSelectedTabOfPatientView(tcTabs.SelectedIndex);
                }
            }
        }

        /// <summary>
        /// The tag and colour are reset first, then any non-empty text is parsed as a mail address;
        /// a parse failure marks the box with the "error" tag read by SavePatient and takes its
        /// text colour from the save button's background. Empty text counts as valid.
        /// </summary>
        private void txtMail_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                txtMail.Foreground = txtMobile.Foreground;
                txtMail.Tag = "ok";
                if (txtMail.Text.Length > 0)
                {
                    var ma = new System.Net.Mail.MailAddress(txtMail.Text);
                }
            }
            catch (Exception)
            {
                txtMail.Tag = "error";
                txtMail.Foreground = btnSavePatient.Background;
            }
        }

        /// <summary>
        /// Colours the indicator border from the index text each time it changes, including changes
        /// made by CalculateIMC.
        /// </summary>
        private void txtIMC_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetImcColor(brdIndicator, txtIMC.Text);
        }
        /// <summary>
        /// Gets value of the textbox before the key is up.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtPhoneFormat_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Runs before the key changes the text, so the stored value is the last accepted text.
            lastModifiedPhone = (sender as TextBox).Text;
        }

        /// <summary>
        /// Checks wether the text has forbiden character
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scans each character against allowedChars; one bad character rejects the whole
            // change. For example, typing "a" after "06 12" restores "06 12".
            bool forbidden = false;
            string text = (sender as TextBox).Text;
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (!allowedChars.Contains(c.ToString()))
                {
                    forbidden = true;
                    break;
                }
            }

            // The handler is detached while the old text is put back, so the restore does not run
            // this check again; the caret moves to the end of the restored text.
            if (forbidden)
            {
                (sender as TextBox).TextChanged -= txtPhone_TextChanged;
                (sender as TextBox).Text = lastModifiedPhone;
                (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;
                (sender as TextBox).TextChanged += txtPhone_TextChanged;
            }
        }

        /// <summary>
        /// Checks wether the text has forbiden character
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtWithoutAccent_TextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as TextBox).TextChanged -= TxtWithoutAccent_TextChanged;
            (sender as TextBox).Text = Tools.RemoveAccents((sender as TextBox).Text);
            (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;
            // The handler is detached for the whole method because the text is set up to two
            // times: first with accents removed, then back to the previous value when any
            // character is outside allowedNameChars. The comparison is case-sensitive, so typing
            // "Du" rejects the "u" and restores "D".
            bool forbidden = false;
            string text = (sender as TextBox).Text;
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (!allowedNameChars.Contains(c.ToString()))
                {
                    forbidden = true;
                    break;
                }
            }

            if (forbidden)
            {
                (sender as TextBox).Text = lastModifiedNameField;
                (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;
            }
            (sender as TextBox).TextChanged += TxtWithoutAccent_TextChanged;
        }

        /// <summary>
        /// Gets value of the textbox before the key is up.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtWithoutAccent_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keeps the text from before the key press for TxtWithoutAccent_TextChanged to
            // restore.
            lastModifiedNameField = (sender as TextBox).Text;
        }

        /// <summary>
        /// Checks postcode for city combobox loading
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtPostCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every postcode change clears the city list and its selection; a lookup by postcode
            // runs once the text is longer than two characters, so "75" clears while "750" loads
            // and opens the list. Errors are logged.
            try
            {
                cmbCity.ItemsSource = null;
                cmbCity.SelectedIndex = -1;

                if (txtPostCode.Text.Length > 2)
                {
                    cmbCity.ItemsSource = PodosatDataProvider.GetCitiesByPostcode(txtPostCode.Text);
                    cmbCity.IsDropDownOpen = true;
                }
            }
            catch (Exception exception)
            {
                LogManager.ParseError(exception, "PostCodeChanged", false);
            }
        }

        /// <summary>
        /// Each key stops the timer, and it is restarted only when the city text is longer than two
        /// characters, so a lookup runs 500 ms after the last qualifying key.
        /// </summary>
        private void cmbCity_KeyUp(object sender, KeyEventArgs e)
        {
            tmrSearch.Stop();
            if (cmbCity.Text.Length > 2)
            {
                tmrSearch.Start();
            }

        }
        /// <summary>
        /// Get city name in source textbox
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">elapsed event</param>
        private void TmrSearch_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on a worker thread, so the timer is stopped there and
            // the lookup and list update are handed to the UI thread.
            tmrSearch.Stop();

            //You can`t do UI update to a thread, so we`ve to use dispatch 
            this.Dispatcher.BeginInvoke(new Action(() => 
            {
                List<P7DataCenter.CustomClasses.CustomItem> cityList;

                if (searchFromPostCode)
                {
                    cityList = PodosatDataProvider.GetCitiesByPostcode(txtPostCode.Text);
                }
                else
                {
                    cityList = PodosatDataProvider.GetCitiesByName(cmbCity.Text);
                }

                // Setting the source to null first makes the combo take the new list even when it
                // is the same list object.
                cmbCity.ItemsSource = null;
                cmbCity.ItemsSource = cityList;
                cmbCity.IsDropDownOpen = true;
                cmbCity.Focus(); //http://stackoverflow.com/questions/3810224/wpf-focus-of-a-combobox

            }));

        }

        private void cmbCity_DropDownClosed(object sender, EventArgs e)
        {
            // Copies the chosen city's postcode, stored in the item's Tag, into the postcode box
            // when it differs and is not "none"; the postcode handler is detached so the city list
            // is not cleared and reloaded.
            if (cmbCity.SelectedItem != null && ((CustomItem)cmbCity.SelectedItem).Value != "none" && txtPostCode.Text != ((CustomItem)cmbCity.SelectedItem).Tag)
            {
                //Remove event to prevent infinite loop
                txtPostCode.TextChanged -= txtPostCode_TextChanged;

                //Change combobox value
                txtPostCode.Text = ((CustomItem)cmbCity.SelectedItem).Tag;

                //Re-create event
                txtPostCode.TextChanged += txtPostCode_TextChanged;
            }
            // The list shows "CombinedValue" while open and "Display" once closed.
            cmbCity.DisplayMemberPath = "Display";
        }

        private void cmbCity_DropDownOpened(object sender, EventArgs e)
        {
            cmbCity.DisplayMemberPath = "CombinedValue";
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clears every patient lock held by the current practitioner, not only the one taken
            // in Layoutroot_Loaded.
            if(Tools.CurrentPrat != null)
                PodosatDataProvider.ClearLockRecordsByEntityName(Tools.CurrentPrat.Prac_ID, "patient");
        }

        private void imgCityPlus_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The country for a new city comes from the practitioner, then from the selected
            // country, and finally defaults to "FR".
            string currentCountry = Tools.CurrentPrat.Prac_Country;
            if (string.IsNullOrEmpty(currentCountry) && cmbCountry.SelectedValue != null)
                currentCountry = cmbCountry.SelectedValue.ToString(); 

            if (string.IsNullOrEmpty(currentCountry)) currentCountry = "FR";
            Window cc = new CityCreator(txtPostCode.Text, currentCountry);
            cc.Closed += Cc_Closed;
            cc.ShowDialog();
        }

        private void Cc_Closed(object sender, EventArgs e)
        {
            // On success the postcode box is emptied and set again, so the city list is reloaded
            // even when the postcode did not change; the new city is then in the list and can be
            // selected by its id, and the drop-down opened by the reload is closed.
            if ((sender as Window).DialogResult == true)
            {
                txtPostCode.Text = "";
                City final = (sender as CityCreator).City;
                txtPostCode.Text = final.City_PostCode;
                cmbCity.SelectedValue = final.City_ID;
                cmbCity.IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Handler for the creation of a new patient.
        /// </summary>
        /// <param name="patientId">Identifier of the saved patient</param>
        public delegate void NewPatientCreatedEventHandler(string patientId);
    }
}
