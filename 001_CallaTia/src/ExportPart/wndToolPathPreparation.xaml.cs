/*
 * Computes a parallel 3D milling toolpath over one STL block and adds it as G-code to a job file.
 * The constructor stores the block's parameters and links a FlowControl to the manufacture viewer.
 * Loaded reads the STL, builds the setup, stock, tool and operation, and starts the run. When the
 * run completes, CheckResult takes the first Toolpath, WriteToFile formats it in the "iso" dialect
 * or the other one, and the window closes with the outcome as its DialogResult. Frame 1 starts a
 * new job file and later frames are appended, so a job made of several blocks needs frame 1
 * written first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CallaTia.Helpers;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Milling;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using PodosatLogManager;

namespace CallaTia.ExportPart {
    /// <summary>
    /// Interaction logic for wndToolPathPreparation.xaml
    /// </summary>
    public partial class wndToolPathPreparation : Window {
        /// <summary>
        /// Drives the milling runs on manufacture1; SetupList and ActiveSetup read their values
        /// straight from it.
        /// </summary>
        private readonly FlowControl flowControl;

        public List<MySetup> SetupList => flowControl.SetupList;

        

        public MySetup ActiveSetup => flowControl.Setup;

        public int FrameNumber { get; set; }
        public string StlPath { get; set; }
        public string ProjectNumber { get; set; }
        public string JobPath { get; set; }
        public string ProjectType { get; set; }

        private string millingType;
        public wndToolPathPreparation(int _frameNumber, string _stlPath, string _jobPath,
            string _projectNumber, string _projectType,string _millingType) {
            InitializeComponent();
            FrameNumber = _frameNumber;
            StlPath = _stlPath;
            JobPath = _jobPath;
            ProjectNumber = _projectNumber;
            // The FlowControl has to exist before its events are subscribed and before ClearSetups
            // below.
            flowControl = new FlowControl(manufacture1, 100000);
            flowControl.ProgressUpdate += UpdateProgress;
            this.millingType = _millingType;
            ProjectType = _projectType;
            // Completing the run is what triggers writing the file and closing the window.
            flowControl.WorkCompleted += delegate { CheckResult(); };

            // Leaves one setup named "Default setup"; Window_Loaded adds its operation to that
            // setup through flowControl.Setup.
            flowControl.ClearSetups("Default setup");

            manufacture1.Rendered.SilhouettesDrawingMode = silhouettesDrawingType.LastFrame;
        }

        /// <summary>
        /// Runs on WorkCompleted and writes the first Toolpath entity found; without one, it says
        /// so and writes nothing. Setting DialogResult closes the window, and only works when it
        /// was opened with ShowDialog.
        /// </summary>
        private void CheckResult() {
            Toolpath toolPath = null;
            foreach (var entity in manufacture1.Entities) {
                if (entity is Toolpath) {
                    toolPath = entity as Toolpath;
                    break;
                }
            }

            if (toolPath == null)
                MessageBox.Show("Aucun parcours d'outil n'a été calculé pour le bloc " + FrameNumber + ".");
            else
                WriteToFile(toolPath);
           DialogResult = toolPath != null;
        }

        /// <summary>
        /// Builds the text as a header, one XYZ line per motion and a footer, using one of two
        /// dialects. Both dialects read MotionList[0], so the toolpath needs at least one motion.
        /// </summary>
        private void WriteToFile(Toolpath toolPath) {
            StringBuilder myText = new StringBuilder();

            
            // The test ignores case, so "ISO" and "Iso" also pick this header; any other value
            // picks the commented header below.
            if (millingType.ToLower() == "iso")
            {
                myText.Append("%");
                myText.Append("\r\n");
                myText.Append("G90");
                myText.Append("\r\n");
                myText.Append("G28");
                myText.Append("\r\n");
                myText.Append("S24000");
                myText.Append("\r\n");
                myText.Append("M03");
                myText.Append("\r\n");
                myText.Append("G64");
                myText.Append("\r\n");
                myText.Append("F11000");
                myText.Append("\r\n");
                myText.Append("G01 Z55.00");
                myText.Append("\r\n");
                // The approach move uses the first motion's end point in X and Y. Three decimals
                // with the comma replaced by a dot keep the output the same in cultures whose
                // decimal separator is a comma: 12.5 becomes "12.500", never "12,500".
                myText.Append("G01 X" + String.Format("{0:F3}", toolPath.MotionList[0].EndPoint.X).Replace(",", ".") +
                              " Y" + String.Format("{0:F3}", toolPath.MotionList[0].EndPoint.Y).Replace(",", "."));
                myText.Append("\r\n");
                myText.Append("F900");
                myText.Append("\r\n");
                myText.Append("G01 Z7.45");
                myText.Append("\r\n");
                myText.Append("F1800");
            }
            else
            {
                // The initialisation and tool change lines are written only for frame 1, because
                // later frames are appended to the same file after it.
                myText.Append("\t\t\t\t\t\t(SURFACAGE BLOC " + FrameNumber + ")");
                if (FrameNumber == 1)
                {
                    myText.Append("\r\nG21 G80 G90 G40     (initialisation programme)");
                    myText.Append("\r\nT1 M6    (mise en place de l'outil 1)");
                }

                // GCodeHelper supplies the move to this frame's origin, and G92 X0 Y0 then makes
                // that spot the new zero, so the block's coordinates apply relative to it.
                myText.Append("\r\nG0 " + GCodeHelper.GetNewOrigin(FrameNumber) + " Z60.0     (décalage coin inférieur gauche bloc 1)");
                myText.Append("\r\nG92 X0 Y0     (nouveau point d'origine)");
                myText.Append("\r\nM3 S12000     (rotation broche sens anti - trigo, vitesse 12000tr / min)");
                myText.Append("\r\nG00Z60     (déplacement en vitesse rapide)");
                // Unlike the other coordinate lines, these values are not cut to three decimals;
                // only commas are replaced.
                myText.Append(("\r\nX" + toolPath.MotionList[0].EndPoint.X + "Y" + toolPath.MotionList[0].EndPoint.Y)
                    .Replace(",", "."));
                myText.Append("\r\nG01Z60 F8000     (déplacement en vitesse F = 8000mm / min)");
                myText.Append("\r\nZ60 F4000     (déplacement en vitesse d'usinage F=4000mm/min)");
            }
            // Every motion, the first included, becomes one line with X, Y and Z at three decimals
            // and a dot separator.
            foreach (var motion in toolPath.MotionList) {
                myText.Append("\r\nX" + String.Format("{0:F3}", motion.EndPoint.X).Replace(",", ".") +
                              "Y" + String.Format("{0:F3}", motion.EndPoint.Y).Replace(",", ".") +
                              "Z" + String.Format("{0:F3}", motion.EndPoint.Z).Replace(",", "."));
            }
            if (millingType.ToLower() == "iso")
            {
                myText.Append("\r\n");
                myText.Append("\r\n");
                myText.Append("G01 Z40");
                myText.Append("\r\n");
                myText.Append("G28");
                myText.Append("\r\n");
                myText.Append("M5");
                myText.Append("\r\n");
                myText.Append("%");
            }
            else
            {
                // Footer of the second dialect: a feed move and then a rapid move to Z80, with no
                // program end mark.
                myText.Append("\r\nZ80 F6000");
                myText.Append("\r\nG00Z80");
            }

            // Blank lines separate this block from the next one appended to the file.
            myText.Append("\r\n");
            myText.Append("\r\n");
            myText.Append("\r\n");

            // Frame 1 replaces any existing job file; every other frame number appends to it.
            if (FrameNumber == 1) {
                System.IO.File.WriteAllText(JobPath, myText.ToString());
            } else {
                System.IO.File.AppendAllText(JobPath, myText.ToString());
            }
        }

        

        /// <summary>
        /// Subscribed to ProgressUpdate in the constructor; the handler does nothing.
        /// </summary>
        void UpdateProgress(object sender, EventArgs eventArgs) {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            manufacture1.CreateControl();

            // Must run before the Stock below, which is built from the entities loaded here. A
            // failed read closes the window.
            if (!ReadScannedFile(StlPath)) {
                DialogResult = false;
                return;
            }

            // Work plane through the origin spanned by the X and Y axes; the stock is built over
            // the entities just loaded on that plane.
            Plane workPlane = new Plane(new Point3D(0, 0, 0), Vector3D.AxisX, Vector3D.AxisY);
            MySetup mySetup = new MySetup("Top", linearUnitsType.Millimeters, workPlane,
                new devDept.Eyeshot.Milling.Stock(manufacture1.Entities, workPlane, 0, 0));
            
            EndMill endMill = new EndMill(20, 5, 40, 50, 4) { SimulationColor = System.Drawing.Color.Orange };
            // The toolpath is computed over every entity in manufacture1, which here is the
            // scanned model read above.
            Parallel3D operation = new Parallel3D(mySetup, endMill, new Geometry3D(manufacture1.Entities, 0.1, 0), 2.0,  Math.PI / 4, 1.0)
            {
                ContactOnly = true
            };
            // Both cases use a clearance height of 5; only THERMO-CUSTOM-SHAPE projects use a
            // retract height of 15, and every other type uses 45.
            if (ProjectType == "THERMO-CUSTOM-SHAPE") {
                operation.ClearanceHeight = 5;
                operation.RetractHeight = 15;
            } else {
                operation.ClearanceHeight = 5;
                operation.RetractHeight = 45;
            }
            Operation op1 = new Operation("Parallel", operation);

            // The operation is added to the setup and queued before RunAllOperations starts the
            // run; completion comes back through WorkCompleted.
            flowControl.Setup.OperationList.Add(op1);
            flowControl.Setup.InitQueue(op1, null);
            flowControl.RunAllOperations();
        }

        #region STL file operations

        /// <summary>
        /// Shows any read error and returns false. The scanned model becomes entity 0 and is
        /// shown light gray.
        /// </summary>
        private bool ReadScannedFile(string fileName) {
            ReadFileAsync reader;
            try {

                    // The STL is read on the calling thread, and any exception, such as a missing
                    // file, is caught below.
                    reader = new ReadSTL(fileName);

                if (reader != null) {
                    reader.DoWork();
                    reader.AddTo(manufacture1);

                    manufacture1.Entities[0].Color = System.Drawing.Color.LightGray;
                    manufacture1.Entities[0].ColorMethod = colorMethodType.byEntity;
                    // A dimetric view with ZoomFit frames the whole model before the toolpath is
                    // computed.
                    manufacture1.SetView(viewType.Dimetric);
                    manufacture1.ZoomFit();
                    manufacture1.Invalidate();

                    return true;
                }
                return false;
            } catch (Exception ex) {
                LogManager.ParseError(ex, "ReadScannedFile", true);
                return false;
            }
        }
        #endregion
    }
}
