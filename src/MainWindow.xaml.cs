using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace AutomapServerGUI
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		static System.Windows.Forms.Timer _ProcessMonitor = new System.Windows.Forms.Timer();

		AutomapServerATLLib.AutomapServerATL _AutomapServer;

		public AutomapServerATLLib.AutomapServerATL AutomapServer
		{
			get
			{
				return _AutomapServer;
			}
		}

		/// <summary>
		/// If creating the server fails, _AutomapServer stays null and every caller checks for
		/// that. The window is made visible only in the Setup, Normal and SetupWizard modes, so
		/// RunSilent starts hidden in the tray.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();

			// Initialize and connect the Automap COM Server - if there is an error it won't work
			try
			{
				CreateAutomapServer();
			}
			catch
			{
				MessageBox.Show("There was an error creating the automap server COM component, please reinstall automap");
			}

			// Show Window only on main run mode
			App App = Application.Current as App;
			if (App != null)
			{
				if (App.AppRunMode == RunMode.RunSetup || App.AppRunMode == RunMode.RunNormal || App.AppRunMode == RunMode.RunSetupWizard)
				{
					this.Visibility = Visibility.Visible;
				}
			}


		}

		/// <summary>
		/// Creates the server, subscribes to it and hands it to the four tabs. The process monitor
		/// then tells the server which program is in front.
		/// </summary>
		private void CreateAutomapServer()
		{
			_AutomapServer = new AutomapServerATLLib.AutomapServerATL();
			_AutomapServer.ShowMainWindow += _AutomapServer_ShowMainWindow;
			_AutomapServer.GlobalNotification += _AutomapServer_GlobalNotification;
			_AutomapServer.ShowEditMappingWindow += _AutomapServer_ShowEditMappingWindow;

			PreferencesUI.AutomapServer = _AutomapServer;
			SoftwareSetupUI.AutomapServer = _AutomapServer;
			MappingsUI.AutomapServer = _AutomapServer;
			AboutUI.AutomapServer = _AutomapServer;

			_ProcessMonitor.Tick += new EventHandler(MonitorProcess);
			_ProcessMonitor.Interval = 1000;
			_ProcessMonitor.Start();
		}

		EditMappingWindow _EditMappingWindow;

		/// <summary>
		/// The first show creates the editor with the HUD size; later calls only show or hide it.
		/// </summary>
		private void ShowEditMappingWindow(int bShow, int nWidth, int nHeight)
		{
			if (!Convert.ToBoolean(bShow))
			{
				if (_EditMappingWindow != null)
					_EditMappingWindow.Hide();
				return;
			}

			if (_EditMappingWindow == null)
			{
				_EditMappingWindow = new EditMappingWindow(nWidth, nHeight);
				_EditMappingWindow.AutomapServer = _AutomapServer;
				_EditMappingWindow._EditMappingWindowReady += new EditMappingWindow.EditMappingWindowReady(_EditMappingWindow__EditMappingWindowReady);
			}
			_EditMappingWindow.Show();
			_EditMappingWindow.Activate();
		}

		private void _AutomapServer_ShowEditMappingWindow(int bShow, int nWidth, int nHeight)
		{
			Dispatcher.BeginInvoke(new Action<int, int, int>(ShowEditMappingWindow), bShow, nWidth, nHeight);
		}

		private void _EditMappingWindow__EditMappingWindowReady(object sender)
		{
			// The server draws its HUD into the native window that the editor hosts
			_AutomapServer.SetHUDWindow(_EditMappingWindow._Win32Host.Handle);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			App App = Application.Current as App;

			if (App != null)
			{
				// If running in setup mode, set the Setup tab to be active on startup
				if (App.AppRunMode == RunMode.RunSetup)
				{
					MainTabControl.SelectedItem = SetupTabItem;
				}
				else if (App.AppRunMode == RunMode.RunNormal)
				{
					MainTabControl.SelectedItem = PrefsTabItem;
				}
				else if (App.AppRunMode == RunMode.RunSetupWizard)
				{
					// The setup wizard mode - preload and complete with cancel
					MainTabControl.SelectedItem = SetupTabItem;
					SoftwareSetupUI.TriggerSetupWizard(App.RunSetupWizardArgs);
				}
			}
		}

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern IntPtr GetForegroundWindow();
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern int GetWindowThreadProcessId(IntPtr hWnd, ref int lpdwProcessId);

		/// <summary>
		/// Sends the foreground window's process name to the server. A process id of 0 means no
		/// window was resolved, and nothing is sent.
		/// </summary>
		private void MonitorProcess(Object myObject, EventArgs myEventArgs)
		{

			IntPtr activatedHandle = GetForegroundWindow();

			//Get current active window process ID
			int activeProcId = 0;
			GetWindowThreadProcessId(activatedHandle, ref activeProcId);
			if (activeProcId != 0)
			{
				//Get full process name
				if (_AutomapServer != null)
				{
					// The process may exit before it is looked up; that tick then sends nothing.
					try
					{
						Process p = Process.GetProcessById(activeProcId);
						_AutomapServer.SetFrontProcessInfo(p.ProcessName);
					}
					catch (ArgumentException)
					{
					}
					catch (InvalidOperationException)
					{
					}
				}
			}
		}


		private void _AutomapServer_ShowMainWindow(int TabIndex)
		{
			App App = Application.Current as App;
			if (App == null)
				return;


			App.ShowMainWindow(TabIndex);

		}

		public delegate void ShowGlobalNotification(int nType, string Label1, string Label2,string Label3);

		void _ShowGlobalNotification(int nType, string Label1, string Label2,string Label3)
		{
			// Find out if to show the system tray balloon and for what duration
			
			int TimeoutSecs = 5; // A default
            
			if (_AutomapServer != null)
			{
				string PreferenceResult;

                // A false display-notifications preference suppresses every balloon. The
                // notification-length preference becomes the timeout in seconds.
                if (!Convert.ToBoolean(_AutomapServer.GetPreference((int)AutomapServerATLLib.PreferenceType.preference_DisplayNotifications, out PreferenceResult)))
					return;

                TimeoutSecs = _AutomapServer.GetPreference((int)AutomapServerATLLib.PreferenceType.preference_NotificationLength, out PreferenceResult);
			}

			App App = Application.Current as App;

			// Type 4 is held for 99 s, the clamp maximum. Type 2 never shows a balloon.
			if (nType == 4)  // Startup message
				TimeoutSecs = 99; 

			if (nType != 2)
				App.PopupNotifyBalloon(Label1, Label2,Label3, TimeoutSecs);

		}

		private void _AutomapServer_GlobalNotification(int nType, string Label1, string Label2, string Label3)
		{
			// Queued to this window's dispatcher, so the balloon is built on the UI thread
			// whatever thread raised the event.
			Dispatcher.BeginInvoke(new ShowGlobalNotification(_ShowGlobalNotification), nType, Label1, Label2, Label3);
		}

		/// <summary>
		/// Closing only hides the window. The flash and balloon happen once, because the flag is
		/// saved to settings after the first hide.
		/// </summary>
		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// If application hasn't been minimized, notify the user using the
			// ballon tip - which only shows once automatic on the first minimize
			if (!AutomapServerGUI.Properties.Settings.Default.HasRunMinimizeNotification)
			{
				App App = Application.Current as App;
				App.FlashToolIcon(true,20);

				AutomapServerGUI.Properties.Settings.Default.HasRunMinimizeNotification = true;
				AutomapServerGUI.Properties.Settings.Default.Save();
			}
			e.Cancel = true;
			this.Hide();
		}

		internal void StopServer()
		{
			// Clients and mappings are disconnected before the server itself is stopped.
			ClientList.DisconnectAll();
			MappingList.DisconnectAll();


			if (_AutomapServer != null)
				_AutomapServer.StopServer();
		}


	
	}
}
