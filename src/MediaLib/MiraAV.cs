using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace EasyClassServer.MediaLib
{
    /// <summary>
    /// 投屏用的时间, 等待和图像复制
    /// </summary>
    public static class MiraAV
    {
        /// <summary>
        /// 毫秒计时, 只用于比较两个时刻
        /// </summary>
        public static long GetTime()
        {
            // TickCount64 counts milliseconds since system start and does not wrap the way the
            // 32-bit TickCount does.
            return Environment.TickCount64;
        }

        public static void Sleep(int ms)
        {
            Thread.Sleep(ms);
        }

        /// <summary>
        /// 逐行复制BGR32图像(每像素4字节), 两边的行宽可以不同
        /// </summary>
        public static void MiraMedia_Copy(int width, int height, IntPtr src, int srcStride, IntPtr dst, int dstStride)
        {
            // Only width*4 bytes per row are copied, and stride padding on either side is left
            // untouched. For example, width 100 copies 400 bytes per row even when the stride is
            // 416.
            int rowBytes = width * 4;
            byte[] row = new byte[rowBytes];
            for (int y = 0; y < height; y++)
            {
                // Marshal.Copy has no pointer-to-pointer overload, so each row goes through the
                // managed buffer.
                Marshal.Copy(src + y * srcStride, row, 0, rowBytes);
                Marshal.Copy(row, 0, dst + y * dstStride, rowBytes);
            }
        }
    }
}
