// Stand-in for Windows Management Instrumentation (System.Management), which Mono does not
// implement. No WMI service runs off Windows, so a query finds no Plug and Play entity and the
// form keeps every port that SerialPort.GetPortNames lists. Only the members that
// PelrebexForm.GetComPortDescriptions uses are here.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return _properties[propertyName]; }
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string queryString)
        {
        }

        // Runs the query. With no WMI service to answer it, the result is always empty.
        public IEnumerable<ManagementObject> Get()
        {
            return new List<ManagementObject>();
        }

        public void Dispose()
        {
        }
    }
}
