// Stand-in for the webcam of the member photo (a device this machine lacks): its picture is the
// image file named by the environment variable SPARKLE_WEBCAM_IMAGE; without one it delivers none.
using System;
using System.Drawing;
using System.IO;

namespace Webcam
{
    public static class Camera
    {
        public const string ImageVariable = "SPARKLE_WEBCAM_IMAGE";

        /// <summary>The camera's current picture, or null when there is none.</summary>
        public static Bitmap Picture()
        {
            string file = Environment.GetEnvironmentVariable(ImageVariable);
            return File.Exists(file) ? new Bitmap(file) : null;
        }
    }
}
