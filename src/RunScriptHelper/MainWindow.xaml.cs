/*
 * Starts the script named by the first command-line argument with a hidden window, waits on a
 * background task for it to exit, then shuts the application down, showing any start error first.
 * With no argument, the application shuts down at once. Dispatcher calls are needed because this
 * work runs off the UI thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace runscript
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Runs on a thread-pool thread so the constructor returns and the window can show
            // while the script runs.
            Task.Run(() =>
                {
                    RunScript();
                });
        }

        private void RunScript()
        {
            string script = null;

            if (App.mArgs != null && App.mArgs.Length > 0)
            {
                script = App.mArgs[0];
            }

            if (script == null)
            {
                this.Dispatcher.Invoke(() => { Application.Current.Shutdown(); });
                return;
            }

            // A relative argument such as "a.bat" is joined to the base directory, while an
            // absolute path is returned unchanged by Path.Combine.
            ProcessStartInfo start = new ProcessStartInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, script));
            start.WindowStyle = ProcessWindowStyle.Hidden;
            Process process = new Process();
            process.StartInfo = start;
            try
            {
                process.Start();

                // Polls every 500 ms and blocks only this background thread.
                while (!process.HasExited)
                {
                    Thread.CurrentThread.Join(500);
                }
            }
            catch (Exception ex)
            {
                // The script did not start: the user is told before the helper closes.
                this.Dispatcher.Invoke(() => { MessageBox.Show(ex.Message); });
            }
            finally
            {
                process.Close();
                this.Dispatcher.Invoke(() => { Application.Current.Shutdown(); });
            }
        }
    }
}
