// Stand-in for the video decoder of screen mirroring (MediaLib.MediaPlayer). Decoding the devices'
// video is a renderer's job that nothing here provides: packets are accepted and dropped, and no
// frame is ever decoded, so a mirror tile stays black.
using System;
using Newtonsoft.Json.Linq;

namespace EasyClassServer.MediaLib
{
    public class MediaPlayer
    {
        public delegate void OnDecodedDelegate(int width, int height, int stride, IntPtr bgr32, long timeStamp);

        /// <summary>
        /// Raised for each decoded BGR32 frame; the stand-in decodes none.
        /// </summary>
        public event OnDecodedDelegate OnDecoded = delegate { };

        public void Open(JObject cfg)
        {
        }

        public void PushPkt(int type, byte[] data, long timeStamp)
        {
        }

        public void Close()
        {
        }
    }
}
