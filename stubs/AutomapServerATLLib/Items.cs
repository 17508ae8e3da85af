// Stand-in for the control-surface server's COM interop, not the real server.
using System;
using System.Collections.Generic;

namespace AutomapServerATLLib
{
    public class AutomapClientATL
    {
        private string _Name;
        private string _Path;
        private int _Connected;

        internal AutomapClientATL(string name, string path, int connected)
        {
            _Name = name;
            _Path = path;
            _Connected = connected;
        }

        // The DAW's name; hides object.GetType as the interop did.
        public new string GetType()
        {
            return _Name;
        }

        public string GetPath()
        {
            return _Path;
        }

        public int IsConnected()
        {
            return _Connected;
        }

        internal void SetConnected()
        {
            _Connected = 1;
        }

        // The program's file name without extension; the path may use either separator.
        internal string GetProcessName()
        {
            int slash = Math.Max(_Path.LastIndexOf('\\'), _Path.LastIndexOf('/'));
            string fileName = _Path.Substring(slash + 1);
            int dot = fileName.LastIndexOf('.');
            if (dot > 0)
            {
                fileName = fileName.Substring(0, dot);
            }
            return fileName;
        }
    }

    public class AutomapDeviceATL
    {
        private string _Name;
        private string _TypeName;
        private string _ImageName;
        private List<string> _SupportedTypes;

        internal AutomapDeviceATL(string name, string typeName, string imageName, IEnumerable<string> supportedTypes)
        {
            _Name = name;
            _TypeName = typeName;
            _ImageName = imageName;
            _SupportedTypes = new List<string>(supportedTypes);
        }

        public string GetName()
        {
            return _Name;
        }

        public string GetTypeName()
        {
            return _TypeName;
        }

        public string GetImageName()
        {
            return _ImageName;
        }

        internal bool SupportsType(string mappingType)
        {
            return _SupportedTypes.Contains(mappingType);
        }
    }

    public class AutomapMapping
    {
        private string _MfrName;
        private string _InstanceName;
        private string _ClientName;
        private string _TypeName;
        private string _PresetName;
        private List<string> _Parameters;

        internal AutomapMapping(string mfrName, string instanceName, string clientName, string typeName, string presetName, IEnumerable<string> parameters)
        {
            _MfrName = mfrName;
            _InstanceName = instanceName;
            _ClientName = clientName;
            _TypeName = typeName;
            _PresetName = presetName;
            _Parameters = new List<string>(parameters);
        }

        public string GetMfrName()
        {
            return _MfrName;
        }

        public string GetInstanceName()
        {
            return _InstanceName;
        }

        public string GetClientName()
        {
            return _ClientName;
        }

        public string GetTypeName()
        {
            return _TypeName;
        }

        public string GetCurrentPresetName()
        {
            return _PresetName;
        }

        public int GetNumParameters()
        {
            return _Parameters.Count;
        }

        internal List<string> GetParameterNames()
        {
            return _Parameters;
        }
    }

    public class AutomapPluginATL
    {
        // Enabled plug-in paths, shared by the whole process so they survive rescans.
        private static readonly HashSet<string> _EnabledPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private string _Name;
        private string _Path;
        private bool _SDKSupported;

        internal AutomapPluginATL(string name, string path, bool sdkSupported)
        {
            _Name = name;
            _Path = path;
            _SDKSupported = sdkSupported;
        }

        public string GetName()
        {
            return _Name;
        }

        public string GetPath()
        {
            return _Path;
        }

        public int Enabled()
        {
            lock (_EnabledPaths)
            {
                return _EnabledPaths.Contains(_Path) ? 1 : 0;
            }
        }

        public void SetEnabled(int enabled)
        {
            lock (_EnabledPaths)
            {
                if (enabled != 0)
                {
                    _EnabledPaths.Add(_Path);
                }
                else
                {
                    _EnabledPaths.Remove(_Path);
                }
            }
        }

        public int IsSDKSupported()
        {
            return _SDKSupported ? 1 : 0;
        }
    }
}
