/*
 * Shows the setup wizard's pages one at a time and steps through them with a WizardController. The
 * caller sets AutomapServer, DAWID and HardwareID before the window loads. On Loaded the
 * controller builds its pages from the setup guides index file, and the dialog shows the
 * controller's current page. Back and Continue ask the controller for a page and show it, Continue
 * on a finish page closes the window, and Cancel tells the controller before closing. The dialog
 * passes itself to the controller as the IWizardButtonStatus that lets pages turn its buttons on
 * or off and change the progress text.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

using AutomapServerATLLib;

namespace AutomapServerGUI.SetupWizard
{
    /// <summary>
    /// Interaction logic for SetupWizardDialog.xaml
    /// </summary>
    public partial class SetupWizardDialog : Window, IWizardButtonStatus
    {
        private WizardController _WizardController;
        private AutomapServerATL _AutomapServer;
        private string _DAWID;
        private string _HardwareID;

        public AutomapServerATL AutomapServer
        {
            get { return _AutomapServer; }
            set { _AutomapServer = value; }
        }
        public string DAWID
        {
            get { return _DAWID; }
            set { _DAWID = value; }
        }
        public string HardwareID
        {
            get { return _HardwareID; }
            set { _HardwareID = value; }
        }

        public SetupWizardDialog()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _WizardController = new WizardController();
            _WizardController.AutomapServer = _AutomapServer;
            _WizardController.XMLPath = PathUtils.GetSetupGuidesConfigFilePath();
            // The DAWID and HardwareID values are read only here, so changing those properties
            // after the window has loaded has no effect on the pages.
            _WizardController.BuildPages(_WizardController.XMLPath, _DAWID, _HardwareID, this);

            ShowPage(_WizardController.GetCurrentPage());
        }

        /// <summary>
        /// On an IsBackSkip page Back moves on past the next page, so it reads Skip there.
        /// </summary>
        private void ShowPage(WizardPage Page)
        {
            PageHost.Content = Page.UIPanel;
            // ProgressPath must be a relative URI: with UriKind.Relative an absolute path makes
            // the Uri constructor throw.
            ProgressImage.Source = new BitmapImage(new Uri(Page.ProgressPath, UriKind.Relative));
            ProgressTextBlock.Text = Page.ProgressText;
            BackButton.Content = Page.IsBackSkip ? "Skip" : "Back";
            ContinueButton.Content = Page.IsFinish ? "Finish" : "Continue";
        }

        public void EnableContinueBack(bool IsEnabled)
        {
            // Both buttons share one flag, so a page cannot enable Continue while keeping Back
            // disabled.
            ContinueButton.IsEnabled = IsEnabled;
            BackButton.IsEnabled = IsEnabled;
        }

        public void SetProgressText(string ProgressText)
        {
            ProgressTextBlock.Text = ProgressText;
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            ShowPage(_WizardController.Back());
        }

        private void OnContinueClick(object sender, RoutedEventArgs e)
        {
            // Checking IsFinish first means Continue is never asked for a page beyond the last
            // one; the window closes instead.
            if (_WizardController.GetCurrentPage().IsFinish)
            {
                Close();
                return;
            }
            ShowPage(_WizardController.Continue());
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            _WizardController.Cancel();
            Close();
        }
    }
}
