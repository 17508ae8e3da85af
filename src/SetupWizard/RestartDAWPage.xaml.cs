/*
 * Wizard page that tells the user to restart the chosen DAW so it can scan for Automap-enabled
 * plug-ins. On load it fills the DAW icon, the page texts and the wizard's progress text from
 * DAWID. DAWID must be set before the page loads.
 */
using System.Windows;
using System.Windows.Controls;

using AutomapServerATLLib;


namespace AutomapServerGUI.SetupWizard
{
    public partial class RestartDAWPage : System.Windows.Controls.UserControl
    {
        private AutomapServerATL _AutomapServer;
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
            get { return _AutomapServer; }
            set { _AutomapServer = value; }
        }

        public RestartDAWPage()
        {
            InitializeComponent();
        }

        private void UpdateDisplayStatus(object sender)
        {
            // Both texts are built from DAWID, so a null DAWID leaves just "Now restart ".
            RestartDAWText.Text = "Now restart " + _DAWID;
            ExplanationText.Text = "You need to restart " + _DAWID + " so that it can scan for Automap enabled plug-ins.";
 
            if (_WizardButtonStatus != null) _WizardButtonStatus.SetProgressText("Restart " + _DAWID);

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The icon comes from the main window's AutomapServer, not the one set on this page.
            // If the main window is not a MainWindow, loading stops here and the icon and texts
            // stay unset.
            MainWindow window = Application.Current.MainWindow as MainWindow;

            if (window == null)
                return;

            DAWImage.Source = AutomapUtils.GetIconForDAW(_DAWID, window.AutomapServer);
            UpdateDisplayStatus(this);
        }
        private void _ClientEnumerator_ListChanged()
        {
        }
    }
}
