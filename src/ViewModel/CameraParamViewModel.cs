/*
 * Holds the choices and selections for five camera settings (aperture, shutter speed, ISO, image
 * format and white balance) for the camera parameter dialog. Assigning a config JObject to Params
 * rebuilds each choice list from that config's "choices" arrays while keeping the current
 * selections, and records which key the aperture and image format were found under. Every list
 * starts with the localized "not modify" text, which is also the initial selection and the marker
 * that the OK command and the waiting window test for. OK_Execute asks for the dialog to close
 * and, when at least one setting was changed, sends a copy of the main device list with the
 * "WaitingWindowView" token.
 */
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;

using QuadaVel.Matrix.Model;
using QuadaVel.Matrix.View;
using QuadaVel.Matrix.Class;
using System.Drawing;

namespace QuadaVel.Matrix.ViewModel
{
    public class CameraParamViewModel : ViewModelBase
    {
        JObject param;

        public JObject Params
        {
            set
            {
                // A null assignment is ignored, leaving the previous config and lists in place.
                if (value != null)
                {
                    param = value;
                    string selected = "";
                    JObject configJObj = CymeLio.Helper.GetConfigValue(param, "aperture");
                    // Tries the "aperture" key first and falls back to "f-number", recording the
                    // key used, which WaitingWindowView passes to SetAperture. If neither key
                    // exists the tag stays "f-number" and the list holds only the "not modify"
                    // entry.
                    apertureTag = "aperture";
                    if ( null == configJObj ){
                        configJObj = CymeLio.Helper.GetConfigValue(param, "f-number");
                        apertureTag = "f-number";
                    }

                    // SetParam clears and refills the list, so the selection is read first and
                    // written back afterwards. The setter does not check the value against the new
                    // choices, so an old "f/2.8" stays selected even if the new list lacks it.
                    selected = this.ApertureSelected;
                    SetParam(configJObj, this.ApertureItems);
                    this.ApertureSelected = selected;

                    configJObj = CymeLio.Helper.GetConfigValue(param, "shutterspeed");
                    selected = this.ShutterSelected;
                    SetParam(configJObj, this.ShutterItems);
                    this.ShutterSelected = selected;

                    configJObj = CymeLio.Helper.GetConfigValue(param, "iso");
                    selected = this.IsoSelected;
                    SetParam(configJObj, this.IsoItems);
                    this.IsoSelected = selected;

                    // Same fallback as for aperture: "imageformat" first, then "imagequality",
                    // with the key kept for SetImageFormat.
                    configJObj = CymeLio.Helper.GetConfigValue(param, "imageformat");
                    imageFormatTag = "imageformat";
                    if (null == configJObj)
                    {
                        configJObj = CymeLio.Helper.GetConfigValue(param, "imagequality");
                        imageFormatTag = "imagequality";
                    }

                    selected = this.ImageFormatSelected;
                    SetParam(configJObj, this.ImageFormatItems);
                    this.ImageFormatSelected = selected;

                    configJObj = CymeLio.Helper.GetConfigValue(param, "whitebalance");
                    selected = this.whiteBlanceSelected;
                    SetParam(configJObj, this.WhiteBlanceItems);
                    this.WhiteBlanceSelected = selected;
                }
            }
            get
            {
                return param;
            }
        }

