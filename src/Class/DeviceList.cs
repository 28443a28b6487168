/*
 * Keeps the list of networked devices, filled three ways: SSDP discovery, a sweep of hosts 1 to
 * 254 on one subnet, and a saved list of manual entries in a JSON file under the user's
 * application data. SSDP finds are matched by SSID in CheckDevice, while the other two go through
 * AddDevice, which matches by IP, numbers the device, saves the manual list and connects. Sweep
 * replies and SSDP results change deviceList under lockObj, and OnDiscover tells the caller that a
 * search has ended. The class also broadcasts a UDP datagram to the subnet of the newest connected
 * device and passes settings on to every device.
 */
using System;
using System.IO;
using Discovery.SSDP.Agents;
using System.Collections.Generic;
using QuadaVel.Matrix.Model;
using Discovery.SSDP;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Windows;
using QuadaVel.Matrix.ViewModel;
using QuadaVel.Matrix.Class;
using static System.Environment;
using System.Linq;

namespace QuadaVel.Matrix.Class
{
    public class DeviceList
    {
        /// <summary>
        /// One discovery client is reused by every Scan call, and Discovered ends the search on
        /// this same object.
        /// </summary>
        private ClientAgent client = new ClientAgent();

        /// <summary>
        /// Every known device from any source; AddDevice refuses an IP already here, and
        /// CheckDevice looks for a matching SSID instead.
        /// </summary>
        public List<Device> deviceList = new List<Device>();

        /// <summary>
        /// The devices written to list.json; AddDevice puts every device it adds here, sweep finds
        /// included, but SSDP finds added by CheckDevice are not.
        /// </summary>
        public List<Device> manualList = new List<Device>();

        /// <summary>
        /// Taken by OnGetInfo and by Discovered, so that sweep replies and SSDP results change
        /// deviceList one at a time.
        /// </summary>
        private object lockObj = new object();

        /// <summary>
        /// Raised with null event args, once after each SSDP search and once when the sweep's 254th
        /// reply is counted.
        /// </summary>
        public EventHandler OnDiscover;

        /// <summary>
        /// Counts sweep replies, failed ones included; IPScan sets it back to zero before sending.
        /// </summary>
        private int scanCount = 0;

        /// <summary>
        /// SSDP search for "upnp:QuadaVel" with a three second timeout; results arrive on Discovered
        /// from another thread.
        /// </summary>
        public void Scan()
        {
            client.MaxWaitTime = 1;
            client.MessageCount = 1;
            client.DiscoveryTimeout = new TimeSpan(0, 0, 3);
            // No state object is passed, so Discovered relies only on the client field.
            client.BeginDiscover("upnp:QuadaVel", Discovered, null);

        }

        public void IPScan(string baseIP)
        {
            scanCount = 0;
            baseIP = baseIP.Replace(".*", ".");

            // Hosts 1 to 254, skipping 0 and 255; the 254 requests match the count that OnGetInfo
            // waits for.
            for (int i = 1; i < 255; i++)
            {
                string targetIP = baseIP + i;

                string url = "http://" + targetIP;

                // url is declared inside the loop, so each callback holds its own address.
                InteractionAPIs.GetInfoAsync(url, "", delegate (InteractionAPIs.ApiEventArgs args)
                {
                    if (!args.Success)
                    {
                        // A failed probe still reports, marked "error", so every request adds
                        // exactly one to scanCount.
                        url = "error";
                    }
                    OnGetInfo(url, null);
                });
            }
        }

        private void OnGetInfo(Object sender, EventArgs args)
        {
            // Replies can arrive together, so counting, the progress text and adding a device
            // happen under the lock.
            lock (lockObj)
            {
                scanCount++;

                Trace.TraceInformation("scan ip ...{0}", scanCount);

                ViewModelLocator.Main.ScanMsgTips = LanguageManage.GetDefines("MainWindow_ScanTipsContent_Scan") + scanCount;

                string url = (string)sender;

                if (url != "error")
                {
                    url = url.Replace("http://", "");
                    AddDevice(url, "QuadaVel");
                }

                //	scan ip end
                if (scanCount == 254 && OnDiscover != null)
                {
                    // Fires when the 254th reply is counted, whether or not any device answered.
                    OnDiscover(this, null);
                }

            }
        }

