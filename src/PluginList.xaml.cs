/*
 * A user control that lists the plug-ins of one type from an Automap server and lets the user
 * enable or disable them. AutomapServer must be set before PluginType, because the PluginType
 * setter fetches an enumerator from that server. The enumerator's ListChanged event rebuilds
 * PluginCollection with fresh PluginATLWrap objects. The static ElevatedAutomapServer is shared by
 * every instance and is also read by PluginATLWrap. On a UAC system, the first enable click
 * launches it, switches this control to it and re-reads the list. Checkbox clicks can apply one
 * state to several selected rows; selection is kept across rebuilds by index. Header clicks sort
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using AutomapServerATLLib;
using System.Windows.Input;

namespace AutomapServerGUI
{
    /// <summary>
    /// Lets the setup panel refresh the plug-in lists once the setup wizard has closed.
    /// </summary>
    public interface IPluginlistUI
    {
        void Refresh();
    }

    /// <summary>
    /// Interaction logic for PluginList.xaml
    /// </summary>
    public partial class PluginList : UserControl, IPluginlistUI
    {
        /// <summary>
        /// Static, so once one control launches the elevated server, every PluginList and every
        /// PluginATLWrap sees it.
        /// </summary>
        static AutomapServerATL _ElevatedAutomapServer = null;

        public static AutomapServerATL ElevatedAutomapServer
        {
            get { return _ElevatedAutomapServer; }
            set { _ElevatedAutomapServer = value; }
        }

        private ObservableCollection<PluginATLWrap> _PluginCollection = new ObservableCollection<PluginATLWrap>();
        private PluginType _PluginType;

        public PluginType PluginType
        {
            get { return _PluginType; }
            set 
            {
                _PluginType = value;
                // Reassigning the same type re-fetches the enumerator from whatever server is
                // current. OnEnableClick relies on this after switching to the elevated server.
                PluginEnumerator = _AutomapServer.GetPluginEnumerator((int)value) as AutomapEnumerator;
            }
        }

        public ObservableCollection<PluginATLWrap> PluginCollection
        {
            get { return _PluginCollection; }
            set { _PluginCollection = value; }
        }

        private AutomapServerATLLib.AutomapServerATL _AutomapServer;

        public AutomapServerATLLib.AutomapServerATL AutomapServer
        {
            get { return _AutomapServer; }
            set { _AutomapServer = value; }
        }

        private AutomapEnumerator _PluginEnumerator;

        private AutomapEnumerator PluginEnumerator
        {
            get { return _PluginEnumerator; }
            set
            {
                // Unhooks the old enumerator so that it no longer triggers rebuilds after being
                // replaced.
                if (_PluginEnumerator != null)
                    _PluginEnumerator.ListChanged -= _PluginEnumerator_ListChanged;
                _PluginEnumerator = value;
                _PluginEnumerator.ListChanged += _PluginEnumerator_ListChanged;
                UpdatePluginList(true);
            }
        }

        /// <summary>
        /// Rebuilds the whole collection from the enumerator. Every row becomes a new wrapper
        /// object, which is why the selection is saved and restored by index rather than by item.
        /// </summary>
        private void UpdatePluginList(bool UpdateSelection)
        {
            if(_PluginEnumerator == null)
            {
                return;
            }

            // The UAC image is visible only while elevation is still needed to change plug-ins.
            if(_ElevatedAutomapServer != null || AutomapUtils.OSSupportsUAC() == false )
            {
                UACImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                UACImage.Visibility = Visibility.Visible;
            }

            this._PluginCollection.Clear();
            int PluginCount = _PluginEnumerator.GetCount();
            for (int i = 0; i < PluginCount; i++)
            {
                // Entries that are not AutomapPluginATL are skipped, so the collection can end up
                // shorter than PluginCount.
                AutomapPluginATL PluginInstance = _PluginEnumerator.GetItem(i) as AutomapPluginATL;

                if (PluginInstance != null)
                {
                    // Setting ATLPlugin seeds Enabled from the plug-in itself, so the change
                    // callback finds nothing to write.
                    this._PluginCollection.Add(new PluginATLWrap() { ATLPlugin = PluginInstance });
                }
            }

            if (UpdateSelection)
            {
                if(PluginCount > 0)
                {
                    PluginListView.SelectedIndex = 0;
                    PluginListView.ScrollIntoView(PluginListView.SelectedItem);
                }
                else
                {
                    PluginListView.SelectedIndex = -1;
                }
            }
            
        }

        /// <summary>
        /// Any change in the server's list resets the selection to the first row.
        /// </summary>
        private void _PluginEnumerator_ListChanged()
        {
            UpdatePluginList(true);
        }

        public PluginList()
        {
            InitializeComponent();
        }

        // Helper to search up the VisualTree
        private static bool FindBorderAndListViewItem(DependencyObject elementUnderCursor, ListView listVw, out Border border, out ListViewItem lvItem)
        {
            // Walks up the visual tree from the element toward the list view, stopping at the list
            // view or at the root. Border keeps the first Border named "bdrIdx"; other Borders are
            // ignored. lvItem is overwritten by each ListViewItem passed, so it ends as the
            // outermost one below the list view.
            border = null;
            lvItem = null;

            for (DependencyObject currentObject = elementUnderCursor;
                 currentObject != listVw && currentObject != null;
                 currentObject = System.Windows.Media.VisualTreeHelper.GetParent(currentObject))
            {
                if (border == null && currentObject is Border)
                {
                    border = currentObject as Border;
                    if (border.Name != "bdrIdx")
                    {
                        border = null;
                    }
                }
                else if (currentObject is ListViewItem)
                {
                    lvItem = currentObject as ListViewItem;
                }
            }

            // True only when both were found. StoreSelectionState ignores this result and uses
            // only lvItem.
            return border != null && lvItem != null;
        }

        /// <summary>
        /// Handles a row's enable checkbox. It may first switch to an elevated server, then either
        /// refreshes only or applies the checkbox state to every selected row.
        /// </summary>
        private void OnEnableClick(object sender, RoutedEventArgs e)
        {
            bool bElevatedAutomapGotInstalled = false;
            CheckBox Box = sender as CheckBox;
            if(Box == null)
            {
                return;
            }

            // Read before elevation and refreshing, because those steps rebuild the rows.
            bool? bEnabled = Box.IsChecked;

            if (_ElevatedAutomapServer == null && AutomapUtils.OSSupportsUAC()==true )
            {                
                _ElevatedAutomapServer = AutomapUtils.LaunchElevatedAutomapServer();
                if(_ElevatedAutomapServer == null)
                {
                    // The elevated server was not obtained, so the click ends here with no
                    // refresh.
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                StoreSelectionState( Box );
                AutomapServer = _ElevatedAutomapServer;
                // Re-fetches the enumerator from the elevated server. This rebuilds the list, and
                // the new rows show the plug-ins' real state.
                PluginType = this.PluginType;
                Mouse.OverrideCursor = null;
                RestoreSelectionState();
                // Forces the else branch. The earlier change on the old wrapper was not written
                // because no elevated server existed yet, so the checkbox state must be reapplied
                // to the restored selection.
                bElevatedAutomapGotInstalled = true;
            }

            PluginManagerATL LocalPluginManager = _AutomapServer.GetPluginManager() as PluginManagerATL;
            // With one row or none selected, the clicked row's own Enabled callback does the
            // write. This branch only refreshes and rebuilds without resetting the selection.
            if (PluginListView.SelectedItems.Count < 2 && bElevatedAutomapGotInstalled == false)// if selecting the checkbox then we select only one item
            {
                Mouse.OverrideCursor = Cursors.Wait;
                LocalPluginManager.RefreshPlugins((int)_PluginType);
                UpdatePluginList(false);
                Mouse.OverrideCursor = null;
            }
            else
            {
                PluginATLWrap SelectedPlugin = PluginListView.SelectedItem as PluginATLWrap;
                if( SelectedPlugin == null )
                {
                    return;
                }

                // A null IsChecked counts as unchecked. Each assignment runs OnEnabledChanged,
                // which may write to the plug-in or show a prompt for each row.
                foreach (PluginATLWrap sls in PluginListView.SelectedItems)
                {
                    // setting to enabled all the selected
                    if (bEnabled != null && (bool)bEnabled == true)
                    {
                        sls.Enabled = true;
                    }
                    else // otherwise set the all to unchecked
                    {
                        sls.Enabled = false;
                    }
                }

                Mouse.OverrideCursor = Cursors.Wait;
                // The selection is saved before refreshing, because the rebuild replaces every
                // wrapper, and is then restored by position.
                StoreSelectionState(Box);
                LocalPluginManager.RefreshPlugins((int)_PluginType);
                UpdatePluginList(false);
                RestoreSelectionState();
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Row positions in the list view's Items, which follow the current sort order.
        /// </summary>
        List<int> _SelectedIndices = new List<int>();

        /// <summary>
        /// Reselects the rows at the saved positions in the rebuilt list.
        /// </summary>
        private void RestoreSelectionState()
        {
            PluginListView.UpdateLayout(); // This update Before resotoring the state. I found that without this it didnt work.

            PluginListView.SelectedItems.Clear();
            foreach (int nSelectedIndex in _SelectedIndices)
            {
                // Stops at the first saved index that lies past the end of the rebuilt list,
                // including any that follow it.
                if (nSelectedIndex >= this.PluginListView.Items.Count)
                {
                    break;
                }

                PluginATLWrap SelectedItem = PluginListView.Items.GetItemAt(nSelectedIndex) as PluginATLWrap;
                if (SelectedItem != null)
                {
                    PluginListView.SelectedItems.Add(SelectedItem);
                }
            }
        }

        private void StoreSelectionState(CheckBox BoxClicked)
        {
            _SelectedIndices.Clear();
            // With one row or none selected, the clicked checkbox may sit in a different row than
            // the selected one. So the clicked row is recorded, found by walking up from the checkbox.
            if (PluginListView.SelectedItems.Count < 2)
            {
                Border bdr = null;
                ListViewItem lvItem = null;
                FindBorderAndListViewItem(BoxClicked, PluginListView, out bdr, out lvItem);
                if (lvItem != null)
                {
                    // IndexFromContainer returns -1 when lvItem is not one of this list's
                    // containers; that case adds nothing.
                    int nIndex = PluginListView.ItemContainerGenerator.IndexFromContainer(lvItem);
                    if (nIndex > -1)
                    {
                        _SelectedIndices.Add(nIndex);
                    }
                }
            }
            else
            {
                foreach (PluginATLWrap SlsSelectedItem in PluginListView.SelectedItems)
                {
                    // IndexOf on Items gives the position in the sorted view, the same space
                    // RestoreSelectionState reads with GetItemAt.
                    int nIndex = PluginListView.Items.IndexOf(SlsSelectedItem);
                    if (nIndex > -1)
                    {
                        _SelectedIndices.Add(nIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Together with _lastDirection, this remembers the current sort so that a second click on
        /// the same header reverses it.
        /// </summary>
        GridViewColumnHeader _lastHeaderClicked = null;
        ListSortDirection _lastDirection = ListSortDirection.Ascending;


        /// <summary>
        /// Replaces any earlier sort with a single key. The header text is used as the property
        /// name, except "Plug-in", which maps to PluginName.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            if(sortBy == "Plug-in" )
            {
                sortBy = "PluginName";
            }

            ICollectionView dataView = CollectionViewSource.GetDefaultView(PluginListView.ItemsSource);
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        private void PluginListViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader currentHeader = e.OriginalSource as GridViewColumnHeader;
            // Padding headers are ignored.
            if (currentHeader != null && currentHeader.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // A new header always starts ascending. Clicking the same header again flips the
                // direction, so clicking "Plug-in" twice sorts ascending and then descending.
                if (currentHeader != _lastHeaderClicked)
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

                string header = currentHeader.Column.Header as string;
                Sort(header, direction);

                if (direction == ListSortDirection.Ascending)
                {
                    // The arrow templates come from this control's resources. Only the sorted
                    // column keeps an arrow, because the previous header's template is cleared
                    // below.
                    currentHeader.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    currentHeader.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Remove arrow from previously sorted header
                if (_lastHeaderClicked != null && _lastHeaderClicked != currentHeader)
                {
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }


                _lastHeaderClicked = currentHeader;
                _lastDirection = direction;
            }
        }

        // On systems with UAC, tells the server to refresh the Pipeline and AAP plugins
        public void Refresh()
        {
            // Does nothing on systems without UAC. Both types are refreshed whatever this
            // control's own type is. UpdatePluginList is not called here; the list is rebuilt only
            // if the enumerator raises ListChanged.
            if(AutomapUtils.OSSupportsUAC())
            {
                Mouse.OverrideCursor = Cursors.Wait;

                PluginManagerATL pm = AutomapServer.GetPluginManager() as PluginManagerATL;
                if (pm != null)
                {
                    pm.RefreshPlugins((int)PluginType.Pipeline);
                    pm.RefreshPlugins((int)PluginType.AAP);
                }

                Mouse.OverrideCursor = null;
            }
        }
    }
}
