/*
 * Shows the mappings from an automap server that the currently selected device supports, and lets
 * the user sort them by clicking column headers. Setting AutomapServer gets the client and mapping
 * enumerators and subscribes to their ListChanged events. Each change queues a rebuild on the
 * dispatcher, and SetCurrentDevice runs one directly. A rebuild clears the shared observable
 * collection and adds a wrapper for each mapping the server reports as supported by the device.
 * Every constructed instance is kept in a static list so DisconnectAll can unsubscribe them all,
 * and list-view selection changes are re-raised as a bubbling SelChanged routed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.ComponentModel;
using AutomapServerATLLib;


namespace AutomapServerGUI
{
    /// <summary>
    /// Interaction logic for MappingList.xaml
    /// </summary>
    public partial class MappingList : UserControl
    {
        /// <summary>
        /// Device whose supported mappings are listed; while it is null every rebuild leaves the
        /// collection empty.
        /// </summary>
        AutomapDeviceATL _SelDevice = null;
        ObservableCollection<MappingATLWrap> _MappingCollection = new ObservableCollection<MappingATLWrap>();
        /// <summary>
        /// Rebuilds always work on the field, so if the collection is replaced, later rebuilds
        /// clear and refill the new object.
        /// </summary>
        public ObservableCollection<MappingATLWrap> MappingCollection
        {
            get { return _MappingCollection; }
            set { _MappingCollection = value; }
        }
        /// <summary>
        /// Handlers are stored by the element's routed-event system under SelChangedEvent rather
        /// than in a delegate field.
        /// </summary>
        public event RoutedEventHandler SelChanged
        {
            add { AddHandler(SelChangedEvent, value); }
            remove { RemoveHandler(SelChangedEvent, value); }
        }

        // automap server connection
        AutomapServerATL _AutomapServer = null;
        public AutomapServerATL AutomapServer
        {
            get { return _AutomapServer; }
            // The value must not be null, and both enumerators must come back as
            // AutomapEnumerator, because the handlers are attached below without null checks.
            set
            {
                _AutomapServer = value;
                _ClientEnumerator = _AutomapServer.GetClientEnumerator() as AutomapEnumerator;
                _MappingEnumerator = _AutomapServer.GetMappingEnumerator() as AutomapEnumerator;
                _ClientEnumerator.ListChanged += _ClientEnumerator_ListChanged;
                _MappingEnumerator.ListChanged += _MappingEnumerator_ListChanged;
            }
        }

        // enumerator tracking the mappings
        AutomapEnumerator _ClientEnumerator = null;
        public AutomapEnumerator ClientEnumerator
        {
            get { return _ClientEnumerator; }
        }
        void _ClientEnumerator_ListChanged()
        {
            // BeginInvoke queues the rebuild on the control's dispatcher thread, so the collection
            // is changed on the thread that owns the control and the caller does not wait. Client
            // and mapping list changes both trigger the same full rebuild.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<object>(MappingListUpdate), this);
        }

        // enumerator tracking the mapping types (presets)
        AutomapEnumerator _MappingEnumerator = null;
        public AutomapEnumerator MappingEnumerator
        {
            get { return _MappingEnumerator; }
        }
        void _MappingEnumerator_ListChanged()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<object>(MappingListUpdate), this);
        }

        /// <summary>
        /// A rebuild that starts on the same thread while another is running returns at once
        /// instead of clearing the collection partway through the loop.
        /// </summary>
        bool _InUpdate = false;
        /// <summary>
        /// Does nothing until a server has been set. It walks the mapping enumerator by index and
        /// asks the server whether the selected device supports each item that casts to
        /// AutomapMapping. The answer goes through Convert.ToBoolean, so a nonzero number counts as
        /// true. Example: with three mappings where only the second is supported, the collection
        /// ends with one wrapper.
        /// </summary>
        private void MappingListUpdate(object sender)
        {
            if (_MappingEnumerator == null)
                return;

            if (_InUpdate)
                return;
            _InUpdate = true;
            

            // The flag is cleared even when a server call throws, so later rebuilds still run.
            try
            {
                _MappingCollection.Clear();

                // GetCount is read again on every pass, so a count that changes during the loop is
                // picked up.
                for (int i = 0; i < _MappingEnumerator.GetCount(); i++)
                {
                    // get the mapping and put it in the list if the device supports it
                    AutomapMapping mapping = _MappingEnumerator.GetItem(i) as AutomapMapping;
                    if (mapping != null)
                    {
                        bool SupportsMapping = false;
                        if (_SelDevice != null)
                        {
                            try
                            {
                                // Any exception from the support query is swallowed, and the
                                // mapping is treated as unsupported and left out.
                                SupportsMapping = Convert.ToBoolean(_AutomapServer.DeviceSupportsClientType(_SelDevice, mapping));               
                              }catch{}
                        }
                
                        if (SupportsMapping)
                            _MappingCollection.Add(new MappingATLWrap() { AutomapMapping = mapping });
                    }
                }
            }
            finally
            {
                _InUpdate = false;
            }
        }
        private void OnSelChanged(object sender, SelectionChangedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(MappingList.SelChangedEvent);
            RaiseEvent(newEventArgs);
        }
        internal MappingATLWrap GetSelectedItem()
        {
            return MappingListView.SelectedItem as MappingATLWrap;
        }

        /// <summary>
        /// The header text "Plug-in" is turned into the property name PluginName, and any other
        /// header text is used as the property name unchanged. The sort acts on the default view of
        /// ItemsSource, replacing any earlier sort with this single key without reordering the
        /// underlying collection.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
                        
            if (sortBy == "Plug-in")
                sortBy = "PluginName";
              
            ICollectionView dataView = CollectionViewSource.GetDefaultView(MappingListView.ItemsSource);
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        GridViewColumnHeader _lastHeaderClicked = null;
        ListSortDirection _lastDirection = ListSortDirection.Ascending;
        /// <summary>
        /// Clicking the same header again flips the direction, and a different header starts at
        /// ascending. The padding header past the last column is ignored. Example: clicking Type
        /// sorts ascending, clicking it again sorts descending, and then clicking Manufacturer
        /// sorts ascending and clears the arrow on Type.
        /// </summary>
        private void MappingListViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // If a header's content is not a string, this gives null.
                    string header = headerClicked.Column.Header as string;
                    Sort(header, direction);
                              
                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate = 
                          Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = 
                          Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    // Remove arrow from previously sorted header 
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }


                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }
        /// <summary>
        /// The instance is added to the static list before the XAML loads, so DisconnectAll reaches
        /// it.
        /// </summary>
        public MappingList()
        {
            _MappingLists.Add(this);
            InitializeComponent();
        }
        
        /// <summary>
        /// Can be called before a server is set, because enumerators that are still null are
        /// skipped.
        /// </summary>
        private void Disconnect()
        {
            if (_ClientEnumerator != null)
                _ClientEnumerator.ListChanged -= _ClientEnumerator_ListChanged;
            if (_MappingEnumerator != null)
                _MappingEnumerator.ListChanged -= _MappingEnumerator_ListChanged;
        }

        /// <summary>
        /// Unsubscribes every constructed MappingList from enumerator changes, so the server's list
        /// changes queue no further rebuilds.
        /// </summary>
        public static void DisconnectAll()
        {
            foreach (MappingList ml in _MappingLists)
            {
                ml.Disconnect();
            }
        }

        static List<MappingList> _MappingLists = new List<MappingList>();
        /// <summary>
        /// Bubble routing lets any ancestor element handle SelChanged from a MappingList inside it.
        /// </summary>
        public static readonly RoutedEvent SelChangedEvent =
            EventManager.RegisterRoutedEvent("SelChanged",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MappingList));

        /// <summary>
        /// Rebuilds synchronously on the calling thread, unlike the queued rebuilds from enumerator
        /// events, and passing null empties the list.
        /// </summary>
        internal void SetCurrentDevice(AutomapDeviceATL Device)
        {
            _SelDevice = Device;
            MappingListUpdate(null);
        }
    }
    /// <summary>
    /// Exposes a mapping's details as bindable properties. Each getter calls the mapping object on
    /// every read and turns any exception into an empty string, so a failing mapping shows blanks
    /// instead of breaking the binding.
    /// </summary>
    public class MappingATLWrap : DependencyObject
    {
        AutomapMapping _AutomapMapping;
        public AutomapMapping AutomapMapping
        {
            get { return _AutomapMapping; }
            set { _AutomapMapping = value; }
        }

        public string ID
        {
            get
            {
                try
                {
                    return AutomapMapping.GetInstanceName();
                }
                catch (Exception)
                { 
                    return "";
                }
            }
        }
        public string Thing
        {
            get 
            {
                try
                {
                    return AutomapMapping.GetClientName();
                }
                catch (Exception)
                { 
                    return "";
                }
            }
        }

        public string Manufacturer
        {
            get 
            {
                try
                {
                    return AutomapMapping.GetMfrName();
                }
                catch (Exception)
                { 
                    return "";
                }
            }
        }

        public string Type
        {
            get 
            {
                try
                {
                    return AutomapMapping.GetTypeName();
                }
                catch (Exception)
                { 
                    return "";
                }
            }
        }

        public string PresetName
        {
            get 
            {
                try
                {
                    return AutomapMapping.GetCurrentPresetName();
                }
                catch (Exception)
                { 
                    return "";
                }
            }
        }

        public int NumParams
        {
            get 
            {
                try
                {
                    return AutomapMapping.GetNumParameters();
                }
                catch (Exception)
                { 
                    // A failed read shows zero parameters.
                    return 0;
                }
            }
        }
    }
}
