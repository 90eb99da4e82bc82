/*
 * Reads three path settings from appSettings when the class is first used; a missing key leaves
 * its field null.
 */
using System;


namespace CallaTia.Helpers
{
    internal static class StaticValues
    {
        internal static String BelteTor_Printer3DRoot = System.Configuration.ConfigurationManager.AppSettings["ApplicationRoot"];
        internal static String TargetPath = System.Configuration.ConfigurationManager.AppSettings["InsoleTarget"];
        internal static String DownloadPath = System.Configuration.ConfigurationManager.AppSettings["DownloadPath"];
    }

}
