using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using Microsoft.Shell;
using Hardcodet.Wpf.TaskbarNotification;

namespace AutomapServerGUI
{
	/// <summary>
	/// How the program was started; App.OnStartup picks it from the command line.
	/// </summary>
	public enum RunMode
	{
		RunSilent,
		RunSetup,
		RunNormal,
		RunSetupWizard
	}

	/// <summary>
	/// Carries the two values that follow "-elevate -setupwizard" on the command line through to
	/// the setup wizard on the Software Setup tab.
	/// </summary>
	public class RunSetupWizardArgs
	{
		private string _DAWID;
		private string _HardwareID;

		public string DAWID
		{
			get
			{
				return _DAWID;
			}
			set
			{
				_DAWID = value;
			}
		}

		public string HardwareID
		{
			get
			{
				return _HardwareID;
			}
			set
			{
				_HardwareID = value;
			}
		}
	}

	// Custom Resource adorner that respects the current OS's DPI
	public class DpiDecorator : Decorator
	{
		public DpiDecorator()
		{
			// Scales the content by the inverse of the device transform to cancel the system DPI
			// scaling. At 150% scaling M11 is 1.5, so the scale is about 0.667.
			this.Loaded += delegate(object s, RoutedEventArgs e)
			{
				// Get PresentationSource
				PresentationSource presentationSource = PresentationSource.FromVisual(this);

				// Get the matrix
				Matrix m = presentationSource.CompositionTarget.TransformToDevice;

				// Set the layout transform
				ScaleTransform dpiTransform = new ScaleTransform(1 / m.M11, 1 / m.M22);

				// A frozen transform is read-only and cannot change after it is assigned.
				if (dpiTransform.CanFreeze)
					dpiTransform.Freeze();

				this.LayoutTransform = dpiTransform;
			};
		}


		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// Get PresentationSource
			PresentationSource presentationSource = PresentationSource.FromVisual(this);

			// Get the matrix
			Matrix m = presentationSource.CompositionTarget.TransformToDevice;

			// Set the layout transform
			ScaleTransform dpiTransform = new ScaleTransform(1 / m.M11, 1 / m.M22);

			if (dpiTransform.CanFreeze)
				dpiTransform.Freeze();

			this.LayoutTransform = dpiTransform;
		}


	}



	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
public partial class App : Application, ISingleInstanceApp
{
	private const string Unique = "AutomapServerRunning";

	private TaskbarIcon _TaskbarIcon;
	int _TimerCount;
	int _TotalCount;

	DispatcherTimer _Timer = new DispatcherTimer();
	RunMode _RunMode = RunMode.RunSilent;
	RunSetupWizardArgs _RunSetupWizardArgs;

	public RunSetupWizardArgs RunSetupWizardArgs
	{
		set
		{
			_RunSetupWizardArgs = value;
		}
		get
		{
			return _RunSetupWizardArgs;
		}
	}

	public RunMode AppRunMode
	{
		set
		{
			_RunMode = value;
		}
		get
		{
			return _RunMode;
		}
	}

	[STAThread]
	public static void Main()
	{
		// Only the first process runs the app. A later launch hands its arguments to the running
		// instance through SignalExternalCommandLineArgs and then exits.
		if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
		{
			var application = new App();

			application.InitializeComponent();
			application.Run();

			// Allow single instance code to perform cleanup operations
			SingleInstance<App>.Cleanup();
		}
	}

	#region ISingleInstanceApp Members

	/// <summary>
	/// Only one switch is acted on here, and it is read from index 1, not index 0 as in OnStartup.
	/// Unknown switches are ignored, and the result is always true.
	/// </summary>
	public bool SignalExternalCommandLineArgs(IList<string> args)
	{
		// If we get here we already are running. Support -setup option to toggle setup windows
		// that is needed to support running application on start-up with tray icon
		if (args.Count() == 2)
		{
			switch (args[1])
			{
				case "-setup":
				case "-showprefs":
					ShowOrActivateMainWindow();
					break;
			}
			
		}
		return true;
	}

	#endregion

	public void InitApplication()
	{
		_TaskbarIcon = (TaskbarIcon)FindResource("AutomapNotifyIcon");
	}

