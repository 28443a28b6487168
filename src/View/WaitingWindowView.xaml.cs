/*
 * Applies the camera settings chosen in the shared CameraParamViewModel to a list of devices and
 * reports progress. When the window loads, a background thread disables the OK button and shows
 * each device's SSID in turn. For each of five settings whose selection is not the localized "not
 * modify" text, it copies the value onto the device, calls its setter and, on failure, appends the
 * SSID to that setting's text block. After the last device the button is re-enabled with the
 * finished text, and every control update from the thread goes through Dispatcher.Invoke.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.Controls;

using QuadaVel.Matrix.Model;
using QuadaVel.Matrix.Class;
using QuadaVel.Matrix.ViewModel;
using System;

namespace QuadaVel.Matrix.View
{
    /// <summary>
    /// WaitingWindowView
    /// </summary>
    public partial class WaitingWindowView : MetroWindow
    {
        /// <summary>
        /// Stays empty when the parameterless constructor is used; the loop then does nothing and
        /// the button goes straight to the finished text.
        /// </summary>
        List<Device> deviceList = new List<Device>();
        /// <summary>
        /// Read once, when the window is constructed; the worker thread reads the selections and
        /// the aperture and image-format tags from this instance while it runs.
        /// </summary>
        CameraParamViewModel cameraParam = ViewModelLocator.CameraParam;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WaitingWindowView()
        {
            //画面初期化処理
            InitializeComponent();

            this.Owner = Application.Current.MainWindow;
        }

        public WaitingWindowView(List<Device> list)
            : this()
        {
            // The list is kept by reference and enumerated by the worker thread, so adding or
            // removing items while it runs would make the foreach throw.
            deviceList = list;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Thread t = new Thread(() =>
                                  {
                                      // Disables OK before the first device, so the window can't
                                      // be closed through that button while settings are still
                                      // being sent.
                                      ShowStart();
                                      foreach (var dvc in deviceList)
                                      {
                                          ShowProcessing(dvc.SSID);
                                          // A setting is sent only when its selection differs from
                                          // the localized "not modify" text. The selected string
                                          // is stored on the device before the setter runs, and
                                          // aperture and image format also pass the tag naming the
                                          // config key the view model found them under.
                                          if (cameraParam.ApertureSelected != LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify"))
                                          {
                                              dvc.aperture = cameraParam.ApertureSelected;
                                              dvc.SetAperture( cameraParam.ApertureTag );
                                              if (!dvc.apertureSuccess)
                                              {
                                                  ShowSetCameraParameFailed(tbxAperture, dvc.SSID);
                                              }
                                          }

                                          if (cameraParam.ShutterSelected != LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify"))
                                          {
                                              dvc.shutter = cameraParam.ShutterSelected;
                                              dvc.SetShutter();
                                              if (!dvc.shutterSuccess)
                                              {
                                                  ShowSetCameraParameFailed(tbxShutter, dvc.SSID);
                                              }
                                          }

                                          if (cameraParam.IsoSelected != LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify"))
                                          {
                                              dvc.iso = cameraParam.IsoSelected;
                                              dvc.SetISO();
                                              if (!dvc.isoSuccess)
                                              {
                                                  ShowSetCameraParameFailed(tbxISO, dvc.SSID);
                                              }
                                          }
                                          
                                          if(cameraParam.ImageFormatSelected != LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify"))
                                          {
                                              dvc.imageFormat = cameraParam.ImageFormatSelected;
                                              dvc.SetImageFormat( cameraParam.ImageFormatTag );
                                              if (!dvc.imageFormatSuccess)
                                              {
                                                  ShowSetCameraParameFailed(tbxImageFormat, dvc.SSID);
                                              }
                                          }

                                          if (cameraParam.WhiteBlanceSelected != LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify"))
                                          {
                                              dvc.whiteBlance = cameraParam.WhiteBlanceSelected;
                                              dvc.SetWhiteBlance();
                                              if (!dvc.whiteBlanceSuccess)
                                              {
                                                  ShowSetCameraParameFailed(tbxWhiteBalance, dvc.SSID);
                                              }
                                          }
                                      }
                                      ShowFinish();
                                  });
            // A background thread does not keep the process alive, so exiting the application
            // mid-loop ends it.
            t.IsBackground = true;
            t.Start();
        }
        private void ShowProcessing(string ssid)
        {
            // Invoke blocks until the UI thread has run the update, so the displays happen in loop
            // order.
            this.Dispatcher.Invoke(new Action( () => {
                tbxProcessing.Text = ssid;
            }));
        }

        private void ShowSetCameraParameFailed(TextBlock block, string ssid)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                // Builds a comma-separated list of failed SSIDs: an empty block becomes "A", and a
                // second failure gives "A, B".
                if (block.Text == "")
                {
                    block.Text = ssid;
                }
                else
                {
                    block.Text = block.Text + ", " + ssid;
                }
            }));
        }

        private void ShowStart()
        {
            this.Dispatcher.Invoke((Action)(() =>
                                                      {
                                                          btnOK.IsEnabled = false;
                                                          btnOK.Content = LanguageManage.GetDefines("WaitingWindow_ButtonContent_Processing");
                                                      }));
        }
        private void ShowFinish()
        {
            this.Dispatcher.Invoke((Action)(() =>
                                                      {
                                                          // Re-enables OK only after every device has been
                                                          // processed, failures included; the failure lists
                                                          // stay on screen.
                                                          btnOK.IsEnabled = true;
                                                          btnOK.Content = LanguageManage.GetDefines("WaitingWindow_ButtonContent_Finished");
                                                      }));
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
