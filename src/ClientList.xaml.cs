/*
 * Shows the clients of an Automap server as a list of icon rows and reports the chosen row to
 * listeners through _DAWSelected. Setting AutomapServer takes the server's client enumerator,
 * subscribes to its ListChanged event and fills the list at once. Each later ListChanged is queued
 * onto the UI dispatcher, which rebuilds the rows and keeps the old selected index. Every instance
 * is kept in a static list, so DisconnectAll can detach each one's server handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace AutomapServerGUI
{
	public partial class ClientList : UserControl
	{
        /// <summary>
        /// Instances are added in the constructor and never removed, so DisconnectAll reaches every
        /// ClientList ever built.
        /// </summary>
        static List<ClientList> _ClientLists = new List<ClientList>();
        public static void DisconnectAll()
        {
            foreach (ClientList cl in _ClientLists)
                cl.Disconnect();
        }

		private AutomapServerATLLib.AutomapServerATL _AutomapServer;
		private AutomapServerATLLib.AutomapEnumerator _ClientEnumerator;

		// Event for when the the selection of the client list has changed
		public delegate void DAWSelected(object sender, System.String DAW, AutomapServerATLLib.AutomapClientATL Client);
		public event DAWSelected _DAWSelected;

		#region Accessors

		public AutomapServerATLLib.AutomapServerATL AutomapServer
		{
			get { return _AutomapServer; }
			set
			{
				_AutomapServer = value;
				// The value must not be null, since the enumerator is fetched from it straight
				// away.
				_ClientEnumerator = _AutomapServer.GetClientEnumerator() as AutomapServerATLLib.AutomapEnumerator;
				_ClientEnumerator.ListChanged += _ClientEnumerator_ListChanged;
				_AutomapServer.PreferenceChanged += _AutomapServer_PreferenceChanged;
				// Fills the list at once instead of waiting for the first ListChanged.
				ClientListUpdate(this);
			}
		}

		#endregion

		private void _AutomapServer_PreferenceChanged(int ePreferenceType, int PreferenceValue)
		{
		}

		private void Disconnect()
		{
			if (_ClientEnumerator != null)
				_ClientEnumerator.ListChanged -= _ClientEnumerator_ListChanged;
			if (_AutomapServer != null)
				_AutomapServer.PreferenceChanged -= _AutomapServer_PreferenceChanged;
		}

		public ClientList()
		{
			InitializeComponent();
            _ClientLists.Add(this);
		}

        private void ClientListUpdate(object sender)
		{
			if (_ClientEnumerator == null)
				return;

			// The selection is kept by position, not by client, so after the rebuild the same
			// index is chosen even if a different client now sits there.
			int SelectedIndex = DAWListView.SelectedIndex;

			DAWListView.Items.Clear();

			// Null items are skipped, so rows match enumerator indices only while every item is a
			// client.
			for (int i = 0; i < _ClientEnumerator.GetCount(); i++)
			{
                AutomapServerATLLib.AutomapClientATL Client = (_ClientEnumerator.GetItem(i) as AutomapServerATLLib.AutomapClientATL);

                if (Client != null)
                    AddClientToListBox(Client.GetType(), Client.GetPath(), (Client.IsConnected() > 0));
			}

            // A fixed Advanced row always comes last; its null Path gives it the MIDI icon and no
            // indicator.
            AddClientToListBox("Advanced", null, true);

			// With nothing selected before, the first row is chosen, so a non-empty list always
			// starts with a selection.
			if (SelectedIndex == -1 && DAWListView.Items.Count > 0)
				SelectedIndex = 0;

			DAWListView.SelectedIndex = SelectedIndex;
		}

        /// <param name="Name">Name of the Client</param>
        /// <param name="Path">The Path can be null, but null is ALWAYS the MIDI CONTROLLERS</param>
        private void AddClientToListBox(string Name, string Path, bool IsConnected)
        {
            ListViewItem item = new ListViewItem();
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;

            TextBlock textblock = new TextBlock();
            textblock.Text = Name;
            textblock.VerticalAlignment = VerticalAlignment.Center;

            // The Icon
            Image icon = new Image();
            if (Path == null)
            {
                Uri uri = new Uri("../Images/midi.png", UriKind.Relative);
                icon.Source = new BitmapImage(uri);
            }
            else
                icon.Source = IconUtils.CreateIconFromExe(Path);
            icon.Width = icon.Height = 30;

            // The red/green indicator
            Image indicator = new Image();
            string indicator_path = "../Images/ball_RedMarble.png";
            if (IsConnected)
                indicator_path = "../Images/ball_GreenMarble.png";

            indicator.Source = new BitmapImage(new Uri(indicator_path, UriKind.Relative));
            indicator.Width = indicator.Height = 10;
            indicator.Margin = textblock.Margin = icon.Margin = new Thickness(3);

            panel.Children.Add(icon);
            if (Path != null)
            {
                // Every client row gets a red or green dot, but Live and Live 10 show one only
                // while connected.
                if ((Name != "Live" && Name != "Live 10") || IsConnected)
                    panel.Children.Add(indicator);
            }
            panel.Children.Add(textblock);

            item.Content = panel;
            // The Tag holds the row's name, which GetSelectedDAWID and the selection event hand
            // out as the ID.
            item.Tag = Name;
            DAWListView.Items.Add(item);
        }

		private void _ClientEnumerator_ListChanged()
		{
			// Delagate is used to accomodate use of unmanaged pointers in the ATL Server
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<object>(ClientListUpdate), this);
		}

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListViewItem item = DAWListView.SelectedItem as ListViewItem;

            if (_DAWSelected != null && item != null)
            {
                AutomapServerATLLib.AutomapClientATL Client = null;
                // Example: with 3 clients the rows are 0 to 2 and Advanced is 3; 3 < 3 fails, so
                // Advanced is reported with a null Client.
                if (DAWListView.SelectedIndex < _ClientEnumerator.GetCount())
                    Client = (_ClientEnumerator.GetItem(DAWListView.SelectedIndex) as AutomapServerATLLib.AutomapClientATL);

                _DAWSelected(this, item.Tag as System.String, Client);
            }            
        }

		public System.String GetSelectedDAWID()
		{
			System.String DAWID = null;

			ListViewItem item = DAWListView.SelectedItem as ListViewItem;
			if (item != null)
				DAWID = item.Tag as System.String;

			return DAWID;
		}

		public void TriggerSelectionEvent()
		{	
			System.String ID = GetSelectedDAWID();
			AutomapServerATLLib.AutomapClientATL Client = GetSelectedClient();

			// Nothing is raised when no row is selected, because the ID is then null.
			if (_DAWSelected != null && ID != null)
				_DAWSelected(this, ID, Client);
		}

		private AutomapServerATLLib.AutomapClientATL GetSelectedClient()
		{
			AutomapServerATLLib.AutomapClientATL Client = null;

			int index = DAWListView.SelectedIndex;
			// The -1 check covers an empty selection, and the upper bound leaves Client null for
			// the Advanced row.
			if (index > -1 && index < _ClientEnumerator.GetCount())
				Client = (_ClientEnumerator.GetItem(index) as AutomapServerATLLib.AutomapClientATL);

			return Client;
		}

		private void OnClientListGotFocus(object sender, RoutedEventArgs e)
		{
            // Focusing the list raises the event again, so listeners get the current choice even
            // when the selection itself did not change.
            TriggerSelectionEvent();
		}
    }
}
