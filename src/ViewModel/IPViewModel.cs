/*
 * Backs the single-address entry dialog by checking the bound Ip string when OK runs. It reports
 * the outcome as a MsgModel through the MVVM Light default Messenger so the view can react. A
 * valid address also asks the dialog to close and is passed to the main view model's AddIp.
 */
namespace QuadaVel.Matrix.ViewModel
{
    using QuadaVel.Matrix.Model;
    using QuadaVel.Matrix.Class;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using System.Net;
    using System.Windows.Input;
    using System;

    /// <summary>
    /// IP操作视图模型类
    /// </summary>
    public class IPViewModel
    {
        string ip = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        public IPViewModel()
        {
            OKCmd = new RelayCommand(OK_Execute);
        }

        /// <summary>
        /// IP地址
        /// </summary>
        public string Ip
        {
            get { return ip; }
            set
            {
                if (ip != value)
                {
                    ip = value; 
                }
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
        private void OK_Execute()
        {
            // On failure only a Fail status is sent, so the dialog stays open and nothing is
            // added.
            if (!ValidateIP(ip))
            {
                MsgModel msg = new MsgModel() { Status = Status.Fail };
                Messenger.Default.Send<MsgModel>(msg);
                return;
            }

            // The close message is sent before AddIp, so the dialog is asked to close even when
            // AddIp then adds nothing or shows its seven-device limit message.
            MsgModel msgClose = new MsgModel() { Status = Status.Success, Result = CmdType.Close };
            Messenger.Default.Send<MsgModel>(msgClose);

            ViewModelLocator.Main.AddIp(ip);
        }

        /// <summary>
        /// 验证IP是否有效
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <returns>true有效，false无效</returns>
        bool ValidateIP(string ip)
        {
            if (ip.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Length == 4)
            {
                IPAddress ipaddress;
                if (IPAddress.TryParse(ip, out ipaddress))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
    }
}
