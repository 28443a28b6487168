/*
 * Drives SettingsViewModel.OKCmd and RegistryManage against the real key under HKEY_CURRENT_USER
 * that the program uses. The tests check which values OK validates away, that saved values load
 * back, that OK resizes InteractionAPIs.semaphore, and what loads when nothing is stored. The
 * constructor copies every value under the key. Dispose deletes the key, writes that copy back and
 * reloads it into the view model's settings, so the user's stored settings and the shared settings
 * object end as they began.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using QuadaVel.Matrix.Class;
using QuadaVel.Matrix.Model;
using QuadaVel.Matrix.ViewModel;
using Xunit;

namespace QuadaVel.Matrix.Tests
{
    /// <summary>
    /// The settings job, through SettingsViewModel and the registry as the program uses them. The
    /// stored program settings are put back afterwards.
    /// </summary>
    public class SettingsJobTests : IDisposable
    {
        const string Key = @"Software\CymeLio\CymeLio";
        /// <summary>
        /// Maps each value name to its data. The map is empty when the key did not exist, in which
        /// case Dispose leaves an empty key.
        /// </summary>
        readonly Dictionary<string, object> stored = new Dictionary<string, object>();
        readonly SettingsViewModel viewModel;
        /// <summary>
        /// GetTempFileName creates an empty file, so this path names a template file that exists.
        /// </summary>
        readonly string template = Path.GetTempFileName();

        public SettingsJobTests()
        {
            TestSettings.CreateLocator();
            viewModel = ViewModelLocator.Settings;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key))
            {
                if (key != null)
                    foreach (string name in key.GetValueNames())
                        stored[name] = key.GetValue(name);
            }
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            {
                foreach (var value in stored)
                    key.SetValue(value.Key, value.Value);
            }
            RegistryManage.LoadSoftwareSettings(viewModel.Settings);
            File.Delete(template);
        }

        List<MsgModel> Ok()
        {
            var messages = new List<MsgModel>();
            Messenger.Default.Register<MsgModel>(this, messages.Add);
            viewModel.OKCmd.Execute(null);
            Messenger.Default.Unregister(this);
            return messages;
        }

        static SettingsModel Stored()
        {
            var settings = new SettingsModel();
            RegistryManage.LoadSoftwareSettings(settings);
            return settings;
        }

        [Fact]
        public void OkClosesThenSavesTheValidatedSettingsThatLoadBackAndLimitDownloads()
        {
            SettingsModel settings = viewModel.Settings;
            // A new Guid names a folder that does not exist, which OK replaces with the Desktop,
            // as the load below shows.
            settings.DefaultFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            settings.RbtnTemplateType = SettingsModel.TemplateType.OverlayTemplate;
            // The missing file makes OK drop the template type to None and the path to "", but the
            // position is still saved as given.
            settings.TemplatePath = template + ".missing";
            settings.TemplatePosition = "1,2,30,40";
            settings.MaxConcurrentSelected = 3;
            settings.AutoRename = true;
            settings.DownloadDelay = 2;

            // OK sends a single message, Close with Success, and then saves.
            MsgModel close = Assert.Single(Ok());
            Assert.Equal(Status.Success, close.Status);
            Assert.Equal(CmdType.Close, close.CmdType);

            SettingsModel loaded = Stored();
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), loaded.DefaultFolder);
            Assert.Equal(SettingsModel.TemplateType.None, loaded.RbtnTemplateType);
            Assert.Equal("", loaded.TemplatePath);
            Assert.Equal("1,2,30,40", loaded.TemplatePosition);
            Assert.Equal(3, loaded.MaxConcurrentSelected);
            Assert.True(loaded.AutoRename);
            Assert.Equal(2, loaded.DownloadDelay);

            // MaxConcurrentSelected 3 gives a semaphore with three free slots. Three zero-wait
            // takes succeed and a fourth fails. Release(3) hands back the three that were taken.
            for (int i = 0; i < 3; i++)
                Assert.True(InteractionAPIs.semaphore.WaitOne(0));
            Assert.False(InteractionAPIs.semaphore.WaitOne(0));
            InteractionAPIs.semaphore.Release(3);
        }

        [Fact]
        public void OverlayTemplateIsKeptOnlyWithItsFileAndANonZeroSize()
        {
            SettingsModel settings = viewModel.Settings;
            settings.RbtnTemplateType = SettingsModel.TemplateType.OverlayTemplate;
            settings.TemplatePath = template;
            // A height of 0 makes the size zero, so the template is refused even though its file
            // exists.
            settings.TemplatePosition = "0,0,30,0";
            Ok();
            Assert.Equal(SettingsModel.TemplateType.None, Stored().RbtnTemplateType);

            // The type is set again because the earlier OK may have changed it in the view model's
            // settings.
            settings.RbtnTemplateType = SettingsModel.TemplateType.OverlayTemplate;
            settings.TemplatePosition = "0,0,30,40";
            Ok();
            Assert.Equal(SettingsModel.TemplateType.OverlayTemplate, Stored().RbtnTemplateType);
            // The existing temp file is stored as the template path.
            Assert.Equal(template, Stored().TemplatePath);
        }

        [Fact]
        public void NothingStoredGivesTheDefaults()
        {
            // false means a missing key raises no error. Dispose writes the saved values back.
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);

            SettingsModel loaded = Stored();

            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), loaded.DefaultFolder);
            Assert.True(loaded.AutoTransmit);
            Assert.Equal(0, loaded.DownloadDelay);
            Assert.Equal(10, loaded.MaxConcurrentSelected);
            Assert.False(loaded.AutoRename);
            Assert.False(loaded.AutoDownload);
            Assert.False(loaded.AutoPrint);
            Assert.Equal(SettingsModel.TemplateType.None, loaded.RbtnTemplateType);
            // Concatenating null or "" gives "", so this passes only when all three paths are null
            // or empty.
            Assert.Equal("", loaded.TemplateHorizontalPath + loaded.TemplateVerticalPath + loaded.TemplatePath);
            Assert.Equal("0,0,0,0", loaded.TemplatePosition);
        }
    }

    public class TemplateRectangleTests
    {
        [Fact]
        public void TemplatePositionParsesMissingAndNonNumericPartsAsZeroAndReadsBackTheFields()
        {
            var settings = new SettingsModel();

            // "x" is not a number and gives 0, "7" becomes Y, and the missing width and height
            // give 0.
            settings.TemplatePosition = "x,7";
            Assert.Equal(new[] { 0, 7, 0, 0 }, new[] { settings.TemplateX, settings.TemplateY, settings.TemplateWidth, settings.TemplateHeight });

            settings.TemplateWidth = 300;
            settings.TemplateHeight = 200;
            // Setting the fields rebuilds the string in X, Y, width, height order.
            Assert.Equal("0,7,300,200", settings.TemplatePosition);
        }
    }
}
