/*
 * Modal dialog that edits one device's receiving folder in place. The Device is both the field the
 * handlers use and the DataContext for bindings. Save calls RegistryManage.SaveDeviceSettings and
 * closes; the close button calls RegistryManage.LoadDeviceSettings on the same device first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;

namespace QuadaVel.Matrix.View
{
    using QuadaVel.Matrix.Class;
    using QuadaVel.Matrix.Model;

    /// <summary>
    /// DownloadFolderWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadFolderWindowView
    {
        private Device device;

        public DownloadFolderWindowView()
        {
            this.InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
        }

        public DownloadFolderWindowView(Device device)
            : this()
        {
            this.device = device;
            this.DataContext = device;
        }

        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // This runs before Close on the Device instance the caller passed in, so whatever it
            // loads is visible to the caller once the dialog returns.
            RegistryManage.LoadDeviceSettings(device);
            this.Close();
        }

        private void WindowMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only an OK result changes RecivingPath; cancelling leaves it unchanged, and the
                // folder dialog is disposed in both cases.
                device.RecivingPath = dlg.SelectedPath;
            }
            dlg.Dispose();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            RegistryManage.SaveDeviceSettings(device);
            this.Close();
        }
    }
}
