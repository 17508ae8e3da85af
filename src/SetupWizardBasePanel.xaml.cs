/*
 * Front panel of the setup flow: shows the detected DAW's icon, a device combo box, and a Setup
 * button enabled only when the guide XML has an entry for the current DAW and selected device.
 * Setting AutomapServer subscribes to the server's device list, and each change is queued on the
 * UI thread to preselect the connected device. Changes to DAWID, Client or the combo selection
 * each rerun CheckSetupGuide. Setup opens the wizard dialog modally in place of the main window,
 * on an elevated server where the OS supports UAC.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AutomapServerGUI.Setup_Software;
using System.Windows.Threading;
using AutomapServerGUI.SetupWizard;
using Microsoft.Win32;

using AutomapServerATLLib;

namespace AutomapServerGUI
{
    public partial class SetupWizardBasePanel : UserControl
    {
        private AutomapServerATL _AutomapServer;
        private AutomapEnumerator _DeviceEnumerator;
        private AutomapClientATL _Client;
        private IPluginlistUI _IPluginListUI;


        private string _DAWID = null;
        public IPluginlistUI IPluginListUI
        {
            get { return _IPluginListUI; }
            set { _IPluginListUI = value; }
        }

        public AutomapClientATL Client
        {
            get { return _Client; }
            // A client shows its executable's icon and, when the process is not running as
            // administrator, the UAC shield; a null client clears the icon but leaves the shield
            // as it was.
            set 
            { 
                _Client = value;
                if (_Client != null)
                {
                    DAWDetectedImage.Source = IconUtils.CreateIconFromExe(_Client.GetPath());
                    if (AutomapUtils.IsAdmin)
                    {
                        UACShieldImage.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        UACShieldImage.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    DAWDetectedImage.Source = null;
                }
                CheckSetupGuide();

            }
        }

        /// <summary>
        /// With no DAW the button is disabled and the message hidden. A null device id is still
        /// looked up and can match an "All hardware" entry; in the message it appears as an empty
        /// name.
        /// </summary>
        public void CheckSetupGuide()
        {
            if (_DAWID == null)
            {
                if (MissingGuideText != null)
                {
                    MissingGuideText.Text = "";
                    MissingGuideText.Visibility = Visibility.Collapsed;
                }
                if (SetupButton != null)
                {
                    SetupButton.IsEnabled = false;
                }
                return;
            }


            if (!WizardController.CheckSetupGuidePresent(DAWID, GetSelectedDeviceID()))
            {
                MissingGuideText.Text = "We don't currently have a setup guide for " + _DAWID + " and " + GetSelectedDeviceID();
                MissingGuideText.Visibility = Visibility.Visible;
                SetupButton.IsEnabled = false;
                return;
            }

            MissingGuideText.Text = "";
            MissingGuideText.Visibility = Visibility.Collapsed;
            SetupButton.IsEnabled = true;
        }
        public string DAWID
        {
            get { return _DAWID; }
            set 
            {
                _DAWID = value;
                if (_DAWID == null)
                {
                    SetupText.Text = "Setup";
                    
                }
                else
                {
                    SetupText.Text = "Setup " + _DAWID;
                }
                CheckSetupGuide();
            }
        }

        public AutomapServerATL AutomapServer
        {
            get { return _AutomapServer; }
            set
            {
                _AutomapServer = value;
                // Each set takes a fresh device enumerator and subscribes to it, then runs one
                // update at once so devices already connected are reflected.
                _DeviceEnumerator = _AutomapServer.GetDeviceEnumerator() as AutomapEnumerator;
                _DeviceEnumerator.ListChanged += _DeviceEnumerator_ListChanged;
                DeviceListUpdate(this);
            }
        }

        private void _DeviceEnumerator_ListChanged()
        {
            // The update is queued on this control's dispatcher rather than run in the handler, so
            // the combo box is only touched on the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<object>(DeviceListUpdate), this);  
        }

        private void DeviceListUpdate(object sender)
        {
            if (_DeviceEnumerator == null)
            {
                return;
            }

            // Selects only the first enumerated item that is an AutomapDeviceATL; when there is
            // none, the current selection is kept.
            for (int c = 0; c < _DeviceEnumerator.GetCount(); c++)
            {
                AutomapDeviceATL Device = _DeviceEnumerator.GetItem(c) as AutomapDeviceATL;
                if (Device != null)
                {
                   SelectDevice(Device.GetName());
                    return;
                }
            }
        }

        /// <summary>
        /// Picks the first combo item, in item order, whose text appears inside the device name:
        /// "Impulse 61" is redirected to "Impulse 49-61" and matches that item. A shorter item
        /// earlier in the list can therefore capture a longer name; with no match the selection
        /// stays.
        /// </summary>
        private void SelectDevice(string sType)
        {
            sType = RedirectDeviceName(sType);
            foreach (ComboBoxItem Item in DevicesComboUI.Items)
            {
                string DeviceString = Item.Content as string;
                if (DeviceString != null)
                {
                    if (sType.Contains(DeviceString))
                    {
                        DevicesComboUI.SelectedItem = Item;
                        break;
                    }
                }
            }
        }

        private string RedirectDeviceName(string sType)
        {
            if (sType.Contains("Impulse 49") || sType.Contains("Impulse 61"))
            {
                return "Impulse 49-61";
            }
            return sType;
        }


        public SetupWizardBasePanel()
        {
            InitializeComponent();
        }

        public string GetSelectedDeviceID()
        {

            ComboBoxItem item = DevicesComboUI.SelectedItem as ComboBoxItem;
            string sel = null;
            if (item != null)
            {
                sel = item.Content as string;
            }
            return sel;

        }

        private void ShowSetupWizard(string DAWID, string HardwareID)
        {
            // Without UAC the panel's own server is used; with it an elevated server is launched,
            // and if that returns null no wizard is shown.
            AutomapServerATL WizardServer = AutomapServer;
            if (AutomapUtils.OSSupportsUAC())
            {
                WizardServer = AutomapUtils.LaunchElevatedAutomapServer();
                if (WizardServer == null)
                {
                    return;
                }
            }

            SetupWizardDialog wizard = new SetupWizardDialog();
            wizard.DAWID = DAWID;
            wizard.AutomapServer = WizardServer;
            wizard.HardwareID = HardwareID;
            wizard.Owner = Application.Current.MainWindow;
            // The main window is hidden and the app is put into modal state while the dialog is
            // open; the dialog starts at the main window's position, and the main window reopens
            // wherever the dialog was left.
            Application.Current.MainWindow.Hide();
            App CurrentApp = Application.Current as App;
            CurrentApp.EnterModal(true);
            wizard.Left = Application.Current.MainWindow.Left;
            wizard.Top = Application.Current.MainWindow.Top;

            wizard.ShowDialog();
            // Covers the case that no Application remains when the dialog returns;
            // EnterModal(false) runs only inside this check.
            if (Application.Current != null)
            {
                // After windows are non-modal
                if (_IPluginListUI != null)
                {
                    _IPluginListUI.Refresh();
                }


                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Left = wizard.Left;
                    Application.Current.MainWindow.Top = wizard.Top;
                    Application.Current.MainWindow.Show();
                }
                CurrentApp.EnterModal(false);
            }

        }


        private void On_Setup_Wizard(object sender, RoutedEventArgs e)
        {
            ShowSetupWizard(_DAWID, GetSelectedDeviceID());
        }

        private void DevicesComboUI_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckSetupGuide();
        }

        /// <summary>
        /// Opens the wizard directly with the given ids, without the guide check that gates the
        /// Setup button.
        /// </summary>
        internal void TriggerSetupWizard(RunSetupWizardArgs runSetupWizardArgs)
        {
            ShowSetupWizard(runSetupWizardArgs.DAWID, runSetupWizardArgs.HardwareID);
        }
    }
}
