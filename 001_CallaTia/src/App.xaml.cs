/*
 * Unlocks the devDept library license once as the WPF application starts up.
 */
using System.Windows;

namespace CallaTia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Runs after base.OnStartup, so Startup event handlers fire before this unlock
            // happens.
            devDept.LicenseManager.Unlock("YOUR-EYESHOT-LICENSE-KEY");
        }
    }
}
