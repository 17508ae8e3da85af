/*
 * Assembles the ordered list of pages for the DAW setup wizard and moves a single index through
 * it. BuildPages appends pages in three stages: optional Live MIDI-mapping and plug-in enabling
 * pages, then one rich-text guide page per file listed for the DAW and device in the setup-guides
 * XML, then restart and finish pages. DAW and hardware names are first mapped onto the ids that
 * guides are filed under in the XML and folders. The same XML lookup backs the static
 * CheckSetupGuidePresent test. Continue and Back then walk the list, and per-page flags decide
 * which pages Back passes over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutomapServerATLLib;
using System.Windows;
using System.IO;
using System.Xml.Linq;



namespace AutomapServerGUI.SetupWizard
{
    public class WizardController
    {
        /// <summary>
        /// Shared progress caption for every page in the MIDI-mapping and plug-in enabling stage.
        /// </summary>
        private const string _SetupPluginsText = "Setup: Enabling Plug-ins";
        private List<WizardPage> _Pages = new List<WizardPage>();
        /// <summary>
        /// Position in _Pages of the page being shown; Continue and Back move it, and
        /// GetCurrentPage pulls it back to the last page when it has run past the end.
        /// </summary>
        private int _CurrentPageIndex = 0;
        private AutomapServerATL _AutomapServer;
        private string _XMLPath;

        public AutomapServerATL AutomapServer
        {
            get { return _AutomapServer; }
            set { _AutomapServer = value; }
        }

        public List<WizardPage> Pages
        {
            get { return _Pages; }
            set { _Pages = value; }
        }
        public string XMLPath
        {
            get { return _XMLPath; }
            set { _XMLPath = value; }
        }


        /// <summary>
        /// Answers, without any message box, whether the guide XML has a hardware entry for this
        /// DAW and device, after mapping both ids the same way BuildRTFPages does. It returns true
        /// even when that entry lists no pages, and the file names found are discarded.
        /// </summary>
        public static bool CheckSetupGuidePresent(string DAWID, string HardwareID)
        {
            HardwareID = RedirectRTFHardwareID(HardwareID);
            DAWID = RedirectRTFDAWID(DAWID);
             List<string> FileNames;

            return GetRTFPagesFromXML(PathUtils.GetSetupGuidesConfigFilePath(), DAWID,  HardwareID, out FileNames, true);


        }

        /// <summary>
        /// Exact-match switch that folds models sharing one guide into a combined id, e.g. "Impulse
        /// 61" becomes "Impulse 49-61"; any other value, null included, comes back unchanged.
        /// </summary>
        private static string RedirectRTFHardwareID(string HardwareID)
        {
            switch(HardwareID)
            {
                case "Impulse 49":
                case "Impulse 61":
                    HardwareID = "Impulse 49-61";
                    break;
                case "SL MkII":
                case "Zero SL MkII":
                    HardwareID = "SL MkII-Zero SL MkII";
                    break;
                default:
                    break;

            }

            return HardwareID;
        }


        /// <summary>
        /// Appends to _Pages without clearing it or resetting the index, so a second call adds a
        /// second set of pages. A false result from BuildRTFPages does not stop the post pages
        /// being added, so the wizard then goes from the plug-in stage straight to the restart
        /// page.
        /// </summary>
        public void BuildPages(string XMLPath, string DAWID, string HardwareID, IWizardButtonStatus WizardButtonStatus)
        {
            BuildPreRTFPages(DAWID, HardwareID, WizardButtonStatus);
            BuildRTFPages(XMLPath, DAWID, HardwareID, WizardButtonStatus);
            BuildPostRTFPages(DAWID, WizardButtonStatus);
        }

        private void BuildPostRTFPages(string DAWID, IWizardButtonStatus WizardButtonStatus)
        {
            RestartDAWPage RestartPage = new RestartDAWPage();
            RestartPage.AutomapServer = _AutomapServer;
            RestartPage.DAWID = DAWID;
            RestartPage.WizardButtonStatus = WizardButtonStatus;

            WizardPage Page = new WizardPage();
            Page.UIPanel = RestartPage;
            Page.ProgressPath = "../Images/Progress_4.png";
            Page.ProgressText = "Restarting your DAW...";
            _Pages.Add(Page);

            // The finish page takes its server from the main window rather than from
            // _AutomapServer; when the main window is not a MainWindow, the wizard ends on the
            // restart page and no page has IsFinish set.
            MainWindow Main = Application.Current.MainWindow as MainWindow;
            if (Main == null)
            {
                return;
            }
            FinishedPage FinishPage = new FinishedPage();
            FinishPage.AutomapServer = Main.AutomapServer;
            FinishPage.DAWID = DAWID;
            FinishPage.WizardButtonStatus = WizardButtonStatus;
            

            WizardPage FinishWizPage = new WizardPage();
            FinishWizPage.UIPanel = FinishPage;
            FinishWizPage.ProgressPath = "../Images/Progress_5.png";
            FinishWizPage.ProgressText = "Almost there...";
            FinishWizPage.IsFinish = true;
            _Pages.Add(FinishWizPage);
        }

        private void BuildPreRTFPages(string DAWID, string HardwareID, IWizardButtonStatus WizardButtonStatus)
        {

            // Live with a Nocturn, Nocturn Keyboard or UltraNova gets the MIDI-mapping question
            // first; IsBackSkip is false, so Back from it simply retreats.
            if (DeviceNeedsLiveMIDIMappingSetup(DAWID, HardwareID))
            {
                QueryAbletonMIDIMappingPage QueryPage = new QueryAbletonMIDIMappingPage();
                WizardPage Page = new WizardPage();
                Page.UIPanel = QueryPage;
                Page.ProgressPath = "../Images/Progress_2.png";
                Page.IsBackSkip = false;
                Page.ProgressText = _SetupPluginsText;
                Page.IsLiveMIDIMapping = true;
                _Pages.Add(Page);
            }

            // DAWNeedsWrapping gets the redirected id, so "Cubase 8" is tested as "Cubase 6"; "Pro
            // Tools 12" redirects to "Pro Tools 11+", which is not in its list, so no plug-in
            // pages are added for it.
            if (!DAWNeedsWrapping(RedirectRTFDAWID(DAWID),  HardwareID))
            {
                return;
            }

            int NumDAWPluginsFound = GetNumDAWPluginsFound(RedirectRTFDAWID(DAWID));
 

            QueryEnablePluginsPage QueryPluginPage = new QueryEnablePluginsPage();
            QueryPluginPage.PluginsFound = NumDAWPluginsFound;
            WizardPage EnableQueryPage = new WizardPage();
            EnableQueryPage.UIPanel = QueryPluginPage;
            EnableQueryPage.ProgressPath = "../Images/Progress_2.png";
            // IsBackSkip makes Back on this query move forward two pages, past the enabling page
            // that follows it, instead of going back.
            EnableQueryPage.IsBackSkip = true;
            EnableQueryPage.ProgressText = _SetupPluginsText;
            EnableQueryPage.IsEnablePlugins = true;
            _Pages.Add(EnableQueryPage);

            EnablingPluginsPage EnablingPluginsPage = new EnablingPluginsPage();
            EnablingPluginsPage.WizardButtonStatus = WizardButtonStatus;
            EnablingPluginsPage.DAWID = RedirectRTFDAWID(DAWID);
            EnablingPluginsPage.PluginsFound = NumDAWPluginsFound;
            EnablingPluginsPage.AutomapServer = AutomapServer;



            WizardPage EnablingWizardPage = new WizardPage();
            EnablingWizardPage.UIPanel = EnablingPluginsPage;
            EnablingWizardPage.ProgressPath = "../Images/Progress_3.png";
            // IgnoreOnBack makes Back pass over this page, so returning from a guide page lands on
            // the query page instead of rerunning the enabling step.
            EnablingWizardPage.IgnoreOnBack = true;
            EnablingWizardPage.ProgressText = _SetupPluginsText;

            _Pages.Add(EnablingWizardPage);
        }

        /// <summary>
        /// Decides from the DAW id alone whether the plug-in enabling pages are built; matching is
        /// exact and case-sensitive, which is why callers pass the redirected id.
        /// </summary>
        internal static bool DAWNeedsWrapping(string DAWID, string HardwareID)
        {
            switch (DAWID)
            {
                case "Pro Tools":
                case "Cubase 5":
                case "Cubase 6":
                case "Cubase 7":
                case "Cubase 8":
                case "Cubase 9":
                case "Cubase 9.5":
                case "Cubase 10":
                case "Nuendo 5":
                case "Nuendo 6":
                case "Nuendo 7":
                case "Nuendo 8":
                case "Nuendo":
                case "Reaper":
                case "Studio One":
                case "Sonar 8":
                case "Sonar X1":
                case "Sonar X2":
                case "Sonar X3":
                case "Sonar Platinum":
                case "Live":
                case "Live 10":
                case "Reason":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tested against the raw DAW id, so both "Live" and "Live 10" have to be listed; after
        /// redirection "Live 10" would read "Live".
        /// </summary>
        private bool DeviceNeedsLiveMIDIMappingSetup(string DAWID, string hardware)
        {



            if (!((DAWID == "Live") || (DAWID =="Live 10")))
            {
                return false;
            }

            if (
                 (hardware == "Nocturn") ||
                 (hardware == "Nocturn Keyboard") ||
                 (hardware == "UltraNova")
              )
            {
                return true;
            }



            return false;
        }

        /// <summary>
        /// Clamps an index that has run past the end back to the last page, so Continue on the
        /// final page keeps returning it; this requires at least one page to have been built.
        /// </summary>
        public WizardPage GetCurrentPage()
        {
            if (_CurrentPageIndex > _Pages.Count() - 1)
            {
                _CurrentPageIndex = _Pages.Count() -1;
            }
            return _Pages[_CurrentPageIndex];
        }
        public WizardPage Continue()
        {
            _CurrentPageIndex++;
            return GetCurrentPage();
        }
        /// <summary>
        /// Example with pages [query, enabling, guide1]: Back on query (IsBackSkip) jumps from 0 to
        /// 2, guide1. Back from guide1 goes to 1, enabling, which has IgnoreOnBack, so the
        /// recursive call moves on to 0, query. Below 0 the index is clamped to 0, past the end
        /// GetCurrentPage clamps it.
        /// </summary>
        public WizardPage Back()
        {
            if (GetCurrentPage().IsBackSkip)
            {
                _CurrentPageIndex += 2;
            }
            else
            {
                _CurrentPageIndex--;
            }
            
            if (_CurrentPageIndex < 0)
            {
                _CurrentPageIndex = 0;
            }
            WizardPage Page = GetCurrentPage();
            if (Page.IgnoreOnBack)
            {
                return Back();
            }
            return Page;
        }
        /// <summary>
        /// Count of plug-ins of the DAW's type known to the server; 0 when no server is set, when
        /// the DAW id maps to a negative plug-in type, or when any call throws, including a failed
        /// cast that leaves e null.
        /// </summary>
        private int GetNumDAWPluginsFound(string DAWID)
        {
            if (_AutomapServer == null)
            {
                return 0;
            }
            int pluginType = AutomapUtils.DAWIDToPluginType(DAWID);
            if (pluginType < 0)
            {
                return 0;
            }
            try
            {
                AutomapEnumerator e = _AutomapServer.GetPluginEnumerator(pluginType) as AutomapEnumerator;
                return e.GetCount();

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Takes the first daw element whose id equals DAWID, then the first hw beneath it whose id
        /// is HardwareID or "All hardware" in document order, so an "All hardware" entry placed
        /// before the exact one wins. Each direct page child adds its file attribute to FileNames.
        /// Returns false for a missing daw or hw entry or any load or parse error, with a message
        /// box unless IsSilent; FileNames may then hold entries added before the error.
        /// </summary>
        private static bool GetRTFPagesFromXML(string XMLPath, string DAWID, string HardwareID, out List<string> FileNames, bool IsSilent)
        {
            FileNames = new List<string>();
            try
            {
                XDocument xmlDoc = XDocument.Load(XMLPath);

                var daw = xmlDoc.Descendants("daw").Where(el => (string)el.Attribute("id") == DAWID).FirstOrDefault();
                if (daw == null)
                {
                    if (!IsSilent)
                    {
                        MessageBox.Show("A setup guide for the software " + DAWID + " could not be loaded");
                    }
                    return false;
                }
                var hardware = daw.Descendants("hw").Where(el => ((string)el.Attribute("id") == HardwareID) || ((string)el.Attribute("id") == "All hardware"));
                XElement SelectedHardware = null;
                try
                {
                    // First throws when nothing matched, and the catch turns that into the
                    // missing-device result.
                    SelectedHardware = hardware.First();
                }
                catch
                {
                    if (!IsSilent)
                    {
                        MessageBox.Show("A setup guide for the device " + HardwareID + " could not be loaded");
                    }
                    return false;
                }

                var RTFPages = SelectedHardware.Elements("page");
                foreach (var page in RTFPages)
                {
                    // A page element without a file attribute throws here, and the outer catch
                    // reports it as the whole file failing to load.
                    string RTFName = page.Attribute("file").Value;
                    FileNames.Add(RTFName);
                }
            }
            catch
            {
                if (!IsSilent)
                {
                    MessageBox.Show("The file " + XMLPath + " could not be loaded");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a detected DAW name onto the id used in the guide XML and folders through ordered
        /// substring tests: "Nuendo 8" is tested before "Nuendo", and "Cubase 9.5" before the
        /// "Cubase 9" test that would otherwise send it to "Cubase 6". Matching is case-sensitive,
        /// hence "REAPER". Names matching no test are returned as they are; DAWID must not be null.
        /// </summary>
        public static string RedirectRTFDAWID(string DAWID)
        {
            if (DAWID.Contains("Live 10"))
            {
                return "Live";
            }
            else
            if (DAWID.Contains("Nuendo 8"))
            {
                return "Nuendo 8";
            }
            else
            if (DAWID.Contains("Nuendo"))
            {
                return "Nuendo";
            }
            else
            if (DAWID.Contains("Cubase 9.5") || DAWID.Contains("Cubase 10"))
            {
                return "Cubase 10";
            }
            else
            if (DAWID.Contains("Cubase 7") || DAWID.Contains("Cubase 8") || DAWID.Contains("Cubase 9"))
            {
                return "Cubase 6";
            }
            else
            if (DAWID.Contains("REAPER"))
            {
                return "Reaper";
            }
            else
            if (DAWID.Contains("Studio One"))
            {
                return "Studio One";
            }
            else
            if (DAWID.StartsWith("Pro Tools ") && DAWID.Length > 10 &&  (DAWID[10] >= '0') && (DAWID[10] <= '9'))
            {
                // "Pro Tools " is ten characters, so index 10 is the first character after it:
                // "Pro Tools 12" gives "Pro Tools 11+", while "Pro Tools LE" fails the digit test
                // and falls through to "Pro Tools".
                return "Pro Tools 11+";
            }
            else
            if (DAWID.Contains("Pro Tools"))
            {
                return "Pro Tools";
            }
            else
            if (DAWID.Contains("Sonar X2"))
            {
                return "Sonar X1";
            }
            else
            if (DAWID.Contains("Sonar X3"))
            {
                return "Sonar X1";
            }
            else
            if (DAWID.Contains("Sonar Platinum"))
            {
                return "Sonar X1";
            }
            else
            {
                return DAWID;
            }
        }

        private bool BuildRTFPages(string XMLPath, string DAWID, string HardwareID, IWizardButtonStatus WizardButtonStatus)
        {
            // The unredirected name is kept for the progress caption, while the redirected ids
            // choose the XML entry and the guide folder.
            string TrueDAWID = DAWID;

            HardwareID = RedirectRTFHardwareID(HardwareID);
            DAWID = RedirectRTFDAWID(DAWID);


            List<string> FileNames;
            // Called with IsSilent false, so a missing DAW, device or file shows a message box
            // before false is returned.
            if (!GetRTFPagesFromXML(XMLPath, DAWID, HardwareID, out FileNames, false))
            {
                return false;
            }

            foreach (var FileName in FileNames)
            {
                WizardPage RTFWizardPage = new WizardPage();
                RTFWizardPage.ProgressPath = "../Images/Progress_4.png";
                RTFWizardPage.ProgressText = "Setup: Configuring " + TrueDAWID;

                RTFWizardPage.UIPanel = new RichTextPage();
                (RTFWizardPage.UIPanel as RichTextPage).RTFFileName = BuildRTFPath(DAWID, HardwareID, FileName);

                _Pages.Add(RTFWizardPage);
            }

            return true;
        }

        /// <summary>
        /// Builds guides/DAW/hardware/file, e.g. .../Cubase 6/Impulse 49-61/page1.rtf, and switches
        /// to the "All hardware" folder when that file does not exist. The existence test strips a
        /// "file:\" prefix from the path, but the returned path keeps it.
        /// </summary>
        private string BuildRTFPath(string DAWID, string HardwareID, string FileName)
        {
            string PathToTry = PathUtils.GetSetupGuidesPath() + System.IO.Path.DirectorySeparatorChar + DAWID + System.IO.Path.DirectorySeparatorChar + HardwareID + System.IO.Path.DirectorySeparatorChar + FileName;
            if (!File.Exists(PathToTry.Replace("file:\\", "")))
            {
                PathToTry = PathUtils.GetSetupGuidesPath() + System.IO.Path.DirectorySeparatorChar + DAWID + System.IO.Path.DirectorySeparatorChar + "All hardware" + System.IO.Path.DirectorySeparatorChar + FileName;
            }
            return PathToTry;
        }

        /// <summary>
        /// Passes cancellation to whichever page is current, after the same clamping GetCurrentPage
        /// applies.
        /// </summary>
        internal void Cancel()
        {
            WizardPage Page = GetCurrentPage();
            if (Page == null)
            {
                return;
            }
            Page.Cancel();
        }
    }
}
