/*
 * Checks the IP range typed in the IP dialog and starts a scan. An invalid range sends a Fail
 * MsgModel and stops; a valid one sends a close message and then passes the text, wildcard
 * included, to the main view model's ScanIp.
 */
using System;
using System.Windows.Input;
using System.Net;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

using QuadaVel.Matrix.Model;

namespace QuadaVel.Matrix.ViewModel
{
    public class IPRangeViewModel : ViewModelBase
    {
        string ipRange = "192.168.9.*";

        public IPRangeViewModel()
        {
            this.OKCmd = new RelayCommand(OK_Execute);
        }

        public string IpRange
        {
            get { return ipRange; }
            set
            {
                if (ipRange != value)
                {
                    ipRange = value;
                }
            }
        }

        public ICommand OKCmd { get; set; }

        private void OK_Execute()
        {
            if (!ValidateIP(this.ipRange))
            {
                MsgModel msgFail = new MsgModel
                    {
                        Status = Status.Fail
                    };
                Messenger.Default.Send(msgFail);
                return;
            }

            MsgModel msg = new MsgModel
            {
                Status = Status.Success,
                Result = CmdType.Close
            };
            Messenger.Default.Send(msg);

            ViewModelLocator.Main.ScanIp(this.ipRange);
        }

        private bool ValidateIP(string ip)
        {
            ip = ip.Replace(".*", ".1");
            if (ip.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Length == 4)
            {
                IPAddress uselessIP;
                if (IPAddress.TryParse(ip, out uselessIP))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
