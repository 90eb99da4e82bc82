/*
 * Loads the left and right insole STL files of a workshop project into an Eyeshot Manufacture
 * viewport, places them side by side above the XY plane, and turns them into a milling program. On
 * load both meshes are read and moved according to the project type. The export button builds one
 * Parallel3D machining over every entity in the scene and hands it to FlowControl. FlowControl
 * computes the toolpath asynchronously and raises WorkCompleted, which calls CheckResult to take
 * the toolpath from the scene and write it to an .iso file the user picks.
 */
using CallaTia.Helpers;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Milling;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using P7DataCenter;

namespace CallaTia.ExportPart
{
    /// <summary>
    /// Interaction logic for GCodeGenerator.xaml
    /// </summary>
    public partial class GCodeGenerator : UserControl
    {
        private readonly FlowControl flowControl;
        /// <summary>
        /// Project record whose Proj_Type selects both the layout of the two parts and the cutting
        /// parameters, and whose Proj_TemplateThickness (2 when null) gives the Z lift of each
        /// part.
        /// </summary>
        private WorkshopProject CurrentProject = null;
        private string projectRoot;

        public List<MySetup> SetupList => flowControl.SetupList;
        public MySetup ActiveSetup => flowControl.Setup;


        public GCodeGenerator(string projectID)
        {
            InitializeComponent();

            CurrentProject = PodosatDataProvider.GetWorkshopProjectByID(projectID);
            // Folder holding Left_ToProduce.stl and Right_ToProduce.stl; it depends on the
            // appointment that is current when the control is built.
            projectRoot = Path.Combine(PodosatControls.Tools.AppointmentRoot, PodosatControls.Tools.CurrentAppointment.Appo_ID, "InsoleProjects", projectID);

            flowControl = new FlowControl(manufacture);
            // CheckResult runs once the operation queue is exhausted, after FlowControl has added
            // the computed toolpath to the scene.
            flowControl.WorkCompleted += (ob, ea) => CheckResult();

            // the operations and the setup to be simulated/run
            flowControl.ClearSetups();
            manufacture.ActiveViewport.OriginSymbol.Visible = true;
            manufacture.Rendered.SilhouettesDrawingMode = devDept.Eyeshot.silhouettesDrawingType.LastFrame;
            manufacture.Rendered.ShowEdges = false;
            manufacture.ActiveViewport.Grid.AutoSize = true;
            manufacture.ActiveViewport.Grid.AutoStep = false;
        }

        private void CheckResult()
        {
            // Only the first toolpath entity found is exported; FlowControl removes older
            // toolpaths before adding each new result, so this is the last one computed.
            Toolpath gCodeToolPath = null;
            foreach (var entity in manufacture.Entities)
            {
                if (entity is Toolpath)
                {
                    gCodeToolPath = entity as Toolpath;
                    break;
                }
            }
            if (gCodeToolPath == null)
            {
                MessageBox.Show("Aucun parcours d'outil n'a été calculé.");
                return;
            }

            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = "Fichiers Iso | *.iso";
            sfd.FilterIndex = 0;
            // The dialog result is not checked; a cancelled dialog leaves FileName empty, so
            // nothing is written.
            sfd.ShowDialog();
            if (!String.IsNullOrEmpty(sfd.FileName))
                CncHelper.GenerateAndWriteMillingFileFromToolPath(gCodeToolPath, CncHelper.MillingMachineType.Vulcan, 1, sfd.FileName);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Left is read before right, so Entities[0] is left and Entities[1] is right.
            // ClearSetups has already emptied the scene and added no stock. A failed read shows
            // its error and leaves the scene as it is.
            if (!ReadStlFile(Path.Combine(projectRoot, "Left_ToProduce.stl"))
                || !ReadStlFile(Path.Combine(projectRoot, "Right_ToProduce.stl")))
                return;

            this.manufacture.CreateControl();
            var originalEnt = this.manufacture.Entities[0];
            var symmetricEnt = this.manufacture.Entities[1];
            // Mono-block types put the right part on the negative X side and the left part on the
            // positive side, and turn both with RotateEntityYAxis before setting their Z again;
            // every other type swaps the sides and skips the rotation.
            if (CurrentProject.Proj_Type == "MONO-BLOCK-MILLED" || CurrentProject.Proj_Type == "MONO-BLOCK-PRINTED")
            {
                // Worked example for the first two moves: a box spanning X 30 to 130 is shifted by
                // -30 to X 0 to 100, then by -(100 + 10) to X -110 to -10, leaving a 10 mm gap
                // before the origin; Z is raised by the template thickness.
                symmetricEnt.Translate(-symmetricEnt.BoxMin.X, -symmetricEnt.BoxMin.Y, CurrentProject.Proj_TemplateThickness.HasValue ? Convert.ToDouble(CurrentProject.Proj_TemplateThickness) : 2);
                symmetricEnt.Translate(-symmetricEnt.BoxSize.X - 10, -symmetricEnt.BoxSize.Y / 2, 0);

                originalEnt.Translate(-originalEnt.BoxMin.X, -originalEnt.BoxSize.Y, CurrentProject.Proj_TemplateThickness.HasValue ? Convert.ToDouble(CurrentProject.Proj_TemplateThickness) : 2);
                originalEnt.Translate(10, -originalEnt.BoxMin.Y / 2, 0);

                EyeshotHelper.RotateEntityYAxis(originalEnt);
                // The Z offset is applied again after the rotation: the part is lowered by the Z
                // minimum its box reports, then lifted by the thickness.
                originalEnt.Translate(0, 0, -originalEnt.BoxMin.Z);
                originalEnt.Translate(0, 0, CurrentProject.Proj_TemplateThickness.HasValue ? Convert.ToDouble(CurrentProject.Proj_TemplateThickness) : 2);

                EyeshotHelper.RotateEntityYAxis(symmetricEnt);
                symmetricEnt.Translate(0, 0, -symmetricEnt.BoxMin.Z);
                symmetricEnt.Translate(0, 0, CurrentProject.Proj_TemplateThickness.HasValue ? Convert.ToDouble(CurrentProject.Proj_TemplateThickness) : 2);

            }
            else
            {
                originalEnt.Translate(-originalEnt.BoxMin.X, -originalEnt.BoxMin.Y, CurrentProject.Proj_TemplateThickness.HasValue ? Convert.ToDouble(CurrentProject.Proj_TemplateThickness) : 2);
                originalEnt.Translate(-originalEnt.BoxSize.X - 10, -originalEnt.BoxSize.Y / 2, 0);

                symmetricEnt.Translate(-symmetricEnt.BoxMin.X, -symmetricEnt.BoxSize.Y, CurrentProject.Proj_TemplateThickness.HasValue ? Convert.ToDouble(CurrentProject.Proj_TemplateThickness) : 2);
                symmetricEnt.Translate(10, -symmetricEnt.BoxMin.Y / 2, 0);
            }

            // Regen rebuilds the entities' graphics after the transforms, before the view is
            // redrawn and fitted.
            this.manufacture.Entities.Regen();
            this.manufacture.Invalidate();
            this.manufacture.SetView(viewType.Left);
            this.manufacture.ZoomFit();
        }