        private void Discovered(IAsyncResult ar)
        {
            // The found services; for each one a fresh Device is built and handed to CheckDevice.
            IList<Discovery.SSDP.Service> svcs = client.EndDiscover(ar);

            if (svcs.Any())
            {
                foreach (Discovery.SSDP.Service svc in svcs)
                {
                    Device dev = new Device();
                    dev.SSID = svc.Name;
                    // The service's Ext value is taken as the device address.
                    dev.IP = svc.Ext;

                    dev.RecivingPath = ViewModelLocator.Settings.Settings.DefaultFolder;

                    if (dev.IP.Contains(","))
                    {
                        string[] ips = dev.IP.Split(',');
                        dev.IP = ips[ips.Length - 1];
                    }

                    // The same lock as the IP scan's adds, which change the same list.
                    lock (lockObj)
                    {
                        CheckDevice(dev);
                    }
                }
            }

            //	scan ip end
            if (OnDiscover != null)
            {
                // Raised after every search, even one that found no service.
                OnDiscover(this, null);
            }

        }

        /// <summary>
        /// Creates the folder and an empty list.json when they are absent, so callers can always
        /// read or write the returned path.
        /// </summary>
        private string GetManualListPath()
        {
            string path = GetFolderPath(SpecialFolder.ApplicationData);
            path = System.IO.Path.Combine(path, "QuadaVel", "CymeLio");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string listPath = System.IO.Path.Combine(path, "list.json");
            if (!File.Exists(listPath))
            {
                // File.Create returns an open stream; it is closed at once so that later reads and
                // writes can open the file.
                File.Create(listPath).Close();
            }

            return listPath;
        }

        /// <summary>
        /// Returns null when the IP is already in deviceList; otherwise returns the new device
        /// after saving it and starting its connection.
        /// </summary>
        public Device AddDevice(string ip, string ssid = "QuadaVel")
        {
            Device dev = new Device();
            dev.IP = ip;
            dev.SSID = ssid;

            foreach (Device d in this.deviceList)
            {
                // Only the IP decides whether a device is a duplicate, and the check runs before
                // any settings are loaded.
                if (d.IP == ip) return null;
            }

            Trace.TraceInformation("{0} {1} {2} add device ", DateTime.Now, dev.IP, dev.SSID);

            // Stored settings are loaded first, and the numbering below treats a DeviceNo of 1 as
            // unassigned.
            RegistryManage.LoadDeviceSettings(dev);

            if (this.deviceList.Count > 0)
            {
                // If the last device has DeviceNo 4, a loaded 1 becomes 5 while a loaded 3 stays
                // 3; the first device in an empty list keeps its loaded number.
                dev.DeviceNo = (dev.DeviceNo == 1 ? this.deviceList.Last().DeviceNo + 1: dev.DeviceNo);
                // The photo number is taken from the first device, so each added device starts at
                // the same count.
                dev.PhotoNo = this.deviceList.First().PhotoNo;
            }

            this.deviceList.Add(dev);
            this.manualList.Add(dev);

            // The file is rewritten before Connect is called, once per added device.
            SaveManualList();

            dev.Connect(ip);

            return dev;
        }

        public void RemoveDevice(Device dev)
        {
            // The file is rewritten only when the device was among the saved ones.
            if (manualList.Contains(dev))
            {
                manualList.Remove(dev);
                SaveManualList();
            }

            deviceList.Remove(dev);
            // The device is taken out of both lists before it is disposed.
            dev.Dispose();
        }

        public void LoadManualList()
        {
            string filePath = GetManualListPath();

            string jsonContent = File.ReadAllText(filePath);

            Trace.TraceInformation("{0} load manuallist... {1} {2}", DateTime.Now, filePath, jsonContent);

            // An empty file, as GetManualListPath creates it, means nothing was saved, and
            // manualList is left untouched.
            if (jsonContent == "")
            {
                return;
            }

            // JArray.Parse accepts the single-quoted text that SaveManualList writes.
            JArray ja = JArray.Parse(jsonContent);

            // deviceList is not cleared, so an entry whose IP is already there returns null from
            // AddDevice and drops out of manualList.
            manualList.Clear();

            for (int i = 0; i < ja.Count; i++)
            {
                // At most seven entries, indices 0 to 6, are loaded; any further ones are ignored.
                if (i == 7)
                {
                    break;
                }
                if (ja[i] != null)
                {
                    // Each entry needs "ip" and "ssid" keys, and each AddDevice call saves the
                    // list again.
                    AddDevice(ja[i]["ip"].ToString(), ja[i]["ssid"].ToString());
                }
            }
        }

