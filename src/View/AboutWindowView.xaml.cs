/*
 * About dialog, owned by the main window, that shows the assembly version. It opens hyperlinks
 * through the shell and opens the log file for feedback.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Reflection;

namespace QuadaVel.Matrix.View
{
    using QuadaVel.Matrix.Class;

    /// <summary>
    /// AboutWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindowView
    {
        public AboutWindowView()
        {
            this.InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.tbxVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void WindowMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Starting a process with the link's absolute URI lets the shell open it in the
            // default handler for that scheme.
            ProcessStartInfo psi = new ProcessStartInfo((sender as System.Windows.Documents.Hyperlink).NavigateUri.AbsoluteUri);
            Process.Start(psi);
        }

        private void FeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            // When the log file does not exist, the click does nothing; otherwise the file opens
            // in its associated program.
            if (File.Exists(LogManage.LogFilePath))
            {
                Process.Start(LogManage.LogFilePath);
            }
        }
    }
}
