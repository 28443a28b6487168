using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QuadaVel.Matrix.ViewModel;

namespace QuadaVel.Matrix.Tests
{
    public static class TestSettings
    {
        static bool locatorCreated;

        /// <summary>
        /// Creates the ViewModelLocator once, as App.xaml does, so that its properties resolve.
        /// </summary>
        public static void CreateLocator()
        {
            lock (typeof(TestSettings))
            {
                if (!locatorCreated)
                {
                    new ViewModelLocator();
                    locatorCreated = true;
                }
            }
        }

        /// <summary>
        /// The settings that the program reads.
        /// </summary>
        public static QuadaVel.Matrix.Model.SettingsModel Current
        {
            get
            {
                CreateLocator();
                return ViewModelLocator.Settings.Settings;
            }
        }
    }

    public static class TestImages
    {
        public static void Save(string path, int width, int height, Color color, ImageFormat format)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(path, format);
            }
        }

        /// <summary>
        /// A frame: opaque blue with a transparent window at (x, y, w, h).
        /// </summary>
        public static void SaveFrame(string path, int width, int height, Rectangle window)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Blue);
                    g.SetClip(window);
                    g.Clear(Color.Transparent);
                }
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Sets a 100x80 template in folder, with its window at the configured rectangle
        /// (10, 10, 50, 40), as the OverlayTemplate settings; returns its path.
        /// </summary>
        public static string UseTemplate(string folder)
        {
            string template = Path.Combine(folder, "template.png");
            SaveFrame(template, 100, 80, new Rectangle(10, 10, 50, 40));
            TestSettings.Current.TemplatePath = template;
            TestSettings.Current.TemplatePosition = "10,10,50,40";
            return template;
        }

        public static Bitmap Load(string path)
        {
            return new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
        }
    }
}
