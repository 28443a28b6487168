/*
 * Modal dialog, owned by the main window, that reacts to MsgModel replies broadcast through the
 * messenger while it is open. It registers in the constructor and unregisters on Unloaded, so
 * replies stop reaching it once it closes. The second constructor also keeps a DeviceList passed
 * in by the caller.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuadaVel.Matrix.View
{
    using GalaSoft.MvvmLight.Messaging;
    using Newtonsoft.Json.Linq;
    using QuadaVel.Matrix.Class;
    using QuadaVel.Matrix.Model;

    /// <summary>
    /// CameraParamWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class CameraParamWindowView
    {
        private DeviceList deviceList;


        public CameraParamWindowView()
        {
            this.InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            // Registered without a token, so it receives every MsgModel sent without one,
            // whichever window caused it.
            Messenger.Default.Register<MsgModel>(this, MessageShow);
            this.Unloaded += (sender, e) => Messenger.Default.Unregister(this);
        }

        public CameraParamWindowView(DeviceList list)
            : this()
        {
            deviceList = list;
        }

        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void WindowMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// A failed reply shows the address error and keeps the dialog open; a successful
        /// Close reply closes it.
        /// </summary>
        private void MessageShow(MsgModel msg)
        {
            if (msg.Status == Status.Fail)
            {
                MessageBox.Show("IP地址错误", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (msg.CmdType == CmdType.Close)
            {
                // Reuses the close handler to close the dialog; that handler ignores its
                // arguments.
                this.PART_CloseButton_Click(this, null);
            }
        }

    }

}
