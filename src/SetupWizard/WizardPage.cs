/*
 * Holds one wizard page's settings as plain properties, with no checks; unset values stay null or
 * false. Cancel passes the request on to the page's panel, but only when that panel is an
 * EnablingPluginsPage.
 */
using System.Windows.Controls;

namespace AutomapServerGUI.SetupWizard
{
    /// <summary>
    /// One page of the setup wizard: the panel it shows, the progress above it and how Back treats
    /// it.
    /// </summary>
    public class WizardPage
    {
        private UserControl _UIPanel;
        private string _ProgressPath;
        private string _ProgressText;
        private bool _IsBackSkip;
        private bool _IgnoreOnBack;
        private bool _IsFinish;
        private bool _IsEnablePlugins;
        private bool _IsLiveMIDIMapping;

        public UserControl UIPanel
        {
            get { return _UIPanel; }
            set { _UIPanel = value; }
        }
        public string ProgressPath
        {
            get { return _ProgressPath; }
            set { _ProgressPath = value; }
        }
        public string ProgressText
        {
            get { return _ProgressText; }
            set { _ProgressText = value; }
        }
        public bool IsBackSkip
        {
            get { return _IsBackSkip; }
            set { _IsBackSkip = value; }
        }
        public bool IgnoreOnBack
        {
            get { return _IgnoreOnBack; }
            set { _IgnoreOnBack = value; }
        }
        public bool IsFinish
        {
            get { return _IsFinish; }
            set { _IsFinish = value; }
        }
        public bool IsEnablePlugins
        {
            get { return _IsEnablePlugins; }
            set { _IsEnablePlugins = value; }
        }
        public bool IsLiveMIDIMapping
        {
            get { return _IsLiveMIDIMapping; }
            set { _IsLiveMIDIMapping = value; }
        }

        /// <summary>
        /// Only the enabling page has work to stop: the plug-in wrapping.
        /// </summary>
        public void Cancel()
        {
            // The as cast gives null for a null panel or for a panel of any other type, so Cancel
            // does nothing for those pages.
            EnablingPluginsPage EnablingPage = _UIPanel as EnablingPluginsPage;
            if (EnablingPage != null)
            {
                EnablingPage.Cancel();
            }
        }
    }
}
