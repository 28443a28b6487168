/*
 * Main window that opens modal dialogs when other code asks for them through the MVVM Light
 * messenger. Once loaded, it registers one handler per message token. Each handler builds the
 * matching dialog, passing on the Device or device list the message carries, and waits in
 * ShowDialog until the dialog closes. The About dialog opens from a button click instead. All
 * registrations are dropped when the window unloads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Media;
using System.Reflection;
using System.Windows.Input;
using QuadaVel.Matrix.View;
using QuadaVel.Matrix.Model;
using QuadaVel.Matrix.Class;

namespace QuadaVel.Matrix
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow
    {
        public MainWindow()
		{
			this.InitializeComponent();
			this.Unloaded += (sender, e) => Messenger.Default.Unregister(this);
			// The title is the localized window title, a space, then the four-part assembly
			// version from Version.ToString.
			this.Title = LanguageManage.GetDefines("MainWindow_WindowTitle") + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The token string, not only the payload type, picks the handler, so five object-typed
			// tokens can be registered side by side.
			Messenger.Default.Register<object>(this, "IPRangeWindowView", ShowIPRangeWindowView);
			Messenger.Default.Register<object>(this, "IPWindowView", ShowIPWindowView);
			Messenger.Default.Register<object>(this, "CameraParamWindowView", ShowCameraParamWindowView);
			Messenger.Default.Register<object>(this, "SettingsWindowView", ShowSettingsWindowView);
			Messenger.Default.Register<object>(this, "AccessPwdWindowView", ShowAccessPwdWindowView);
			// These handlers receive only messages sent as a Device with this token, and they pass
			// that device to the dialog's constructor.
			Messenger.Default.Register<Device>(this, "OrderIdWindowView", ShowOrderIdWindowView);
			Messenger.Default.Register<Device>(this, "DownloadFolderWindowView", ShowDownloadFolderWindowView);
            Messenger.Default.Register<List<Device>>(this, "WaitingWindowView", ShowWaitingWindowView);
		}

		private void MetroWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove throws unless the left button is down, so the check guards the call.
			if(e.LeftButton == MouseButtonState.Pressed) this.DragMove();
		}

        private void ShowIPRangeWindowView(object obj)
        {
            IPRangeWindowView view = new IPRangeWindowView();
            view.ShowDialog();
        }

        private void ShowIPWindowView(object obj)
        {
            IPWindowView view = new IPWindowView();
            view.ShowDialog();
        }

		private void ShowCameraParamWindowView(object obj)
		{
			CameraParamWindowView view = new CameraParamWindowView();
			view.ShowDialog();
		}

        private void ShowSettingsWindowView(object obj)
        {
            SettingsWindowView view = new SettingsWindowView();
            view.ShowDialog();
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindowView view = new AboutWindowView();
            view.ShowDialog();
        }

        private void ShowAccessPwdWindowView(object obj)
        {
            AccessPasswordWindowView view = new AccessPasswordWindowView();
            view.ShowDialog();
        }

        private void ShowOrderIdWindowView(Device obj)
        {
            OrderIdWindowView view = new OrderIdWindowView(obj);
            view.ShowDialog();
        }

        private void ShowDownloadFolderWindowView(Device obj)
        {
            DownloadFolderWindowView view = new DownloadFolderWindowView(obj);
            view.ShowDialog();
        }

        private void ShowWaitingWindowView(List<Device> obj)
        {
            WaitingWindowView view = new WaitingWindowView(obj);
            view.ShowDialog();
        }
	}
}
