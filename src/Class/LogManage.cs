/*
 * Sends Trace output to a log file in the user's application data folder. The log is started fresh
 * when it grows past 100000 bytes, and each run begins with a banner and a line of system details.
 * The path properties create the folder and the file whenever they are read. Trace calls made
 * anywhere after InitLog are also written to the file.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace QuadaVel.Matrix.Class
{
    // 日志管理
    public class LogManage
    {
        /// <summary>
        /// Creates the folder on every read if it is missing, so callers can always write into it.
        /// </summary>
        public static string LogFolderPath
        {
            get
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                         "QuadaVel", "CymeLio");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return folder;
            }
        }

        public static string LogFilePath
        {
            get
            {
                // The empty file is created and its handle closed at once, so the trace listener
                // can open the file later.
                var filepath = Path.Combine(LogFolderPath, "quadavel.MatrixS.log");
                if (!File.Exists(filepath))
                {
                    File.Create(filepath).Close();
                }
                return filepath;
            }
        }

        public static void InitLog()
        {
            // Every exception is swallowed here, so the caller carries on without file logging if
            // setup fails.
            try
            {
                var logpath = LogFilePath;
                var fileInfo = new FileInfo(logpath);
                // A log larger than 100000 bytes is deleted, so the listener below starts a new
                // file instead of appending to the old one.
                if (fileInfo.Exists && fileInfo.Length > 100000)
                {
                    File.Delete(logpath);
                }
                Trace.Listeners.Add(new TextWriterTraceListener(logpath));
                // AutoFlush pushes each trace call to disk straight away, so lines survive an
                // abrupt exit.
                Trace.AutoFlush = true;
                // The blank lines separate this run from earlier runs appended to the same file.
                Trace.WriteLine("");
                Trace.WriteLine("");
                Trace.WriteLine("");
                Trace.TraceInformation("*******************************************");
                Trace.TraceInformation("******* {0} Start *******", DateTime.Now);
                Trace.TraceInformation("*******************************************");

                //记录操作系统信息
                GetOSSystemInfo();

            }
            catch (Exception)
            {
                // do nothing
            }
        }

        private static void GetOSSystemInfo()
        {
            try
            {
                Trace.TraceInformation("{0}", Environment.OSVersion);
                // The values are joined with no separators. A 64-bit process on 64-bit Windows 10
                // with 8 processors logs "Win10TrueTrue8".
                Trace.TraceInformation("{0}", GetOsVersion(Environment.OSVersion.Version)
                    + Environment.Is64BitOperatingSystem
                    + Environment.Is64BitProcess
                    + Environment.ProcessorCount);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Maps the Major.Minor version to a name. For example 6.1 gives "Win7", and any Major 10
        /// gives "Win10" whatever the minor number. Versions not listed get the fallback text.
        /// </summary>
        private static string GetOsVersion(Version ver)
        {
            string returnResult = "";

            if (ver.Major == 5 && ver.Minor == 0)
            {
                returnResult = "Win2000";
            }
            else if (ver.Major == 5 && ver.Minor == 1)
            {
                returnResult = "WinXP";
            }
            else if (ver.Major == 6 && ver.Minor == 0)
            {
                returnResult = "WinVista";
            }
            else if (ver.Major == 6 && ver.Minor == 1)
            {
                returnResult = "Win7";
            }
            else if (ver.Major == 6 && ver.Minor == 2)
            {
                returnResult = "Win8";
            }
            else if (ver.Major == 6 && ver.Minor == 3)
            {
                returnResult = "Win8.1";
            }
            else if (ver.Major == 10)
            {
                returnResult = "Win10";
            }
            else
            {
                returnResult = "未知";
            }
            return returnResult;
        }
    }
}
