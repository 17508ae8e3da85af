/*
 * Edits the plug-in manager's list of VST search folders. The plus button adds a folder picked in
 * a folder browser, the minus button removes the selected entry, and after each change the list is
 * rebuilt from the manager. A wait cursor covers each add or remove call. Minus is enabled only
 * while an entry is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using AutomapServerATLLib;




namespace AutomapServerGUI.Setup_Software
{
    /// <summary>
    /// Interaction logic for VSTPathsWindow.xaml
    /// </summary>
    public partial class VSTPathsWindow : System.Windows.Window
    {
#region Private Variables
        private AutomapServerATLLib.PluginManagerATL _PluginManager;
#endregion
#region Properties
        public AutomapServerATLLib.PluginManagerATL PluginManager
        {
            get { return _PluginManager; }
            set { _PluginManager = value; }
        }
#endregion
        public VSTPathsWindow()
        {
            InitializeComponent();
        }
#region Private Functions
        /// <summary>
        /// Rebuilds the list from the manager's paths and restores the earlier selection by
        /// position, not by path, so after a removal the entry that moved into that slot becomes
        /// selected. Does nothing until PluginManager is set.
        /// </summary>
        private void UpdateList()
        {
            if (_PluginManager == null)
                {
                    return;
                }
            int nSelIndex = VSTPathsList.SelectedIndex;
                int nIndex = _PluginManager.GetNumVSTPaths();
                VSTPathsList.Items.Clear();
                for(int c =0;c < nIndex;c++)
                {
                System.Windows.Controls.ListViewItem NewItem = new System.Windows.Controls.ListViewItem();

                NewItem.Content = _PluginManager.GetVSTPath(c);
                 VSTPathsList.Items.Add(NewItem);
                }
            VSTPathsList.SelectedIndex = nSelIndex;
        }
#endregion
#region Callbacks
        private void OnCloseButton(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnPlusClicked(object sender, RoutedEventArgs e)
        {

            FolderBrowserDialog Dialog = new FolderBrowserDialog();
            Dialog.Description = "Choose a folder containing VST plug-ins";
            Dialog.ShowNewFolderButton = false;
            System.Windows.Forms.DialogResult Result = Dialog.ShowDialog();
            if (Result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            string newpath = Dialog.SelectedPath;

            // AddVSTPath runs on the UI thread, so the wait cursor is set just before it and
            // cleared right after.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            _PluginManager.AddVSTPath(newpath);
            System.Windows.Input.Mouse.OverrideCursor = null;

            UpdateList();



        }



        private void OnMinusClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.ListViewItem Item = VSTPathsList.SelectedItem as System.Windows.Controls.ListViewItem;
            if (Item == null)
            {
                return;
            }
            // The path text shown in the list is what identifies the entry to RemoveVSTPath.
            string path = Item.Content as string;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            _PluginManager.RemoveVSTPath(path);
            System.Windows.Input.Mouse.OverrideCursor = null;

            UpdateList();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateList();
        }

        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index means nothing is selected, as happens when UpdateList clears the
            // items before restoring the selection.
            if (VSTPathsList.SelectedIndex < 0)
            {
                MinusButton.IsEnabled = false;
               }
            else
            {
                MinusButton.IsEnabled = true;
            }
        }
#endregion
    }
}