	private void OnStartup(object sender, StartupEventArgs e)
	{

		// Only the first argument picks the mode. Unknown switches, or no switches, keep
		// RunSilent, which leaves the window hidden in the tray.
		if (e.Args.Count() >= 1)
		{
			switch (e.Args[0])
			{

				case "-setup":
					_RunMode = RunMode.RunSetup;
					break;

				case "-silent":
					_RunMode = RunMode.RunSilent;
					break;

				case "-showprefs":
					_RunMode = RunMode.RunNormal;
					break;

				// An elevate request as part of an install
				// We shoud end up in one of the modes above after an elevate request
				case "-elevate":
					HandleElevateRequest(e.Args);
					break;
			
			}
		}
		// Must run before any balloon or flash call, since those go through _TaskbarIcon.
		InitApplication();
	}

	/// <summary>
	/// Defaults to RunNormal, so an elevated start without a known second switch opens Preferences.
	/// "-setupwizard" needs Args[2] and Args[3], and fewer arguments throw
	/// IndexOutOfRangeException.
	/// </summary>
	void HandleElevateRequest(string [] Args)
	{
		// Just override _RunMode to normal so we don't open up
		// the UI unless one of the arguments below is set
		_RunMode = RunMode.RunNormal;

		if (Args.Count() > 1)
		{
			switch (Args[1])
			{

				case "-setupwizard":

					// Run GUI wizard - allow the user to cancel
					_RunMode = RunMode.RunSetupWizard;

					// This is a setup wizard where we can fill in values
					// with the setup wizard before user confirms (or cancels) it

					// The DAWID and Hardware ID - we need these to decrypt passed mapping resource
					_RunSetupWizardArgs = new RunSetupWizardArgs();
					_RunSetupWizardArgs.DAWID = Args[2];
					_RunSetupWizardArgs.HardwareID = Args[3];
					break;

				case "-setup":
					_RunMode = RunMode.RunSetup;
					break;

			}
			
		}
	}

	#region GUI Show handling
	 
	private void ShowOrActivateMainWindow()
	{
		if (MainWindow.IsVisible)
			MainWindow.Activate();
		else
			MainWindow.Show();
		
	}

	/// <summary>
	/// TabIndex follows the XAML tab order: 0 Preferences, 1 Software Setup, 2 Devices, 3 About.
	/// </summary>
	public void ShowMainWindow(int TabIndex)
	{
		ShowOrActivateMainWindow();

		MainWindow Main = MainWindow as MainWindow;
		if (Main != null)
			Main.MainTabControl.SelectedIndex = TabIndex;
	}


	private void OnPreferencesClick(object sender, RoutedEventArgs e)
	{
		ShowMainWindow(0);
	}

	

	public void TriggerExit()
	{
		// Set before anything else, so a FlashToolIcon(true, ...) raised during shutdown is
		// ignored.
		_Exiting = true;

		// block the timer flashing if it's spinning
		FlashToolIcon(false,0);

		MainWindow Main = MainWindow as MainWindow;
		if (Main != null)
			Main.StopServer();

		Shutdown();
	}
	private void OnExitClick(object sender, RoutedEventArgs e)
	{
		TriggerExit();
	}

	NotifyBalloon _balloon;
	bool _Exiting;
	

	public void PopupNotifyBalloon(string message1, string message2,string message3,int TimeoutSecs)
	{
		// Clamped to 1..99 seconds, e.g. 0 becomes 1 and 150 becomes 99. It is then passed on in
		// milliseconds.
		if (TimeoutSecs < 1)
			TimeoutSecs = 1;
		else if (TimeoutSecs >= 99)
			TimeoutSecs = 99;

		// Width is at least 80 characters at 4 px each, so the balloon is at least 320 px. A
		// 120-character message gives 480 px. A null message throws here.
		int width = 80;
		if (message1.Length > width)
			width = message1.Length;
		if (message2.Length > width)
			width = message2.Length;
		if (message3.Length > width)
			width = message3.Length;


		// An open balloon is reused: its text is replaced and its timer extended, so balloons
		// never stack.
		if (_balloon != null && _balloon.IsOpened())
		{
			
			_balloon.Width = width * 4;

			_balloon.BalloonText = message1;
			_balloon.BalloonInfoText.Text = message2;
			_balloon.BalloonInfoText2.Text = message3;
			// Bump the notification timer
			_TaskbarIcon.BumpBaloonTimer(_balloon, TimeoutSecs * 1000);
			return;
		}
		_balloon = new NotifyBalloon();

		_balloon.BalloonText = message1;
		_balloon.BalloonInfoText.Text = message2;
		_balloon.BalloonInfoText2.Text = message3;
		_balloon.Width = width * 4;
		

		_TaskbarIcon.ShowCustomBalloon(_balloon, System.Windows.Controls.Primitives.PopupAnimation.None, TimeoutSecs * 1000);

	}
	

