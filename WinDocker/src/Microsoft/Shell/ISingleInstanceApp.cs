using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    ///  Interface which the Application object must implement to receive notifications when the
    /// single instance of the application is launched again.
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// Receives the command-line arguments of a repeated launch of the application.
        /// </summary>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
