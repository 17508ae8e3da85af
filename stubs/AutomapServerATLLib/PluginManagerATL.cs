// Stand-in for the control-surface server's COM interop, not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace AutomapServerATLLib
{
    public class PluginManagerATL
    {
        private List<string> _VSTPaths = new List<string>();
        // One enumerator per PluginType, created on first use and handed out again.
        private AutomapEnumerator[] _Enumerators = new AutomapEnumerator[5];
        private volatile bool _CancelWrap;
        // Names of the plug-ins that have built-in support, compared without regard to case.
        private HashSet<string> _NativePlugins;

        public event Action<int, string> PluginWrapProgress;
        public event Action<int> PluginWrapCompleted;

        internal PluginManagerATL(IEnumerable<string> nativePlugins)
        {
            _NativePlugins = new HashSet<string>(nativePlugins, StringComparer.OrdinalIgnoreCase);
        }

        public void AddVSTPath(string path)
        {
            if (string.IsNullOrEmpty(path) || FindVSTPath(path) >= 0)
            {
                return;
            }
            _VSTPaths.Add(path);
            RescanScannedTypes();
        }

        public void RemoveVSTPath(string path)
        {
            int index = FindVSTPath(path);
            if (index < 0)
            {
                return;
            }
            _VSTPaths.RemoveAt(index);
            RescanScannedTypes();
        }

        public int GetNumVSTPaths()
        {
            return _VSTPaths.Count;
        }

        public string GetVSTPath(int index)
        {
            return _VSTPaths[index];
        }

        public void RefreshPlugins(int pluginType)
        {
            AutomapEnumerator enumerator = GetEnumerator(pluginType);
            if (enumerator == null)
            {
                return;
            }
            enumerator.SetItems(Scan(pluginType));
            enumerator.RaiseListChanged();
        }

        // Enables the type's plug-ins one by one on a background thread.
        public void WrapPlugins(int pluginType)
        {
            List<AutomapPluginATL> plugins = new List<AutomapPluginATL>();
            AutomapEnumerator enumerator = GetEnumerator(pluginType);
            if (enumerator != null)
            {
                for (int i = 0; i < enumerator.GetCount(); i++)
                {
                    plugins.Add((AutomapPluginATL)enumerator.GetItem(i));
                }
            }
            _CancelWrap = false;
            Task.Run(() => Wrap(plugins));
        }

        public void CancelWrapPlugins()
        {
            _CancelWrap = true;
        }

        internal AutomapEnumerator GetEnumerator(int pluginType)
        {
            if (pluginType < 0 || pluginType >= _Enumerators.Length)
            {
                return null;
            }
            if (_Enumerators[pluginType] == null)
            {
                _Enumerators[pluginType] = new AutomapEnumerator(Scan(pluginType));
            }
            return _Enumerators[pluginType];
        }

        private void Wrap(List<AutomapPluginATL> plugins)
        {
            int enabled = 0;
            foreach (AutomapPluginATL plugin in plugins)
            {
                if (_CancelWrap)
                {
                    break;
                }
                plugin.SetEnabled(1);
                enabled++;
                if (!AutomapServerATL.Stopped)
                {
                    PluginWrapProgress?.Invoke(enabled * 100 / plugins.Count, plugin.GetName());
                }
            }

            PluginWrapStatus status = PluginWrapStatus.PARTIAL;
            if (enabled == 0)
            {
                status = PluginWrapStatus.FAILED;
            }
            else if (enabled == plugins.Count)
            {
                status = PluginWrapStatus.SUCCESS;
            }
            if (!AutomapServerATL.Stopped)
            {
                PluginWrapCompleted?.Invoke((int)status);
            }
        }

        private int FindVSTPath(string path)
        {
            return _VSTPaths.FindIndex(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        }

        private void RescanScannedTypes()
        {
            for (int type = 0; type < _Enumerators.Length; type++)
            {
                if (_Enumerators[type] != null)
                {
                    RefreshPlugins(type);
                }
            }
        }

        // Finds the type's plug-in files under every VST path, name sorted.
        private List<AutomapPluginATL> Scan(int pluginType)
        {
            List<AutomapPluginATL> plugins = new List<AutomapPluginATL>();
            string pattern = GetFilePattern((PluginType)pluginType);
            if (pattern == null)
            {
                return plugins;
            }

            EnumerationOptions options = new EnumerationOptions();
            options.RecurseSubdirectories = true;
            options.IgnoreInaccessible = true;
            HashSet<string> found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string folder in _VSTPaths)
            {
                if (!Directory.Exists(folder))
                {
                    continue;
                }
                foreach (string file in Directory.EnumerateFiles(folder, pattern, options))
                {
                    string fullPath = Path.GetFullPath(file);
                    if (found.Add(fullPath))
                    {
                        string name = Path.GetFileNameWithoutExtension(fullPath);
                        plugins.Add(new AutomapPluginATL(name, fullPath, _NativePlugins.Contains(name)));
                    }
                }
            }
            plugins.Sort((a, b) => string.Compare(a.GetName(), b.GetName(), StringComparison.OrdinalIgnoreCase));
            return plugins;
        }

        // Pipeline and AAP plug-ins are never found in this stand-in's world.
        private static string GetFilePattern(PluginType pluginType)
        {
            switch (pluginType)
            {
                case PluginType.PluginType_VST:
                    return "*.dll";
                case PluginType.PluginType_VST3:
                    return "*.vst3";
                case PluginType.PluginType_RTAS:
                    return "*.dpm";
                default:
                    return null;
            }
        }
    }
}
