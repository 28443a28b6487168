/*
 * Reads and writes settings in the current user's registry. Device fields go to a subkey named
 * after the device SSID under Software\CymeLio, and application fields go to
 * Software\CymeLio\CymeLio. Each method opens its key writable and creates it when absent, so a
 * load on a fresh machine leaves an empty key and returns the defaults given in code. Both
 * software-settings methods also replace InteractionAPIs.semaphore, sized from
 * MaxConcurrentSelected, so loading or saving settings resets the download concurrency limit.
 */
using System;
using System.IO.Ports;
using Newtonsoft.Json;
using QuadaVel.Matrix.Model;
using System.Diagnostics;


namespace QuadaVel.Matrix.Class {
    /// <summary>
    /// Persists per-device and application settings under HKEY_CURRENT_USER\Software\CymeLio,
    /// one subkey per device SSID plus a CymeLio subkey for the application.
    /// </summary>
    public static class RegistryManage {

        /// <summary>
        /// Fills the device from its registry key, with a fallback default for each missing value.
        /// A null device does nothing. Any exception is written to the trace error log and not
        /// rethrown, so fields assigned before the failure keep their new values.
        /// </summary>
        public static void LoadDeviceSettings(Device device) {
            try {

                if (device == null) { return; }
                string ssid = device.SSID;
                Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;

                //set config to regedit
                string software_name = "CymeLio"; //software folder
                // For SSID "Cam01" this gives Software\CymeLio\Cam01, and CreateSubKey also
                // creates any missing parent keys.
                string folder_name = "Software\\" + software_name + "\\" + ssid;
                Microsoft.Win32.RegistryKey software = hkcu.OpenSubKey(folder_name, true);
                if (software == null)
                    software = hkcu.CreateSubKey(folder_name);
                // Defaults when a value is absent: the desktop folder, "no", an empty name and
                // password, "both", and 1 for both counters.
                device.RecivingPath = software.GetValue("recive_folder", Environment.GetFolderPath(Environment.SpecialFolder.Desktop)).ToString();
                device.SubFolderOption = software.GetValue("sub_folder_option", "no").ToString();
                device.SubFolderName = software.GetValue("sub_folder_name", "").ToString();
                device.AccessPwd = software.GetValue("pwd", "").ToString();
                device.TransmitOption = software.GetValue("transmit_option", "both").ToString();
                // These int casts expect DWORD values, which SetValue writes for the int
                // properties in SaveDeviceSettings. A value of another registry type throws
                // InvalidCastException and ends in the catch.
                device.DeviceNo = (int)software.GetValue("orderid", 1);
                device.PhotoNo = (int)software.GetValue("photono", 1);
                software.Close(); hkcu.Close();

                // The password is traced as "***" rather than its value.
                Trace.TraceInformation("{0} load device settings: ssid:{1} ip:{2} recive:{3} suboption:{4} subname{5} pwd:{6} transmit:{7} orderid:{8} photono:{9}", DateTime.Now, device.SSID, device.IP, device.RecivingPath, device.SubFolderOption, device.SubFolderName, "***", device.TransmitOption, device.DeviceNo, device.PhotoNo);
            } catch (Exception ex) {
                Trace.TraceError("{0} {1} {2} load device settings error {3}", DateTime.Now, device.SSID, device.IP, ex.Message);
            }
        }

        /// <summary>
        /// Writes the same seven values that LoadDeviceSettings reads, under the same names, so the
        /// two methods must change together. Failures are logged and not rethrown.
        /// </summary>
        public static void SaveDeviceSettings(Device device) {
            try {
                string ssid = device.SSID;
                Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
                //set config to regedit
                string software_name = "CymeLio"; //software folder
                string folder_name = "Software\\" + software_name + "\\" + ssid;
                Microsoft.Win32.RegistryKey software = hkcu.OpenSubKey(folder_name, true);
                if (software == null)
                    software = hkcu.CreateSubKey(folder_name);
                software.SetValue("recive_folder", device.RecivingPath); 
                software.SetValue("sub_folder_option", device.SubFolderOption); 
                software.SetValue("sub_folder_name", device.SubFolderName); 
                software.SetValue("pwd", device.AccessPwd); 
                software.SetValue("transmit_option", device.TransmitOption);
                software.SetValue("orderid", device.DeviceNo);
                software.SetValue("photono", device.PhotoNo);
                software.Close(); hkcu.Close();
                Trace.TraceInformation("{0} save device settings: ssid:{1} ip:{2} recive:{3} suboption:{4} subname{5} pwd:{6} transmit:{7} orderid:{8} photono:{9}", DateTime.Now, device.SSID, device.IP, device.RecivingPath, device.SubFolderOption, device.SubFolderName, "***", device.TransmitOption, device.DeviceNo, device.PhotoNo);
            } catch (Exception ex) {
                Trace.TraceError("{0} {1} {2} save device settings error {3}", DateTime.Now, device.SSID, device.IP, ex.Message);
            }
        }

