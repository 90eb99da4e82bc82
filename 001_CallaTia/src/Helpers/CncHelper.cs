/*
 * Turns a toolpath's motion list into G-code text for one of two milling machine types and writes
 * it to a job file. Each call emits one frame: a preamble, one line per motion end point, then
 * closing lines. Frame 1 creates or overwrites the file and later frames append to it. Vulcan
 * frames are each a full program between "%" marks. CentralFab frames share one tool setup,
 * written only in frame 1, and each frame shifts the origin using GCodeHelper.GetNewOrigin.
 */
using CallaTia.EF;
using CallaTia.UserControls;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Microsoft.Win32;
using PodosatLogManager;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;

namespace CallaTia.Helpers
{
    public static class CncHelper
    {
        /// <summary>
        /// Selects which preamble and closing lines wrap the shared motion body.
        /// </summary>
        public enum MillingMachineType
        {
            CentralFab,
            Vulcan
        }

        /// <summary>
        /// Frame 1 creates or overwrites jobPath and later frames append to it, so frames must be
        /// written in order starting at 1. MotionList must not be empty.
        /// </summary>
        public static void GenerateAndWriteMillingFileFromToolPath(Toolpath toolPath, MillingMachineType mmType, int frameNumber, string jobPath)
        {
            StringBuilder sbOutputFile = new StringBuilder();

            // Each Vulcan frame homes, starts the spindle and lifts to Z55. It then moves to the
            // first point's XY and drops to Z7.45 before the body begins.
            if (mmType == MillingMachineType.Vulcan)
            {
                //initial lines
                sbOutputFile.Append("%");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("G90");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("G28");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("S24000");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("M03");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("G64");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("F11000");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("G01 Z55.00");
                sbOutputFile.Append("\r\n");
                // F3 follows the current culture, so a comma decimal is turned into a dot for the
                // machine. For example, 1020.5 under a French culture gives "1020,500", which
                // becomes "1020.500" (F3 writes no group separator).
                sbOutputFile.Append("G01 X" + string.Format("{0:F3}", toolPath.MotionList[0].EndPoint.X).Replace(",", ".") + " Y" + string.Format("{0:F3}", toolPath.MotionList[0].EndPoint.Y).Replace(",", "."));
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("F900");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("G01 Z7.45");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("F1800");

            }
            else if (mmType == MillingMachineType.CentralFab)
            {
                // The block header carries the frame number. Initialisation and the tool change
                // appear only in frame 1, so appended frames rely on the setup written by the
                // first one.
                sbOutputFile.Append("\t\t\t\t\t\t(SURFACAGE BLOC " + frameNumber.ToString() + ")");
                if (frameNumber == 1)
                {
                    sbOutputFile.Append("\r\nG21 G80 G90 G40     (initialisation programme)");
                    sbOutputFile.Append("\r\nT1 M6    (mise en place de l'outil 1)");
                }
                // G0 goes to the position from GetNewOrigin for this frame, and G92 X0 Y0 makes
                // that position the zero. Each frame's motions are therefore measured from its own
                // block corner.
                sbOutputFile.Append("\r\nG0 " + GCodeHelper.GetNewOrigin(frameNumber) + " Z60.0     (décalage coin inférieur gauche bloc 1)");
                sbOutputFile.Append("\r\nG92 X0 Y0     (nouveau point d'origine)");
                sbOutputFile.Append("\r\nM3 S12000     (rotation broche sens anti - trigo, vitesse 12000tr / min)");
                sbOutputFile.Append("\r\nG00Z60     (déplacement en vitesse rapide)");
                // Unlike the rest, this uses the default ToString, so coordinates keep full
                // precision. The comma-to-dot replace runs over the whole line.
                sbOutputFile.Append(("\r\nX" + toolPath.MotionList[0].EndPoint.X.ToString() + "Y" + toolPath.MotionList[0].EndPoint.Y.ToString()).Replace(",", "."));
                sbOutputFile.Append("\r\nG01Z60 F8000     (déplacement en vitesse F = 8000mm / min)");
                sbOutputFile.Append("\r\nZ60 F4000     (déplacement en vitesse d'usinage F=4000mm/min)");
            }

            //main body
            foreach (Toolpath.Motion motion in toolPath.MotionList)
            {
                sbOutputFile.Append("\r\nX" + string.Format("{0:F3}", motion.EndPoint.X).Replace(",", ".") + "Y" + string.Format("{0:F3}", motion.EndPoint.Y).Replace(",", ".") + "Z" + string.Format("{0:F3}", motion.EndPoint.Z).Replace(",", "."));
            }
            //final lines
            if (mmType == MillingMachineType.Vulcan)
            {
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("G01 Z40");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("G28");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("M5");
                sbOutputFile.Append("\r\n");
                sbOutputFile.Append("%");
            }
            else
            {
                sbOutputFile.Append("\r\nZ80 F6000");
                sbOutputFile.Append("\r\nG00Z80");
            }

            // Three blank lines separate one frame from the next in the appended file.
            sbOutputFile.Append("\r\n");
            sbOutputFile.Append("\r\n");
            sbOutputFile.Append("\r\n");

            // Any frame number other than 1 appends, and AppendAllText creates the file if it is
            // missing.
            if (frameNumber == 1)
                System.IO.File.WriteAllText(jobPath, sbOutputFile.ToString());
            else
                System.IO.File.AppendAllText(jobPath, sbOutputFile.ToString());
        }
    }
}
