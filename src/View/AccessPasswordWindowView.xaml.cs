using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuadaVel.Matrix.View
{
    using GalaSoft.MvvmLight.Messaging;
    using QuadaVel.Matrix.Model;

    /// <summary>
    /// AccessPasswordWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class AccessPasswordWindowView
    {
        public AccessPasswordWindowView()
        {
            this.InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            // This registration is removed when the window closes, whichever way it is closed.
            Messenger.Default.Register<MsgModel>(this, MessageShow);
            this.Unloaded += (sender, e) => { Messenger.Default.Unregister(this); };
        }

        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<MsgModel>(this, MessageShow);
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
        /// Any failed reply shows the address error, whatever the command; a successful
        /// Close reply closes the dialog. Other successful replies are ignored.
        /// </summary>
        private void MessageShow(MsgModel msg)
        {
            if (msg.Status == Status.Fail)
            {
                MessageBox.Show("IP地址错误", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (msg.CmdType == CmdType.Close)
            {
                this.PART_CloseButton_Click(this, null);
            }
        }
    }
}
