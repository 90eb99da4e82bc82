/*
 * Shows the left and right insole designs of one workshop project in two viewers and exports them
 * as STL or OBJ files to a folder the user picks. The constructor loads the project and fixes its
 * folder, and Loaded prepares both viewers and opens the saved design scenes. An export writes the
 * design scenes as shown, swaps in the production STL meshes, which are rotated and raised for
 * mono-block types, and writes those too. It then reloads the design scenes so the viewers end as
 * they began. Every file goes through ExportScene, which picks the writer from the file extension.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;

using devDept.Geometry;
using devDept.Eyeshot.Translators;
using System.IO;
using Path = System.IO.Path;
using System.Runtime.InteropServices;
using P7DataCenter;
using CallaTia.Helpers;
using PodosatControls;
using PodosatLogManager;
using Telerik.Windows.Controls;

namespace CallaTia.ExportPart {
    /// <summary>
    /// Interaction logic for STLExporter.xaml
    /// </summary>
    public partial class STLExporter : UserControl {
        /// <summary>
        /// Loaded once in the constructor; the export reads its patient ID, project type and
        /// template thickness from it.
        /// </summary>
        private WorkshopProject CurrentProject;

        string projectRoot;
        public STLExporter(string projectID) {
            InitializeComponent();

            CurrentProject = PodosatDataProvider.GetWorkshopProjectByID(projectID);

            // Folder Tools.AppointmentRoot/<appointment ID>/InsoleProjects/<projectID>, which must
            // hold Left.eye, Right.eye, Left_ToProduce.stl and Right_ToProduce.stl.
            projectRoot = Path.Combine(Tools.AppointmentRoot, Tools.CurrentAppointment.Appo_ID, "InsoleProjects", projectID);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            MultiLanguageHelper.InitialiseUserInterface(Layoutroot, "Exporter");

            // Both controls are created before any view setting or file load below touches them.
            designLeft.CreateControl();
            designRight.CreateControl();

            designLeft.ActionMode = actionType.SelectVisibleByPick;
            designRight.ActionMode = actionType.SelectVisibleByPick;

            designLeft.Rendered.ShowEdges = false;
            designRight.Rendered.ShowEdges = false;

            designLeft.ActiveViewport.SetView(viewType.Front);
            designRight.ActiveViewport.SetView(viewType.Back);

            OpenFiles();
        }

        private void OpenFiles() {            
            designLeft.OpenFile(Path.Combine(projectRoot, "Left.eye"));
            designRight.OpenFile(Path.Combine(projectRoot, "Right.eye"));

            // Both viewers get the same fixed camera orientation after each load, and ZoomFit then
            // frames the loaded model.
            designLeft.ActiveViewport.Camera.Rotation = new devDept.Geometry.Quaternion(0.12940952255126034, 0.2241438680420134, 0.4829629131445341, 0.8365163037378079);
            designRight.ActiveViewport.Camera.Rotation = new devDept.Geometry.Quaternion(0.12940952255126034, 0.2241438680420134, 0.4829629131445341, 0.8365163037378079);

            designLeft.ZoomFit();
            designRight.ZoomFit();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e) {
            // The clicked button's Tag gives the format: Tag "stl" gives ".stl". Only ".stl" and
            // ".obj" produce a file in ExportScene; any other tag writes nothing.
            string extension = "." + (sender as System.Windows.Controls.Button).Tag.ToString();

            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.RootFolder = Environment.SpecialFolder.Desktop;
            dialog.ShowNewFolderButton = true;
            dialog.ShowDialog();

            // Only a non-empty selected folder leads to an export; otherwise the click does
            // nothing more.
            if (string.IsNullOrEmpty(dialog.SelectedPath) == false) {
                //Saving exported stl files
                try {
                    // The side and "final view" captions come in the current language and become
                    // part of the file names.
                    string leftID = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "position", "left");
                    string rightID = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "position", "right");
                    string FinalView = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "text", "finalview");

                    //Creating export folder
                    Patient currentPatient = PodosatDataProvider.GetPatientByID(CurrentProject.Proj_PatientID);
                    // The folder is named FirstName_LastName_ followed by the time in the format
                    // dd_MM_yyyy_HH_mm_ss, so exports made at least a second apart go to separate
                    // folders.
                    string exportFolder = currentPatient.Pati_FirstName + "_" + currentPatient.Pati_LastName + "_" + string.Format("{0:dd_MM_yyyy_HH_mm_ss}", DateTime.Now);

                    string exportPath = Path.Combine(dialog.SelectedPath, exportFolder);

                    if (!Directory.Exists(exportPath)) {
                        Directory.CreateDirectory(exportPath);
                    }

                    // First pair: the design scenes as loaded from the .eye files, named "<final
                    // view>_<side><ext>".
                    ExportScene(designLeft, Path.Combine(exportPath, FinalView + "_" + leftID + extension));
                    ExportScene(designRight, Path.Combine(exportPath, FinalView + "_" + rightID + extension));

                    // The design scenes are removed so that only the production mesh is in each
                    // viewer for the second export.
                    designLeft.Entities.Clear();
                    designRight.Entities.Clear();

                    RefreshDesign(designLeft);
                    RefreshDesign(designRight);

                    //Opening produce stl files
                    OpenStl(designLeft, Path.Combine(projectRoot, "Left_ToProduce.stl"));
                    OpenStl(designRight, Path.Combine(projectRoot, "Right_ToProduce.stl"));

                    //Rotate entity if project type is mono block
                    if (CurrentProject.Proj_Type == "MONO-BLOCK-PRINTED" || CurrentProject.Proj_Type == "MONO-BLOCK-MILLED") {
                        Helpers.EyeshotHelper.RotateEntityYAxis(designLeft.Entities[0]);
                        Helpers.EyeshotHelper.RotateEntityYAxis(designRight.Entities[0]);

                        // Raises the mesh along Z by the template thickness, or by 2 when none is
                        // set: a thickness of 3.5 moves it up 3.5.
                        designLeft.Entities[0].Translate(0, 0, CurrentProject.Proj_TemplateThickness.HasValue ? Convert.ToDouble(CurrentProject.Proj_TemplateThickness.Value) : 2);
                        designRight.Entities[0].Translate(0, 0, CurrentProject.Proj_TemplateThickness.HasValue ? Convert.ToDouble(CurrentProject.Proj_TemplateThickness.Value) : 2);
                    }

                    RefreshDesign(designLeft);
                    RefreshDesign(designRight);
                    
                    // Second pair: the production meshes, named by the side caption alone.
                    ExportScene(designLeft, Path.Combine(exportPath, leftID + extension));
                    ExportScene(designRight, Path.Combine(exportPath, rightID + extension));

                    designLeft.Entities.Clear();
                    designRight.Entities.Clear();

                    RefreshDesign(designLeft);
                    RefreshDesign(designRight);

                    // Reloads the .eye scenes, so the viewers again show the designs with the
                    // fixed camera.
                    OpenFiles();

                    // Opens the new export folder in the system shell.
                    System.Diagnostics.Process.Start(exportPath);
                } catch (System.Exception ex) {
                    // Any failure is logged through ParseError; files already written before the
                    // failure stay in the folder.
                    LogManager.ParseError(ex, "ExportSTLFiles", true);
                }
            }
        }

        /// <summary>
        /// Regenerates and redraws both viewers whatever design is passed, so a single call
        /// refreshes both.
        /// </summary>
        private void RefreshDesign(Design design) {
            designLeft.Entities.Regen();
            designRight.Entities.Regen();

            designLeft.Invalidate();
            designRight.Invalidate();
        }

        private void OpenStl(Design design, string fileName) {
            ReadFileAsync reader;

             // The STL is read on the calling thread by DoWork, and AddTo then adds its entities
             // to the given viewer.
             reader = new ReadSTL(fileName);
            
            if (reader != null) {
                reader.DoWork();
                reader.AddTo(design);
            }
        }
                
        /// <summary>
        /// Chooses the writer by extension; the comparison is exact, so ".STL" in upper case
        /// matches no case and writes nothing.
        /// </summary>
        private void ExportScene(devDept.Eyeshot.Control.Design design, string fileName) {
            string ext = Path.GetExtension(fileName);

            switch (ext) {
                case ".stl":
                    ExportSceneStl(design, fileName);
                    break;
                case ".obj":
                    ExportSceneObj(design, fileName);
                    break;
            }
        }

        private void ExportSceneStl(Design design, string fileName) {
            WriteParams wp = new WriteParams(design, false, false);
            WriteSTL writeTool = new WriteSTL(wp, fileName, false);
            // DoWork runs the STL writer on the calling thread, so the file exists when
            // ExportSceneStl returns.
            writeTool.DoWork();
        }

        private void ExportSceneObj(Design design, string fileName) {
            //This call exports materials into a material file with a .mtl extension            
            WriteParamsWithMaterials wp = new WriteParamsWithMaterials(design, false, false);            
            WriteOBJ writeTool = new WriteOBJ(wp, fileName);
            // Here the writer runs through the design's DoWork rather than being called directly
            // as in ExportSceneStl.
            design.DoWork(writeTool);
        }
    }
}
