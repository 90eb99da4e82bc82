using System.Windows;

namespace NorbeTro
{
    /// <summary>
    /// The patient program. It opens the patients list.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new PatientsMain().Show();
        }
    }
}
