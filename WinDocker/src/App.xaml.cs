/*
 * Runs the WPF application only when InitializeAsFirstInstance reports this is the first instance
 * for the Unique key, then lets the single-instance helper clean up after Run returns. A later
 * launch's arguments are accepted without being acted on.
 */
using Microsoft.Shell;
using System;
using System.Collections.Generic;
using System.Windows;

namespace WinDocker
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        private const string Unique = "21A11C92-9889-440F-8D93-6C73E618B599";

        [STAThreadAttribute]
        public static void Main()
        {
            if (Microsoft.Shell.SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
               
                var application = new App();

                application.InitializeComponent();
                application.Run();

                 //Allow single instance code to perform cleanup operations
                Microsoft.Shell.SingleInstance<App>.Cleanup();
            }
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // Returns true without reading args, so the arguments of a later launch have no effect
            // here.
            return true;
        }
    }
}
