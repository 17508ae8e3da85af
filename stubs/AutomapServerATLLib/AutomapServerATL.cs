// Stand-in for the control-surface server's COM interop, not the real server.
// One state per process, loaded from AutomapServer.xml beside the program on first use and
// shared by every instance, event subscribers included.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AutomapServerATLLib
{
    /// <summary>
    /// This class carries no Guid attribute, so typeof(AutomapServerATL).GUID is an id that .NET
    /// derives from the type itself, not a registered class id. An imported COM class carries its
    /// registered class id instead. As a result, the elevation moniker that
    /// AutomapUtils.LaunchElevatedAutomapServer builds from this id finds no server unless that id
    /// happens to be registered. Binding then throws, and that helper returns null.
    /// </summary>
    public class AutomapServerATL
    {
        private const string DataFileName = "AutomapServer.xml";
        // The GUI selects the edited parameter through this preference number.
        private const int EditedParameterPreference = 27;

        private static bool _Loaded;
        private static volatile bool _Stopped;
        private static List<AutomapClientATL> _Clients;
        private static AutomapEnumerator _ClientEnumerator;
        private static AutomapEnumerator _DeviceEnumerator;
        private static AutomapEnumerator _MappingEnumerator;
        private static AutomapMIDIPortEnumerator _MIDIInPorts;
        private static AutomapMIDIPortEnumerator _MIDIOutPorts;
        private static AutomapStringEnumerator _EditTypes;
        private static PluginManagerATL _PluginManager;
        private static Dictionary<int, int> _PreferenceValues;
        private static Dictionary<int, string> _PreferenceStrings;
        private static int[] _MIDIChannelEnables;
        private static int _HUDWidth;
        private static int _HUDHeight;
        private static IntPtr _HUDWindow;
        private static string _FrontProcess;
        private static AutomapMapping _EditedMapping;
        private static AutomapDeviceATL _EditedDevice;
        private static int _PageCount;
        private static int _CurrentPage;

        private static Action<int> _ShowMainWindow;
        private static Action<int, string, string, string> _GlobalNotification;
        private static Action<int, int> _PreferenceChanged;
        private static Action<int, int> _ShowEditPanel;
        private static Action<int, string> _EditMappingParameterChanged;
        private static Action<int> _EditMappingParameterSelectionChanged;
        private static Action<object> _EditMappingParameterListChanged;
        private static Action<int, int> _HUDSizeChanged;
        private static Action<int, int> _PageChanged;
        private static Action<int> _ShowEditToolbar;
        private static Action<int, int, int> _ShowEditMappingWindow;

        // Throws when the data file is missing; the next instance tries again.
        public AutomapServerATL()
        {
            if (!_Loaded)
            {
                Load(Path.Combine(AppContext.BaseDirectory, DataFileName));
                _Loaded = true;
            }
        }

        internal static bool Stopped
        {
            get { return _Stopped; }
        }

        #region Events

        public event Action<int> ShowMainWindow
        {
            add { _ShowMainWindow += value; }
            remove { _ShowMainWindow -= value; }
        }

        public event Action<int, string, string, string> GlobalNotification
        {
            add { _GlobalNotification += value; }
            remove { _GlobalNotification -= value; }
        }

        public event Action<int, int> PreferenceChanged
        {
            add { _PreferenceChanged += value; }
            remove { _PreferenceChanged -= value; }
        }

        public event Action<int, int> ShowEditPanel
        {
            add { _ShowEditPanel += value; }
            remove { _ShowEditPanel -= value; }
        }

        public event Action<int, string> EditMappingParameterChanged
        {
            add { _EditMappingParameterChanged += value; }
            remove { _EditMappingParameterChanged -= value; }
        }

        public event Action<int> EditMappingParameterSelectionChanged
        {
            add { _EditMappingParameterSelectionChanged += value; }
            remove { _EditMappingParameterSelectionChanged -= value; }
        }

        public event Action<object> EditMappingParameterListChanged
        {
            add { _EditMappingParameterListChanged += value; }
            remove { _EditMappingParameterListChanged -= value; }
        }

        public event Action<int, int> HUDSizeChanged
        {
            add { _HUDSizeChanged += value; }
            remove { _HUDSizeChanged -= value; }
        }

        public event Action<int, int> PageChanged
        {
            add { _PageChanged += value; }
            remove { _PageChanged -= value; }
        }

        public event Action<int> ShowEditToolbar
        {
            add { _ShowEditToolbar += value; }
            remove { _ShowEditToolbar -= value; }
        }

        public event Action<int, int, int> ShowEditMappingWindow
        {
            add { _ShowEditMappingWindow += value; }
            remove { _ShowEditMappingWindow -= value; }
        }

        #endregion

        #region Enumerators

        public object GetClientEnumerator()
        {
            return _ClientEnumerator;
        }

        public object GetDeviceEnumerator()
        {
            return _DeviceEnumerator;
        }

        public object GetMappingEnumerator()
        {
            return _MappingEnumerator;
        }

        public object GetPluginEnumerator(int pluginType)
        {
            return _PluginManager.GetEnumerator(pluginType);
        }

        public object GetPluginManager()
        {
            return _PluginManager;
        }

        // 0 gives the input ports, anything else the output ports.
        public object GetMIDIPortEnumerator(int isOut)
        {
            return isOut != 0 ? _MIDIOutPorts : _MIDIInPorts;
        }

        public object GetEditTypes()
        {
            return _EditTypes;
        }

        #endregion

        #region Preferences

        public int GetPreference(int type, out string value)
        {
            if (!_PreferenceStrings.TryGetValue(type, out value))
            {
                value = "";
            }
            int number;
            _PreferenceValues.TryGetValue(type, out number);
            return number;
        }

        public void SetPreference(int type, int value, string strValue)
        {
            _PreferenceValues[type] = value;
            _PreferenceStrings[type] = strValue ?? "";
            if (!_Stopped)
            {
                _PreferenceChanged?.Invoke(type, value);
                if (type == EditedParameterPreference)
                {
                    _EditMappingParameterSelectionChanged?.Invoke(value);
                }
            }
        }

        // Stores the keystroke as readable text; Backspace alone (Clear Assignment) clears it.
        public void SetKeystroke(int keyCode, int deadChar, int flags, int scanCode)
        {
            string text = "";
            if (keyCode != 8 || flags != 0)
            {
                if ((flags & 0x4) != 0)
                {
                    text += "Ctrl+";
                }
                if ((flags & 0x8) != 0)
                {
                    text += "Alt+";
                }
                if ((flags & 0x2) != 0)
                {
                    text += "Shift+";
                }
                if ((flags & 0x01000000) != 0)
                {
                    text += "Win+";
                }
                text += GetKeyName(keyCode);
            }
            _PreferenceStrings[(int)PreferenceType.Pref_Keystroke] = text;
        }

        public void SetMIDIChannelEnable(int channel, int enable)
        {
            if (channel >= 0 && channel < _MIDIChannelEnables.Length)
            {
                _MIDIChannelEnables[channel] = enable != 0 ? 1 : 0;
            }
        }

        public int GetMIDIChannelEnable(int channel)
        {
            if (channel >= 0 && channel < _MIDIChannelEnables.Length)
            {
                return _MIDIChannelEnables[channel];
            }
            return 0;
        }

        #endregion

        #region Mapping editing

        public int DeviceSupportsClientType(AutomapDeviceATL device, AutomapMapping mapping)
        {
            if (device == null || mapping == null)
            {
                return 0;
            }
            return device.SupportsType(mapping.GetTypeName()) ? 1 : 0;
        }

        public void EditMapping(AutomapMapping mapping, int deviceIndex)
        {
            if (mapping == null)
            {
                return;
            }
            _EditedMapping = mapping;
            _EditedDevice = null;
            if (deviceIndex >= 0 && deviceIndex < _DeviceEnumerator.GetCount())
            {
                _EditedDevice = _DeviceEnumerator.GetItem(deviceIndex) as AutomapDeviceATL;
            }
            _PageCount = 1;
            _CurrentPage = 1;

            if (!_Stopped)
            {
                _ShowEditMappingWindow?.Invoke(1, _HUDWidth, _HUDHeight);
                RaiseEditState();
            }
        }

        // The edited mapping's parameters, pages, toolbar and edit panel.
        private static void RaiseEditState()
        {
            _EditMappingParameterListChanged?.Invoke(new AutomapStringEnumerator(_EditedMapping.GetParameterNames()));
            _PageChanged?.Invoke(_CurrentPage, _PageCount);
            _ShowEditToolbar?.Invoke(1);
            _ShowEditPanel?.Invoke(1, 0);
        }

        public void ShowMappingWindow(int bShow)
        {
            if (!_Stopped)
            {
                _ShowEditMappingWindow?.Invoke(bShow, _HUDWidth, _HUDHeight);
            }
        }

        // Commands as the toolbar numbers them: Save 0, Open 1, SetDefault 2, Revert 3, Clear 4,
        // AddPage 5, DeletePage 6, PageDown 7, PageUp 8.
        public void InvokeCommand(int command)
        {
            switch (command)
            {
                case 4:
                    _PreferenceStrings[(int)PreferenceType.Pref_Keystroke] = "";
                    return;
                case 5:
                    _PageCount++;
                    _CurrentPage++;
                    break;
                case 6:
                    if (_PageCount > 1)
                    {
                        _PageCount--;
                    }
                    _CurrentPage = Math.Min(_CurrentPage, _PageCount);
                    break;
                case 7:
                    _CurrentPage = Math.Max(1, _CurrentPage - 1);
                    break;
                case 8:
                    _CurrentPage = Math.Min(_PageCount, _CurrentPage + 1);
                    break;
                default:
                    return;
            }
            if (!_Stopped)
            {
                _PageChanged?.Invoke(_CurrentPage, _PageCount);
            }
        }

        // The real server would draw the HUD into this window; the stand-in draws nothing. The
        // editor that hosts it has only just subscribed, so the edit state is told again.
        public void SetHUDWindow(IntPtr hwnd)
        {
            _HUDWindow = hwnd;
            if (!_Stopped)
            {
                _HUDSizeChanged?.Invoke(_HUDWidth, _HUDHeight);
                if (_EditedMapping != null)
                {
                    RaiseEditState();
                }
            }
        }

        #endregion

        // A client whose program comes to the front counts as connected from then on.
        public void SetFrontProcessInfo(string processName)
        {
            processName = processName ?? "";
            if (processName == _FrontProcess)
            {
                return;
            }
            _FrontProcess = processName;

            List<AutomapClientATL> connected = new List<AutomapClientATL>();
            foreach (AutomapClientATL client in _Clients)
            {
                if (client.IsConnected() == 0 && string.Equals(client.GetProcessName(), processName, StringComparison.OrdinalIgnoreCase))
                {
                    client.SetConnected();
                    connected.Add(client);
                }
            }
            if (connected.Count == 0)
            {
                return;
            }

            _ClientEnumerator.RaiseListChanged();
            foreach (AutomapClientATL client in connected)
            {
                if (!_Stopped)
                {
                    _GlobalNotification?.Invoke(1, client.GetType() + " connected", "Automap is now controlling " + client.GetType(), "");
                }
            }
        }

        public string GetVersionString()
        {
            AssemblyInformationalVersionAttribute version = typeof(AutomapServerATL).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            return version != null ? version.InformationalVersion : "";
        }

        public string GetCopyrightString()
        {
            AssemblyCopyrightAttribute copyright = typeof(AutomapServerATL).Assembly.GetCustomAttribute<AssemblyCopyrightAttribute>();
            return copyright != null ? copyright.Copyright : "";
        }

        // No further events are raised by any instance after this.
        public void StopServer()
        {
            _Stopped = true;
        }

        private static string GetKeyName(int keyCode)
        {
            if ((keyCode >= 0x30 && keyCode <= 0x39) || (keyCode >= 0x41 && keyCode <= 0x5A))
            {
                return ((char)keyCode).ToString();
            }
            if (keyCode >= 0x60 && keyCode <= 0x69)
            {
                return "Num " + (keyCode - 0x60);
            }
            if (keyCode >= 0x70 && keyCode <= 0x87)
            {
                return "F" + (keyCode - 0x6F);
            }
            switch (keyCode)
            {
                case 0x08:
                    return "Backspace";
                case 0x09:
                    return "Tab";
                case 0x0D:
                    return "Enter";
                case 0x1B:
                    return "Esc";
                case 0x20:
                    return "Space";
                case 0x21:
                    return "Page Up";
                case 0x22:
                    return "Page Down";
                case 0x23:
                    return "End";
                case 0x24:
                    return "Home";
                case 0x25:
                    return "Left";
                case 0x26:
                    return "Up";
                case 0x27:
                    return "Right";
                case 0x28:
                    return "Down";
                case 0x2D:
                    return "Insert";
                case 0x2E:
                    return "Delete";
                default:
                    return "Key " + keyCode;
            }
        }

        #region Loading

        private static void Load(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The stand-in server's data file is missing.", path);
            }
            XElement root = XDocument.Load(path).Root;

            _Clients = new List<AutomapClientATL>();
            foreach (XElement e in root.Elements("Clients").Elements("Client"))
            {
                _Clients.Add(new AutomapClientATL(Text(e, "Name"), Text(e, "Path"), Number(e, "Connected") != 0 ? 1 : 0));
            }
            _ClientEnumerator = new AutomapEnumerator(_Clients);

            List<AutomapDeviceATL> devices = new List<AutomapDeviceATL>();
            foreach (XElement e in root.Elements("Devices").Elements("Device"))
            {
                devices.Add(new AutomapDeviceATL(Text(e, "Name"), Text(e, "TypeName"), Text(e, "Image"), e.Elements("Supports").Select(s => s.Value)));
            }
            _DeviceEnumerator = new AutomapEnumerator(devices);

            List<AutomapMapping> mappings = new List<AutomapMapping>();
            foreach (XElement e in root.Elements("Mappings").Elements("Mapping"))
            {
                mappings.Add(new AutomapMapping(Text(e, "Maker"), Text(e, "Instance"), Text(e, "Client"), Text(e, "Type"), Text(e, "Preset"), e.Elements("Parameter").Select(p => p.Value)));
            }
            _MappingEnumerator = new AutomapEnumerator(mappings);

            _MIDIInPorts = LoadPorts(root.Elements("MIDIIn").Elements("Port"));
            _MIDIOutPorts = LoadPorts(root.Elements("MIDIOut").Elements("Port"));
            _EditTypes = new AutomapStringEnumerator(root.Elements("EditModes").Elements("Mode").Select(m => m.Value));

            XElement hud = root.Element("HUD");
            _HUDWidth = hud != null ? Number(hud, "Width") : 0;
            _HUDHeight = hud != null ? Number(hud, "Height") : 0;

            // Preferences are keyed by PreferenceType name or by number.
            _PreferenceValues = new Dictionary<int, int>();
            _PreferenceStrings = new Dictionary<int, string>();
            foreach (XElement e in root.Elements("Preferences").Elements("Preference"))
            {
                string typeText = Text(e, "Type");
                int type;
                if (!int.TryParse(typeText, out type))
                {
                    type = (int)Enum.Parse<PreferenceType>(typeText);
                }
                if (e.Attribute("Int") != null)
                {
                    _PreferenceValues[type] = Number(e, "Int");
                }
                if (e.Attribute("String") != null)
                {
                    _PreferenceStrings[type] = Text(e, "String");
                }
            }

            _MIDIChannelEnables = Enumerable.Repeat(1, 16).ToArray();
            _PluginManager = new PluginManagerATL(root.Elements("NativePlugins").Elements("Plugin").Select(p => p.Value));
            _FrontProcess = "";
            _PageCount = 1;
            _CurrentPage = 1;
        }

        private static AutomapMIDIPortEnumerator LoadPorts(IEnumerable<XElement> ports)
        {
            AutomapMIDIPortEnumerator enumerator = new AutomapMIDIPortEnumerator();
            foreach (XElement e in ports)
            {
                enumerator.AddPort(Text(e, "Name"), Number(e, "Id"), Number(e, "Selected") != 0);
            }
            return enumerator;
        }

        private static string Text(XElement e, string name)
        {
            return (string)e.Attribute(name) ?? "";
        }

        private static int Number(XElement e, string name)
        {
            return (int?)e.Attribute(name) ?? 0;
        }

        #endregion
    }
}
