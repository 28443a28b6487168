/*
 * Drives the main window by owning a DeviceList with every known camera and mirroring at most
 * seven of them into DeviceCollection for binding. Commands either act on all devices through that
 * list or open dialogs by sending MVVM Light messages keyed by window name. The constructor wires
 * the commands, loads and publishes the device list, hands loaded software settings to the
 * settings view model and starts a background loop that polls the devices every 20 seconds. IP
 * scans report back through OnDiscover, which rebuilds the bound collection on the UI thread and
 * refreshes the count text.
 */
namespace QuadaVel.Matrix.ViewModel
{
    using QuadaVel.Matrix.Model;
    using Class;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Threading;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Text.RegularExpressions;
    using System;

    /// <summary>
    /// 主窗口的视图模型类
    /// </summary>
    public class MainViewModel : ViewModelBase, IDisposable
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public MainViewModel()
        {
            ScanIpCmd = new RelayCommand(ScanIp_Execute);
            AddIpCmd = new RelayCommand(AddIp_Execute);
            CaptureCmd = new RelayCommand(Capture_Execute);
            CameraParamCmd = new RelayCommand(CameraParam_Execute);
            SettingsCmd = new RelayCommand(Settings_Execute);
            StartReceiveCmd = new RelayCommand(StartReceive_Execute);
            DeviceAccessPwdCmd = new RelayCommand(DeviceAccessPwd_Execute);
            TransmitSettingCmd = new RelayCommand(TransmitSetting_Execute);
            OrderIdCmd = new RelayCommand(OrderId_Execute);
            RestartAllPhotoNoCmd = new RelayCommand(RestartAllPhotoNo_Execute);
            RestartAllServiceCmd = new RelayCommand(RestartAllService_Execute);
            DelDeviceCmd = new RelayCommand(DelDevice_Execute);

            // 初始化消息派发方式
            DispatcherHelper.Initialize();  

            // The dispatcher must be initialized and the list loaded before the OnDiscover call
            // below, which marshals onto DispatcherHelper.UIDispatcher and copies from devList.
            devList.LoadManualList();
            // The field starts false, so this goes through the setter and sends browse mode
            // "false" to every device.
            MonitorStatus = true;
            // Called directly with null arguments to fill DeviceCollection from the loaded list;
            // after a scan the same method is reached through devList.OnDiscover.
            OnDiscover(null, null);

            // 获取软件设置，传送给视图模型
            SettingsModel settings = new SettingsModel();
            // A fresh model is filled and assigned, replacing the model the settings view model
            // loaded in its own constructor.
            RegistryManage.LoadSoftwareSettings(settings);
            ViewModelLocator.Settings.Settings = settings;

            //启动定时获取设备信息程序
            Thread wakeUpThread = new Thread(wakeUpThreadFun);
            // A background thread, so the endless polling loop does not keep the process alive
            // once the foreground threads end.
            wakeUpThread.IsBackground = true;
            wakeUpThread.Start();
        }

        #endregion


        #region 字段

        private QuadaVel.Matrix.Model.Device quadaVelDeviceSelected;           // 视图当前选择的设备
        private DeviceList devList = new DeviceList();                   // 设备列表类，存储所有设备
        /// <summary>
        /// Holds at most seven devices even when devList holds more: OnDiscover stops copying at
        /// index 7 and AddIp withholds an eighth.
        /// </summary>
        private ObservableCollection<Model.Device> deviceCollection = new ObservableCollection<Model.Device>();    // 供视图绑定的设备集合
        private bool monitorStatus;   // 监控状态
        private EnumAllWifiStatus wifiStatus;       // 所有摄影机WiFi状态
        private Visibility scanMsgVisible = Visibility.Collapsed;      // 扫描提示可见性
        private string scanMsgTips = LanguageManage.GetDefines("MainWindow_ScanTipsContent_Scan");     // 扫描提示内容
        private string msgDeviceCount = "";           // 设备统计消息
        private EnumImageFormat imageFormat = EnumImageFormat.Both;      // 图像格式类型

        #endregion


        #region 属性

        /// <summary>
        /// 供UI绑定显示的设备集合
        /// </summary>
        public ObservableCollection<Model.Device> DeviceCollection
        {
            get { return deviceCollection; }
        }

        /// <summary>
        /// 当前选择的摄影机设备
        /// </summary>
        public QuadaVel.Matrix.Model.Device QuadaVelDeviceSelected
        {
            get { return quadaVelDeviceSelected; }
            set
            {
                if (quadaVelDeviceSelected != value)
                {
                    quadaVelDeviceSelected = value;

                    RaisePropertyChanged("QuadaVelDeviceSelected");
                }
            }
        }

