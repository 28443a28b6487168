// Stand-in for Discovery.SSDP (not served by the package registry here): an SSDP client that sends
// M-SEARCH for a target and gathers the replies until DiscoveryTimeout.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Discovery.SSDP.Agents
{
    public class ClientAgent
    {
        static readonly IPEndPoint multicast = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        /// <summary>Seconds a device may wait before it answers (the MX header).</summary>
        public int MaxWaitTime { get; set; } = 1;

        /// <summary>How many times the search is sent.</summary>
        public int MessageCount { get; set; } = 1;

        /// <summary>How long replies are gathered.</summary>
        public TimeSpan DiscoveryTimeout { get; set; } = TimeSpan.FromSeconds(3);

        public IAsyncResult BeginDiscover(string searchTarget, AsyncCallback callback, object state)
        {
            Task<IList<Service>> task = Task.Factory.StartNew(s => Discover(searchTarget), state);
            if (callback != null)
            {
                task.ContinueWith(t => callback(t));
            }
            return task;
        }

        public IList<Service> EndDiscover(IAsyncResult asyncResult)
        {
            return ((Task<IList<Service>>)asyncResult).Result;
        }

        IList<Service> Discover(string searchTarget)
        {
            var services = new List<Service>();
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                byte[] search = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: "
                    + MaxWaitTime + "\r\nST: " + searchTarget + "\r\n\r\n");
                for (int i = 0; i < MessageCount; i++)
                {
                    udp.Send(search, search.Length, multicast);
                }

                DateTime end = DateTime.Now + DiscoveryTimeout;
                while (DateTime.Now < end)
                {
                    udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                    IPEndPoint from = null;
                    byte[] reply;
                    try
                    {
                        reply = udp.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    var service = new Service();
                    foreach (string line in Encoding.UTF8.GetString(reply).Split(new[] { "\r\n" }, StringSplitOptions.None))
                    {
                        int colon = line.IndexOf(':');
                        if (colon <= 0) continue;
                        string name = line.Substring(0, colon).Trim();
                        string value = line.Substring(colon + 1).Trim();
                        if (name.Equals("Name", StringComparison.OrdinalIgnoreCase)) service.Name = value;
                        else if (name.Equals("Ext", StringComparison.OrdinalIgnoreCase)) service.Ext = value;
                    }
                    if (service.Name != null && service.Ext != null && !services.Exists(s => s.Name == service.Name && s.Ext == service.Ext))
                    {
                        services.Add(service);
                    }
                }
            }
            return services;
        }
    }
}
