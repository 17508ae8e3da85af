/*
 * Coordinates the software setup screen, where a client list and a plug-in type list drive three
 * panels (standard, advanced and plug-in list) that share one area and are switched by visibility.
 * Assigning AutomapServer passes the same server to the client list and all three panels. Once
 * loaded, choosing a client runs ClientListUI__DAWSelected, which shows either the advanced or the
 * standard panel and recomputes the setup button. Choosing or focusing a plug-in type shows the
 * plug-in list panel set to that type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AutomapServerATLLib;
using AutomapServerGUI.Setup_Software;

namespace AutomapServerGUI
{
    /// <summary>
    /// Interaction logic for SoftwareSetupPanel.xaml
    /// </summary>
    public partial class SoftwareSetupPanel : UserControl
    {
        private AutomapServerATL _AutomapServer;

        public AutomapServerATL AutomapServer
        {
            get { return _AutomapServer; }
            set 
            {
                _AutomapServer = value;

                ClientListUI.AutomapServer = _AutomapServer;
                SetupWizardPluginListPanel.AutomapServer = _AutomapServer;
                SetupWizardAdvancedPanel.AutomapServer = _AutomapServer;
                SetupWizardStandardPanel.AutomapServer = _AutomapServer;
            }
        }

        public SoftwareSetupPanel()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ClientListUI._DAWSelected += new ClientList.DAWSelected(ClientListUI__DAWSelected);
            // The standard panel receives a direct reference to the plug-in list panel.
            SetupWizardStandardPanel.IPluginListUI = SetupWizardPluginListPanel;
        }

        void ClientListUI__DAWSelected(object sender, string DAW, AutomapClientATL Client)
        {
            // The standard panel gets the chosen DAW id and client before any visibility change,
            // even for the "Advanced" entry.
            SetupWizardStandardPanel.DAWID = DAW;
            SetupWizardStandardPanel.Client = Client;

            // "Advanced" is a special id for manual setup: it shows the advanced panel and
            // disables the standard panel's setup button.
            if (DAW == "Advanced")
            {
                SetupWizardPluginListPanel.Visibility = Visibility.Hidden;
                SetupWizardStandardPanel.Visibility = Visibility.Hidden;
                SetupWizardAdvancedPanel.Visibility = Visibility.Visible;

                SetupWizardStandardPanel.SetupButton.IsEnabled = false;
            }
            else
            {
                SetupWizardPluginListPanel.Visibility = Visibility.Hidden;
                SetupWizardAdvancedPanel.Visibility = Visibility.Hidden;
                SetupWizardStandardPanel.Visibility = Visibility.Visible;
            }

            UpdateButtonStates();
        }

        private void UpdateButtonStates()
        {
            // The button stays disabled until both a DAW and a device are selected, and also for
            // "Advanced"; only otherwise does the standard panel's CheckSetupGuide run.
            if ((ClientListUI.GetSelectedDAWID() == null) || (SetupWizardStandardPanel.GetSelectedDeviceID() == null))
            {
                SetupWizardStandardPanel.SetupButton.IsEnabled = false;
                return;
            }

            if (ClientListUI.GetSelectedDAWID() == "Advanced") //  Exception for Advanced manual setup
            {
                SetupWizardStandardPanel.SetupButton.IsEnabled = false;
                return;
            }

            SetupWizardStandardPanel.CheckSetupGuide();
        }

        private void OnPluginTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetupWizardAdvancedPanel.Visibility = Visibility.Hidden;
            SetupWizardStandardPanel.Visibility = Visibility.Hidden;
            SetupWizardPluginListPanel.Visibility = Visibility.Visible;

            // With no selection the list panel is still shown but its PluginType is left as it
            // was.
            ListViewItem lSel = PluginTypeListView.SelectedItem as ListViewItem;
            if (lSel != null)
            {
                string Type = lSel.Tag as string;
                // The item's Tag string picks the type; "RTAS", any unknown tag and a null Tag all
                // fall to the default case.
                switch (Type)
                {
                    case "VST" :
                        SetupWizardPluginListPanel.PluginType = PluginType.PluginType_VST;
                        break;

                    case "VST3":
                        SetupWizardPluginListPanel.PluginType = PluginType.PluginType_VST3;
                        break;

                    case "RTAS" :
                    default :
                        SetupWizardPluginListPanel.PluginType = PluginType.PluginType_RTAS;
                        break;                        
                }
            }
        }

        private void OnSetupVSTFolders(object sender, RoutedEventArgs e)
        {
            VSTPathsWindow oVSTPathWindow = new VSTPathsWindow();
            oVSTPathWindow.Owner = App.Current.MainWindow;
            // Requires AutomapServer to be set, since the plug-in manager is fetched from it.
            oVSTPathWindow.PluginManager = _AutomapServer.GetPluginManager() as PluginManagerATL;
            oVSTPathWindow.ShowDialog();

            // After the modal dialog closes, the current type is re-applied to the plug-in list,
            // but only while that list is showing.
            if (SetupWizardPluginListPanel.Visibility == Visibility.Visible)
            {
                OnPluginTypeSelectionChanged(this, null);
            }
        }

        private void OnPluginTypeGotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the type list re-applies the selected type, so the plug-in list reappears
            // even when the selection does not change.
            OnPluginTypeSelectionChanged(this, null);
        }

        internal void TriggerSetupWizard(RunSetupWizardArgs runSetupWizardArgs)
        {
            // Forwarded unchanged to the standard panel.
            SetupWizardStandardPanel.TriggerSetupWizard(runSetupWizardArgs);
        }
    }
}
