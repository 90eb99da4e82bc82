-- P7DataCenter: the tables the program reads, and the plainest seed rows the screens need.
-- Ids are text; new rows get a uuid.

CREATE TABLE practitioner (
    prac_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    prac_firstname text,
    prac_lastname text,
    prac_agencyid text,
    prac_headquarterid text,
    prac_country text,
    prac_profilid text,
    prac_language text
);

CREATE TABLE patient (
    pati_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    pati_fullname text,
    pati_firstname text,
    pati_lastname text,
    pati_usedname text,
    pati_birthplace text,
    pati_birthdate timestamp,
    pati_practicionerid text,
    pati_gender text,
    pati_title text,
    pati_countrycode text,
    pati_address text,
    pati_postcode text,
    pati_cityid text,
    pati_phonenumber text,
    pati_mobilenumber text,
    pati_officenumber text,
    pati_height numeric,
    pati_weight numeric,
    pati_footsize numeric,
    pati_mailaddress text,
    pati_firstnameifdiff text,
    pati_lastnameifdiff text,
    pati_securitynumber text,
    pati_various1 text,
    pati_various2 text,
    pati_various3 text,
    pati_various4 text,
    pati_profession text,
    pati_sport1 text,
    pati_sport2 text,
    pati_remark text,
    pati_status text,
    pati_reason text,
    pati_imc text,
    pati_familialcadre text,
    pati_lifeline text,
    pati_createddate timestamp,
    pati_updateddate timestamp,
    pati_createdby text,
    pati_updatedby text,
    pati_agencyid text,
    pati_headquarterid text,
    pati_senttofreestep timestamp,
    pati_senttosigmars timestamp
);

-- The insoles of a patient, in the order they were written (the default row first).
CREATE TABLE patient_template (
    pate_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    pate_patientid text NOT NULL,
    pate_templateid text,
    pate_shoesize smallint,
    pate_default boolean,
    pate_order int
);

CREATE TABLE profilfieldconfiguration (
    conf_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    conf_profilid text NOT NULL,
    conf_fieldname text NOT NULL,
    conf_view boolean,
    conf_edit boolean,
    conf_required boolean,
    UNIQUE (conf_profilid, conf_fieldname)
);

CREATE TABLE parameter (
    param_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    param_profilid text NOT NULL,
    param_name text NOT NULL,
    param_value text
);

CREATE TABLE pathology (
    path_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    path_name text
);

CREATE TABLE patient_pathology (
    papa_patientid text NOT NULL,
    papa_pathologyid text NOT NULL
);

CREATE TABLE reminder (
    remi_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    remi_patientid text NOT NULL,
    remi_date timestamp,
    remi_text text,
    remi_createdby text
);

CREATE TABLE city (
    city_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    city_postcode text,
    city_name text,
    city_countrycode text
);

CREATE TABLE prescriber (
    pres_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    pres_fullname text,
    pres_typecode text
);

CREATE TABLE patient_prescriber (
    papr_patientid text NOT NULL,
    papr_prescriberid text NOT NULL,
    papr_typecode text,
    papr_maindoctor boolean
);

-- Records a practitioner has open ("patient", "consultation"...).
CREATE TABLE record_lock (
    lock_pracid text NOT NULL,
    lock_entity text NOT NULL,
    lock_entityid text NOT NULL,
    lock_date timestamp DEFAULT now()
);

-- Captions of a family (a combo box's list or a screen's labels), one row per language.
CREATE TABLE caption (
    capt_family text NOT NULL,
    capt_code text NOT NULL,
    capt_lang text NOT NULL,
    capt_caption text,
    capt_order int DEFAULT 0,
    PRIMARY KEY (capt_family, capt_code, capt_lang)
);

CREATE TABLE workshopproject (
    proj_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    proj_patientid text,
    proj_type text,
    proj_templatethickness numeric
);

CREATE TABLE appointment (
    appo_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    appo_patientid text,
    appo_practicionerid text,
    appo_startdate timestamp NOT NULL,
    appo_subject text
);

-- Report templates: default ones have no practitioner, custom ones belong to a practitioner.
CREATE TABLE zalsatiareporttemplates (
    temp_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    temp_name text,
    temp_modulcode text,
    temp_practicionerid text,
    temp_hasheader boolean,
    temp_hasfooter boolean
);

CREATE TABLE zalsatiatemplaterows (
    row_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    row_templateid text NOT NULL,
    row_order int NOT NULL,
    row_columncount int NOT NULL
);

CREATE TABLE zalsatiarowcontent (
    cont_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    cont_rowid text NOT NULL,
    cont_columindex int NOT NULL,
    cont_content text
);

CREATE TABLE zalsatiareporttemplatestaticcontent (
    stco_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    stco_practicionerid text,
    stco_type text,
    stco_content text
);

-- Comparison prints queued for a patient: a report module code and the two exams compared.
CREATE TABLE printingqueue (
    prqu_id text PRIMARY KEY DEFAULT gen_random_uuid()::text,
    prqu_patientid text,
    prqu_code text,
    prqu_id1 text,
    prqu_id2 text
);

