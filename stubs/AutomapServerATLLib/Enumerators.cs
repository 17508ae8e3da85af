// Stand-in for the control-surface server's COM interop, not the real server.
using System;
using System.Collections.Generic;

namespace AutomapServerATLLib
{
    public class AutomapEnumerator
    {
        private List<object> _Items;

        public event Action ListChanged;

        internal AutomapEnumerator(IEnumerable<object> items)
        {
            _Items = new List<object>(items);
        }

        public int GetCount()
        {
            return _Items.Count;
        }

        public object GetItem(int index)
        {
            return _Items[index];
        }

        // The list is swapped whole, so a reader never sees it half built.
        internal void SetItems(IEnumerable<object> items)
        {
            _Items = new List<object>(items);
        }

        internal void RaiseListChanged()
        {
            if (!AutomapServerATL.Stopped)
            {
                ListChanged?.Invoke();
            }
        }
    }

    public class AutomapStringEnumerator
    {
        private List<string> _Strings;

        internal AutomapStringEnumerator(IEnumerable<string> strings)
        {
            _Strings = new List<string>(strings);
        }

        public int GetCount()
        {
            return _Strings.Count;
        }

        public string GetString(int index)
        {
            return _Strings[index];
        }
    }

    public class AutomapMIDIPortEnumerator
    {
        private List<string> _Names = new List<string>();
        private List<int> _Ids = new List<int>();
        private int _Selection = -1;

        internal AutomapMIDIPortEnumerator()
        {
        }

        internal void AddPort(string name, int id, bool selected)
        {
            _Names.Add(name);
            _Ids.Add(id);
            if (selected)
            {
                _Selection = id;
            }
        }

        public int GetCount()
        {
            return _Names.Count;
        }

        public string GetPortName(int index)
        {
            return _Names[index];
        }

        public int GetPortId(int index)
        {
            return _Ids[index];
        }

        // The selected port's id, or -1 when none is selected.
        public int GetSelection()
        {
            return _Selection;
        }

        public void SetSelection(int portId)
        {
            _Selection = portId;
        }
    }
}
