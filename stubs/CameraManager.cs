// Stand-in for the camera library (MediaLib.CameraManager). Cameras are devices that are not here:
// this one finds no camera and opens none, so callers take their "no camera" path.
using System;
using System.Collections.Generic;

namespace EasyClassServer.MediaLib
{
    public class CameraManager
    {
        public static CameraManager Inst = new CameraManager();

        public delegate void OnCaptureDelegate(IntPtr pixels, int width, int height, int linesize);

        /// <summary>
        /// Raised for each captured frame; with no camera it is never raised.
        /// </summary>
        public event OnCaptureDelegate OnCapture = delegate { };

        public List<string> EnumCameras()
        {
            return new List<string>();
        }

        /// <summary>
        /// Returns the opened camera's id, 0 when it cannot be opened.
        /// </summary>
        public uint OpenCamera(string cam, int width, int height)
        {
            return 0;
        }

        public void CloseCamera(uint camId)
        {
        }
    }
}
