/*
 * Final wizard page that reports how many plug-ins of the chosen DAW's type are enabled and
 * whether Automap is connected to that DAW. Setting AutomapServer also captures the client
 * enumerator, so AutomapServer and DAWID must be set before the page loads. On load the page shows
 * the DAW icon, subscribes to the enumerator's ListChanged event and refreshes its status. Each
 * later list change queues the same refresh onto the UI thread, so the connection state shown
 * follows clients as they appear or drop.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using AutomapServerATLLib;

namespace AutomapServerGUI.SetupWizard
{
	public partial class FinishedPage : System.Windows.Controls.UserControl
	{
        private AutomapServerATL _AutomapServer;
        private AutomapEnumerator _ClientEnumerator;
        private IWizardButtonStatus _WizardButtonStatus;
        private string _DAWID;

        public IWizardButtonStatus WizardButtonStatus
        {
            get { return _WizardButtonStatus; }
            set { _WizardButtonStatus = value; }
        }
        public string DAWID
        {
            get { return _DAWID; }
            set { _DAWID = value; }
        }
        public AutomapServerATL AutomapServer
        {
            get
            {
                return _AutomapServer;
            }
            set
            {
                _AutomapServer = value;

                // This is the only assignment of _ClientEnumerator, which UserControl_Loaded
                // subscribes to.
                _ClientEnumerator = _AutomapServer.GetClientEnumerator() as AutomapEnumerator;
            }
        }

		public FinishedPage()
		{
			// Required to initialize variables
			InitializeComponent();
		}

        private int GetNumPluginsEnabled()
        {
            int PluginType = AutomapUtils.DAWIDToPluginType(_DAWID);
            // -1 marks a DAW with no plug-in type. UpdateDisplayStatus then leaves the
            // enabled-count text blank.
            if (PluginType == -1) return -1;

            AutomapEnumerator PluginEnumerator = _AutomapServer.GetPluginEnumerator(PluginType) as AutomapEnumerator;

            int numplugins = PluginEnumerator.GetCount();

            int n = 0;

            for (int i = 0; i < numplugins; i++)
            {
                // Items that are not AutomapPluginATL are skipped. Enabled returns an int, and any
                // positive value counts as enabled.
                AutomapPluginATL plugin = PluginEnumerator.GetItem(i) as AutomapPluginATL;

                if (plugin == null)
                    continue;

                if (plugin.Enabled() > 0)
                    n++;
            }
            return n;

        }

        private bool IsDAWSetup()
        {
            // Live and Live 10 count as set up without looking for a connected client.
            if (_DAWID == "Live" || _DAWID == "Live 10")
                return true;


            AutomapClientATL currentclient = AutomapUtils.GetCurrentClient(_DAWID, _AutomapServer);

            if (currentclient == null)
                return false;

            // IsConnected returns a number: nonzero means connected, zero means not.
            return Convert.ToBoolean(currentclient.IsConnected());

        }

        private void UpdateDisplayStatus(object sender)
        {
            int n = GetNumPluginsEnabled();

            if (n == -1)
                FinalPluginsEnabledText.Text = "";
            else
            {
                // For example, 1 shows "1 plug-in enabled." and 0 shows "0 plug-ins enabled."
                if (n == 1)
                    FinalPluginsEnabledText.Text = n.ToString() + " plug-in enabled.";
                else
                    FinalPluginsEnabledText.Text = n.ToString() + " plug-ins enabled.";
            }

            if (IsDAWSetup())
            {
                ExplanationText.Text = "Automap successfully connected to " + DAWID;
                BrokenArrowImage.Visibility = Visibility.Collapsed;
                GreenArrowImage.Visibility = Visibility.Visible;

                // Every branch currently sets the note to an empty string.
                switch (_DAWID)
                {
                    case "Live":
                    case "Live 10":
                        FinishedNoteText.Text = "";
                        break;
                    case "Pro Tools":
                        FinishedNoteText.Text = "";
                       break;
                    default:
                        FinishedNoteText.Text = "";
                        break;
                }
                if (_WizardButtonStatus != null) _WizardButtonStatus.SetProgressText("Congratulations, " + _DAWID + " has been configured");

            }
            else
            {
                // On failure, the wizard's progress text and FinishedNoteText are left unchanged.
                ExplanationText.Text = "Automap could not connect to " + DAWID;
                BrokenArrowImage.Visibility = Visibility.Visible;
                GreenArrowImage.Visibility = Visibility.Collapsed;
            }

        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DAWImage.Source = AutomapUtils.GetIconForDAW(_DAWID, _AutomapServer);
            _ClientEnumerator.ListChanged += _ClientEnumerator_ListChanged;
            UpdateDisplayStatus(this);
        }

        private void _ClientEnumerator_ListChanged()
        {
            // UpdateDisplayStatus takes an object parameter so it fits Action<object> here. The
            // page itself is passed as the sender.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<object>(UpdateDisplayStatus), this);
        }
    }
}
