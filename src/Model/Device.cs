/*
 * Represents one networked tether device as a bindable view model, and keeps a Socket.IO
 * connection to it on port 8080. Connect builds the socket and registers its handlers. On connect
 * it queries the camera, timer state and network over synchronous HTTP calls, and may start a
 * catch-up download of new images. Each file_added event downloads the named file to a path built
 * by getFilePath, subject to the auto-transmit setting and the format filter in
 * CheckFormatMatched. DownloadList and lastPhoto are shared by the socket handler and the catch-up
 * task so a path is not fetched twice. StartTether or Connect must run before any device events
 * arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using System.Windows;
using System.Threading;
using Quobject.SocketIoClientDotNet;
using Quobject.SocketIoClientDotNet.Client;
using QuadaVel.Matrix.Class;
using QuadaVel.Matrix.ViewModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;


namespace QuadaVel.Matrix.Model
{
    public class Device : ViewModelBase, IDisposable
    {
        string ssid;
        string status;
        string camera;
        string progress;
        /// <summary>
        /// Starts as localized button text from LanguageManage rather than as a count.
        /// </summary>
        string downloadCount = LanguageManage.GetDefines("ButtonContent_Open");
        string ip;
        string connection;
        string memory;
        int deviceNo = 1;
        int photoNo = 1;
        public EventHandler OnChanged;
        public EventHandler OnDownload;
        public EventHandler OnTakePic;
        /// <summary>
        /// Files are saved under the current user's desktop until RecivingPath is given a non-blank
        /// value.
        /// </summary>
        string recivingPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
        /// <summary>
        /// getFilePath reads "no", "only_custom", "only_date", "date_name" and "date_subfolder";
        /// "", null and "no" mean no subfolder, and any other value makes getFilePath return null.
        /// </summary>
        string subFolderOption = "no";
        string subFolderName = "";
        /// <summary>
        /// Path of the most recent file_added event; an event repeating this exact path is dropped.
        /// </summary>
        string lastPhoto;
        Socket socket;
        /// <summary>
        /// Catch-up download task created by OnGetNewImages; the file_added handler waits on it
        /// before doing anything else.
        /// </summary>
        Task newImagesTask;
        /// <summary>
        /// Sent with every HTTP call to the device, and appended to the launcher arguments when
        /// non-empty.
        /// </summary>
        public string AccessPwd = "";
        /// <summary>
        /// CheckFormatMatched reads "onlyjpg" and "onlyraw"; "both" or any other value lets every
        /// file through.
        /// </summary>
        public string TransmitOption = "both";

        /// <summary>
        /// Each value field is read by its matching Set method, and each Success flag holds the
        /// outcome of the most recent call to that method.
        /// </summary>
        public string shutter;
        public bool shutterSuccess;
        public string aperture;
        public bool apertureSuccess;
        public string iso;
        public bool isoSuccess;
        public string imageFormat;
        public bool imageFormatSuccess;
        public string whiteBlance;
        public bool whiteBlanceSuccess;
        public string takePicStatus = "";

        /// <summary>
        /// Every property below raises PropertyChanged only when the value actually differs, so
        /// assigning an equal value does not refresh bound UI.
        /// </summary>
        public string SSID
        {
            get { return ssid; }
            set
            {
                if (ssid != value)
                {
                    ssid = value;
                    RaisePropertyChanged(() => SSID);
                }
            }
        }
        public string Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    RaisePropertyChanged(() => Status);
                }
            }
        }
        /// <summary>
        /// Set to "" on disconnect or when the model lookup fails, and to localized text on
        /// camera_remove.
        /// </summary>
        public string Camera
        {
            get { return camera; }
            set
            {
                if (camera != value)
                {
                    camera = value;
                    RaisePropertyChanged(() => Camera);
                }
            }
        }
        public string Progress
        {
            get { return progress; }
            set
            {
                if (progress != value)
                {
                    progress = value;
                    RaisePropertyChanged(() => Progress);
                }
            }
        }
        public string DownloadCount
        {
            get { return downloadCount; }
            set
            {
                if (downloadCount != value)
                {
                    downloadCount = value;
                    RaisePropertyChanged(() => DownloadCount);
                }
            }
        }
        public string IP
        {
            get { return ip; }
            set
            {
                if (ip != value)
                {
                    ip = value;
                    RaisePropertyChanged(() => IP);
                }
            }
        }
        public string ConnectionStatus
        {
            get { return connection; }
            set
            {
                if (connection != value)
                {
                    connection = value;
                    RaisePropertyChanged(() => ConnectionStatus);
                }
            }
        }
        public int DeviceNo
        {
            get { return deviceNo; }
            set
            {
                if (deviceNo != value)
                {
                    deviceNo = value;
                    RaisePropertyChanged(() => DeviceNo);
                }
            }
        }
        public int PhotoNo
        {
            get { return photoNo; }
            set
            {
                if (photoNo != value)
                {
                    photoNo = value;
                    RaisePropertyChanged(() => PhotoNo);
                }
            }
        }
        public string Memory
        {
            get { return memory; }
            set
            {
                if (memory != value)
                {
                    memory = value;
                    RaisePropertyChanged(() => Memory);
                }
            }
        }
        /// <summary>
        /// Opens RecivingPath in the shell only when that directory exists; otherwise the command
        /// does nothing.
        /// </summary>
        public ICommand OpenDownloadFolderCommond { get; set; }
        private void OpenDownloadFolder_Execute()
        {
            if (Directory.Exists(RecivingPath))
            {
                Process.Start(RecivingPath);
            }
        }
        public ICommand OpenAppCommond { get; set; }
        /// <summary>
        /// Looks for the launcher under Program Files, then under Program Files (x86), then asks
        /// the user to pick a file; cancelling the dialog returns without launching anything.
        /// </summary>
        private void OpenApp_Execute()
        {
            string appPath = null;
            if (appPath == null)
            {
                appPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "QuadaVel", "QuadaVel.exe");
                if (!File.Exists(appPath))
                {
                    appPath = null;
                }
            }
            if (appPath == null)
            {
                appPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "QuadaVel", "QuadaVel.exe");
                if (!File.Exists(appPath))
                {
                    appPath = null;
                }
            }
            if (appPath == null)
            {
                OpenFileDialog dialog = new OpenFileDialog();
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    appPath = dialog.FileName;
                }
                else
                {
                    return;
                }
            }

            try
            {
                string args = RecivingPath.Replace(" ", "%20") + " " + IP + " true";
                if (AccessPwd != null && AccessPwd != "")
                {
                    args = args + " " + AccessPwd;
                }

                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo startinfo = new System.Diagnostics.ProcessStartInfo(appPath, args);
                proc.StartInfo = startinfo;
                proc.Start();
            }
            catch (Exception)
            {
            }
        }
        public ICommand RestartServiceCommond { get; set; }
        private void RestartService_Execute()
        {
            // The confirmation text includes SSID; any answer other than Yes cancels the restart.
            if (System.Windows.MessageBox.Show(string.Format(LanguageManage.GetDefines("MessageBox_Content_RestartService"), SSID), "QuadaVel", MessageBoxButton.YesNo, MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }

            // Restart makes a synchronous HTTP call, so it runs on its own thread to keep the UI
            // thread responsive.
            Thread t = new Thread(Restart);
            t.Start();
        }

        public string RecivingPath
        {
            get { return recivingPath; }
            set
            {
                // Null, empty and whitespace-only values are ignored, so the path keeps its
                // previous value.
                if (recivingPath != value && !string.IsNullOrWhiteSpace(value))
                {
                    recivingPath = value;
                    RaisePropertyChanged(() => RecivingPath);
                }
            }
        }
        public string SubFolderOption
        {
            get { return subFolderOption; }
            set
            {
                // Null is ignored, but "" is accepted, and getFilePath treats "" the same as "no".
                if (subFolderOption != value && value != null)
                {
                    subFolderOption = value;
                    RaisePropertyChanged(() => SubFolderOption);
                }
            }
        }
        public string SubFolderName
        {
            get { return subFolderName; }
            set
            {
                if (subFolderName != value)
                {
                    subFolderName = value;
                    RaisePropertyChanged(() => SubFolderName);
                }
            }
        }
        public string BaseUrl
        {
            get
            {
                return "http://" + IP;
            }
        }
        /// <summary>
        /// Compares against localized text, so this is true only when the connect handler set
        /// ConnectionStatus using the current language strings.
        /// </summary>
        public bool Connected
        {
            get
            {
                return ConnectionStatus == LanguageManage.GetDefines("TableMsg_ConnectionState_Connect");
            }
        }
        /// <summary>
        /// Reads the global settings on every access, so a change in AutoTransmit applies from the
        /// next event.
        /// </summary>
        bool NeedDownload
        {
            get
            {
                return ViewModelLocator.Settings.Settings.AutoTransmit;
            }
        }
        /// <summary>
        /// Measured in seconds; the file_added handler multiplies it by 1000 for Thread.Sleep.
        /// </summary>
        int DownloadSleepTime
        {
            get
            {
                return ViewModelLocator.Settings.Settings.DownloadDelay;
            }
        }
        /// <summary>
        /// Static, so its 20 slots are shared by every Device instance.
        /// </summary>
        static public Semaphore semaphoreSocket = new Semaphore(20, 20);
        /// <summary>
        /// Holds each path, as sent by the device, that has been handed to a download. Entries are
        /// removed only when the catch-up task hits an exception for that path.
        /// </summary>
        List<string> DownloadList = new List<string>();
        /// <summary>
        /// Starts at construction time, so a file event within 3 s of construction is also held
        /// back by the wait in the file_added handler.
        /// </summary>
        DateTime lastCameraAdd = DateTime.Now;

        /// <summary>
        /// Only wires the three UI commands; no connection is opened until StartTether or Connect
        /// is called.
        /// </summary>
        public Device()
        {
            OpenDownloadFolderCommond = new RelayCommand(OpenDownloadFolder_Execute);
            OpenAppCommond = new RelayCommand(OpenApp_Execute);
            RestartServiceCommond = new RelayCommand(RestartService_Execute);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Device()
        {
            Dispose();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            System.Diagnostics.Trace.TraceInformation("{0} {1} {2} dispose", DateTime.Now, ip, ssid);
            // Closing the socket also ends its reconnection attempts.
            socket?.Close();
        }

        /// <summary>
        /// getfilepath
        /// </summary>
        string getFilePath(string imageName)
        {
            // Builds the destination under RecivingPath from subFolderOption, creating folders as
            // needed. E.g. with "date_subfolder", subFolderName "Job" and image "A.JPG", the
            // result is RecivingPath\<yyyy-MM-dd>\Job\A.JPG. The date is taken at call time, so
            // files received either side of midnight land in different folders.
            string destName = null;
            // No folder is created in this branch; the file sits directly in RecivingPath.
            if (subFolderOption == null || subFolderOption == "" || subFolderOption == "no")
            {
                destName = RecivingPath + System.IO.Path.DirectorySeparatorChar + imageName;
            }
            else if (subFolderOption == "only_custom")
            {
                destName = RecivingPath + System.IO.Path.DirectorySeparatorChar + subFolderName;
                if (!Directory.Exists(destName))
                {
                    Directory.CreateDirectory(destName);
                }
                destName = destName + System.IO.Path.DirectorySeparatorChar + imageName;
            }
            else if (subFolderOption == "only_date")
            {
                DateTime now = DateTime.Now;
                string date = now.ToString("yyyy-MM-dd");
                destName = RecivingPath + System.IO.Path.DirectorySeparatorChar + date;
                if (!Directory.Exists(destName))
                {
                    Directory.CreateDirectory(destName);
                }
                destName = destName + System.IO.Path.DirectorySeparatorChar + imageName;
            }
            else if (subFolderOption == "date_name")
            {
                DateTime now = DateTime.Now;
                string date = now.ToString("yyyy-MM-dd");
                // The folder name joins the date and subFolderName with a hyphen, e.g.
                // "<yyyy-MM-dd>-Job".
                destName = RecivingPath + System.IO.Path.DirectorySeparatorChar + date + "-" + subFolderName;
                if (!Directory.Exists(destName))
                {
                    Directory.CreateDirectory(destName);
                }
                destName = destName + System.IO.Path.DirectorySeparatorChar + imageName;
            }
            else if (subFolderOption == "date_subfolder")
            {
                DateTime now = DateTime.Now;
                string date = now.ToString("yyyy-MM-dd");
                destName = RecivingPath + System.IO.Path.DirectorySeparatorChar + date;
                if (!Directory.Exists(destName))
                {
                    Directory.CreateDirectory(destName);
                }
                destName = destName + System.IO.Path.DirectorySeparatorChar + subFolderName;
                if (!Directory.Exists(destName))
                {
                    Directory.CreateDirectory(destName);
                }
                destName = destName + System.IO.Path.DirectorySeparatorChar + imageName;
            }
            return destName;
        }
        /// <summary>
        /// Compares the extension case-insensitively. "onlyjpg" passes only .jpg and .jpeg;
        /// "onlyraw" passes everything else, including names with no extension. E.g. "B.TIF" is
        /// rejected under "onlyjpg" and accepted under "onlyraw".
        /// </summary>
        bool CheckFormatMatched(string destName)
        {
            string ext = System.IO.Path.GetExtension(destName);
            if (TransmitOption == "onlyjpg" && ext.ToUpper() != ".JPG" && ext.ToUpper() != ".JPEG")
            {
                return false;
            }
            else if (TransmitOption == "onlyraw")
            {
                if (ext.ToUpper() == ".JPG" || ext.ToUpper() == ".JPEG")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Does nothing before the first Connect; otherwise it sends a keep_connection event to the
        /// device.
        /// </summary>
        public void SocketTest()
        {
            if (socket == null)
            {
                return;
            }
            System.Diagnostics.Trace.TraceInformation("{0} {1} {2} sockettest", DateTime.Now, ip, SSID);
            socket.Emit("keep_connection");
        }
        /// <summary>
        /// Connects using the current IP property.
        /// </summary>
        public void StartTether()
        {
            Connect(IP);
        }

        /// <summary>
        /// The ip parameter hides the field, so the logs and socket URL here use the argument,
        /// while BaseUrl and the HTTP calls in the handlers use the IP property.
        /// </summary>
        public void Connect(String ip)
        {
            Trace.TraceInformation("{0} {1} {2} try to connect...", DateTime.Now, ip, ssid);
            Quobject.SocketIoClientDotNet.Client.IO.Options options = new Quobject.SocketIoClientDotNet.Client.IO.Options();
            // ForceNew gives each call its own manager. With Reconnection on and a 1000 ms delay,
            // the client retries by itself and raises EVENT_RECONNECTING for each attempt.
            options.ForceNew = true;
            options.Multiplex = true;

            options.AutoConnect = true;
            options.Reconnection = true;
            options.ReconnectionDelay = 1000;


            if (socket == null)
            {
                Trace.TraceInformation("{0} {1} {2} socket create...", DateTime.Now, ip, ssid);
                socket = IO.Socket(new Uri("http://" + ip + ":8080"), options);
            }
            else
            {
                // A socket whose manager is still opening is left as it is, and no handlers are
                // re-registered; any other existing socket is closed and replaced.
                if (socket.Io().ReadyState == Manager.ReadyStateEnum.OPENING)
                {
                    Trace.TraceInformation("{0} {1} {2} socket ReadyState is opening return", DateTime.Now, ip, ssid);
                    return;
                }
                Trace.TraceInformation("{0} {1} {2} socket already open. try to close and reopen...", DateTime.Now, ip, ssid);
                socket.Close();
                socket = IO.Socket(new Uri("http://" + ip + ":8080"), options);
            }

            // Handlers already attached for these events are cleared first, so each handler below
            // is registered only once.
            if (socket.HasListeners("file_added"))
            {
                Trace.TraceInformation("{0} {1} {2} socket file_added clear...", DateTime.Now, ip, ssid);
                socket.Listeners("file_added").Clear();
            }
            if (socket.HasListeners("file_removed"))
            {
                Trace.TraceInformation("{0} {1} {2} socket file_removed clear...", DateTime.Now, ip, ssid);
                socket.Listeners("file_removed").Clear();
            }
            if (socket.HasListeners("camera_add"))
            {
                Trace.TraceInformation("{0} {1} {2} socket camera_add clear...", DateTime.Now, ip, ssid);
                socket.Listeners("camera_add").Clear();
            }
            if (socket.HasListeners("camera_remove"))
            {
                Trace.TraceInformation("{0} {1} {2} socket camera_remove clear...", DateTime.Now, ip, ssid);
                socket.Listeners("camera_remove").Clear();
            }
            if (socket.HasListeners(Socket.EVENT_CONNECT))
            {
                Trace.TraceInformation("{0} {1} {2} socket EVENT_CONNECT clear...", DateTime.Now, ip, ssid);
                socket.Listeners(Socket.EVENT_CONNECT).Clear();
            }
            if (socket.HasListeners(Socket.EVENT_DISCONNECT))
            {
                Trace.TraceInformation("{0} {1} {2} socket EVENT_DISCONNECT clear...", DateTime.Now, ip, ssid);
                socket.Listeners(Socket.EVENT_DISCONNECT).Clear();
            }
            if (socket.HasListeners(Socket.EVENT_RECONNECT))
            {
                Trace.TraceInformation("{0} {1} {2} socket EVENT_RECONNECT clear...", DateTime.Now, ip, ssid);
                socket.Listeners(Socket.EVENT_RECONNECT).Clear();
            }

            // Status is set before the HTTP queries, and GetTetherTimerStatus may replace it with
            // the listening text. GetCamera must run before the model check because that check
            // reads Camera. The catch-up download runs only for models that CameraManage does not
            // exclude, and only when AutoDownload is set.
            socket.On(Socket.EVENT_CONNECT, () =>
            {
                Trace.TraceInformation("{0} {1} {2} socket EVENT_CONNECT", DateTime.Now, ip, ssid);
                Status = LanguageManage.GetDefines("TableMsg_Status_SocketConnected");  //连接已恢复
                ConnectionStatus = LanguageManage.GetDefines("TableMsg_ConnectionState_Connect");
                GetCamera();
                GetTetherTimerStatus();
                GetSSID();
                if (!CameraManage.IsSony(Camera) && ViewModelLocator.Settings.Settings.AutoDownload)
                {
                    CheckNewImages();
                }
            });
            // Camera is cleared to "", so the model is looked up again by GetCamera on the next
            // connect.
            socket.On(Socket.EVENT_DISCONNECT, () =>
            {
                Trace.TraceInformation("{0} {1} {2} socket EVENT_DISCONNECT", DateTime.Now, ip, ssid);
                ConnectionStatus = LanguageManage.GetDefines("TableMsg_ConnectionState_Disconnect");
                Status = LanguageManage.GetDefines("TableMsg_Status_SocketDisconnect");  //连接已断开
                Camera = "";
            });
            // The attempt count supplied by the client is appended to the localized reconnect
            // text.
            socket.On(Socket.EVENT_RECONNECTING, (attempts) =>
            {
                Trace.TraceInformation("{0} {1} {2} socket EVENT_RECONNECTING...{3}", DateTime.Now, ip, ssid, attempts);
                Status = LanguageManage.GetDefines("TableMsg_Status_SocketReconnect") + attempts;
                ConnectionStatus = LanguageManage.GetDefines("TableMsg_ConnectionState_Reconnect");
            });

            // Stamping lastCameraAdd holds back pending file_added downloads until 3 s have
            // passed, then the camera model is refreshed.
            socket.On("camera_add", () =>
            {
                Trace.TraceInformation("{0} {1} {2} socket camera_add", DateTime.Now, ip, ssid);
                lastCameraAdd = DateTime.Now;
                GetCamera();
            });
            socket.On("camera_remove", () =>
            {
                Trace.TraceInformation("{0} {1} {2} socket camera_remove", DateTime.Now, ip, ssid);
                Camera = LanguageManage.GetDefines("TableMsg_Camera_CameraDisconnect");
            });
            // Runs once per file announced by the device. It waits for catch-up, drops foo.jpg and
            // repeated paths, and checks auto-transmit and format. Then, for a path not already in
            // DownloadList, it delays, waits for the camera to settle, confirms the file still
            // exists, and starts the download. Any exception sets a failed status and is logged.
            socket.On("file_added", (filename) =>
            {
                try
                {
                    Trace.TraceInformation("{0} {1} {2} socket file_added...{3}", DateTime.Now, ip, ssid, filename);
                    string name = filename.ToString();
                    if (newImagesTask != null)
                    {
                        // Blocks until a running catch-up task finishes, so its DownloadList
                        // entries are in place before this path is checked against them.
                        newImagesTask.Wait();
                    }
                    string onlyName = System.IO.Path.GetFileName(name);
                    // A file named foo.jpg, in any letter case, is never downloaded.
                    if (onlyName.ToLower() == "foo.jpg")
                    {
                        return;
                    }
                    // Only an immediate repeat is caught here; an older path seen again is caught
                    // by the DownloadList check further down.
                    if (lastPhoto == name)
                    {
                        System.Diagnostics.Trace.TraceInformation("{0} {1} {2} lastPhoto {3} name {4} return", DateTime.Now, ip, ssid, lastPhoto, name);
                        return;
                    }
                    lastPhoto = name;

                    // The escaped form is used for the URL. DownloadList holds the path as sent, as
                    // the catch-up task keeps it. The unescaped path gives the local file name.
                    name = Uri.EscapeDataString(name);

                    // Built from the unescaped file name. Because getFilePath creates folders,
                    // they exist even when the checks below then return.
                    string destName = getFilePath(onlyName);
                    System.Diagnostics.Trace.TraceInformation("{0} {1} {2} destName {3}", DateTime.Now, ip, ssid, destName);
                    if (!NeedDownload)
                    {
                        System.Diagnostics.Trace.TraceInformation("{0} {1} {2} needdownload {3} {4} return", DateTime.Now, ip, ssid, NeedDownload, destName);
                        return;
                    }
                    if (!CheckFormatMatched(destName))
                    {
                        System.Diagnostics.Trace.TraceInformation("{0} {1} {2} not matched {3} {4} return", DateTime.Now, ip, ssid, TransmitOption, destName);
                        return;
                    }
                    if (!DownloadList.Contains(filename.ToString()))
                    {
                        Status = string.Format(LanguageManage.GetDefines("TableMsg_Status_Downloading"), onlyName);
                        // E.g. a DownloadDelay of 2 sleeps 2000 ms, with the downloading status
                        // already shown.
                        Thread.Sleep(DownloadSleepTime * 1000);

                        TimeSpan span = (DateTime.Now - lastCameraAdd);
                        // The span is measured before each sleep, so the wait overshoots: with
                        // camera_add 1.5 s earlier, the loop exits about 4.5 s after that event.
                        while (span.TotalSeconds < 3)
                        {
                            span = (DateTime.Now - lastCameraAdd);
                            Thread.Sleep(1000);
                        }
                        // A failed EXIF lookup is taken to mean the camera no longer has the file,
                        // and the download is skipped.
                        if (IsCameraDeletePhoto(filename.ToString()))
                        {
                            System.Diagnostics.Trace.TraceInformation("{0} {1} {2} Camera Delete {3} return", DateTime.Now, ip, ssid, filename);
                            return;
                        }

                        if (!System.IO.Directory.Exists(Path.GetDirectoryName(destName)))
                        {
                            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(destName));
                        }
                        // Given the escaped name for the URL; the result is reported through
                        // OnDownloadFinshed.
                        InteractionAPIs.HttpDownloadImage(BaseUrl, AccessPwd, name, destName, this, OnDownloadFinshed);
                        RegistryManage.SaveDeviceSettings(this);
                        // Recorded with the unescaped path, matching the form the catch-up task
                        // checks and stores.
                        DownloadList.Add(filename.ToString());
                    }

                }
                catch (Exception err)
                {
                    Status = LanguageManage.GetDefines("TableMsg_Status_DownloadFailed");
                    Trace.TraceError("{0} {1} {2} file_added error {3} {4}", DateTime.Now, ip, ssid, filename, err.Message);
                }
            });
        }

        /// <summary>
        /// Synchronous EXIF request. Any failure, including a network error, sets a photo-deleted
        /// status and returns true.
        /// </summary>
        bool IsCameraDeletePhoto(String name)
        {
            InteractionAPIs.ApiResult result = new InteractionAPIs.ApiResult();
            InteractionAPIs.GetExifSync(BaseUrl, AccessPwd, Uri.EscapeDataString(name), result);
            if (!result.Success)
            {
                Status = string.Format(LanguageManage.GetDefines("TableMsg_Status_PhotoDelete_DownloadFailed"), Path.GetFileName(name));
                Trace.TraceInformation("{0} {1} {2} get exif {3}", DateTime.Now, ip, ssid, Status);
                return true;
            }
            return false;
        }

        public void OnDownloadFinshed(InteractionAPIs.ApiEventArgs args)
        {
            // Unescapes args.Msg and keeps only the file name for the status text.
            string filename = System.IO.Path.GetFileName(Uri.UnescapeDataString(args.Msg));
            if (args.Success)
            {
                // Auto-print is triggered only for successful downloads, using the folder and file
                // name of the saved file.
                if (ViewModelLocator.Settings.Settings.AutoPrint)
                {
                    PrintManage.AutoPrint(Path.GetDirectoryName(args.FilePath), Path.GetFileName(args.FilePath));
                }
                Status = filename + LanguageManage.GetDefines("TableMsg_Status_DownloadFinished");  //传输完成
            }
            else
            {
                Status = filename + LanguageManage.GetDefines("TableMsg_Status_DownloadFailed");   //传输失败
            }
        }
        /// <summary>
        /// Fetches the device's list of new images asynchronously and hands it to OnGetNewImages.
        /// </summary>
        public void CheckNewImages()
        {
            InteractionAPIs.GetNewImagesListAsync(BaseUrl, AccessPwd, OnGetNewImages);
        }
        /// <summary>
        /// Returns with no action on a failed request, a null list, or AutoTransmit off. Otherwise
        /// it downloads every listed file that passes the format filter, is not already on disk,
        /// and is not already in DownloadList.
        /// </summary>
        public void OnGetNewImages(InteractionAPIs.ApiEventArgs args)
        {
            System.Diagnostics.Trace.TraceInformation("{0} {1} {2} on getnewimages {3}", DateTime.Now, ip, SSID, args.Array);
            if (!args.Success)
            {
                return;
            }
            if (args.Array == null)
            {
                return;
            }
            if (NeedDownload==false)
            {
                return;
            }

            // Stored before Start so that file_added handlers arriving meanwhile can wait on it.
            newImagesTask = new Task(() =>
            {
                foreach (var name in args.Array)
                {
                    string fname = (String)name;
                    try
                    {
                        string strname = (String)name;
                        string onlyName = System.IO.Path.GetFileName(strname);
                        strname = Uri.EscapeDataString(strname);
                        string destName = getFilePath(onlyName);
                        System.Diagnostics.Trace.TraceInformation("{0} {1} {2} newImagesTask destName {3}", DateTime.Now, ip, ssid, destName);
                        if (!CheckFormatMatched(destName))
                        {
                            continue;
                        }
                        // Unlike file_added, this path skips files already saved locally, and does
                        // no delay or EXIF check.
                        if (!System.IO.File.Exists(destName))
                        {
                            if (!DownloadList.Contains(fname))
                            {
                                InteractionAPIs.HttpDownloadImage(BaseUrl, AccessPwd, strname, destName, this, OnDownloadFinshed);
                                RegistryManage.SaveDeviceSettings(this);
                                DownloadList.Add(fname);
                            }
                            else
                            {
                                Trace.TraceInformation("{0} {1} {2} {3} is downloading", DateTime.Now, ip, ssid, fname);
                            }
                        }
                        else
                        {
                            System.Diagnostics.Trace.TraceInformation("{0} {1} {2} {3} exists, do not download", DateTime.Now, ip, ssid, destName);
                        }
                    }
                    catch (Exception err)
                    {
                        Status = LanguageManage.GetDefines("TableMsg_Status_DownloadFailed") + err.Message;
                        Trace.TraceError("{0} {1} {2} newImages error {3}", DateTime.Now, ip, ssid, err.Message);
                        // Removing the entry on failure lets a later catch-up pass or file_added
                        // event try the file again.
                        DownloadList.Remove(fname);
                    }
                }
            });
            newImagesTask.Start();
        }

        /// <summary>
        /// Posts the browse-mode state asynchronously; only success is logged, and a failure
        /// changes nothing.
        /// </summary>
        public void SetBrowseMode(string state)
        {
            InteractionAPIs.PostBrowsemodeAsync(BaseUrl, AccessPwd, state,
                (InteractionAPIs.ApiEventArgs args) =>
                {
                    if (args.Success)
                    {
                        Trace.TraceInformation("{0} {1} {2} browsemode {3} success", DateTime.Now, ip, ssid, state);
                    }
                }
                );
        }

        /// <summary>
        /// Synchronous; Camera becomes the reported model, or "" when the call fails or returns no
        /// model field.
        /// </summary>
        void GetCamera()
        {
            InteractionAPIs.ApiResult result = new InteractionAPIs.ApiResult();
            InteractionAPIs.GetCameraSync(BaseUrl, AccessPwd, result);
            if (result.Success && result.Object["model"] != null)
            {
                Camera = result.Object["model"].ToString();  //相机
            }
            else
            {
                Camera = "";
            }
        }

        void GetTetherTimerStatus()
        {
            InteractionAPIs.ApiResult result = new InteractionAPIs.ApiResult();
            InteractionAPIs.GetTetherTimerStatusSync(BaseUrl, AccessPwd, result);
            if (result.Success)
            {
                // Status changes only when the device reports "true" in any letter case; otherwise
                // it keeps the connected text.
                if (result.Object["status"] != null && result.Object["status"].ToString().ToLower() == "true")
                {
                    Status = LanguageManage.GetDefines("TableMsg_Status_SocketListening"); //监听中。  // "Listening"
                }
            }
        }
        void GetSSID()
        {
            InteractionAPIs.ApiResult result = new InteractionAPIs.ApiResult();
            InteractionAPIs.GetNetworkSync(BaseUrl, AccessPwd, result);
            if (result.Success)
            {
                // Loading runs only after SSID is assigned and before the save, so the save writes
                // back whatever the load applied plus the current values.
                if (result.Object["ssid"] != null)
                {
                    SSID = result.Object["ssid"].ToString();
                    RegistryManage.LoadDeviceSettings(this);
                    RegistryManage.SaveDeviceSettings(this);
                }
            }
        }
        /// <summary>
        /// Synchronous. Callers set shutter first and read shutterSuccess afterwards; the other Set
        /// methods follow the same pattern.
        /// </summary>
        public void SetShutter()
        {

            InteractionAPIs.ApiResult result = new InteractionAPIs.ApiResult();
            InteractionAPIs.PutSetConfigValueSync(BaseUrl, AccessPwd, "shutterspeed", shutter, result);
            if (result.Success)
            {
                shutterSuccess = true;
            }
            else
            {
                shutterSuccess = false;
            }
        }
        /// <summary>
        /// The caller supplies the config key, with aperture as the value.
        /// </summary>
        public void SetAperture(string tag)
        {
            InteractionAPIs.ApiResult result = new InteractionAPIs.ApiResult();
            InteractionAPIs.PutSetConfigValueSync(BaseUrl, AccessPwd, tag, aperture, result);
            if (result.Success)
            {
                apertureSuccess = true;
            }
            else
            {
                apertureSuccess = false;
            }
        }
        public void SetISO()
        {
            InteractionAPIs.ApiResult result = new InteractionAPIs.ApiResult();
            InteractionAPIs.PutSetConfigValueSync(BaseUrl, AccessPwd, "iso", iso, result);
            if (result.Success)
            {
                isoSuccess = true;
            }
            else
            {
                isoSuccess = false;
            }
        }
        /// <summary>
        /// The caller supplies the config key, with imageFormat as the value.
        /// </summary>
        public void SetImageFormat(string tag)
        {
            InteractionAPIs.ApiResult result = new InteractionAPIs.ApiResult();
            InteractionAPIs.PutSetConfigValueSync(BaseUrl, AccessPwd, tag, imageFormat, result);
            if (result.Success)
            {
                imageFormatSuccess = true;
            }
            else
            {
                imageFormatSuccess = false;
            }
        }
        public void SetWhiteBlance()
        {
            InteractionAPIs.ApiResult result = new InteractionAPIs.ApiResult();
            InteractionAPIs.PutSetConfigValueSync(BaseUrl, AccessPwd, "whitebalance", whiteBlance, result);
            if (result.Success)
            {
                whiteBlanceSuccess = true;
            }
            else
            {
                whiteBlanceSuccess = false;
            }
        }

        /// <summary>
        /// Asynchronous; the callback reports success or failure through Status.
        /// </summary>
        public void SetWiFi(String status)
        {
            InteractionAPIs.PostWifiAsync(BaseUrl, AccessPwd, status, (InteractionAPIs.ApiEventArgs args) =>
            {
                if (args.Success)
                {
                    Status = LanguageManage.GetDefines("TableMsg_Status_WifiSetSuccess");
                }
                else
                {
                    Status = LanguageManage.GetDefines("TableMsg_Status_WifiSetFailed");
                }
            });
        }

        /// <summary>
        /// Synchronous; Status is updated only on success, so a failed restart leaves the previous
        /// text in place.
        /// </summary>
        public void Restart()
        {
            InteractionAPIs.ApiResult result = new InteractionAPIs.ApiResult();
            InteractionAPIs.PostRestartServiceSync(BaseUrl, AccessPwd, result);
            if (result.Success)
            {
                Status = LanguageManage.GetDefines("TableMsg_Status_RestartService");
            }
        }

    }
}
