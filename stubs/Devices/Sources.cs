// Stand-in for DirectX.Capture's SourceCollection and Source: a capture device's inputs, one enabled at a time.
using System;
using System.Collections.Generic;

namespace DirectX.Capture
{
    /// <summary>A device's inputs; input 0 is enabled at the start.</summary>
    public class SourceCollection : IDisposable
    {
        #region Members

        private List<Source> _Sources = new List<Source>();

        internal SourceCollection(string[] inputs)
        {
            foreach (string input in inputs)
            {
                _Sources.Add(new Source(this, input));
            }
            if (_Sources.Count > 0)
            {
                _Sources[0].Enabled = true;
            }
        }

        /// <summary>How many inputs.</summary>
        public int Count
        {
            get { return _Sources.Count; }
        }

        /// <summary>The input at that index.</summary>
        public Source this[int index]
        {
            get { return _Sources[index]; }
        }

        /// <summary>Does nothing: the Capture keeps handing out the same inputs.</summary>
        public void Dispose()
        {
        }

        internal void DisableAll()
        {
            foreach (Source source in _Sources)
            {
                source.Enabled = false;
            }
        }

        #endregion
    }

    /// <summary>One input of a device.</summary>
    public class Source
    {
        #region Members

        private SourceCollection _Owner;
        private string _Name;
        private bool _Enabled;

        internal Source(SourceCollection owner, string name)
        {
            _Owner = owner;
            _Name = name;
        }

        /// <summary>The input's name.</summary>
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>Whether this input is the one in use; enabling it disables the others.</summary>
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                if (value)
                {
                    _Owner.DisableAll();
                }
                _Enabled = value;
            }
        }

        #endregion
    }
}