        /// <summary>
        /// 扫描中提示可见性
        /// </summary>
        public Visibility ScanMsgVisible
        {
            get { return scanMsgVisible; }
            set
            {
                if (scanMsgVisible != value)
                {
                    scanMsgVisible = value;

                    RaisePropertyChanged("ScanMsgVisible");
                }
            }
        }

        /// <summary>
        /// 扫描提示内容
        /// </summary>
        public string ScanMsgTips
        {
            get { return scanMsgTips; }
            set
            {
                if (scanMsgTips != value)
                {
                    scanMsgTips = value;

                    RaisePropertyChanged("ScanMsgTips");
                }
            }
        }

        /// <summary>
        /// 设备统计消息
        /// </summary>
        public string MsgDeviceCount
        {
            get { return msgDeviceCount; }
            set
            {
                // The stored text is a localized sentence, so its first run of digits is compared
                // with the new count string. For example, stored text for 3 devices yields "3",
                // and setting "3" again changes nothing. Empty text yields "", so "0" after a
                // cleared text still updates.
                if (Regex.Match(msgDeviceCount, @"\d+").Value != value)
                {
                    // "0" or "" clears the text and "1" uses the single-device string. Any other
                    // count fills the plural format, e.g. "5" becomes that string with 5 in its
                    // placeholder.
                    msgDeviceCount = (value == "0" || value == "" ? "" : (
                        value == "1" ? LanguageManage.GetDefines("MainWindow_StatusBarLabel_DeviceNo") 
                                    : string.Format(LanguageManage.GetDefines("MainWindow_StatusBarLabel_DeviceNos"), value)));

                    // Seven is the display cap, so reaching it appends the max-device hint to the
                    // count text.
                    if (value == "7")
                        msgDeviceCount += " " + LanguageManage.GetDefines("MainWindow_StatusBarLabel_MaxDeviceTips");

                    RaisePropertyChanged("MsgDeviceCount");
                }
            }
        }

        /// <summary>
        /// 监控状态
        /// </summary>
        public bool MonitorStatus
        {
            get { return monitorStatus; }
            set
            {
                if (monitorStatus != value)
                {
                    monitorStatus = value;

                    // Browse mode is the inverse of monitoring: turning monitoring on sends
                    // "false" to every device, and turning it off sends "true".
                    devList.SetAllBrowseMode((!value).ToString().ToLower());
                }
            }
        }

        /// <summary>
        /// 图像格式类型
        /// </summary>
        public EnumImageFormat ImageFormat
        {
            get { return imageFormat; }
            set
            {
                if (imageFormat != value)
                {
                    imageFormat = value;
                    // Only the selected device receives the lowercased enum name, such as
                    // "onlyjpg"; with no selection only the property changes.
                    if (quadaVelDeviceSelected != null)
                        quadaVelDeviceSelected.TransmitOption = value.ToString().ToLower();

                    RaisePropertyChanged("ImageFormat");
                }
            }
        }

        /// <summary>
        /// 所有摄影机的WiFi状态
        /// </summary>
        public EnumAllWifiStatus WifiStatus
        {
            get { return wifiStatus; }
            set
            {
                if (wifiStatus != value)
                {
                    wifiStatus = value;
                    // Sent as "on" or "off" to every device in devList, including those beyond the
                    // seven shown.
                    devList.SetAllWiFi(value.ToString().ToLower());
                    RaisePropertyChanged("WifiStatus");
                }
            }
        }

        #endregion


        #region 命令 & 命令方法

        /// <summary>
        /// IP扫描命令
        /// </summary>
        public ICommand ScanIpCmd
        {
            get;
            set;
        }
        /// <summary>
        /// IP扫描命令方法
        /// </summary>
        private void ScanIp_Execute()
        {
            // The payload is null because the token alone tells the registered listener which
            // window to open.
            Messenger.Default.Send<object>(null, "IPRangeWindowView");
        }

        /// <summary>
        /// 添加IP命令
        /// </summary>
        public ICommand AddIpCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 添加IP命令方法
        /// </summary>
        private void AddIp_Execute()
        {
            Messenger.Default.Send<object>(null, "IPWindowView");
        }

        /// <summary>
        /// 远程拍摄命令
        /// </summary>
        public ICommand CaptureCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 远程拍摄命令方法
        /// </summary>
        private void Capture_Execute()
        {
            // Acts on the whole device list and does not need a selected device.
            devList.TakePicByUDP();
        }

        /// <summary>
        /// 摄影机参数命令
        /// </summary>
        public ICommand CameraParamCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 摄影机参数命令方法
        /// </summary>
        private void CameraParam_Execute()
        {
            // Parameters are put into the parameter view model before the window message, so the
            // window opens with current values.
            ViewModelLocator.CameraParam.Params = devList.GetCameraParam();

            Messenger.Default.Send<object>(null, "CameraParamWindowView");
        }