        /// <summary>
        /// Writes application settings under Software\CymeLio\CymeLio. Unlike the device methods
        /// there is no try/catch, so registry errors reach the caller.
        /// </summary>
        public static void SaveSoftwareSettings(SettingsModel settings) {

            //set config to regedit
            string software_name = "CymeLio";
            Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            string folder_name = "Software\\" + software_name + "\\" + software_name;
            Microsoft.Win32.RegistryKey software = hkcu.OpenSubKey(folder_name, true);
            if (software == null)
                software = hkcu.CreateSubKey(folder_name);
            software.SetValue("DefaultFolder", settings.DefaultFolder);
            // SetValue stores bool values as the strings "True" or "False", which
            // LoadSoftwareSettings turns back into bools with bool.Parse.
            software.SetValue("AutoTransmit", settings.AutoTransmit);
            software.SetValue("DownloadDelay", settings.DownloadDelay);
            software.SetValue("MaxDownload", settings.MaxConcurrentSelected);
            software.SetValue("AutoRename", settings.AutoRename);
            software.SetValue("AutoDownload", settings.AutoDownload);
            // The enum is stored as its name string, which matches the Enum.Parse call in
            // LoadSoftwareSettings.
            software.SetValue("TemplateType", settings.RbtnTemplateType);
            software.SetValue("TemplateHorizontalPath", settings.TemplateHorizontalPath);
            software.SetValue("TemplateVerticalPath", settings.TemplateVerticalPath);
            software.SetValue("TemplatePath", settings.TemplatePath);
            software.SetValue("TemplatePosition", settings.TemplatePosition);
            software.SetValue("AutoPrint", settings.AutoPrint);
            // Initial and maximum counts are both MaxConcurrentSelected, so every slot starts
            // free. With 10, at most ten holders run at once. A value below 1 makes the Semaphore
            // constructor throw.
            InteractionAPIs.semaphore = new System.Threading.Semaphore(settings.MaxConcurrentSelected, settings.MaxConcurrentSelected);
            software.Close(); hkcu.Close();

            Trace.TraceInformation("{0} save matrix settings, DefaultFolder:{1} AutoTransmit:{2} DownloadDelay:{3} MaxDownload:{4} AutoRename:{5} AutoDownload:{6} TemplateType:{7} TemplateHorizontalPath:{8} TemplateVerticalPath:{9} TemplatePath:{10} TemplatePosition:{11} AutoPrint:{12}",
                DateTime.Now, settings.DefaultFolder, settings.AutoTransmit, settings.DownloadDelay, settings.MaxConcurrentSelected, settings.AutoRename, settings.AutoDownload, settings.RbtnTemplateType, settings.TemplateHorizontalPath, settings.TemplateVerticalPath, settings.TemplatePath, settings.TemplatePosition, settings.AutoPrint);
        }

        /// <summary>
        /// Reads application settings into the given model, with a default for each missing value,
        /// then rebuilds the semaphore. Registry and parse exceptions are not caught here.
        /// </summary>
        public static void LoadSoftwareSettings(SettingsModel settings) {


            //set config to regedit
            string software_name = "CymeLio";
            Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            string folder_name = "Software\\" + software_name + "\\" + software_name;
            Microsoft.Win32.RegistryKey software = hkcu.OpenSubKey(folder_name, true);
            if (software == null)
                software = hkcu.CreateSubKey(folder_name);
            settings.DefaultFolder = software.GetValue("DefaultFolder", Environment.GetFolderPath(Environment.SpecialFolder.Desktop)).ToString();
            // Defaults are passed as strings so that a missing value and a stored "True" or
            // "False" both go through bool.Parse. AutoTransmit defaults to true; the other flags
            // below default to false.
            settings.AutoTransmit = bool.Parse(software.GetValue("AutoTransmit", "True").ToString());
            settings.DownloadDelay = (int)software.GetValue("DownloadDelay", 0);
            // MaxDownload defaults to 10 and DownloadDelay to 0. Both are cast straight to int, so
            // they must be stored as DWORD values.
            settings.MaxConcurrentSelected = (int)software.GetValue("MaxDownload", 10);
            settings.AutoRename = bool.Parse(software.GetValue("AutoRename", "False").ToString());
            settings.AutoDownload = bool.Parse(software.GetValue("AutoDownload", "False").ToString());
            // The default is the name of TemplateType.None. A stored name that is not in the enum
            // makes Enum.Parse throw ArgumentException.
            settings.RbtnTemplateType = (SettingsModel.TemplateType)Enum.Parse(typeof(SettingsModel.TemplateType), software.GetValue("TemplateType", SettingsModel.TemplateType.None.ToString()).ToString());
            settings.TemplateHorizontalPath = software.GetValue("TemplateHorizontalPath","").ToString();
            settings.TemplateVerticalPath = software.GetValue("TemplateVerticalPath", "").ToString();
            settings.TemplatePath = software.GetValue("TemplatePath", "").ToString();
            // The default is three commas, which is four empty comma-separated fields.
            settings.TemplatePosition = software.GetValue("TemplatePosition", ",,,").ToString();
            settings.AutoPrint = bool.Parse(software.GetValue("AutoPrint", "False").ToString());
            // Sized the same way as in SaveSoftwareSettings, so the limit follows the loaded
            // MaxDownload value.
            InteractionAPIs.semaphore = new System.Threading.Semaphore(settings.MaxConcurrentSelected, settings.MaxConcurrentSelected);
            software.Close(); hkcu.Close();

            Trace.TraceInformation("{0} save matrix settings, DefaultFolder:{1} AutoTransmit:{2} DownloadDelay:{3} MaxDownload:{4} AutoRename:{5} AutoDownload:{6} TemplateType:{7} TemplateHorizontalPath:{8} TemplateVerticalPath:{9} TemplatePath:{10} TemplatePosition:{11} AutoPrint:{12}",
                DateTime.Now, settings.DefaultFolder, settings.AutoTransmit, settings.DownloadDelay, settings.MaxConcurrentSelected, settings.AutoRename, settings.AutoDownload, settings.RbtnTemplateType, settings.TemplateHorizontalPath, settings.TemplateVerticalPath, settings.TemplatePath, settings.TemplatePosition, settings.AutoPrint);
        }
    }

}
