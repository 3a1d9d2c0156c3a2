/*
 * Collects static helpers used across the server: geometry on WPF points and rectangles, image
 * loading and saving, folder and registry setting lookups, HTTP get, post, download and upload,
 * hashing, and process launching. Many helpers are thin wrappers over native and Win32 calls, and
 * each wrapper allocates and frees the unmanaged buffers it passes to them. The static constructor
 * reads the performance-counter frequency once, so gettime can turn counter ticks into
 * milliseconds. Folder helpers chain from GetDocDirectory, which feeds the temp and personal
 * folders and the mapping between local files and HTTP URLs. The transfer helpers share
 * CopyWithProgress, whose callback can cancel a download or upload partway through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Windows.Interop;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace EasyClassServer
{
    /// <summary>
    /// Holds only static members, so every helper is called without an instance; the shared mutable
    /// state is limited to cpuFreq and the cached dpi.
    /// </summary>
    class ValvoroUtil
    {
        /////////////////////////////////////////////////////////////////////////////////////////////////
        //
        //      CursorPos
        // 
        /////////////////////////////////////////////////////////////////////////////////////////////////
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetCursorPos(out POINT pt);

        /// <summary>
        /// Returns the raw Win32 cursor position in physical screen pixels; no DPI scaling is
        /// applied, so on scaled displays the values differ from WPF device-independent units. The
        /// Boolean result of GetCursorPos is not checked.
        /// </summary>
        public static System.Windows.Point GetCursorPosInScreen()
        {
            POINT pt = new POINT();
            GetCursorPos(out pt);
            return new System.Windows.Point(pt.X, pt.Y);
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////
        //
        //      CPU Clock
        //
        /////////////////////////////////////////////////////////////////////////////////////////////////

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long performanceCount);
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long frequency);

        /// <summary>
        /// Counts per second of the high-resolution counter, filled once by the static constructor
        /// and used as the divisor in gettime.
        /// </summary>
        private static long cpuFreq;

        /////////////////////////////////////////////////////////////////////////////////////////////////
        //
        //      ecutil.dll
        //
        /////////////////////////////////////////////////////////////////////////////////////////////////
        public static readonly ushort findPort = 39107;                 // 检索端口
        public static readonly ushort servPort = 39108;                 // 服务端口

        /// <summary>
        /// The native registry getters write their result into the caller-allocated outVal buffer;
        /// the wrappers below treat a nonzero return as success and read the buffer only then.
        /// </summary>
        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetRegInt(string appPath, string keyName, IntPtr outVal);

        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetRegString(string appPath, string keyName, IntPtr outVal);

        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetRegInt(string appPath, string keyName, UInt32 val);

        /// <summary>
        /// SetProfileString passes a BSTR here, a UTF-16 string pointer, which matches how
        /// GetProfileStringRaw reads strings back as UTF-16.
        /// </summary>
        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetRegString(string appPath, string keyName, IntPtr val);

        ///初始化相关
        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void InitECUtil();

        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CaptureScreen(string savePath, int hasAlpha);

        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CopyBitmap1(IntPtr src, IntPtr dst);

        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CopyBitmap2(IntPtr src, int width, int height, int linesize, IntPtr dst);

        /// <summary>
        /// Private because callers go through the DPI property, which caches the value and clamps
        /// it to at least 96.
        /// </summary>
        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetDPI();

        [DllImport("Gdi32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern IntPtr CreateBitmap(int width, int height, int planes, int bitsperpixel, IntPtr initData);

        [DllImport("Gdi32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int DeleteObject(IntPtr ptrObj);

        /// <summary>
        /// Returns a GDI bitmap handle; GenerateQR converts it to a BitmapSource and then releases
        /// the handle with DeleteObject.
        /// </summary>
        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateQR(string str, int width);

        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StretchImage(string filePath, int width, int height, int keepRatio = 1);

        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ECCopyFile(string fileSrc, string fileDst);

        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern long ECGetFileSize(string filePath);

        /// <summary>
        /// Writes the digest as text into ptrMd5; GetFileMd5 supplies a 128-byte buffer and reads
        /// it back as UTF-16.
        /// </summary>
        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ECGetFileMD5(string filePath, IntPtr ptrMd5);

        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ECSetWindowFront(IntPtr hWnd);

        [DllImport("User32.dll")]
        public static extern int SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Used by the byte-array overload of GetMD5, which copies the managed data into unmanaged
        /// memory first and reads the result as UTF-16 text.
        /// </summary>
        [DllImport("ecutil.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ECGetMD5(IntPtr data, int len, IntPtr pMd5);

        /// <summary>
        /// With NaN, v1 &gt; v2 is false, so min returns v1: min(NaN, 3) is NaN but min(3, NaN) is
        /// 3; max behaves the same way with its comparison.
        /// </summary>
        public static double min(double v1, double v2) { return (v1 > v2) ? v2 : v1; }
        public static double max(double v1, double v2) { return (v1 < v2) ? v2 : v1; }
        /// <summary>
        /// Ties go to v2 because v1 is chosen only when CompareTo is strictly positive.
        /// </summary>
        public static T max<T>(T v1, T v2) where T : IComparable
        {
            return (v1.CompareTo(v2) > 0) ? v1 : v2;
        }

        /// <summary>
        /// 求左上角
        /// </summary>
        public static System.Windows.Point getTopLeft(System.Windows.Point pt1, System.Windows.Point pt2)
        {
            // Rect built from two points normalizes them, so pt1=(5,1) and pt2=(2,4) give TopLeft
            // (2,1) whatever the order.
            System.Windows.Rect rc = new Rect(pt1, pt2);
            return rc.TopLeft;
        }


        /// <summary>
        /// 求右下角
        /// </summary>
        public static System.Windows.Point getBottomRight(System.Windows.Point pt1, System.Windows.Point pt2)
        {
            // With the same normalization, pt1=(5,1) and pt2=(2,4) give BottomRight (5,4).
            System.Windows.Rect rc = new Rect(pt1, pt2);
            return rc.BottomRight;
        }


        public static double getWidth(System.Windows.Point pt1, System.Windows.Point pt2)
        {
            // Absolute difference of the X values, so the order of the points does not matter: X
            // values 5 and 2 give 3.
            return max(pt1.X, pt2.X) - min(pt1.X, pt2.X);
        }


        public static double getHeight(System.Windows.Point pt1, System.Windows.Point pt2)
        {
            return max(pt1.Y, pt2.Y) - min(pt1.Y, pt2.Y);
        }

        public static bool isIntersect(Rect rc1, Rect rc2)
        {
            // The comparisons are strict, so rectangles that only touch count as intersecting:
            // rc1.Right=10 and rc2.Left=10 return true.
            if (rc1.Right < rc2.Left || rc2.Right < rc1.Left || rc1.Bottom < rc2.Top || rc2.Bottom < rc1.Top)
                return false;
            return true;
        }


        public static bool IsValidRect(Rect rc)
        {
            // Zero-width or zero-height rectangles, such as a line or a single point, are rejected
            // as well as Rect.Empty.
            if (rc.IsEmpty)
                return false;
            if (rc.Width <= 0 || rc.Height <= 0)
                return false;
            return true;
        }

        public static Rect UnionRect(Rect rc1, Rect rc2)
        {
            // Each invalid input is ignored, so a zero-area rectangle never stretches the union;
            // when both are invalid the result is Rect.Empty.
            if (!IsValidRect(rc1) && IsValidRect(rc2))
                return rc2;
            if (IsValidRect(rc1) && !IsValidRect(rc2))
                return rc1;
            if (!IsValidRect(rc1) && !IsValidRect(rc2))
                return Rect.Empty;

            // Example: (0,0,2,2) and (5,1,1,4) give left 0, top 0, right 6 and bottom 5, so the
            // result is (0,0,6,5).
            double left = ValvoroUtil.min(rc1.Left, rc2.Left);
            double top = ValvoroUtil.min(rc1.Top, rc2.Top);
            double right = ValvoroUtil.max(rc1.Right, rc2.Right);
            double bottom = ValvoroUtil.max(rc1.Bottom, rc2.Bottom);

            return new Rect(left, top, right - left, bottom - top);
        }


        public static double pow2(double val)
        {
            return val * val;
        }

        // a是顺时针角度
        public static System.Windows.Point rotate(double a, System.Windows.Point pt)
        {
            // Angle a is in radians because it goes straight to Math.Cos and Math.Sin. In WPF's
            // y-down coordinates a positive angle turns clockwise on screen: a=π/2 maps (1,0) to
            // about (0,1), which points downward.
            return new System.Windows.Point(pt.X * Math.Cos(a) - pt.Y * Math.Sin(a), pt.X * Math.Sin(a) + pt.Y * Math.Cos(a));
        }


        // 两点之间的距离
        public static double distance(System.Windows.Point pt1, System.Windows.Point pt2)
        {
            return Math.Sqrt(pow2(pt2.X - pt1.X) + pow2(pt2.Y - pt1.Y));
        }

        //---------------------------------------------------------------
        //      (w,h) -- 被放置区域宽高
        //      dst -- 放置目标区域
        //---------------------------------------------------------------
        public static System.Windows.Rect putCenter(double w, double h, System.Windows.Rect dst)
        {
            // The scale is the smaller of the two ratios, so the placed box fits wholly inside dst
            // while keeping the w:h aspect. Example: w=200, h=100 into (0,0,100,100) gives ratios
            // 0.5 and 1, scale 0.5, size 100x50, centered at (0,25,100,50).
            double alpha_w = dst.Width / w;
            double alpha_h = dst.Height / h;
            double alpha = ValvoroUtil.min(alpha_w, alpha_h);
            double wc = alpha * w;
            double hc = alpha * h;
            return new System.Windows.Rect(dst.Left + (dst.Width - wc) / 2, dst.Top + (dst.Height - hc) / 2, wc, hc);
        }

        //---------------------------------------------------------------
        //  获取文件路径的后缀名
        //---------------------------------------------------------------
        public static string getSuffix(string filePath)
        {
            try
            {
                // Without a dot, LastIndexOf returns -1, so the whole string is returned in lower
                // case. "a/b.PNG" gives "png". The catch turns a null path into an empty string.
                return filePath.Substring(filePath.LastIndexOf('.') + 1).ToLower();
            }
            catch (Exception e)
            {
                App.log.Debug(e);
                return "";
            }
        }

        //---------------------------------------------------------------
        //  获取缓存文件夹
        //---------------------------------------------------------------
        public static string getCacheFolder()
        {
            // Personal is the user's Documents folder; CreateDirectory does nothing when the
            // folder already exists, so each call is cheap to repeat and the path always exists on
            // return.
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\EasyClass\\PainterCache";
            Directory.CreateDirectory(folderPath);
            return folderPath;
        }

        //---------------------------------------------------------------
        //  获取默认数据目录
        //---------------------------------------------------------------
        public static string GetDefaultDataFolder()
        {
            // Also the fallback that GetDocDirectory uses when the registry holds no document
            // folder.
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\EasyClass";
            Directory.CreateDirectory(folderPath);
            return folderPath;
        }

        //---------------------------------------------------------------
        //  bf是图片，filePath是保存路径
        //---------------------------------------------------------------
        public static bool SaveImage(System.Windows.Media.Imaging.BitmapFrame bf, string filePath)
        {
            try
            {
                using System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create);
                // The encoder is chosen by extension: png and jpg/jpeg get their own encoders, and
                // any other extension, including none, is written as BMP. FileMode.Create
                // overwrites an existing file.
                System.Windows.Media.Imaging.BitmapEncoder encoder = null;

                string suffix = getSuffix(filePath);
                if (suffix == "png")
                {
                    encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                }
                else if (suffix == "jpg" || suffix == "jpeg")
                {
                    encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                }
                else
                {
                    encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                }
                encoder.Frames.Add(bf);
                encoder.Save(fs);
                fs.Close();
                return true;
            }
            catch (Exception e)
            {
                App.log.Debug(e);
                return false;
            }
        }

        //---------------------------------------------------------------
        //  获取临时目录
        //---------------------------------------------------------------
        public static string  getTempFolder()
        {
            // Returns null when the TEMP variable is unset; LoadImageFromWeb builds its temporary
            // path from this value.
            return Environment.GetEnvironmentVariable("TEMP");
        }

        //---------------------------------------------------------------
        //  清空文件夹
        //---------------------------------------------------------------
        public static void ClearFolder(string strDir, bool sub=false)
        {
            // Deletes only files and leaves the directories in place; subfolders are visited only
            // when sub is true, and subfolders whose names contain "$" or "Boot" are skipped.
            if (!Directory.Exists(strDir))
                return;
            DirectoryInfo dirInfo = new DirectoryInfo(strDir);

            System.IO.FileInfo[] files = dirInfo.GetFiles();
            // A single try covers the whole pass, so the first delete that fails stops the
            // remaining files and subfolders and is only logged.
            try
            {
                foreach (FileInfo f in files)
                {
                    System.IO.File.Delete(f.FullName);
                }

                if (dirInfo.GetDirectories().Length != 0 & sub)
                {
                    foreach (DirectoryInfo d in dirInfo.GetDirectories())
                    {
                        if (!d.ToString().Contains("$") && !d.ToString().Contains("Boot"))
                            ClearFolder(dirInfo.ToString() + "\\" + d.ToString(), sub);
                    }
                }
            }
            catch (Exception e)
            {
                App.log.Debug(e);
            }
        }

        /// <summary>
        /// Converts counter ticks to milliseconds: a frequency of 10,000,000 and a counter of
        /// 25,000,000 give 2500.0. Only the difference between two calls is meaningful.
        /// </summary>
        public static double gettime()
        {
            long val;
            QueryPerformanceCounter(out val);
            return val * 1000.0 / cpuFreq;
        }

        /// <summary>
        /// The static constructor runs before the first use of any static member, so cpuFreq is set
        /// before gettime can divide by it.
        /// </summary>
        static ValvoroUtil()
        {
            QueryPerformanceFrequency(out cpuFreq);
        }


        /// <summary>
        /// Anything that is not an existing local file is treated as a URL and handed to
        /// LoadImageFromWeb; any failure on either path is logged and returns null.
        /// </summary>
        public static BitmapImage LoadImage(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // The whole file is read into memory and OnLoad decodes it during EndInit, so
                    // the file is not held open; Freeze lets the image be used from other threads.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    using (Stream stream = new MemoryStream(File.ReadAllBytes(filePath)))
                    {
                        image.StreamSource = stream;
                        image.EndInit();
                        image.Freeze();
                        stream.Close();
                    }
                    return image;
                }
                else
                    return LoadImageFromWeb(filePath);
            }
            catch (Exception e)
            {
                App.log.Warn("LoadImage " + filePath + "failed!!!" + e);
                return null;
            }
        }

        public static BitmapImage LoadImageFromWeb(string fileUrl)
        {
            // The GUID name keeps concurrent downloads from colliding in the temp folder, and the
            // URL's suffix is kept on it. The temporary copy is deleted once it has been decoded
            // into memory.
            string tempFile = Guid.NewGuid().ToString() + "." + getSuffix(fileUrl);
            string tempFilePath = getTempFolder() + "\\" + tempFile;
            if (Download(fileUrl, tempFilePath))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                using (Stream stream = new MemoryStream(File.ReadAllBytes(tempFilePath)))
                {
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                    stream.Close();
                }
                File.Delete(tempFilePath);

                return image;
            }
            return null;
        }

        //-----------------------------------------
        //
        //  转换
        //  ANSI和unicode不能遍历判断，如果解析"abcdef",将会得到"好"的一个字，
        //  那么就相当于读的时候少读了一个字节，把最后一个字节丢弃了。
        //  代码里用复制出来，查看字符长，然后用字符串的方式复制出来。
        //
        //-----------------------------------------
        public static string NativeToManaged(IntPtr pNative, bool utf8 = true)
        {
            // A null pointer gives an empty string. In UTF-8 mode the scan stops at the first zero
            // byte; in UTF-16 mode it steps in 2-byte units and stops at the first zero unit.
            if (pNative == IntPtr.Zero)
            {
                return "";
            }
            else
            {
                List<byte> bys = new List<byte>();
                if (utf8)
                {
                    for (int i=0; ; i++)
                    {
                        byte b = Marshal.ReadByte(pNative, i);
                        if (b == 0)
                            break;
                        bys.Add(b);
                    }
                    return Encoding.UTF8.GetString(bys.ToArray(), 0, bys.Count);
                }
                else
                {
                    short s;
                    // Example: bytes 41 00 42 00 00 00 read as units 0x0041, 0x0042, 0, which
                    // gives "AB"; a byte-wise scan would have stopped after the first byte.
                    for (int i = 0; ; i += 2)
                    {
                        s = Marshal.ReadInt16(pNative, i);
                        if (s == 0)
                            break;
                        // BitConverter writes in machine byte order, which on little-endian
                        // Windows restores the original byte pair that Encoding.Unicode expects.
                        bys.AddRange(BitConverter.GetBytes(s));
                    }
                    return Encoding.Unicode.GetString(bys.ToArray(), 0, bys.Count);
                }
            }
        }

        public static IntPtr ToNative(byte[] byteArray)
        {
            if (byteArray == null)
            {
                return IntPtr.Zero;
            }
            else
            {
                // The caller owns the returned HGlobal block and must release it with
                // Marshal.FreeHGlobal; a null array gives IntPtr.Zero and allocates nothing.
                IntPtr ptr = Marshal.AllocHGlobal(byteArray.Length);
                Marshal.Copy(byteArray, 0, ptr, byteArray.Length);
                return ptr;
            }
        }

        public static IntPtr ToNative(String str)
        {
            // Adds one zero byte so the native side sees a terminated C string: "hi" becomes 68 69
            // 00. A null str throws from GetBytes.
            byte[] norm = Encoding.UTF8.GetBytes(str);
            byte[] utf8 = new byte[norm.Length + 1];
            utf8[norm.Length] = 0;
            norm.CopyTo(utf8, 0);
            return ValvoroUtil.ToNative(utf8);
        }

        public static UInt32? GetProfileInt(string appName, string keyName)
        {
            // Prepends the fixed registry subpath shared by the Get/SetProfile helpers, so appName
            // selects a section below it.
            return GetProfileIntRaw("IxroRia\\EasyClassServer\\" + appName, keyName);
        }

        public static UInt32? GetProfileIntRaw(string regPath, string keyName)
        {
            UInt32? ret = null;
            // Four bytes hold the 32-bit value. Returning null when the native call reports
            // failure lets callers tell a missing key apart from a stored 0. The buffer is freed
            // on both paths.
            IntPtr ptr = Marshal.AllocHGlobal(4);
            if (GetRegInt(regPath, keyName, ptr) != 0)
            {
                ret = (UInt32)Marshal.ReadInt32(ptr);
            }
            Marshal.FreeHGlobal(ptr);
            return ret;
        }

        public static string GetProfileStringRaw(string regPath, string keyName)
        {
            string ret = null;
            // 2048 bytes hold 1024 UTF-16 units including the terminator. The result is null when
            // the lookup fails, which GetDocDirectory relies on to pick its fallback.
            IntPtr ptr = Marshal.AllocHGlobal(2048);
            if (GetRegString(regPath, keyName, ptr) != 0)
            {
                ret = NativeToManaged(ptr, false);
            }
            Marshal.FreeHGlobal(ptr);
            return ret;
        }

        public static string GetProfileString(string appName, string keyName)
        {
            return GetProfileStringRaw("IxroRia\\EasyClassServer\\" + appName, keyName);
        }

        public static bool SetProfileInt(string appName, string keyName, UInt32 val)
        {
            return SetRegInt("IxroRia\\EasyClassServer\\" + appName, keyName, val) != 0;
        }

        public static bool SetProfileString(string appName, string keyName, string val)
        {
            // StringToBSTR gives the UTF-16 pointer the native setter takes; it is freed after the
            // call whatever the result.
            IntPtr p = Marshal.StringToBSTR(val);
            bool ret = SetRegString("IxroRia\\EasyClassServer\\" + appName, keyName, p) != 0;
            Marshal.FreeBSTR(p);
            return ret;
        }

        // 获取DPI
        private static double dpi = 0;
        public static double DPI
        {
            get
            {
                // Lazily cached, with 0 meaning not yet fetched, so a 0 from GetDPI is queried
                // again on the next read. Values below 96 are reported as 96: 120 returns 120,
                // while 72 is stored but 96 is returned.
                if (dpi == 0)
                {
                    dpi = GetDPI();
                }

                if (dpi >= 96)
                    return dpi;
                return 96.0;
            }
        }

        // 获取文件的MD5
        public static string GetFileMd5(string filePath)
        {
            // The text in the buffer is read as UTF-16; an empty string is returned when the
            // native call reports failure.
            IntPtr ptrMd5 = Marshal.AllocHGlobal(128);
            int succ = ECGetFileMD5(filePath, ptrMd5);
            string md5 = NativeToManaged(ptrMd5, false);
            Marshal.FreeHGlobal(ptrMd5);
            return (succ != 0) ? md5 : "";
        }

        public static BitmapSource GenerateQR(string str, int width)
        {
            // CreateBitmapSourceFromHBitmap builds its own BitmapSource from the GDI bitmap, so
            // the handle is deleted right away and is not kept for the life of the image.
            IntPtr pn = ValvoroUtil.CreateQR(str, width);
            BitmapSource bm = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(pn, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(pn);
            return bm;
        }

        //------------------------------------------
        //
        //   从内存流里面读入
        //
        //------------------------------------------
        public static BitmapImage GetImageFromMemory(byte[] data)
        {
            try
            {
                // The stream is not disposed here because the BitmapImage keeps it as its
                // StreamSource; decode errors raised by EndInit are logged and return null.
                MemoryStream ms = new MemoryStream(data);
                ms.Seek(0, SeekOrigin.Begin);

                // 使用流构造BitmapImage Source图片
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = ms;
                img.EndInit();
                return img;
            }
            catch (Exception e)
            {
                App.log.Debug(e);
                return null;
            }
        }

        //---------------------------------
        //  求三角形pt对pt1和pt2边的高
        //  https://zhidao.baidu.com/question/221416480.html
        //---------------------------------
        public static double CalculateDistance(System.Windows.Point pt, System.Windows.Point pt1, System.Windows.Point pt2)
        {
            // Heron's formula: p is half the perimeter, the area is sqrt(p(p-a)(p-b)(p-c)), and
            // the height over base a is 2*area/a. Example: pt=(0,3), pt1=(0,0), pt2=(4,0) give
            // sides 4, 3 and 5, p=6, area 6, height 3. If pt1 equals pt2 this computes 0/0, which
            // is NaN.
            Vector a = System.Windows.Point.Subtract(pt2, pt1);
            Vector b = System.Windows.Point.Subtract(pt, pt1);
            Vector c = System.Windows.Point.Subtract(pt, pt2);
            double p = (a.Length + b.Length + c.Length) * 0.5;
            return (Math.Sqrt(p * (p - a.Length) * (p - b.Length) * (p - c.Length)) * 2) / a.Length;
        }

        //---------------------------------------------------------------
        //  从注册表获取文档目录路径
        //---------------------------------------------------------------
        public static string GetDocDirectory()
        {
            // The path read from the registry is returned as stored and not created; only the
            // fallback default folder is created on disk.
            string doc_dir = ValvoroUtil.GetProfileStringRaw("IxroRia\\EasyControl3\\SET", "DOC_DIR");
            if (doc_dir == null)
                doc_dir = GetDefaultDataFolder();
            return doc_dir;
        }

        //---------------------------------------------------------------
        //  获取临时文件夹
        //---------------------------------------------------------------
        public static string GetTempDirectory()
        {
            // The folder is not created here; callers must create it before writing into it.
            return GetDocDirectory() + "\\" + ".temp";
        }

        //---------------------------------------------------------------
        //  获取个人文件上传文件夹
        //---------------------------------------------------------------
        public static string GetMyDirectory()
        {
            // A per-teacher subfolder under the document folder, named after the current teacher
            // name.
            return GetDocDirectory() + "\\Teacher\\" + DatabaseTunnel.DataBaseInst.TeacherName;
        }

        //------------------------------------------
        //
        //  实例化
        //  将本地文件转换服本地服务器的文件
        //
        //  localFileUrl: 本地文件路径
        //
        //------------------------------------------
        public static string LocalFileToHttpUrl(string filePath)
        {
            string bindIp = YK_GetBindIp();
            if (bindIp == null)
                return null;

            string doc_dir = ValvoroUtil.GetDocDirectory();
            if (filePath.IndexOf(doc_dir) == 0)
            {
                string httpUrl = String.Format("{0}:{1}/{2}", bindIp, "27272", filePath.Substring(doc_dir.Length));
                httpUrl = httpUrl.Replace("\\", "/");
                httpUrl = httpUrl.Replace("//", "/");
                return "http://" + httpUrl;
            }
            else
            {
                return null;
            }
        }

        //------------------------------------------
        //
        //  https://localhost/ADSR/Test.mp4
        //
        //------------------------------------------
        public static string HttpUrlToLocalFile(string localhostUrl)
        {
            string url = localhostUrl.ToLower();
            int pos = url.IndexOf('/', url.IndexOf("//") + 2);
            // With no slash after the host, the input is returned unchanged rather than mapped.
            if (pos < 0)
                return localhostUrl;
            return (GetDocDirectory() + "\\" + url.Substring(pos)).Replace("/", "\\").Replace("\\\\", "\\");
        }


        //------------------------------------------
        //
        //  获取绑定ip
        //
        //------------------------------------------
        public static string YK_GetBindIp()
        {
            // Null when the setting is absent; LocalFileToHttpUrl treats that as "cannot serve"
            // and returns null.
            return ValvoroUtil.GetProfileStringRaw("IxroRia\\EasyControl3\\NET", "bindIp");
        }

        //------------------------------------------
        //
        //  获取文件名
        //
        //------------------------------------------
        public static string GetFileName(string filePath)
        {
            // Accepts either separator. A path without one is returned whole, and a trailing
            // separator gives an empty string.
            string fileUrl = filePath.Replace('\\', '/');
            return fileUrl.Substring(fileUrl.LastIndexOf('/') + 1);
        }

        //------------------------------------------
        //
        //  URL编码
        //
        //------------------------------------------
        public static string UrlEncode(string url)
        {
            // Keeps ASCII letters, digits and - _ . ~, plus : and / so URL structure survives;
            // every other UTF-8 byte becomes %xx in lower-case hex. Example: "a b/é" gives
            // "a%20b/%c3%a9".
            var bys = Encoding.UTF8.GetBytes(url);
            StringBuilder encodedUrl = new StringBuilder();
            for (int i = 0; i < bys.Length; i++)
            {
                if ((bys[i] >= 48 && bys[i] <= 57) ||  // Digit
                    (bys[i] >= 65 && bys[i] <= 90) ||    // Uppercase
                    (bys[i] >= 97 && bys[i] <= 122) ||   // Lowercase
                    bys[i] == 0x2D || bys[i] == 0x5F || bys[i] == 0x2E || bys[i] == 0x7E || bys[i] == 0x3A || bys[i] == 0x2F)
                    encodedUrl.Append((char)bys[i]);
                else
                    encodedUrl.Append("%" + bys[i].ToString("x2"));
            }

            return encodedUrl.ToString();
        }


        //------------------------------------------
        //
        //  获取随机数列表
        //
        //------------------------------------------
        public static List<int> GetRandomList(int n)
        {
            // Starts from 0..n-1 and swaps each position with a random index, so the result is
            // always a permutation of 0..n-1; n of zero or less gives an empty list.
            List<int> list = new List<int>();
            for (int i = 0; i < n; i++)
            {
                list.Add(i);
            }


            Random ran = new Random();
            for (int i = 0; i < n; i++)
            {
                int index = ran.Next(n);
                int v = list[i];
                list[i] = list[index];
                list[index] = v;
            }

            return list;
        }

           

        //------------------------------------------
        //
        //  工具函数
        //
        //------------------------------------------
        public static string GetFromUrl(string url, System.Net.CookieCollection inCookies, ref System.Net.CookieCollection outCookies)
        {
            HttpWebRequest httpRequest;
            HttpWebResponse httpResponse;

            // A fresh CookieContainer is needed for HttpWebRequest to collect the response cookies
            // into httpResponse.Cookies, which are handed back through outCookies. The request
            // times out after 3 seconds.
            httpRequest = (HttpWebRequest)WebRequest.Create(url);
            httpRequest.CookieContainer = new CookieContainer();
            httpRequest.Method = "GET";
            httpRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0) like Gecko";
            httpRequest.ContentType = "text/html;charset=UTF-8";
            httpRequest.Timeout = 3000;

            if (inCookies != null)
            {
                for (int i = 0; i < inCookies.Count; i++)
                {
                    httpRequest.CookieContainer.Add(inCookies[i]);
                }
            }

            // A non-success status makes GetResponse throw; GetFromUrl has no catch, so the
            // exception goes to the caller.
            httpResponse = (HttpWebResponse)httpRequest.GetResponse();
            outCookies = httpResponse.Cookies;
            string responseText = "";
            using (Stream responseStream = httpResponse.GetResponseStream())
            {
                using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
                {
                    responseText = streamReader.ReadToEnd();
                }
            }

            // An empty body is reported as an error by throwing, so callers never receive "".
            if (responseText == "")
                throw new Exception(String.Format("get url failed: {0}", url));
            return responseText;
        }
        //------------------------------------------
        //
        //  下载文件
        //
        //------------------------------------------
        public static bool Download(string url, string filePath)
        {
            try
            {
                HttpWebRequest httpRequest;
                HttpWebResponse httpResponse;

                // No timeout is set here, unlike GetFromUrl and PostToUrl, so the request keeps
                // the default timeout.
                httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.CookieContainer = new CookieContainer();
                httpRequest.Method = "GET";
                httpRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0) like Gecko";
                httpRequest.ContentType = "text/html;charset=UTF-8";

                httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                using (Stream responseStream = httpResponse.GetResponseStream())
                {
                    // Copies the body in 8 KB chunks until Read returns 0; FileMode.Create
                    // overwrites any existing file. Any failure is logged and reported as false.
                    byte[] buff = new byte[8192];
                    using FileStream fs = new FileStream(filePath, FileMode.Create);
                    while (true)
                    {
                        int nr = responseStream.Read(buff, 0, 8192);
                        if (nr == 0)
                            break;
                        fs.Write(buff, 0, nr);
                    }
                    fs.Close();
                    responseStream.Close();
                }
                return true; 
            }
            catch (Exception e)
            {
                App.log.Debug(e);
                return false; 
            }
        }

        /// <summary>
        /// Keys and values are joined as they are, without URL encoding: {a:1, b:x} gives
        /// "a=1&amp;b=x", and an empty dictionary gives "". The order follows the dictionary's
        /// enumeration.
        /// </summary>
        public static string GetWebStyleFormData(Dictionary<string,string> formData)
        {
            StringBuilder sb = new StringBuilder();
            bool isFirst = true;
            foreach(var one in formData)
            {
                if (isFirst)
                {
                    isFirst = false;
                    sb.AppendFormat("{0}={1}", one.Key, one.Value);
                }
                else
                {
                    sb.AppendFormat("&{0}={1}", one.Key, one.Value);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sends the joined form as a UTF-8 body with a 3-second timeout. Unlike GetFromUrl, an
        /// empty response comes back as "" rather than throwing; network and HTTP errors still
        /// propagate.
        /// </summary>
        public static string PostToUrl(string url, Dictionary<string,string> formData)
        {
            HttpWebRequest httpRequest;
            HttpWebResponse httpResponse;

            httpRequest = (HttpWebRequest)WebRequest.Create(url);
            httpRequest.Method = "POST";
            httpRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0) like Gecko";
            httpRequest.ContentType = "application/x-www-form-urlencoded";
            httpRequest.Timeout = 3000;
            byte[] data = Encoding.UTF8.GetBytes(GetWebStyleFormData(formData));
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            httpResponse = (HttpWebResponse)httpRequest.GetResponse();
            string responseText = "";
            using (Stream responseStream = httpResponse.GetResponseStream())
            {
                using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
                {
                    responseText = streamReader.ReadToEnd();
                }
            }

            return responseText;
        }

        /// <summary>
        /// Convenience overload that sends no cookies and discards the returned ones.
        /// </summary>
        public static string GetFromUrl(string url)
        {
            System.Net.CookieCollection cc = null;
            return GetFromUrl(url, null, ref cc);
        }

        //------------------------------------------
        //
        //  判断json里面是否含有关键字
        //
        //------------------------------------------
        public static bool IsJsonContains(JObject jo, string keyName)
        {
            // JProperty.ToString renders the name together with the value, so a key whose value is
            // null or an empty string still counts as present; only a missing key or a null jo
            // returns false.
            if (jo == null)
                return false;
            if (jo.Property(keyName) == null || jo.Property(keyName).ToString() == "")
                return false;
            return true;
        }

        //------------------------------------------
        //
        //  计算字符串的MD5
        //
        //------------------------------------------
        public static string GetMD5(string sDataIn)
        {
            // Hashes the UTF-8 bytes of the string. PadLeft keeps two digits per byte, so 0x0A
            // becomes "0A" rather than "A", and the final ToLower matches the lower-case output of
            // the byte-array overload.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bytHash = System.Text.Encoding.UTF8.GetBytes(sDataIn);
            bytHash = md5.ComputeHash(bytHash);
            md5.Clear();
            string sTemp = "";

            for (int i = 0; i < bytHash.Length; i++)
            {
                sTemp += bytHash[i].ToString("X").PadLeft(2, '0');
            }
            return sTemp.ToLower();
        }

        //------------------------------------------
        //
        //  计算MD5
        //
        //------------------------------------------
        public static string GetMD5(byte[] data)
        {
            // Both unmanaged buffers are freed after the call; an empty array allocates a
            // zero-length block and is still passed with length 0.
            IntPtr ptrData = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, ptrData, data.Length);

            IntPtr ptrMd5 = Marshal.AllocHGlobal(128);
            ECGetMD5(ptrData, data.Length, ptrMd5);
            string md5 = NativeToManaged(ptrMd5, false);

            Marshal.FreeHGlobal(ptrData);
            Marshal.FreeHGlobal(ptrMd5);
            return md5.ToLower();
        }

        //------------------------------------------
        //
        //  判断路径是否文件
        //
        //------------------------------------------
        public static bool IsFile(string filePath)
        {
            try
            {
                // FileInfo.Exists is false for directories, so a folder path returns false;
                // malformed paths that make FileInfo throw are logged and also return false.
                FileInfo fi = new FileInfo(filePath);
                return fi.Exists;
            }
            catch (Exception e)
            {
                App.log.Debug(e);
                return false;
            }
        }

        //------------------------------------------
        //
        //  安全的获取Json中的字符串
        //
        //------------------------------------------
        public static string GetJsonString(JObject jo, string keyName, string defVal = "")
        {
            // Returns defVal when the key is missing; otherwise the value is converted to text, so
            // {"n":5} gives "5" and a JSON null gives null.
            if (IsJsonContains(jo, keyName))
                return jo[keyName].ToObject<string>();
            return defVal;
        }

        //------------------------------------------
        //
        //  以异步方式启动应用程序
        //
        //------------------------------------------
        public static void AsyncRunApp(string filePath, string args, string dir, bool show)
        {
            // Visible mode uses the shell with no stream redirection. Hidden mode skips the shell,
            // redirects all three standard streams and creates no window.
            Process pro = new Process();

            pro.StartInfo.FileName = filePath;
            pro.StartInfo.Arguments = args;
            pro.StartInfo.WorkingDirectory = dir;
            if (show)
            {
                pro.StartInfo.UseShellExecute = true;
                pro.StartInfo.RedirectStandardInput = false;
                pro.StartInfo.RedirectStandardOutput = false;
                pro.StartInfo.RedirectStandardError = false;
                pro.StartInfo.CreateNoWindow = false;
            }
            else
            {
                pro.StartInfo.UseShellExecute = false;
                pro.StartInfo.RedirectStandardInput = true;
                pro.StartInfo.RedirectStandardOutput = true;
                pro.StartInfo.RedirectStandardError = true;
                pro.StartInfo.CreateNoWindow = true;
            }

            pro.Start();
            // Close only releases this Process object's resources; the started program keeps
            // running and is not waited for.
            pro.Close();
        }

        //------------------------------------------
        //
        //  以外壳方式打开文件, wait非0时等待其结束
        //
        //------------------------------------------
        public static int ECShellExecute(string filePath, string args, string dir, int show, int wait)
        {
            try
            {
                Process pro = new Process();
                // Surrounding quotes are trimmed so a quoted path with spaces still resolves. The
                // shell opens documents with their associated program, and the result is 1 on
                // success or 0 after logging a failure.
                pro.StartInfo.FileName = filePath.Trim('"');
                pro.StartInfo.Arguments = args;
                pro.StartInfo.WorkingDirectory = dir;
                pro.StartInfo.UseShellExecute = true;
                pro.StartInfo.WindowStyle = (show != 0) ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden;
                pro.Start();
                // A nonzero wait blocks the calling thread until the started process exits.
                if (wait != 0)
                    pro.WaitForExit();
                pro.Close();
                return 1;
            }
            catch (Exception e)
            {
                App.log.Debug(e);
                return 0;
            }
        }

        //------------------------------------------
        //
        //  传输进度回调, 返回非0时中止传输
        //
        //------------------------------------------
        public delegate int PostProgDelegate(long cur, long total, IntPtr userdata);

        //------------------------------------------
        //
        //  复制数据流并报告进度, 回调要求中止时返回false
        //
        //------------------------------------------
        private static bool CopyWithProgress(Stream src, Stream dst, long total, PostProgDelegate fnProg, IntPtr userdata)
        {
            // cur is the running total passed to the callback after each chunk, and total is
            // passed through unchanged, which is -1 when the server sent no length. Example: 20000
            // bytes read in full 8192-byte chunks report 8192, 16384 and then 20000.
            long cur = 0;
            byte[] buff = new byte[8192];
            int nr;
            while ((nr = src.Read(buff, 0, buff.Length)) > 0)
            {
                dst.Write(buff, 0, nr);
                cur += nr;
                // A nonzero callback result stops the copy at once and leaves the rest of src
                // unread.
                if (fnProg != null && fnProg(cur, total, userdata) != 0)
                    return false;
            }
            return true;
        }

        //------------------------------------------
        //
        //  下载文件到dstDir, 文件路径写入outPath, 成功返回非0
        //
        //------------------------------------------
        public static int DownloadFileFromUrl(string url, string dstDir, StringBuilder outPath, PostProgDelegate fnProg, IntPtr userdata)
        {
            // The file name comes from the last URL segment with any query or fragment cut off and
            // percent-escapes decoded: ".../My%20Doc.pdf?v=2" gives "My Doc.pdf". A URL ending in
            // "/" gets a GUID name with no extension.
            string name = GetFileName(url);
            int pos = name.IndexOfAny(new char[] { '?', '#' });
            if (pos >= 0)
                name = name.Substring(0, pos);
            if (name == "")
                name = Guid.NewGuid().ToString();
            string filePath = Path.Combine(dstDir, Uri.UnescapeDataString(name));
            try
            {
                Directory.CreateDirectory(dstDir);
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.Method = "GET";
                httpRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0) like Gecko";
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                using (Stream responseStream = httpResponse.GetResponseStream())
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    // Cancellation is raised as an exception so it takes the same cleanup path as
                    // a failure; the using blocks close the file before the catch runs, so the
                    // partial file can be deleted.
                    if (!CopyWithProgress(responseStream, fs, httpResponse.ContentLength, fnProg, userdata))
                        throw new OperationCanceledException(url);
                }
                // outPath is cleared and written only on success, so after a failure it keeps its
                // previous contents.
                outPath.Clear();
                outPath.Append(filePath);
                return 1;
            }
            catch (Exception e)
            {
                App.log.Debug(e);
                if (File.Exists(filePath))
                    File.Delete(filePath);
                return 0;
            }
        }

        //------------------------------------------
        //
        //  以multipart/form-data上传表单和文件, 返回服务器的回应, 失败返回null
        //
        //------------------------------------------
        public static string PostFile(string url, string filePath, JObject formData, PostProgDelegate fnProg, IntPtr userdata)
        {
            try
            {
                // The boundary is "----" followed by 32 random hex digits, which makes it very
                // unlikely to occur inside the form values or the file.
                string boundary = "----" + Guid.NewGuid().ToString("N");
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.Method = "POST";
                httpRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0) like Gecko";
                httpRequest.ContentType = "multipart/form-data; boundary=" + boundary;

                StringBuilder head = new StringBuilder();
                if (formData != null)
                {
                    foreach (var one in formData)
                    {
                        // Each JSON field becomes its own part; string values are written as plain
                        // text and nested objects as their JSON text.
                        head.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, one.Key, one.Value.ToString());
                    }
                }
                // 文件必须是最后一个字段
                head.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, GetFileName(filePath));
                // The head holds every form part plus the file part's header, and the tail closes
                // the body with the final boundary.
                byte[] headData = Encoding.UTF8.GetBytes(head.ToString());
                byte[] tailData = Encoding.UTF8.GetBytes(String.Format("\r\n--{0}--\r\n", boundary));

                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // ContentLength must equal the exact byte count written and is set before
                    // GetRequestStream: a 300-byte head, a 10000-byte file and a 40-byte tail
                    // declare 10340.
                    httpRequest.ContentLength = headData.Length + fs.Length + tailData.Length;
                    using (Stream stream = httpRequest.GetRequestStream())
                    {
                        stream.Write(headData, 0, headData.Length);
                        // When the callback cancels, null is returned without writing the closing
                        // boundary; otherwise the tail follows the file bytes.
                        if (!CopyWithProgress(fs, stream, fs.Length, fnProg, userdata))
                            return null;
                        stream.Write(tailData, 0, tailData.Length);
                    }
                }

                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8))
                {
                    // The server's body is returned as UTF-8 text; any exception along the way is
                    // logged and returns null.
                    return streamReader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                App.log.Debug(e);
                return null;
            }
        }

        //------------------------------------------
        //
        //  由后缀名得到文件类型
        //
        //------------------------------------------
        public static string GetFileType(string ext)
        {
            // A leading dot is optional and matching ignores case, so ".MP4" and "mp4" both give
            // "video"; an unknown or empty extension gives "file".
            switch (ext.TrimStart('.').ToLower())
            {
                case "png": case "jpg": case "jpeg": case "bmp": case "gif":
                    return "image";
                case "mp4": case "avi": case "wmv": case "mov": case "mkv": case "flv":
                    return "video";
                case "mp3": case "wav": case "wma": case "aac": case "m4a":
                    return "audio";
                case "doc": case "docx": case "xls": case "xlsx": case "ppt": case "pptx": case "pdf": case "txt":
                    return "document";
                default:
                    return "file";
            }
        }

        //------------------------------------------
        //
        //  结构体声明
        //
        //------------------------------------------
        public struct POINT
        {
            /// <summary>
            /// X followed by Y, both 32-bit integers in the struct's default sequential layout,
            /// matches the two fields that GetCursorPos writes.
            /// </summary>
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
        }
    }
}
