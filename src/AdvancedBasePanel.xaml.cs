/*
 * Binds a WPF panel to an AutomapServerATL object so the user can view and change MIDI input and
 * output port selection, the sixteen-style per-channel enable checkboxes and two HUI preferences.
 * Assigning the AutomapServer property fetches the client enumerator, subscribes to its
 * ListChanged event and fills the panel once; later list changes arrive on another context and are
 * marshalled onto the panel's dispatcher before UpdatePanel re-reads everything. UI handlers write
 * straight back to the server, and UpdatePorts detaches the combo selection handlers while it
 * rebuilds so that its own selection changes are not pushed back to the server.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using AutomapServerATLLib;

namespace AutomapServerGUI
{
    /// <summary>
    /// Interaction logic for AdvancedBasePanel.xaml
    /// </summary>
    public partial class AdvancedBasePanel : UserControl
    {
        /// <summary>
        /// Null until the AutomapServer property is set; every handler and refresh method
        /// dereferences it, so the property must be assigned before the panel is interacted with.
        /// </summary>
        AutomapServerATL                _AutomapServer = null;
        AutomapEnumerator               _ClientEnumerator = null;

        public AutomapServerATL AutomapServer
        {
            get { return (_AutomapServer); }
            set
            {
                _AutomapServer = value;
                // Each assignment subscribes to the enumerator returned for the new server, then
                // refreshes all controls from that server.
                _ClientEnumerator = _AutomapServer.GetClientEnumerator() as AutomapEnumerator;
                _ClientEnumerator.ListChanged += _ClientEnumerator_ListChanged;
                UpdatePanel();
            }
        }

        /// <summary>
        /// Runs on the UI thread via the dispatcher; the sender argument is ignored and the whole
        /// panel is re-read.
        /// </summary>
        private void ClientListUpdate(Object sender)
        {
            UpdatePanel();
        }

        /// <summary>
        /// BeginInvoke queues the refresh asynchronously, so the event source does not wait for the
        /// UI update to finish.
        /// </summary>
        private void _ClientEnumerator_ListChanged()
        {
            // Call back on this panel's dispatcher
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<object>(ClientListUpdate), this);
        } 
        
        public AdvancedBasePanel()
        {
            InitializeComponent();
        }

        private void OnChannelClicked(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            if (checkbox == null)
                return;
            string value = checkbox.Content as string;
            if (value == null)
                return;
            // Checkbox captions are one-based channel numbers, so a caption of "1" maps to server
            // channel index 0.
            int index = (Convert.ToInt32(value) - 1);
            // IsChecked true becomes 1; false or an indeterminate (null) state becomes 0.
            _AutomapServer.SetMIDIChannelEnable(index, Convert.ToInt32(checkbox.IsChecked));
        }

        private void OnMidiPortsInSelChanged(object sender, SelectionChangedEventArgs e)
        {
            // An argument of 0 (false) selects the input-port enumerator; 1 (true) selects the
            // output one.
            AutomapMIDIPortEnumerator portenumerator = _AutomapServer.GetMIDIPortEnumerator(Convert.ToInt32(false)) as AutomapMIDIPortEnumerator;
            if (portenumerator == null)
                return;

            int currport = portenumerator.GetSelection();
            ComboBoxItem item = (ComboBoxItem)MIDIInCombo.ItemContainerGenerator.ContainerFromIndex(MIDIInCombo.SelectedIndex);
            // The Tag holds the server's port id, not the list position, so the comparison and
            // SetSelection use ids.
            int tag = Convert.ToInt32(item.Tag);
            if (tag != currport)
                portenumerator.SetSelection(tag);
        }

        private void OnMidiPortsOutSelChanged(object sender, SelectionChangedEventArgs e)
        {
            AutomapMIDIPortEnumerator portenumerator = _AutomapServer.GetMIDIPortEnumerator(Convert.ToInt32(true)) as AutomapMIDIPortEnumerator;
            if (portenumerator == null)
                return;

            int currport = portenumerator.GetSelection();
            ComboBoxItem item = (ComboBoxItem)MIDIOutCombo.ItemContainerGenerator.ContainerFromIndex(MIDIOutCombo.SelectedIndex);
            int tag = Convert.ToInt32(item.Tag);
            if (tag != currport)
                portenumerator.SetSelection(tag);
        }

        /// <summary>
        /// Ports are rebuilt first, then channel checkboxes, then the HUI checkboxes; the out
        /// string from GetPreference is not used, only the returned value converted to a boolean.
        /// </summary>
        private void UpdatePanel()
        {
            UpdatePorts();
            UpdateChannels();
            string value;
            EnableHUICheck.IsChecked = Convert.ToBoolean(_AutomapServer.GetPreference(Convert.ToInt32(PreferenceType.EnableHUI), out value));
            IgnoreHeartbeatCheck.IsChecked = Convert.ToBoolean(_AutomapServer.GetPreference(Convert.ToInt32(PreferenceType.IgnoreHUIHeartbeat), out value));
            // The heartbeat option is only editable while HUI is enabled.
            IgnoreHeartbeatCheck.IsEnabled = Convert.ToBoolean(EnableHUICheck.IsChecked);
        }

        private void UpdateChannels()
        {
            foreach (UIElement element in MIDIChannelGrid.Children)
            {
                CheckBox checkbox = element as CheckBox;
                if (checkbox != null)
                {
                    string value = checkbox.Content as string;
                    // A checkbox whose content is not a string ends the whole loop, leaving any
                    // later checkboxes unrefreshed.
                    if (value == null)
                        return;
                    int index = (Convert.ToInt32(value) - 1);
                    checkbox.IsChecked = Convert.ToBoolean(_AutomapServer.GetMIDIChannelEnable(index));
                }
            }
        }

        private void UpdatePorts()
        {
            AutomapMIDIPortEnumerator portenumeratorin = _AutomapServer.GetMIDIPortEnumerator(Convert.ToInt32(false)) as AutomapMIDIPortEnumerator;
            AutomapMIDIPortEnumerator portenumeratorout = _AutomapServer.GetMIDIPortEnumerator(Convert.ToInt32(true)) as AutomapMIDIPortEnumerator;

            // If either enumerator is unavailable, both combos are left exactly as they were.
            if ((portenumeratorin == null) || (portenumeratorout == null))
                return;

            // Clear down the items so we dont end up with duplicates
            MIDIOutCombo.SelectionChanged -= new SelectionChangedEventHandler(OnMidiPortsOutSelChanged);
            MIDIInCombo.SelectionChanged -= new SelectionChangedEventHandler(OnMidiPortsInSelChanged);
            // Clearing also resets SelectedIndex to -1, so a combo stays unselected when no port
            // id matches the server's current selection.
            MIDIInCombo.Items.Clear();
            MIDIOutCombo.Items.Clear();

            int count = portenumeratorin.GetCount();
            int port = portenumeratorin.GetSelection();
            for (Int32 i=0; i<count; i++)
            {
                string name = portenumeratorin.GetPortName(i);
                int portId = portenumeratorin.GetPortId(i);
                ComboBoxItem item1 = new ComboBoxItem { Content = name, Tag = portId };
                MIDIInCombo.Items.Add(item1);
                if (portId == port)
                    MIDIInCombo.SelectedIndex = i;
            }
            count = portenumeratorout.GetCount();
            port = portenumeratorout.GetSelection();
            for (Int32 i = 0; i < count; i++)
            {
                string name = portenumeratorout.GetPortName(i);
                int portId = portenumeratorout.GetPortId(i);
                ComboBoxItem item2 = new ComboBoxItem { Content = name, Tag = portId };
                MIDIOutCombo.Items.Add(item2);
                if (portId == port)
                    MIDIOutCombo.SelectedIndex = i;
            }
            // Handlers are reattached only after both lists are rebuilt, so user changes from now
            // on reach the server again.
            MIDIOutCombo.SelectionChanged += new SelectionChangedEventHandler(OnMidiPortsOutSelChanged);
            MIDIInCombo.SelectionChanged += new SelectionChangedEventHandler(OnMidiPortsInSelChanged);
        }

        private void OnEnableHUIClicked(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The wait cursor is shown only for the duration of the synchronous SetPreference
            // call.
            _AutomapServer.SetPreference(Convert.ToInt32(PreferenceType.EnableHUI), Convert.ToInt32(EnableHUICheck.IsChecked), null);
            Mouse.OverrideCursor = null;
            // Port lists are rebuilt after the preference change so they reflect the server's
            // state after the call.
            UpdatePorts();
            IgnoreHeartbeatCheck.IsEnabled = Convert.ToBoolean(EnableHUICheck.IsChecked);
        }

        private void OnIgnoreHeartbeatClicked(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            _AutomapServer.SetPreference(Convert.ToInt32(PreferenceType.IgnoreHUIHeartbeat), Convert.ToInt32(IgnoreHeartbeatCheck.IsChecked), null);
            Mouse.OverrideCursor = null;
        }
    }
}
