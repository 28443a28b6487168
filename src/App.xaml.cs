using System.Windows;
using QuadaVel.Matrix.Class;

namespace QuadaVel.Matrix
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            LogManage.InitLog();
            LanguageManage.InitLanguage();
            // Resources are created on first use; the locator registers the view models that
            // MainWindow reads through ViewModelLocator.Main, so it is created before MainWindow.
            FindResource("Locator");
            base.OnStartup(e);
        }
    }
}
