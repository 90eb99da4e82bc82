/*
 * Declares the Win32 SetDefaultPrinter call, which sets the default printer by name.
 */
using System.Runtime.InteropServices;

namespace BelleBex
{
    //Gestion des imprimantes
    public static class myPrinters
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);
    }

}
