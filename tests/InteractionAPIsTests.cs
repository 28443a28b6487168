/*
 * Calls InteractionAPIs against the Node device that DeviceStandIn runs. Three classes share that
 * one fixture through the "device" collection. CameraParameterTests reads and sets camera
 * parameters through /subconfig and /setconfigvalue, DownloadTests covers the new-images list and
 * photo downloads, and DeviceStatusTests covers the info, camera, network and exif reads and a
 * wrong password. Asynchronous calls are awaited on a ManualResetEvent that the callback sets, so
 * a missing callback fails the test after a bounded wait instead of hanging it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using CymeLio;
using QuadaVel.Matrix.Class;
using QuadaVel.Matrix.Model;
using Xunit;

namespace QuadaVel.Matrix.Tests
{
    [Collection("device")]
    public class CameraParameterTests
    {
        static InteractionAPIs.ApiResult SubConfig()
        {
            var result = new InteractionAPIs.ApiResult();
            InteractionAPIs.GetSubConfigSync(DeviceStandIn.BaseUrl, DeviceStandIn.Password, result);
            return result;
        }

        [Fact]
        public void TheApertureChoicesComeFromTheDeviceConfiguration()
        {
            var result = SubConfig();

            Assert.True(result.Success);
            // These are the choices in the device's configuration, found by name however deeply
            // GetConfigValue has to look.
            Assert.Equal(new[] { "2.8", "4", "5.6", "8", "11" }, Helper.GetConfigValue(result.Object, "aperture")["choices"].Select(c => (string)c));
        }

        [Fact]
        public void AListedValueIsSetAndAnUnlistedOneRefused()
        {
            var set = new InteractionAPIs.ApiResult();
            // The device keeps "400" after this test, and other tests in the collection see that
            // value.
            InteractionAPIs.PutSetConfigValueSync(DeviceStandIn.BaseUrl, DeviceStandIn.Password, "iso", "400", set);
            Assert.True(set.Success);
            Assert.Equal("400", (string)Helper.GetConfigValue(SubConfig().Object, "iso")["value"]);

            InteractionAPIs.PutSetConfigValueSync(DeviceStandIn.BaseUrl, DeviceStandIn.Password, "iso", "12345", set);
            // The device refuses a value that is not among the choices, and Call turns that
            // failure into Success false. The next line shows the stored value stayed "400".
            Assert.False(set.Success);
            Assert.Equal("400", (string)Helper.GetConfigValue(SubConfig().Object, "iso")["value"]);
        }
    }

    [Collection("device")]
    public class DownloadTests : IDisposable
    {
        readonly DeviceStandIn device;
        readonly string folder = Path.Combine(Path.GetTempPath(), "download-" + Guid.NewGuid().ToString("N"));

        public DownloadTests(DeviceStandIn device)
        {
            this.device = device;
            Directory.CreateDirectory(folder);
            // With renaming off the file keeps destName, and with no template its bytes match the
            // card. A test that wants a template sets one after this.
            TestSettings.Current.AutoRename = false;
            TestSettings.Current.RbtnTemplateType = SettingsModel.TemplateType.None;
        }

        public void Dispose()
        {
            // Reloading the stored settings replaces the changes this class made to
            // TestSettings.Current.
            RegistryManage.LoadSoftwareSettings(TestSettings.Current);
            Directory.Delete(folder, true);
        }

        static InteractionAPIs.ApiEventArgs Download(string cardPath, string destName)
        {
            InteractionAPIs.ApiEventArgs answer = null;
            using (var done = new ManualResetEvent(false))
            {
                // null is passed for the device because HttpDownloadImage reads it only when
                // AutoRename is on.
                InteractionAPIs.HttpDownloadImage(DeviceStandIn.BaseUrl, DeviceStandIn.Password, Uri.EscapeDataString(cardPath), destName, null,
                    args => { answer = args; done.Set(); });
                // The callback runs on a worker thread. Waiting on the event before answer is read
                // means the callback has finished with it.
                Assert.True(done.WaitOne(20000));
            }
            return answer;
        }

        [Fact]
        public void TheNewImagesListHoldsTheCardPaths()
        {
            InteractionAPIs.ApiEventArgs answer = null;
            using (var done = new ManualResetEvent(false))
            {
                InteractionAPIs.GetNewImagesListAsync(DeviceStandIn.BaseUrl, DeviceStandIn.Password, args => { answer = args; done.Set(); });
                Assert.True(done.WaitOne(10000));
            }

            Assert.True(answer.Success);
            // The array holds card paths in the device's slash form, not escaped.
            Assert.Contains(DeviceStandIn.FirstPhoto, answer.Array.Select(p => (string)p));
        }

        [Fact]
        public void APhotoIsSavedAsOnTheCardAndReportedByItsEscapedPath()
        {
            string destName = Path.Combine(folder, "IMG_0001.JPG");

            var answer = Download(DeviceStandIn.FirstPhoto, destName);

            Assert.True(answer.Success);
            // Msg carries the escaped path that was passed in, not the local file name.
            Assert.Equal(Uri.EscapeDataString(DeviceStandIn.FirstPhoto), answer.Msg);
            // The byte-for-byte match shows that no template touched the saved file.
            Assert.Equal(File.ReadAllBytes(device.CardFile(DeviceStandIn.FirstPhoto)), File.ReadAllBytes(destName));
        }

        [Fact]
        public void APhotoNotOnTheCardFailsAndLeavesNoFile()
        {
            string destName = Path.Combine(folder, "IMG_9999.JPG");

            var answer = Download("/DCIM/IMG_9999.JPG", destName);

            Assert.False(answer.Success);
            // Whether the request fails before the file is created or while it is copied,
            // HttpDownloadImage deletes any partial file, so none remains.
            Assert.False(File.Exists(destName));
        }

        [Fact]
        public void WithOverlayTemplateTheSavedPhotoTakesTheTemplateSize()
        {
            TestImages.UseTemplate(folder);
            TestSettings.Current.RbtnTemplateType = SettingsModel.TemplateType.OverlayTemplate;
            string destName = Path.Combine(folder, "IMG_0001.JPG");

            Assert.True(Download(DeviceStandIn.FirstPhoto, destName).Success);

            using (Bitmap saved = TestImages.Load(destName))
            {
                // With OverlayTemplate the saved photo goes through ApplyPhoto and takes the
                // template's 100×80 size.
                Assert.Equal(new Size(100, 80), saved.Size);
            }
        }
    }

    [Collection("device")]
    public class DeviceStatusTests
    {
        readonly DeviceStandIn device;

        public DeviceStatusTests(DeviceStandIn device)
        {
            this.device = device;
        }

        [Fact]
        public void InfoCameraAndNetworkReadWhatTheDeviceHolds()
        {
            var info = new InteractionAPIs.ApiResult();
            var camera = new InteractionAPIs.ApiResult();
            var network = new InteractionAPIs.ApiResult();

            InteractionAPIs.GetInfoSync(DeviceStandIn.BaseUrl, DeviceStandIn.Password, info);
            InteractionAPIs.GetCameraSync(DeviceStandIn.BaseUrl, DeviceStandIn.Password, camera);
            InteractionAPIs.GetNetworkSync(DeviceStandIn.BaseUrl, DeviceStandIn.Password, network);

            Assert.True((double)info.Object["used"] > 0);
            // The model and SSID are the values DeviceStandIn passed to node on its command line.
            Assert.Equal(DeviceStandIn.Model, (string)camera.Object["model"]);
            Assert.Equal(DeviceStandIn.Ssid, (string)network.Object["ssid"]);
        }

        [Fact]
        public void ExifFailsOnceThePhotoIsRemovedFromTheCard()
        {
            const string cardPath = "/DCIM/IMG_0500.JPG";
            // A copy under a new name gives this test a photo that it alone removes, so FirstPhoto
            // stays on the card for the other tests.
            File.Copy(device.CardFile(DeviceStandIn.FirstPhoto), device.CardFile(cardPath));
            var exif = new InteractionAPIs.ApiResult();

            InteractionAPIs.GetExifSync(DeviceStandIn.BaseUrl, DeviceStandIn.Password, Uri.EscapeDataString(cardPath), exif);
            Assert.True(exif.Success);

            File.Delete(device.CardFile(cardPath));
            // The same ApiResult is reused. Call clears Success and Object before each request, so
            // the first success does not carry over.
            InteractionAPIs.GetExifSync(DeviceStandIn.BaseUrl, DeviceStandIn.Password, Uri.EscapeDataString(cardPath), exif);
            Assert.False(exif.Success);
        }

        [Fact]
        public void AWrongPasswordMakesACallFail()
        {
            var info = new InteractionAPIs.ApiResult();

            InteractionAPIs.GetInfoSync(DeviceStandIn.BaseUrl, "wrong", info);

            Assert.False(info.Success);
            // Call sets Object to null before it sends, so a refused request leaves no earlier
            // result behind.
            Assert.Null(info.Object);
        }
    }
}
