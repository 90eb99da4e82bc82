/*
 * Main window of a workshop tool for choosing scanned foot projects and turning them into milling
 * output. Projects come from a database list; their archives are downloaded from a web service on
 * first use and extracted under StaticValues.DownloadPath. Pairs added to the table are kept in
 * FrameList and shown one per slot in GridList. Starting the "sbProcess" storyboard is the only
 * way to generate: when it completes, each pair's left and right meshes are placed side by side in
 * mdlProcess, saved as one STL, passed to a tool path window and, outside ISO mode, written as
 * G-code. The production type chosen at startup or by the radio buttons decides which list and
 * columns appear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CallaTia.EF;
using CallaTia.ExportPart;
using CallaTia.Helpers;
using CallaTia.UserControls;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using P7DataCenter;
using PodosatControls;
using PodosatControls.Podosat7WebService;
using PodosatLogManager;
using Telerik.Windows.Controls;
using Color = System.Drawing.Color;
using Entity = devDept.Eyeshot.Entities.Entity;
using Tools = PodosatControls.Tools;

namespace CallaTia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Animation shown while a job is prepared; its Completed handler does the generation, so
        /// it must be started with brdProcess made visible.
        /// </summary>
        private Storyboard sbProcess;
        /// <summary>
        /// Web service client, used by DownloadFiles to fetch project archives.
        /// </summary>
        private ServiceClient sc = null;
        /// <summary>
        /// Pairs queued for generation, in slot order; built in Window_Loaded, so it is null before
        /// the window has loaded.
        /// </summary>
        public List<ucFramePresenter> FrameList { get; set; }
        /// <summary>
        /// The 18 slots of the table; slot i always shows FrameList[i] after RefreshGrids.
        /// </summary>
        public List<Grid> GridList { get; set; }
        /// <summary>
        /// Manufacturing type of this station: "CF", "ISO" or "SM" as stored in the poste record;
        /// compared case-insensitively in most places.
        /// </summary>
        public string productionType { get; set; } = string.Empty;
        public MainWindow()
        {
            InitializeComponent();
            sbProcess = (Storyboard)TryFindResource("sbProcess");
            sbProcess.Completed += SbProcess_Completed;
            sc = Tools.GenerateServiceReference();

            // The stored poste chooses the starting mode; with no record, the station is set to CF
            // and that choice is saved so the next start finds it.
            Posts poste = DbHelper.GetPoste();
            if (poste != null)
            {
                productionType = poste.Post_ManifacturingType;
                // A value other than the three known types is still kept in productionType, but
                // then no radio button is checked.
                if (poste.Post_ManifacturingType == "CF")
                    rbCF.IsChecked = true;
                else if (poste.Post_ManifacturingType == "ISO")
                    rbVulcan.IsChecked = true;
                else if (poste.Post_ManifacturingType == "SM")
                    rbSensor.IsChecked = true;
            }
            else
            {
                productionType = "CF";
                rbCF.IsChecked = true;
                DbHelper.InsertPoste("CF");
            }
            // Edges are hidden in both preview viewports.
            modelLeft.Rendered.ShowEdges = false;
            modelRight.Rendered.ShowEdges = false;
        }

        private void SbProcess_Completed(object sender, EventArgs e)
        {
            mdlProcess.SetView(devDept.Eyeshot.viewType.Top);

            // All pairs of one run share this name, e.g. Fraisage_05_03_2024_14_30.nc; the
            // extension is .iso in ISO mode and .nc otherwise, and the Jobs folder on the Desktop
            // is created if needed.
            string fileName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\Jobs\\Fraisage_" + string.Format("{0:dd_MM_yyyy_HH_mm}", DateTime.Now) + (productionType.ToLower() == "iso" ? ".iso" : ".nc");
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            foreach (ucFramePresenter frame in FrameList)
            {
                // The scene is emptied for each pair so that OpenAndFusionPositifs finds the left
                // mesh at Entities[0] and the right at Entities[1].
                mdlProcess.Entities.Clear();
                mdlProcess.Entities.Regen();
                string projectId = frame.ProjectID;
                string projectFolder = StaticValues.DownloadPath + projectId;
                string footPrintPath = OpenAndFusionPositifs(projectFolder, frame);

                // The first argument is the pair's 1-based position in the table, so the third
                // pair is passed as 3.
                wndToolPathPreparation wToolPath = new wndToolPathPreparation((FrameList.IndexOf(frame) + 1), footPrintPath, fileName, frame.ProjectNo, frame.Proj_Type, productionType.ToLower());
                // A pair that could not be read or milled stops the generation; its error has
                // been shown.
                if (footPrintPath == null || wToolPath.ShowDialog() != true)
                {
                    brdProcess.Visibility = Visibility.Hidden;
                    brdProcess.Opacity = 0;
                    return;
                }
            }
            // In ISO mode only the tool path windows produce output; the other modes also write
            // G-code for every pair, after all windows have been confirmed.
            if (productionType.ToLower() != "iso")
            {
                foreach (ucFramePresenter frame in FrameList)
                {
                    // Each pair gets the numbers by its own type, as OpenAndFusionPositifs sets them.
                    GCodeHelper.ToGCode(frame.ProjectNo, FrameList.IndexOf(frame) + 1, fileName,
                  frame.LeftCentroid, frame.RightCentroid, frame.Proj_Type == "THERMO-CUSTOM-SHAPE");
                }
            }
            // The progress overlay is hidden again only here or on the early return above, so the
            // success message is shown just after a full run.
            brdProcess.Visibility = Visibility.Hidden;
            brdProcess.Opacity = 0;
            MessageBox.Show(
                    "Génération du fichier réussie." +
                    "\n\nLe fichier est généré et enregistré dans le dossier Jobs. " +
                    "\n\nNom du fichier : " + Path.GetFileName(fileName),
                    "Succès génération du fichier.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Loads a pair from the project's extracted folder, lays both feet flat side by side,
        /// stores their reference points on the presenter, and saves the whole scene as ToMill.stl
        /// in the project folder, returning that path or null when a mesh cannot be read.
        /// </summary>
        private string OpenAndFusionPositifs(string path, ucFramePresenter presenter)
        {
            var stlPath = path + "\\ToMill.stl";
            // The read order fixes the indexes below: left becomes Entities[0] and right becomes
            // Entities[1]. The archive is extracted into a subfolder named after the project,
            // hence the second ProjectID. If a read fails, ReadScannedFile shows why and the
            // generation stops.
            if (!ReadScannedFile(System.IO.Path.Combine(path, presenter.ProjectID, "Left_ToProduce.stl"))
                || !ReadScannedFile(System.IO.Path.Combine(path, presenter.ProjectID, "Right_ToProduce.stl")))
                return null;
            // Left is colored red and right green, replacing the white that ReadScannedFile gave
            // them.
            Entity sleft = mdlProcess.Entities[0];
            Entity sright = mdlProcess.Entities[1];
            sleft.Color = Color.Red;
            sright.Color = Color.Green;
            sleft.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
            sright.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
            // The offset is half the left mesh's width plus 18: a left mesh 100 wide gives trans =
            // 50 + 18 = 68. The custom shell type places left on the positive side and right on
            // the negative side; the other types do the reverse. Both are moved 20 along Y and
            // lifted so BoxMin.Z ends at 0.2, then the pair is shifted together along X by the
            // amount on the next lines.
            if (presenter.Proj_Type == "THERMO-CUSTOM-SHAPE")
            {
                double trans = ((sleft.BoxMax.X - sleft.BoxMin.X) / 2) + 18;
                sleft.Translate(((trans)), 20, -sleft.BoxMin.Z + 0.2);
                sright.Translate(-(trans), 20, -sright.BoxMin.Z + 0.2);
                sleft.Translate(Math.Abs(sright.BoxMin.X) + 20, 0, 0);
                sright.Translate(Math.Abs(sright.BoxMin.X) + 20, 0, 0);
            }
            else
            {
                double trans = ((sleft.BoxMax.X - sleft.BoxMin.X) / 2) + 18;
                sleft.Translate(-(trans), 20, -sleft.BoxMin.Z + 0.2);
                sright.Translate((trans), 20, -sright.BoxMin.Z + 0.2);
                sleft.Translate(Math.Abs(sleft.BoxMin.X) + 25, 0, 0);
                // The right piece moves by trans + 25 more than the left one, which widens the gap
                // between them in this case.
                sright.Translate(Math.Abs(sleft.BoxMin.X) + (trans) + 50, 0, 0);
            }
            // Regen refreshes the bounding boxes that the centroid calculation below reads.
            mdlProcess.Entities.Regen();
            mdlProcess.Invalidate();
            mdlProcess.InvalidateVisual();
            // Each centroid sits 50 above the middle of its piece along Y: a left piece spanning Y
            // 10 to 250 gives 130 + 50 = 180. Both X values are taken from the right piece's box,
            // and Z is fixed at 55; GCodeHelper.ToGCode reads these values later.
            double centroidTempY = (sleft.BoxMax.Y + sleft.BoxMin.Y) / 2;
            presenter.LeftCentroid = new Point3D(sright.BoxMin.X - 50, centroidTempY + 50, 55);
            centroidTempY = (sright.BoxMax.Y + sright.BoxMin.Y) / 2;
            presenter.RightCentroid = new Point3D(sright.BoxMax.X, centroidTempY + 50, 55);
            // WriteParams is built from the whole mdlProcess scene, so both pieces are written
            // into the single ToMill.stl.
            var newFile = SavePiece(stlPath);
            // In ISO mode the saved file is read back as one mesh, turned by -90 degrees about Z
            // around its BoxMin corner, moved so its area centroid lands at X = -10, Y = -10, and
            // saved over the same file.
            if (productionType.ToLower() == "iso")
            {
                mdlProcess.Entities.Clear();
                mdlProcess.Invalidate();
                ReadScannedFile(newFile);
                var ent = mdlProcess.Entities[0];
                ent.Rotate(-Utility.DegToRad(90), Plane.XY.AxisZ, ent.BoxMin);
                mdlProcess.Entities.Regen();
                ((devDept.Eyeshot.Entities.Mesh)ent).GetArea(out Point3D areaCentroid);
                ent.Translate(-(areaCentroid.X) - 10, -(areaCentroid.Y) - 10, 0);
                newFile = SavePiece(newFile);
            }
            return newFile;
        }

        private string SavePiece(string destinationFileName)
        {
            WriteSTL writeSTL = new WriteSTL(new WriteParams(mdlProcess), destinationFileName);
            writeSTL.DoWork();
            return destinationFileName;
        }

        /// <summary>
        /// Reads an STL into mdlProcess and appends it after any entities already there, colored
        /// white, then fits the view; returns true on success.
        /// </summary>
        private bool ReadScannedFile(string fileName)
        {
            try
            {
                // Any failure, including a missing file, is shown and returns false instead of
                // throwing.
                ReadFileAsync readFile = new ReadSTL(fileName);
                if (readFile != null)
                {
                    readFile.DoWork();
                    readFile.AddTo(mdlProcess);
                    mdlProcess.Entities[mdlProcess.Entities.Count - 1].Color = Color.White;
                    mdlProcess.Entities[mdlProcess.Entities.Count - 1].ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                    mdlProcess.ZoomFit();
                    mdlProcess.Invalidate();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // The true argument matches the existing note that the error is shown to the user.
                LogManager.ParseError(ex, "ReadScannedFile", true);
                return false;
            }
        }

        /// <summary>
        /// Builds the frame list and the 18 table slots in display order, makes picks in both
        /// previews select visible entities, and loads the projects for the current type.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            FrameList = new List<ucFramePresenter>();
            GridList = new List<Grid>();

            GridList.Add(grd_1);
            GridList.Add(grd_2);
            GridList.Add(grd_3);
            GridList.Add(grd_4);
            GridList.Add(grd_5);
            GridList.Add(grd_6);
            GridList.Add(grd_7);
            GridList.Add(grd_8);
            GridList.Add(grd_9);
            GridList.Add(grd_10);
            GridList.Add(grd_11);
            GridList.Add(grd_12);
            GridList.Add(grd_13);
            GridList.Add(grd_14);
            GridList.Add(grd_15);
            GridList.Add(grd_16);
            GridList.Add(grd_17);
            GridList.Add(grd_18);
            this.modelLeft.ActionMode = devDept.Eyeshot.actionType.SelectVisibleByPick;
            this.modelRight.ActionMode = devDept.Eyeshot.actionType.SelectVisibleByPick;
            LoadProjectList();
        }

        /// <summary>
        /// Previews one project: its ID comes from the clicked TextBlock's Tag and the client code
        /// from its Uid. A missing folder triggers a download; a failed download shows the message
        /// and stops before the previews are cleared.
        /// </summary>
        private void Show_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            rtbRec.Visibility = Visibility.Hidden;
            rtbRec.IsChecked = false;
            grdProjects.IsBusy = true;
            string projectId = (sender as TextBlock).Tag.ToString();
            string projectFolder = System.IO.Path.Combine(StaticValues.DownloadPath, projectId);
            if (!System.IO.Directory.Exists(projectFolder))
            {
                System.IO.Directory.CreateDirectory(projectFolder);
                try
                {
                    DownloadFiles(projectId, projectFolder);
                }
                catch (Exception ex)
                {
                    grdProjects.IsBusy = false;
                    MessageBox.Show(ex.Message);
                    return;
                }
            }

            // The archive is extracted into a subfolder named after the project, so the files are
            // at DownloadPath\id\id.
            string folderPath = System.IO.Path.Combine(projectFolder, projectId);
            modelLeft.Entities.Clear();
            modelRight.Entities.Clear();
            try
            {
                SRV_WorkshopProject project = DbHelper.GetProjectByID(projectId);
                ProjectToshow projectToShow = new ProjectToshow();
                var pvm = (sender as TextBlock).DataContext as ProjectVM;
                projectToShow.ClientCode = (sender as TextBlock).Uid;
                projectToShow.Date = project.Proj_Date.Value;
                projectToShow.ID = project.Proj_ID;
                projectToShow.ProjectNo = project.Proj_Ref;
                projectToShow.Size = project.Proj_ShoeNumber.ToString();
                projectToShow.LeftStlPath = System.IO.Path.Combine(folderPath, "left.eye");
                projectToShow.RightStlPath = System.IO.Path.Combine(folderPath, "right.eye");
                tbClientCode.Text = projectToShow.ClientCode;
                tbProjectDate.Text = string.Format(Tools.DateFormat, pvm.Proj_Date.Value);
                tbProjectRef.Text = pvm.Proj_Ref;
                tbSize.Text = projectToShow.Size;
                // Each side is loaded only when its .eye file exists and is dropped so its lowest
                // point is at Z = 0.
                if (File.Exists(projectToShow.LeftStlPath))
                {
                    modelLeft.OpenFile(projectToShow.LeftStlPath);
                    modelLeft.Entities[0].Translate(0, 0, -modelLeft.Entities[0].BoxMin.Z);
                }
                if (File.Exists(projectToShow.RightStlPath))
                {
                    modelRight.OpenFile(projectToShow.RightStlPath);
                    modelRight.Entities[0].Translate(0, 0, -modelRight.Entities[0].BoxMin.Z);
                }
                // The recovery toggle appears, checked, only when the left model holds an entity
                // tagged "recover-simulation".
                if (modelLeft.Entities.Any(entity => entity.EntityData != null && entity.EntityData.ToString() == "recover-simulation"))
                {
                    rtbRec.Visibility = Visibility.Visible;
                    rtbRec.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after success and after errors alike, so the views are reset and the busy
                // indicator is always cleared.
                modelLeft.Entities.Regen();
                modelLeft.Invalidate();
                modelLeft.SetView(devDept.Eyeshot.viewType.Top);
                modelLeft.ZoomFit();
                modelRight.Entities.Regen();
                modelRight.Invalidate();
                modelRight.SetView(devDept.Eyeshot.viewType.Top);
                modelRight.ZoomFit();
                grdProjects.IsBusy = false;
            }
        }

        /// <summary>
        /// Maps a project type to its footprint image: every one of the six known types gives foot
        /// + ".jpg", e.g. ("SHELL", dir, "Left") gives dir\Left.jpg; any other type gives an empty
        /// string.
        /// </summary>
        private string ReturnFootPrintPathByProjectType(string proj_Type, string projectFolder, string foot)
        {
            if (proj_Type == "CLASSIQUE-MILLED")
            {
                return System.IO.Path.Combine(projectFolder, foot + ".jpg");
            }
            else if (proj_Type == "CLASSIQUE-PRINTED")
            {
                return System.IO.Path.Combine(projectFolder, foot + ".jpg");
            }
            else if (proj_Type == "MONO-BLOCK-MILLED")
            {
                return System.IO.Path.Combine(projectFolder, foot + ".jpg");
            }
            else if (proj_Type == "MONO-BLOCK-PRINTED")
            {
                return System.IO.Path.Combine(projectFolder, foot + ".jpg");
            }
            else if (proj_Type == "THERMO-CUSTOM-SHAPE")
            {
                return System.IO.Path.Combine(projectFolder, foot + ".jpg");
            }
            else if (proj_Type == "SHELL")
            {
                return System.IO.Path.Combine(projectFolder, foot + ".jpg");
            }
            else { return string.Empty; }
        }

        /// <summary>
        /// Maps a project type to the mesh to produce: THERMO-CUSTOM-SHAPE uses foot + ".eye", the
        /// other five known types use foot + "_ToProduce.stl", and any other type gives an empty
        /// string.
        /// </summary>
        private string ReturnStlPathByProjectType(string proj_Type, string projectFolder, string foot)
        {
            if (proj_Type == "CLASSIQUE-MILLED")
            {
                return System.IO.Path.Combine(projectFolder, foot + "_ToProduce.stl");
            }
            else if (proj_Type == "CLASSIQUE-PRINTED")
            {
                return System.IO.Path.Combine(projectFolder, foot + "_ToProduce.stl");
            }
            else if (proj_Type == "MONO-BLOCK-MILLED")
            {
                return System.IO.Path.Combine(projectFolder, foot + "_ToProduce.stl");
            }
            else if (proj_Type == "MONO-BLOCK-PRINTED")
            {
                return System.IO.Path.Combine(projectFolder, foot + "_ToProduce.stl");
            }
            else if (proj_Type == "THERMO-CUSTOM-SHAPE")
            {
                return System.IO.Path.Combine(projectFolder, foot + ".eye");
            }
            else if (proj_Type == "SHELL")
            {
                return System.IO.Path.Combine(projectFolder, foot + "_ToProduce.stl");
            }
            else { return string.Empty; }
        }

        private void DownloadFiles(string id, string downloadDirectory)
        {
            // The service returns the project archive as bytes. It is saved as <id>.zip and
            // extracted into a subfolder <id>, which is fresh because the parent folder was just
            // created. On failure the folder goes, so the next click downloads again.
            try
            {
                byte[] data = sc.DownloadProjectFiles(id);
                string dataPath = System.IO.Path.Combine(downloadDirectory, $"{id}.zip");
                using (var fs = new FileStream(dataPath, FileMode.Create))
                {
                    fs.Write(data, 0, data.Length);
                    fs.Flush();
                }
                ZipFile.ExtractToDirectory(dataPath, System.IO.Path.Combine(downloadDirectory, id));
            }
            catch
            {
                Directory.Delete(downloadDirectory, true);
                throw;
            }
        }

        /// <summary>
        /// Queues a project for batch generation, at most 18 pairs to match the 18 slots. A project
        /// ID already in the list is refused with a message; a new one is downloaded if its folder
        /// is missing and appended to the next free slot.
        /// </summary>
        private void Add_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (FrameList.Count < 18)
                {
                    grdProjects.IsBusy = true;
                    string projectId = (sender as TextBlock).Tag.ToString();
                    string projectDirectory = System.IO.Path.Combine(StaticValues.DownloadPath, projectId);
                    if (!System.IO.Directory.Exists(StaticValues.DownloadPath + projectId))
                    {
                        System.IO.Directory.CreateDirectory(StaticValues.DownloadPath + projectId);
                        DownloadFiles(projectId, projectDirectory);
                    }
                    string folderPath = System.IO.Path.Combine(projectDirectory, projectId);
                    if (!FrameList.Any(frame => frame.ProjectID == projectId))
                    {
                        ProjectVM project = (sender as TextBlock).DataContext as ProjectVM;
                        // ParentWindow gives the presenter a reference back to this window.
                        FrameList.Add(new ucFramePresenter(projectId, project.Proj_Ref, project.CodeClient, project.Proj_Date.Value, project.ProjectType, project.Proj_Type) { ParentWindow = this });
                        RefreshGrids();
                    }
                    else
                    {
                        MessageBox.Show("Le projet est déjà dans la liste.");
                    }
                }
                else
                {
                    MessageBox.Show("Vous ne pouves pas rajouter plus que 18 paires à la liste.");
                }
                
            }
            catch (Exception ex)
            {
                // Errors, including a failed download, are logged; the busy flag is cleared on the
                // next line in every case.
                LogManager.ParseError(ex, "AddToTable", false);
            }
            grdProjects.IsBusy = false;
        }

        /// <summary>
        /// ISO flow for a single project: the queue is emptied and cleared from the table, this
        /// project becomes the only frame, and the storyboard starts so generation runs at once on
        /// its completion. The new frame is not placed in a grid.
        /// </summary>
        private void Vulcan_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grdProjects.IsBusy = true;
                string projectId = (sender as TextBlock).Tag.ToString();
                string projectDirectory = System.IO.Path.Combine(StaticValues.DownloadPath, projectId);
                if (!System.IO.Directory.Exists(StaticValues.DownloadPath + projectId))
                {
                    System.IO.Directory.CreateDirectory(StaticValues.DownloadPath + projectId);
                    DownloadFiles(projectId, projectDirectory);
                }
                string folderPath = System.IO.Path.Combine(projectDirectory, projectId);
                ProjectVM project = (sender as TextBlock).DataContext as ProjectVM;
                FrameList.Clear();
                RefreshGrids();
                FrameList.Add(new ucFramePresenter(projectId, project.Proj_Ref, project.CodeClient, project.Proj_Date.Value, project.ProjectType, project.Proj_Type) { ParentWindow = this });

                brdProcess.Visibility = Visibility.Visible;
                sbProcess.Begin();
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "AddToTable", false);
            }
            grdProjects.IsBusy = false;
        }

        /// <summary>
        /// Removes the frame with the given project ID and repacks the table. An unknown ID yields
        /// null from FirstOrDefault, Remove finds nothing, and the grids are only redrawn.
        /// </summary>
        public void ArrangeGrids(string id)
        {
            ucFramePresenter uc = FrameList.FirstOrDefault(frame => frame.ProjectID == id);
            FrameList.Remove(uc);
            RefreshGrids();
        }

        /// <summary>
        /// Empties all 18 slots, then places frame i in slot i, so removing the third of five
        /// frames moves the fourth and fifth up into slots three and four. It relies on
        /// Add_MouseLeftButtonUp keeping FrameList at 18 or fewer.
        /// </summary>
        private void RefreshGrids()
        {
            foreach (Grid gr in GridList)
            {
                gr.Children.Clear();
            }
            for (int i = 0; i < FrameList.Count; i++)
            {
                GridList[i].Children.Add(FrameList[i]);
            }

            // Rebind and the visibility choice run once per row of the project grid; with an empty
            // grid the loop does not run and brdGnc keeps its previous visibility. The generate
            // button is shown while at least one pair is queued.
            foreach (var item in grdProjects.Items)
            {
                grdProjects.Rebind();
                if (FrameList.Count > 0)
                {
                    brdGnc.Visibility = Visibility.Visible;
                }
                else
                {
                    brdGnc.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Batch generation for the queued pairs; the work happens in SbProcess_Completed once the
        /// animation ends.
        /// </summary>
        private void btnGnc_Click(object sender, RoutedEventArgs e)
        {
            brdProcess.Visibility = Visibility.Visible;
            sbProcess.Begin();
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void rbCF_Click(object sender, RoutedEventArgs e)
        {
            // Each radio button's Tag holds its manufacturing type, e.g. "CF", which
            // SetProjectType saves and applies.
            SetProjectType((sender as RadRadioButton).Tag.ToString());
        }


        private void rbVulcan_Click(object sender, RoutedEventArgs e)
        {
            SetProjectType((sender as RadRadioButton).Tag.ToString());
        }


        private void rbSensor_Click(object sender, RoutedEventArgs e)
        {
            SetProjectType((sender as RadRadioButton).Tag.ToString());
        }

        /// <summary>
        /// Saves the station's type and reloads the project list, which also empties the queue of
        /// pairs.
        /// </summary>
        private void SetProjectType(string manufacturingType)
        {
            productionType = manufacturingType;
            DbHelper.UpdatePoste(manufacturingType);
            LoadProjectList();
        }

        /// <summary>
        /// Loads the projects for the current type and empties the queue. CF shows the add-to-table
        /// column and the machine panel, SM shows its own column, and ISO shows the Vulcan column;
        /// any other type leaves the columns as they were.
        /// </summary>
        private void LoadProjectList()
        {

            var list = DbHelper.GetProjectList(productionType);
            grdProjects.ItemsSource = list;
            FrameList.Clear();
            RefreshGrids();
            switch (productionType.ToLower())
            {
                case "cf":
                    clmSm.IsVisible = false;
                    clmVulcan.IsVisible = false;
                    clmAddToTable.IsVisible = true;
                    grdMachine.Visibility = Visibility.Visible;
                    break;
                case "sm":
                    clmSm.IsVisible = true;
                    clmVulcan.IsVisible = false;
                    clmAddToTable.IsVisible = false;
                    grdMachine.Visibility = Visibility.Hidden;
                    break;
                case "iso":
                    clmSm.IsVisible = false;
                    clmVulcan.IsVisible = true;
                    clmAddToTable.IsVisible = false;
                    grdMachine.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows or hides the "recover-simulation" entity in both previews to match the toggle;
        /// nothing changes unless both previews hold such an entity.
        /// </summary>
        private void rtbRec_Click(object sender, RoutedEventArgs e)
        {
            Entity leftObject = modelLeft.Entities.FirstOrDefault(entity => entity.EntityData != null && entity.EntityData.ToString() == "recover-simulation");
            Entity rightObject = modelRight.Entities.FirstOrDefault(entity => entity.EntityData != null && entity.EntityData.ToString() == "recover-simulation");
            if (leftObject != null && rightObject != null)
            {
                leftObject.Visible = rtbRec.IsChecked.GetValueOrDefault();
                rightObject.Visible = rtbRec.IsChecked.GetValueOrDefault();
            }
            modelLeft.Invalidate();
            modelRight.Invalidate();
        }
    }
}