        /// <summary>
        /// 设置命令
        /// </summary>
        public ICommand SettingsCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 设置命令方法
        /// </summary>
        private void Settings_Execute()
        {
            Messenger.Default.Send<object>(null, "SettingsWindowView");
        }

        /// <summary>
        /// 启动接收命令
        /// </summary>
        public ICommand StartReceiveCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 启动接收命令方法
        /// </summary>
        private void StartReceive_Execute()
        {
            if (QuadaVelDeviceSelected != null)
                QuadaVelDeviceSelected.StartTether();
        }

        /// <summary>
        /// 设备访问密码命令
        /// </summary>
        public ICommand DeviceAccessPwdCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 设备访问密码命令方法
        /// </summary>
        private void DeviceAccessPwd_Execute()
        {
            // The password window opens only with a selection because SetAccessPwd writes to the
            // selected device.
            if (QuadaVelDeviceSelected != null)
                Messenger.Default.Send<object>(null, "AccessPwdWindowView");
        }
        /// <summary>
        /// 设置访问密码
        /// </summary>
        /// <param name="pwd">访问密码</param>
        public void SetAccessPwd(string pwd)
        {
            // With no selection the call does nothing. Otherwise the password is stored on the
            // selected device, which is then saved through RegistryManage.
            if (QuadaVelDeviceSelected != null)
            {
                QuadaVelDeviceSelected.AccessPwd = pwd;
                RegistryManage.SaveDeviceSettings(quadaVelDeviceSelected);
            }
        }

        /// <summary>
        /// 传送设置命令
        /// </summary>
        public ICommand TransmitSettingCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 传送设置命令方法
        /// </summary>
        private void TransmitSetting_Execute()
        {
            // Unlike the null-payload window messages, this one carries the selected device so the
            // window works on that device.
            if (QuadaVelDeviceSelected != null)
                Messenger.Default.Send<QuadaVel.Matrix.Model.Device>(QuadaVelDeviceSelected, "DownloadFolderWindowView");
        }

        /// <summary>
        /// 订单设置命令
        /// </summary>
        public ICommand OrderIdCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 订单设置命令方法
        /// </summary>
        private void OrderId_Execute()
        {
            // Carries the selected device as its payload, as the transmit-setting message does;
            // with no selection nothing is sent.
            if (quadaVelDeviceSelected != null)
                Messenger.Default.Send<Model.Device>(quadaVelDeviceSelected, "OrderIdWindowView");
        }

