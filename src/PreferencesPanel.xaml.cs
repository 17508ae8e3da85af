/*
 * Mirrors the automap server's preferences in combo boxes, check boxes and a text box, reading
 * each value with GetPreference and writing user changes through SetPreference. Assigning
 * AutomapServer starts everything: it takes the device enumerator, hands it to the device combo,
 * subscribes to its list changes and fills the controls through UpdatePrefs. Each control handler
 * turns its control state into an int and passes it to SetPreference, which writes only when the
 * stored value differs. Enumerator list changes are queued onto the panel's dispatcher before the
 * focus device selection is restored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AutomapServerATLLib;
using System.Windows.Input;


namespace AutomapServerGUI
{
    /// <summary>
    /// Interaction logic for PreferencesPanel.xaml
    /// </summary>
    public partial class PreferencesPanel : UserControl
    {
        private PluginManagerATL _PluginManager;
        private AutomapServerATL _AutomapServer;
        private AutomapEnumerator _DeviceEnumerator;

        public AutomapServerATL AutomapServer
        {
            get { return _AutomapServer; }
            set
            {
                _AutomapServer = value;
                // Assigning null throws here, because GetDeviceEnumerator is called on the new
                // value.
                _DeviceEnumerator = _AutomapServer.GetDeviceEnumerator() as AutomapEnumerator;
                // The combo fills itself from the enumerator before the focus device is selected
                DevicesComboUI.DeviceEnumerator = _DeviceEnumerator;
                // Subscribing before UpdatePrefs means any later list change re-applies the focus
                // device selection through DeviceListUpdate.
                _DeviceEnumerator.ListChanged += _DeviceEnumerator_ListChanged;
                UpdatePrefs();
            }
        }


        void _DeviceEnumerator_ListChanged ()
        {
            // BeginInvoke queues DeviceListUpdate on the UI dispatcher and returns without
            // waiting, so the combo is touched only from the dispatcher's thread; the panel is
            // passed as the unused sender argument.
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action<object>(DeviceListUpdate),
                this);
        }

        private void DeviceListUpdate(object sender)
        {
            // Get Device (on thread-safe bases)
            string strDevice;
            // The focus device preference is an index into the combo's list, so the returned int
            // becomes SelectedIndex directly; the device string output is ignored.
            int iKeyboardDevice = _AutomapServer.GetPreference((int)PreferenceType.preference_FocusDevice, out strDevice);
            this.DevicesComboUI.DevicesComboUI.SelectedIndex = iKeyboardDevice;
        }

        public PluginManagerATL PluginManager
        {
            get { return _PluginManager; }
            set { _PluginManager = value; }
        }

        public PreferencesPanel()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Reads the current value first and writes only when it differs, so re-applying the same
        /// value, as when UpdatePrefs sets AccelCombo.SelectedIndex and OnAccelSelChanged fires,
        /// never reaches the server. Does nothing until AutomapServer is assigned.
        /// </summary>
        private void SetPreference(PreferenceType prefType, int Value)
        {
            if (_AutomapServer == null) return;
            string strDevice;
            int iCurrent = _AutomapServer.GetPreference((int)prefType, out strDevice);
            if (iCurrent != Value)
            {
                _AutomapServer.SetPreference((int)prefType, Value, null);
            }
        }


        private void OnFocusDeviceChanged(object sender, RoutedEventArgs e)
        {
            // Only a DeviceCombo sender is handled; its selected index, which is -1 when nothing
            // is selected, becomes the stored focus device.
            DeviceCombo oCombo = sender as DeviceCombo;
            if (oCombo == null) return;
            int iSel = oCombo.DevicesComboUI.SelectedIndex;
            SetPreference(PreferenceType.preference_FocusDevice, iSel);
        }

        private void UpdatePrefs()
        {
            if (_AutomapServer == null) return;

            string lDevice;

            // Every preference comes back as an int: indices feed a combo's SelectedIndex, and
            // Convert.ToBoolean maps 0 to false and any other value to true for the check boxes.
            this.DevicesComboUI.DevicesComboUI.SelectedIndex = this._AutomapServer.GetPreference((int)PreferenceType.preference_FocusDevice, out lDevice);
            this.AccelCombo.SelectedIndex = this._AutomapServer.GetPreference((int)PreferenceType.preference_RecordAccel, out lDevice);
            this.FollowOnScreenCheck.IsChecked = Convert.ToBoolean(this._AutomapServer.GetPreference((int)PreferenceType.preference_FollowOnScreen, out lDevice));
            this.PickupCheck.IsChecked = Convert.ToBoolean(this._AutomapServer.GetPreference((int)PreferenceType.preference_PickupFlag, out lDevice));
            this.DisplayNotificationsCheckBox.IsChecked = Convert.ToBoolean(this._AutomapServer.GetPreference((int)PreferenceType.preference_DisplayNotifications, out lDevice));
            this.LaunchAtStartupCheck.IsChecked = Convert.ToBoolean(this._AutomapServer.GetPreference((int)PreferenceType.preference_LaunchAtStartup, out lDevice));
            // Setting Text here raises NotificationLengthTextBox_TextChanged, which clamps the
            // value and writes it only if it differs from the stored one.
            this.NotificationLengthTextBox.Text = Convert.ToString(this._AutomapServer.GetPreference((int)PreferenceType.preference_NotificationLength, out lDevice));

            // The device combo is enabled only while follow-on-screen is nonzero, which is why
            // OnFollowScreenClicked calls UpdatePrefs after writing.
            this.DevicesComboUI.IsEnabled = Convert.ToBoolean(this._AutomapServer.GetPreference((int)PreferenceType.preference_FollowOnScreen, out lDevice));

            this.DisableLearnCheck.IsChecked = Convert.ToBoolean(this._AutomapServer.GetPreference((int)PreferenceType.preference_LearnDisable, out lDevice));
        }



        private void OnAccelSelChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SetPreference(PreferenceType.preference_RecordAccel, this.AccelCombo.SelectedIndex);
        }

        private void OnFollowScreenClicked(object sender, RoutedEventArgs e)
        {
            // Convert.ToInt32 on the nullable IsChecked gives 1 for true and 0 for false or null.
            this.SetPreference(PreferenceType.preference_FollowOnScreen, Convert.ToInt32(FollowOnScreenCheck.IsChecked));
            // Rereads all preferences so the device combo's enabled state follows the new
            // follow-on-screen value.
            UpdatePrefs();
        }

        private void OnPickupClicked(object sender, RoutedEventArgs e)
        {
            this.SetPreference(PreferenceType.preference_PickupFlag, Convert.ToInt32(PickupCheck.IsChecked));
        }

        private void OnDisableLearnClicked(object sender, RoutedEventArgs e)
        {
            this.SetPreference(PreferenceType.preference_LearnDisable, Convert.ToInt32(DisableLearnCheck.IsChecked));
        }

        private void OnDisplayNotificationsClick(object sender, RoutedEventArgs e)
        {
            this.SetPreference(PreferenceType.preference_DisplayNotifications, Convert.ToInt32(DisplayNotificationsCheckBox.IsChecked));
        }

        private void OnLaunchAtStartupClick(object sender, RoutedEventArgs e)
        {
            this.SetPreference(PreferenceType.preference_LaunchAtStartup, Convert.ToInt32(LaunchAtStartupCheck.IsChecked));
        }
        private void NotificationLengthTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int i;
            // Each typed chunk must parse as an integer, so a non-digit keystroke is marked
            // handled and never reaches the box.
            if (!(int.TryParse(e.Text, out i)))
            {
                e.Handled = true;
            }
        }

        private void NotificationLengthTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value = 0;
            try
            {
                // Empty or non-numeric text, such as a cleared box, throws here and the handler
                // returns without writing anything.
                value = Convert.ToInt32(this.NotificationLengthTextBox.Text);
            }
            catch 
            { 
                return;
            }
            // Validate
            if (value > 60)
            {
                value = 60;
            }
            else if (value < 1)
            {
                value = 1;
            }
            this.SetPreference(PreferenceType.preference_NotificationLength, value);
            // The text is normalised as well, so "075" becomes "75"; if this raises TextChanged
            // again, the value is already in range, so the clamp leaves it alone and SetPreference
            // finds nothing to write.
            this.NotificationLengthTextBox.Text = value.ToString();
        }
    }
}
