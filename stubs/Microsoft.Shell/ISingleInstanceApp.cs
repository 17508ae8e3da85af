// Stand-in for the single-instance helper's interface: the application that receives the
// command line of a later launch.
using System.Collections.Generic;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
