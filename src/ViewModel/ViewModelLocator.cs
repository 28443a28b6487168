/*
 * Registers each window's view model with MVVM Light's SimpleIoc and exposes static properties
 * that fetch them, which lets view models reach one another. The IP and settings view models use
 * this to reach Main. SimpleIoc keeps one shared instance per registered type, created on first
 * request, so every read of a property returns that same object.
 */
namespace QuadaVel.Matrix.ViewModel
{
    using GalaSoft.MvvmLight.Ioc;
    using CommonServiceLocator;

    /// <summary>
    /// 试图模型定位类
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ViewModelLocator()
        {
            // The static properties read through ServiceLocator.Current, so an instance of this
            // class must be constructed before any of them is used.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<IPRangeViewModel>();
            SimpleIoc.Default.Register<IPViewModel>();
            SimpleIoc.Default.Register<CameraParamViewModel>();
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<AccessPasswardViewModel>();
        }

        /// <summary>
        /// 主窗口试图模型类
        /// </summary>
        public static MainViewModel Main
        {
            get
            {
                // The first read creates MainViewModel, which loads devices and starts its polling
                // thread; later reads return that same instance.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }
        /// <summary>
        /// IP范围输入窗口试图模型类
        /// </summary>
        public static IPRangeViewModel IPRange
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IPRangeViewModel>();
            }
        }
         /// <summary>
        /// IP输入窗口视图模型类
        /// </summary>
        public static IPViewModel IP
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IPViewModel>();
            }
        }
         /// <summary>
        /// 摄影机参数窗口视图模型类
        /// </summary>
        public static CameraParamViewModel CameraParam
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CameraParamViewModel>();
            }
        }
         /// <summary>
        /// 设置窗口视图模型类
        /// </summary>
        public static SettingsViewModel Settings
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingsViewModel>();
            }
        }
         /// <summary>
        /// 访问密码窗口视图模型类
        /// </summary>
        public static AccessPasswardViewModel AccessPwd
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AccessPasswardViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
