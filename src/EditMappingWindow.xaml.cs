/*
 * Hosts a Win32 area inside a WPF window for editing mappings and links it to an AutomapServerATL.
 * The server's HUD-size, page and toolbar-visibility callbacks are queued onto the dispatcher and
 * applied to the host, the page buttons and the toolbar expander. Toolbar presses and command
 * bindings become ToolbarCommands values passed to the server's InvokeCommand. AutomapServer
 * should be assigned before Loaded, because OnLoaded hands it to the edit controls panel and
 * creates the Win32 host, whose readiness then raises _EditMappingWindowReady. Closing the window
 * is cancelled and reported to the server instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AutomapServerATLLib;
using System.Windows.Input;

namespace AutomapServerGUI
{
    public partial class EditMappingWindow : Window
    {
        /// <summary>
        /// Raised when the hosted Win32 window reports it is ready, with this window as sender.
        /// </summary>
        public delegate void EditMappingWindowReady(object sender);
        public event EditMappingWindowReady _EditMappingWindowReady;
        /// <summary>
        /// Created by CreateWin32Host during OnLoaded and null before then; OnSizeChanged resizes
        /// it.
        /// </summary>
        public Win32Wrap _Win32Host;
        /// <summary>
        /// Initial HUD size from the constructor, used to create the host and to size it when it
        /// becomes ready.
        /// </summary>
        int _HUDWidth;
        int _HUDHeight;

        AutomapServerATL _AutomapServer;

        public AutomapServerATL AutomapServer
        {
            get { return _AutomapServer;  }
            set
            {
                // Assigning subscribes to the server's HUD size, page and toolbar notifications;
                // each handler only queues work on the dispatcher.
                _AutomapServer = value;
                _AutomapServer.HUDSizeChanged += _AutomapServer_HUDSizeChanged;
                _AutomapServer.PageChanged += _AutomapServer_PageChanged;
                _AutomapServer.ShowEditToolbar += _AutomapServer_ShowEditToolbar;
            }
        }

        public EditMappingWindow(int HUDWidth, int HUDHeight)
        {
            _HUDWidth = HUDWidth;
            _HUDHeight = HUDHeight;

            InitializeComponent();

        }

        private void OnSizeChanged(int nWidth, int nHeight)
        {
            // The WPF container and the Win32 wrapper are given the same width and height.
            ControlHostElement.Height = nHeight;
            ControlHostElement.Width = nWidth;
            _Win32Host.Height = nHeight;
            _Win32Host.Width = nWidth;
         }

        private void _AutomapServer_HUDSizeChanged(int nWidth, int nHeight)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                      new Action<int, int>(OnSizeChanged),
                                                      nWidth, nHeight);
        }

        private void OnPageChanged(int CurrentPage, int MaxPages)
        {
            MappingToolbar.UpdatePageButtonState(CurrentPage, MaxPages);
        }

        private void _AutomapServer_PageChanged(int CurrentPage, int MaxPages)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                      new Action<int, int>(OnPageChanged), CurrentPage, MaxPages);
        }


        private void CreateWin32Host(Decorator Container)
        {
            _Win32Host = new Win32Wrap(_HUDWidth, _HUDHeight);
            _Win32Host._Win32HostWindowReady += new Win32Wrap.Win32HostWindowReady(_Win32Host__Win32HostWindowReady);

            Container.Child = _Win32Host;
        }

        private void _Win32Host__Win32HostWindowReady(object sender)
        {
            // Listeners are notified first and the initial size is applied after; with no
            // subscriber neither step happens.
            if (_EditMappingWindowReady != null)
            {
                _EditMappingWindowReady(this);
                OnSizeChanged(_HUDWidth, _HUDHeight);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CreateWin32Host(ControlHostElement);
            EditControlsPanelUI.AutomapServer = _AutomapServer;

            MappingToolbar._ButtonPressed += new EditMappingToolbar.ButtonPressed(MappingToolbar__ButtonPressed);
        }

        /// <summary>
        /// The toolbar's integer ID is cast straight to ToolbarCommands, so both must use the same
        /// numbering, e.g. 7 means PageDown.
        /// </summary>
        void MappingToolbar__ButtonPressed(int CommandID)
        {
            DoCommand((ToolbarCommands) CommandID);
        }

        /// <summary>
        /// Toolbar state requested while the window is hidden is held here and applied by
        /// Window_IsVisibleChanged; only the last request is kept.
        /// </summary>
        private bool _bChangeToolbarStateOnShow;
        int _DeferredToolbarState;
        private void ShowEditToolbar(int bShow)
        {
            if (Visibility == Visibility.Hidden)
            {
                _bChangeToolbarStateOnShow = true;
                _DeferredToolbarState = bShow;
                return;
            }
            // Any nonzero value shows the toolbar expander; zero hides it.
            if (Convert.ToBoolean(bShow))
                ToolbarExpander.Visibility = Visibility.Visible;
            else
                ToolbarExpander.Visibility = Visibility.Hidden;
        }

        private void _AutomapServer_ShowEditToolbar(int bShow)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                      new Action<int>(ShowEditToolbar), bShow);
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window object alive; the server is sent ShowMappingWindow(0)
            // instead.
            e.Cancel = true;
            if (_AutomapServer != null)
                _AutomapServer.ShowMappingWindow(0);
        }

        private void CommandBindingFileOperation_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Every file command binding handled here is enabled at all times.
            e.CanExecute = true;
        }

        /// <summary>
        /// The integer values are sent unchanged to InvokeCommand and received unchanged from the
        /// toolbar, so renumbering changes which server command runs.
        /// </summary>
        private enum ToolbarCommands
        {
            Save = 0,
            Open = 1,
            SetDefault = 2,
            Revert = 3,
            Clear = 4,
            AddPage = 5,
            DeletePage =6,
            PageDown = 7,
            PageUp = 8
        }

       
        private void DoCommand(ToolbarCommands Command)
        {
            // Does nothing when no server is assigned.
            if (_AutomapServer != null)
            {
                // A failed server call is shown to the user rather than thrown out of the UI handler.
                try
                {
                    _AutomapServer.InvokeCommand((int)Command);
                }
                catch 
                {
                    // The enum name appears in the message, e.g. "The command Save could not be
                    // completed".
                    MessageBox.Show("The command " + Command + " could not be completed");
                }
            }
        }


        private void CommandBindingOpen_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DoCommand(ToolbarCommands.Open);
        }

        private void CommandBindingSave_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DoCommand(ToolbarCommands.Save);
        }

        private void CommandBindingSetAsDefault_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DoCommand(ToolbarCommands.SetDefault);
        }

        private void CommandBindingRevert_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DoCommand(ToolbarCommands.Revert);
        }

        private void CommandBindingClear_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DoCommand(ToolbarCommands.Clear);
        }

        private void CommandBindingAddPage_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DoCommand(ToolbarCommands.AddPage);
        }

        private void CommandBindingDeletePage_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DoCommand(ToolbarCommands.DeletePage);
        }

        private void CommandBindingPageDown_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DoCommand(ToolbarCommands.PageDown);
        }

        private void CommandBindingPageUp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DoCommand(ToolbarCommands.PageUp);
        }

        private void CommandBindingOpenPrefs_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Returns quietly if the running application is not this program's App type; otherwise
            // asks it to show the main window with argument 0.
            App App = Application.Current as App;
            if (App == null) 
                return;

            App.ShowMainWindow(0);
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The deferred state is applied only once the window has become visible, and the flag
            // is cleared so later visibility changes do not apply it again.
            if (_bChangeToolbarStateOnShow)
            {
                if (Visibility == Visibility.Visible)
                {
                    _bChangeToolbarStateOnShow = false;
                    ShowEditToolbar(_DeferredToolbarState);
                }
            }
        }

    }
}
