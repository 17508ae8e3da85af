using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Media;
using AutomapServerATLLib;
using AutomapServerGUI.SetupWizard;

namespace AutomapServerGUI
{
    /// <summary>
    /// Helpers shared by the Software Setup panels and the setup wizard.
    /// </summary>
    public static class AutomapUtils
    {
        /// <summary>
        /// UAC came with Windows Vista, version 6.0.
        /// </summary>
        public static bool OSSupportsUAC()
        {
            return (Environment.OSVersion.Platform == PlatformID.Win32NT) && (Environment.OSVersion.Version.Major >= 6);
        }

        public static bool IsAdmin
        {
            get
            {
                WindowsPrincipal Principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return Principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// The elevation moniker asks the user for consent before it creates the server. Null when
        /// the user refuses or the server cannot be created.
        /// </summary>
        public static AutomapServerATL LaunchElevatedAutomapServer()
        {
            try
            {
                if (IsAdmin)
                {
                    return new AutomapServerATL();
                }
                string Moniker = "Elevation:Administrator!new:{" + typeof(AutomapServerATL).GUID.ToString() + "}";
                return Marshal.BindToMoniker(Moniker) as AutomapServerATL;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only the DAWs whose plug-ins are wrapped have a plug-in type: Pro Tools takes RTAS and
        /// the others VST. The name may be given as detected or already redirected.
        /// </summary>
        public static int DAWIDToPluginType(string DAWID)
        {
            string RedirectedDAWID = WizardController.RedirectRTFDAWID(DAWID);
            if (!WizardController.DAWNeedsWrapping(DAWID, null) && !WizardController.DAWNeedsWrapping(RedirectedDAWID, null))
            {
                return -1;
            }
            if (RedirectedDAWID == "Pro Tools")
            {
                return (int)PluginType.PluginType_RTAS;
            }
            return (int)PluginType.PluginType_VST;
        }

        public static AutomapClientATL GetCurrentClient(string DAWID, AutomapServerATL AutomapServer)
        {
            if (AutomapServer == null)
            {
                return null;
            }
            AutomapEnumerator ClientEnumerator = AutomapServer.GetClientEnumerator() as AutomapEnumerator;
            for (int i = 0; i < ClientEnumerator.GetCount(); i++)
            {
                AutomapClientATL Client = ClientEnumerator.GetItem(i) as AutomapClientATL;
                if (Client != null && Client.GetType() == DAWID)
                {
                    return Client;
                }
            }
            return null;
        }

        public static ImageSource GetIconForDAW(string DAWID, AutomapServerATL AutomapServer)
        {
            AutomapClientATL Client = GetCurrentClient(DAWID, AutomapServer);
            if (Client == null)
            {
                return null;
            }
            return IconUtils.CreateIconFromExe(Client.GetPath());
        }
    }
}