        /// <summary>
        /// 所有摄影机重置图像编号命令
        /// </summary>
        public ICommand RestartAllPhotoNoCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 所有摄影机重置图像编号命令方法
        /// </summary>
        private void RestartAllPhotoNo_Execute()
        {
            // Starts at 1 and is raised to the highest PhotoNo in the list. Devices with 3, 8 and
            // 5 give 8, and each is then set to 9.
            int photoNo = 1;

            foreach (Model.Device device in devList.deviceList)
            {
                if (device.PhotoNo > photoNo)
                    photoNo = device.PhotoNo;
            }

            // Every device gets the same number and is saved; with an empty list nothing is saved
            // but the message still shows.
            foreach (Model.Device device in devList.deviceList)
            {
                device.PhotoNo = photoNo + 1;
                RegistryManage.SaveDeviceSettings(device);
            }

            MessageBox.Show(LanguageManage.GetDefines("MessageBox_Content_RestartAllPhotoNo"), "QuadaVel", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// 所有摄影机重置服务命令
        /// </summary>
        public ICommand RestartAllServiceCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 所有摄影机重置服务命令方法
        /// </summary>
        private void RestartAllService_Execute()
        {
            // Each device restarts on its own new thread, so the UI does not wait for any restart;
            // the threads are not joined.
            if (MessageBox.Show(LanguageManage.GetDefines("MessageBox_Content_RestartAllService"), "QuadaVel", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                foreach (Model.Device device in devList.deviceList)
                {
                    Thread thRestartSvc = new Thread(device.Restart);
                    thRestartSvc.Start();
                }
            }
        }

        /// <summary>
        /// 删除设备命令
        /// </summary>
        public ICommand DelDeviceCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 删除设备命令方法
        /// </summary>
        private void DelDevice_Execute()
        {
            if (MessageBox.Show(LanguageManage.GetDefines("MessageBox_Content_DeleteDevice"), "QuadaVel", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                // The confirmation appears even with no selection. With a selection the device
                // leaves both devList and the bound collection, and the count text is refreshed.
                if (quadaVelDeviceSelected != null)
                {
                    devList.RemoveDevice(quadaVelDeviceSelected);
                    // Removal is by reference; a device past the seven shown is not in this
                    // collection, so nothing is removed here.
                    DeviceCollection.Remove(quadaVelDeviceSelected);
                    MsgDeviceCount = deviceCollection.Count.ToString();
                }
            }
        }

        #endregion


        #region 功能方法

        /// <summary>
        /// 析构函数
        /// </summary>
        ~MainViewModel()
        {
            // Runs when the garbage collector finalizes this object, saving the device list at
            // that point.
            devList.SaveManualList();
        }

        /// <summary>
        ///显示摄影机的信息
        /// </summary>
        void wakeUpThreadFun()
        {
            // Polls forever on the background thread started in the constructor. Each pass
            // socket-tests every device and fetches info only for connected devices with a
            // non-empty IP. An exception ends the current pass but not the loop.
            while (true)
            {
                if (devList != null && devList.deviceList != null && devList.deviceList.Count > 0)
                {
                    try
                    {
                        foreach (Model.Device device in devList.deviceList)
                        {
                            device.SocketTest();

                            if ("" != device.IP && device.Connected)
                            {
                                InteractionAPIs.ApiResult resultObj = new InteractionAPIs.ApiResult();
                                InteractionAPIs.GetInfoSync(device.BaseUrl, device.AccessPwd, resultObj);

                                if (resultObj.Success && resultObj.Object["used"] != null)
                                {
                                    // The "used" value is a fraction turned into a truncated
                                    // percentage: 0.456 gives 45 and Memory "45%", while 0 gives
                                    // an empty string.
                                    int used = (int)(double.Parse(resultObj.Object["used"] + "") * 100);
                                    device.Memory = used == 0 ? "" : used + "%";
                                    Trace.TraceInformation("{0} {1} used memory {2}", DateTime.Now, device.SSID, device.Memory);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("{0} getInfoThreadFun error {1} {2}", DateTime.Now, ex.Message, ex.StackTrace);
                    }
                }

                // The wait also follows empty passes, so a newly added device is first polled
                // within 20 seconds.
                Thread.Sleep(20000);
            }
        }

        /// <summary>
        ///  发现事件回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnDiscover(object sender, EventArgs args)
        {
            Trace.TraceInformation("{0} on discover", DateTime.Now);

            // The bound collection is rebuilt through the UI dispatcher. Invoke waits for it to
            // finish, so the count read below sees the new contents.
            DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
            {
                DeviceCollection.Clear();

                for (int i = 0; i < devList.deviceList.Count; i++)
                {
                    // Only the first seven devices in devList are shown; the rest stay in the list
                    // unshown.
                    if (i >= 7)
                        break;
                    DeviceCollection.Add(devList.deviceList[i]);
                }
            }));

            MsgDeviceCount = deviceCollection.Count.ToString();
            ScanMsgVisible = Visibility.Collapsed;
        }

        /// <summary>
        /// IP范围扫描
        /// </summary>
        /// <param name="ipRange">IP范围</param>
        public void ScanIp(string ipRange)
        {
            // The scanning hint shown here is hidden again by OnDiscover.
            ScanMsgVisible = Visibility.Visible;

            devList.IPScan(ipRange);

            // Assigned only when no handler is set, so repeated scans keep a single handler.
            if (devList.OnDiscover == null)
                devList.OnDiscover = OnDiscover;
        }

        /// <summary>
        /// 添加IP地址
        /// </summary>
        /// <param name="ip">IP地址</param>
        public void AddIp(string ip)
        {
            // A null result leaves the collection and the count untouched.
            Model.Device dev = devList.AddDevice(ip, "QuadaVel");
            if (dev != null)
            {
                // The device is already in devList at this point. At the cap of seven it is only
                // withheld from the bound collection, and the max-device hint is shown.
                if (DeviceCollection.Count < 7)
                {
                    DeviceCollection.Add(dev);
                    MsgDeviceCount = deviceCollection.Count.ToString();
                }
                else
                    MessageBox.Show(LanguageManage.GetDefines("MainWindow_StatusBarLabel_MaxDeviceTips"), "QuadaVel", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// 重置所有摄影机信息
        /// </summary>
        public void ResetAll()
        {
            // Unlike RestartAllPhotoNo this sets every device back to 1 and saves it without a
            // message; the settings view model shows its own.
            foreach (Model.Device device in devList.deviceList)
            {
                device.PhotoNo = 1;
                RegistryManage.SaveDeviceSettings(device);
            }
        }

        #endregion

        public void Dispose()
        {
            
        }


        #region 内嵌类

        /// <summary>
        /// The lowercased names "on" and "off" are what WifiStatus sends to every device.
        /// </summary>
        public enum EnumAllWifiStatus
        {
            On,
            Off
        }

        /// <summary>
        /// The lowercased names, such as "onlyraw", are the transmit option strings ImageFormat
        /// gives the selected device.
        /// </summary>
        public enum EnumImageFormat
        {
            OnlyJpg,
            OnlyRaw,
            Both
        }

        #endregion
    }
}
