/*
 * Prints one image on the default printer's page. The image is loaded inside the PrintPage
 * handler, rotated to match the page orientation, and stretched over the whole page. Only one page
 * is printed, because HasMorePages is never set. Failures are written to the trace log rather than
 * thrown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;

namespace QuadaVel.Matrix.Class
{
    // Printer管理
    public static class PrintManage
    {
        /// <summary>
        /// 自动打印图片
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="image"></param>
        public static void AutoPrint(string folder, string image)
        {
            try
            {
                // 打印文档
                System.Drawing.Printing.PrintDocument prtdoc = new System.Drawing.Printing.PrintDocument();

                // 事件处理程序，打印页。
                prtdoc.PrintPage += new PrintPageEventHandler((printSender, printArgs) =>
                    {
                        Image currentImage = null;
                        // The folder is joined with a backslash. A null or empty folder means the
                        // image argument is used as the full path.
                        if (folder != null && !folder.Equals(""))
                        {
                            currentImage = Image.FromFile(folder + "\\" + image);
                        }
                        else
                        {
                            currentImage = Image.FromFile(image);
                        }
                        // Rotation makes the image shape match the page. For example, a 600x800
                        // image on a landscape page is rotated by 270 degrees to 800x600.
                        if (prtdoc.DefaultPageSettings.Landscape == true)
                        {
                            if (currentImage.Height > currentImage.Width)
                                currentImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        }//画面横向打印，竖向照片旋转为横向
                        else
                        {
                            if (currentImage.Height < currentImage.Width)
                                currentImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        }//画面纵向打印，横向照片旋转为竖向
                        // Drawing into PageBounds scales the image to the full sheet, so its
                        // aspect ratio follows the page and not the image.
                        printArgs.Graphics.DrawImage(currentImage, printArgs.PageBounds);
                        // Releases the file and the memory once the page is drawn.
                        currentImage.Dispose();
                    });
                // 打印文档。
                prtdoc.Print();
            }
            catch (Exception ex)
            {
                // Errors raised by Print, such as a missing printer, are logged here and the
                // method returns normally.
                Trace.TraceError(ex.ToString());
            }
        }
    }
}
