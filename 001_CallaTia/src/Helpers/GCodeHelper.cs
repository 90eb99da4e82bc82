using System.Collections.Generic;
using System.Globalization;
using System.Text;
using devDept.Geometry;

namespace CallaTia.Helpers
{
    /// <summary>
    /// Places the pairs on the 18 blocks of the machine table, 6 per row and 3 rows, block 1 at the
    /// job's origin, numbered along X then row by row in Y (the order of the screen's grid).
    /// </summary>
    public static class GCodeHelper
    {
        const double BlockPitchX = 330.0;
        const double BlockPitchY = 400.0;
        const int BlocksPerRow = 6;

        const double SafeZ = 60.0;
        const double EndZ = 80.0;
        const double EngraveDepth = 1.0;
        const double DigitWidth = 5.0;
        const double DigitHeight = 10.0;
        const double DigitPitch = 8.0;

        /// <summary>
        /// Target "X.. Y.." of the rapid move to the lower-left corner of block frameNumber (1 to 18).
        /// Each milling block ends with G92 X0 Y0 at its own corner, so the target is given from the
        /// corner of block frameNumber - 1 (block 1: from the job's origin, "X0.000 Y0.000").
        /// </summary>
        public static string GetNewOrigin(int frameNumber)
        {
            double[] corner = Corner(frameNumber);
            double[] previous = Corner(frameNumber > 1 ? frameNumber - 1 : 1);
            return "X" + Format(corner[0] - previous[0]) + " Y" + Format(corner[1] - previous[1]);
        }

        /// <summary>
        /// Appends to the job file, for block frameNumber, the moves to the two centroids (block
        /// coordinates, as set by OpenAndFusionPositifs) and, when writeNumbers, engraves the digits of
        /// projectNo at each of them in plain strokes (other characters are skipped). It starts by
        /// cancelling the G92 offset of the milling blocks (G92.1, back to the job's origin) and
        /// setting its own origin at the block's corner.
        /// </summary>
        public static void ToGCode(string projectNo, int frameNumber, string jobPath, Point3D leftCentroid, Point3D rightCentroid, bool writeNumbers)
        {
            double[] corner = Corner(frameNumber);
            StringBuilder sb = new StringBuilder();
            sb.Append("\t\t\t\t\t\t(MARQUAGE BLOC " + frameNumber + ")");
            sb.Append("\r\nG92.1     (annulation du décalage, retour à l'origine du bloc 1)");
            sb.Append("\r\nG00Z" + Format(SafeZ));
            sb.Append("\r\nG0 X" + Format(corner[0]) + " Y" + Format(corner[1]) + " Z" + Format(SafeZ) + "     (coin inférieur gauche bloc " + frameNumber + ")");
            sb.Append("\r\nG92 X0 Y0     (nouveau point d'origine)");
            foreach (Point3D centroid in new[] { leftCentroid, rightCentroid })
            {
                sb.Append("\r\nG00 X" + Format(centroid.X) + " Y" + Format(centroid.Y));
                sb.Append("\r\nG01 Z" + Format(centroid.Z) + " F4000");
                if (writeNumbers)
                    AppendDigits(sb, projectNo, centroid);
                sb.Append("\r\nG00Z" + Format(SafeZ));
            }
            sb.Append("\r\nG00Z" + Format(EndZ));
            sb.Append("\r\n");
            sb.Append("\r\n");
            sb.Append("\r\n");
            System.IO.File.AppendAllText(jobPath, sb.ToString());
        }

        /// <summary>
        /// The digits side by side, the first one's lower-left corner at the centroid, cut
        /// EngraveDepth below its Z.
        /// </summary>
        private static void AppendDigits(StringBuilder sb, string projectNo, Point3D at)
        {
            double x0 = at.X;
            foreach (char c in projectNo ?? string.Empty)
            {
                if (c < '0' || c > '9')
                    continue;
                foreach (double[] stroke in DigitStrokes[c - '0'])
                {
                    // A stroke is a polyline of (x, y) pairs on a 1 by 2 grid.
                    sb.Append("\r\nG00 X" + Format(x0 + stroke[0] * DigitWidth) + " Y" + Format(at.Y + stroke[1] * DigitHeight / 2));
                    sb.Append("\r\nG01 Z" + Format(at.Z - EngraveDepth) + " F1000");
                    for (int i = 2; i < stroke.Length; i += 2)
                        sb.Append("\r\nG01 X" + Format(x0 + stroke[i] * DigitWidth) + " Y" + Format(at.Y + stroke[i + 1] * DigitHeight / 2) + " F2000");
                    sb.Append("\r\nG00 Z" + Format(at.Z));
                }
                x0 += DigitPitch;
            }
        }

        // Seven-segment shapes of 0 to 9: (0,0) lower left, (1,2) upper right.
        private static readonly List<double[]>[] DigitStrokes =
        {
            new List<double[]> { new double[] { 0, 0, 1, 0, 1, 2, 0, 2, 0, 0 } },
            new List<double[]> { new double[] { 1, 0, 1, 2 } },
            new List<double[]> { new double[] { 0, 2, 1, 2, 1, 1, 0, 1, 0, 0, 1, 0 } },
            new List<double[]> { new double[] { 0, 2, 1, 2, 1, 0, 0, 0 }, new double[] { 0, 1, 1, 1 } },
            new List<double[]> { new double[] { 0, 2, 0, 1, 1, 1 }, new double[] { 1, 2, 1, 0 } },
            new List<double[]> { new double[] { 1, 2, 0, 2, 0, 1, 1, 1, 1, 0, 0, 0 } },
            new List<double[]> { new double[] { 1, 2, 0, 2, 0, 0, 1, 0, 1, 1, 0, 1 } },
            new List<double[]> { new double[] { 0, 2, 1, 2, 1, 0 } },
            new List<double[]> { new double[] { 0, 0, 1, 0, 1, 2, 0, 2, 0, 0 }, new double[] { 0, 1, 1, 1 } },
            new List<double[]> { new double[] { 1, 1, 0, 1, 0, 2, 1, 2, 1, 0, 0, 0 } }
        };

        private static double[] Corner(int frameNumber)
        {
            return new[] { ((frameNumber - 1) % BlocksPerRow) * BlockPitchX, ((frameNumber - 1) / BlocksPerRow) * BlockPitchY };
        }

        private static string Format(double value)
        {
            return value.ToString("0.000", CultureInfo.InvariantCulture);
        }
    }
}