	/// <summary>
	/// The Edit Mapping submenu is rebuilt on every open, so it always matches the server's current
	/// mappings and devices.
	/// </summary>
	void OnMainMenuOpened(object sender, RoutedEventArgs e)
	{
		MenuItem EditMappingMenu = null;
		MainWindow Main = MainWindow as MainWindow;

		foreach (object MenuItem in _TaskbarIcon.ContextMenu.Items)
		{
			MenuItem Item = MenuItem as MenuItem;
			if (Item != null)
			{
				if (Item.Name == "EditMappingMenu")
				{
					EditMappingMenu = Item;
					break;
				}

			}
		}
		if (EditMappingMenu == null || Main == null)
			return;


		AutomapServerATLLib.AutomapServerATL AutomapServer = Main.AutomapServer;
		if (AutomapServer == null)
			return;	

		AutomapServerATLLib.AutomapEnumerator MappingEnumerator = AutomapServer.GetMappingEnumerator() as AutomapServerATLLib.AutomapEnumerator;
		AutomapServerATLLib.AutomapEnumerator DeviceEnumerator = AutomapServer.GetDeviceEnumerator() as AutomapServerATLLib.AutomapEnumerator;


		if (MappingEnumerator == null || DeviceEnumerator == null)
		       return;

		 int mCount = MappingEnumerator.GetCount();
		 int dCount = DeviceEnumerator.GetCount();

		 EditMappingMenu.Items.Clear();

		 for (int i = 0; i < mCount; i++)
		 {
			AutomapServerATLLib.AutomapMapping Mapping = MappingEnumerator.GetItem(i) as AutomapServerATLLib.AutomapMapping;

			if (Mapping != null)
			{ 
				// Create a mapping Menu with a maker name and a mapping name
				string MenuText = Mapping.GetMfrName() + " | " + Mapping.GetInstanceName();

				MenuItem MappingMenu = new MenuItem()
				{
					Header = MenuText,
					Tag = Mapping,
				};

				// If only one device - make sure to support the client type
				// If the Mapping doesn't support it no point adding a device menu item
				if (dCount == 1)
				{
					AutomapServerATLLib.AutomapDeviceATL device = DeviceEnumerator.GetItem(0) as AutomapServerATLLib.AutomapDeviceATL;
					if (device == null)
						continue;

					if (!Convert.ToBoolean(AutomapServer.DeviceSupportsClientType(device, Mapping)))
						continue;
				}

				EditMappingMenu.Items.Add(MappingMenu);

				// Create a device sub item when there are multiple devices
				// that is compatible with the given mapping
				if (dCount > 1)
				{
					// With several devices, each compatible device gets a subitem whose Tag is its
					// device index.
					for (int d = 0; d < dCount; d++)
					{
						AutomapServerATLLib.AutomapDeviceATL device = DeviceEnumerator.GetItem(d) as AutomapServerATLLib.AutomapDeviceATL;

						if (device != null && Convert.ToBoolean(AutomapServer.DeviceSupportsClientType(device, Mapping)))
						{
							// Create the menu item
							MenuItem DeviceMenu = new MenuItem()
							{
								Header = device.GetName(),
								Tag = d,        // Pass the index
							};
							DeviceMenu.Click += MappingMenu_Click;

							MappingMenu.Items.Add(DeviceMenu);
						}
					}
				}

				/// Add the menu event handler on the main item
				/// used for new mapping creation
				MappingMenu.Click += MappingMenu_Click;
			}
			 
		 }
			

		
	}

