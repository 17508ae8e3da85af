/*
 * Wraps one COM plug-in object so that its on/off state can be used as a WPF dependency property.
 * Assigning ATLPlugin seeds Enabled from the plug-in's integer Enabled() value. Any later change
 * to Enabled runs OnEnabledChanged, which writes the value back to the plug-in only when it
 * differs from what the plug-in reports. Write-back happens only when an elevated server exists or
 * the OS lacks UAC. PluginName and Path are read from the plug-in on every access.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System;
using AutomapServerATLLib;

namespace AutomapServerGUI
{
    public class PluginATLWrap : DependencyObject
    {
        #region Enabled
        /// <summary>
        /// 
        /// Enabled dependency property.
        /// 
        /// </summary>
        public static DependencyProperty EnabledProperty;
        #endregion Enabled

        /// <summary>
        /// Must be set through ATLPlugin before PluginName, Path or the change callback read it.
        /// </summary>
        private AutomapPluginATL _ATLPlugin;
                
        public AutomapPluginATL ATLPlugin
        {
            get { return _ATLPlugin; }
            set 
            { 
                _ATLPlugin = value;
                // A value above zero means enabled, so 1 gives true and 0 gives false. Seeding
                // with false matches the default and raises no change callback.
                Enabled = (_ATLPlugin.Enabled() > 0);
            }
        }

        public string PluginName
        {
            get { return _ATLPlugin.GetName(); }
        }

        public string Path
        {
            get { return _ATLPlugin.GetPath(); }
        }


        /// <summary>
        /// 
        /// Static constructor.
        /// 
        /// </summary>
        static PluginATLWrap()
        {
            // The default is false, and every change is routed to OnEnabledChanged.
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnEnabledChanged));

            EnabledProperty = DependencyProperty.Register("Enabled", typeof(bool), typeof(PluginATLWrap), metadata);
        }

        /// <summary>
        /// 
        /// Handles any changes to the Enabled dependency property.
        /// 
        /// </summary>
        /// <param name="d">
        /// 
        /// Source dependency object.
        /// 
        /// </param>
        /// <param name="e">
        /// 
        /// Event data.
        /// 
        /// </param>
        public static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PluginATLWrap plugin = d as PluginATLWrap;
            if (plugin != null)
            {
                // While elevation is still needed on a UAC system, the new value stays on the
                // wrapper only and is not sent to the plug-in.
                if( PluginList.ElevatedAutomapServer !=null || AutomapUtils.OSSupportsUAC()==false )
                {
                    bool bCanEnable = plugin.Enabled;
                    // Convert.ToInt16 turns true into 1 and false into 0. When the plug-in already
                    // reports the same value, as just after seeding from ATLPlugin, nothing is
                    // written.
                    if (Convert.ToInt16(bCanEnable) != plugin._ATLPlugin.Enabled())
                    {
                        Mouse.OverrideCursor = Cursors.Wait;

                        try
                        {
                            // A nonzero IsSDKSupported result counts as true. Only enabling asks
                            // the user first; disabling always goes straight to SetEnabled.
                            if (Convert.ToBoolean(plugin._ATLPlugin.IsSDKSupported()) && bCanEnable )
                            {
                                MessageBoxResult Answer = System.Windows.MessageBox.Show("The plug-in " + plugin.ATLPlugin.GetName() + " has Automap support built in. Do you want to enable it anyway? \r\nOnly choose \"Yes\" if you have sessions that depend on the enabled version, if you were using it in the past", "Plug-in Natively Supported", MessageBoxButton.YesNo);
                                if(Answer == MessageBoxResult.Yes)
                                {
                                    plugin._ATLPlugin.SetEnabled(Convert.ToInt16(bCanEnable));
                                }
                            }
                            else
                            {
                                plugin._ATLPlugin.SetEnabled(Convert.ToInt16(bCanEnable));
                            }
                        }
                        catch
                        {
                            System.Windows.MessageBox.Show("The plug-in " + plugin.PluginName + " could not be enabled/disabled");
                        }

                        // Sits after the try/catch, so the wait cursor is cleared whether the
                        // write succeeded or failed.
                        Mouse.OverrideCursor = null;
                    }
                }
            }
        }

        #region Enabled
        /// <summary>
        /// 
        /// Gets/sets (includes <see cref="T:System.Windows.DependencyProperty"/>) Enabled property.
        /// 
        /// </summary>
        public bool Enabled
        {
            get
            {
                return (bool)GetValue(EnabledProperty);
            }
            set
            {
                SetValue(EnabledProperty, value);
            }
        }
        #endregion Enabled

    }
}
