using System;
using System.IO;

namespace AutomapServerGUI
{
    /// <summary>
    /// The setup guides ship in a folder beside the program, with SetupGuides.xml as their index.
    /// </summary>
    public static class PathUtils
    {
        public static string GetSetupGuidesPath()
        {
            return Path.Combine(AppContext.BaseDirectory, "SetupGuides");
        }

        public static string GetSetupGuidesConfigFilePath()
        {
            return Path.Combine(GetSetupGuidesPath(), "SetupGuides.xml");
        }
    }
}
