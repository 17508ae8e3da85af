/*
 * Links a device list, a mapping list and an edit button to one server. Setting AutomapServer
 * hands the server to the mapping list and fills the device list from the server's device
 * enumerator. Each change of device selection looks the device up in that enumerator and passes it
 * to the mapping list. Selecting a mapping turns the edit button on, and clicking it asks the
 * server to edit that mapping for the selected device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AutomapServerATLLib;

namespace AutomapServerGUI
{
    /// <summary>
    /// Interaction logic for MappingsPanel.xaml
    /// </summary>
    public partial class MappingsPanel : UserControl
    {
        private AutomapServerATL _AutomapServer;

        public AutomapServerATL AutomapServer
        {
            get { return _AutomapServer; }
            set
            {
                // The setter calls GetDeviceEnumerator on the value, so assigning null throws.
                _AutomapServer = value;
                // The mapping list needs the server before the device list selects its first device
                MappingListUI.AutomapServer = _AutomapServer;
                DeviceListUI.DeviceEnumerator = _AutomapServer.GetDeviceEnumerator() as AutomapEnumerator;
            }
        }

        public MappingsPanel()
        {
            InitializeComponent();
        }

        private void DeviceListUI_SelChanged(object sender, RoutedEventArgs e)
        {
            AutomapDeviceATL Device = null;
            // SelectedIndex is -1 when no device is selected; Device then stays null, and null is
            // passed on to the mapping list.
            int DeviceIndex = DeviceListUI.DeviceListView.SelectedIndex;
            if (DeviceIndex > -1)
                Device = DeviceListUI.DeviceEnumerator.GetItem(DeviceIndex) as AutomapDeviceATL;

            MappingListUI.SetCurrentDevice(Device);
        }

        private void MappingListUI_SelChanged(object sender, RoutedEventArgs e)
        {
            EditMappingButton.IsEnabled = (MappingListUI.GetSelectedItem() != null);
        }

        private void OnEditMappingClick(object sender, RoutedEventArgs e)
        {
            MappingATLWrap Mapping = MappingListUI.GetSelectedItem();
            if (Mapping == null)
                return;

            // The index is passed as the list shows it, so it can be -1 when no device is
            // selected.
            _AutomapServer.EditMapping(Mapping.AutomapMapping, DeviceListUI.DeviceListView.SelectedIndex);
        }
    }
}
