using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using QuadaVel.Matrix.ViewModel;
using Xunit;

namespace QuadaVel.Matrix.Tests
{
    /// <summary>
    /// Starts the device stand-in (stubs/device) on 127.0.0.1 with a card of small JPEGs made here,
    /// and stops it when the tests that share it are done.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        public const string BaseUrl = "http://127.0.0.1";
        public const string Password = "stand-in-password";
        public const string Model = "Canon EOS R6";
        public const string Ssid = "QuadaVel-Test";
        public const string FirstPhoto = "/DCIM/IMG_0001.JPG";

        public readonly string Card = Path.Combine(Path.GetTempPath(), "card-" + Guid.NewGuid().ToString("N"));
        readonly Process node;

        public DeviceStandIn()
        {
            Directory.CreateDirectory(Path.Combine(Card, "DCIM"));
            TestImages.Save(CardFile(FirstPhoto), 40, 30, Color.Red, ImageFormat.Jpeg);

            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "device", "device.js")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            node = Process.Start(new ProcessStartInfo("node", string.Format("\"{0}\" --card \"{1}\" --password {2} --model \"{3}\" --ssid {4}",
                Path.Combine(root, "stubs", "device", "device.js"), Card, Password, Model, Ssid)) { UseShellExecute = false });

            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 80)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("the device stand-in did not start");
        }

        public string CardFile(string cardPath)
        {
            return Path.Combine(Card, cardPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        public void Dispose()
        {
            node.Kill();
            node.WaitForExit();
            Directory.Delete(Card, true);
        }
    }

    [CollectionDefinition("device")]
    public class DeviceCollection : ICollectionFixture<DeviceStandIn>
    {
    }

    public static class TestSettings
    {
        static bool locatorCreated;

        /// <summary>
        /// The settings that the program reads, through a ViewModelLocator as App.xaml creates it.
        /// </summary>
        public static QuadaVel.Matrix.Model.SettingsModel Current
        {
            get
            {
                lock (typeof(TestSettings))
                {
                    if (!locatorCreated)
                    {
                        new ViewModelLocator();
                        locatorCreated = true;
                    }
                }
                return ViewModelLocator.Settings.Settings;
            }
        }
    }

    public static class TestImages
    {
        public static void Save(string path, int width, int height, Color color, ImageFormat format)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(path, format);
            }
        }

        /// <summary>
        /// A frame: opaque blue with a transparent window at (x, y, w, h).
        /// </summary>
        public static void SaveFrame(string path, int width, int height, Rectangle window)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Blue);
                    g.SetClip(window);
                    g.Clear(Color.Transparent);
                }
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        public static Bitmap Load(string path)
        {
            return new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
        }
    }
}