-- The values of an exam, by name (the dynamic fields of the reports).
CREATE TABLE examvalue (
    exva_examid text NOT NULL,
    exva_name text NOT NULL,
    exva_value text,
    PRIMARY KEY (exva_examid, exva_name)
);

-- Seed rows.

INSERT INTO practitioner VALUES ('prac1', 'Marie', 'DUPONT', 'agency1', 'hq1', 'FR', 'admin', 'fr');

-- One patient with an appointment and a workshop project, for the examples.
-- Names in upper case, as PatientEdit's name filter lets them through.
INSERT INTO patient (pati_id, pati_fullname, pati_firstname, pati_lastname, pati_birthdate, pati_practicionerid, pati_gender,
    pati_title, pati_countrycode, pati_status, pati_footsize)
VALUES ('pati1', 'JEAN MARTIN', 'JEAN', 'MARTIN', '1970-05-12', 'prac1', 'male', 'mr', 'FR', 'active', 42);
INSERT INTO appointment (appo_id, appo_patientid, appo_practicionerid, appo_startdate, appo_subject)
VALUES ('appo1', 'pati1', 'prac1', '2024-01-15 09:00', 'Consultation');
INSERT INTO workshopproject (proj_id, proj_patientid, proj_type, proj_templatethickness)
VALUES ('proj1', 'pati1', 'MONO-BLOCK-MILLED', 2);

INSERT INTO parameter (param_profilid, param_name, param_value) VALUES
    ('admin', 'Divers_Text_1', 'Divers 1'),
    ('admin', 'Divers_Text_2', 'Divers 2'),
    ('admin', 'Divers_Text_3', 'Divers 3'),
    ('admin', 'Divers_Text_4', 'Divers 4');

-- The last name is required on the patient screen (which then also requires the birth date).
INSERT INTO profilfieldconfiguration (conf_profilid, conf_fieldname, conf_view, conf_edit, conf_required)
VALUES ('admin', 'Pati_LastName', true, true, true);

INSERT INTO city (city_postcode, city_name, city_countrycode) VALUES
    ('75001', 'Paris', 'FR'),
    ('69001', 'Lyon', 'FR'),
    ('13001', 'Marseille', 'FR');

INSERT INTO pathology (path_id, path_name) VALUES
    ('hallux-valgus', 'Hallux valgus'),
    ('flat-foot', 'Pied plat'),
    ('diabetes', 'Diabète');

INSERT INTO prescriber (pres_id, pres_fullname, pres_typecode) VALUES ('pres1', 'Dr Jean MARTIN', 'doctor');

-- Captions: (family, code, order, fr, en).
INSERT INTO caption (capt_family, capt_code, capt_lang, capt_caption, capt_order)
SELECT family, code, lang, cap, ord
FROM (VALUES
    ('Pati_Gender', 'male', 1, 'Homme', 'Male'),
    ('Pati_Gender', 'female', 2, 'Femme', 'Female'),
    ('Pati_Title', 'mr', 1, 'M.', 'Mr'),
    ('Pati_Title', 'mrs', 2, 'Mme', 'Mrs'),
    ('Pati_Status', 'active', 1, 'Actif', 'Active'),
    ('Pati_Status', 'inactive', 2, 'Inactif', 'Inactive'),
    ('Pati_Reason', 'moved', 1, 'Déménagement', 'Moved'),
    ('Pati_Reason', 'deceased', 2, 'Décès', 'Deceased'),
    ('Template', 'sport', 1, 'Semelle sport', 'Sport insole'),
    ('Template', 'city', 2, 'Semelle ville', 'City insole'),
    ('Pati_Profession', 'employee', 1, 'Employé', 'Employee'),
    ('Pati_Profession', 'retired', 2, 'Retraité', 'Retired'),
    ('Pati_Sport', 'running', 1, 'Course à pied', 'Running'),
    ('Pati_Sport', 'football', 2, 'Football', 'Football'),
    ('Country', 'FR', 1, 'France', 'France'),
    ('Country', 'BE', 2, 'Belgique', 'Belgium'),
    ('Country', 'CH', 3, 'Suisse', 'Switzerland'),
    ('messages', 'wrongemailformat', 0, 'Le format de l''adresse e-mail est incorrect.', 'The e-mail address is not valid.'),
    ('messages', 'none', 0, 'Aucun', 'None'),
    ('messages', 'lockedby', 0, 'Dossier ouvert par', 'Record opened by'),
    ('position', 'left', 1, 'gauche', 'left'),
    ('position', 'right', 2, 'droite', 'right'),
    ('text', 'finalview', 0, 'vue finale', 'final view'),
    ('AppointmentHistory', 'tbHistory', 1, 'Historique', 'History'),
    ('AppointmentHistory', 'tbList', 2, 'Liste des consultations', 'Appointments'),
    ('Pres_Type', 'doctor', 1, 'Médecin traitant', 'General practitioner'),
    ('Divers', 'tbMeasures', 1, 'Mesures', 'Measures'),
    ('Divers', 'tbLivingEnvironment', 2, 'Cadre de vie', 'Life environment'),
    ('Divers', 'tbOtherInformations', 3, 'Autres informations', 'Other informations'),
    ('Divers', 'tbReminder', 4, 'Rappels', 'Reminders'),
    ('Divers', 'tbDivers', 5, 'Divers', 'Various')
) AS t(family, code, ord, fr, en)
CROSS JOIN LATERAL (VALUES ('fr', fr), ('en', en)) AS l(lang, cap);

