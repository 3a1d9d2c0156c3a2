using System.Runtime.InteropServices;

namespace EasyClassServer
{
    public class ValvoroSafe
    {
        /// <summary>
        /// Native entry point in the NetServer library; SetLastError lets the caller read
        /// Marshal.GetLastWin32Error after the call.
        /// </summary>
        [DllImport("NetServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int NetServerInitialize();
    }
}
