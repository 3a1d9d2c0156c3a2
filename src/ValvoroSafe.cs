/*
 * Declares one native function imported from the NetServer library, called with the cdecl
 * convention.
 */
using System.Runtime.InteropServices;

namespace EasyClassServer
{
    public class ValvoroSafe
    {
        [DllImport("NetServer", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NetServerInitialize();
    }
}
