/*
 * Stores the command-line arguments in a static field that MainWindow reads; the field stays null
 * when no arguments are given.
 */
using System.Windows;

namespace runscript
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string[] mArgs;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                mArgs = e.Args;
            }
        }
    }
}
