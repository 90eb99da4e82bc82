// Plain stand-in of the external printing program 3dPrinter.exe, written from its caller (CallaTia's Printer3D).
// It prints nothing: it reads printing3dSettings.ini beside itself and copies the two processed STLs into
// TARGET_PATH as LEFT_INSOLE_NAME.stl and RIGHT_INSOLE_NAME.stl.
using System;
using System.Collections.Generic;
using System.IO;

namespace Printer3DStandIn
{
    class Program
    {
        static void Main()
        {
            // Printer3D writes the ini in ApplicationRoot, the folder it starts this program from.
            string iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printing3dSettings.ini");
            Dictionary<string, string> files = ReadSection(iniPath, "FILES");
            string target = files["TARGET_PATH"];
            File.Copy(files["LEFT_STL_FILE_NAME"], Path.Combine(target, files["LEFT_INSOLE_NAME"] + ".stl"), true);
            File.Copy(files["RIGHT_STL_FILE_NAME"], Path.Combine(target, files["RIGHT_INSOLE_NAME"] + ".stl"), true);
        }

        // Keys and values of one [section] of the ini.
        static Dictionary<string, string> ReadSection(string path, string section)
        {
            var values = new Dictionary<string, string>();
            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2);
                }
                else if (current == section && line.Contains("="))
                {
                    int i = line.IndexOf('=');
                    values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
            return values;
        }
    }
}
