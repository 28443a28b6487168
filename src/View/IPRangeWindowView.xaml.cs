using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuadaVel.Matrix.View
{
    using GalaSoft.MvvmLight.Messaging;
    using QuadaVel.Matrix.Model;

    /// <summary>
    /// IPRangeWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class IPRangeWindowView
    {
        public IPRangeWindowView()
        {
            this.InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            // Unregistered when the window closes, by PART_CloseButton_Click (which also runs after
            // a successful Close reply) or any other way.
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
        /// Failure shows the address error and leaves the dialog open for correction; a successful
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
                this.PART_CloseButton_Click(this, null);
            }
        }
    }
}