        private string getDeviceIP()
        {
            // Used when no device in the list is connected.
            string ip = "192.168.9.255";


            // Searches from the newest device, so the last connected one decides the subnet.
            for (int i = deviceList.Count - 1; i >= 0; i--)
            {
                if (deviceList[i].Connected)
                {
                    string deviceIp = deviceList[i].IP;
                    ip = deviceIp.Remove(deviceIp.LastIndexOf(".")) + ".255";
                    break;
                }
            }

            return ip;

        }

        public void TakePicByUDP()
        {
            string ip = getDeviceIP();

            Trace.TraceInformation("{0} Capture All...{1}", DateTime.Now, ip);

            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The datagram goes to port 41234 at the subnet broadcast address.
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(ip), 41234);
            // Without this option the socket may not send to a broadcast address.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            string data = "你好,TEST SEND!";
            byte[] buff = System.Text.Encoding.UTF8.GetBytes(data);

            try
            {
                sock.SendTo(buff, endPoint);
            }
            finally
            {
                // The socket is closed even when SendTo throws, and the exception still reaches
                // the caller.
                sock.Close();
            }
        }

        public void SaveManualList()
        {
            string txt = "";
            foreach (Device dev in manualList)
            {
                // Two devices give "{'ip':'a','ssid':'b'},{'ip':'c','ssid':'d'}," and the trailing
                // comma is cut off below.
                txt = txt + "{'ip':'" + dev.IP + "','ssid':'" + dev.SSID + "'},";
            }

            // An empty manualList writes an empty file, which LoadManualList reads as nothing
            // saved.
            if (txt != "")
            {
                txt = "[" + txt.Remove(txt.Length - 1) + "]";
            }

            string listPath = GetManualListPath();

            try
            {
                File.WriteAllText(listPath, txt);
                Trace.TraceInformation("{0} save manuallist... {1} {2}", DateTime.Now, listPath, txt);
            }
            catch(Exception e)
            {
                // A failed write is only logged, so the caller carries on with the old file
                // contents.
                Trace.TraceError("{0} save error {1}", DateTime.Now, e.Message);

            }

        }

        //	检测列表是否已有该设备
        //	如没有则添加设备到deviceList，并执行Connect操作
        //	如相同则 检查IP是否已经改变，重新执行Connect操作
        private bool CheckDevice(Device dev)
        {
            // Unlike AddDevice, the match here is by SSID, and a device added here is not saved to
            // list.json.
            foreach (Device localDev in deviceList)
            {
                if (localDev.SSID == dev.SSID)
                {
                    //IP地址已改变
                    if (localDev.IP != dev.IP)
                    {
                        Trace.TraceInformation("check device -- ip changed");
                        // The existing object is reconnected at the new address, and the incoming
                        // dev is dropped.
                        localDev.Connect(dev.IP);
                    }
                    return true;
                }
            }
            //	设备不存在
            deviceList.Add(dev);
            Trace.TraceInformation("check device -- new device");
            dev.Connect(dev.IP);

            return false;
        }

        //	设置所有连接设备的属性值
        public void SetAllBrowseMode(string Status)
        {
            // Every device in deviceList gets the same status; Connected is not checked here.
            foreach (Device dev in deviceList)
            {
                dev.SetBrowseMode(Status);
            }
        }

        public void SetAllWiFi(string Status)
        {
            foreach (Device dev in deviceList)
            {
                dev.SetWiFi(Status);
            }
        }

        public JObject GetCameraParam()
        {
            // Only the first connected device with a camera is queried, and its answer stands for
            // all.
            foreach (Device dev in deviceList)
            {
                if (dev.Camera != "" && dev.Connected)
                {
                    InteractionAPIs.ApiResult ret = new InteractionAPIs.ApiResult();
                    InteractionAPIs.GetSubConfigSync(dev.BaseUrl, dev.AccessPwd, ret);
                    if (!ret.Success)
                    {
                        // A failed query shows a message and gives null; null also comes back when
                        // no device qualifies.
                        MessageBox.Show(LanguageManage.GetDefines("MainForm_OpenCameraParam_Error"));
                        return null;
                    }
                    return ret.Object;
                }
            }
            return null;
        }
    }
}
