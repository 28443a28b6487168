/*
 * Handles the access-password dialog's OK command. It first sends a Success MsgModel with Result
 * set to CmdType.Close on the default messenger, then passes the PasswordBox text to the main view
 * model's SetAccessPwd.
 */
using System.Windows.Input;
using System.Windows.Controls;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using QuadaVel.Matrix.Model;
using QuadaVel.Matrix.View;
using QuadaVel.Matrix.Class;

namespace QuadaVel.Matrix.ViewModel
{
    public class AccessPasswardViewModel
    {
        public AccessPasswardViewModel()
        {
            this.OKCmd = new RelayCommand<PasswordBox>(OK_Execute);
        }

        public ICommand OKCmd { get; set; }

        private void OK_Execute(PasswordBox pwdBox)
        {
            MsgModel msg = new MsgModel
            {
                Status = Status.Success,
                Result = CmdType.Close
            };
            Messenger.Default.Send(msg);

            ViewModelLocator.Main.SetAccessPwd(pwdBox.Password);
        }
    }
}
