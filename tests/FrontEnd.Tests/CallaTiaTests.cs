/*
 * Tests CallaTia's CNC and G-code writers, MySetup's operation queue, and CapronCAD.LIB's
 * IniFileEditor and MeshLabHelper through the files they produce. xUnit creates a new instance per
 * test, so each test gets its own temp folder and runs under a French culture set in the
 * constructor. Dispose then restores the culture and deletes the folder. The mesh tests write tiny
 * binary STL tetrahedra, run a MeshLab filter on them, and read the triangles back to check the
 * geometry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CallaTia.Helpers;
using CapronCAD.LIB.Classes;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Xunit;

namespace FrontEnd.Tests
{
    // CallaTia's jobs that touch no WPF type: the milling file, the operation queue, the table
    // G-code, and Printer3D's ini file and MeshLab filters.
    public class CallaTiaTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps parallel or repeated runs from sharing files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "callatia-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor changes the culture, so Dispose can put the original one
        /// back.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

        public CallaTiaTests()
        {
            Directory.CreateDirectory(dir);
            // A culture with comma decimals: the machine files must still get dots.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Takes flat x, y, z triples, one motion per triple. Path3(1.5, 2, 3) gives one motion,
        /// and a length that is not a multiple of 3 runs past the array.
        /// </summary>
        private static Toolpath Path3(params double[] xyz)
        {
            var motions = new List<Toolpath.Motion>();
            for (int i = 0; i < xyz.Length; i += 3)
                motions.Add(new Toolpath.Motion(new Point3D(xyz[i], xyz[i + 1], xyz[i + 2])));
            return new Toolpath(motions);
        }

        // ---- CncHelper ----

        [Fact]
        public void Vulcan_WritesIsoProgramWithDotDecimals()
        {
            // Checks the precondition: with commas as the current decimal separator, the dots
            // asserted below show that the writer ignores the culture.
            Assert.Equal(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            string job = Path.Combine(dir, "job.iso");
            // The file starts with "old". A first line of "%" then shows the program replaced the
            // file instead of appending to it.
            File.WriteAllText(job, "old");
            CncHelper.GenerateAndWriteMillingFileFromToolPath(Path3(12.5, 3.25, 1, 1020, 3.25, 1.5), CncHelper.MillingMachineType.Vulcan, 1, job);

            string[] lines = File.ReadAllText(job).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(new[] { "%", "G90", "G28", "S24000", "M03", "G64", "F11000", "G01 Z55.00", "G01 X12.500 Y3.250", "F900", "G01 Z7.45", "F1800" }, lines.Take(12));
            // Each motion becomes one line with three decimals and no spaces: (12.5, 3.25, 1)
            // gives X12.500Y3.250Z1.000.
            Assert.Equal("X12.500Y3.250Z1.000", lines[12]);
            // No group separator past 1000.
            Assert.Equal("X1020.000Y3.250Z1.500", lines[13]);
            // After the last motion comes an empty line, then the closing lines.
            Assert.Equal(new[] { "", "G01 Z40", "G28", "M5", "%" }, lines.Skip(14).Take(5));
        }

        [Fact]
        public void CentralFab_FirstFrameWritesLaterFramesAppend()
        {
            string job = Path.Combine(dir, "job.nc");
            File.WriteAllText(job, "old");
            // Frame 1 replaces the file, and frame 2 appends to it, as the "old" check at the end
            // confirms.
            CncHelper.GenerateAndWriteMillingFileFromToolPath(Path3(1.5, 2, 3), CncHelper.MillingMachineType.CentralFab, 1, job);
            CncHelper.GenerateAndWriteMillingFileFromToolPath(Path3(4, 5.5, 6), CncHelper.MillingMachineType.CentralFab, 2, job);

            string text = File.ReadAllText(job);
            Assert.StartsWith("\t\t\t\t\t\t(SURFACAGE BLOC 1)\r\nG21 G80 G90 G40", text);
            // "T1 M6" occurs exactly once, so the second frame adds no second copy of it.
            Assert.Single(text.Split(new[] { "T1 M6" }, StringSplitOptions.None).Skip(1));
            // Frame 2 opens with a move to GetNewOrigin(2) at Z60.0.
            Assert.Contains("(SURFACAGE BLOC 2)\r\nG0 " + GCodeHelper.GetNewOrigin(2) + " Z60.0", text);
            // Frame 1's point is written as X1.5Y2, without three decimals or a Z.
            Assert.Contains("\r\nX1.5Y2\r\n", text);
            // Frame 2's point is written with three decimals and its Z, and is followed by the Z80
            // lines.
            Assert.Contains("\r\nX4.000Y5.500Z6.000\r\nZ80 F6000\r\nG00Z80\r\n", text);
            Assert.DoesNotContain("old", text);
        }

        // ---- MySetup's queue ----

        private static MySetup Setup(int count, out Operation[] ops)
        {
            // The trailing argument and the operations' last two arguments are null. Only the list
            // and the queue are exercised.
            var setup = new MySetup("Top", linearUnitsType.Millimeters, Plane.XY, null);
            ops = Enumerable.Range(0, count).Select(i => new Operation("op" + i, null, null)).ToArray();
            setup.OperationList.AddRange(ops);
            return setup;
        }

        [Fact]
        public void Queue_RangeIsInclusiveAndEndMinusOneMeansLast()
        {
            MySetup setup = Setup(4, out Operation[] ops);
            // Indices 1 to 2 are both included: the queue gives ops[1] and ops[2], then Next
            // returns false with a null out value.
            setup.InitQueue(1, 2);
            Assert.True(setup.Next(out Operation a));
            Assert.True(setup.Next(out Operation b));
            Assert.False(setup.Next(out Operation c));
            Assert.Equal(new[] { ops[1], ops[2] }, new[] { a, b });
            Assert.Null(c);

            // Starting from ops[2] of four operations, the queue runs to the end of the list and
            // gives ops[2] and ops[3].
            setup.InitQueue(ops[2]);
            var rest = new List<Operation>();
            while (setup.Next(out Operation op))
                rest.Add(op);
            Assert.Equal(new[] { ops[2], ops[3] }, rest);
        }

        [Fact]
        public void Queue_PastTheEndAndEmptyList()
        {
            MySetup setup = Setup(1, out Operation[] ops);
            // With no arguments the queue covers the whole list. After its one operation has been
            // taken, Ready is false.
            setup.InitQueue();
            Assert.True(setup.Next(out _));
            Assert.False(setup.Ready());
            Assert.False(setup.Next(out Operation none));
            Assert.Null(none);

            // After Clear the list is empty, so a new queue is not ready at all.
            setup.Clear();
            setup.InitQueue();
            Assert.False(setup.Ready());
        }

        [Fact]
        public void Queue_OperationNotInListIsRefused()
        {
            MySetup setup = Setup(2, out Operation[] ops);
            // The stranger carries the same name as ops[0] but is a different object. It is
            // refused both as a start and as an end, so matching does not go by name alone.
            var stranger = new Operation("op0", null, null);
            Assert.Throws<ArgumentException>(() => setup.InitQueue(stranger));
            Assert.Throws<ArgumentException>(() => setup.InitQueue(ops[0], stranger));
        }

        // ---- GCodeHelper ----

        [Fact]
        public void NewOrigin_StepsFromBlockToBlock()
        {
            // Each call returns the step from block n-1 to block n. Block 2 moves 330 in X, and
            // block 7 moves back 5 × 330 = 1650 and up 400, which starts a new row of six blocks.
            Assert.Equal("X0.000 Y0.000", GCodeHelper.GetNewOrigin(1));
            Assert.Equal("X330.000 Y0.000", GCodeHelper.GetNewOrigin(2));
            Assert.Equal("X-1650.000 Y400.000", GCodeHelper.GetNewOrigin(7));
            // The steps add up to the corner of block 18: last column, last row.
            double x = 0, y = 0;
            for (int frame = 1; frame <= 18; frame++)
            {
                string[] xy = GCodeHelper.GetNewOrigin(frame).Split(' ');
                // Substring(1) drops the X or Y letter. The invariant culture is needed because
                // the current French culture expects commas.
                x += double.Parse(xy[0].Substring(1), CultureInfo.InvariantCulture);
                y += double.Parse(xy[1].Substring(1), CultureInfo.InvariantCulture);
            }
            // The last argument compares to 6 decimal places.
            Assert.Equal(5 * 330.0, x, 6);
            Assert.Equal(2 * 400.0, y, 6);
        }

        [Fact]
        public void ToGCode_AppendsMovesToBothCentroidsAndEngravesDigitsOnlyWhenAsked()
        {
            string job = Path.Combine(dir, "job.nc");
            // The file is seeded with "BLOCS" so the asserts can show that ToGCode appends after
            // it.
            File.WriteAllText(job, "BLOCS\r\n");
            GCodeHelper.ToGCode("A-12", 8, job, new Point3D(150.5, 230, 55), new Point3D(310, 240.25, 55), false);
            string plain = File.ReadAllText(job);
            Assert.StartsWith("BLOCS\r\n\t\t\t\t\t\t(MARQUAGE BLOC 8)", plain);
            // Block 8's steps add up to X330 Y400 (second column, second row), and the move goes
            // straight there.
            Assert.Contains("G0 X330.000 Y400.000 Z60.000", plain);
            Assert.Contains("\r\nG00 X150.500 Y230.000\r\nG01 Z55.000", plain);
            Assert.Contains("\r\nG00 X310.000 Y240.250\r\nG01 Z55.000", plain);
            // With engraving off, nothing cuts deeper than the centroids' Z of 55.
            Assert.DoesNotContain("Z54.000", plain);
            Assert.EndsWith("G00Z80.000\r\n\r\n\r\n", plain);

            GCodeHelper.ToGCode("A-12", 8, job, new Point3D(150.5, 230, 55), new Point3D(310, 240.25, 55), true);
            // Only the text added by the second call is kept, so the counts below cover the
            // engraving run alone.
            string engraved = File.ReadAllText(job).Substring(plain.Length);
            // "1" and "2" are one stroke each, cut 1 mm deep at each centroid; "A" and "-" are skipped.
            Assert.Equal(4, engraved.Split(new[] { "G01 Z54.000" }, StringSplitOptions.None).Length - 1);
            // At the first centroid the "1" starts 5 mm right of it (150.5 → 155.5) and runs 10 mm
            // up in Y, from 230 to 240.
            Assert.Contains("\r\nG00 X155.500 Y230.000\r\nG01 Z54.000 F1000\r\nG01 X155.500 Y240.000 F2000", engraved);
        }

        // ---- CapronCAD.LIB: IniFileEditor ----

        [Fact]
        public void Ini_WritesKeysUnderTheirSectionsAndReplacesExistingOnes()
        {
            string ini = Path.Combine(dir, "printing3dSettings.ini");
            var editor = new IniFileEditor(ini);
            editor.IniWriteValue("FILES", "TARGET_PATH", "C:\\cible");
            editor.IniWriteValue("INSOLE_COMMONS", "INSOLE_TYPE", "Oblique");
            editor.IniWriteValue("FILES", "LEFT_INSOLE_SIZE", "42");
            editor.IniWriteValue("FILES", "TARGET_PATH", "D:\\autre");

            // Rewriting TARGET_PATH replaces it in place, and a new key for an existing section
            // goes after that section's keys. Sections keep the order in which they were first
            // written.
            Assert.Equal(new[] { "[FILES]", "TARGET_PATH=D:\\autre", "LEFT_INSOLE_SIZE=42", "[INSOLE_COMMONS]", "INSOLE_TYPE=Oblique" }, File.ReadAllLines(ini));
        }

        // ---- CapronCAD.LIB: MeshLabHelper (meshlabserver needs an X display, e.g. Xvfb) ----

        // A tetrahedron with its apex up: one vertex at the top, three at the bottom; its first face turned the wrong way when asked.
        private string WriteTetra(string name, bool flipFirstFace = false)
        {
            string path = Path.Combine(dir, name);
            // Three base vertices at z = 50 and the apex at z = 55.
            var v = new[] { new[] { 100f, 0f, 50f }, new[] { 120f, 0f, 50f }, new[] { 100f, 10f, 50f }, new[] { 100f, 0f, 55f } };
            // A flipped first face lists the same corners in reverse winding, so its normal points
            // inward.
            var faces = new[] { flipFirstFace ? new[] { 0, 1, 2 } : new[] { 0, 2, 1 }, new[] { 0, 1, 3 }, new[] { 1, 2, 3 }, new[] { 2, 0, 3 } };
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // Binary STL layout: an 80-byte header, a 32-bit triangle count, and for each
                // triangle a 12-byte normal, nine floats and a 2-byte attribute. Four faces make
                // 84 + 4 × 50 = 284 bytes.
                w.Write(new byte[80]);
                w.Write(faces.Length);
                foreach (int[] f in faces)
                {
                    w.Write(new byte[12]);
                    foreach (int i in f)
                        foreach (float c in v[i])
                            w.Write(c);
                    w.Write((short)0);
                }
            }
            return path;
        }

        private static List<float[]> ReadTriangles(string path)
        {
            var tris = new List<float[]>();
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                // Reads the layout back and skips the normal and attribute, so only corner
                // coordinates are compared.
                r.ReadBytes(80);
                int n = r.ReadInt32();
                for (int t = 0; t < n; t++)
                {
                    r.ReadBytes(12);
                    tris.Add(Enumerable.Range(0, 9).Select(i => r.ReadSingle()).ToArray());
                    r.ReadInt16();
                }
            }
            return tris;
        }

        private static float[] Zs(List<float[]> tris)
        {
            // Lists the distinct corner heights, rounded to 3 decimals so that float noise from
            // the filter does not count as a new height.
            return tris.SelectMany(t => new[] { t[2], t[5], t[8] }).Select(z => (float)Math.Round(z, 3)).Distinct().OrderBy(z => z).ToArray();
        }

        [Fact]
        public void MeshLab_Rotate180TurnsTheMeshOver()
        {
            string src = WriteTetra("Left_ToProduce.stl");
            string dst = Path.Combine(dir, "LeftProcessed.stl");
            // Output goes to a separate file, so the source keeps its original orientation.
            MeshLabHelper.Rotate180(src, dst);

            List<float[]> tris = ReadTriangles(dst);
            Assert.Equal(4, tris.Count);
            float[] zs = Zs(tris);
            // Turning the mesh over keeps exactly two height levels.
            Assert.Equal(2, zs.Length);
            float bottom = zs[0], top = zs[1];
            var corners = tris.SelectMany(t => new[] { t[2], t[5], t[8] }).ToList();
            // Upside down: the apex is now the one vertex at the bottom.
            Assert.Equal(3, corners.Count(z => Math.Abs(z - bottom) < 1e-3));
            // 4 triangles have 12 corners. The apex lies in 3 faces and the base vertices make up
            // the other 9, so after the turn 3 corners sit at the bottom and 9 at the top.
            Assert.Equal(9, corners.Count(z => Math.Abs(z - top) < 1e-3));
        }

        [Fact]
        public void MeshLab_RemeshAndOrientationInPlace()
        {
            string file = WriteTetra("Right_ToProduce.stl");
            // Source and target are the same path, so the filter must overwrite its input. More
            // than the original 4 triangles shows the remesh took effect.
            MeshLabHelper.IsotropicRemeshForSensor(file, file);
            Assert.True(ReadTriangles(file).Count > 4);

            // Oriented coherently, every directed edge of a closed mesh meets its reverse.
            file = WriteTetra("Left_ToProduce.stl", true);
            MeshLabHelper.FaceOrientation(file, file);
            var edges = new HashSet<Tuple<string, string>>();
            foreach (float[] t in ReadTriangles(file))
                for (int i = 0; i < 3; i++)
                    edges.Add(Tuple.Create(Corner(t, i), Corner(t, (i + 1) % 3)));
            // Every directed edge must find its reverse in the set. One face left inverted would
            // break that for all three of its edges.
            Assert.All(edges, e => Assert.Contains(Tuple.Create(e.Item2, e.Item1), edges));
        }

        /// <summary>
        /// Rounds each coordinate and formats it with the invariant culture, so the French
        /// culture's decimal commas do not clash with the comma that joins them.
        /// </summary>
        private static string Corner(float[] t, int i) =>
            string.Join(",", t.Skip(3 * i).Take(3).Select(c => Math.Round(c, 3).ToString(CultureInfo.InvariantCulture)));

        [Fact]
        public void MeshLab_FailureIsReported()
        {
            // xUnit's Throws demands exactly Exception, not a subclass such as
            // FileNotFoundException, so the helper must report the failed run with a plain
            // Exception.
            Assert.Throws<Exception>(() => MeshLabHelper.FaceOrientation(Path.Combine(dir, "absent.stl"), Path.Combine(dir, "out.stl")));
        }
    }
}
