/*
 * Covers rules that need no device: the add-device and scan dialogs refusing a malformed address,
 * CameraManage.IsSony's model test, and LogManage.InitLog's size cap on the log file. The dialog
 * tests catch the MsgModel that a command sends through the MVVM Light Messenger, registering only
 * for the length of one Execute.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using QuadaVel.Matrix.Class;
using QuadaVel.Matrix.Model;
using QuadaVel.Matrix.ViewModel;
using Xunit;

namespace QuadaVel.Matrix.Tests
{
    /// <summary>
    /// The add-device and scan dialogs on a mistake: a valid address would go on to MainViewModel,
    /// which needs WPF.
    /// </summary>
    public class AddressDialogTests
    {
        public AddressDialogTests()
        {
            TestSettings.CreateLocator();
            // Under Mono, MainViewModel's WPF fields fail to load once; only then do the commands,
            // whose valid branch calls MainViewModel, compile.
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ViewModelLocator).Assembly.GetType("QuadaVel.Matrix.ViewModel.MainViewModel").TypeHandle);
            }
            catch (System.TypeLoadException)
            {
            }
        }

        List<MsgModel> Execute(System.Windows.Input.ICommand command)
        {
            var messages = new List<MsgModel>();
            // Registering with this as the recipient lets Unregister(this) remove just this
            // handler. Messenger delivers synchronously, so any message sent during Execute is
            // already in the list.
            Messenger.Default.Register<MsgModel>(this, messages.Add);
            command.Execute(null);
            Messenger.Default.Unregister(this);
            return messages;
        }

        [Fact]
        public void AnAddressWithoutFourPartsFailsAndAddsNothing()
        {
            // "10.1" has two parts, not four.
            ViewModelLocator.IP.Ip = "10.1";

            // Assert.Single also proves that the command sent exactly one message.
            Assert.Equal(Status.Fail, Assert.Single(Execute(ViewModelLocator.IP.OKCmd)).Status);
        }

        [Fact]
        public void ARangeWithoutFourPartsFailsAndScansNothing()
        {
            // "192.168.9" has three parts, so no range is built from it.
            ViewModelLocator.IPRange.IpRange = "192.168.9";

            Assert.Equal(Status.Fail, Assert.Single(Execute(ViewModelLocator.IPRange.OKCmd)).Status);
        }
    }

    public class CameraModelTests
    {
        [Fact]
        public void SonyIsAMarkerInTheNameOrExactlyDscRx0()
        {
            Assert.True(CameraManage.IsSony("ILCE-7M3"));
            Assert.True(CameraManage.IsSony("DSC-RX0"));
            // "DSC-RX0M2" only starts with "DSC-RX0", and only the exact model counts.
            Assert.False(CameraManage.IsSony("DSC-RX0M2"));
            Assert.False(CameraManage.IsSony("Canon EOS R6"));
        }
    }

    public class LogTests
    {
        static string InitLogWith(string earlier)
        {
            string path = LogManage.LogFilePath;
            // The real log content is kept here and written back in finally, so the test leaves
            // the log file as it found it.
            string kept = File.ReadAllText(path);
            var before = Trace.Listeners.Cast<TraceListener>().ToList();
            try
            {
                File.WriteAllText(path, earlier);
                LogManage.InitLog();
                // Only the listeners that InitLog added are removed and disposed. Without this,
                // later traces would keep writing into the log file and the restore in finally
                // would race with them.
                foreach (TraceListener added in Trace.Listeners.Cast<TraceListener>().Except(before).ToList())
                {
                    Trace.Listeners.Remove(added);
                    added.Dispose();
                }
                return File.ReadAllText(path);
            }
            finally
            {
                File.WriteAllText(path, kept);
            }
        }

        [Fact]
        public void ALogOverItsCapIsStartedAfreshAndOneUnderItKept()
        {
            // About 100,000 characters are over the cap, so InitLog drops the old text and writes
            // its start entry into a fresh file.
            string over = InitLogWith("OLD" + new string('-', 100000));
            Assert.DoesNotContain("OLD", over);
            Assert.Contains("Start", over);

            // Short content survives, and InitLog's new entries follow it.
            Assert.StartsWith("KEPT", InitLogWith("KEPT"));
        }
    }
}
