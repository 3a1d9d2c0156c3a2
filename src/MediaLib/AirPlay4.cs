/*
 * Wraps a native AirPlay library behind one lazily created shared instance: Open starts the native
 * service with a device count, a name, an id and an event callback, and Close stops it. Native
 * events arrive through the callback with a player id, an event code, a data pointer with its
 * length, and the user pointer given at start.
 */
using System;
using System.Runtime.InteropServices;

namespace EasyClassServer.MediaLib
{
    public class AirPlay4
    {
        #region AirPlayLib
        /// <summary>
        /// CharSet.Unicode marshals name and id as UTF-16 strings.
        /// </summary>
        [DllImport("AirPlayLib.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AirPlay_Start(int deviceCount, string name, string id, AirPlayEventDelegate fnEvent, IntPtr ptrUser);

        /// <summary>
        /// The caller must keep a reference to the delegate passed to Open while native code may
        /// call it, because the unmanaged function pointer does not keep the delegate alive against
        /// garbage collection.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AirPlayEventDelegate(int playerId, int ev, IntPtr ptrData, int len, IntPtr userdata);

        [DllImport("AirPlayLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AirPlay_Stop();

        #endregion

        private static AirPlay4 _Inst;
        public static AirPlay4 Inst
        {
            get
            {
                if (_Inst == null)
                {
                    _Inst = new AirPlay4();
                }
                return _Inst;
            }
        }

        public bool Open(int deviceCount, string name, string id, AirPlayEventDelegate fnEvent, IntPtr ptrUser)
        {
            // Any nonzero native result counts as success and zero gives false.
            return AirPlay_Start(deviceCount, name, id, fnEvent, ptrUser) != 0;
        }

        public void Close()
        {
            AirPlay_Stop();
        }
    }
}