        ObservableCollection<string> apertureItems = new ObservableCollection<string>();
        string apertureTag = null;
        /// <summary>
        /// Every selection starts as the localized "not modify" text; code elsewhere compares
        /// against this exact string to decide whether a setting was changed.
        /// </summary>
        string apertureSelected = LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify");
        ObservableCollection<string> shutterItems = new ObservableCollection<string>();
        string shutterSelected = LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify");
        ObservableCollection<string> isoItems = new ObservableCollection<string>();
        string isoSelected = LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify");
        ObservableCollection<string> imageFormatItems = new ObservableCollection<string>();
        string imageFormatTag = null;
        string imageFormatSelected = LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify");
        ObservableCollection<string> whiteBlanceItems = new ObservableCollection<string>();
        string whiteBlanceSelected = LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify");
        private void SetParam(JObject jObject, ObservableCollection<string> collection)
        {
            collection.Clear();
            // The "not modify" entry always comes first, so it stays selectable even when the
            // config has no choices for this setting.
            collection.Add(LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify"));
            // A missing config entry or a missing "choices" key leaves only that first entry.
            JArray choices = jObject == null ? null : (JArray)jObject["choices"];
            if (choices == null)
            {
                return;
            }

            for(int i=0; i < choices.Count; i++)
            {
                // JValue.ToString gives the bare value, so a choice of 100 becomes "100" and a
                // string choice appears without quotes.
                collection.Add(choices[i].ToString());
            }
        }

        #region Aperture

        public ObservableCollection<string> ApertureItems
        {
            get
            {
                // Before Params is set the list is empty, so the getter seeds it with the current
                // selection, giving a bound list one entry that matches the selected value.
                if (apertureItems.Count == 0)
                {
                    apertureItems.Add(apertureSelected);
                }
                return apertureItems;
            }
        }

        public string ApertureSelected
        {
            get { return apertureSelected; }
            set
            {
                // Raises PropertyChanged only on a real change, so writing back an unchanged
                // selection after SetParam sends no notification.
                if (apertureSelected != value)
                {
                    apertureSelected = value;
                    RaisePropertyChanged("ApertureSelected");
                }
            }
        }

        public string ApertureTag
        {
            get
            {
                return this.apertureTag;
            }
        }
        #endregion

        #region Shutter

        public ObservableCollection<string> ShutterItems
        {
            get
            {
                if (shutterItems.Count == 0)
                {
                    shutterItems.Add(shutterSelected);
                }
                return shutterItems;
            }
        }

        public string ShutterSelected
        {
            get { return shutterSelected; }
            set
            {
                if (shutterSelected != value)
                {
                    shutterSelected = value;
                    RaisePropertyChanged("ShutterSelected");
                }
            }
        }

        #endregion

        #region Iso
        public ObservableCollection<string> IsoItems
        {
            get
            {
                if (isoItems.Count == 0)
                {
                    isoItems.Add(isoSelected);
                }
                return isoItems;
            }
        }

        public string IsoSelected
        {
            get { return isoSelected; }
            set
            {
                if (isoSelected != value)
                {
                    isoSelected = value;
                    RaisePropertyChanged("IsoSelected");
                }
            }
        }
        #endregion

        #region Image Format
        public ObservableCollection<string> ImageFormatItems
        {
            get
            {
                if (imageFormatItems.Count == 0)
                {
                    imageFormatItems.Add(imageFormatSelected);
                }
                return imageFormatItems;
            }
        }

        public string ImageFormatSelected
        {
            get { return imageFormatSelected; }
            set
            {
                if (imageFormatSelected != value)
                {
                    imageFormatSelected = value;
                    RaisePropertyChanged("ImageFormatSelected");
                }
            }
        }

        public string ImageFormatTag
        {
            get { return imageFormatTag; }
        }
        #endregion

        #region White Blance
        public ObservableCollection<string> WhiteBlanceItems
        {
            get
            {
                if (whiteBlanceItems.Count == 0)
                {
                    whiteBlanceItems.Add(whiteBlanceSelected);
                }
                return whiteBlanceItems;
            }
        }

        public string WhiteBlanceSelected
        {
            get { return whiteBlanceSelected; }
            set
            {
                if (whiteBlanceSelected != value)
                {
                    whiteBlanceSelected = value;
                    RaisePropertyChanged("WhiteBlanceSelected");
                }
            }
        }
        #endregion

        public CameraParamViewModel()
        {
            this.OKCmd = new RelayCommand(OK_Execute);
        }

        public ICommand OKCmd { get; set; }

        private void OK_Execute()
        {
            MsgModel msg = new MsgModel
            {
                Status = Status.Success,
                Result = CmdType.Close
            };
            // The close message goes out whether or not anything was changed, and it reaches every
            // window currently registered for MsgModel.
            Messenger.Default.Send(msg);

            //カメラパラメータに未設定な状態かどうかをチェックする

            // なにもしない場合はパラメータ送信しない
            if(this.ApertureSelected != LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify")
                || this.ShutterSelected != LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify")
                || this.IsoSelected != LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify")
                || this.ImageFormatSelected != LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify")
                || this.whiteBlanceSelected != LanguageManage.GetDefines("CameraParamWindow_LabelContent_NotModify") )//or 条件なので
            {
                // ToList sends a snapshot of DeviceCollection, so the worker thread in
                // WaitingWindowView iterates a separate list that later changes to the collection
                // can't disturb. Nothing is sent when all five selections are still "not modify".
                Messenger.Default.Send(ViewModelLocator.Main.DeviceCollection.ToList(), "WaitingWindowView");
            }
        }
    }
}
