using System.Windows;
using System.Windows.Input;

using MahApps.Metro.Controls;
using GalaSoft.MvvmLight.Messaging;
using QuadaVel.Matrix.Model;
using QuadaVel.Matrix.Class;
using QuadaVel.Matrix.ViewModel;

namespace QuadaVel.Matrix.View
{
    /// <summary>
    /// IPWindowView
    /// </summary>
    public partial class IPWindowView : MetroWindow
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IPWindowView()
        {
            // 画面初期化処理
            InitializeComponent();

            // Owning the main window keeps this dialog above it and closes it along with the main
            // window.
            this.Owner = Application.Current.MainWindow;
            // Any MsgModel sent through the default messenger reaches this window while it is
            // open, whichever view model sent it. Closing it any way unregisters it.
            Messenger.Default.Register<MsgModel>(this, MessageShow);
            this.Unloaded += (sender, e) => { Messenger.Default.Unregister(this); };
        }

        /// <summary>
        /// 閉じるボタン クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Unregister before closing so that later messages do not reach a closed window that
            // the messenger still holds.
            Messenger.Default.Unregister<MsgModel>(this, MessageShow);
            this.Close();
        }

        /// <summary>
        /// 画面移動対応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 画面移動
            if (e.ButtonState == MouseButtonState.Pressed) this.DragMove();
        }

        /// <summary>
        /// メッセージ表示
        /// </summary>
        /// <param name="msg"></param>
        private void MessageShow(MsgModel msg)
        {
            // A failed status always shows the address error, whatever the command type.
            if (msg.Status == Status.Fail)
            {
                MessageBox.Show("IP地址错误", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // Only a successful Close command closes the window; a null event argument is
                // acceptable because the handler never reads it.
                if (msg.CmdType == CmdType.Close)
                {
                    //「閉じる」ボタン処理を実行する
                    PART_CloseButton_Click(this, null);
                }
            }
        }
    }
}