	/// <summary>
	/// Tag is either a mapping (top-level item, device index 0) or an int device index (subitem),
	/// in which case the mapping comes from the parent item's Tag.
	/// </summary>
	void MappingMenu_Click(object sender, RoutedEventArgs e)
	{
		MainWindow Main = MainWindow as MainWindow;

		MenuItem MappingItem = sender as MenuItem;
		if (MappingItem == null || Main == null)
			return;

		AutomapServerATLLib.AutomapServerATL AutomapServer = Main.AutomapServer;
		if (AutomapServer == null)
			return;

		int DeviceIndex = 0;

		AutomapServerATLLib.AutomapMapping Mapping = MappingItem.Tag as AutomapServerATLLib.AutomapMapping;
		if (Mapping == null)
		{
			DeviceIndex = (int) MappingItem.Tag;
			
			MenuItem ParentItem = MappingItem.Parent as MenuItem;
			if (ParentItem == null)
				return;

			Mapping = ParentItem.Tag as AutomapServerATLLib.AutomapMapping;	
		}
	
		AutomapServer.EditMapping(Mapping, DeviceIndex);
		e.Handled = true;
	}

	void OnSoftwareSetupClick(object sender, RoutedEventArgs e)
	{
		ShowOrActivateMainWindow();

		MainWindow Main = MainWindow as MainWindow;
		if (Main != null)
			Main.MainTabControl.SelectedIndex = 1;
	}

	void OnDeviceSetupClick(object sender, RoutedEventArgs e)
	{
		ShowOrActivateMainWindow();

		MainWindow Main = MainWindow as MainWindow;
		if (Main != null)
			Main.MainTabControl.SelectedIndex = 2;
	}

	/// <summary>
	/// Count is the number of ticks before flashing stops. With Count 20 the timer ticks 21 times
	/// at 200 ms, about 4.2 s. Turning off restores the normal icon.
	/// </summary>
	public void FlashToolIcon(bool IsOn, int Count)
	{
		if (_Exiting && IsOn)
			return;

		// Stored even on the early return below.
		_TotalCount = Count;

		if (_TaskbarIcon == null || _Timer == null)
			return;

		if (IsOn)
		{
			_TimerCount = 0;
			// Flash the icon a couple of times to notify user the apps been minimized
			_Timer.Tick -= _Timer_Tick;
			_Timer.Tick += _Timer_Tick;
			_Timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
			_Timer.Start();

			// The welcome balloon is shown every time flashing starts.
			ShowWelcomeMessage();
		}
		else
		{
			_Timer.Tick -= _Timer_Tick;
			_Timer.Stop();

			SetIcon(false);
		}
		
	}

	void ShowWelcomeMessage()
	{
		PopupNotifyBalloon("Automap is running in the system tray",
						   "You can access automap in the tray below this notification",
						   "",

						   5);
	}


	void SetIcon(bool IsBright)
	{

		Uri Icon;

		if (!IsBright)
			Icon = new Uri("pack://application:,,,/AutomapServer;component/Images/Automap2.ico", System.UriKind.Absolute);
		else
			Icon = new Uri("pack://application:,,,/AutomapServer;component/Images/Automap2NoTextFlash.ico", System.UriKind.Absolute);


		_TaskbarIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(Icon);


	}

	void _Timer_Tick(object sender, EventArgs e)
	{
		// Even tick counts show the normal icon and odd counts show the bright one.
		SetIcon(_TimerCount % 2 > 0);

		_TimerCount++;
		if (_TimerCount > _TotalCount)
			FlashToolIcon(false,0);
	}
	#endregion

	private void TaskbarIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
	{
		ShowOrActivateMainWindow();
	}

	/// <summary>
	/// Only items tagged "DisableInModal" change. Edit Mapping and Exit stay enabled while modal.
	/// </summary>
	internal void EnterModal(bool IsModal)
	{
		foreach (object MenuItem in _TaskbarIcon.ContextMenu.Items)
		{
			MenuItem Item = MenuItem as MenuItem;

			if (Item != null)
			{
				string Tag = Item.Tag as string;
				if (Tag == "DisableInModal")
				{ 
					// Disable Item
					Item.IsEnabled = !IsModal;
				}
			}
		}	
	}
}
}
