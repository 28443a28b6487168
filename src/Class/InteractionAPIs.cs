using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuadaVel.Matrix.Model;
using QuadaVel.Matrix.ViewModel;

namespace QuadaVel.Matrix.Class
{
    /// <summary>
    /// The device's HTTP service. Every call takes the device's base URL and its access password,
    /// which goes with each request when it is not empty. A failure of any kind (refused, timeout,
    /// error status, bad body) gives Success false and never throws to the caller.
    /// </summary>
    public static class InteractionAPIs
    {
        /// <summary>
        /// Bounds how many downloads run at once; RegistryManage replaces it when settings load or
        /// save.
        /// </summary>
        public static Semaphore semaphore = new Semaphore(10, 10);

        /// <summary>
        /// Milliseconds a request may take, so that an IP scan of 254 addresses ends.
        /// </summary>
        const int RequestTimeout = 5000;

        public class ApiResult
        {
            public bool Success;
            public JObject Object;
        }

        public class ApiEventArgs
        {
            public bool Success;
            public string Msg;
            public JArray Array;
            /// <summary>
            /// Where a download was saved, in its subfolder and under its new name.
            /// </summary>
            public string FilePath;
        }

        public delegate void ApiCallback(ApiEventArgs args);

        public static void GetInfoSync(string baseUrl, string pwd, ApiResult result)
        {
            Call("GET", baseUrl + "/info", pwd, null, result);
        }

        public static void GetInfoAsync(string baseUrl, string pwd, ApiCallback callback)
        {
            CallAsync("GET", baseUrl + "/info", pwd, callback);
        }

        public static void GetCameraSync(string baseUrl, string pwd, ApiResult result)
        {
            Call("GET", baseUrl + "/camera", pwd, null, result);
        }

        public static void GetNetworkSync(string baseUrl, string pwd, ApiResult result)
        {
            Call("GET", baseUrl + "/network", pwd, null, result);
        }

        public static void GetTetherTimerStatusSync(string baseUrl, string pwd, ApiResult result)
        {
            Call("GET", baseUrl + "/tethertimerstatus", pwd, null, result);
        }

        public static void GetSubConfigSync(string baseUrl, string pwd, ApiResult result)
        {
            Call("GET", baseUrl + "/subconfig", pwd, null, result);
        }

        public static void PutSetConfigValueSync(string baseUrl, string pwd, string name, string value, ApiResult result)
        {
            Call("PUT", baseUrl + "/setconfigvalue", pwd, new JObject { ["name"] = name, ["value"] = value }, result);
        }

        public static void GetExifSync(string baseUrl, string pwd, string escapedPath, ApiResult result)
        {
            Call("GET", baseUrl + "/exif/" + escapedPath, pwd, null, result);
        }

        public static void PostRestartServiceSync(string baseUrl, string pwd, ApiResult result)
        {
            Call("POST", baseUrl + "/restartservice", pwd, null, result);
        }

        public static void GetNewImagesListAsync(string baseUrl, string pwd, ApiCallback callback)
        {
            CallAsync("GET", baseUrl + "/newimages", pwd, callback);
        }

        public static void PostBrowsemodeAsync(string baseUrl, string pwd, string state, ApiCallback callback)
        {
            CallAsync("POST", baseUrl + "/browsemode/" + state, pwd, callback);
        }

        public static void PostWifiAsync(string baseUrl, string pwd, string status, ApiCallback callback)
        {
            CallAsync("POST", baseUrl + "/wifi/" + status, pwd, callback);
        }

        /// <summary>
        /// Picks the local name at once (with AutoRename: "{DeviceNo}_{PhotoNo}" and the photo's
        /// extension, in destName's folder, and the device's PhotoNo goes up by one), then downloads
        /// on a worker thread, applies the template that the settings ask for and calls back with
        /// Msg holding escapedPath. A failed download leaves no file at the local name.
        /// </summary>
        public static void HttpDownloadImage(string baseUrl, string pwd, string escapedPath, string destName, Device device, ApiCallback callback)
        {
            if (ViewModelLocator.Settings.Settings.AutoRename)
            {
                destName = Path.Combine(Path.GetDirectoryName(destName), device.DeviceNo + "_" + device.PhotoNo + Path.GetExtension(destName));
                device.PhotoNo++;
            }

            Task.Factory.StartNew(() =>
            {
                ApiEventArgs args = new ApiEventArgs() { Msg = escapedPath, FilePath = destName };
                // The semaphore may be replaced meanwhile, so the one waited on is the one released.
                Semaphore slots = semaphore;
                slots.WaitOne();
                try
                {
                    using (WebResponse response = CreateRequest("GET", baseUrl + "/image/" + escapedPath, pwd, null).GetResponse())
                    using (Stream source = response.GetResponseStream())
                    {
                        try
                        {
                            using (FileStream file = File.Create(destName))
                            {
                                source.CopyTo(file);
                            }
                        }
                        catch
                        {
                            File.Delete(destName);
                            throw;
                        }
                    }
                    args.Success = true;
                }
                catch (Exception e)
                {
                    Trace.TraceError("{0} download {1} to {2} error {3}", DateTime.Now, escapedPath, destName, e.Message);
                }
                finally
                {
                    slots.Release();
                }

                if (args.Success)
                {
                    switch (ViewModelLocator.Settings.Settings.RbtnTemplateType)
                    {
                        case SettingsModel.TemplateType.OverlayPhoto:
                            ImageProcessing.ApplyPhotoFrame(destName);
                            break;
                        case SettingsModel.TemplateType.OverlayTemplate:
                            ImageProcessing.ApplyPhoto(destName);
                            break;
                    }
                }
                callback(args);
            }, TaskCreationOptions.LongRunning);
        }

        static void Call(string method, string url, string pwd, JObject body, ApiResult result)
        {
            result.Success = false;
            result.Object = null;
            try
            {
                result.Object = JObject.Parse(Send(method, url, pwd, body));
                result.Success = true;
            }
            catch (Exception e)
            {
                Trace.TraceError("{0} {1} {2} error {3}", DateTime.Now, method, url, e.Message);
            }
        }

        /// <summary>
        /// Returns at once; the callback comes from a worker thread, with Array set when the device
        /// answered a JSON array.
        /// </summary>
        static void CallAsync(string method, string url, string pwd, ApiCallback callback)
        {
            Task.Factory.StartNew(() =>
            {
                ApiEventArgs args = new ApiEventArgs();
                try
                {
                    args.Array = JToken.Parse(Send(method, url, pwd, null)) as JArray;
                    args.Success = true;
                }
                catch (Exception e)
                {
                    Trace.TraceError("{0} {1} {2} error {3}", DateTime.Now, method, url, e.Message);
                }
                callback(args);
            }, TaskCreationOptions.LongRunning);
        }

        static string Send(string method, string url, string pwd, JObject body)
        {
            using (WebResponse response = CreateRequest(method, url, pwd, body).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        static HttpWebRequest CreateRequest(string method, string url, string pwd, JObject body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = RequestTimeout;
            request.ReadWriteTimeout = RequestTimeout;
            if (!string.IsNullOrEmpty(pwd))
            {
                request.Headers["pwd"] = pwd;
            }
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body.ToString());
                request.ContentType = "application/json";
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            else if (method != "GET")
            {
                request.ContentLength = 0;
            }
            return request;
        }
    }
}
