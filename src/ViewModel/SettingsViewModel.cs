/*
 * Backs the software settings window by loading a SettingsModel through RegistryManage on
 * construction and exposing it for binding. On OK it asks the window to close, resets entries that
 * point to missing paths and writes the model back. Browse commands only send messages, one
 * carrying which template path, for a listener to open a dialog. The photo-number reset goes
 * through the main view model.
 */
namespace QuadaVel.Matrix.ViewModel
{
    using System.Collections.ObjectModel;
    using QuadaVel.Matrix.Class;
    using QuadaVel.Matrix.Model;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using System.Windows.Input;
    using System;

    /// <summary>
    /// 设置视图模型类
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        ObservableCollection<int> maxConcurrentItems = new ObservableCollection<int>();
        public ObservableCollection<int> MaxConcurrentItems
        {
            get
            {
                // InitSettings normally fills 1 to 100 first. If the list is still empty when
                // read, only the current selection is added, so the bound list still holds the
                // selected value.
                if (maxConcurrentItems.Count == 0)
                    maxConcurrentItems.Add(Settings.MaxConcurrentSelected);

                return maxConcurrentItems;
            }
        }

        SettingsModel settings = new SettingsModel();

        /// <summary>
        /// 软件设置模型类
        /// </summary>
        public SettingsModel Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SettingsViewModel()
        {
            OKCmd = new RelayCommand(OK_Execute);
            FolderBrowserCmd = new RelayCommand(FolderBrowser_Execute);
            FileBrowserCmd = new RelayCommand<SettingsModel.TemplatePathType>(FileBrowser_Execute);
            ResetAllPhotoNoCmd = new RelayCommand(ResetAllPhotoNo_Execute);

            InitSettings();
        }

        /// <summary>
        /// 初始化设置
        /// </summary>
        void InitSettings()
        {
            RegistryManage.LoadSoftwareSettings(settings);

            // The choices run from 1 through 100 inclusive, giving 100 entries.
            for (int i = 1; i <= 100; i++)
                maxConcurrentItems.Add(i);
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        void SaveSettings()
        {

        }

        /// <summary>
        /// 验证设置
        /// </summary>
        void Valid()
        {         
            // Runs before saving so paths that no longer exist are not written: a missing folder
            // falls back to the desktop, and a missing template file becomes an empty path.
            if (!System.IO.Directory.Exists(settings.DefaultFolder))
                settings.DefaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            if (!System.IO.File.Exists(settings.TemplateHorizontalPath))
                settings.TemplateHorizontalPath = "";

            if (!System.IO.File.Exists(settings.TemplateVerticalPath))
                settings.TemplateVerticalPath = "";

            if (!System.IO.File.Exists(settings.TemplatePath))
                settings.TemplatePath = "";

            // The overlay-photo type needs at least one of the two orientation templates. The
            // checks above already blanked missing files, so both absent drops the type to None.
            if (settings.RbtnTemplateType == SettingsModel.TemplateType.OverlayPhoto
                && !System.IO.File.Exists(settings.TemplateHorizontalPath)
                && !System.IO.File.Exists(settings.TemplateVerticalPath))
                settings.RbtnTemplateType = SettingsModel.TemplateType.None;

            // The overlay-template type also needs a nonzero size; an existing file with
            // TemplateWidth 0 still drops the type to None.
            if (settings.RbtnTemplateType == SettingsModel.TemplateType.OverlayTemplate)
            {
                if (!System.IO.File.Exists(settings.TemplatePath) || settings.TemplateWidth == 0 || settings.TemplateHeight == 0)
                    settings.RbtnTemplateType = SettingsModel.TemplateType.None;
            }
        }

        /// <summary>
        /// OK命令
        /// </summary>
        public ICommand OKCmd
        {
            get;
            set;
        }
        /// <summary>
        /// OK命令方法
        /// </summary>
        void OK_Execute()
        {
            // The close message goes out first, so validation and saving happen after the window
            // is asked to close.
            MsgModel msgClose = new MsgModel() { Status = Status.Success, Result = CmdType.Close };
            Messenger.Default.Send<MsgModel>(msgClose);

            Valid();
            RegistryManage.SaveSoftwareSettings(settings);
        }

        /// <summary>
        /// 文件夹浏览命令
        /// </summary>
        public ICommand FolderBrowserCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 文件夹浏览命令方法
        /// </summary>
        void FolderBrowser_Execute()
        {
            Messenger.Default.Send<object>(null, "FolderBrowserWindow");
        }

        /// <summary>
        /// 重置所有摄影机的照片编号命令
        /// </summary>
        public ICommand ResetAllPhotoNoCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 重置所有摄影机的照片编号命令方法
        /// </summary>
        void ResetAllPhotoNo_Execute()
        {
            ViewModelLocator.Main.ResetAll();

            // ResetAll has already set every device's PhotoNo to 1; this ShowMsg message carries
            // the localized confirmation text in Result.
            MsgModel msg = new MsgModel() { Status = Status.Success, CmdType = CmdType.ShowMsg,
                Result = LanguageManage.GetDefines("SettingsWindow_LabelContent_ResetPhotoNo") };
            Messenger.Default.Send<MsgModel>(msg);
        }

        /// <summary>
        /// 文件浏览命令
        /// </summary>
        public ICommand FileBrowserCmd
        {
            get;
            set;
        }
        /// <summary>
        /// 文件浏览命令方法
        /// </summary>
        /// <param name="obj">模板类型类</param>
        void FileBrowser_Execute(SettingsModel.TemplatePathType obj)
        {
            // The command parameter says which template path is being browsed for, so the listener
            // knows which setting to fill.
            Messenger.Default.Send<SettingsModel.TemplatePathType>(obj, "FileBrowserWindow");
        }
    }
}
