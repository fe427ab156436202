// Stand-in for the host's HDF5 reference model reader. No served package reads HDF5 on net48, so
// the reference model here is a text file of key=value parameter lines.
using System;
using System.Collections.Generic;
using System.IO;

namespace Zensaro.Data.Hdf5
{
    public class Hdf5RefModelReader : IDisposable
    {
        private Dictionary<string, string> _parameters;

        public bool Open(string file)
        {
            if (!File.Exists(file))
            {
                return false;
            }
            _parameters = KeyValueFile.Read(file);
            return true;
        }

        public string GetParameterValue(string key, string defaultValue)
        {
            string value;
            return _parameters.TryGetValue(key, out value) ? value : defaultValue;
        }

        public void Dispose()
        {
        }
    }
}
