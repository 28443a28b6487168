// Stand-in for Discovery.SSDP (not served by the package registry here): a service that answered
// an SSDP search, as DeviceList.Discovered reads it.
namespace Discovery.SSDP
{
    public class Service
    {
        /// <summary>The reply's Name header.</summary>
        public string Name { get; set; }

        /// <summary>The reply's Ext header.</summary>
        public string Ext { get; set; }
    }
}
