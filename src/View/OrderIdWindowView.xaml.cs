/*
 * Lets the user edit a device's photo number and device number. The Device constructor copies both
 * values into the text boxes, and the OK handler parses them back, writes them onto that same
 * Device object, saves it through RegistryManage.SaveDeviceSettings and closes the window. Closing
 * with the close button leaves the device untouched.
 */
using System.Windows;
using System.Windows.Input;

using MahApps.Metro.Controls;

using QuadaVel.Matrix.Model;
using QuadaVel.Matrix.Class;
using QuadaVel.Matrix.ViewModel;
using System;

namespace QuadaVel.Matrix.View
{
    /// <summary>
    /// OrderIdWindowView
    /// </summary>
    public partial class OrderIdWindowView : MetroWindow
    {
        /// <summary>
        /// Set only by the Device constructor; ButtonOK_Click writes the edited numbers into this
        /// object.
        /// </summary>
        Device device;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OrderIdWindowView()
        {
            //画面初期化処理
            InitializeComponent();

            this.Owner = Application.Current.MainWindow;
        }

        public OrderIdWindowView(Device device)
            : this()
        {
            this.device = device;

            tbxPhotoNo.Text = device.PhotoNo.ToString();
            tbxPrefix.Text = device.DeviceNo.ToString();
        }

        /// <summary>
        /// 閉じるボタン クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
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

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            string sDeviceNo = tbxPrefix.Text;
            string sPhotoNo = tbxPhotoNo.Text;

            int id = 0;
            // TryParse leaves id at 0 when the text isn't a valid Int32, so "12" gives 12 but
            // "abc", "" or "99999999999" all store 0.
            Int32.TryParse(sDeviceNo, out id);

            int no = 0;
            Int32.TryParse(sPhotoNo, out no);

            device.DeviceNo = id;
            device.PhotoNo = no;

            RegistryManage.SaveDeviceSettings(device);

            Close();
        }
    }
}
