/*
 * Runs a Node script as a local HTTP device for every test class marked [Collection("device")].
 * The constructor writes one red 40×30 JPEG into a new temp card folder, climbs from the test
 * binaries to the folder that holds stubs/device/device.js, starts node with the card, password,
 * model and SSID as arguments, then polls port 80 until a connection succeeds. xUnit's collection
 * fixture makes a single instance, hands it to each such class's constructor and disposes it after
 * the last one, which stops the process and deletes the card.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace QuadaVel.Matrix.Tests
{
    /// <summary>
    /// Starts the device stand-in (stubs/device) on 127.0.0.1 with a card of small JPEGs made here,
    /// and stops it when the tests that share it are done.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        /// <summary>
        /// No port is given, so requests go to port 80, the same port the constructor polls before
        /// it returns.
        /// </summary>
        public const string BaseUrl = "http://127.0.0.1";
        public const string Password = "stand-in-password";
        public const string Model = "Canon EOS R6";
        public const string Ssid = "QuadaVel-Test";
        public const string FirstPhoto = "/DCIM/IMG_0001.JPG";

        /// <summary>
        /// The Guid gives each run its own card folder, which Dispose deletes with everything in
        /// it.
        /// </summary>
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

            // With 100 tries 100 ms apart, the process has about ten seconds (plus connect time)
            // to start listening before the constructor throws.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // The first connection that succeeds is closed at once and ends the
                    // constructor.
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
            // "/DCIM/IMG_0001.JPG" becomes Card\DCIM\IMG_0001.JPG on Windows, so a test can reach
            // the file behind a card path.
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
}
