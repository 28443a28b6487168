/*
 * Treats a camera model string as Sony when it contains one of three substrings or equals one
 * exact model name; null gives false.
 */
namespace QuadaVel.Matrix.Class
{
    public static class CameraManage
    {
        public static bool IsSony(string cameraModel)
        {
            if (cameraModel == null)
                return false;
            if (cameraModel.Contains("Sony") || cameraModel.Contains("SLT-") || cameraModel.Contains("ILCE") || cameraModel == "DSC-RX0")
            {
                return true;
            }
            return false;
        }
    }
}
