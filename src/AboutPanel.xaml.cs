using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

using AutomapServerATLLib;

namespace AutomapServerGUI
{
    /// <summary>
    /// Interaction logic for AboutPanel.xaml
    /// </summary>
    public partial class AboutPanel : System.Windows.Controls.UserControl
    {
        private AutomapServerATL _AutomapServer;
        /// <summary>
        /// Assign this before the panel loads. The texts are read only in OnLoaded, so a later
        /// assignment leaves them unchanged.
        /// </summary>
        public AutomapServerATL AutomapServer { get { return _AutomapServer; } set { _AutomapServer = value; } }

        public AboutPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loaded can fire again each time the panel re-enters the visual tree, and the component
        /// is queried again then. With no component set, the texts keep their XAML values.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Determine and set Version and Copyright information
            if (_AutomapServer != null)
            {
                CopyrightText.Text = _AutomapServer.GetCopyrightString();
                VersionText.Text = "Version " + _AutomapServer.GetVersionString();
            }
        }

        /// <summary>
        /// Get the first custom attribute of the given type from the current assembly
        /// 
        /// http://www.stackoverflow.com/questions/979650/reading-assembly-properties-at-runtime/979727#979727
        /// </summary>
        /// <param name="type"></param>
        private object GetAssemblyObject(Type type)
        {
            object[] values = Assembly.GetExecutingAssembly().GetCustomAttributes(type, true);
            object value = null;

            if (values.Count() > 0)
            {
                value = values[0];
            }

            return value;
        }



    }
}
