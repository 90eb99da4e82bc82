using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace CapronCAD.LIB.Classes
{
    /// <summary>
    /// STL to STL filters run by MeshLab's meshlabserver, one filter script each, shipped beside this
    /// assembly. The program comes from the MeshLabServerPath setting ("meshlabserver" when unset).
    /// MeshLab reads the whole input before it writes, so source and target may be the same file.
    /// </summary>
    public static class MeshLabHelper
    {
        /// <summary>
        /// Turns the insole over: 180° about the Y axis through its centre.
        /// </summary>
        public static void Rotate180(string srcStl, string dstStl)
        {
            RunScript("Rotate180.mlx", srcStl, dstStl);
        }

        /// <summary>
        /// Remeshes for the printing program: three passes of isotropic remeshing towards 1 mm edges,
        /// so a coarse mesh gets finer but need not reach 1 mm.
        /// </summary>
        public static void IsotropicRemeshForSensor(string srcStl, string dstStl)
        {
            RunScript("IsotropicRemeshForSensor.mlx", srcStl, dstStl);
        }

        /// <summary>
        /// Orients all faces coherently.
        /// </summary>
        public static void FaceOrientation(string srcStl, string dstStl)
        {
            RunScript("FaceOrientation.mlx", srcStl, dstStl);
        }

        private static void RunScript(string scriptName, string srcStl, string dstStl)
        {
            string program = ConfigurationManager.AppSettings["MeshLabServerPath"];
            if (string.IsNullOrEmpty(program))
                program = "meshlabserver";
            // CodeBase is where the assembly was loaded from, beside its scripts (Location may be a shadow copy).
            string script = Path.Combine(Path.GetDirectoryName(new Uri(typeof(MeshLabHelper).Assembly.CodeBase).LocalPath), scriptName);

            ProcessStartInfo psi = new ProcessStartInfo(program, "-i \"" + srcStl + "\" -o \"" + dstStl + "\" -s \"" + script + "\"");
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            using (Process p = Process.Start(psi))
            {
                // Both streams are read to the end before waiting, so a full pipe cannot block MeshLab.
                var error = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception("MeshLab (" + scriptName + ") a échoué sur " + srcStl + " : " + output + error.Result);
            }
        }
    }
}
