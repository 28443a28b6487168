/*
 * Hosts the settings dialog and does the UI work its messages ask for: folder and PNG file pickers
 * that write their choice into the shared ViewModelLocator.Settings.Settings object, and message
 * boxes or closing for MsgModel messages. The constructor registers three messenger handlers and
 * loads the stored settings into that shared object, and unloading drops every registration. The
 * file picker maps a TemplatePathType to one of three path properties through the paired Get and
 * Set helpers, so both switches must stay in step.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using System.IO;

using MahApps.Metro.Controls;
using GalaSoft.MvvmLight.Messaging;
using QuadaVel.Matrix.Model;
using QuadaVel.Matrix.ViewModel;
using QuadaVel.Matrix.Class;

namespace QuadaVel.Matrix.View
{
    /// <summary>
    /// SettingsWindowView
    /// </summary>
    public partial class SettingsWindowView : MetroWindow
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingsWindowView()
        {
            //画面初期化処理
            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
            Messenger.Default.Register<MsgModel>(this, MessageShow);
            // Only messages sent with the token "FolderBrowserWindow" reach ShowFolderBrowser, and
            // their payload is ignored. The file picker below likewise listens only for the
            // "FileBrowserWindow" token and takes the path kind as its payload.
            Messenger.Default.Register<object>(this, "FolderBrowserWindow", ShowFolderBrowser);
            Messenger.Default.Register<SettingsModel.TemplatePathType>(this, "FileBrowserWindow", ShowFileBrowser);

            this.Unloaded += (sender, e) => { Messenger.Default.Unregister(this); };
            RegistryManage.LoadSoftwareSettings(ViewModelLocator.Settings.Settings);
        }

        /// <summary>
        /// 閉じるボタン クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same LoadSoftwareSettings call as the constructor on the shared Settings
            // object before closing. A Close command handled in MessageShow closes the window
            // without this call.
            RegistryManage.LoadSoftwareSettings(ViewModelLocator.Settings.Settings);
            this.Close();
        }

        /// <summary>
        /// 画面移動対応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //画面移動
            if (e.ButtonState == MouseButtonState.Pressed) this.DragMove();
        }

        /// <summary>
        /// 文件路径选择画面表示处理
        /// </summary>
        /// <param name="obj"></param>
        private void ShowFolderBrowser(object obj)
        {
            FolderBrowserDialog folderBrowser = new FolderBrowserDialog();
            // The dialog starts in the stored default folder only if that folder still exists;
            // otherwise it keeps its own start folder. Cancelling leaves DefaultFolder unchanged.
            if (Directory.Exists(ViewModelLocator.Settings.Settings.DefaultFolder))
            {
                folderBrowser.SelectedPath = ViewModelLocator.Settings.Settings.DefaultFolder;
            }
            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ViewModelLocator.Settings.Settings.DefaultFolder = folderBrowser.SelectedPath;
            }
            folderBrowser.Dispose();
        }

        /// <summary>
        /// ファイル指定画面表示処理
        /// </summary>
        /// <param name="obj"></param>
        private void ShowFileBrowser(SettingsModel.TemplatePathType obj)
        {
            OpenFileDialog fileBrowser = new OpenFileDialog();
            // The stored path is the chosen file; the picker starts in its folder when that exists.
            string templatePath = GetFileBrowserPath(obj);
            // An empty stored path skips the folder lookup. For example, "C:\Tpl\h.png" starts the
            // picker in "C:\Tpl" when that folder exists, while a bare "h.png" yields an empty
            // folder name, Directory.Exists returns false, and no initial folder is set.
            if (templatePath != "" && Directory.Exists(Path.GetDirectoryName(templatePath)))
            {
                fileBrowser.InitialDirectory = Path.GetDirectoryName(templatePath);
            }
            fileBrowser.Filter = "Image Files(*.PNG)| *.PNG";

            if (fileBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SetFileBrowserPath(obj, fileBrowser.FileName);
            }
            fileBrowser.Dispose();
        }

        /// <summary>
        /// FileBrowser Path取得
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private string GetFileBrowserPath(SettingsModel.TemplatePathType obj)
        {
            // An enum value that is not handled returns an empty string, for which the caller sets
            // no initial folder.
            string result = "";

            switch (obj)
            {
                case SettingsModel.TemplatePathType.Horizontal:
                    result = ViewModelLocator.Settings.Settings.TemplateHorizontalPath;
                    break;
                case SettingsModel.TemplatePathType.Vertical:
                    result = ViewModelLocator.Settings.Settings.TemplateVerticalPath;
                    break;
                case SettingsModel.TemplatePathType.Template:
                    result = ViewModelLocator.Settings.Settings.TemplatePath;
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// FileBrowser Path設定
        /// </summary>
        /// <param name="obj"></param>
        private void SetFileBrowserPath(SettingsModel.TemplatePathType obj, string value)
        {
            // Mirrors GetFileBrowserPath case for case; a TemplatePathType value with no case here
            // drops the chosen file name without any message.
            switch (obj)
            {
                case SettingsModel.TemplatePathType.Horizontal:
                    ViewModelLocator.Settings.Settings.TemplateHorizontalPath = value;
                    break;
                case SettingsModel.TemplatePathType.Vertical:
                    ViewModelLocator.Settings.Settings.TemplateVerticalPath = value;
                    break;
                case SettingsModel.TemplatePathType.Template:
                    ViewModelLocator.Settings.Settings.TemplatePath = value;
                    break;
            }
        }

        /// <summary>
        /// メッセージ表示
        /// </summary>
        /// <param name="msg"></param>
        private void MessageShow(MsgModel msg)
        {
            // Every MsgModel on the default messenger arrives here, so a Fail from any sender
            // shows the same fixed error text.
            if (msg.Status == Status.Fail)
            {
                System.Windows.MessageBox.Show("IP地址错误", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // Close here calls this.Close() directly and skips the LoadSoftwareSettings call
                // made by the close button. ShowMsg shows Result's text in an information box, and
                // any other command type is ignored.
                if (msg.CmdType == CmdType.Close)
                {
                    //「閉じる」ボタン処理を実行する
                    this.Close();
                }
                else if (msg.CmdType == CmdType.ShowMsg)
                {
                    System.Windows.MessageBox.Show(msg.Result.ToString(), "QuadaVel Matrix", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
    }
}
