/*
 * Runs ImageProcessing's two template steps on a 40×30 red PNG in a new temp folder. xUnit builds
 * a new instance for each test, so each test gets its own folder and photo. TestSettings.Current
 * is the settings object the processing reads. Dispose reloads the stored settings into it,
 * replacing the template paths a test set, and then deletes the folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QuadaVel.Matrix.Class;
using Xunit;

namespace QuadaVel.Matrix.Tests
{
    public class ImageProcessingTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "templates-" + Guid.NewGuid().ToString("N"));
        readonly string photo;

        public ImageProcessingTests()
        {
            Directory.CreateDirectory(folder);
            photo = Path.Combine(folder, "photo.png");
            TestImages.Save(photo, 40, 30, Color.Red, ImageFormat.Png);
        }

        public void Dispose()
        {
            RegistryManage.LoadSoftwareSettings(TestSettings.Current);
            Directory.Delete(folder, true);
        }

        static void AssertColor(Color expected, Color actual)
        {
            Assert.Equal(expected.ToArgb(), actual.ToArgb());
        }

        [Fact]
        public void ApplyPhotoDrawsThePhotoInTheRectangleUnderTheTemplate()
        {
            // The assertions below depend on the template that this sets up: 100×80, and blue
            // wherever the photo does not show.
            TestImages.UseTemplate(folder);

            ImageProcessing.ApplyPhoto(photo);

            using (Bitmap result = TestImages.Load(photo))
            {
                // The result takes the template's size. (35, 30) lies inside the photo rectangle,
                // while (5, 5) and (80, 60) lie in the blue around it.
                Assert.Equal(new Size(100, 80), result.Size);
                AssertColor(Color.Red, result.GetPixel(35, 30));
                AssertColor(Color.Blue, result.GetPixel(5, 5));
                AssertColor(Color.Blue, result.GetPixel(80, 60));
            }
        }

        [Fact]
        public void ApplyPhotoFrameKeepsAPhotoWithoutOrientationUprightInTheHorizontalFrame()
        {
            string horizontal = Path.Combine(folder, "horizontal.png");
            string vertical = Path.Combine(folder, "vertical.png");
            // The horizontal frame is 40×30 and shows the photo in the rectangle at (5, 5) that is
            // 30 wide and 20 high. (1, 1) lies on the frame and (20, 15) inside the rectangle.
            TestImages.SaveFrame(horizontal, 40, 30, new Rectangle(5, 5, 30, 20));
            // The vertical frame is plain green, so a green result would mean the 40×30 photo was
            // put in the wrong frame.
            TestImages.Save(vertical, 30, 40, Color.Green, ImageFormat.Png);
            TestSettings.Current.TemplateHorizontalPath = horizontal;
            TestSettings.Current.TemplateVerticalPath = vertical;
            using (Bitmap marked = TestImages.Load(photo))
            {
                // A lime 10×10 corner marks the top left of the photo. Scaled into the 30×20
                // rectangle it covers about (5..12, 5..11), so (7, 7) stays lime only if the photo
                // was not turned.
                using (Graphics g = Graphics.FromImage(marked))
                    g.FillRectangle(Brushes.Lime, 0, 0, 10, 10);
                marked.Save(photo, ImageFormat.Png);
            }

            ImageProcessing.ApplyPhotoFrame(photo);

            using (Bitmap result = TestImages.Load(photo))
            {
                Assert.Equal(new Size(40, 30), result.Size);
                AssertColor(Color.Blue, result.GetPixel(1, 1));
                AssertColor(Color.Red, result.GetPixel(20, 15));
                // Not turned: the photo's top left corner stays at the top left.
                AssertColor(Color.Lime, result.GetPixel(7, 7));
            }
        }

        [Fact]
        public void AFileThatIsNotAnImageIsLeftAsItWas()
        {
            // The returned path also serves as the vertical frame, so both methods find a template
            // and fail only on the photo.
            TestSettings.Current.TemplateVerticalPath = TestImages.UseTemplate(folder);
            File.WriteAllText(photo, "not an image");

            ImageProcessing.ApplyPhoto(photo);
            ImageProcessing.ApplyPhotoFrame(photo);

            // The text is unchanged, so neither method wrote over a file it could not read as an
            // image.
            Assert.Equal("not an image", File.ReadAllText(photo));
        }
    }
}