-- Labels of the patient screen (Uid keys).
INSERT INTO caption (capt_family, capt_code, capt_lang, capt_caption)
SELECT 'PatientEdit', code, lang, cap
FROM (VALUES
    ('New patient', 'Nouveau patient'), ('Used name', 'Nom d''usage'), ('Last name', 'Nom'), ('First name', 'Prénom'),
    ('Gender', 'Sexe'), ('Title', 'Civilité'), ('Birth date', 'Date de naissance'), ('Main informations', 'Informations principales'),
    ('Birth place', 'Lieu de naissance'), ('Linked practitioner', 'Praticien lié'), ('Contact details', 'Coordonnées'),
    ('Address', 'Adresse'), ('Post code', 'Code postal'), ('Mobile', 'Portable'), ('Phone', 'Téléphone'),
    ('Office phone', 'Téléphone professionnel'), ('Insurance', 'Assurance'), ('Insured last name', 'Nom de l''assuré'),
    ('Insured first name', 'Prénom de l''assuré'), ('Security number', 'Numéro de sécurité sociale'), ('City', 'Ville'),
    ('Country', 'Pays'), ('E-mail', 'E-mail'), ('Household', 'Foyer'), ('Reminders', 'Rappels'), ('Cancel', 'Annuler'),
    ('Validate', 'Valider'), ('New reminder', 'Nouveau rappel'), ('Characteristics', 'Caractéristiques'),
    ('Height (cm)', 'Taille (cm)'), ('Weight (kg)', 'Poids (kg)'), ('BMI', 'IMC'), ('Shoe size', 'Pointure'),
    ('Associated insole', 'Semelle associée'), ('Life environment', 'Cadre de vie'), ('Family environment', 'Cadre familial'),
    ('Way of life', 'Mode de vie'), ('Other informations', 'Autres informations'), ('Profession', 'Profession'),
    ('Sport 1', 'Sport 1'), ('Sport 2', 'Sport 2'), ('Status', 'Statut'), ('Reason', 'Motif'), ('Various 1', 'Divers 1'),
    ('Various 2', 'Divers 2'), ('Various 3', 'Divers 3'), ('Various 4', 'Divers 4'), ('Remark', 'Remarque'),
    ('New member', 'Nouveau membre'), ('Save', 'Enregistrer')
) AS t(code, fr)
CROSS JOIN LATERAL (VALUES ('fr', fr), ('en', code)) AS l(lang, cap);

-- Tab headers of the patient screen (by name).
INSERT INTO caption (capt_family, capt_code, capt_lang, capt_caption)
SELECT 'PatientEdit', code, lang, cap
FROM (VALUES
    ('tb_GeneralInformations', 'Informations générales', 'General informations'),
    ('tb_OtherInformations', 'Autres informations', 'Other informations'), ('tb_Anamnese', 'Anamnèse', 'Anamnesis'),
    ('tb_MedicalTeam', 'Équipe médicale', 'Medical team'), ('tbDocumentManager', 'Documents', 'Documents')
) AS t(code, fr, en)
CROSS JOIN LATERAL (VALUES ('fr', fr), ('en', en)) AS l(lang, cap);

-- The default report templates (one row of one column each) and their "-compare" forms.
INSERT INTO zalsatiareporttemplates (temp_id, temp_name, temp_modulcode, temp_hasheader, temp_hasfooter)
SELECT c, n, c, true, true
FROM (VALUES
    ('aofas-for-hallux', 'AOFAS hallux'), ('aofas-for-toes', 'AOFAS orteils'), ('f-cait-left', 'F-CAIT gauche'),
    ('f-cait-right', 'F-CAIT droit'), ('ffi-f', 'FFI-F'), ('lefs', 'LEFS'), ('sf12', 'SF-12')
) AS t(code, name)
CROSS JOIN LATERAL (VALUES (code, name), (code || '-compare', name || ' (comparaison)')) AS l(c, n);

INSERT INTO zalsatiatemplaterows (row_id, row_templateid, row_order, row_columncount)
SELECT temp_id || '-row1', temp_id, 1, 1 FROM zalsatiareporttemplates;

INSERT INTO zalsatiarowcontent (cont_rowid, cont_columindex, cont_content)
SELECT temp_id || '-row1', 0, '<h1>' || temp_name || '</h1>' FROM zalsatiareporttemplates;

-- SF-12 also has a heading row of two columns before its body.
INSERT INTO zalsatiatemplaterows (row_id, row_templateid, row_order, row_columncount) VALUES ('sf12-row0', 'sf12', 0, 2);
INSERT INTO zalsatiarowcontent (cont_rowid, cont_columindex, cont_content) VALUES
    ('sf12-row0', 1, '<p>Date</p>'),
    ('sf12-row0', 0, '<p>Questionnaire SF-12</p>');
