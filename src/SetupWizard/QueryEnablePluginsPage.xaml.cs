/*
 * Shows how many plug-ins were found, taken from the PluginsFound count set before the page loads,
 * and tells the user that Automap must enable them.
 */
using System.Windows;
using System.Windows.Controls;

namespace AutomapServerGUI.SetupWizard
{
    /// <summary>
    /// Interaction logic for QueryEnablePluginsPage.xaml
    /// </summary>
    public partial class QueryEnablePluginsPage : UserControl
    {
        private int _PluginsFound;

        public int PluginsFound
        {
            get { return _PluginsFound; }
            set { _PluginsFound = value;}
        }

        public QueryEnablePluginsPage()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a count of exactly 1 gets the singular wording; 0 and every larger count read
            // "plug-ins".
            if (_PluginsFound == 1)
            {
                PluginsFoundText.Text = _PluginsFound.ToString() + " plug-in found. Automap needs to enable plug-ins to work with your keyboard/controller";
            }
            else
            {
                PluginsFoundText.Text = _PluginsFound.ToString() + " plug-ins found. Automap needs to enable plug-ins to work with your keyboard/controller";
            }
        }	

	}
}
