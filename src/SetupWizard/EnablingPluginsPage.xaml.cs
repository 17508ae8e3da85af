/*
 * Wizard page that shows how many plug-ins were found and then wraps plug-ins for the chosen DAW,
 * showing progress and the final result. Setting AutomapServer fetches the plug-in manager, so it
 * must be set, along with DAWID and PluginsFound, before the page loads. Loading starts the wrap,
 * which raises progress and completion events from the plug-in manager. Both handlers queue their
 * work onto the page's dispatcher, so controls are only touched on the UI thread. Continue and
 * Back are off while the wrap runs, and Cancel asks the manager to stop.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using AutomapServerATLLib;

namespace AutomapServerGUI.SetupWizard
{
    public partial class EnablingPluginsPage : System.Windows.Controls.UserControl
    {
        private IWizardButtonStatus _WizardButtonStatus;
        private AutomapServerATL _AutomapServer;
        private PluginManagerATL _PluginManager = null;
        private string _DAWID;
        private int _PluginsFound;

        public IWizardButtonStatus WizardButtonStatus
        {
            get { return _WizardButtonStatus; }
            set { _WizardButtonStatus = value; }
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
                // This is the only place _PluginManager is assigned, and WrapPlugins and Cancel
                // both use it. If GetPluginManager returns something that is not a
                // PluginManagerATL, the "as" cast leaves it null.
                _PluginManager = _AutomapServer.GetPluginManager() as PluginManagerATL;
            }
        }
        public string DAWID
        {
            get { return _DAWID; }
            set
            {
                _DAWID = value;
            }
        }

        public int PluginsFound
        {
            get { return _PluginsFound; }
            set { _PluginsFound = value; }
        }

        public EnablingPluginsPage()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only exactly one gets the singular form, so zero shows "0 plug-ins found".
            if (_PluginsFound == 1)
                NumPluginsFoundText.Text = _PluginsFound.ToString() + " plug-in found";
            else
                NumPluginsFoundText.Text = _PluginsFound.ToString() + " plug-ins found";

            WrapPlugins();
        }

        /// <summary>
        /// Continue and Back stay off until OnPluginWrapCompleted turns them on again.
        /// </summary>
        private void WrapPlugins()
        {
            _PluginManager.PluginWrapProgress += _PluginManager_PluginWrapProgress;
            _PluginManager.PluginWrapCompleted += _PluginManager_PluginWrapCompleted;

            if (_WizardButtonStatus != null) _WizardButtonStatus.EnableContinueBack(false);

            // DAWIDToPluginType turns the DAW name into the plug-in type the manager wraps.
            _PluginManager.WrapPlugins(AutomapUtils.DAWIDToPluginType(_DAWID));
        }

        private void _PluginManager_PluginWrapCompleted(int CompletionStatus)
        {
            // BeginInvoke returns without waiting, so the manager's callback is not held up by UI
            // work.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<int>(OnPluginWrapCompleted), CompletionStatus);
        }
        private void OnPluginWrapCompleted(int CompletionStatus)
        {
            if (_WizardButtonStatus != null) _WizardButtonStatus.EnableContinueBack(true);

            // Any status other than SUCCESS or PARTIAL re-enables the buttons but leaves the
            // result images and text as they were.
            PluginWrapStatus WrapStatus = (PluginWrapStatus)CompletionStatus;

            switch (WrapStatus)
            {
                case PluginWrapStatus.SUCCESS:
                    ResultSuccessImage.Visibility = Visibility.Visible;
                    ResultText.Visibility = Visibility.Visible;
                    break;

                case PluginWrapStatus.PARTIAL:
                    ResultFailImage.Visibility = Visibility.Visible;
                    ResultText.Text = "Some plug-ins could not be wrapped for Automap. Several plug-ins were wrapped";
                    ResultText.Visibility = Visibility.Visible;
                    break;
            }

            EnabledPluginNameLabel.Text = "";
        }

        private void OnPluginWrapProgress(int nProgress, string PluginName)
        {
            // Turns the percentage into a plug-in count with integer division. For example, 12
            // found at 50 gives 6 and shows "6/12". With 7 found at 50, 350/100 truncates to 3.
            int i = (_PluginsFound * nProgress) / 100;

            WrapProgress.Value = nProgress;
            WrapProgressText.Text = i.ToString() + "/" + _PluginsFound.ToString();
            EnabledPluginNameLabel.Text = PluginName;
        }
        private void _PluginManager_PluginWrapProgress(int nProgress, string PluginName)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<int, string>(OnPluginWrapProgress), nProgress, PluginName);
        }

        internal void Cancel()
        {
            // The wait cursor covers the cancel call and is cleared once it returns.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            _PluginManager.CancelWrapPlugins();
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

    }
}
