/*
 * Shows the devices of an AutomapEnumerator in a combo box and returns the chosen device's type
 * name with suffixes removed. Assigning DeviceEnumerator fills the list at once and subscribes to
 * ListChanged, whose handler queues a rebuild on the control's dispatcher. Each rebuild tries to
 * keep the prior selection and mutes SelChanged while it runs, so selection changes made by the
 * rebuild itself do not bubble out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using AutomapServerATLLib;

namespace AutomapServerGUI
{
    public partial class DeviceCombo : UserControl
    {
        /// <summary>
        /// Bubbling routed event raised for selection changes made outside a rebuild; parent
        /// elements can handle it through SelChanged.
        /// </summary>
        public static readonly RoutedEvent SelChangedEvent = EventManager.RegisterRoutedEvent("SelChanged",
                                                                                              RoutingStrategy.Bubble,
                                                                                              typeof (RoutedEventHandler),
                                                                                              typeof (DeviceCombo));

        public event RoutedEventHandler SelChanged
        {
            add { AddHandler(SelChangedEvent, value); }
            remove { RemoveHandler(SelChangedEvent, value); }
        }

        private AutomapEnumerator _DeviceEnumerator;
        public AutomapEnumerator DeviceEnumerator
        {
            get { return _DeviceEnumerator; }
            set
            {
                // Stores the enumerator, hooks its change notification and fills the combo
                // immediately rather than waiting for the first ListChanged.
                _DeviceEnumerator = value;
                _DeviceEnumerator.ListChanged += _DeviceEnumerator_ListChanged;
                DeviceListUpdate(this);
            }
        }


        private void _DeviceEnumerator_ListChanged()
        {
            // BeginInvoke queues DeviceListUpdate on the control's dispatcher and returns without
            // waiting, so the rebuild touches the combo on its own thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                   new Action<object>(DeviceListUpdate), this);
        }
        

        public DeviceCombo()
        {
            InitializeComponent();
        }


        /// <summary>
        /// True while DeviceListUpdate rebuilds the items; OnSelectionChanged checks it so that
        /// Clear and reselection do not raise SelChanged.
        /// </summary>
        bool _PauseSelChangedBubble;
        private void DeviceListUpdate(object sender)
        {
            bool bFoundMatch = false;

            _PauseSelChangedBubble = true;

            // The selected device object is read from the old item's Tag before Clear discards the
            // items.
            ComboBoxItem SelectedDevice = DevicesComboUI.SelectedItem as ComboBoxItem;
            AutomapDeviceATL SelectedName = null;

            if (SelectedDevice != null)
                SelectedName = SelectedDevice.Tag as AutomapDeviceATL;


            DevicesComboUI.Items.Clear();

            if (_DeviceEnumerator == null) 
                return;
            
            for (int i = 0; i < _DeviceEnumerator.GetCount(); i++)
            {
                AutomapDeviceATL pDevice = _DeviceEnumerator.GetItem(i) as AutomapDeviceATL;


                if (pDevice != null)
                {
                    ComboBoxItem NewItem = new ComboBoxItem();
                    NewItem.Content = pDevice.GetName();
                    NewItem.Tag = pDevice;
                    DevicesComboUI.Items.Add(NewItem);

                    // The old selection is restored only if GetItem returns an object equal by ==
                    // to the one held before, so a device object the enumerator has replaced
                    // counts as a different device.
                    if (SelectedName == pDevice)
                    {
                        DevicesComboUI.SelectedItem = NewItem;
                        bFoundMatch = true;
                    }
                }

            }

            // With no match, for example on the first fill or after the selected device vanished,
            // the first entry is selected.
            if (!bFoundMatch)
                DevicesComboUI.SelectedIndex = 0;

            _PauseSelChangedBubble = false;
        }

        /// <summary>
        /// Returns null when nothing is selected or the item's Tag holds no device; otherwise
        /// returns the device's type name after CleanUpTypeName.
        /// </summary>
        public string GetSelectedDeviceID()
        {
            ComboBoxItem SelectedDevice = DevicesComboUI.SelectedItem as ComboBoxItem;

            if (SelectedDevice == null) 
                return null;
                
            AutomapDeviceATL SelectedAutomapDevice = SelectedDevice.Tag as AutomapDeviceATL;

            if (SelectedAutomapDevice == null) 
                return null;

            return CleanUpTypeName(SelectedAutomapDevice.GetTypeName());
        }

        /// <summary>
        /// Removes every occurrence of " Encoders" and " Faders", not only a trailing one: "Mixer
        /// Faders" becomes "Mixer".
        /// </summary>
        private string CleanUpTypeName(string TypeName)
        {
            TypeName = TypeName.Replace(" Encoders", "");
            TypeName = TypeName.Replace (" Faders", "");
            
            return TypeName;
        }


        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_PauseSelChangedBubble) 
                return;
            
            RaiseEvent(new RoutedEventArgs(DeviceCombo.SelChangedEvent));
        }

    }
}
