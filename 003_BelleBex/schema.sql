-- Firebird schema of BelleBex's database: the exam and global parameters that UserMethods reads and writes, and the
-- caption table (LANGUE) that DataBaseWorker reads. Run with isql-fb -ch UTF8 on an empty database (see .ci/run).

CREATE TABLE EXAMPARAMETERS
(
    NAME VARCHAR(100) NOT NULL,
    PARAM VARCHAR(4000),
    USERID INTEGER NOT NULL,
    CONSTRAINT PK_EXAMPARAMETERS PRIMARY KEY (NAME, USERID)
);

CREATE TABLE GLOBALPARAMETERS
(
    NAME VARCHAR(100) NOT NULL,
    PARAM VARCHAR(4000),
    USERID VARCHAR(50) NOT NULL,
    CONSTRAINT PK_GLOBALPARAMETERS PRIMARY KEY (NAME, USERID)
);

-- Libellés des contrôles : CODE = nom du contrôle, un texte par langue
CREATE TABLE LANGUE
(
    CODE VARCHAR(100) NOT NULL,
    FR VARCHAR(500),
    EN VARCHAR(500),
    CS VARCHAR(500),
    ES VARCHAR(500),
    CONSTRAINT PK_LANGUE PRIMARY KEY (CODE)
);

-- Les menus de ucDraw
INSERT INTO LANGUE (CODE, FR, EN, CS, ES) VALUES ('miFile', 'Fichier', 'File', 'Soubor', 'Archivo');
INSERT INTO LANGUE (CODE, FR, EN, CS, ES) VALUES ('menuEdit', 'Edition', 'Edit', 'Úpravy', 'Edición');
INSERT INTO LANGUE (CODE, FR, EN, CS, ES) VALUES ('menuTools', 'Outils', 'Tools', 'Nástroje', 'Herramientas');
INSERT INTO LANGUE (CODE, FR, EN, CS, ES) VALUES ('menuDimensions', 'Dimensions', 'Dimensions', 'Rozměry', 'Dimensiones');
INSERT INTO LANGUE (CODE, FR, EN, CS, ES) VALUES ('MenuImage', 'Image', 'Image', 'Obrázek', 'Imagen');
INSERT INTO LANGUE (CODE, FR, EN, CS, ES) VALUES ('MenuPref', 'Préférences', 'Preferences', 'Předvolby', 'Preferencias');

COMMIT;