        /// <summary>
        /// Writes every entity of the given Manufacture to one STL file, synchronously through
        /// DoWork.
        /// </summary>
        private void ExportSceneStl(Manufacture design, string fileName)
        {
            new WriteSTL(new WriteParams(design, false, false), fileName, false).DoWork();
        }

        /// <summary>
        /// Reads one STL file synchronously and appends its entities to the scene; when reading
        /// fails it logs the exception and returns false, which stops UserControl_Loaded before any
        /// placement.
        /// </summary>
        private bool ReadStlFile(string fileName)
        {
            ReadFileAsync readOpen;
            try
            {
                readOpen = new ReadSTL(fileName);
                if (readOpen != null)
                {
                    // Read the model
                    readOpen.DoWork();       

                    // Add entities to the viewport
                    readOpen.AddTo(manufacture);

                    // Only the last entity is recoloured, which is the newest one added by AddTo.
                    manufacture.Entities[manufacture.Entities.Count - 1].Color = System.Drawing.Color.White;
                    manufacture.Entities[manufacture.Entities.Count - 1].ColorMethod = colorMethodType.byLayer;

                    manufacture.ZoomFit();            
                    manufacture.Invalidate();
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                PodosatLogManager.LogManager.ParseError(ex, "ReadStlFile", true);
                return false;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Plane workPlane = new Plane(new Point3D(0, 0, 0), Vector3D.AxisX, Vector3D.AxisY);

            // topSetup gives the machining its work plane and a stock built from the current scene
            // entities; the queue that runs the operation is the FlowControl's current setup.
            MySetup topSetup = new MySetup("Top", linearUnitsType.Millimeters, workPlane, new Stock(manufacture.Entities, workPlane, 0, 0));
            // The constructor arguments evaluate to 10, 5, 40, 50 and 4.
            EndMill cutter = new EndMill((100 * 2) / 20.0, (100 * 1) / 20.0, (100 * 8) / 20.0, (100 * 10) / 20.0, 4)
            { SimulationColor = System.Drawing.Color.Purple };
            // The geometry is taken from every entity in the scene at the moment of the click.
            var parallelOp = new Parallel3D(topSetup, cutter, new Geometry3D(manufacture.Entities, 0.1, 0), 2, Math.PI / 4, 1);
            // Both milled types use identical settings; any other type, such as
            // MONO-BLOCK-PRINTED, switches to contact-only with a clearance height of 1 and a feed
            // of 0.
            if (CurrentProject.Proj_Type == "CLASSIQUE-MILLED")
            {
                parallelOp.ContactOnly = false;
                parallelOp.ClearanceHeight = 5;
                parallelOp.RetractHeight = 45;
            }
            else if (CurrentProject.Proj_Type == "MONO-BLOCK-MILLED"){
                parallelOp.ContactOnly = false;
                parallelOp.ClearanceHeight = 5;
                parallelOp.RetractHeight = 45;            
            }
            else{
                parallelOp.ContactOnly = true;
                parallelOp.ClearanceHeight = 1;
                parallelOp.RetractHeight = 45;
                parallelOp.Feed = 0;
            }

            var newParallelOp = new Operation("Parallel", parallelOp);
            flowControl.Setup.OperationList.Add(newParallelOp);
            flowControl.Setup.InitQueue(newParallelOp, null);
            // RunAllOperations clears the scene, restarts the queue at the first operation and
            // computes each queued operation in turn.
            flowControl.RunAllOperations();
        }
    }
}
