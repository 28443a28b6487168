/*
 * Draws a frame template over a photo file and writes the result back to the same path.
 * ApplyPhotoFrame reads the EXIF orientation, picks the horizontal or vertical template from
 * settings, turns the pixels upright and stretches the template over the whole photo. ApplyPhoto
 * instead scales the photo into a rectangle from settings on a canvas the size of the template,
 * then draws the template on top. Failures in either are written to the trace log and not thrown.
 */
using QuadaVel.Matrix.ViewModel;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Diagnostics;

namespace QuadaVel.Matrix.Class
{
    public class ImageProcessing
    {
        /// <summary>
        /// 添加相框
        /// </summary>
        /// <param name="photoPath">图片路径</param>
        public static void ApplyPhotoFrame(string photoPath)
        {
            try
            {
                // The photo is read into memory rather than opened with Image.FromFile, which
                // would lock the file and block the Save to the same path; the stream has to stay
                // open while the image is in use.
                using (var stream = new MemoryStream(File.ReadAllBytes(photoPath)))
                using (var image = System.Drawing.Image.FromStream(stream))
                {
                    Image watermark = null;
                    try
                    {
                        // Property 274 is the EXIF orientation tag, and its first byte is taken; a
                        // photo without the tag gives 0.
                        byte orientation = image.PropertyItems.Where(m => m.Id == 274).FirstOrDefault()?.Value[0] ?? 0;

                        // Upright (1), untagged (0) and upside-down (3) photos are landscape; 6 and 8
                        // are turned a quarter to the right or to the left.
                        if (orientation != 6 && orientation != 8)
                        {
                            watermark = Image.FromFile(ViewModelLocator.Settings.Settings.TemplateHorizontalPath);
                            // Only the upside-down case needs turning for a landscape template.
                            if (orientation == 3)
                            {
                                image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            }
                        }
                        else if (orientation == 6)
                        {
                            watermark = Image.FromFile(ViewModelLocator.Settings.Settings.TemplateVerticalPath);
                            // Tag 6 is turned 90 degrees clockwise, so width and height swap to
                            // portrait.
                            image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        }
                        else
                        {
                            watermark = Image.FromFile(ViewModelLocator.Settings.Settings.TemplateVerticalPath);
                            // Tag 8 is turned 270 degrees clockwise, the reverse of tag 6.
                            image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        }
                        // The pixels now stand upright, so the tag goes; else viewers turn the saved
                        // photo once more.
                        if (orientation == 3 || orientation == 6 || orientation == 8)
                        {
                            image.RemovePropertyItem(274);
                        }

                        // The template is stretched to the turned photo's size, and the photo
                        // keeps its own size.
                        Image newImage = CombinImage(watermark, image);
                        newImage.Save(photoPath);
                        newImage.Dispose();
                    }
                    catch(Exception e)
                    {
                        // This inner catch covers loading the template and saving, while the outer
                        // one covers reading and decoding the photo.
                        Trace.TraceError("open photo frame error {0}, please check the path", e.Message);
                    }
                    finally
                    {
                        // The template file handle is released whether or not the save succeeded.
                        watermark?.Dispose();
                    }
                }
            }
            catch(Exception e)
            {
                Trace.TraceError("open photo error {0}, please use jpg", e.Message);
            }
        }

        public static void ApplyPhoto(string photoPath)
        {
            try
            {
                using (var stream = new MemoryStream(File.ReadAllBytes(photoPath)))
                using (var image = System.Drawing.Image.FromStream(stream))
                {
                    Image watermark = null;
                    try
                    {
                        // A single template path is used whatever the photo's orientation.
                        watermark = Image.FromFile(ViewModelLocator.Settings.Settings.TemplatePath);
                        int x = ViewModelLocator.Settings.Settings.TemplateX;
                        int y = ViewModelLocator.Settings.Settings.TemplateY;
                        int w = ViewModelLocator.Settings.Settings.TemplateWidth;
                        int h = ViewModelLocator.Settings.Settings.TemplateHeight;
                        // With a 1200x1800 template and a rectangle of 100,100,1000,1500, the
                        // photo is stretched to 1000x1500 at 100,100, and the result is 1200x1800.
                        Image newImage = CombinImage(watermark, image, new Rectangle(x, y, w,h));
                        // The new bitmap has no format of its own, so it is saved in the photo's.
                        newImage.Save(photoPath, image.RawFormat);
                        newImage.Dispose();
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("open photo frame error {0}, please check the path", e.Message);
                    }
                    finally
                    {
                        watermark?.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("open photo error {0}, please use jpg", e.Message);
            }
        }

        /// <summary>
        /// 图片合并
        /// </summary>
        /// <param name="photoFrame">相框图</param>
        /// <param name="photo">照片图</param>
        private static Image CombinImage(Image photoFrame, Image photo)
        {
            // Drawing onto a clone leaves the source photo's pixels untouched.
            Image image = (Image)photo.Clone();

            using (Graphics g = Graphics.FromImage(image))
            {
                // A 600x900 frame over a 4000x6000 photo is scaled to 4000x6000, and the photo
                // shows through the frame's transparent parts.
                g.DrawImage(photoFrame, new Rectangle(0, 0, photo.Width, photo.Height), new Rectangle(0, 0, photoFrame.Width, photoFrame.Height), GraphicsUnit.Pixel);
            }

            return image;
        }

        private static Image CombinImage(Image photoFrame, Image photo, Rectangle destRect)
        {
            // The canvas takes the template's size, not the photo's.
            Image image = new Bitmap(photoFrame.Width, photoFrame.Height);

            using (Graphics g = Graphics.FromImage(image))
            {
                // The photo is drawn first so that the frame lies on top of it.
                g.DrawImage(photo, destRect, new Rectangle(0, 0, photo.Width, photo.Height), GraphicsUnit.Pixel);
                g.DrawImage(photoFrame, new Rectangle(0, 0, photoFrame.Width, photoFrame.Height), new Rectangle(0, 0, photoFrame.Width, photoFrame.Height), GraphicsUnit.Pixel);
            }

            return image;
        }
    }
}
